/*
 * Modal dialog for entering query conditions. Setting the style code builds the inputs onto the
 * form, resizes the dialog around the built panel and moves the buttons and the empty-condition
 * note to its bottom. CreateQueryConditionString validates the inputs and stores the built
 * condition set in QueryCondition, and InputControlResume restores the inputs' defaults.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 查询条件输入窗口：输入控件来自InputControlsStylesCode
	/// </summary>
	public class FrmQueryConditionInput : Form
	{
		protected Button OkButton = new Button();
		protected Button DefaultButton = new Button();
		private readonly Label myExplain = new Label();
		private string _InputControlsStylesCode;

		public FrmQueryConditionInput()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.MinimizeBox = this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.Text = "查询条件";
			this.ClientSize = new Size(346, 229);
			OkButton.Name = "OkButton";
			OkButton.Text = "确定";
			DefaultButton.Name = "DefaultButton";
			DefaultButton.Text = "默认";
			OkButton.SetBounds(166, 196, 80, 26);
			DefaultButton.SetBounds(256, 196, 80, 26);
			OkButton.Anchor = DefaultButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			myExplain.Text = "空条件不参与查询";
			myExplain.SetBounds(8, 200, 150, 20);
			myExplain.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.Controls.AddRange(new Control[] { OkButton, DefaultButton, myExplain });
			// Enter presses OK.
			this.AcceptButton = OkButton;
		}

		public string InputControlsStylesCode
		{
			get { return _InputControlsStylesCode; }
			set
			{
				_InputControlsStylesCode = value;
				InputStyles.Build(this, value);
				// The last Panel among the form's direct children determines the dialog's size.
				Control myHead = this.Controls.OfType<Panel>().Last();
				// Width is the larger of the current width and the panel's rightmost child edge
				// plus a 12-pixel margin (0 for an empty panel), and height is the panel height
				// plus 44 for the button row. For example, a child ending at x=400 in a 180-high
				// panel gives 412×224.
				this.ClientSize = new Size(Math.Max(this.ClientSize.Width, myHead.Controls.Cast<Control>().Select(c => c.Right + 12).DefaultIfEmpty(0).Max()), myHead.Height + 44);
				// Buttons sit 33 pixels above the bottom edge, with OK 180 and Default 90 pixels
				// left of the right edge.
				OkButton.Location = new Point(this.ClientSize.Width - 180, this.ClientSize.Height - 33);
				DefaultButton.Location = new Point(this.ClientSize.Width - 90, this.ClientSize.Height - 33);
				myExplain.Location = new Point(8, this.ClientSize.Height - 29);
			}
		}

		public bool StateExplain
		{
			get { return myExplain.Visible; }
			set { myExplain.Visible = value; }
		}

		/// <summary>查询条件(表QueryCondition)，未确定时为null</summary>
		public DataSet QueryCondition { get; set; }

		public Control FindControl(string Name)
		{
			return this.Controls.Find(Name, true).FirstOrDefault();
		}

		public void InputControlResume()
		{
			InputStyles.Resume(this);
		}

		public bool CreateQueryConditionString()
		{
			CommonProcess myCommonProcess = new CommonProcess();
			// When the inputs are invalid, QueryCondition keeps its previous value.
			if (!myCommonProcess.DataValidity(this))
				return false;
			QueryCondition = myCommonProcess.CreateQueryCondition(this);
			return true;
		}
	}
}
