/*
 * Base bill-entry form. Setting InputTextStylesCode builds the header inputs and grids into a fill
 * panel and forwards their change events through the form's own events. OperationState drives
 * resetting and locking, and a state set before the form loads is held and applied in OnLoad.
 * Bills move to and from the server as DataSets: GetBillData collects the header row and each
 * grid's table, and SaveOperation and DeleteOperation run server operations. QueryCondition and
 * QueryData together track the current bill within a list for paging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据窗口：表头输入控件与表格来自InputTextStylesCode
	/// </summary>
	public class FrmBill : Form
	{
		protected ToolBar toolBarBase = new ToolBar();
		protected ImageList imageListBase = new ImageList();
		protected ToolBarButton PrintButton = new ToolBarButton("打印");
		protected ToolBarButton PrintViewButton = new ToolBarButton("预览");
		private readonly Panel myBillPanel = new Panel();
		private string _InputTextStylesCode;
		/// <summary>
		/// Starts in browse state, so inputs stay locked until another state is set.
		/// </summary>
		private int _OperationState = (int)StaticVariable.OperationStateConst.DataBrowse;
		/// <summary>
		/// _Loaded becomes true in OnLoad, and _StatePending records that a state was assigned
		/// before then and still has to be applied.
		/// </summary>
		private bool _Loaded, _StatePending;
		/// <summary>Keep="1"的输入控件载入时的值，新增时恢复</summary>
		private Dictionary<Control, object> myKeepValues = new Dictionary<Control, object>();

		public FrmBill()
		{
			toolBarBase.ImageList = imageListBase;
			toolBarBase.Appearance = ToolBarAppearance.Flat;
			toolBarBase.TextAlign = ToolBarTextAlign.Right;
			toolBarBase.Buttons.AddRange(new ToolBarButton[] { PrintButton, PrintViewButton });
			myBillPanel.Dock = DockStyle.Fill;
			// Added in this order so the docked toolbar is laid out first and the fill panel takes
			// the remaining area.
			this.Controls.AddRange(new Control[] { myBillPanel, toolBarBase });
			this.KeyPreview = true;
		}

		public string BillCodeObjectCode { get; set; }
		public string BillIdNumberCode { get; set; }
		public string BillIDObjectCode { get; set; }
		public string CheckObjectCode { get; set; }
		public string ConsignDataTableName { get; set; }
		public string GetKyYearPeriodDateObjectCode { get; set; }
		public string QueryConditionObjectCode { get; set; }
		public string ServerAbandonCheckOperationObjectCode { get; set; }
		public string ServerCheckOperationObjectCode { get; set; }
		public string ServerDelOperationObjectCode { get; set; }
		public string ServerInsertOperationObjectCode { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }
		public string ServerUpdateOperationObjectCode { get; set; }
		public string GridInputName { get; set; } = "Grid";
		public string MainTableName { get; set; } = "BillMainDataTable";
		/// <summary>复制新增：载入来源单据时保留新单据的ID与单据号</summary>
		public bool Copy { get; set; }
		/// <summary>当前单据的查询条件(Name, Value)</summary>
		public DataTable QueryCondition { get; set; }
		/// <summary>列表查询结果，用于翻页</summary>
		public DataTable QueryData { get; set; }

		public event GridInput.RowChangeEventHandler InputGridCellEditChange;
		public event EventHandler InputTextTextChangedLeave;
		public event EventHandler OperationStateChange;

		public string InputTextStylesCode
		{
			get { return _InputTextStylesCode; }
			set
			{
				_InputTextStylesCode = value;
				// Inputs are built into the panel, and the client size is then raised to at least
				// 960×640 but never reduced.
				InputStyles.Build(myBillPanel, value);
				this.ClientSize = new Size(Math.Max(this.ClientSize.Width, 960), Math.Max(this.ClientSize.Height, 640));
				foreach (MyInputText c in InputStyles.Inputs(this).OfType<MyInputText>())
					c.TextChangedLeave += delegate (object sender, EventArgs e) { if (InputTextTextChangedLeave != null) InputTextTextChangedLeave(sender, e); };
				foreach (GridInput g in Grids)
					g.RowChange += delegate (object sender, GridInput.RowChangeEventArgs e) { if (InputGridCellEditChange != null) InputGridCellEditChange(sender, e); };
				// Locks the newly built inputs according to the current state, which is browse by
				// default.
				InputLock();
			}
		}

		private IEnumerable<GridInput> Grids
		{
			get { return myBillPanel.Controls.OfType<GridInput>(); }
		}

		/// <summary>
		/// 单据状态：新增时输入恢复缺省值，新增与修改时可录入，浏览时锁定；窗口载入前设置的状态在载入时(Load事件之前)生效
		/// </summary>
		public int OperationState
		{
			get { return _OperationState; }
			set
			{
				_OperationState = value;
				// Before load the new state is only recorded, and OnLoad applies it once the
				// controls exist.
				_StatePending = !_Loaded;
				if (_Loaded)
					OperationStateApply();
			}
		}

		private void OperationStateApply()
		{
			// Only the add state resets the inputs, so switching to update or browse keeps the
			// values on screen.
			if (_OperationState == (int)StaticVariable.OperationStateConst.DataAdd)
				BillInputControlResume();
			InputLock();
			if (OperationStateChange != null)
				OperationStateChange(this, EventArgs.Empty);
		}

		protected override void OnLoad(EventArgs e)
		{
			// _Loaded is set first so that a state assigned by Load handlers is applied
			// immediately rather than held.
			_Loaded = true;
			// The pending state is applied before base.OnLoad, so Load handlers already see it in
			// effect.
			if (_StatePending)
				OperationStateApply();
			base.OnLoad(e);
			// Keep values are captured after Load handlers run, so any defaults those handlers put
			// into Keep="1" inputs become what later adds restore.
			myKeepValues = InputStyles.Inputs(this).Where(c => InputStyles.Attr(c, "Keep") == "1").ToDictionary(c => c, InputStyles.GetValue);
		}

		private void InputLock()
		{
			// Text inputs become read-only rather than disabled, and one marked ReadOnly="1" stays
			// read-only in every state. Other inputs and grids are enabled or disabled only by the
			// browse state.
			bool bBrowse = _OperationState == (int)StaticVariable.OperationStateConst.DataBrowse;
			foreach (Control c in InputStyles.Inputs(this))
				if (c is MyInputText)
					((MyInputText)c).ReadOnly = bBrowse || InputStyles.Attr(c, "ReadOnly") == "1";
				else
					c.Enabled = !bBrowse;
			foreach (GridInput g in Grids)
				g.AllowEditing = !bBrowse;
		}

		public Control FindControl(string Name)
		{
			// Searches all nested controls and returns the first one with that name, or null.
			return this.Controls.Find(Name, true).FirstOrDefault();
		}

		private bool ServerOperation(string ObjectCode, DataTable Data, out DataSet ReturnData)
		{
			DataSet myDataSet = new AccessDataSet().CreatInDataSet(ObjectCode);
			// Copied because a DataTable can belong to only one DataSet, which keeps the caller's
			// table usable afterwards.
			if (Data != null)
				myDataSet.Tables.Add(Data.Copy());
			return StaticVariable.sZENLEREXWebService.Execute(myDataSet, out ReturnData);
		}

		public bool QueryOperation(string ObjectCode, out DataSet ReturnData)
		{
			ReturnData = null;
			// Without a current condition no server call is made, and the method returns false
			// with null data.
			return QueryCondition != null && ServerOperation(ObjectCode, QueryCondition, out ReturnData);
		}

		public bool CheckOperation(string ObjectCode, DataTable Data, out DataSet ReturnData)
		{
			return ServerOperation(ObjectCode, Data, out ReturnData);
		}

		public bool PublicServerOperation(string ObjectCode, DataTable Data, out DataSet ReturnData)
		{
			return ServerOperation(ObjectCode, Data, out ReturnData);
		}

		/// <summary>
		/// 载入单据：表头按输入控件名取MainTableName表，表格取其DataTableName表；
		/// 引用时(Referenced)只填表头中来源数据带有的项，不改新单据的ID、单据号、日期与类型
		/// </summary>
		public void BillBrowseData(DataSet BillData, bool Referenced)
		{
			DataTable myMain = BillData.Tables[MainTableName];
			// A reference load keeps the new bill's ID, code, date, bill code, red/blue flag and
			// title. A copy load keeps the ID, code and date plus the check, invalidation and
			// origin fields. Otherwise every input is loaded from the source.
			string[] myKeep = Referenced ? new[] { BillIDObjectCode, BillCodeObjectCode, GetKyYearPeriodDateObjectCode, "BillCode", "RedBlueFlag", "Title" }
				: Copy ? new[] { BillIDObjectCode, BillCodeObjectCode, GetKyYearPeriodDateObjectCode, CheckObjectCode, "CheckerName", "CheckDate", "InvalideMaker", "InvalideMakerName", "OriginCode" } : new string[0];
			foreach (Control c in InputStyles.Inputs(this).Where(c => !myKeep.Contains(c.Name)))
				if (myMain != null && myMain.Rows.Count > 0 && myMain.Columns.Contains(c.Name))
					InputStyles.SetValue(c, myMain.Rows[0][c.Name]);
				else if (!Referenced && InputStyles.Attr(c, "Keep") != "1")
					InputStyles.SetValue(c, "");
			// A reference load leaves the grids unchanged.
			if (!Referenced)
				foreach (GridInput g in Grids)
					g.GridDataSource = BillData.Tables[g.DataTableName];
		}

		public void BillInputControlResume()
		{
			// Keep values recorded at load time are written back after the general reset, then the
			// grids are emptied, leaving at most their blank insert row.
			InputStyles.Resume(this);
			foreach (KeyValuePair<Control, object> k in myKeepValues)
				InputStyles.SetValue(k.Key, k.Value);
			foreach (GridInput g in Grids)
				g.GridDataSource = null;
		}

		public bool BillDataValidity()
		{
			// Grids are not checked when the header fails, and All stops at the first grid that
			// fails.
			return new CommonProcess().DataValidity(myBillPanel) && Grids.All(g => g.DataValidity());
		}

		/// <summary>
		/// 单据数据：表头一行与各表格数据
		/// </summary>
		public DataSet GetBillData
		{
			get
			{
				DataSet myDataSet = new DataSet();
				DataTable myMain = myDataSet.Tables.Add(MainTableName);
				// The header table gets one column per input, named after the control, and exactly
				// one row in which null values become DBNull.
				List<Control> myInputs = InputStyles.Inputs(this).ToList();
				foreach (Control c in myInputs)
					myMain.Columns.Add(c.Name);
				myMain.Rows.Add(myInputs.Select(c => InputStyles.GetValue(c) ?? DBNull.Value).ToArray());
				foreach (GridInput g in Grids)
					myDataSet.Tables.Add(g.GridDataSource);
				return myDataSet;
			}
		}

		/// <summary>
		/// 保存单据；成功后查询条件指向所存单据并重新载入
		/// </summary>
		public bool SaveOperation(string ObjectCode, DataSet BillData, out DataSet ReturnData)
		{
			DataSet myDataSet = new AccessDataSet().CreatInDataSet(ObjectCode);
			foreach (DataTable t in BillData.Tables)
				myDataSet.Tables.Add(t.Copy());
			if (!StaticVariable.sZENLEREXWebService.Execute(myDataSet, out ReturnData))
				return false;
			// The first row of ReturnTable must carry the saved bill's ID under BillIDObjectCode,
			// and the condition rebuilt on QueryConditionObjectCode makes the reload fetch that
			// bill.
			QueryCondition = FrmList.Condition(QueryConditionObjectCode, ReturnData.Tables["ReturnTable"].Rows[0][BillIDObjectCode]);
			DataSet myBill;
			// A failed reload still returns true, because the save itself succeeded.
			if (QueryOperation(ServerQueryOperationObjectCode, out myBill))
				BillBrowseData(myBill, false);
			return true;
		}

		/// <summary>
		/// 删除单据；成功后从列表数据中去掉，查询条件指向相邻单据(无则为null)
		/// </summary>
		public bool DeleteOperation(string ObjectCode, out DataSet ReturnData)
		{
			if (!ServerOperation(ObjectCode, QueryCondition, out ReturnData))
				return false;
			// The list position is found before QueryCondition is cleared, because DataIndex reads
			// it.
			int i = DataIndex();
			QueryCondition = null;
			if (i >= 0)
			{
				QueryData.Rows.RemoveAt(i);
				// With rows 0 to 2, deleting row 1 moves to the old row 2 (now row 1), and
				// deleting row 2 moves to row 1. Deleting the only row makes MoveTo(-1) fail,
				// leaving QueryCondition null, and a bill not found in the list also leaves it
				// null.
				MoveTo(Math.Min(i, QueryData.Rows.Count - 1));
			}
			return true;
		}

		private int DataIndex()
		{
			if (QueryData == null || QueryCondition == null || QueryCondition.Rows.Count == 0)
				return -1;
			// Compares the trimmed first condition value with the trimmed QueryConditionObjectCode
			// value of each list row, and the first match wins.
			string sValue = QueryCondition.Rows[0]["Value"].ToString().Trim();
			for (int i = 0; i < QueryData.Rows.Count; i++)
				if (QueryData.Rows[i][QueryConditionObjectCode].ToString().Trim() == sValue)
					return i;
			return -1;
		}

		private bool MoveTo(int Index)
		{
			if (QueryData == null || Index < 0 || Index >= QueryData.Rows.Count)
				return false;
			// Moving only replaces QueryCondition, so the caller still has to run QueryOperation
			// and BillBrowseData to show the bill.
			QueryCondition = FrmList.Condition(QueryConditionObjectCode, QueryData.Rows[Index][QueryConditionObjectCode]);
			return true;
		}

		public bool HeadPage() { return MoveTo(0); }
		public bool EndPage() { return QueryData != null && MoveTo(QueryData.Rows.Count - 1); }
		/// <summary>
		/// TopPage and DownPage fail, leaving the condition unchanged, when the current bill is not
		/// in the list or is already at that edge.
		/// </summary>
		public bool TopPage() { int i = DataIndex(); return i >= 0 && MoveTo(i - 1); }
		public bool DownPage() { int i = DataIndex(); return i >= 0 && MoveTo(i + 1); }

		/// <summary>
		/// 新单据ID与单据号
		/// </summary>
		public bool GetBillIdCode(string CompanyID, string BillIdNumberCode, string BillDate, string Prefix, bool Reserve, out string BillID, out string BillCode)
		{
			BillID = BillCode = "";
			// The company, number code and date go as three Name/Value rows of one QueryCondition
			// table to the Gy_GetBillIdCode operation, and on failure both outputs stay empty
			// strings.
			DataTable myCondition = FrmList.Condition("CompanyID", CompanyID);
			myCondition.Rows.Add(new object[] { "BillIdNumberCode", BillIdNumberCode });
			myCondition.Rows.Add(new object[] { "BillDate", BillDate });
			DataSet returnDS;
			if (!ServerOperation("Gy_GetBillIdCode", myCondition, out returnDS))
				return false;
			BillID = returnDS.Tables["ReturnTable"].Rows[0]["BillID"].ToString();
			BillCode = returnDS.Tables["ReturnTable"].Rows[0]["BillCode"].ToString();
			return true;
		}
	}
}
