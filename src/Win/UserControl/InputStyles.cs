/*
 * Builds a data-entry screen from a style XML file and moves values in and out of the inputs it
 * creates. Build loads the file and lays out every element except Grid and Print in a top panel
 * through the recursive Place. It then docks one GridInput per Grid element below that panel. Each
 * created control keeps its element in Tag, which Attr, Resume and the value helpers read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 界面样式：每个样式编码一个XML文件(Styles\编码.xml)，按样式创建输入控件、按钮与表格
	/// </summary>
	public static class InputStyles
	{
		public static XElement Load(string StylesCode)
		{
			// A missing file makes XElement.Load throw, so Build fails before any control is
			// added.
			return XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Styles", StylesCode + ".xml"));
		}

		public static string Attr(XElement Style, string Name)
		{
			// A missing style or attribute reads as an empty string, never null, so callers
			// compare with "". A control whose Tag is not an XElement also reads "".
			return Style == null || Style.Attribute(Name) == null ? "" : Style.Attribute(Name).Value;
		}

		public static string Attr(Control Input, string Name)
		{
			return Attr(Input.Tag as XElement, Name);
		}

		/// <summary>
		/// 按样式在容器中创建控件：输入控件与按钮依次排列，表格填充其余部分
		/// </summary>
		public static XElement Build(Control Container, string StylesCode)
		{
			XElement myStyle = Load(StylesCode);
			Panel myHead = new Panel();
			myHead.Dock = DockStyle.Top;
			myHead.Height = Place(myHead, myStyle, 6) + 4;
			Container.Controls.Add(myHead);
			foreach (XElement g in myStyle.Elements("Grid"))
			{
				GridInput myGrid = new GridInput();
				myGrid.Build(g);
				myGrid.Dock = DockStyle.Fill;
				Container.Controls.Add(myGrid);
				// Bringing the grid to the front makes it dock after the top panel, so Fill takes
				// only the space left below it.
				myGrid.BringToFront();
			}
			return myStyle;
		}

		private static int Place(Control Parent, XElement Style, int Top)
		{
			// Layout uses columns 236 pixels wide, 3 by default. A non-numeric Columns or Width
			// makes int.Parse throw.
			int iColumns = Attr(Style, "Columns") == "" ? 3 : int.Parse(Attr(Style, "Columns")), x = 0, y = Top, h = 0;
			foreach (XElement e in Style.Elements().Where(e => e.Name != "Grid" && e.Name != "Print"))
			{
				Control c = e.Name == "Group" ? new GroupBox() : e.Name == "Button" ? new XPButton()
					: Attr(e, "Kind") == "Combo" ? new InputComboBox() : Attr(e, "Kind") == "Radio" ? (Control)new GroupRadioButton() : new MyInputText();
				// Name and Tag are set before GroupRadioButton.Build, which names its radios from
				// Name, and before Resume reads Tag.
				c.Name = Attr(e, "Name");
				c.Tag = e;
				if (c is MyInputText)
					((MyInputText)c).Caption = Attr(e, "Caption");
				else
					c.Text = Attr(e, "Caption");
				int w = Attr(e, "Width") == "" ? 230 : int.Parse(Attr(e, "Width"));
				if (c is GroupBox)
					c.Height = (c is GroupRadioButton ? ((GroupRadioButton)c).Build(e) : Place(c, e, 18)) + 6;
				else
					c.Height = 24;
				if (c is InputComboBox)
					((InputComboBox)c).Build(e);
				Parent.Controls.Add(c);
				if (Attr(e, "Visible") == "0")
				{
					c.Visible = false;
					// Hidden controls stay in the container, so Inputs and Resume still reach
					// them, but they take no place in the layout.
					continue;
				}
				// A row wraps when the next control would pass the row width, and before any
				// group. With 3 columns, 230-wide inputs sit at x 6, 242 and 478, and a fourth
				// would end at 938 > 708, so it moves to y + 28. A group then spans the whole row,
				// so whatever follows it wraps too.
				if (x > 0 && (x + w > iColumns * 236 || c is GroupBox))
				{
					x = 0;
					y += h + 4;
					h = 0;
				}
				c.SetBounds(x + 6, y, c is GroupBox ? iColumns * 236 - 6 : w, c.Height);
				x += c is GroupBox ? iColumns * 236 : w + 6;
				h = Math.Max(h, c.Height);
			}
			Resume(Parent);
			return y + h;
		}

		/// <summary>
		/// 容器内的全部输入控件
		/// </summary>
		public static IEnumerable<Control> Inputs(Control Container)
		{
			// Recurses through panels and groups but not into GridInput, and returns a radio group
			// as one input rather than as its radios.
			foreach (Control c in Container.Controls)
			{
				if (c is MyInputText || c is InputComboBox || c is GroupRadioButton)
					yield return c;
				else if (!(c is GridInput))
					foreach (Control i in Inputs(c))
						yield return i;
			}
		}

		public static object GetValue(Control Input)
		{
			if (Input is InputComboBox)
				return ((InputComboBox)Input).Value;
			if (Input is GroupRadioButton)
				return ((GroupRadioButton)Input).value;
			return Input.Text;
		}

		public static void SetValue(Control Input, object Value)
		{
			// null and DBNull become "" and other values are trimmed. A combo or radio group with
			// no matching item ends up with nothing selected.
			string s = Value == null || Value is DBNull ? "" : Value.ToString().Trim();
			if (Input is InputComboBox)
				((InputComboBox)Input).Value = s;
			else if (Input is GroupRadioButton)
				((GroupRadioButton)Input).value = s;
			else
				Input.Text = s;
		}

		/// <summary>
		/// 输入控件恢复为样式缺省值(Keep="1"的保留当前值)
		/// </summary>
		public static void Resume(Control Container)
		{
			foreach (Control c in Inputs(Container))
				if (Attr(c, "Keep") != "1")
				{
					string s = Attr(c, "Default");
					// "{Today}" becomes today's date as yyyy-MM-dd. An absent Default clears the
					// input.
					SetValue(c, s == "{Today}" ? DateTime.Today.ToString("yyyy-MM-dd") : s);
					if (c is MyInputText)
						((MyInputText)c).ValidityValue = "";
				}
		}

		/// <summary>
		/// 编码参照：在服务器资料表Table中按编码列查找
		/// </summary>
		public static DataRow Lookup(string Table, string CodeColumn, string Code)
		{
			DataSet myDataSet = new AccessDataSet().CreatInDataSet("Gy_Lookup");
			DataTable myCondition = myDataSet.Tables.Add("QueryCondition");
			myCondition.Columns.Add("Name");
			myCondition.Columns.Add("Value");
			myCondition.Rows.Add(new object[] { "Table", Table });
			myCondition.Rows.Add(new object[] { CodeColumn, Code });
			DataSet returnDS;
			// A failed call or an empty ReturnTable gives null. With several matches, only the
			// first row is used.
			if (StaticVariable.sZENLEREXWebService.Execute(myDataSet, out returnDS) && returnDS.Tables["ReturnTable"].Rows.Count > 0)
				return returnDS.Tables["ReturnTable"].Rows[0];
			return null;
		}
	}
}
