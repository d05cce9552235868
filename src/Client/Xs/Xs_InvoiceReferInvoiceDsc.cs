/*
 * Returns sales invoice lines chosen from a grid to the caller through SelectData. Ticking or
 * unticking one line applies the same state to every line with the same SourceMainID.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;
using ZENLEREX.Win.UserControl;
using C1.Win.C1FlexGrid;

namespace ZENLEREX.Client.Xs
{
	/// <summary>
	/// Xs_InvoiceReferInvoiceDsc 的摘要说明。
	/// </summary>
	public class Xs_InvoiceReferInvoiceDsc : FrmBillDataSourceConsult
	{
		private System.ComponentModel.Container components = null;

		public Xs_InvoiceReferInvoiceDsc()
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
			this.AllSelectButton.Name = "AllSelectButton";
			this.AllClearButton.Name = "AllClearButton";
			this.OkButton.Name = "OkButton";
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			this.CancelOperationButton.Name = "CancelOperationButton";
			this.QueryButton.Name = "QueryButton";
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(592, 325);
			this.ConsignGridName = "";
			this.InputTextStylesCode = "Xs_InvoiceReferInvoiceDsc";
			this.Name = "Xs_InvoiceReferInvoiceDsc";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Xs_InvoiceReferInvoice_Query";
			this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.Xs_InvoiceReferInvoiceDsc_InputGridCellEditChange);

		}
		#endregion

		/// <summary>
		/// An empty data source shows an error and keeps the form open. Otherwise the grid's own
		/// table, not a copy, is placed in SelectData.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			//检查确认DataValidity
			if(!((GridInput)this.FindControl(GridName)).DataValidity()) return;
			DataTable myDataTable = ((GridInput)this.FindControl(GridName)).GridDataSource;

			if(myDataTable.Rows.Count == 0)
				MessageWindow.Show("请选定一条销售发票分录！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else
			{
				SelectData = new DataSet();
				SelectData.Tables.Add(myDataTable);
				this.Close();
			}
		}

		/// <summary>
		/// Takes the edited row's Select value and applies it across the grid. Example: ticking a
		/// row with SourceMainID 7 ticks every row whose SourceMainID is 7.
		/// </summary>
		private void Xs_InvoiceReferInvoiceDsc_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
		{
			GridInput myGridInput = (GridInput)sender;

			// SourceMainID must parse as an int on the edited row and on every data row scanned
			// below.
			int iSourceMainID = int.Parse(myGridInput[e.Row, "SourceMainID"].ToString().Trim());

			if(myGridInput[e.Row, "Select"].ToString().Trim() == "True")
			{
				// Scans only data rows, from the first non-fixed row through AvailabilityDataRows
				// rows, and writes the strings "True" or "False" to the Select column.
				for(int i = myGridInput.Rows.Fixed ;i < (myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed);i++)
				{
					if(int.Parse(myGridInput[i, "SourceMainID"].ToString().Trim()) == iSourceMainID)
						myGridInput[i, "Select"] = "True";
				}

			}
			else
			{
				for(int i = myGridInput.Rows.Fixed; i < (myGridInput.AvailabilityDataRows + myGridInput.Rows.Fixed); i++)
				{
					if(int.Parse(myGridInput[i, "SourceMainID"].ToString().Trim()) == iSourceMainID)
						myGridInput[i, "Select"] = "False";
				}
			}
		}
	}
}
