/*
 * Runs a sales invoice bill form on top of FrmBill. Toolbar clicks and shortcut keys first pass a
 * permission check keyed on the button Tag. They then run add, update, save, delete, check,
 * invalidation, navigation, reference, print and gold-tax actions through the base class's server
 * operations. OperationState picks the live buttons, and ToolStateData refines them from the
 * header's Checker and InvalideMaker fields after each browse. An edit in the line grid cascades
 * through quantity, auxiliary quantity, prices, tax rate and amounts, and GridChangeFor then
 * derives local-currency amounts from the AccRate header field. Header edits re-run pricing,
 * customer product lookup or order loading, and the invoice total is shown in Chinese capital
 * characters.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.Common;
using System.Data;
using ZENLEREX.Client.Xs.InvoiceGoldTax;
using C1.Win.C1FlexGrid;
namespace ZENLEREX.Client.Xs
{
	/// <summary>
	/// Xs_Invoice 的摘要说明。
	/// </summary>
	public class Xs_Invoice : ZENLEREX.Win.Frm.FrmBill
    {
        /// <summary>
        /// Each toolbar button's Tag string is what SecurityOperation and toolBarBase_ButtonClick
        /// match on. Changing a Tag changes both the permission key the button is checked against
        /// and the action it runs.
        /// </summary>
        private System.Windows.Forms.ToolBarButton AddButton;
        private System.Windows.Forms.ToolBarButton UpdateButton;
        private System.Windows.Forms.ToolBarButton DelButton;
        private System.Windows.Forms.ToolBarButton SaveButton;
        private System.Windows.Forms.ToolBarButton QuitButton;
        private System.Windows.Forms.ToolBarButton HeadRowButton;
        private System.Windows.Forms.ToolBarButton TopRowButton;
        private System.Windows.Forms.ToolBarButton DownRowButton;
        private System.Windows.Forms.ToolBarButton EndRowButton;
        private System.Windows.Forms.ToolBarButton toolBarButton2;
        private System.Windows.Forms.ToolBarButton ExitButton;
        private System.Windows.Forms.ToolBarButton toolBarButton3;
        private System.Windows.Forms.ToolBarButton AbandonCheckButton;
        private System.Windows.Forms.ToolBarButton CheckButton;
        private System.Windows.Forms.ToolBarButton SysHelpButton;
        private System.Windows.Forms.ToolBarButton toolBarButton6;
        private System.Windows.Forms.ToolBarButton toolBarButton5;
        private System.Windows.Forms.ToolBarButton ReferButton;
        /// <summary>
        /// Drop-down for the Refer button. Load switches the button between a plain push button and
        /// a drop-down depending on BillIdNumberCode.
        /// </summary>
        private System.Windows.Forms.ContextMenu ReferMenu;
        private System.Windows.Forms.MenuItem ReferConsign;
        private System.Windows.Forms.MenuItem ReferInvoice;
        private System.Windows.Forms.ToolBarButton InvalideButton;
        private System.Windows.Forms.ToolBarButton ReNewButton;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.ToolBarButton PrintViewButton2;
        private System.Windows.Forms.ToolBarButton PrintButton2;
        private System.Windows.Forms.ToolBarButton toolBarButton4;
        /// <summary>
        /// Drop-down for the gold-tax button. Each item re-checks the gold-tax permission through
        /// the parameterless SecurityOperation overload.
        /// </summary>
        private System.Windows.Forms.ContextMenu GoldTaxMenu;
        private System.Windows.Forms.MenuItem GoldTaxMakeItem;
        private System.Windows.Forms.MenuItem GoldTaxPrintItem;
        private System.Windows.Forms.MenuItem GoldTaxCancelItem;
        private System.Windows.Forms.ToolBarButton GoldTaxButton;
        private System.Windows.Forms.ToolBarButton toolBarButton7;
        /// <summary>
        /// Created by the first gold-tax action and reused for the life of the form. The taxtype
        /// passed to its constructor at that moment stays fixed for every later call.
        /// </summary>
        private XS_InvGoldTax gtx;
        private System.Windows.Forms.MenuItem InvoiceApplyItem;
        private System.Windows.Forms.ToolBarButton UpdateNameButton;
        /// <summary>
        /// Viewing-only flag set through IsBrower. When it is true before Load runs, Load skips
        /// ToolState.
        /// </summary>
        private bool isbrower = false;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Copy of the line table from the last consign or invoice-apply reference. Grid2 is built
        /// from it; GetSumInvSub renames this copy to QueryCondition while summarizing it.
        /// </summary>
        private DataTable _dtInvConRef = null;
        
        /// <summary>
        /// InitializeComponent also sets the FrmBill properties that every operation below reads:
        /// the server operation codes, BillIdNumberCode and the header field names.
        /// </summary>
        public Xs_Invoice()
        {      
            InitializeComponent();            
        }
        
		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only container-owned components are released, and only when disposing is true;
			// base.Dispose runs in both cases.
			if( disposing )
			{
                if (components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器 
		/// 修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Xs_Invoice));
            this.AddButton = new System.Windows.Forms.ToolBarButton();
            this.UpdateButton = new System.Windows.Forms.ToolBarButton();
            this.DelButton = new System.Windows.Forms.ToolBarButton();
            this.SaveButton = new System.Windows.Forms.ToolBarButton();
            this.QuitButton = new System.Windows.Forms.ToolBarButton();
            this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
            this.TopRowButton = new System.Windows.Forms.ToolBarButton();
            this.DownRowButton = new System.Windows.Forms.ToolBarButton();
            this.EndRowButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.ExitButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
            this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
            this.CheckButton = new System.Windows.Forms.ToolBarButton();
            this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
            this.ReferButton = new System.Windows.Forms.ToolBarButton();
            this.ReferMenu = new System.Windows.Forms.ContextMenu();
            this.ReferConsign = new System.Windows.Forms.MenuItem();
            this.InvoiceApplyItem = new System.Windows.Forms.MenuItem();
            this.ReferInvoice = new System.Windows.Forms.MenuItem();
            this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
            this.InvalideButton = new System.Windows.Forms.ToolBarButton();
            this.ReNewButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.PrintViewButton2 = new System.Windows.Forms.ToolBarButton();
            this.PrintButton2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
            this.GoldTaxMenu = new System.Windows.Forms.ContextMenu();
            this.GoldTaxMakeItem = new System.Windows.Forms.MenuItem();
            this.GoldTaxPrintItem = new System.Windows.Forms.MenuItem();
            this.GoldTaxCancelItem = new System.Windows.Forms.MenuItem();
            this.GoldTaxButton = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
            this.UpdateNameButton = new System.Windows.Forms.ToolBarButton();
            this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
            this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.PrintButton2,
            this.PrintViewButton2,
            this.toolBarButton4,
            this.AddButton,
            this.UpdateButton,
            this.DelButton,
            this.SaveButton,
            this.QuitButton,
            this.toolBarButton3,
            this.ReferButton,
            this.toolBarButton5,
            this.CheckButton,
            this.AbandonCheckButton,
            this.toolBarButton7,
            this.GoldTaxButton,
            this.toolBarButton6,
            this.InvalideButton,
            this.UpdateNameButton,
            this.ReNewButton,
            this.toolBarButton1,
            this.HeadRowButton,
            this.TopRowButton,
            this.DownRowButton,
            this.EndRowButton,
            this.toolBarButton2,
            this.SysHelpButton,
            this.ExitButton});
            this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
            this.toolBarBase.Name = "toolBarBase";
            this.toolBarBase.Size = new System.Drawing.Size(678, 121);
            this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
            // 
            // PrintButton
            // 
            this.PrintButton.Visible = false;
            // 
            // PrintViewButton
            // 
            this.PrintViewButton.Visible = false;
            // 
            // AddButton
            // 
            this.AddButton.ImageIndex = 0;
            this.AddButton.Tag = "AddButton";
            this.AddButton.Text = "新增";
            this.AddButton.ToolTipText = "新增一张单据(F5)";
            // 
            // UpdateButton
            // 
            this.UpdateButton.ImageIndex = 1;
            this.UpdateButton.Tag = "UpdateButton";
            this.UpdateButton.Text = "修改";
            this.UpdateButton.ToolTipText = "修改当前单据(F3)";
            // 
            // DelButton
            // 
            this.DelButton.ImageIndex = 3;
            this.DelButton.Tag = "DelButton";
            this.DelButton.Text = "删除";
            // 
            // SaveButton
            // 
            this.SaveButton.ImageIndex = 2;
            this.SaveButton.Tag = "SaveButton";
            this.SaveButton.Text = "保存";
            this.SaveButton.ToolTipText = "保存单据(F6)";
            // 
            // QuitButton
            // 
            this.QuitButton.ImageIndex = 4;
            this.QuitButton.Tag = "QuitButton";
            this.QuitButton.Text = "放弃";
            // 
            // HeadRowButton
            // 
            this.HeadRowButton.ImageIndex = 8;
            this.HeadRowButton.Tag = "HeadRowButton";
            this.HeadRowButton.Text = "首张";
            this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
            // 
            // TopRowButton
            // 
            this.TopRowButton.ImageIndex = 9;
            this.TopRowButton.Tag = "TopRowButton";
            this.TopRowButton.Text = "上张";
            this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
            // 
            // DownRowButton
            // 
            this.DownRowButton.ImageIndex = 10;
            this.DownRowButton.Tag = "DownRowButton";
            this.DownRowButton.Text = "下张";
            this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
            // 
            // EndRowButton
            // 
            this.EndRowButton.ImageIndex = 11;
            this.EndRowButton.Tag = "EndRowButton";
            this.EndRowButton.Text = "末张";
            this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
            // 
            // toolBarButton2
            // 
            this.toolBarButton2.Pushed = true;
            this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // ExitButton
            // 
            this.ExitButton.ImageIndex = 13;
            this.ExitButton.Tag = "ExitButton";
            this.ExitButton.Text = "退出";
            // 
            // toolBarButton3
            // 
            this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // AbandonCheckButton
            // 
            this.AbandonCheckButton.ImageIndex = 6;
            this.AbandonCheckButton.Tag = "AbandonCheckButton";
            this.AbandonCheckButton.Text = "弃审";
            // 
            // CheckButton
            // 
            this.CheckButton.ImageIndex = 5;
            this.CheckButton.Tag = "CheckButton";
            this.CheckButton.Text = "审核";
            // 
            // SysHelpButton
            // 
            this.SysHelpButton.ImageIndex = 12;
            this.SysHelpButton.Tag = "SysHelpButton";
            this.SysHelpButton.Text = "帮助";
            this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
            // 
            // toolBarButton6
            // 
            this.toolBarButton6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // ReferButton
            // 
            this.ReferButton.DropDownMenu = this.ReferMenu;
            this.ReferButton.ImageIndex = 7;
            this.ReferButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.ReferButton.Tag = "ReferButton";
            this.ReferButton.Text = "引用";
            // 
            // ReferMenu
            // 
            this.ReferMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.ReferConsign,
            this.InvoiceApplyItem,
            this.ReferInvoice});
            // 
            // ReferConsign
            // 
            this.ReferConsign.Index = 0;
            this.ReferConsign.Text = "销售货单";
            this.ReferConsign.Visible = false;
            this.ReferConsign.Click += new System.EventHandler(this.ReferConsign_Click);
            // 
            // InvoiceApplyItem
            // 
            this.InvoiceApplyItem.Index = 1;
            this.InvoiceApplyItem.Text = "发票申请单";
            this.InvoiceApplyItem.Click += new System.EventHandler(this.InvoiceApplyItem_Click);
            // 
            // ReferInvoice
            // 
            this.ReferInvoice.Index = 2;
            this.ReferInvoice.Text = "销售发票";
            this.ReferInvoice.Click += new System.EventHandler(this.ReferInvoice_Click);
            // 
            // toolBarButton5
            // 
            this.toolBarButton5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // InvalideButton
            // 
            this.InvalideButton.ImageIndex = 17;
            this.InvalideButton.Tag = "InvalideButton";
            this.InvalideButton.Text = "作废";
            // 
            // ReNewButton
            // 
            this.ReNewButton.ImageIndex = 16;
            this.ReNewButton.Tag = "ReNewButton";
            this.ReNewButton.Text = "恢复";
            this.ReNewButton.Visible = false;
            // 
            // toolBarButton1
            // 
            this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // PrintViewButton2
            // 
            this.PrintViewButton2.ImageIndex = 15;
            this.PrintViewButton2.Tag = "PrintViewButton2";
            this.PrintViewButton2.Text = "预览";
            this.PrintViewButton2.ToolTipText = "单据打印预览";
            // 
            // PrintButton2
            // 
            this.PrintButton2.ImageIndex = 14;
            this.PrintButton2.Tag = "PrintButton2";
            this.PrintButton2.Text = "打印";
            this.PrintButton2.ToolTipText = "单据打印";
            // 
            // toolBarButton4
            // 
            this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // GoldTaxMenu
            // 
            this.GoldTaxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.GoldTaxMakeItem,
            this.GoldTaxPrintItem,
            this.GoldTaxCancelItem});
            // 
            // GoldTaxMakeItem
            // 
            this.GoldTaxMakeItem.Index = 0;
            this.GoldTaxMakeItem.Text = "开票";
            this.GoldTaxMakeItem.Click += new System.EventHandler(this.GoldTaxMakeItem_Click);
            // 
            // GoldTaxPrintItem
            // 
            this.GoldTaxPrintItem.Index = 1;
            this.GoldTaxPrintItem.Text = "打印";
            this.GoldTaxPrintItem.Click += new System.EventHandler(this.GoldTaxPrintItem_Click);
            // 
            // GoldTaxCancelItem
            // 
            this.GoldTaxCancelItem.Index = 2;
            this.GoldTaxCancelItem.Text = "作废";
            this.GoldTaxCancelItem.Click += new System.EventHandler(this.GoldTaxCancelItem_Click);
            // 
            // GoldTaxButton
            // 
            this.GoldTaxButton.DropDownMenu = this.GoldTaxMenu;
            this.GoldTaxButton.ImageIndex = 18;
            this.GoldTaxButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.GoldTaxButton.Tag = "GoldTaxButton";
            this.GoldTaxButton.Text = "金税";
            // 
            // toolBarButton7
            // 
            this.toolBarButton7.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // UpdateNameButton
            // 
            this.UpdateNameButton.ImageIndex = 16;
            this.UpdateNameButton.Tag = "UpdateNameButton";
            this.UpdateNameButton.Text = "更名";
            // 
            // Xs_Invoice
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.BillCodeObjectCode = "InvoiceCode";
            this.BillIdNumberCode = "1460";
            this.BillIDObjectCode = "InvoiceMainID";
            this.CheckObjectCode = "Checker";
            this.ClientSize = new System.Drawing.Size(680, 403);
            this.ConsignDataTableName = "BillConsignDataTable";
            this.GetKyYearPeriodDateObjectCode = "BillDate";
            this.InputTextStylesCode = "Xs_InvoiceEdit";
            this.Name = "Xs_Invoice";
            this.QueryConditionObjectCode = "InvoiceMainID";
            this.ServerAbandonCheckOperationObjectCode = "Xs_Invoice_AbandonCheck";
            this.ServerCheckOperationObjectCode = "Xs_Invoice_Check";
            this.ServerDelOperationObjectCode = "Xs_Invoice_Delete";
            this.ServerInsertOperationObjectCode = "Xs_Invoice_Insert";
            this.ServerQueryOperationObjectCode = "Xs_Invoice_QueryOne";
            this.ServerUpdateOperationObjectCode = "Xs_Invoice_Update";
            this.Text = "FrmBill---新增";
            this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.Xs_Invoice_InputGridCellEditChange);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Xs_Invoice_KeyDown);
            this.InputTextTextChangedLeave += new System.EventHandler(this.Xs_Invoice_InputTextTextChangedLeave);
            this.OperationStateChange += new System.EventHandler(this.Xs_Invoice_OperationStateChange);
            this.Load += new System.EventHandler(this.Xs_Invoice_Load);

        }
		#endregion
        
		/// <summary>
		/// Sets button availability from OperationState alone. In add and update modes only Save,
		/// Quit and Refer are usable. Browse mode enables editing, navigation, check, uncheck and
		/// gold tax, and disables Refer. Any other state value leaves the buttons as they were.
		/// Browse enables check and uncheck together, so ToolStateData must run afterwards to keep
		/// only those that fit the loaded bill.
		/// </summary>
		private void ToolState()
		{
			switch(this.OperationState)
			{
				case (int)StaticVariable.OperationStateConst.DataAdd:
					this.AddButton.Enabled = false ;
					this.UpdateButton.Enabled = false ;
					this.DelButton.Enabled = false ;
					this.SaveButton.Enabled = true ;
					this.QuitButton.Enabled = true ;
					this.HeadRowButton.Enabled = false ;
					this.TopRowButton.Enabled =false ;
					this.DownRowButton.Enabled = false ;
					this.EndRowButton.Enabled =false ;
					this.CheckButton.Enabled =false ;
					this.AbandonCheckButton.Enabled =false ;
					this.GoldTaxButton.Enabled = false;
					ReferButton.Enabled =true ;
					this.InvalideButton.Enabled =false ;
					this.ReNewButton.Enabled =false ;
                    // Only add mode resets the grids to the editable line grid. Update mode keeps
                    // whichever grid the loaded bill was showing.
                    this.FindControl(this.GridInputName).Visible = true;
                    this.FindControl("Grid2").Visible = false;
					break ;
				case (int)StaticVariable.OperationStateConst.DataUpdate:
					this.AddButton.Enabled = false ;
					this.UpdateButton.Enabled = false ;
					this.DelButton.Enabled = false ;
					this.SaveButton.Enabled = true ;
					this.QuitButton.Enabled = true ;
					this.HeadRowButton.Enabled = false ;
					this.TopRowButton.Enabled =false ;
					this.DownRowButton.Enabled = false ;
					this.EndRowButton.Enabled =false ;
					this.CheckButton.Enabled =false ;
					this.AbandonCheckButton.Enabled =false ;
					this.GoldTaxButton.Enabled = false;
					ReferButton.Enabled =true ;
					this.InvalideButton.Enabled =false ;
					this.ReNewButton.Enabled =false ;
					break ;
				case (int)StaticVariable.OperationStateConst.DataBrowse:
					this.AddButton.Enabled = true ;
					this.UpdateButton.Enabled = true ;
					this.DelButton.Enabled = true ;
					this.SaveButton.Enabled = false ;
					this.QuitButton.Enabled = false ;
					this.HeadRowButton.Enabled = true ;
					this.TopRowButton.Enabled =true ;
					this.DownRowButton.Enabled = true ;
					this.EndRowButton.Enabled =true ;
					this.CheckButton.Enabled =true ;
					this.AbandonCheckButton.Enabled =true ;
					this.GoldTaxButton.Enabled = true;
					// Referencing only makes sense while a bill is being edited, so browse mode
					// turns it off.
					ReferButton.Enabled =false ;
					// Invalidate and restore stay off here; ToolStateData decides them per bill.
					this.InvalideButton.Enabled =false ;
					this.ReNewButton.Enabled =false ;
					break ;
			}
		}
        
		/// <summary>
		/// Picks the per-bill buttons from the header, testing in order. A non-empty Checker other
		/// than the text null means the bill is checked: only uncheck and gold tax are enabled.
		/// Otherwise a non-empty InvalideMaker means invalidated: only restore is enabled.
		/// Otherwise the bill is open: check and invalidate are enabled. Checked wins when both
		/// fields are set, and the literal text null counts as empty in both tests.
		/// </summary>
		private void ToolStateData()
		{
            if (this.FindControl(this.CheckObjectCode).Text.Trim() != "" && this.FindControl(this.CheckObjectCode).Text.Trim()!= "null")
			{
				this.CheckButton.Enabled =false ;
				this.AbandonCheckButton.Enabled =true ;
				this.GoldTaxButton.Enabled =true ;
				this.InvalideButton.Enabled =false ;
				this.ReNewButton.Enabled =false ;
			}
			else if (this.FindControl("InvalideMaker").Text.Trim() != "" && this.FindControl("InvalideMaker").Text.Trim()!= "null")
			{
				this.InvalideButton.Enabled =false ;
				this.ReNewButton.Enabled =true ;
				this.CheckButton.Enabled =false ;
				this.AbandonCheckButton.Enabled =false ;
				this.GoldTaxButton.Enabled = false;
			}
			else
			{
				this.InvalideButton.Enabled =true ;
				this.ReNewButton.Enabled =false ;
				this.CheckButton.Enabled =true ;
				this.AbandonCheckButton.Enabled =false ;
				this.GoldTaxButton.Enabled =false ;
			}
		}
        
		/// <summary>
		/// Reloads the bill selected by QueryCondition through the query operation code and
		/// refreshes everything derived from it. On success the data is bound. A copy in progress
		/// (Copy) gets only the AccRate lock instead of the checked or invalidated button state,
		/// and the caption is recomputed. On failure in browse mode the inputs are reset and the
		/// server's Exception message is shown. The grid choice and the capital-letter total are
		/// refreshed in both outcomes.
		/// </summary>
		private void BrowseOperation()
		{
			DataSet myDataSet;
            //单据状态浏览
            if (this.QueryOperation(ServerQueryOperationObjectCode, out myDataSet))
            {
                this.BillBrowseData(myDataSet, false);

                if (!Copy)
                    ToolStateData();
                else
                    ControlAccRate();

                TitleChange();
            }
            else
            {
                if (this.OperationState == (int)StaticVariable.OperationStateConst.DataBrowse)
                    this.BillInputControlResume();

                // The out set may be null on failure; only a returned set carries the Exception
                // table that is reported.
                if (myDataSet != null)
                    MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
            }
                // A bill with a ConsignCode shows its summarized referenced lines in Grid2; any
                // other bill shows the editable main grid.
                if ((((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != "")
                   || (((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != string.Empty))
                {
                    this.FindControl(this.GridInputName).Visible = false;
                    this.FindControl("Grid2").Visible = true;
                }
                else
                {
                    this.FindControl(this.GridInputName).Visible = true;
                    this.FindControl("Grid2").Visible = false;
                }
            // Runs last so the total reflects whatever lines the query just bound.
            WriteChinaMoney();
		}
		/// <summary>
		/// Sums the WholeMoney column of Grid and writes its capital-letter form into ChinaMoney. A
		/// null or empty sum counts as 0 and clears the field. A negative sum also ends up empty,
		/// because ChangeMoneyToChinese returns an empty string below 0.01. For example, a sum of
		/// 12.50 becomes 壹拾贰元伍角整.
		/// </summary>
		private void WriteChinaMoney()
		{
			ZENLEREX.Win.UserControl.GridInput myGridInput;
			myGridInput=(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
			decimal DecWholeMoney=0;
			if(myGridInput.GetSumColmnValue("WholeMoney")!=null&&myGridInput.GetSumColmnValue("WholeMoney").ToString()!="")
			{
				DecWholeMoney=decimal.Parse(myGridInput.GetSumColmnValue("WholeMoney").ToString());
			}
			if(DecWholeMoney==0)
			{
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ChinaMoney")).Text="";
			}
			else
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ChinaMoney")).Text =this.ChangeMoneyToChinese(DecWholeMoney);
			
		}
		/// <summary>
		/// Per-line rules checked after the base validation, stopping at the first failing row with
		/// a message. A package code is required when IsPackageManage is true, and a grade code
		/// when IsGradeManage is true. A customer product code and name must be filled together.
		/// The row number in the message is the grid index i, which counts from Rows.Fixed. Flags
		/// go through bool.Parse, so non-null cells must hold True or False text.
		/// </summary>
		private bool ThisBillDataValidity(ZENLEREX.Win.UserControl.GridInput _GridInput)
		{
			//单据内容合法性
			bool ReturnValue = true;

			int i = _GridInput.Rows.Fixed;
			for(i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
			{
				bool ip = false;
				bool ig = false;
				if(_GridInput[i, "IsPackageManage"] != null)
					ip = bool.Parse(_GridInput[i, "IsPackageManage"].ToString());
				if(_GridInput[i, "IsGradeManage"] != null)
					ig = bool.Parse(_GridInput[i, "IsGradeManage"].ToString());
				if(ip)
					if(_GridInput[i, "PackageCode"] == null || _GridInput[i, "PackageCode"].ToString().Trim() == "")
					{
						MessageWindow.Show("第" + i + "行\"包装形式\"不能为空！",StaticVariable.MessageBoxTitle);
						return false;
					}

				if(ig)
					if(_GridInput[i, "GradeCode"] == null || _GridInput[i, "GradeCode"].ToString().Trim() == "")
					{
						MessageWindow.Show("第" + i + "行\"等级\"不能为空！",StaticVariable.MessageBoxTitle);
						return false;
					}
					//客户产品规格
				if(_GridInput[i, "CusMaterialCode"] != null && _GridInput[i, "CusMaterialCode"].ToString().Trim() != "")
					if(_GridInput[i, "CusMaterialName"] == null || _GridInput[i, "CusMaterialName"].ToString().Trim() == "")
					{
						MessageWindow.Show("第" + i + "行\"客户产品名称\"不能为空！",StaticVariable.MessageBoxTitle);
						return false;
					}

				if(_GridInput[i, "CusMaterialName"] != null && _GridInput[i, "CusMaterialName"].ToString().Trim() != "")
					if(_GridInput[i, "CusMaterialCode"] == null || _GridInput[i, "CusMaterialCode"].ToString().Trim() == "")
					{
						MessageWindow.Show("第" + i + "行\"客户产品编码\"不能为空！",StaticVariable.MessageBoxTitle);
						return false;
					}
			}
			return ReturnValue;
		}
        
		/// <summary>
		/// 保存按钮处理
		/// </summary>
		private void SaveButtonOperation()
		{
            // Checks run in a fixed order and each one aborts the save: base validity, minimum
            // price, per-line rules, quantity signs, then a positive invoice total.
            if (!BillDataValidity())
                return;
            // IfLimitPrice returns true when a row is below its minimum price, so true means stop
            // here.
            if (IfLimitPrice())
                return;

            // Per-line validation and the total check read the grid named by GridInputName; the
            // limit and quantity checks read the control named Grid.
            ZENLEREX.Win.UserControl.GridInput myGridInput = (ZENLEREX.Win.UserControl.GridInput)FindControl(this.GridInputName);

            if (!ThisBillDataValidity(myGridInput))
                return;
            // ControlQuantity returns true after reporting a row whose quantity has the wrong
            // sign.
            if (ControlQuantity())
                return;
			// The total check applies only when data rows exist, so an empty grid skips it. A null
			// WholeMoney sum counts as 0. A total of 0 or -5 is rejected.
			if(myGridInput.AvailabilityDataRows!=0)
			{
				decimal dec=0;
				if(myGridInput.GetSumColmnValue("WholeMoney")!=null)
					dec=decimal.Parse(myGridInput.GetSumColmnValue("WholeMoney").ToString().Trim());
				if(dec<=0)
				{
					MessageWindow.Show("价税合计不能小于等于零！",StaticVariable.MessageBoxTitle);
					return;
				}
			}

            DataSet returnDS;
            DataSet myDataSet = this.GetBillData;
            // Add mode uses the insert operation code and update mode the update code. Success
            // switches to browse mode; failure shows the first row's Message from the returned
            // set. Any other state saves nothing.
            switch (this.OperationState)
            {
                case (int)StaticVariable.OperationStateConst.DataAdd:
                    //增加单据
                    if (this.SaveOperation(ServerInsertOperationObjectCode, myDataSet, out returnDS))
                        this.OperationState = (int)StaticVariable.OperationStateConst.DataBrowse;
                    else
                        MessageWindow.Show(returnDS.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle);
                    break;
                case (int)StaticVariable.OperationStateConst.DataUpdate:
                    //修改单据
                    if (this.SaveOperation(ServerUpdateOperationObjectCode, myDataSet, out returnDS))
                        this.OperationState = (int)StaticVariable.OperationStateConst.DataBrowse;
                    else
                        MessageWindow.Show(returnDS.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle);
                    break;
            }
            // Both refreshes run whether or not the save succeeded. WriteChinaBillDate needs
            // BillDate to parse as a date.
            WriteChinaMoney();
			WriteChinaBillDate();
		}
		/// <summary>
		/// Splits BillDate into the Year, Month and Day fields as unpadded numbers, so a fifth day
		/// is written as 5, not 05. DateTime.Parse throws on empty or non-date text.
		/// </summary>
		private void WriteChinaBillDate()
		{
			ZENLEREX.Win.UserControl.MyInputText myBillDate;
			ZENLEREX.Win.UserControl.MyInputText myYear;
			ZENLEREX.Win.UserControl.MyInputText myMonth;
			ZENLEREX.Win.UserControl.MyInputText myDay;
			myBillDate=(ZENLEREX.Win.UserControl.MyInputText)this.FindControl("BillDate");
			myYear=(ZENLEREX.Win.UserControl.MyInputText)this.FindControl("Year");
			myMonth=(ZENLEREX.Win.UserControl.MyInputText)this.FindControl("Month");
			myDay=(ZENLEREX.Win.UserControl.MyInputText)this.FindControl("Day");
			DateTime dat=DateTime.Parse(myBillDate.TextBoxText);
			myYear.TextBoxText =dat.Year.ToString();
			myMonth.TextBoxText =dat.Month.ToString();
			myDay.TextBoxText =dat.Day.ToString();
		}

		/// <summary>
		/// 删除按钮处理
		/// </summary>
        private void DelButtonOperation()
        {
            DataSet ReturnDS;
            // Guards run in order: a bill must be loaded, not checked and not invalidated. The
            // text null counts as empty for the last two.
            if (this.FindControl(QueryConditionObjectCode).Text.Trim() == "")
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle);
            else if (this.FindControl(CheckObjectCode).Text.Trim() != "" && this.FindControl(CheckObjectCode).Text.Trim() != "null")
                MessageWindow.Show("当前单据已审核,不能删除！", StaticVariable.MessageBoxTitle);
            else if (this.FindControl("InvalideMaker").Text.Trim() != "" && this.FindControl("InvalideMaker").Text.Trim() != "null")
                MessageWindow.Show("当前单据已作废,不能删除！", StaticVariable.MessageBoxTitle);
            else
            {
                // Without a QueryCondition there is no bill key to send, so it returns without a
                // message.
                if (this.QueryCondition == null)
                    return;

                if (MessageWindow.Show("是否删除当前单据？", StaticVariable.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;

                // After a successful delete the inputs are reset. If the base still holds a
                // QueryCondition afterwards, that bill is browsed.
                if (this.DeleteOperation(ServerDelOperationObjectCode, out ReturnDS))
                {
                    this.BillInputControlResume();
                    if (this.QueryCondition != null)
                        BrowseOperation();
                }
                else
                    MessageWindow.Show(ReturnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
            }
        }

		/// <summary>
		/// 修改按钮处理
		/// </summary>
        private void UpdateButtonOperation()
        {
            // Uses the same three guards as delete: a bill must be loaded, not checked and not
            // invalidated.
            if (this.FindControl(QueryConditionObjectCode).Text.Trim() == "")
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle);
            else if (this.FindControl(CheckObjectCode).Text.Trim() != "" && this.FindControl(CheckObjectCode).Text.Trim() != "null")
                MessageWindow.Show("当前单据已审核,不能修改！", StaticVariable.MessageBoxTitle);
            else if (this.FindControl("InvalideMaker").Text.Trim() != "" && this.FindControl("InvalideMaker").Text.Trim() != "null")
                MessageWindow.Show("当前单据已作废,不能修改！", StaticVariable.MessageBoxTitle);
            else
            {
                // Entering update mode re-applies the AccRate lock and the referenced-versus-free
                // edit rules for the loaded lines.
                this.OperationState = (int)StaticVariable.OperationStateConst.DataUpdate;
                ControlAccRate();
                UpdateInputControlStateData();
            }
        }

		/// <summary>
		/// 放弃按钮处理
		/// </summary>
		private void QuitButtonOperation()
		{
			//单据状态浏览
			this.OperationState =(int)StaticVariable.OperationStateConst.DataBrowse;
			// Discards edits by resetting the inputs and re-reading the current bill from the
			// server. With no QueryCondition, as when abandoning a new bill, the form stays empty.
			this.BillInputControlResume();
			if(this.QueryCondition!=null)
				BrowseOperation();
		}        
		
		/// <summary>
		/// 审核按钮处理
		/// </summary>
        private void CheckButtonOperation()
        {
            DataSet ReturnDS;
            // The credit check runs only once a bill is loaded. A false result, meaning the user
            // declined or trading is blocked, stops the check.
            if (this.FindControl(QueryConditionObjectCode).Text.Trim() == "")
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle);
            else if (CreditControlOperation())
            {
                // Copying leaves the base QueryCondition unchanged. Checker and CheckDate are
                // appended as extra Name/Value rows for the server operation.
                DataTable myDataTable = this.QueryCondition.Copy();
                DataRow myDataRow;
                myDataRow = myDataTable.NewRow();
                myDataRow["Name"] = "Checker";
                myDataRow["Value"] = StaticVariable.OperationUserCode;
                myDataTable.Rows.Add(myDataRow);

                myDataRow = myDataTable.NewRow();
                myDataRow["Name"] = "CheckDate";
                myDataRow["Value"] = StaticVariable.NewDateTime.ToString();
                myDataTable.Rows.Add(myDataRow);

                // On success the checker fields are filled on the form instead of re-querying.
                // ToolStateData then switches the buttons to the checked set.
                if (this.CheckOperation(ServerCheckOperationObjectCode, myDataTable, out ReturnDS))
                {

                    ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl(CheckObjectCode)).TextBoxText = StaticVariable.OperationUserCode;
                    ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CheckerName")).TextBoxText = StaticVariable.OperationUserName;

                    ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CheckDate")).TextBoxText = StaticVariable.NewDateTime.ToString();
                    ToolStateData();
                }
                else
                    MessageWindow.Show(ReturnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
            }
        }
		/// <summary>
		/// 取消审核按钮处理
		/// </summary>
        private void AbandonCheckButtonOperation()
        {
            DataSet ReturnDS;
            if (this.FindControl(QueryConditionObjectCode).Text.Trim() == "")
                MessageWindow.Show("当前无可操作的单据！", StaticVariable.MessageBoxTitle);
            else
            {
                // Sends only the key rows. On success the checker fields are blanked on the form,
                // so ToolStateData sees the bill as open again.
                DataTable myDataTable = this.QueryCondition.Copy();
                if (this.CheckOperation(ServerAbandonCheckOperationObjectCode, myDataTable, out ReturnDS))
                {
                    ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl(CheckObjectCode)).TextBoxText = "";
                    ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CheckerName")).TextBoxText = "";
                    ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CheckDate")).TextBoxText = "";
                    ToolStateData();
                }
                else
                    MessageWindow.Show(ReturnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
            }
        }

		/// <summary>
		/// 首张按钮处理
		/// </summary>
		private void HeadRowButtonOperation()
		{
			// Navigation re-browses only when the base actually moved to another bill.
			if(this.HeadPage())
				BrowseOperation();
		}
		/// <summary>
		/// 末张按钮处理
		/// </summary>
		private void EndRowButtonOperation()
		{
			if(this.EndPage())
				BrowseOperation();
		}
		/// <summary>
		/// 上张按钮处理
		/// </summary>
		private void TopRowButtonOperation()
		{
			// When TopPage reports no previous bill, it falls back to HeadPage so the first bill
			// is shown again.
			if(this.TopPage())
				BrowseOperation();
			else
				if(this.HeadPage())
				BrowseOperation();
		}
		/// <summary>
		/// 下张按钮处理
		/// </summary>
		private void DownRowButtonOperation()
		{
			// When DownPage reports no next bill, it falls back to EndPage so the last bill is
			// shown again.
			if(this.DownPage())
				BrowseOperation();
			else
				if(this.EndPage())
				BrowseOperation();
		}

        /// <summary>
        /// Asks the base for a new bill ID and code, using the selected company, this form's
        /// BillIdNumberCode and the text of the BillDate field. The results are written into
        /// InvoiceCode and InvoiceMainID. With no company selected nothing is assigned, and on a
        /// false result both fields keep their values.
        /// </summary>
        private void GetBillIdCodeOperation()
        {
            ZENLEREX.Win.UserControl.InputComboBox myCompanyID = (ZENLEREX.Win.UserControl.InputComboBox)FindControl("CompanyID");
            if (myCompanyID.SelectedValue == null)
                return;

            string sBillIDValue;
            string sBillCodeValue;
            if (this.GetBillIdCode(myCompanyID.SelectedValue.ToString(), this.BillIdNumberCode, FindControl(GetKyYearPeriodDateObjectCode).Text, "", false, out sBillIDValue, out sBillCodeValue))
            {
                this.FindControl(this.BillCodeObjectCode).Text = sBillCodeValue;
                this.FindControl(this.BillIDObjectCode).Text = sBillIDValue;
            }
        }



        /// <summary>
        /// Every action is keyed by the button's Tag. Untagged buttons, such as the separators, do
        /// nothing. SecurityOperation can veto a tagged button before dispatch.
        /// </summary>
        private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button.Tag == null)
                return;
            if (!SecurityOperation(sender, e.Button.Tag.ToString()))
                return;
            switch (e.Button.Tag.ToString())
            {
                case "PrintButton2":                    
                    PrintOperation(false);
                	break;
                case "PrintViewButton2":
                    PrintOperation(true);
                	break;
                // The toolbar path also applies the edit rules via UpdateInputControlStateData;
                // the F5 shortcut does not.
                case "AddButton":
                    //单据状态新增
                    this.OperationState = (int)StaticVariable.OperationStateConst.DataAdd;                    
                    this.UpdateInputControlStateData();
                    break;
                case "UpdateButton":
                    //单据状态修改
                    UpdateButtonOperation();
                    break;
                case "QuitButton":
                    //单据状态放弃
                    QuitButtonOperation();
                    break;
                case "SaveButton":
                    //单据状态保存
                    SaveButtonOperation();
                    break;
                case "DelButton":
                    //单据状态删除
                    DelButtonOperation();
                    break;
                // Clicking the Refer button face runs the invoice-apply reference, the same as the
                // InvoiceApplyItem menu entry; the arrow opens ReferMenu.
                case "ReferButton":
                    //引用按钮
                    ReferInvoiceApplyButtonOperation();
                    break;
                case "CheckButton":
                    //审核按钮
                    CheckButtonOperation();
                    break;
                case "AbandonCheckButton":
                    //取消审核
                    AbandonCheckButtonOperation();
                    break;
                // 0 is the OptSort sent for a manual invalidation; the gold-tax cancel path sends
                // 1.
                case "InvalideButton":
                    //作废
                    InvalideButtonOperation("0");
                    break;
                case "ReNewButton":
                    //恢复
                    ReNewButtonOperation();
                    break;
                case "HeadRowButton":
                    //单据状态浏览首行
                    HeadRowButtonOperation();
                    break;
                case "EndRowButton":
                    //单据状态浏览末行
                    EndRowButtonOperation();
                    break;
                case "TopRowButton":
                    //单据状态浏览上一行
                    TopRowButtonOperation();
                    break;
                case "DownRowButton":
                    //单据状态浏览下一行
                    DownRowButtonOperation();
                    break;
                // Help is raised by sending an F1 keystroke rather than by opening help directly.
                case "SysHelpButton":
                    //系统帮助
                    System.Windows.Forms.SendKeys.Send("{F1}");
                    break;
                case "ExitButton":
                    //退出
                    this.Close();
                    break;
                case "UpdateNameButton":
                    //更名
                    UpdateNameButtonOperation();
                    break;
                // Same work as GoldTaxMakeItem_Click, but guarded by the Tag-based permission
                // check. InvoiceMainID must hold integer text, since Convert.ToInt32 throws on
                // empty or non-numeric text.
                case "GoldTaxButton":
                    {
                        //处理金税部分
                        int invmainid = System.Convert.ToInt32(this.FindControl("InvoiceMainID").Text);
                        byte taxtype = 0;
                        // 1460 and 1461 map to taxtype 2, and 1462 and 1463 to 0; any other code
                        // keeps 0.
                        switch (this.BillIdNumberCode)
                        {
                            case "1460": taxtype = 2; break;
                            case "1461": taxtype = 2; break;
                            case "1462": taxtype = 0; break;
                            case "1463": taxtype = 0; break;
                        }
                        if (gtx == null)
                            gtx = new XS_InvGoldTax(taxtype);
                        // The string returned by the gold-tax invoice call is trimmed and stored
                        // in OriginCode.
                        this.FindControl("OriginCode").Text = gtx.GoldTaxMakeInvoice(invmainid).Trim();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the rename query dialog. If it returns a condition, sends Xs_Invoice_UpdateName
        /// with that condition and the current line's main and sub IDs, then re-browses the bill on
        /// success.
        /// </summary>
        private void UpdateNameButtonOperation()
        {
            Xs_InvoiceUpdateNameQC myXs_InvoiceUpdateNameQC = new Xs_InvoiceUpdateNameQC();
            myXs_InvoiceUpdateNameQC.ShowDialog();

            if (myXs_InvoiceUpdateNameQC.QueryCondition != null)
            {
                // The condition table is copied because a DataTable can belong to only one
                // DataSet, and it is added to the request set below.
                DataTable myCondition = myXs_InvoiceUpdateNameQC.QueryCondition.Tables["QueryCondition"].Copy();

                ZENLEREX.Win.UserControl.GridInput MyGridInput = (ZENLEREX.Win.UserControl.GridInput)this.FindControl(this.GridInputName);

                // n counts indexes from Rows.Fixed through AvailabilityDataRows inclusive. With
                // Fixed 1 and three data rows it is 3; with no data rows it is 0.
                int n = 0;
                for (int i = MyGridInput.Rows.Fixed; i <= MyGridInput.AvailabilityDataRows; i++)
                    n += 1;
                if (n == 0)
                    MessageWindow.Show("请选择要更名的记录！", StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Information);
                else
                {
                    DataTable uTable = new DataTable("SelectDataTable");
                    uTable.Columns.Add("InvoiceMainID", typeof(int));
                    uTable.Columns.Add("InvoiceSubID", typeof(int));

                    // Only the grid's current row is sent. When that row's IDs are empty,
                    // SelectDataTable goes out with no rows.
                    if (MyGridInput[MyGridInput.Row, "InvoiceMainID"] != null && MyGridInput[MyGridInput.Row, "InvoiceMainID"].ToString() != ""
                        && MyGridInput[MyGridInput.Row, "InvoiceSubID"] != null && MyGridInput[MyGridInput.Row, "InvoiceSubID"].ToString() != "")
                    {
                        DataRow SelectDataRow = uTable.NewRow();
                        SelectDataRow["InvoiceMainID"] = int.Parse(MyGridInput[MyGridInput.Row, "InvoiceMainID"].ToString());
                        SelectDataRow["InvoiceSubID"] = int.Parse(MyGridInput[MyGridInput.Row, "InvoiceSubID"].ToString());
                        uTable.Rows.Add(SelectDataRow);
                    }

                    DataSet returnDS;

                    // The request set is created for the operation name and then carries
                    // QueryCondition and SelectDataTable as extra tables.
                    AccessDataSet MyAccessDataSet = new AccessDataSet();
                    DataSet uDataSet = MyAccessDataSet.CreatInDataSet("Xs_Invoice_UpdateName");
                    uDataSet.Tables.Add(myCondition);
                    uDataSet.Tables.Add(uTable);
                    if (StaticVariable.sZENLEREXWebService.Execute(uDataSet, out returnDS))
                    {
                        this.BrowseOperation();
                        MessageWindow.Show("更名完成！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                        MessageWindow.Show(returnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);

                    if (returnDS != null)
                        returnDS.Dispose();                    
                }
            }
        }

        /// <summary>
        /// Loads lines picked in the invoice-apply dialog. The main grid gets them as selected,
        /// Grid2 gets the server-summarized version from GetSumInvSub, and BillBrowseData fills the
        /// header from the same selection set.
        /// </summary>
        private void ReferInvoiceApplyButtonOperation()
        {
            Xs_InvoiceReferInvoiceApplyDsc myDsc = new Xs_InvoiceReferInvoiceApplyDsc();
            myDsc.GridName = "Grid";
            myDsc.ShowDialog();

            if (myDsc.SelectData != null)
            {
                ZENLEREX.Win.UserControl.GridInput myGridInput_Consign = (ZENLEREX.Win.UserControl.GridInput)this.FindControl(this.GridInputName);
                ZENLEREX.Win.UserControl.GridInput myGridInput_ConsignRef = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid2");

                myGridInput_Consign.ReferenceDataOperation = true;
                myGridInput_Consign.GridDataSource = myDsc.SelectData.Tables[0];
                myGridInput_Consign.ReferenceDataOperation = false;
                // The selection table is renamed to MainTableName before the selection set is
                // handed to BillBrowseData.
                myDsc.SelectData.Tables[0].TableName = this.MainTableName;

                myGridInput_ConsignRef.ReferenceDataOperation = true;
                // Grid2 works on a copy, so the rename inside GetSumInvSub does not touch the
                // table the main grid is bound to.
                _dtInvConRef = myDsc.SelectData.Tables[0].Copy();
                _dtInvConRef.TableName = "RefConsignSubList";
                myGridInput_ConsignRef.GridDataSource = GetSumInvSub(_dtInvConRef);
                myGridInput_ConsignRef.ReferenceDataOperation = false;
                this.BillBrowseData(myDsc.SelectData, true);

                // Prices are turned into amounts for both grids before their totals are summed.
                GridReferMoney();

                myGridInput_Consign.SumOperation();
                myGridInput_ConsignRef.SumOperation();
                UpdateInputControlStateData();
                // These last two lines override the grid choice made by
                // UpdateInputControlStateData, so an invoice-apply reference always ends on the
                // main grid.
                this.FindControl(this.GridInputName).Visible = true;
                this.FindControl("Grid2").Visible = false;
            }
        }



        /// <summary>
        /// Refreshes the toolbar on every state change. Entering add mode also fetches a new bill
        /// ID and code. Entering browse mode applies the per-bill check and invalidation buttons.
        /// </summary>
        private void Xs_Invoice_OperationStateChange(object sender, System.EventArgs e)
        {
            //单据状态改变
            //工具条状态切换处理
            this.ToolState();
			if(this.OperationState == (int)StaticVariable.OperationStateConst.DataAdd)
				GetBillIdCodeOperation();
			if(this.OperationState == (int)StaticVariable.OperationStateConst.DataBrowse)
				ToolStateData();
        }

        /// <summary>
        /// Sets the caption and the Title, RedBlueFlag and BillCode fields from BillIdNumberCode.
        /// Loads the current bill when the form is opened for browsing or copying. Finally copies
        /// two account settings into hidden fields and shows the InvMaterialName column only when
        /// its permission is granted.
        /// </summary>
        private void Xs_Invoice_Load(object sender, System.EventArgs e)
        {
            //事件：窗口加载
            if (!isbrower)
            {
                this.ToolState();
            }
            //业务代码初始化
            switch(this.BillIdNumberCode)
			{
				// 1460 and 1462 set RedBlueFlag 0, hide the reference-to-invoice entry and make
				// Refer a plain button. 1461 and 1463 set RedBlueFlag 1 and keep the drop-down.
				// Any other code sets no caption or flag.
				case "1460":
					this.Text="销售普通发票";
					this.FindControl("Title").Text="销售普通发票";
					this.FindControl("RedBlueFlag").Text="0";
					this.FindControl("BillCode").Text="1460";
					ReferInvoice.Visible=false;
					this.ReferButton.Style=System.Windows.Forms.ToolBarButtonStyle.PushButton;
					break;
				case "1461":
					this.Text="销售普通发票(红字)";
					this.FindControl("Title").Text="销售普通发票(红字)";
					this.FindControl("RedBlueFlag").Text="1";
					this.FindControl("BillCode").Text="1461";
					this.ReferButton.DropDownMenu=this.ReferMenu;
					this.ReferButton.Style=System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
					break;
				case "1462":
					this.Text="销售专用发票";
					this.FindControl("Title").Text="销售专用发票";
					this.FindControl("RedBlueFlag").Text="0";
					this.FindControl("BillCode").Text="1462";
					ReferInvoice.Visible=false;
					this.ReferButton.Style=System.Windows.Forms.ToolBarButtonStyle.PushButton;
					break;
				case "1463":
					this.Text="销售专用发票(红字)";
					this.FindControl("Title").Text="销售专用发票(红字)";
					this.FindControl("RedBlueFlag").Text="1";
					this.FindControl("BillCode").Text="1463";
					this.ReferButton.DropDownMenu=this.ReferMenu;
					this.ReferButton.Style=System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
					break;
			}
            // Copy is cleared only after BrowseOperation has read it, because BrowseOperation uses
            // it to skip ToolStateData.
            if (this.OperationState == (int)StaticVariable.OperationStateConst.DataBrowse || Copy)
            {
                this.BrowseOperation();
                Copy = false;
            }
			
			// PriceMode text 0 makes a customer change re-price every line. Xs_IfLimitPrice text 1
			// turns on the minimum-price check at save.
			this.FindControl("PriceMode").Text =ZENLEREX.Win.Common.StaticVariable.GetAccInformation("Xs_IfPrice");
			this.FindControl("Xs_IfLimitPrice").Text =ZENLEREX.Win.Common.StaticVariable.GetAccInformation("Xs_IfLimitPrice");
			ZENLEREX.Win.UserControl.GridInput myGridInput;
			myGridInput=(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
			if(ZENLEREX.Win.Common.CommonFunction.Security("Xs_InvBill_InvMaterialName",false))
				myGridInput.Cols["InvMaterialName"].Visible =true;
			else
				myGridInput.Cols["InvMaterialName"].Visible =false;
        }

		/// <summary>
		/// Recomputes one line after one cell changes, branching on the edited column; rows without
		/// a MaterialCode are ignored. TaxRate is a fraction, since amounts divide by 1 + TaxRate.
		/// WholeMoney is the tax-inclusive amount, BillMoney the net amount and TaxMoney their
		/// difference. The column names in the branches are distinct, so at most one branch runs
		/// per edit.
		/// </summary>
		private void Xs_Invoice_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
		{
			ZENLEREX.Win.UserControl.GridInput myGridInput=(ZENLEREX.Win.UserControl.GridInput)sender;
			if(myGridInput[e.Row, "MaterialCode"] == null)
				return;
			if(myGridInput[e.Row, "MaterialCode"].ToString().Trim() == "")
				return;
			// AssiQuantity editability is a column setting, so it follows the auxiliary unit of
			// the row edited last. The row is then re-priced on its own.
			if(e.ColumnName == "MaterialCode" || e.ColumnName == "CusMaterialCode")
			{
				if(myGridInput[e.Row, "AssiUnitName"] == null || myGridInput[e.Row, "AssiUnitName"].ToString().Trim() == "")
				{
					myGridInput[e.Row, "AssiQuantity"] = null;
					myGridInput.Cols["AssiQuantity"].AllowEditing = false;
				}
				else
					myGridInput.Cols["AssiQuantity"].AllowEditing = true;
				PricePolicyOperation(true, e.Row);
			}


			// Example: Quantity 12 with ConverRate 4 gives AssiQuantity 3. TaxUnitPrice 11.3 gives
			// WholeMoney 135.6, and TaxRate 0.13 gives UnitPrice 10.
			if(e.ColumnName == "Quantity")
			{
				decimal QuantityValue = 0;
				if(myGridInput[e.Row, "Quantity"] != null)
					QuantityValue = decimal.Parse(myGridInput[e.Row, "Quantity"].ToString());
				//计算主辅数量
				if(QuantityValue == 0)
					myGridInput[e.Row, "AssiQuantity"] = null;
				else
				{
					if(myGridInput[e.Row, "ConverRate"] != null && decimal.Parse(myGridInput[e.Row, "ConverRate"].ToString()) != 0)
						myGridInput[e.Row, "AssiQuantity"] = CommonFunction.NumberDeci(QuantityValue / decimal.Parse(myGridInput[e.Row, "ConverRate"].ToString()));
				}
				//计算价税合计
				if(myGridInput[e.Row, "TaxUnitPrice"] != null)
					myGridInput[e.Row, "WholeMoney"] = CommonFunction.NumberDeci(decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString()) * QuantityValue);
				else
					myGridInput[e.Row, "WholeMoney"] = null;
				if(myGridInput[e.Row, "TaxUnitPrice"] != null && myGridInput[e.Row, "TaxRate"] != null)
					myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString()) / (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));	

				// GridChangePrice rebuilds WholeMoney, BillMoney and TaxMoney, with Quantity as
				// its zero test.
				GridChangePrice(myGridInput,e.Row,QuantityValue);
				// Lines from a source invoice or consign note keep their prices. Only free lines
				// are re-priced, because the quantity is part of the price request.
				if((((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != "" && ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != "null") || (((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != "" && ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != "null"))
					return;
				PricePolicyOperation(true, e.Row);
			}
                       
			// TaxUnitPrice stays fixed and UnitPrice follows. 11.3 with TaxRate 0.13 gives 10, and
			// a rate of 0 copies the tax-inclusive price.
			if(e.ColumnName == "TaxRate")
			{
				//计算不含税单价
				decimal DecTaxRate = 0;
				decimal DecTaxUnitPrice = 0;
				if(myGridInput[e.Row, "TaxUnitPrice"] != null)
					DecTaxUnitPrice = decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString());
				if(myGridInput[e.Row, "TaxRate"] != null)
					DecTaxRate = decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString());
				if(DecTaxRate == 0)
					myGridInput[e.Row, "UnitPrice"] = DecTaxUnitPrice;
				else
					myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(DecTaxUnitPrice / (1 + DecTaxRate));
				GridChangePrice(myGridInput,e.Row,DecTaxUnitPrice);
			}
			// Works the other way: UnitPrice 10 with TaxRate 0.13 gives TaxUnitPrice 11.3. With no
			// rate the price is copied, and a price of 0 clears TaxUnitPrice.
			if(e.ColumnName == "UnitPrice")
			{
				decimal DecUnitPrice = 0;
				if(myGridInput[e.Row, "UnitPrice"] != null)
					DecUnitPrice = decimal.Parse(myGridInput[e.Row, "UnitPrice"].ToString());
				if(DecUnitPrice == 0)
					myGridInput[e.Row, "TaxUnitPrice"] = null;
				else if(myGridInput[e.Row, "TaxRate"] != null)
					myGridInput[e.Row, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(DecUnitPrice * (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));
				else
					myGridInput[e.Row, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(DecUnitPrice);
				GridChangePrice(myGridInput,e.Row,DecUnitPrice);
			}
			// A tax-inclusive price of 0 clears UnitPrice. A TaxRate of -1 skips the division,
			// leaving UnitPrice as it was.
			if(e.ColumnName == "TaxUnitPrice")
			{
				decimal DecTemp = 0;

				if(myGridInput[e.Row, "TaxUnitPrice"] != null)
					DecTemp = decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString());
				if(DecTemp == 0)
					myGridInput[e.Row, "UnitPrice"] = null;
				else
				{
					if(myGridInput[e.Row, "TaxRate"] != null)
					{
						if(1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString()) != 0)
							myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(DecTemp / (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));
					}
					else
						myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(DecTemp );
					// Without a quantity there is no amount, so WholeMoney is cleared before the
					// check below.
					if(myGridInput[e.Row, "Quantity"] == null)
						myGridInput[e.Row, "WholeMoney"] = null;

					// When an amount remains, UnitPrice is derived again and AssiQuantity is
					// rebuilt from Quantity and ConverRate. AssiQuantity is cleared when the rate
					// is 0 or empty text.
					if(myGridInput[e.Row, "WholeMoney"] != null && decimal.Parse(myGridInput[e.Row, "WholeMoney"].ToString()) != 0)
					{
						if(myGridInput[e.Row, "TaxUnitPrice"] != null && myGridInput[e.Row, "TaxRate"] != null)
							myGridInput[e.Row, "UnitPrice"] =  CommonFunction.UnitPriceDeci( decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString()) / (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));
						if(myGridInput[e.Row, "ConverRate"] != null && myGridInput[e.Row, "Quantity"] != null)
						{
							decimal DecConver = 0;
							if(myGridInput[e.Row, "ConverRate"].ToString() != "")
								DecConver = decimal.Parse(myGridInput[e.Row, "ConverRate"].ToString());
							if(DecConver != 0)
								myGridInput[e.Row, "AssiQuantity"] = CommonFunction.NumberDeci(decimal.Parse(myGridInput[e.Row, "Quantity"].ToString()) / DecConver);
							else
								myGridInput[e.Row, "AssiQuantity"] = null;
						}
					}

				}
				GridChangePrice(myGridInput,e.Row,DecTemp);
			}
			// The net amount drives the line. BillMoney 100 on Quantity 10 with TaxRate 0.13 gives
			// UnitPrice 10, TaxUnitPrice 11.3, WholeMoney 113 and TaxMoney 13. A value of 0 clears
			// every price and amount, including the local-currency ones.
			if(e.ColumnName == "BillMoney")
			{
				//单据金额
				decimal DecBillMoney = 0;
				decimal UnitP = 0;
				if(myGridInput[e.Row, "BillMoney"] != null)
					DecBillMoney = decimal.Parse(myGridInput[e.Row, "BillMoney"].ToString());
				if(DecBillMoney == 0)
				{
					myGridInput[e.Row, "UnitPrice"] = null;
					myGridInput[e.Row, "TaxUnitPrice"] = null;
					myGridInput[e.Row, "WholeMoney"] = null;
					myGridInput[e.Row, "TaxMoney"] = null;

					myGridInput[e.Row, "CapWholeMoney"] = null;
					myGridInput[e.Row, "CapBillMoney"] = null;
					myGridInput[e.Row, "CapTaxMoney"] = null;

				}
				else
				{
					if(myGridInput[e.Row, "Quantity"] != null)
					{
						if(decimal.Parse(myGridInput[e.Row, "Quantity"].ToString()) != 0)
						{
							UnitP = decimal.Parse(myGridInput[e.Row, "BillMoney"].ToString()) / decimal.Parse(myGridInput[e.Row, "Quantity"].ToString());
							myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(UnitP);
						}
					}
					// With no usable quantity, the existing UnitPrice is used to derive
					// TaxUnitPrice.
					if(UnitP == 0 && myGridInput[e.Row, "UnitPrice"] != null)
						UnitP = decimal.Parse(myGridInput[e.Row, "UnitPrice"].ToString());
					if(myGridInput[e.Row, "UnitPrice"] != null)
						if(myGridInput[e.Row, "TaxRate"] != null)
							myGridInput[e.Row, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(UnitP * (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));
						else
							myGridInput[e.Row, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(UnitP);
					if(myGridInput[e.Row, "TaxRate"] != null)
						myGridInput[e.Row, "WholeMoney"] = CommonFunction.MoneyDeci(DecBillMoney * (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));
					else
						myGridInput[e.Row, "WholeMoney"] = CommonFunction.MoneyDeci(DecBillMoney);
					if(myGridInput[e.Row, "WholeMoney"] != null && myGridInput[e.Row, "BillMoney"] != null)
						myGridInput[e.Row, "TaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(myGridInput[e.Row, "WholeMoney"].ToString()) - decimal.Parse(myGridInput[e.Row, "BillMoney"].ToString()));
				}
				// Only GridChangeFor follows. GridChangePrice would rebuild WholeMoney from price
				// times quantity and overwrite the amount just entered.
				GridChangeFor(myGridInput,e.Row);
			}
			// The tax-inclusive amount drives the line. WholeMoney 113 on Quantity 10 with TaxRate
			// 0.13 gives TaxUnitPrice 11.3, UnitPrice 10, BillMoney 100 and TaxMoney 13.
			if(e.ColumnName == "WholeMoney")
			{
				//本币价税合计
				decimal DecWholeMoney = 0;
				decimal UnitP = 0;
				if(myGridInput[e.Row, "WholeMoney"] != null)
					DecWholeMoney = decimal.Parse(myGridInput[e.Row, "WholeMoney"].ToString());
				if(DecWholeMoney == 0)
				{
					myGridInput[e.Row, "TaxUnitPrice"] = null;
					myGridInput[e.Row, "UnitPrice"] = null;
					myGridInput[e.Row, "BillMoney"] = null;
					myGridInput[e.Row, "TaxMoney"] = null;

					myGridInput[e.Row, "CapWholeMoney"] = null;
					myGridInput[e.Row, "CapBillMoney"] = null;
					myGridInput[e.Row, "CapTaxMoney"] = null;
				}
				else
				{
					// A null Quantity clears TaxUnitPrice; a zero Quantity leaves it unchanged.
					if(myGridInput[e.Row, "Quantity"] != null)
					{
						if(decimal.Parse(myGridInput[e.Row, "Quantity"].ToString()) != 0)
							myGridInput[e.Row, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[e.Row, "WholeMoney"].ToString()) / decimal.Parse(myGridInput[e.Row, "Quantity"].ToString()));
					}
					else
						myGridInput[e.Row, "TaxUnitPrice"] = null;
					if(myGridInput[e.Row, "TaxUnitPrice"] != null)
						if(myGridInput[e.Row, "TaxRate"] != null)
						{
							if(1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString()) != 0)
							{
								UnitP = decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString()) / (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString()));
								myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(UnitP);
							}
						}
						else
							myGridInput[e.Row, "UnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString()));
					if(myGridInput[e.Row, "TaxRate"] != null)
						myGridInput[e.Row, "BillMoney"] = CommonFunction.MoneyDeci(DecWholeMoney / (1 + decimal.Parse(myGridInput[e.Row, "TaxRate"].ToString())));
					else
						myGridInput[e.Row, "BillMoney"] = CommonFunction.MoneyDeci(DecWholeMoney);
					if(myGridInput[e.Row, "WholeMoney"] != null && myGridInput[e.Row, "BillMoney"] != null)
						myGridInput[e.Row, "TaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(myGridInput[e.Row, "WholeMoney"].ToString()) - decimal.Parse(myGridInput[e.Row, "BillMoney"].ToString()));
					// Quantity is derived back as WholeMoney / TaxUnitPrice, so 113 / 11.3 = 10,
					// rounded with MoneyDeci. AssiQuantity then follows from that Quantity.
					if(myGridInput[e.Row, "TaxUnitPrice"] != null)
						myGridInput[e.Row, "Quantity"] = CommonFunction.MoneyDeci(DecWholeMoney / decimal.Parse(myGridInput[e.Row, "TaxUnitPrice"].ToString()));
					if(myGridInput[e.Row, "ConverRate"] != null && myGridInput[e.Row, "Quantity"] != null)
					{
						decimal DecConver = 0;
						if(myGridInput[e.Row, "ConverRate"].ToString() != "")
							DecConver = decimal.Parse(myGridInput[e.Row, "ConverRate"].ToString());
						if(DecConver != 0)
							myGridInput[e.Row, "AssiQuantity"] = CommonFunction.NumberDeci(decimal.Parse(myGridInput[e.Row, "Quantity"].ToString()) / DecConver);
						else
							myGridInput[e.Row, "AssiQuantity"] = null;
					}
				}
				GridChangeFor(myGridInput,e.Row);
			}

			// With a fixed rate, Quantity = AssiQuantity × ConverRate, so 3 × 4 = 12. With a
			// floating rate (IsFloat), an existing Quantity is kept and the rate is recomputed
			// instead: Quantity 10 with AssiQuantity 4 gives ConverRate 2.5. A zero Quantity is
			// still derived from the rate.
			if(e.ColumnName == "AssiQuantity")
			{
				bool B_IsFloat = false;
				if(myGridInput[e.Row, "IsFloat"] != null)
					B_IsFloat = bool.Parse(myGridInput[e.Row, "IsFloat"].ToString());
				decimal TempAssiValue = 0;
				if(myGridInput[e.Row, "AssiQuantity"] != null)
					TempAssiValue = decimal.Parse(myGridInput[e.Row, "AssiQuantity"].ToString());

				decimal DecConver = 0;
				if(myGridInput[e.Row, "ConverRate"] != null)
					DecConver = decimal.Parse(myGridInput[e.Row, "ConverRate"].ToString());
                // A zero rate or zero auxiliary quantity cannot yield a quantity. The auxiliary
                // value is cleared, Quantity is cleared too when the line has an auxiliary unit,
                // and no amounts are recalculated.
                if (DecConver == 0 || TempAssiValue == 0)
                {
                    if (myGridInput[e.Row, "AssiUnitCode"] == null || myGridInput[e.Row, "AssiUnitCode"].ToString().Trim() == "")
                    {
                        myGridInput[e.Row, "AssiQuantity"] = null;
                    }
                    else
                    {
                        myGridInput[e.Row, "Quantity"] = null;
                        myGridInput[e.Row, "AssiQuantity"] = null;
                    }
                    return;
                }

                if (B_IsFloat)
                {
                    //浮动换算率
                    decimal DecQuantity = 0;
                    if (myGridInput[e.Row, "Quantity"] != null)
                        DecQuantity = decimal.Parse(myGridInput[e.Row, "Quantity"].ToString());
                    if (DecQuantity == 0)
                        myGridInput[e.Row, "Quantity"] = CommonFunction.NumberDeci(TempAssiValue * DecConver);
                    else
                        myGridInput[e.Row, "ConverRate"] = CommonFunction.NumberDeci(DecQuantity / TempAssiValue);
                }
                else
                    myGridInput[e.Row, "Quantity"] = CommonFunction.NumberDeci(TempAssiValue * DecConver);

				// The auxiliary quantity serves only as the zero test here; the amounts use the
				// Quantity just set.
				GridChangePrice(myGridInput, e.Row, TempAssiValue);
				if((((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != "" && ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != "null") || (((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != "" && ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != "null"))
					return;
				PricePolicyOperation(true, e.Row);
			}
			// Changing the auxiliary unit re-derives AssiQuantity = Quantity / ConverRate, so 12 /
			// 4 = 3. A zero rate or a zero result clears it.
			if(e.ColumnName == "AssiUnitCode" || e.ColumnName == "AssiUnitName")
			{
				if(myGridInput[e.Row, "AssiUnitName"] == null || myGridInput[e.Row, "AssiUnitName"].ToString().Trim() == "")
				{
					myGridInput[e.Row, "AssiQuantity"] = null;
					myGridInput.Cols["AssiQuantity"].AllowEditing = false;
				}
				else
					myGridInput.Cols["AssiQuantity"].AllowEditing = true;

				//计算辅数量
				decimal DecQuantity = 0;
				if(myGridInput[e.Row, "Quantity"] != null)
					DecQuantity = decimal.Parse(myGridInput[e.Row, "Quantity"].ToString());
				decimal DecConver = 0;
				if(myGridInput[e.Row, "ConverRate"] != null)
					DecConver = decimal.Parse(myGridInput[e.Row, "ConverRate"].ToString());
				decimal TempValue = 0;
				if(DecConver == 0)
					myGridInput[e.Row, "AssiQuantity"] = null;
				else
				{
					TempValue = CommonFunction.NumberDeci(DecQuantity / DecConver);
					if(TempValue != 0)
						myGridInput[e.Row, "AssiQuantity"] = TempValue;
					else
						myGridInput[e.Row, "AssiQuantity"] = null;
				}
			}
		}

		/// <summary>
		/// Converts a line's bill-currency amounts into the Cap columns by multiplying by the
		/// AccRate header value. WholeMoney 113 and BillMoney 100 at AccRate 7 give CapWholeMoney
		/// 791, CapBillMoney 700 and CapTaxMoney 91. An empty AccRate clears all three, and each
		/// Cap column is null when its source is null. Non-empty AccRate text must parse as a
		/// decimal.
		/// </summary>
		private void GridChangeFor(ZENLEREX.Win.UserControl.GridInput _GridInput, int IntRow)
		{
			//计算总金额

			if(this.FindControl("AccRate").Text.Trim() != null && this.FindControl("AccRate").Text.Trim() !="")
			{
				if(_GridInput[IntRow, "WholeMoney"] != null)
					_GridInput[IntRow, "CapWholeMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "WholeMoney"].ToString()) * decimal.Parse(this.FindControl("AccRate").Text.Trim()));
				else
					_GridInput[IntRow, "CapWholeMoney"] = null;
				if(_GridInput[IntRow, "BillMoney"] != null)
					_GridInput[IntRow, "CapBillMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "BillMoney"].ToString()) * decimal.Parse(this.FindControl("AccRate").Text.Trim()));
				else
					_GridInput[IntRow, "CapBillMoney"] = null;
				if(_GridInput[IntRow, "CapWholeMoney"] != null && _GridInput[IntRow, "CapBillMoney"] != null)
					_GridInput[IntRow, "CapTaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "CapWholeMoney"].ToString()) - decimal.Parse(_GridInput[IntRow, "CapBillMoney"].ToString()));
				else
					_GridInput[IntRow, "CapTaxMoney"] = null;
			}
			else
			{
				_GridInput[IntRow, "CapWholeMoney"]  =null;
				_GridInput[IntRow, "CapBillMoney"]  =null;
				_GridInput[IntRow, "CapTaxMoney"]  = null;
			}
			
		}
		/// <summary>
		/// Rebuilds WholeMoney = TaxUnitPrice × Quantity, BillMoney = WholeMoney / (1 + TaxRate)
		/// and TaxMoney as their difference, then refreshes the Cap columns. DecTemp is whatever
		/// value the caller just changed; it serves only as a zero test that clears the three
		/// amounts. With no Quantity the amounts stay as they were and only the Cap refresh runs.
		/// </summary>
		private void GridChangePrice(ZENLEREX.Win.UserControl.GridInput _GridInput, int IntRow, decimal DecTemp)
		{
			if(DecTemp == 0)
			{
				_GridInput[IntRow, "BillMoney"] = null;
				_GridInput[IntRow, "WholeMoney"] = null;
				_GridInput[IntRow, "TaxMoney"] = null;
			}
			else
			{
				if(_GridInput[IntRow, "Quantity"] != null)
				{
					if(_GridInput[IntRow, "TaxUnitPrice"] != null)
						_GridInput[IntRow, "WholeMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "TaxUnitPrice"].ToString()) * decimal.Parse(_GridInput[IntRow, "Quantity"].ToString()));
					if(_GridInput[IntRow, "WholeMoney"] != null)
						if(_GridInput[IntRow, "TaxRate"] != null)
							_GridInput[IntRow, "BillMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "WholeMoney"].ToString()) / (1 + decimal.Parse(_GridInput[IntRow, "TaxRate"].ToString())));
						else
							_GridInput[IntRow, "BillMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "WholeMoney"].ToString()));
					if(_GridInput[IntRow, "WholeMoney"] != null && _GridInput[IntRow, "BillMoney"] != null)
						_GridInput[IntRow, "TaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "WholeMoney"].ToString()) - decimal.Parse(_GridInput[IntRow, "BillMoney"].ToString()));				
				}
				
			}
			GridChangeFor(_GridInput, IntRow);
		}
		/// <summary>
		/// Shortcut keys act only while the matching button is enabled, so they follow the same
		/// mode rules as the toolbar. F5 and F3 run the permission check. F6 and the Ctrl
		/// navigation keys do not, and F4 is accepted but does nothing.
		/// </summary>
		private void Xs_Invoice_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.F5 :
					if(this.AddButton.Enabled)
					{
						if(!SecurityOperation(sender,AddButton.Tag.ToString()))
							return;
                        // F5 only switches the state; unlike the toolbar, it does not call
                        // UpdateInputControlStateData.
                        this.OperationState = (int)StaticVariable.OperationStateConst.DataAdd;                        
						break;
					}
					break;
				case Keys.F3:
					if(this.UpdateButton.Enabled)
					{
						if(!SecurityOperation(sender,UpdateButton.Tag.ToString()))
							return;
						this.UpdateButtonOperation();
						break;
					}
					break;
				case Keys.F6:
					if(this.SaveButton.Enabled)
					{
						this.SaveButtonOperation();
						break;
					}
					break;
				case Keys.PageDown:
					// Ctrl must be held; plain PageDown, PageUp, Home and End are ignored here.
					if((ModifierKeys & Keys.Control)==Keys.Control && this.DownRowButton.Enabled)
					{
						this.DownRowButtonOperation();
						break;
					}
					break;
				case Keys.PageUp:
					if((ModifierKeys & Keys.Control)==Keys.Control && this.TopRowButton.Enabled)
					{
						this.TopRowButtonOperation();
						break;
					}
					break;
				case Keys.Home:
					if((ModifierKeys & Keys.Control)==Keys.Control && this.HeadRowButton.Enabled)
					{
						this.HeadRowButtonOperation();
						break;
					}
					break;
				case Keys.End:
					if((ModifierKeys & Keys.Control)==Keys.Control && this.EndRowButton.Enabled)
					{
						this.EndRowButtonOperation();
						break;
					}
					break;
				case Keys.F4:
					break;
			}
		}

		/// <summary>
		/// Maps a button Tag to a permission key and asks CommonFunction.Security. Add, update and
		/// delete share the edit key, and check and uncheck share the check key. Blank tags and
		/// tags not listed are allowed without a check: save, quit, refer, restore, print,
		/// navigation, help and exit.
		/// </summary>
		private bool SecurityOperation(object sender, string KeyString)
		{
			if(KeyString.Trim() != "" )
			{
				string AddSecurity;
				string UpdateSecurity;
				string DelSecurity;
				string CheckSecurity;
				string CheckAbandonSecurity;
				string InvalideSecurity="";
				string GoldTaxSecurity="";
				string UpdateNameSecurity;
				AddSecurity = "Xs_CommonInvBill_Edit";
				UpdateSecurity = "Xs_CommonInvBill_Edit";
				DelSecurity = "Xs_CommonInvBill_Edit";
				CheckSecurity = "Xs_CommonInvBill_Check";
				CheckAbandonSecurity = "Xs_CommonInvBill_Check";
				InvalideSecurity="Xs_CommonInvBill_Invalide";
				GoldTaxSecurity="Xs_CommonInvBill_GoldTax";
				UpdateNameSecurity="Xs_CommonInvBill_Update";
				switch(KeyString)
				{
					case "AddButton":
						return CommonFunction.Security(AddSecurity);
					case "UpdateButton":
						return CommonFunction.Security(UpdateSecurity);
					case "DelButton":
						return CommonFunction.Security(DelSecurity);
					case "CheckButton":
						return CommonFunction.Security(CheckSecurity);
					case "AbandonCheckButton":
						return CommonFunction.Security(CheckAbandonSecurity);
					case "InvalideButton":
						return CommonFunction.Security(InvalideSecurity);
					case "GoldTaxButton":
						return CommonFunction.Security(GoldTaxSecurity);
					case "UpdateNameButton":
						return CommonFunction.Security(UpdateNameSecurity);
					default:
						return true;
				}
			}
			else
				return true;
		}

		private void Xs_Invoice_InputTextTextChangedLeave(object sender, System.EventArgs e)
		{
			// Runs when a header field loses focus after its text changed. It reacts to the
			// customer, currency, rate and order code fields, and a customer change matches both
			// the pricing test and the customer block.
			ZENLEREX.Win.UserControl.MyInputText myInputText=(ZENLEREX.Win.UserControl.MyInputText)sender;
			ZENLEREX.Win.UserControl.GridInput myGridInput;
			// With PriceMode 0, a new customer re-prices every line via
			// PricePolicyOperation(false, 0).
			myGridInput=(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
			//销售单价政策
			if(myInputText.Name == "CusCode" && this.FindControl("PriceMode").Text.Trim() == "0")
				this.PricePolicyOperation(false, 0);
			//当币别代码改变时
			if(myInputText.Name == this.FindControl("ForeignCurrCode").Name.Trim())
			{
				// A new currency may lock or unlock AccRate, and every row's local-currency
				// amounts are rebuilt.
				ControlAccRate();
				// Visits exactly AvailabilityDataRows rows starting at Rows.Fixed; rows 1 to 3
				// when Fixed is 1 and three rows hold data.
				for(int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
					GridChangeFor(myGridInput,i);
			}
			if(myInputText.Name == this.FindControl("AccRate").Name.Trim())
			{
				//当汇率改变时
				for(int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
					GridChangeFor(myGridInput,i);
			}
			// A customer change re-applies the rate lock. It opens the customer product columns
			// only for a non-empty customer code other than the text null, and refreshes each
			// row's customer product code and name.
			if(myInputText.Name == this.FindControl("CusCode").Name.Trim())
			{
				//当客户类型改变时
				ControlAccRate();
				// The columns' editability changes only when ValidityValue is empty; otherwise it
				// stays as it was.
				if(myInputText.ValidityValue ==string.Empty)
					if(((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CusCode")).Text != "null" && ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CusCode")).Text.Trim() != "")
					{
						myGridInput.Cols["CusMaterialCode"].AllowEditing = true;
						myGridInput.Cols["CusMaterialName"].AllowEditing = true;
					}
					else
					{
						myGridInput.Cols["CusMaterialName"].AllowEditing = false;
						myGridInput.Cols["CusMaterialCode"].AllowEditing = false;
					}
				for(int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
					RefreshCusMaterial(myGridInput, i);
			}

			// A non-empty order code loads that order's header and lines through SetGridStyle.
			if(myInputText.Name == this.FindControl("OrderCode").Name.Trim())
				if(this.FindControl("OrderCode").Text.Trim() != "")
					SetGridStyle();
		}

		/// <summary>
		/// Queries XS_InvoiceOrder with the order code as a Name/Value condition. When
		/// ReturnTableMain has rows, only its first row is copied into the header fields, and
		/// ReturnTableSub is bound to Grid. An empty result shows a message and discards the reply.
		/// </summary>
		private void SetGridStyle()
		{
			ZENLEREX.Win.Common.AccessDataSet myAccessDataSetOne = new ZENLEREX.Win.Common.AccessDataSet();
			DataSet myDataSet =myAccessDataSetOne.CreatInDataSet("XS_InvoiceOrder");
			System.Data.DataTable myTableQuery = new DataTable("QueryCondition");
			myTableQuery.Columns.Add("Name");
			myTableQuery.Columns.Add("Value");

			DataRow myDataRow;
			myDataRow = myTableQuery.NewRow();
			myDataRow["Name"] = "OrderCode";
			myDataRow["Value"] = ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("OrderCode")).Text.Trim();
			myTableQuery.Rows.Add(myDataRow);

			myDataSet.Tables.Add(myTableQuery);
			ZENLEREX.Win.UserControl.GridInput myGridInput =(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");

			DataSet returnDS;
			if(StaticVariable.sZENLEREXWebService.Execute(myDataSet,out returnDS))
				if(returnDS.Tables["ReturnTableMain"].Rows.Count != 0){
					DataTable myDataTable = returnDS.Tables["ReturnTableMain"];
					((ZENLEREX.Win.UserControl.InputComboBox)this.FindControl("SellTypeCode")).Value = myDataTable.Rows[0]["SellTypeCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CusCode")).Text = myDataTable.Rows[0]["CusCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CusName")).Text = myDataTable.Rows[0]["CusName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("DeptCode")).Text = myDataTable.Rows[0]["DeptCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("DeptName")).Text = myDataTable.Rows[0]["DeptName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("OrderCode")).Text = myDataTable.Rows[0]["OrderCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("PersonCode")).Text = myDataTable.Rows[0]["PersonCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("PersonName")).Text = myDataTable.Rows[0]["PersonName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("TransferWayCode")).Text = myDataTable.Rows[0]["TransferWayCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("TransferWayName")).Text = myDataTable.Rows[0]["TransferWayName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ForeignCurrCode")).Text = myDataTable.Rows[0]["ForeignCurrCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ForeignCurrName")).Text = myDataTable.Rows[0]["ForeignCurrName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("AccRate")).Text = myDataTable.Rows[0]["AccRate"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("PayCode")).Text = myDataTable.Rows[0]["PayCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("PayName")).Text = myDataTable.Rows[0]["PayName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignAddress")).Text = myDataTable.Rows[0]["ConsignAddress"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SSCode")).Text = myDataTable.Rows[0]["SSCode"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SSName")).Text = myDataTable.Rows[0]["SSName"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("Remark")).Text = myDataTable.Rows[0]["Remark"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("Bank")).Text = myDataTable.Rows[0]["Bank"].ToString().Trim();
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("TaxCode")).Text = myDataTable.Rows[0]["TaxCode"].ToString().Trim();
					//载入子表内容
					myGridInput.GridDataSource = returnDS.Tables["ReturnTableSub"];
				}
				else
				{
					MessageWindow.Show("此订单不存在或已被引用或非现销！",StaticVariable.MessageBoxTitle);
					if(returnDS != null)
						returnDS.Dispose();
				}
			else
				MessageWindow.Show(returnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle);
		}
		/// <summary>
		/// 刷新指定客户各规格型号的对应产品
		/// </summary>
		/// <param name="_GridInput"></param>
		/// <param name="iRow"></param>
		private void RefreshCusMaterial(ZENLEREX.Win.UserControl.GridInput _GridInput, int iRow)
		{
			// A blank customer or material makes GetCusMaterial return false, so both cells are
			// cleared to empty text; the customer text null counts as blank.
			string sCusCode = "";
			string sMaterialCode = "";
			string sCusMaterialCode = "";
			string sCusMaterialName = "";
			if(this.FindControl("CusCode").Text.Trim() != "null" && this.FindControl("CusCode").Text.Trim() != "")
				sCusCode = this.FindControl("CusCode").Text.Trim();
			if(_GridInput[iRow,"MaterialCode"] != null && _GridInput[iRow,"MaterialCode"].ToString().Trim() != "")
				sMaterialCode = _GridInput[iRow,"MaterialCode"].ToString().Trim();
			if(this.GetCusMaterial(sCusCode, sMaterialCode, out sCusMaterialCode, out sCusMaterialName))
			{
				_GridInput[iRow,"CusMaterialCode"] = sCusMaterialCode;
				_GridInput[iRow,"CusMaterialName"] = sCusMaterialName;
			}
			else
			{
				_GridInput[iRow,"CusMaterialCode"] = "";
				_GridInput[iRow,"CusMaterialName"] = "";
			}
		}
		
		/// <summary>
		/// 获取客户产品信息
		/// </summary>
		/// <param name="sCusCode">客户代码</param>
		/// <param name="sMaterialCode">本厂产品代码</param>
		/// <param name="sCusMaterialCode">客户产品代码</param>
		/// <param name="sCusMaterialName">客户产品名称</param>
		/// <returns></returns>
		private bool GetCusMaterial(string sCusCode, string sMaterialCode,  out string sCusMaterialCode, out string sCusMaterialName)
		{
			// The outputs start empty, and the server is called only when both codes are
			// non-empty. The first QuoteCusMaterial row wins. A failed call or an empty result
			// returns false with empty outputs.
			sCusMaterialCode = "";
			sCusMaterialName = "";
			bool bFound = false;
			DataSet ds = null;
			if(sCusCode != "" && sMaterialCode != "")
			{
				DataTable dt = new DataTable("QuoteCusMaterialCondition");
				dt.Columns.Add("CusCode");
				dt.Columns.Add("MaterialCode");
				dt.Rows.Add(new object[]{sCusCode, sMaterialCode});
				if(base.PublicServerOperation("Xs_Invoice_GetCusMaterial", dt, out ds) && ds.Tables["QuoteCusMaterial"] != null && ds.Tables["QuoteCusMaterial"].Rows.Count > 0)
				{
					sCusMaterialCode = ds.Tables["QuoteCusMaterial"].Rows[0]["CusMaterialCode"].ToString().Trim();
					sCusMaterialName = ds.Tables["QuoteCusMaterial"].Rows[0]["CusMaterialName"].ToString().Trim();
					bFound = true;
				}
				if(ds != null)
					ds.Dispose();
				if(dt != null)
					dt.Dispose();

			}
			return bFound;
		}


		/// <summary>
		/// 处理价格政策
		/// </summary>
		/// <param name="TextRow"></param>
		/// <param name="IntRow"></param>
		private void PricePolicyOperation(bool TextRow, int IntRow)
		{
			// Asks Xs_Invoice_PricePolicy for prices and writes them into the grid. TextRow true
			// sends and updates only row IntRow. TextRow false sends every data row and writes
			// result i back to grid row Rows.Fixed + i, which relies on results coming back in
			// request order. Each request row carries the header customer and price codes, the
			// row's material, grade, package and quantity, the bill date and PriceMode.
			DataSet TempDS;
			DataTable dt = new DataTable("QueryCondition");
			DataColumn dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "CusCode";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "CusPriceCode";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "MaterialCode";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "BillDate";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Decimal");
			dc.ColumnName = "Quantity";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Int16");
			dc.ColumnName = "PriceMode";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "GradeCode";
			dt.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "PackageCode";
			dt.Columns.Add(dc);


			ZENLEREX.Win.UserControl.GridInput myGridInput;
			myGridInput = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
			
			if(TextRow)
			{
				DataRow dr = dt.NewRow();
				dr["CusCode"] = this.FindControl("CusCode").Text.Trim();
				dr["CusPriceCode"] = this.FindControl("CusPriceCode").Text.Trim();
				dr["MaterialCode"] = myGridInput[IntRow,"MaterialCode"].ToString().Trim();
				if(myGridInput[IntRow,"GradeCode"] != null)
					dr["GradeCode"] = myGridInput[IntRow,"GradeCode"].ToString().Trim();
				else
					dr["GradeCode"] = "";
				if(myGridInput[IntRow,"PackageCode"] != null)
					dr["PackageCode"] = myGridInput[IntRow,"PackageCode"].ToString().Trim();
				else
					dr["PackageCode"] = "";

				dr["BillDate"] = this.FindControl("BillDate").Text.Trim();
				if(myGridInput[IntRow,"Quantity"] != null)
					dr["Quantity"] = decimal.Parse(myGridInput[IntRow,"Quantity"].ToString());
				else
					dr["Quantity"] = 0;
				// PriceMode must hold integer text; Int16.Parse throws on an empty field.
				dr["PriceMode"] = Int16.Parse(this.FindControl("PriceMode").Text.Trim());
				dt.Rows.Add(dr);
			}
			else
			{
				for(int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
				{
					DataRow dr = dt.NewRow();
					dr["CusCode"] = this.FindControl("CusCode").Text.Trim();
					dr["CusPriceCode"] = this.FindControl("CusPriceCode").Text.Trim();
					dr["MaterialCode"] = myGridInput[i,"MaterialCode"].ToString().Trim();
					if(myGridInput[i,"GradeCode"] != null)
						dr["GradeCode"] = myGridInput[i,"GradeCode"].ToString().Trim();
					else
						dr["GradeCode"] = "";
					if(myGridInput[i,"PackageCode"] != null)
						dr["PackageCode"] = myGridInput[i,"PackageCode"].ToString().Trim();
					else
						dr["PackageCode"] = "";
					dr["BillDate"] =this.FindControl("BillDate").Text.Trim();
					if(myGridInput[i,"Quantity"] != null)
						dr["Quantity"] = decimal.Parse(myGridInput[i,"Quantity"].ToString());
					else
						dr["Quantity"] = 0;
					dr["PriceMode"] = Int16.Parse(this.FindControl("PriceMode").Text.Trim());
					dt.Rows.Add(dr);
				}
			}
			// With no data rows, a customer-only row with an empty material is added to the
			// request. In the single-row case it is sent alongside the requested row.
			if(myGridInput.AvailabilityDataRows == 0)
			{
				DataRow dr = dt.NewRow();
				dr["CusCode"] = this.FindControl("CusCode").Text.Trim();
				dr["CusPriceCode"] = this.FindControl("CusPriceCode").Text.Trim();
				dr["MaterialCode"] = "";
				dr["GradeCode"] = "";
				dr["PackageCode"] = "";
				dr["BillDate"] = this.FindControl("BillDate").Text.Trim();
				dr["Quantity"] = 0;
				dr["PriceMode"] = Int16.Parse(this.FindControl("PriceMode").Text.Trim());
				dt.Rows.Add(dr);
			}
		
			if(base.PublicServerOperation("Xs_Invoice_PricePolicy",dt, out TempDS))
			{
                // Returned prices are in local currency. PriceStandard keeps the rounded price,
                // and TaxUnitPrice is the price divided by AccRate: 70 at AccRate 7 gives 10, and
                // UnitPrice 10 / 1.13 is about 8.85 before UnitPriceDeci.
                if (TempDS.Tables["DataTable"].Rows.Count > 0)
                {
                    for (int i = 0; i < TempDS.Tables[0].Rows.Count; i++)
                    {
                        // In the single-row case every returned row writes to IntRow, so the last
                        // one decides.
                        if (TextRow)
                        {
                            myGridInput[IntRow, "PriceStandard"] = CommonFunction.UnitPriceDeci(decimal.Parse(TempDS.Tables[0].Rows[i]["Price"].ToString()));
                            // An empty or zero AccRate cannot convert the price. The prices,
                            // BillMoney, TaxMoney and the Cap columns are cleared, while
                            // WholeMoney is left untouched.
                            if (this.FindControl("AccRate").Text.Trim() != "" && decimal.Parse(this.FindControl("AccRate").Text.Trim()) != 0)
                            {
                                myGridInput[IntRow, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(TempDS.Tables[0].Rows[i]["Price"].ToString()) / decimal.Parse(((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("AccRate")).Text.Trim()));

                                if (myGridInput[IntRow, "TaxRate"] != null)
                                {
                                    if (1 + decimal.Parse(myGridInput[IntRow, "TaxRate"].ToString()) != 0)
                                        myGridInput[IntRow, "UnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[IntRow, "TaxUnitPrice"].ToString()) / (1 + decimal.Parse(myGridInput[IntRow, "TaxRate"].ToString())));
                                }
                                else
                                    myGridInput[IntRow, "UnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[IntRow, "TaxUnitPrice"].ToString()));

                                GridChangePrice(myGridInput, IntRow, decimal.Parse(myGridInput[IntRow, "TaxUnitPrice"].ToString()));
                            }
                            else
                            {
                                myGridInput[IntRow, "TaxUnitPrice"] = null;
                                myGridInput[IntRow, "UnitPrice"] = null;
                                myGridInput[IntRow, "BillMoney"] = null;
                                myGridInput[IntRow, "TaxMoney"] = null;

                                myGridInput[IntRow, "CapWholeMoney"] = null;
                                myGridInput[IntRow, "CapBillMoney"] = null;
                                myGridInput[IntRow, "CapTaxMoney"] = null;
                            }
                        }
                        else
                        {
                            myGridInput[myGridInput.Rows.Fixed + i, "PriceStandard"] = CommonFunction.UnitPriceDeci(decimal.Parse(TempDS.Tables[0].Rows[i]["Price"].ToString()));
                            if (this.FindControl("AccRate").Text.Trim() != "" && decimal.Parse(this.FindControl("AccRate").Text.Trim()) != 0)
                            {
                                myGridInput[myGridInput.Rows.Fixed + i, "TaxUnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(TempDS.Tables[0].Rows[i]["Price"].ToString()) / decimal.Parse(((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("AccRate")).Text.Trim()));
                                if (myGridInput[myGridInput.Rows.Fixed + i, "TaxRate"] != null)
                                {
                                    if (1 + decimal.Parse(myGridInput[myGridInput.Rows.Fixed + i, "TaxRate"].ToString()) != 0)
                                        myGridInput[myGridInput.Rows.Fixed + i, "UnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[myGridInput.Rows.Fixed + i, "TaxUnitPrice"].ToString()) / (1 + decimal.Parse(myGridInput[myGridInput.Rows.Fixed + i, "TaxRate"].ToString())));
                                }
                                else
                                    myGridInput[myGridInput.Rows.Fixed + i, "UnitPrice"] = CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[myGridInput.Rows.Fixed + i, "TaxUnitPrice"].ToString()));
                                GridChangePrice(myGridInput, myGridInput.Rows.Fixed + i, CommonFunction.UnitPriceDeci(decimal.Parse(myGridInput[myGridInput.Rows.Fixed + i, "TaxUnitPrice"].ToString())));
                            }
                            else
                            {
                                myGridInput[myGridInput.Rows.Fixed + i, "TaxUnitPrice"] = null;
                                myGridInput[myGridInput.Rows.Fixed + i, "UnitPrice"] = null;
                                myGridInput[myGridInput.Rows.Fixed + i, "BillMoney"] = null;
                                myGridInput[myGridInput.Rows.Fixed + i, "TaxMoney"] = null;
                                myGridInput[myGridInput.Rows.Fixed + i, "CapWholeMoney"] = null;
                                myGridInput[myGridInput.Rows.Fixed + i, "CapBillMoney"] = null;
                                myGridInput[myGridInput.Rows.Fixed + i, "CapTaxMoney"] = null;
                            }
                        }
                    }
                }
            }
			else
				MessageWindow.Show(TempDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle);
			if(TempDS != null)
				TempDS.Dispose();
		}

		/// <summary>
		/// Active only when Xs_IfLimitPrice is 1. LimitePrice is in local currency and is divided
		/// by AccRate before comparing with TaxUnitPrice: a limit of 700 at AccRate 7 becomes 100,
		/// so 95 fails. Returns true at the first failing row after showing both prices, each with
		/// Gy_UnitPriceDecimalDigits zeros after the point (2 gives ###,###.00). An empty AccRate
		/// leaves the limit at 0, so no row fails.
		/// </summary>
		private bool IfLimitPrice()
		{
			if(this.FindControl("Xs_IfLimitPrice").Text == "1")
			{
				ZENLEREX.Win.UserControl.GridInput myGrid = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
				for(int i = myGrid.Rows.Fixed; i < myGrid.AvailabilityDataRows + myGrid.Rows.Fixed; i++)
				{
					decimal TaxUnitPrice = 0;
					decimal LimitePrice = 0;
					if(myGrid[i, "TaxUnitPrice"] != null)
						TaxUnitPrice = decimal.Parse(myGrid[i, "TaxUnitPrice"].ToString());
					if(myGrid[i, "LimitePrice"] != null)
						if(this.FindControl("AccRate").Text.Trim() != null && this.FindControl("AccRate").Text.Trim() != "")
							LimitePrice = decimal.Parse(myGrid[i, "LimitePrice"].ToString()) / decimal.Parse(this.FindControl("AccRate").Text.Trim());//最底售价是本币的，外币时进行换算
					if(TaxUnitPrice < LimitePrice)
					{
						string strLimitePrice = LimitePrice.ToString("###,###." + new string('0', int.Parse(ZENLEREX.Win.Common.StaticVariable.GetAccInformation("Gy_UnitPriceDecimalDigits"))));
						string strTaxUnitPrice = TaxUnitPrice.ToString("###,###." + new string('0', int.Parse(ZENLEREX.Win.Common.StaticVariable.GetAccInformation("Gy_UnitPriceDecimalDigits"))));
						MessageWindow.Show("第(" + i + ")行产品的含税单价(" + strTaxUnitPrice + ")小于最低单价(" + strLimitePrice + ")！",StaticVariable.MessageBoxTitle);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// StandardFlag 1 makes AccRate read-only and any other integer makes it editable. The
		/// field must hold integer text, since int.Parse throws otherwise.
		/// </summary>
		private void ControlAccRate()
		{
			if(int.Parse(this.FindControl("StandardFlag").Text) == 1)
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("AccRate")).ReadOnly = true;
			else
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("AccRate")).ReadOnly = false;
		}

        /// <summary>
        /// References consign notes the same way as the invoice-apply reference. Bills 1461 and
        /// 1463, which Load marks with RedBlueFlag 1, query with the return query code instead. It
        /// ends with Grid2 showing the summarized lines.
        /// </summary>
        private void ConsignButtonOperation()
        {
            ZENLEREX.Client.Xs.Xs_InvoiceReferConsignDsc ConsignReferDsc = new Xs_InvoiceReferConsignDsc();
            ConsignReferDsc.GridName = "Grid";            
			if(BillIdNumberCode == "1461" || BillIdNumberCode == "1463")
				ConsignReferDsc.ServerQueryOperationObjectCode = "Xs_InvoiceReferConsignReturnQuery";
			else
				ConsignReferDsc.ServerQueryOperationObjectCode = "Xs_InvoiceReferConsignQuery";
            ConsignReferDsc.ShowDialog();

            if (ConsignReferDsc.SelectData != null)
            {
                ZENLEREX.Win.UserControl.GridInput myGridInput_Consign = (ZENLEREX.Win.UserControl.GridInput)this.FindControl(this.GridInputName);
                ZENLEREX.Win.UserControl.GridInput myGridInput_ConsignRef = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid2");

                myGridInput_Consign.ReferenceDataOperation = true;
                myGridInput_Consign.GridDataSource = ConsignReferDsc.SelectData.Tables[0];
                myGridInput_Consign.ReferenceDataOperation = false;
                ConsignReferDsc.SelectData.Tables[0].TableName = this.MainTableName;

                myGridInput_ConsignRef.ReferenceDataOperation = true;
                _dtInvConRef = ConsignReferDsc.SelectData.Tables[0].Copy();
                _dtInvConRef.TableName = "RefConsignSubList";
                myGridInput_ConsignRef.GridDataSource = GetSumInvSub(_dtInvConRef);
                myGridInput_ConsignRef.ReferenceDataOperation = false;
                this.BillBrowseData(ConsignReferDsc.SelectData, true);
                // Here UpdateInputControlStateData runs before GridReferMoney, and the visibility
                // lines at the end keep Grid2 in front.
                UpdateInputControlStateData();
                GridReferMoney();
                myGridInput_Consign.SumOperation();
                myGridInput_ConsignRef.SumOperation();
                this.FindControl(this.GridInputName).Visible = false;
                this.FindControl("Grid2").Visible = true;
            }
        }

        /// <summary>
        /// 获得汇总的被引用表体数据
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private DataTable GetSumInvSub(DataTable dt)
        {
            // Sends the lines to Xs_Invoice_SumInvSub and returns its ReturnTable. The passed
            // table itself is renamed to QueryCondition before a copy goes into the request, so
            // callers pass a copy they no longer need under its old name.
            AccessDataSet MyAccessDataSet = new AccessDataSet();
            DataSet myDataSet = MyAccessDataSet.CreatInDataSet("Xs_Invoice_SumInvSub");
            dt.TableName = "QueryCondition";
            // A copy is added because a DataTable can belong to only one DataSet.
            myDataSet.Tables.Add(dt.Copy());

            DataSet returnDS = null;
            if (StaticVariable.sZENLEREXWebService.Execute(myDataSet, out returnDS))
            {
            }
            else
                MessageWindow.Show(returnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);

            return returnDS.Tables["ReturnTable"];
        }

        private void InvoiceButtonOperation()
        {
            // References an existing sales invoice. Only the main grid is loaded and
            // BillBrowseData fills the header. The edit rules are then re-applied from the new
            // header, and amounts and totals are recomputed.
            ZENLEREX.Client.Xs.Xs_InvoiceReferInvoiceDsc InvoiceReferDsc = new Xs_InvoiceReferInvoiceDsc();
            InvoiceReferDsc.GridName = "Grid";            
            InvoiceReferDsc.ShowDialog();

            if (InvoiceReferDsc.SelectData != null)
            {
                ZENLEREX.Win.UserControl.GridInput myGridInput_Consign = (ZENLEREX.Win.UserControl.GridInput)this.FindControl(this.GridInputName);

                myGridInput_Consign.ReferenceDataOperation = true;
                myGridInput_Consign.GridDataSource = InvoiceReferDsc.SelectData.Tables[0];
                InvoiceReferDsc.SelectData.Tables[0].TableName = this.MainTableName;
                myGridInput_Consign.ReferenceDataOperation = false;
                this.BillBrowseData(InvoiceReferDsc.SelectData, true);
                UpdateInputControlStateData();
                GridReferMoney();
                myGridInput_Consign.SumOperation();
            }
        }

        /// <summary>
        /// Applies edit rules from the header. A bill with a SourceInvoiceCode or ConsignCode keeps
        /// its referenced lines: no insert, material and customer product columns locked, and
        /// customer and currency read-only. A free bill re-enables all of these plus SellTypeCode.
        /// Any text other than empty counts as present here, including the text null. The AccRate
        /// lock is re-applied last.
        /// </summary>
        private void UpdateInputControlStateData()
        {
            ZENLEREX.Win.UserControl.GridInput myGridInput = (ZENLEREX.Win.UserControl.GridInput)this.FindControl(this.GridInputName);
            if (((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != ""
                    || ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != string.Empty
                    || ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != ""
                    || ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != string.Empty)
            {
                myGridInput.ShowFixedRowInput = true;
                myGridInput.ShowInsert = false;
                myGridInput.Cols["MaterialCode"].AllowEditing = false;
                myGridInput.Cols["CusMaterialCode"].AllowEditing = false;
                myGridInput.Cols["CusMaterialName"].AllowEditing = false;
                ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CusCode")).ReadOnly = true;
                ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ForeignCurrCode")).ReadOnly = true;
                // Only a source invoice locks the whole grid and row deletion; a consign reference
                // still allows editing the unlocked columns.
                if (((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != ""
                    || ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("SourceInvoiceCode")).Text != string.Empty)
                {
                    myGridInput.AllowEditing = false;
                    myGridInput.ShowDelete = false;
                }
            }
            else
            {
                myGridInput.AllowEditing = true;
                myGridInput.ShowDelete = true;
                myGridInput.ShowFixedRowInput = false;
                myGridInput.ShowInsert = true;
                myGridInput.Cols["MaterialCode"].AllowEditing = true;
                myGridInput.Cols["CusMaterialCode"].AllowEditing = true;
                myGridInput.Cols["CusMaterialName"].AllowEditing = true;
                ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CusCode")).ReadOnly = false;
                ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ForeignCurrCode")).ReadOnly = false;
                ((ZENLEREX.Win.UserControl.InputComboBox)this.FindControl("SellTypeCode")).Enabled = true;
            }

            // Grid2 visibility depends only on ConsignCode, so a bill that references an invoice
            // keeps the main grid.
            if (((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != ""
                    || ((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("ConsignCode")).Text != string.Empty)
            {
                this.FindControl(this.GridInputName).Visible = false;
                this.FindControl("Grid2").Visible = true;
            }
            else
            {
                this.FindControl(this.GridInputName).Visible = true;
                this.FindControl("Grid2").Visible = false;
            }

            ControlAccRate();
        }


		/// <summary>
		/// After a reference, rebuilds WholeMoney, BillMoney and TaxMoney for rows of Grid, then of
		/// Grid2, that have a Quantity and a non-zero TaxRate. Rows without a rate keep the amounts
		/// they arrived with. WholeMoney is rounded before the division: 11.3 × 10 = 113, then 113
		/// / 1.13 = 100, and TaxMoney is 13.
		/// </summary>
		private void GridReferMoney()
		{
			ZENLEREX.Win.UserControl.GridInput myGridInput ;
			myGridInput=(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
			for(int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
				if(myGridInput[i, "Quantity"] != null && myGridInput[i, "TaxRate"] != null && decimal.Parse(myGridInput[i, "TaxRate"].ToString()) != 0)
				{
                    if (myGridInput[i, "TaxUnitPrice"] != null && myGridInput[i, "Quantity"] != null)
                    myGridInput[i, "WholeMoney"] = CommonFunction.MoneyDeci(decimal.Parse(myGridInput[i, "TaxUnitPrice"].ToString()) * decimal.Parse(myGridInput[i, "Quantity"].ToString()));
                    if (myGridInput[i, "WholeMoney"] != null && myGridInput[i, "TaxRate"] != null)
                    myGridInput[i, "BillMoney"] = CommonFunction.MoneyDeci(CommonFunction.MoneyDeci(decimal.Parse(myGridInput[i, "WholeMoney"].ToString())) / (1 + decimal.Parse(myGridInput[i, "TaxRate"].ToString())));
                    if (myGridInput[i, "WholeMoney"] != null && myGridInput[i, "BillMoney"] != null)
                    myGridInput[i, "TaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(myGridInput[i, "WholeMoney"].ToString()) - decimal.Parse(myGridInput[i, "BillMoney"].ToString()));
					GridChangeFor(myGridInput ,i) ;
                   
				}
            // Grid2 gets the same rebuild, so its summarized lines carry matching amounts.
            myGridInput = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid2");
            for (int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
                if (myGridInput[i, "Quantity"] != null && myGridInput[i, "TaxRate"] != null && decimal.Parse(myGridInput[i, "TaxRate"].ToString()) != 0)
                {
                    if (myGridInput[i, "TaxUnitPrice"] != null && myGridInput[i, "Quantity"] != null)
                    myGridInput[i, "WholeMoney"] = CommonFunction.MoneyDeci(decimal.Parse(myGridInput[i, "TaxUnitPrice"].ToString()) * decimal.Parse(myGridInput[i, "Quantity"].ToString()));
                    if (myGridInput[i, "WholeMoney"] != null && myGridInput[i, "TaxRate"] != null)
                        myGridInput[i, "BillMoney"] = CommonFunction.MoneyDeci(CommonFunction.MoneyDeci(decimal.Parse(myGridInput[i, "WholeMoney"].ToString())) / (1 + decimal.Parse(myGridInput[i, "TaxRate"].ToString())));
                    if(myGridInput[i, "WholeMoney"] != null && myGridInput[i, "BillMoney"] != null)
                    myGridInput[i, "TaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(myGridInput[i, "WholeMoney"].ToString()) - decimal.Parse(myGridInput[i, "BillMoney"].ToString()));
                    GridChangeFor(myGridInput, i);

                }
		}

		private void ReferConsign_Click(object sender, System.EventArgs e)
		{
			ConsignButtonOperation();
		}

		private void ReferInvoice_Click(object sender, System.EventArgs e)
		{
			InvoiceButtonOperation();
		}

        /// <summary>
        /// Returns true to let checking proceed. A CreditControl field of 0 or False skips the
        /// server. Otherwise the customer code and the sum of CapWholeMoney over the data rows go
        /// to Xs_Invoice_CreditControl; rows of 791 and 209 send 1000, and no rows send 0.
        /// </summary>
        private bool CreditControlOperation()
        {
            DataSet myDataSet;
			//发票不进行信用控制
			if(this.FindControl("CreditControl").Text.Trim() == "0" || this.FindControl("CreditControl").Text.Trim() == "False")
				return true;
            DataTable ParTable = new DataTable("QueryCondition");
            DataColumn myDataColumn = new DataColumn();
            myDataColumn.DataType = System.Type.GetType("System.String");
            myDataColumn.ColumnName = "CusCode";
            ParTable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn();
            myDataColumn.DataType = System.Type.GetType("System.Decimal");
            myDataColumn.ColumnName = "CapWholeMoney";
            ParTable.Columns.Add(myDataColumn);

            ZENLEREX.Win.UserControl.GridInput myGridInput;
            myGridInput = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");

			Decimal TempValue = 0;
            DataRow myDataRow = ParTable.NewRow();
            myDataRow["CusCode"] = this.FindControl("CusCode").Text.Trim();
            if (myGridInput.AvailabilityDataRows == 0)
                myDataRow["CapWholeMoney"] = 0;
            else
            {
                for (int i = myGridInput.Rows.Fixed; i < myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed; i++)
                    if (myGridInput[i, "CapWholeMoney"] != null)
                        TempValue = TempValue + decimal.Parse(myGridInput[i, "CapWholeMoney"].ToString());
                myDataRow["CapWholeMoney"] = TempValue;
            }
            ParTable.Rows.Add(myDataRow);
            if (PublicServerOperation("Xs_Invoice_CreditControl", ParTable, out myDataSet))
            {
                // A true ReturnValue means the credit rule is hit. Setting 1 asks whether to
                // continue, setting 2 blocks with a message, and any other setting lets the check
                // go ahead. A false ReturnValue, an empty result or a failed call also returns
                // true.
                if (myDataSet.Tables["DataTable"].Rows.Count > 0)
                    if (bool.Parse(myDataSet.Tables["DataTable"].Rows[0]["ReturnValue"].ToString()))
                    {
                        if (StaticVariable.GetAccInformation("Xs_CreditControl") == "1")
                        {
                            if (MessageWindow.Show(myDataSet.Tables["DataTable"].Rows[0]["ReturnMessage"].ToString().Trim() + "是否继续！", StaticVariable.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                                return true;
                            else
                                return false;
                            
                        }
                        else if (StaticVariable.GetAccInformation("Xs_CreditControl") == "2")
                        {
                            MessageWindow.Show(myDataSet.Tables["DataTable"].Rows[0]["ReturnMessage"].ToString().Trim() + "禁止交易！", StaticVariable.MessageBoxTitle);
                            return false;
                        }
                    }
                    else
                        return true;
            }
            else
                MessageWindow.Show(myDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
            if (myDataSet != null)
                myDataSet.Dispose();
            return true;
        }

        /// <summary>
        /// Re-derives the caption from the browsed BillCode and RedBlueFlag. A pair that matches
        /// none of the four cases leaves the caption unchanged.
        /// </summary>
        private void TitleChange()
        {
            //通过票据代码确定票据名称
            if (this.FindControl("BillCode").Text == "1460" && this.FindControl("RedBlueFlag").Text == "0")
            {
                this.Text = "销售普通发票";
                this.FindControl("Title").Text = "销售普通发票";
            }
            else if (this.FindControl("BillCode").Text == "1461" && this.FindControl("RedBlueFlag").Text == "1")
            {
                this.Text = "销售普通发票(红字)";
                this.FindControl("Title").Text = "销售普通发票(红字)";
            }
            else if (this.FindControl("BillCode").Text == "1462" && this.FindControl("RedBlueFlag").Text == "0")
            {
                this.Text = "销售专用发票";
                this.FindControl("Title").Text = "销售专用发票";
            }
            else if (this.FindControl("BillCode").Text == "1463" && this.FindControl("RedBlueFlag").Text == "1")
            {
                this.Text = "销售专用发票(红字)";
                this.FindControl("Title").Text = "销售专用发票(红字)";
            }
        }

		/// <summary>
		/// Returns true, after a message, at the first row whose Quantity has the wrong sign. Rows
		/// with no ConsignBillCode, and rows with 1450, need a positive quantity. Rows with 1451
		/// need a positive quantity on bills 1461 and 1463 and a negative one otherwise. Any other
		/// ConsignBillCode is not checked. A null quantity counts as 0, so it fails every checked
		/// rule.
		/// </summary>
		private bool ControlQuantity()
		{
			//控制发票中产品是数量
			ZENLEREX.Win.UserControl.GridInput MyGridInput;
			MyGridInput = (ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");

			for(int i = MyGridInput.Rows.Fixed; i < MyGridInput.AvailabilityDataRows + MyGridInput.Rows.Fixed; i++)
			{
				decimal dQuantity = 0;
				if(MyGridInput[i, "Quantity"] != null)
					dQuantity = decimal.Parse(MyGridInput[i, "Quantity"].ToString());
				// For the message, the quantity gets Gy_NumberDecimalDigits zeros after the point,
				// so 3 digits gives ###,###.000.
				string strQuantity = dQuantity.ToString("###,###." + new string('0', int.Parse(ZENLEREX.Win.Common.StaticVariable.GetAccInformation("Gy_NumberDecimalDigits"))));
				if(MyGridInput[i, "ConsignBillCode"] != null)
				{
                    if (MyGridInput[i, "ConsignBillCode"].ToString().Trim() == "1450")
                    {
                        if (dQuantity <= 0)
                        {
                            MessageWindow.Show("第(" + i + ")行产品的数量(" + strQuantity + ")不能小于等于0！", StaticVariable.MessageBoxTitle);
                            return true;
                        }
                    }
                    else if (MyGridInput[i, "ConsignBillCode"].ToString().Trim() == "1451")
                    {
                        if (this.FindControl("BillCode").Text.Trim() == "1461" || this.FindControl("BillCode").Text.Trim() == "1463")
                        {
                            if (dQuantity <= 0)
                            {
                                MessageWindow.Show("第(" + i + ")行产品的数量(" + strQuantity + ")不能小于等于0！", StaticVariable.MessageBoxTitle);
                                return true;
                            }
                        }
                        else
                        {
                            if (dQuantity >= 0)
                            {
                                MessageWindow.Show("第(" + i + ")行产品的数量(" + strQuantity + ")不能大于等于0！", StaticVariable.MessageBoxTitle);
                                return true;
                            }
                        }
                    }
				}
				else
				{
					if(dQuantity <= 0)
					{
						MessageWindow.Show("第(" + i + ")行产品的数量(" + strQuantity + ")不能小于等于0！", StaticVariable.MessageBoxTitle);
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Sends Xs_Invoice_Invalide through CheckOperation with the key rows plus InvalideMaker
		/// and OptSort. On success the maker fields are filled on the form and the buttons switch
		/// to the invalidated set. OptSort is 0 from the toolbar and 1 from the gold-tax cancel.
		/// </summary>
		private void InvalideButtonOperation(string OptSort)
		{
			DataSet ReturnDS;
			if(this.FindControl(QueryConditionObjectCode).Text.Trim() == "")
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle);
			else
			{
				DataTable myDataTable = this.QueryCondition.Copy();
				DataRow myDataRow;
				myDataRow = myDataTable.NewRow();
				myDataRow["Name"] = "InvalideMaker";
				myDataRow["Value"] = StaticVariable.OperationUserCode;
				myDataTable.Rows.Add(myDataRow);

				myDataRow = myDataTable.NewRow();
				myDataRow["Name"] = "OptSort";
				myDataRow["Value"] = OptSort;
				myDataTable.Rows.Add(myDataRow);

				if(this.CheckOperation("Xs_Invoice_Invalide",myDataTable, out ReturnDS))
				{
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("InvalideMaker")).Text = StaticVariable.OperationUserCode;
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("InvalideMakerName")).Text = StaticVariable.OperationUserName;
					ToolStateData();
				}
				else
					MessageWindow.Show(ReturnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle);
				if(ReturnDS !=null)
					ReturnDS.Dispose();
			}
		}
		/// <summary>
		/// Reverses invalidation with Xs_Invoice_ReNew. On success the maker fields are blanked, so
		/// ToolStateData treats the bill as open, or checked if a Checker is present.
		/// </summary>
		private void ReNewButtonOperation()
		{
			DataSet ReturnDS;
			if(this.FindControl(QueryConditionObjectCode).Text.Trim() == "")
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle);
			else
			{
				DataTable myDataTable = this.QueryCondition.Copy();
                if (this.CheckOperation("Xs_Invoice_ReNew", myDataTable, out ReturnDS))
				{
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("InvalideMaker")).Text = "";
					((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("InvalideMakerName")).Text = "";
					ToolStateData();
				}
				else
					MessageWindow.Show(ReturnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle);
				if(ReturnDS !=null)
					ReturnDS.Dispose();
			}
		}

		/// <summary>
		/// Setting true hides every editing, reference, check, gold-tax, invalidation and
		/// navigation button and their separators, leaving print, preview, rename, help and exit.
		/// Setting false only stores the flag and shows nothing again. Set it before Load so that
		/// Load skips ToolState.
		/// </summary>
		public bool IsBrower 
		{
			get
			{
				return isbrower;
			}
			set 
			{
				isbrower = value;
				if(isbrower)
				{
					this.AddButton.Visible = false;
					this.UpdateButton.Visible = false;
					this.DelButton.Visible = false;
					this.SaveButton.Visible = false;
					this.QuitButton.Visible = false;
					this.toolBarButton3.Visible = false;
					this.ReferButton.Visible = false;
					this.toolBarButton5.Visible = false;
					this.CheckButton.Visible = false;
					this.AbandonCheckButton.Visible = false;
					this.toolBarButton7.Visible = false;
					this.GoldTaxButton.Visible = false;
					this.toolBarButton6.Visible = false;
					this.InvalideButton.Visible = false;
					this.ReNewButton.Visible = false;
					this.toolBarButton1.Visible = false;
					this.HeadRowButton.Visible = false;
					this.TopRowButton.Visible = false;
					this.DownRowButton.Visible = false;
					this.EndRowButton.Visible = false;
					this.toolBarButton2.Visible = false;
				}
			}
		}
		/// <summary>
		/// When the main grid is showing, the grids' DataTableName values are swapped so the print
		/// template's RefConsignSubList data comes from the main grid. They are restored to
		/// BillSubDataTable and RefConsignSubList afterwards. The restore writes those fixed names,
		/// so the grids must carry them beforehand to come back unchanged. With Grid2 showing,
		/// printing uses the names as they are.
		/// </summary>
		private void PrintOperation(bool printview)
		{
			ZENLEREX.Win.UserControl.GridInput myGridInput =(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid");
			if(myGridInput.Visible)
			{
				ZENLEREX.Win.UserControl.GridInput myGridInput2 =(ZENLEREX.Win.UserControl.GridInput)this.FindControl("Grid2");
				ZENLEREX.Win.Frm.CommonProcess myCommonProcess = new ZENLEREX.Win.Frm.CommonProcess();
				
				myGridInput2.DataTableName = "TmpTable";
				myGridInput.DataTableName = "RefConsignSubList";
				myCommonProcess.ShowPrint ("Xs_InvoiceEdit",this,null,printview,false);
				myGridInput.DataTableName = "BillSubDataTable" ;
				myGridInput2.DataTableName ="RefConsignSubList";
			}
			else
			{
				ZENLEREX.Win.Frm.CommonProcess myCommonProcess = new ZENLEREX.Win.Frm.CommonProcess();
				myCommonProcess.ShowPrint ("Xs_InvoiceEdit",this,null,printview,false);
			}
		}

		/// <summary>
		/// Issues the gold-tax invoice for the current InvoiceMainID after the gold-tax permission
		/// check, and stores the trimmed result in OriginCode. taxtype follows the same mapping as
		/// the toolbar path.
		/// </summary>
		private void GoldTaxMakeItem_Click(object sender, System.EventArgs e)
		{			
			if(!SecurityOperation())
				return;
			//处理金税部分
			int invmainid = System.Convert.ToInt32(this.FindControl("InvoiceMainID").Text);
			byte taxtype = 0;
			switch(this.BillIdNumberCode)
			{
				case "1460": taxtype = 2; break;
				case "1461": taxtype = 2; break;
				case "1462": taxtype = 0; break;
				case "1463": taxtype = 0; break;
			}
			if(gtx == null)
				gtx = new XS_InvGoldTax(taxtype);
			this.FindControl("OriginCode").Text =gtx.GoldTaxMakeInvoice(invmainid).Trim();
		}

		/// <summary>
		/// If the gold-tax cancel succeeds, the bill is invalidated with OptSort 1. The checker
		/// fields are blanked on the form after that call returns.
		/// </summary>
		private void GoldTaxCancelItem_Click(object sender, System.EventArgs e)
		{
			if(!SecurityOperation())
				return;
			//处理金税部分
			int invmainid = System.Convert.ToInt32(this.FindControl("InvoiceMainID").Text);
			byte taxtype = 0;
			switch(this.BillIdNumberCode)
			{
				case "1460": taxtype = 2; break;
				case "1461": taxtype = 2; break;
				case "1462": taxtype = 0; break;
				case "1463": taxtype = 0; break;
			}
			if(gtx == null)
				gtx = new XS_InvGoldTax(taxtype);
			if(gtx.GoldTaxCancelInvoice(invmainid))
			{
				this.InvalideButtonOperation("1");
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl(this.CheckObjectCode)).TextBoxText="";
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CheckerName")).TextBoxText="";
				((ZENLEREX.Win.UserControl.MyInputText)this.FindControl("CheckDate")).TextBoxText="";
			}
		}

		/// <summary>
		/// Prints the gold-tax invoice for the current InvoiceMainID; no field on the form changes.
		/// </summary>
		private void GoldTaxPrintItem_Click(object sender, System.EventArgs e)
		{
			if(!SecurityOperation())
				return;
			//处理金税部分
			int invmainid = System.Convert.ToInt32(this.FindControl("InvoiceMainID").Text);
			byte taxtype = 0;
			switch(this.BillIdNumberCode)
			{
				case "1460": taxtype = 2; break;
				case "1461": taxtype = 2; break;
				case "1462": taxtype = 0; break;
				case "1463": taxtype = 0; break;
			}
			if(gtx == null)
				gtx = new XS_InvGoldTax(taxtype);
			gtx.GoldTaxPrintInvoice(invmainid);
		}

		/// <summary>
		/// Overload used by the gold-tax menu items; it checks the gold-tax key whichever item was
		/// clicked.
		/// </summary>
		private bool SecurityOperation()
		{
			string GoldTaxSecurity;
			GoldTaxSecurity="Xs_CommonInvBill_GoldTax";
			return CommonFunction.Security(GoldTaxSecurity);
		}

		#region  人民币大小写转换

		/// <summary>
		/// 人民币大小写转换
		/// 输入类型数值类型金额：金额转换范围大于等于1分，小于99999999999999.99)
		/// 输出类型字符类型金额：大写人民币金额)
		/// </summary>
		/// <param name="MoneyValue">人民币大写数值转换为大写金额</param>
		/// <returns></returns>
		public string ChangeMoneyToChinese(decimal MoneyValue)
		{
            // Walks the amount's digits from the left. Each non-zero digit is paired with its
            // unit, read from chineseMoneyPattern by the number of digits still remaining.
            string chinese = "";
			string chineseMoneyPattern = "";
			string chineseMoneyUnit = "";
			string chineseChar = "";
			int MoneyScale = 0;
			int ChineseMoneyPatternLen = 0;
			int ChineseMoneyUnitLen = 0;
			int ChineseDigit = 0;
			int JScale = 0;
			int KScale = 0;
			
			//设置大写人民币
			chinese = "壹贰叁肆伍陆柒捌玖";
			// The pattern lists units from the smallest upward. With PatternLen = 2 × remaining
			// digits - 1, offset PatternLen - 1 is a UTF-16 byte offset that lands on character
			// index remaining - 1.
			chineseMoneyPattern = "分角元拾佰仟万拾佰仟亿拾佰仟";
			// ###.00 always gives two decimals but no leading zero, so 12.5 becomes 12.50.
			chineseMoneyUnit = MoneyValue.ToString("###.00");

			//计算人民币数值长度
			MoneyScale = chineseMoneyUnit.Length;
			// Amounts with 13 or more integer digits (16 characters including the point) return an
			// empty string, as do amounts under 0.01, negatives included.
			if(MoneyScale >= 16 || MoneyValue < 0.01m)
			{
				//超出转换范围
				return "";
			}

			//计算数值中小数点导致的长度错误
			chineseMoneyUnit = chineseMoneyUnit.Replace(".", "");
			// Without the point there is one character fewer. 12.50 becomes 1250, four digits, and
			// PatternLen 7 then points at 拾.
			MoneyScale = MoneyScale - 1;
			//计算人民币大写模式长度
			ChineseMoneyPatternLen = MoneyScale * 2 - 1;

			// Digit d maps to offset 2d - 1. A zero gives -1 and produces no character; a 1 gives
			// byte 0, the first character.
			ChineseDigit = int.Parse(chineseMoneyUnit.Substring(0, 1)) * 2 - 1;
            if (MoneyScale == 3 && ChineseDigit < 0)
                chineseChar = "";
			else
				if (ChineseDigit > 0)
				chineseChar = SubStringByte(chinese, ChineseDigit - 1, 2) + SubStringByte(chineseMoneyPattern, ChineseMoneyPatternLen - 1, 2);

			JScale = 2;
			ChineseMoneyPatternLen = ChineseMoneyPatternLen - 2;
			bool UnitEnd = true;
			// Trace for 12.50: 壹拾, then 贰元, then 伍角. The final 0 reaches PatternLen 1 and appends
			// 整, giving 壹拾贰元伍角整.
			while (JScale <= MoneyScale && UnitEnd != false)
			{
				//转换元以后的整数
                KScale = int.Parse(chineseMoneyUnit.Substring(JScale - 1, 1)) * 2 - 1;
				if (KScale > 0)
				{
					chineseChar = chineseChar + SubStringByte(chinese, KScale - 1, 2) + SubStringByte(chineseMoneyPattern, ChineseMoneyPatternLen - 1, 2);
					JScale++;
					ChineseMoneyPatternLen = ChineseMoneyPatternLen - 2;
				}
				else
				{
					//转换元以后有零的情况
					ChineseMoneyUnitLen = 0;
					// A run of zeros writes only the group units it passes: 元 at PatternLen 5, 万
					// at 13 and 亿 at 21. It writes one 零 when a non-zero digit follows, and at the
					// last position it appends 整 and stops. For 102.00 this yields 壹佰零贰元整.
					while (KScale < 0)
					{
						// For digit strings of 11 or more, zeros below the 亿 position are counted,
						// and 万 is written only while that count is at most 3.
						if (MoneyScale >= 11 && ChineseMoneyPatternLen < 21)
							ChineseMoneyUnitLen++;

                        if (ChineseMoneyPatternLen == 5 || ((ChineseMoneyPatternLen == 13 && ChineseMoneyUnitLen <= 3) || ChineseMoneyPatternLen == 21))
							chineseChar = chineseChar + SubStringByte(chineseMoneyPattern, ChineseMoneyPatternLen - 1, 2);

						if (ChineseMoneyPatternLen == 1)
						{
							//转换完成后退出循环
							chineseChar = chineseChar + "整";
							UnitEnd = false;
							break;
						}

						JScale++;
						ChineseMoneyPatternLen = ChineseMoneyPatternLen - 2;
						KScale = int.Parse(chineseMoneyUnit.Substring(JScale - 1, 1)) * 2 - 1;
						if (KScale < 0)
						{
							//这儿不能删除，删除后当出现类似1102或1020的数值时的处理出现错误
						}
						else
						{
							if (MoneyScale == 3)
								chineseChar = chineseChar + "零";
							else
								chineseChar = chineseChar + "零";
						}
					}
				}
			}

			//处理数值中存在的多个零的现象，如102300.40应读成拾万贰仟叁佰元肆角,而不是拾万零贰仟叁佰零元肆角
			int JScaleTemp = chineseChar.IndexOf("元", 0) + 1;
			int KScaleTemp = chineseChar.IndexOf("角", 0) + 1;
			// When both 元 and 角 appear, the first 零 after 元 is removed. 100.40 builds 壹佰元零肆角整 and
			// returns 壹佰元肆角整.
			if (JScaleTemp != 0 && KScaleTemp != 0)
			{
				int KKScaleTemp = chineseChar.IndexOf("零", JScaleTemp);
				if (KKScaleTemp != -1)
					chineseChar = chineseChar.Remove(KKScaleTemp, 1);
			}
			
			return chineseChar;
		}
        
		/// <summary>
		/// 截取字符
		/// </summary>
		/// <param name="Source">被截取的字符串</param>
		/// <param name="Start">开始截取位置</param>
		/// <param name="Length">截取多少位</param>
		/// <returns></returns>
		private string SubStringByte(string Source, int Start, int Length) 
		{
			// Cuts by UTF-16 byte offsets rather than characters. Each character used here takes
			// two bytes, so Start 6 with Length 2 returns the fourth character. A Start at or past
			// the byte length returns an empty string.
			System.Text.UnicodeEncoding AU = new System.Text.UnicodeEncoding(); 

			byte[] AUByte =  AU.GetBytes(Source);
			string ReturnValue = ""; 
			if (Start >= AUByte.Length)
				//起始位置超出总长度
				ReturnValue = "";
			else
			{
				//截取长度是否超出
				if (Start + Length > AUByte.Length)  
					Length = Source.Length - Start;

				ReturnValue = AU.GetString(AUByte, Start, Length);
			}
			return ReturnValue;
		}
		#endregion

		/// <summary>
		/// Runs the same invoice-apply reference as clicking the Refer button face.
		/// </summary>
		private void InvoiceApplyItem_Click(object sender, System.EventArgs e)
		{
			this.ReferInvoiceApplyButtonOperation();
		}
    }
}
