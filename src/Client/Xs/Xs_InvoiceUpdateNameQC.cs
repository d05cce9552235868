/*
 * Query condition dialog that closes on OK only when the base form builds a condition string
 * successfully. The default button restores its inputs through the base form.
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
	/// Xs_InvoiceUpdateNameQC 的摘要说明。
	/// </summary>
	public class Xs_InvoiceUpdateNameQC : FrmQueryConditionInput
	{
		private System.ComponentModel.Container components = null;

		public Xs_InvoiceUpdateNameQC()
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
            this.SuspendLayout();
            // 
            // OkButton
            // 
            this.OkButton.Visible = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // DefaultButton
            // 
            this.DefaultButton.Visible = true;
            this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
            // 
            // Xs_InvoiceUpdateNameQC
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(346, 229);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.OkButton,
                                                                           this.DefaultButton});
            this.InputControlsStylesCode = "Xs_InvoiceUpdateNameQC";
            this.Name = "Xs_InvoiceUpdateNameQC";
            this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Calls the base InputControlResume to reset the condition inputs.
		/// </summary>
		private void DefaultButton_Click(object sender, System.EventArgs e)
		{
			base.InputControlResume();
		}

		/// <summary>
		/// If CreateQueryConditionString returns false the form stays open, so the user can correct
		/// the inputs.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			if(CreateQueryConditionString())
				this.Close();
		}	
	}
}
