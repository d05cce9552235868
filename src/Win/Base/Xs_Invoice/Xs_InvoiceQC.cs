/*
 * Query-condition dialog for Xs_InvoiceList. OK builds the condition through the base
 * CreateQueryConditionString and closes only when that returns true, after which the caller reads
 * QueryCondition.
 */
namespace ZENLEREX.Client.Xs
{
    using ZENLEREX.Win.Frm;
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;

    public class Xs_InvoiceQC : FrmQueryConditionInput
    {
        private Container components = null;

        public Xs_InvoiceQC()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.OkButton.Visible = true;
            this.OkButton.Click += new EventHandler(this.OkButton_Click);
            this.DefaultButton.Visible = true;
            this.DefaultButton.Click += new EventHandler(this.DefaultButton_Click);
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(346, 229);
            this.Controls.AddRange(new Control[] { this.OkButton, this.DefaultButton });
            this.InputControlsStylesCode = "Xs_InvoiceQC";
            this.Name = "Xs_InvoiceQC";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Calls the base InputControlResume and leaves the dialog open.
        /// </summary>
        private void DefaultButton_Click(object sender, EventArgs e)
        {
            base.InputControlResume();
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // A false result keeps the dialog open for correction.
            if (base.CreateQueryConditionString())
            {
                base.Close();
            }
        }
    }
}
