/*
 * Maximized list form that shows invoice query results in gridQuery1 and opens Xs_Invoice forms to
 * browse, copy or add invoices. Toolbar clicks and shortcut keys are routed by button Tag strings,
 * checked by SecurityOperation, and then handled by AddRowOperation, BrowseRowOperation or
 * QueryButtonOperation. Before an invoice form opens, the base UpdateBrowseRowQueryCondition runs.
 * The form then gets BrowseRowQueryCondition, QueryReturnTable and a BillIdNumberCode taken from a
 * type dialog or from the row's BillCode column. Conditions are built in Xs_InvoiceQC and run by
 * the base QueryOperation, and Refresh reruns the stored condition.
 */
namespace ZENLEREX.Client.Xs
{
    using ZENLEREX.Win.Frm;
    using ZENLEREX.Win.Common;
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;

    public class Xs_InvoiceList : FrmList
    {
        /// <summary>
        /// The Tag strings set on these buttons, not the field names, drive both the click dispatch
        /// and SecurityOperation, so renaming a Tag breaks both.
        /// </summary>
        private ToolBarButton AddButton;
        private ToolBarButton ExitButton;
        private IContainer components = null;
        private ToolBarButton CopyButton;
        private ToolBarButton RefreshButton;
        private ToolBarButton SysHelpButton;
        private ToolBarButton toolBarButton5;
        private ToolBarButton toolBarButton4;
        private ToolBarButton BrowseButton;
        private ToolBarButton QueryButton;
        private ToolBarButton toolBarButton1;

        public Xs_InvoiceList() => 
            this.InitializeComponent();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets FrmList properties, including BrowseQueryConditionColmnsCode, which names the key
        /// column "InvoiceMainID" that BrowseRowOperation checks. It also wires the grid
        /// double-click, toolbar click and KeyDown handlers. The AddRange order is the order the
        /// buttons appear on the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager manager = new System.Resources.ResourceManager(typeof(Xs_InvoiceList));
            this.CopyButton = new System.Windows.Forms.ToolBarButton();
            this.AddButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
            this.RefreshButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
            this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.BrowseButton = new System.Windows.Forms.ToolBarButton();
            this.QueryButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            ((System.ComponentModel.ISupportInitialize)(this.BrowseRowQueryCondition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridQuery1)).BeginInit();
            this.gridQuery1.Name = "gridQuery1";
            this.gridQuery1.Rows.Count = 2;
            this.gridQuery1.DoubleClick += new EventHandler(this.gridQuery1_DoubleClick);
            this.toolBarBase.Buttons.AddRange(new ToolBarButton[] { this.BrowseButton, this.CopyButton, this.AddButton, this.toolBarButton5, this.QueryButton, this.RefreshButton, this.toolBarButton4, this.SysHelpButton, this.ExitButton });
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.Size = new System.Drawing.Size(1176, 43);
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(manager.GetObject("imageListBase.ImageStream")));
            this.TitleBar.Name = "TitleBar";
            this.CopyButton.ImageIndex = 7;
            this.CopyButton.Tag = "CopyButton";
            this.CopyButton.Text = "复制";
            this.CopyButton.ToolTipText = "通过复制当前单据内容来新增一张单据(Ctrl+C)";
            this.AddButton.ImageIndex = 3;
            this.AddButton.Tag = "AddButton";
            this.AddButton.Text = "新增";
            this.AddButton.ToolTipText = "新增一张单据(F5)";
            this.toolBarButton5.Pushed = true;
            this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.RefreshButton.ImageIndex = 8;
            this.RefreshButton.Tag = "RefreshButton";
            this.RefreshButton.Text = "刷新";
            this.RefreshButton.ToolTipText = "刷新当前表格内容";
            this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.SysHelpButton.ImageIndex = 9;
            this.SysHelpButton.Tag = "SysHelpButton";
            this.SysHelpButton.Text = "帮助";
            this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
            this.ExitButton.ImageIndex = 10;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            this.BrowseButton.ImageIndex = 6;
            this.BrowseButton.Tag = "BrowseButton";
            this.BrowseButton.Text = "浏览";
            this.BrowseButton.ToolTipText = "浏览当前单据详细内容";
            this.QueryButton.ImageIndex = 11;
            this.QueryButton.Tag = "QueryButton";
            this.QueryButton.Text = "查询";
            this.QueryButton.ToolTipText = "查询(Ctrl+F)";
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BrowseQueryConditionColmnsCode = "InvoiceMainID";
            this.ClientSize = new System.Drawing.Size(592, 323);
            this.InputControlsStylesCode = "Xs_InvoiceList";
            base.Name = "Xs_InvoiceList";
            this.QueryReturnTableName = "ReturnTable";
            this.ServerQueryOperationObjectCode = "Xs_Invoice_ConditionQuery";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Xs_InvoiceList_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.BrowseRowQueryCondition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridQuery1)).EndInit();
        }

        /// <summary>
        /// Asks for an invoice type in a modal Xs_InvoiceTypeSelect, then opens a new Xs_Invoice in
        /// DataAdd state with that type's code as BillIdNumberCode.
        /// </summary>
        private void AddRowOperation()
        {
            base.UpdateBrowseRowQueryCondition();
            Xs_InvoiceTypeSelect select = new Xs_InvoiceTypeSelect();
            select.ShowDialog();
            Xs_Invoice invoice = new Xs_Invoice();
            invoice.QueryCondition = this.BrowseRowQueryCondition;
            invoice.QueryData = this.QueryReturnTable;
            invoice.OperationState = (int)StaticVariable.OperationStateConst.DataAdd;
            // A null InvoiceType means no type was chosen, so both forms are disposed and nothing
            // opens.
            if (select.InvoiceType == null)
            {
                invoice.Dispose();
                select.Dispose();
                return;
            }
            // Each of the four handled codes is copied unchanged into BillIdNumberCode. Any other
            // non-null value leaves BillIdNumberCode unset, but the form still opens.
            switch (select.InvoiceType)
            {
                case "1460":
                    invoice.BillIdNumberCode = "1460";
                    break;

                case "1461":
                    invoice.BillIdNumberCode = "1461";
                    break;

                case "1462":
                    invoice.BillIdNumberCode = "1462";
                    break;

                case "1463":
                    invoice.BillIdNumberCode = "1463";
                    break;
            }
            select.Dispose();
            // When this list is an MDI child, the invoice opens as a non-modal sibling. Otherwise
            // it is shown modally.
            if (base.MdiParent != null)
            {
                invoice.MdiParent = base.MdiParent;
                invoice.Show();
            }
            else
            {
                invoice.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the current grid row in an Xs_Invoice with the given OperationState and Copy flag.
        /// Browse passes DataBrowse with false, and Copy passes DataAdd with true.
        /// </summary>
        private void BrowseRowOperation(int OperationState, bool Copy)
        {
            // Does nothing when the grid holds only fixed rows or the cursor is on the last fixed
            // row. For example, with Rows.Fixed = 1 and Rows.Count = 1 there are no results, so
            // nothing opens.
            if ((this.gridQuery1.Rows.Count != this.gridQuery1.Rows.Fixed) && (this.gridQuery1.Row != (this.gridQuery1.Rows.Fixed - 1)))
            {
                // The row's InvoiceMainID cell must be non-null and, once trimmed, not "0".
                if ((this.gridQuery1[this.gridQuery1.Row, base.BrowseQueryConditionColmnsCode] != null) && (this.gridQuery1[this.gridQuery1.Row, base.BrowseQueryConditionColmnsCode].ToString().Trim() != "0"))
                {
                    base.UpdateBrowseRowQueryCondition();
                    Xs_Invoice invoice = new Xs_Invoice();
                    invoice.Copy = Copy;
                    invoice.QueryCondition = this.BrowseRowQueryCondition;
                    invoice.OperationState = OperationState;
                    invoice.QueryData = this.QueryReturnTable;
                    // The row's BillCode picks the code. Any value other than the four handled
                    // ones returns before the invoice form is shown.
                    if (this.gridQuery1[this.gridQuery1.Row, "BillCode"].ToString().Trim() == "1460")
                    {
                        invoice.BillIdNumberCode = "1460";
                    }
                    else if (this.gridQuery1[this.gridQuery1.Row, "BillCode"].ToString().Trim() == "1461")
                    {
                        invoice.BillIdNumberCode = "1461";
                    }
                    else if (this.gridQuery1[this.gridQuery1.Row, "BillCode"].ToString().Trim() == "1462")
                    {
                        invoice.BillIdNumberCode = "1462";
                    }
                    else if (this.gridQuery1[this.gridQuery1.Row, "BillCode"].ToString().Trim() == "1463")
                    {
                        invoice.BillIdNumberCode = "1463";
                    }
                    else
                    {
                        return;
                    }
                    if (base.MdiParent != null)
                    {
                        invoice.MdiParent = base.MdiParent;
                        invoice.Show();
                    }
                    else
                    {
                        invoice.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// With true, shows Xs_InvoiceQC modally and runs the query only if the dialog produced a
        /// QueryCondition; otherwise the previous condition is kept. With false (Refresh), reruns
        /// the stored condition, or does nothing if no query has run yet.
        /// </summary>
        private void QueryButtonOperation(bool bShowDialog)
        {
            if (bShowDialog)
            {
                Xs_InvoiceQC myXs_InvoiceQC = new Xs_InvoiceQC();
                myXs_InvoiceQC.ShowDialog();
                if (myXs_InvoiceQC.QueryCondition != null)
                {
                    base.QueryCondition = myXs_InvoiceQC.QueryCondition;
                    if (base.QueryCondition != null)
                    {
                        base.QueryOperation();
                    }
                }
                myXs_InvoiceQC.Dispose();
            }
            else if (base.QueryCondition != null)
            {
                base.QueryOperation();
            }
        }

        /// <summary>
        /// Double-click acts like Browse. No security check is made, since SecurityOperation only
        /// restricts Copy and Add.
        /// </summary>
        private void gridQuery1_DoubleClick(object sender, EventArgs e)
        {
            this.BrowseRowOperation((int)StaticVariable.OperationStateConst.DataBrowse, false);
        }

        /// <summary>
        /// Buttons without a Tag, such as separators, are ignored. The security check runs before
        /// the dispatch switch, so a refused Copy or Add does nothing.
        /// </summary>
        private void toolBarBase_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (e.Button.Tag != null)
            {
                if (this.SecurityOperation(sender, e.Button.Tag.ToString()))
                {
                    switch (e.Button.Tag.ToString())
                    {
                        case "CopyButton":
                            this.BrowseRowOperation((int)StaticVariable.OperationStateConst.DataAdd, true);
                            break;
                        case "AddButton":
                            this.AddRowOperation();
                            break;
                        case "BrowseButton":
                            this.BrowseRowOperation((int)StaticVariable.OperationStateConst.DataBrowse, false);
                            break;
                        case "RefreshButton":
                            this.QueryButtonOperation(false);
                            break;
                        case "SysHelpButton":
                            // Help is raised by sending an F1 keystroke rather than by calling any
                            // method.
                            SendKeys.Send("{F1}");
                            break;
                        case "ExitButton":
                            base.Close();
                            break;
                        case "QueryButton":
                            this.QueryButtonOperation(true);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// F5 triggers Add, Ctrl+F triggers Query and Ctrl+C triggers Copy, each only while the
        /// matching button is Enabled. Ctrl+F skips SecurityOperation, which returns true for
        /// QueryButton anyway.
        /// </summary>
        private void Xs_InvoiceList_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F5:
                    if (this.AddButton.Enabled && this.SecurityOperation(sender, this.AddButton.Tag.ToString()))
                    {
                        this.AddRowOperation();
                    }
                    break;

                case Keys.F:
                    if (((Control.ModifierKeys & Keys.Control) == Keys.Control) && this.QueryButton.Enabled)
                    {
                        this.QueryButtonOperation(true);
                    }
                    break;

                case Keys.C:
                    if (((Control.ModifierKeys & Keys.Control) == Keys.Control) && this.CopyButton.Enabled && this.SecurityOperation(sender, this.CopyButton.Tag.ToString()))
                    {
                        this.BrowseRowOperation((int)StaticVariable.OperationStateConst.DataAdd, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the CopyButton and AddButton tags are checked, and both against the same menu item
        /// name through CommonFunction.Security. Every other tag, including an empty one, is
        /// allowed.
        /// </summary>
        private bool SecurityOperation(object sender, string KeyString)
        {
            if (KeyString != "")
            {
                string mdiMenuItem_Name = "Xs_CommonInvBill_Edit";
                switch (KeyString)
                {
                    case "CopyButton":
                        return ZENLEREX.Win.Common.CommonFunction.Security(mdiMenuItem_Name);
                    case "AddButton":
                        return ZENLEREX.Win.Common.CommonFunction.Security(mdiMenuItem_Name);
                }
            }
            return true;
        }
    }
}
