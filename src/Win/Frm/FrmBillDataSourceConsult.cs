/*
 * Dialog for picking source rows: the style code builds query inputs and a result grid with a
 * caption and minimum size. The query button validates the condition box and loads the server's
 * results into the grid with the selection column shown. Select-all and clear-all tick or untick
 * the filled rows, and Cancel nulls SelectData and closes. Style-defined buttons forward their
 * clicks to ButtonClick and grid edits to InputGridCellEditChange, while the confirm button gets
 * no handler in this class.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据引用窗口：查询条件在QueryConditionGroupBox，结果在GridName表格，勾选后确定
	/// </summary>
	public class FrmBillDataSourceConsult : Form
	{
		protected Button AllSelectButton = new Button();
		protected Button AllClearButton = new Button();
		protected Button OkButton = new Button();
		protected Button CancelOperationButton = new Button();
		protected Button QueryButton = new Button();
		private readonly Panel myPanel = new Panel();
		private string _InputTextStylesCode;

		public FrmBillDataSourceConsult()
		{
			Panel myButtons = new Panel();
			myButtons.Dock = DockStyle.Bottom;
			myButtons.Height = 34;
			// Texts pair with buttons by index, so the two arrays must stay in the same order.
			Button[] myButtonList = { CancelOperationButton, OkButton, AllClearButton, AllSelectButton, QueryButton };
			string[] myTexts = { "取消", "确定", "全清", "全选", "查询" };
			for (int i = 0; i < myButtonList.Length; i++)
			{
				myButtonList[i].Text = myTexts[i];
				myButtonList[i].Dock = DockStyle.Right;
				myButtons.Controls.Add(myButtonList[i]);
			}
			myPanel.Dock = DockStyle.Fill;
			this.Controls.AddRange(new Control[] { myPanel, myButtons });
			this.StartPosition = FormStartPosition.CenterParent;
			this.ShowInTaskbar = false;
			AllSelectButton.Click += delegate { SelectAll(true); };
			AllClearButton.Click += delegate { SelectAll(false); };
			QueryButton.Click += new EventHandler(QueryButton_Click);
			// Cancel sets SelectData to null so callers can tell a cancelled dialog from a
			// confirmed one.
			CancelOperationButton.Click += delegate { SelectData = null; Close(); };
		}

		public string GridName { get; set; } = "Grid";
		public string ConsignGridName { get; set; } = "";
		public string SelectColumnName { get; set; } = "Select";
		/// <summary>选定的数据，取消时为null</summary>
		public DataSet SelectData { get; set; }
		public string QueryReturnTableName { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }

		public event GridInput.RowChangeEventHandler InputGridCellEditChange;
		public event EventHandler ButtonClick;

		public string InputTextStylesCode
		{
			get { return _InputTextStylesCode; }
			set
			{
				_InputTextStylesCode = value;
				System.Xml.Linq.XElement myStyle = InputStyles.Build(myPanel, value);
				// The dialog caption comes from the root style's Caption attribute, and the size
				// is then raised to at least 960×520.
				this.Text = InputStyles.Attr(myStyle, "Caption");
				this.ClientSize = new Size(Math.Max(this.ClientSize.Width, 960), Math.Max(this.ClientSize.Height, 520));
				foreach (System.Xml.Linq.XElement b in myStyle.Descendants("Button"))
					FindControl(InputStyles.Attr(b, "Name")).Click += delegate (object sender, EventArgs e) { if (ButtonClick != null) ButtonClick(sender, e); };
				foreach (GridInput g in myPanel.Controls.OfType<GridInput>())
				{
					// Result grids are always made editable here so the selection column can be
					// ticked.
					g.AllowEditing = true;
					g.RowChange += delegate (object sender, GridInput.RowChangeEventArgs e) { if (InputGridCellEditChange != null) InputGridCellEditChange(sender, e); };
				}
			}
		}

		public Control FindControl(string Name)
		{
			return this.Controls.Find(Name, true).FirstOrDefault();
		}

		private void SelectAll(bool Select)
		{
			GridInput myGrid = (GridInput)FindControl(GridName);
			// Ticks run over rows Fixed to Fixed+AvailabilityDataRows-1, for example rows 1 to 3
			// with one fixed row and three filled rows.
			for (int i = myGrid.Rows.Fixed; i < myGrid.AvailabilityDataRows + myGrid.Rows.Fixed; i++)
				myGrid[i, SelectColumnName] = Select;
		}

		private void QueryButton_Click(object sender, EventArgs e)
		{
			Control myConditionBox = FindControl("QueryConditionGroupBox");
			CommonProcess myCommonProcess = new CommonProcess();
			// An invalid condition stops the query here without any server call.
			if (!myCommonProcess.DataValidity(myConditionBox))
				return;
			DataSet myDataSet = new AccessDataSet().CreatInDataSet(ServerQueryOperationObjectCode);
			// Only the QueryCondition table of the built condition set is copied into the request.
			myDataSet.Tables.Add(myCommonProcess.CreateQueryCondition(myConditionBox).Tables["QueryCondition"].Copy());
			DataSet returnDS;
			if (StaticVariable.sZENLEREXWebService.Execute(myDataSet, out returnDS))
			{
				GridInput myGrid = (GridInput)FindControl(GridName);
				// The select column name is set before ShowSelectColumn, whose setter looks up the
				// column by that name.
				myGrid.SelectColumnName = SelectColumnName;
				myGrid.ShowSelectColumn = true;
				// The reply's QueryReturnTableName rows replace whatever the grid showed before.
				myGrid.GridDataSource = returnDS.Tables[QueryReturnTableName];
			}
			else
				MessageWindow.Show(returnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
