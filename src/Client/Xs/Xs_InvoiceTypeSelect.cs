/*
 * Dialog that reads the invoice type chosen in the InvoiceTypeSelect radio group when OK is
 * pressed, stores it, and exposes it to the caller through InvoiceType after the form closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Client.Xs
{
	/// <summary>
	/// Xs_InvoiceTypeSelect 的摘要说明。
	/// </summary>
	public class Xs_InvoiceTypeSelect : FrmQueryConditionInput
	{
		/// <summary>
		/// Set only by OkButton_Click, so it stays null if the form is closed any other way.
		/// </summary>
		private string _InvoiceType;
		
		private System.ComponentModel.Container components = null;

		public Xs_InvoiceTypeSelect()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		#region 释放资源
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			this.OkButton.Name = "OkButton";
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			this.DefaultButton.Name = "DefaultButton";
			this.DefaultButton.Visible = false;
			this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(346, 229);
			this.InputControlsStylesCode = "Xs_InvoiceTypeSelect";
			this.Name = "Xs_InvoiceTypeSelect";
			this.StateExplain = false;

		}
		#endregion
        /// <summary>
        /// Read this after the dialog closes; a null value means OK was not pressed.
        /// </summary>
        public string InvoiceType
        {
            get
            {
                return _InvoiceType;
            }
        }

        /// <summary>
        /// Restores the inputs through the base form, although the designer code hides this button.
        /// </summary>
        private void DefaultButton_Click(object sender, System.EventArgs e)
		{
			base.InputControlResume();
		}

		/// <summary>
		/// Stores the trimmed radio group value before closing, so the caller sees it once
		/// ShowDialog returns.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			_InvoiceType = ((GroupRadioButton)this.FindControl("InvoiceTypeSelect")).value.ToString().Trim();
			this.Close();
		}
	}
}
