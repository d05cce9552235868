// Stand-in for ComponentOne's C1.Win.C1FlexGrid grid (no registry serves it). A real grid built on WinForms'
// DataGridView, with only the members the client uses. Row numbers count the fixed header row first
// (data rows run from Rows.Fixed); an empty cell reads null.
using System;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	public class C1FlexGrid : DataGridView
	{
		private int _CodeSetting;

		public C1FlexGrid()
		{
			base.AllowUserToAddRows = false;
			base.AllowUserToDeleteRows = false;
			base.SelectionMode = DataGridViewSelectionMode.CellSelect;
			Rows = new RowCollection(this);
			Cols = new ColumnCollection(this);
		}

		public new RowCollection Rows { get; private set; }
		public ColumnCollection Cols { get; private set; }
		public bool AllowEditing { get; set; } = true;

		/// <summary>Raised after the user has changed a cell; not when code sets one.</summary>
		public event RowColEventHandler AfterEdit;

		internal DataGridViewRowCollection GridRows { get { return base.Rows; } }

		/// <summary>
		/// This stub's Row is read-only, unlike C1FlexGrid, where setting Row moves the cursor.
		/// </summary>
		public int Row
		{
			get { return CurrentCell == null ? -1 : CurrentCell.RowIndex + Rows.Fixed; }
		}

		internal DataGridViewColumn Column(string ColumnName)
		{
			foreach (DataGridViewColumn c in Columns)
				if (string.Equals(c.Name, ColumnName, StringComparison.OrdinalIgnoreCase))
					return c;
			throw new ArgumentException("Column '" + ColumnName + "' not found.");
		}

		public object this[int row, string ColumnName]
		{
			get
			{
				DataGridViewColumn myColumn = Column(ColumnName);
				if (row < Rows.Fixed || row >= Rows.Count)
					return null;
				object o = base.Rows[row - Rows.Fixed].Cells[myColumn.Index].Value;
				return o == null || o is DBNull || (o is string && (string)o == "") ? null : o;
			}
			set
			{
				DataGridViewColumn myColumn = Column(ColumnName);
				if (myColumn is DataGridViewCheckBoxColumn)
					value = value != null && !(value is DBNull) && value.ToString() != "" && bool.Parse(value.ToString());
				_CodeSetting++;
				try { base.Rows[row - Rows.Fixed].Cells[myColumn.Index].Value = value is DBNull ? null : value; }
				finally { _CodeSetting--; }
			}
		}

		protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
		{
			if (!AllowEditing)
				e.Cancel = true;
			base.OnCellBeginEdit(e);
		}

		protected override void OnCurrentCellDirtyStateChanged(EventArgs e)
		{
			base.OnCurrentCellDirtyStateChanged(e);
			if (IsCurrentCellDirty && CurrentCell is DataGridViewCheckBoxCell)
				CommitEdit(DataGridViewDataErrorContexts.Commit);
		}

		protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
		{
			base.OnCellValueChanged(e);
			if (_CodeSetting == 0 && e.RowIndex >= 0 && AfterEdit != null)
				AfterEdit(this, new RowColEventArgs(e.RowIndex + Rows.Fixed, e.ColumnIndex));
		}
	}

	public delegate void RowColEventHandler(object sender, RowColEventArgs e);

	public class RowColEventArgs : EventArgs
	{
		public RowColEventArgs(int row, int col) { Row = row; Col = col; }
		public int Row { get; private set; }
		public int Col { get; private set; }
	}

	public class RowCollection
	{
		private readonly C1FlexGrid _Grid;
		internal RowCollection(C1FlexGrid Grid) { _Grid = Grid; }

		/// <summary>
		/// Fixed is always 1 and cannot be set here, whereas C1FlexGrid lets code change the number
		/// of fixed rows. Every row index in this stub is therefore offset by exactly one.
		/// </summary>
		public int Fixed { get { return 1; } }

		public int Count
		{
			get { return _Grid.GridRows.Count + Fixed; }
			set
			{
				while (_Grid.GridRows.Count > Math.Max(value - Fixed, 0))
					_Grid.GridRows.RemoveAt(_Grid.GridRows.Count - 1);
				while (_Grid.ColumnCount > 0 && _Grid.GridRows.Count < value - Fixed)
					_Grid.GridRows.Add();
			}
		}

		public Row this[int index] { get { return new Row(_Grid, index); } }
	}

	public class Row
	{
		private readonly C1FlexGrid _Grid;
		private readonly int _Index;
		internal Row(C1FlexGrid Grid, int Index) { _Grid = Grid; _Index = Index; }

		public object this[string ColumnName]
		{
			get { return _Grid[_Index, ColumnName]; }
			set { _Grid[_Index, ColumnName] = value; }
		}

		public bool AllowEditing
		{
			get { return !_Grid.GridRows[_Index - _Grid.Rows.Fixed].ReadOnly; }
			set { _Grid.GridRows[_Index - _Grid.Rows.Fixed].ReadOnly = !value; }
		}
	}

	public class ColumnCollection
	{
		private readonly C1FlexGrid _Grid;
		internal ColumnCollection(C1FlexGrid Grid) { _Grid = Grid; }

		public Column this[string ColumnName] { get { return new Column(_Grid.Column(ColumnName)); } }
	}

	public class Column
	{
		private readonly DataGridViewColumn _Column;
		internal Column(DataGridViewColumn GridColumn) { _Column = GridColumn; }

		public bool Visible { get { return _Column.Visible; } set { _Column.Visible = value; } }
		public bool AllowEditing { get { return !_Column.ReadOnly; } set { _Column.ReadOnly = !value; } }
	}
}
