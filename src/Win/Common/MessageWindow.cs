/*
 * Shows a fixed-size modal dialog in place of the standard message box, with the text in a label
 * and either one OK button or Yes and No buttons. The clicked button's DialogResult closes the
 * dialog and becomes what Show returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统消息窗口
	/// </summary>
	public class MessageWindow : Form
	{
		private MessageWindow(string Text, string Caption, MessageBoxButtons Buttons)
		{
			this.Text = Caption;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.MinimizeBox = this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.ClientSize = new Size(360, 130);
			Label myLabel = new Label();
			myLabel.Name = "MessageLabel";
			myLabel.Text = Text;
			myLabel.SetBounds(12, 12, 336, 70);
			this.Controls.Add(myLabel);
			DialogResult[] myResults = Buttons == MessageBoxButtons.YesNo ? new DialogResult[] { DialogResult.Yes, DialogResult.No } : new DialogResult[] { DialogResult.OK };
			for (int i = 0; i < myResults.Length; i++)
			{
				Button myButton = new Button();
				myButton.Name = myResults[i] + "Button";
				myButton.Text = myResults[i] == DialogResult.Yes ? "是" : myResults[i] == DialogResult.No ? "否" : "确定";
				myButton.DialogResult = myResults[i];
				// Buttons are right-aligned 90 pixels apart. With Yes/No, Yes sits at x=180 and No
				// at x=270, and a single OK sits at x=270.
				myButton.SetBounds(360 - (myResults.Length - i) * 90, 92, 80, 26);
				this.Controls.Add(myButton);
			}
			// Controls[1] is the first button added after the label, so Enter triggers OK or Yes.
			this.AcceptButton = (Button)this.Controls[1];
		}

		public static DialogResult Show(string Text, string Caption)
		{
			return Show(Text, Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static DialogResult Show(string Text, string Caption, MessageBoxButtons Buttons, MessageBoxIcon Icon)
		{
			// The using block disposes the dialog once ShowDialog has returned its result.
			using (MessageWindow myWindow = new MessageWindow(Text, Caption, Buttons))
				return myWindow.ShowDialog();
		}
	}
}
