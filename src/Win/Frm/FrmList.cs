/*
 * List form that shows query results in a read-only, full-row-select grid. The style code sets the
 * title and the grid's columns, including hidden ones. QueryOperation sends the optional
 * QueryCondition table to the server and copies the returned rows into the grid by column name.
 * UpdateBrowseRowQueryCondition turns the current grid row into a one-row condition on
 * BrowseQueryConditionColmnsCode.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据列表窗口：查询结果显示在gridQuery1，列来自InputControlsStylesCode
	/// </summary>
	public class FrmList : Form
	{
		protected ToolBar toolBarBase = new ToolBar();
		protected ImageList imageListBase = new ImageList();
		protected Label TitleBar = new Label();
		protected C1FlexGrid gridQuery1 = new C1FlexGrid();
		/// <summary>
		/// Starts as an empty condition table, because an empty name adds no row.
		/// </summary>
		protected DataTable BrowseRowQueryCondition = Condition("", null);
		private string _InputControlsStylesCode;

		public FrmList()
		{
			toolBarBase.ImageList = imageListBase;
			toolBarBase.Appearance = ToolBarAppearance.Flat;
			toolBarBase.TextAlign = ToolBarTextAlign.Right;
			TitleBar.Dock = DockStyle.Top;
			TitleBar.Height = 32;
			TitleBar.Font = new Font(Font.FontFamily, 14, FontStyle.Bold);
			TitleBar.TextAlign = ContentAlignment.MiddleCenter;
			gridQuery1.Dock = DockStyle.Fill;
			gridQuery1.AllowEditing = false;
			gridQuery1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			// Added in this order so the toolbar docks topmost, the title bar sits below it and
			// the grid fills the rest.
			this.Controls.AddRange(new Control[] { gridQuery1, TitleBar, toolBarBase });
			this.KeyPreview = true;
		}

		public string BrowseQueryConditionColmnsCode { get; set; }
		public string QueryReturnTableName { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }
		public DataTable QueryReturnTable { get; set; }
		public DataSet QueryCondition { get; set; }

		public string InputControlsStylesCode
		{
			get { return _InputControlsStylesCode; }
			set
			{
				_InputControlsStylesCode = value;
				XElement myStyle = InputStyles.Load(value);
				TitleBar.Text = this.Text = InputStyles.Attr(myStyle, "Caption");
				foreach (XElement c in myStyle.Element("Grid").Elements("Column"))
				{
					gridQuery1.Columns.Add(InputStyles.Attr(c, "Name"), InputStyles.Attr(c, "Caption"));
					// Columns are visible unless the style says Visible="0".
					gridQuery1.Columns[gridQuery1.ColumnCount - 1].Visible = InputStyles.Attr(c, "Visible") != "0";
				}
			}
		}

		internal static DataTable Condition(string Name, object Value)
		{
			DataTable myTable = new DataTable("QueryCondition");
			myTable.Columns.Add("Name");
			myTable.Columns.Add("Value");
			// An empty name gives a table with its two columns but no rows, which serves as an
			// empty condition.
			if (Name != "")
				myTable.Rows.Add(new object[] { Name, Value });
			return myTable;
		}

		/// <summary>
		/// 当前行的浏览条件
		/// </summary>
		public void UpdateBrowseRowQueryCondition()
		{
			// Takes the value in the current grid row under the configured column, so the
			// condition is that column name paired with that row's value.
			BrowseRowQueryCondition = Condition(BrowseQueryConditionColmnsCode, gridQuery1[gridQuery1.Row, BrowseQueryConditionColmnsCode]);
		}

		public void QueryOperation()
		{
			DataSet myDataSet = new AccessDataSet().CreatInDataSet(ServerQueryOperationObjectCode);
			// Without a condition set, the query is sent with only the object code.
			if (QueryCondition != null && QueryCondition.Tables.Contains("QueryCondition"))
				myDataSet.Tables.Add(QueryCondition.Tables["QueryCondition"].Copy());
			DataSet returnDS;
			if (!StaticVariable.sZENLEREXWebService.Execute(myDataSet, out returnDS))
			{
				// On failure the grid and QueryReturnTable keep their previous results.
				MessageWindow.Show(returnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
				return;
			}
			QueryReturnTable = returnDS.Tables[QueryReturnTableName];
			// The grid is resized to the fixed rows plus one row per result, so rows beyond the
			// new count are dropped.
			gridQuery1.Rows.Count = gridQuery1.Rows.Fixed + QueryReturnTable.Rows.Count;
			for (int i = 0; i < QueryReturnTable.Rows.Count; i++)
				foreach (DataGridViewColumn c in gridQuery1.Columns)
					gridQuery1[gridQuery1.Rows.Fixed + i, c.Name] = QueryReturnTable.Columns.Contains(c.Name) ? QueryReturnTable.Rows[i][c.Name] : null;
		}
	}
}
