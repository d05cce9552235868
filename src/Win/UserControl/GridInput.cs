/*
 * Editable grid driven by a style element. Build creates one column per Column element and keeps
 * the element in the column's Tag, where later checks read Required, Type, Sum, Lookup and Refer.
 * A row counts as data when any non-checkbox cell is non-null, and while inserting is allowed one
 * blank row is kept at the end. GridDataSource converts between the grid and a DataTable in both
 * directions, and each edit triggers lookup fill-in, the RowChange event and header totals.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using C1.Win.C1FlexGrid;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 表格输入控件：列来自样式(Column: Name, Caption, Width, Type=Number/Bool, ReadOnly, Visible, Sum, Required, Lookup, Refer)
	/// </summary>
	public class GridInput : C1FlexGrid
	{
		public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);

		public class RowChangeEventArgs : EventArgs
		{
			public RowChangeEventArgs(int Row, string ColumnName) { this.Row = Row; this.ColumnName = ColumnName; }
			public int Row { get; private set; }
			public string ColumnName { get; private set; }
		}

		/// <summary>用户修改单元格之后</summary>
		public event RowChangeEventHandler RowChange;

		/// <summary>
		/// Inserting is on by default, and Build overrides it from the Insert attribute.
		/// </summary>
		private bool _ShowInsert = true;
		private bool _ShowSelectColumn;

		public GridInput()
		{
			this.AfterEdit += new RowColEventHandler(GridInput_AfterEdit);
		}

		public string DataTableName { get; set; }
		/// <summary>引用数据：按列的Refer取来源列</summary>
		public bool ReferenceDataOperation { get; set; }
		public bool ShowFixedRowInput { get; set; }
		public bool ShowDelete { get; set; } = true;
		public string SelectColumnName { get; set; } = "Select";

		public bool ShowInsert
		{
			get { return _ShowInsert; }
			// Turning insert on adds the blank row immediately if one is needed, while turning it
			// off removes nothing.
			set { _ShowInsert = value; InputRow(); }
		}

		public bool ShowSelectColumn
		{
			get { return _ShowSelectColumn; }
			set
			{
				_ShowSelectColumn = value;
				// Only the column's visibility changes, and its values stay.
				Cols[SelectColumnName].Visible = value;
			}
		}

		internal void Build(XElement Style)
		{
			Name = InputStyles.Attr(Style, "Name");
			DataTableName = InputStyles.Attr(Style, "DataTableName");
			// Set through the field so that InputRow does not run before the columns exist.
			_ShowInsert = InputStyles.Attr(Style, "Insert") != "0";
			foreach (XElement e in Style.Elements("Column"))
			{
				DataGridViewColumn c = InputStyles.Attr(e, "Type") == "Bool" ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
				c.Name = InputStyles.Attr(e, "Name");
				c.HeaderText = InputStyles.Attr(e, "Caption");
				c.Tag = e;
				// Width defaults to 80 when the attribute is empty, and a non-numeric width makes
				// int.Parse throw.
				c.Width = InputStyles.Attr(e, "Width") == "" ? 80 : int.Parse(InputStyles.Attr(e, "Width"));
				c.Visible = InputStyles.Attr(e, "Visible") != "0";
				c.ReadOnly = InputStyles.Attr(e, "ReadOnly") == "1";
				c.SortMode = DataGridViewColumnSortMode.NotSortable;
				Columns.Add(c);
			}
			InputRow();
		}

		private bool HasData(int Row)
		{
			// Checkbox columns are ignored, so a row with only a ticked selection box does not
			// count as data.
			return Columns.Cast<DataGridViewColumn>().Any(c => !(c is DataGridViewCheckBoxColumn) && this[Row, c.Name] != null);
		}

		/// <summary>有数据的行数</summary>
		public int AvailabilityDataRows
		{
			// Counts data rows anywhere after the fixed rows, including rows separated by blanks.
			get { return Enumerable.Range(Rows.Fixed, Rows.Count - Rows.Fixed).Count(HasData); }
		}

		/// <summary>可新增时末尾保留一个空行</summary>
		private void InputRow()
		{
			// A row is added only when the grid has columns and either has no rows yet or a filled
			// last row, so repeated calls never stack blank rows. ShowFixedRowInput suppresses the
			// blank row entirely.
			if (_ShowInsert && !ShowFixedRowInput && ColumnCount > 0 && (Rows.Count == Rows.Fixed || HasData(Rows.Count - 1)))
				Rows.Count++;
		}

		public DataTable GridDataSource
		{
			get
			{
				DataTable myTable = new DataTable(DataTableName);
				foreach (DataGridViewColumn c in Columns)
					myTable.Columns.Add(c.Name);
				// Blank rows are skipped, and when the selection column is shown only ticked rows
				// are returned. Values go out as strings and nulls as DBNull.
				for (int i = Rows.Fixed; i < Rows.Count; i++)
					if (HasData(i) && (!ShowSelectColumn || (bool)(this[i, SelectColumnName] ?? false)))
						myTable.Rows.Add(Columns.Cast<DataGridViewColumn>().Select(c => this[i, c.Name] == null ? (object)DBNull.Value : this[i, c.Name].ToString()).ToArray());
				return myTable;
			}
			set
			{
				// Existing rows are cleared first, so a null value leaves only the blank insert
				// row.
				Rows.Count = Rows.Fixed;
				if (value != null)
					foreach (DataRow r in value.Rows)
					{
						Rows.Count++;
						foreach (DataGridViewColumn c in Columns)
						{
							// With ReferenceDataOperation on, a column reads the source column
							// named by its Refer attribute when the source has one, and otherwise
							// its own name. For example, a column Qty with Refer="SourceQty" takes
							// SourceQty. Columns absent from the source stay empty.
							string sSource = ReferenceDataOperation && value.Columns.Contains(InputStyles.Attr(c.Tag as XElement, "Refer")) ? InputStyles.Attr(c.Tag as XElement, "Refer") : c.Name;
							if (value.Columns.Contains(sSource))
								this[Rows.Count - 1, c.Name] = r[sSource];
						}
					}
				InputRow();
				SumOperation();
			}
		}

		/// <summary>检查各数据行的必录与数字列</summary>
		public bool DataValidity()
		{
			for (int i = Rows.Fixed; i < Rows.Count; i++)
				if (HasData(i))
					foreach (DataGridViewColumn c in Columns)
					{
						decimal d;
						// Required is checked before the number test, so an empty required number
						// cell reports empty rather than not numeric. The first failing cell shows
						// one message naming its grid row index and column caption.
						string sMessage = InputStyles.Attr(c.Tag as XElement, "Required") == "1" && this[i, c.Name] == null ? "不能为空！"
							: InputStyles.Attr(c.Tag as XElement, "Type") == "Number" && this[i, c.Name] != null && !decimal.TryParse(this[i, c.Name].ToString(), out d) ? "必须是数字！" : null;
						if (sMessage != null)
						{
							MessageWindow.Show("第" + i + "行\"" + InputStyles.Attr(c.Tag as XElement, "Caption") + "\"" + sMessage, StaticVariable.MessageBoxTitle);
							return false;
						}
					}
			return true;
		}

		public object GetSumColmnValue(string ColumnName)
		{
			// Empty and non-numeric cells are skipped, so they add nothing to the total.
			decimal d, dSum = 0;
			for (int i = Rows.Fixed; i < Rows.Count; i++)
				if (this[i, ColumnName] != null && decimal.TryParse(this[i, ColumnName].ToString(), out d))
					dSum += d;
			return dSum;
		}

		/// <summary>合计列的合计显示在列标题</summary>
		public void SumOperation()
		{
			foreach (DataGridViewColumn c in Columns)
				if (InputStyles.Attr(c.Tag as XElement, "Sum") == "1")
					c.HeaderText = InputStyles.Attr(c.Tag as XElement, "Caption") + "[" + GetSumColmnValue(c.Name) + "]";
		}

		private void GridInput_AfterEdit(object sender, RowColEventArgs e)
		{
			string sColumn = Columns[e.Col].Name, sTable = InputStyles.Attr(Columns[e.Col].Tag as XElement, "Lookup");
			// Lookup runs only for columns that have a Lookup table and a non-empty edited cell.
			if (sTable != "" && this[e.Row, sColumn] != null)
			{
				DataRow myRow = InputStyles.Lookup(sTable, sColumn, this[e.Row, sColumn].ToString().Trim());
				if (myRow == null)
				{
					// An unknown value is reported and cleared, and the method returns before
					// RowChange and the totals run.
					MessageWindow.Show("\"" + Columns[e.Col].HeaderText + "\"" + this[e.Row, sColumn] + "不存在！", StaticVariable.MessageBoxTitle);
					this[e.Row, sColumn] = null;
					return;
				}
				foreach (DataColumn c in myRow.Table.Columns)
					if (c.ColumnName != sColumn && Columns.Cast<DataGridViewColumn>().Any(g => string.Equals(g.Name, c.ColumnName, StringComparison.OrdinalIgnoreCase)))
						this[e.Row, c.ColumnName] = myRow[c];
			}
			// A filled last row gets a new blank row after it before subscribers hear of the
			// change.
			InputRow();
			if (RowChange != null)
				RowChange(this, new RowChangeEventArgs(e.Row, sColumn));
			SumOperation();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Delete removes only data rows, and only while deleting and editing are allowed.
			// Subtracting the fixed rows turns the grid row into a row-collection index, and the
			// blank row and totals are then refreshed.
			if (e.KeyCode == Keys.Delete && ShowDelete && AllowEditing && Row >= Rows.Fixed && HasData(Row))
			{
				((DataGridView)this).Rows.RemoveAt(Row - Rows.Fixed);
				InputRow();
				SumOperation();
			}
			base.OnKeyDown(e);
		}
	}
}
