/*
 * Provides the labelled text box, drop-down list, radio group and button that InputStyles.Place
 * creates from a style element kept in each control's Tag. The combo and the radio group both
 * parse Items through GroupRadioButton.Item. When a text input with a Lookup attribute loses focus
 * after its text changed, it fetches the row whose code column is the input's own Name. It writes
 * each returned column into the same-named text and combo inputs on the form, then raises
 * TextChangedLeave.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 文本输入控件：标题与文本框；样式指定参照(Lookup)时离开后按编码取资料填入同窗体的同名输入控件
	/// </summary>
	public class MyInputText : System.Windows.Forms.UserControl
	{
		private readonly Label myLabel = new Label();
		private readonly TextBox myTextBox = new TextBox();
		/// <summary>
		/// Holds the text as of the last Leave or code assignment. Leave acts only on user changes,
		/// so values written by a lookup set off no further lookups.
		/// </summary>
		private string _LeaveText = "";

		public MyInputText()
		{
			myLabel.Dock = DockStyle.Left;
			myLabel.Width = 84;
			myLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			myTextBox.Dock = DockStyle.Fill;
			myTextBox.Leave += new EventHandler(TextBox_Leave);
			this.Controls.Add(myTextBox);
			// The label is added last, so it docks Left first and the text box fills the rest.
			// Reversing the two adds would let the text box cover the label.
			this.Controls.Add(myLabel);
		}

		/// <summary>离开时文本已改变(参照之后)</summary>
		public event EventHandler TextChangedLeave;

		public string Caption
		{
			get { return myLabel.Text; }
			// An empty caption hides the label, so the text box spans the full width.
			set { myLabel.Text = value; myLabel.Visible = value != ""; }
		}

		public override string Text
		{
			get { return myTextBox.Text; }
			set { myTextBox.Text = value ?? ""; _LeaveText = myTextBox.Text; }
		}

		public string TextBoxText
		{
			get { return Text; }
			set { Text = value; }
		}

		public bool ReadOnly
		{
			get { return myTextBox.ReadOnly; }
			set { myTextBox.ReadOnly = value; }
		}

		/// <summary>输入合法性说明，""为合法</summary>
		public string ValidityValue { get; set; } = "";

		private void TextBox_Leave(object sender, EventArgs e)
		{
			if (myTextBox.Text == _LeaveText)
				return;
			_LeaveText = myTextBox.Text;
			string sTable = InputStyles.Attr(this, "Lookup");
			if (sTable != "")
			{
				DataRow myRow = Text.Trim() == "" ? null : InputStyles.Lookup(sTable, Name, Text.Trim());
				// Empty text counts as valid and skips the lookup. A code that finds no row sets a
				// message quoting the caption and the code.
				ValidityValue = myRow != null || Text.Trim() == "" ? "" : "\"" + Caption + "\"" + Text.Trim() + "不存在！";
				Control myForm = (Control)FindForm() ?? Parent;
				if (myRow != null)
					foreach (DataColumn c in myRow.Table.Columns)
						foreach (Control i in myForm.Controls.Find(c.ColumnName, true))
							if (i != this && (i is MyInputText || i is InputComboBox))
								InputStyles.SetValue(i, myRow[c]);
			}
			// Raised for any changed text, with or without Lookup, after the fill.
			if (TextChangedLeave != null)
				TextChangedLeave(this, e);
		}
	}

	/// <summary>
	/// 下拉选择控件：选项来自样式(Items="值:名称;...")
	/// </summary>
	public class InputComboBox : System.Windows.Forms.UserControl
	{
		private readonly Label myLabel = new Label();
		private readonly ComboBox myComboBox = new ComboBox();

		public InputComboBox()
		{
			myLabel.Dock = DockStyle.Left;
			myLabel.Width = 84;
			myLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			myComboBox.Dock = DockStyle.Fill;
			myComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			myComboBox.Font = new System.Drawing.Font("Noto Sans CJK SC", 9);
			this.Controls.Add(myComboBox);
			this.Controls.Add(myLabel);
		}

		internal void Build(System.Xml.Linq.XElement Style)
		{
			myLabel.Text = InputStyles.Attr(Style, "Caption");
			foreach (string s in InputStyles.Attr(Style, "Items").Split(';'))
				myComboBox.Items.Add(new GroupRadioButton.Item(s));
		}

		public object SelectedValue
		{
			get { return myComboBox.SelectedItem == null ? null : ((GroupRadioButton.Item)myComboBox.SelectedItem).Value; }
		}

		public object Value
		{
			get { return SelectedValue; }
			set
			{
				// Clearing first means a value with no matching item leaves nothing selected. If
				// several items share the value, the last one wins.
				myComboBox.SelectedIndex = -1;
				foreach (GroupRadioButton.Item i in myComboBox.Items)
					if (value != null && i.Value == value.ToString().Trim())
						myComboBox.SelectedItem = i;
			}
		}
	}

	/// <summary>
	/// 单选组：value为选中项的值
	/// </summary>
	public class GroupRadioButton : GroupBox
	{
		internal class Item
		{
			/// <summary>
			/// "01:Cash" gives Value 01 and Text Cash, and "a:b:c" gives Value a and Text b:c. With
			/// no colon, both are the whole string.
			/// </summary>
			public Item(string s) { Value = s.Split(':')[0]; Text = s.Substring(s.IndexOf(':') + 1); }
			public string Value;
			public string Text;
			public override string ToString() { return Text; }
		}

		internal int Build(System.Xml.Linq.XElement Style)
		{
			// Radios start 18 below the caption, spaced 24 apart. Three items return 90, which
			// Place turns into a height of 96.
			int y = 18;
			foreach (string s in InputStyles.Attr(Style, "Items").Split(';'))
			{
				Item myItem = new Item(s);
				RadioButton myRadio = new RadioButton();
				myRadio.Name = Name + myItem.Value;
				myRadio.Text = myItem.Text;
				myRadio.Tag = myItem.Value;
				myRadio.SetBounds(12, y, 200, 22);
				this.Controls.Add(myRadio);
				y += 24;
			}
			return y;
		}

		public object value
		{
			get
			{
				foreach (Control c in Controls)
					if (((RadioButton)c).Checked)
						return c.Tag;
				return null;
			}
			set
			{
				foreach (Control c in Controls)
					((RadioButton)c).Checked = value != null && c.Tag.ToString() == value.ToString();
			}
		}
	}

	/// <summary>
	/// 按钮
	/// </summary>
	public class XPButton : Button
	{
	}
}
