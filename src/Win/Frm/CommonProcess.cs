/*
 * Holds helpers shared by bill forms: checking the input controls inside a container, turning
 * their filled values into a QueryCondition table, and printing or previewing a bill. The first
 * two walk InputStyles.Inputs of the container and read each control with InputStyles.GetValue, so
 * they see the same controls in the same order. ShowPrint reads the Print section of the named
 * style and takes the header row and the RefConsignSubList lines from the FrmBill's data. It then
 * draws a title, paired header fields, a line grid with a total row, and footer fields, all in one
 * page pass.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 公共处理：输入检查、查询条件、单据打印
	/// </summary>
	public class CommonProcess
	{
		/// <summary>
		/// 检查容器内输入控件：参照合法、必录、数字、日期
		/// </summary>
		public bool DataValidity(Control Container)
		{
			// Stops at the first control that fails a check. It shows that one message, moves
			// focus to the control and returns false, so at most one message appears per call.
			foreach (Control c in InputStyles.Inputs(Container))
			{
				object o = InputStyles.GetValue(c);
				string s = o == null ? "" : o.ToString().Trim(), sCaption = "\"" + InputStyles.Attr(c, "Caption") + "\"";
				decimal d;
				DateTime t;
				// A non-empty ValidityValue on a MyInputText is used as the message itself and
				// comes before the other checks. The number and date checks skip blank values, so
				// a blank field that is not Required passes.
				string sMessage = c is MyInputText && ((MyInputText)c).ValidityValue != "" ? ((MyInputText)c).ValidityValue
					: InputStyles.Attr(c, "Required") == "1" && s == "" ? sCaption + "不能为空！"
					: InputStyles.Attr(c, "Type") == "Number" && s != "" && !decimal.TryParse(s, out d) ? sCaption + "必须是数字！"
					: InputStyles.Attr(c, "Type") == "Date" && s != "" && !DateTime.TryParse(s, out t) ? sCaption + "必须是日期！" : null;
				if (sMessage != null)
				{
					MessageWindow.Show(sMessage, StaticVariable.MessageBoxTitle);
					c.Focus();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 容器内已录入的输入控件组成查询条件表QueryCondition(Name, Value)
		/// </summary>
		public DataSet CreateQueryCondition(Control Container)
		{
			DataSet myDataSet = new DataSet();
			DataTable myTable = myDataSet.Tables.Add("QueryCondition");
			myTable.Columns.Add("Name");
			myTable.Columns.Add("Value");
			foreach (Control c in InputStyles.Inputs(Container))
			{
				object o = InputStyles.GetValue(c);
				// Only controls with a non-blank trimmed value add a row, named by the control's
				// Name, so empty fields add no condition.
				if (o != null && o.ToString().Trim() != "")
					myTable.Rows.Add(new object[] { c.Name, o.ToString().Trim() });
			}
			return myDataSet;
		}

		/// <summary>
		/// 按打印样式(样式文件的Print节)打印单据或预览
		/// </summary>
		public void ShowPrint(string PrintStylesCode, Control Form, object PrintParameter, bool PrintView, bool ShowPrintDialog)
		{
			XElement myStyle = InputStyles.Load(PrintStylesCode).Element("Print");
			// Form must be a FrmBill; the cast throws for any other control.
			FrmBill myBill = (FrmBill)Form;
			DataSet myData = myBill.GetBillData;
			// Only the first row of the main table is used for the title, header fields and
			// footers.
			DataRow myMain = myData.Tables[myBill.MainTableName].Rows[0];
			DataTable myLines = myData.Tables["RefConsignSubList"];
			PrintDocument myDocument = new PrintDocument();
			myDocument.DocumentName = Form.Text;
			myDocument.PrintPage += delegate (object sender, PrintPageEventArgs e)
			{
				using (Font myFont = new Font("Noto Sans CJK SC", 9), myTitleFont = new Font("Noto Sans CJK SC", 16, FontStyle.Bold))
				{
					Graphics g = e.Graphics;
					// Mono的打印Graphics把页面的1/100英寸单位当作磅(1/72英寸)
					if (!PrintView && Type.GetType("Mono.Runtime") != null)
						g.ScaleTransform(72f / 100, 72f / 100);
					// Positions are in page units of 1/100 inch. When printing on Mono, the scale
					// above turns the margin of 100 into 72 points, one inch. h is the row height
					// shared by header pairs, grid rows and footers.
					float x = e.MarginBounds.Left, y = e.MarginBounds.Top, h = 22;
					string sTitle = myMain[InputStyles.Attr(myStyle, "Title")].ToString();
					g.DrawString(sTitle, myTitleFont, Brushes.Black, x + (e.MarginBounds.Width - g.MeasureString(sTitle, myTitleFont).Width) / 2, y);
					y += 40;
					int i = 0;
					foreach (XElement f in myStyle.Elements("Field"))
					{
						// Header fields go two per row: even-indexed fields at the left margin and
						// odd ones half the margin width further right. y advances only after
						// every second field, so fields 0 and 1 share a row and field 2 starts the
						// next.
						g.DrawString(InputStyles.Attr(f, "Caption") + "：" + myMain[InputStyles.Attr(f, "Name")], myFont, Brushes.Black, x + (i % 2) * e.MarginBounds.Width / 2, y);
						if (++i % 2 == 0)
							y += h;
					}
					// With an odd field count this moves past the last half-filled row. With an
					// even count it leaves one empty row before the grid.
					y += h + 6;
					XElement[] myColumns = myStyle.Elements("Column").ToArray();
					// r = -1 draws the column captions, 0 to Count-1 draw the lines, and r = Count
					// draws the total row.
					for (int r = -1; r <= myLines.Rows.Count; r++)
					{
						float cx = x;
						foreach (XElement c in myColumns)
						{
							string sName = InputStyles.Attr(c, "Name");
							// In the total row, a column with Sum=1 shows the sum of its values,
							// with DBNull counted as 0; for example, lines holding 2 and 3 give 5.
							// The column starting at the left margin otherwise shows the total
							// label, and the other columns stay blank.
							string s = r < 0 ? InputStyles.Attr(c, "Caption") : r < myLines.Rows.Count ? myLines.Rows[r][sName].ToString()
								: InputStyles.Attr(c, "Sum") == "1" ? myLines.Rows.Cast<DataRow>().Sum(l => l[sName] == DBNull.Value ? 0 : decimal.Parse(l[sName].ToString())).ToString() : cx == x ? "合计" : "";
							g.DrawString(s, myFont, Brushes.Black, cx + 2, y + 3);
							// Each column's Width attribute moves the next column right and must
							// parse as a float.
							cx += float.Parse(InputStyles.Attr(c, "Width"));
						}
						y += h;
					}
					y += 6;
					foreach (XElement f in myStyle.Elements("Foot"))
					{
						g.DrawString(InputStyles.Attr(f, "Caption") + "：" + myMain[InputStyles.Attr(f, "Name")], myFont, Brushes.Black, x, y);
						y += h;
					}
				}
			};
			// Preview shows the document in a dialog. Otherwise the document prints directly, or
			// only after the print dialog is confirmed when ShowPrintDialog is true; cancelling
			// that dialog prints nothing.
			if (PrintView)
				using (PrintPreviewDialog myPreview = new PrintPreviewDialog())
				{
					myPreview.Document = myDocument;
					myPreview.Text = "打印预览 - " + Form.Text;
					myPreview.ClientSize = new Size(800, 760);
					myPreview.StartPosition = FormStartPosition.CenterScreen;
					myPreview.ShowDialog();
				}
			else if (!ShowPrintDialog || new PrintDialog { Document = myDocument }.ShowDialog() == DialogResult.OK)
				myDocument.Print();
		}
	}
}
