/*
 * Lets the user choose sales invoice application lines from a queried grid and returns them to the
 * caller as SelectData. Load caches the grid in _GridInput, and the query and OK handlers read
 * that field, so they rely on Load having run first. The QuerySumButton path validates the
 * condition panel, detaches its QueryCondition table and passes it to QueryOperation, which calls
 * the web service and binds the returned table to the grid. On OK the rows are either checked for
 * a single InvoiceApplyCode and returned unchanged, or checked for a single CusCode and merged by
 * MaterialCode.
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
	/// Xs_InvoiceReferInvoiceApplyDsc 的摘要说明。
	/// </summary>
	public class Xs_InvoiceReferInvoiceApplyDsc : FrmBillDataSourceConsult
	{
		private System.ComponentModel.Container components = null;

		public Xs_InvoiceReferInvoiceApplyDsc()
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
			this.InputTextStylesCode = "Xs_InvoiceReferInvoiceApplyDsc";
			this.Name = "Xs_InvoiceReferInvoiceApplyDsc";
			this.QueryReturnTableName = "ReturnTable";
			this.ServerQueryOperationObjectCode = "Xs_InvoiceReferInvoiceApply_Query";
			this.Text = "";
			this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.Xs_InvoiceReferInvoiceApplyDsc_InputGridCellEditChange);
			this.ButtonClick += new System.EventHandler(this.Xs_InvoiceReferInvoiceApplyDsc_ButtonClick);
			this.Load += new System.EventHandler(this.Xs_InvoiceReferInvoiceApplyDsc_Load);

		}
		#endregion

		/// <summary>
		/// The first row picks the rule. With more than one row and InvoiceFlag other than "1",
		/// every row must share row 0's InvoiceApplyCode and rows are returned unmerged. Otherwise
		/// every row must share row 0's CusCode, and rows with the same MaterialCode are folded
		/// into one. A single row always takes the second path and comes back unchanged.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			//检查确认DataValidity
			if(!((GridInput)this.FindControl(GridName)).DataValidity()) return;
			// bDataTable is a Copy, so removing and editing its rows leaves the grid's source
			// table untouched, and the copy belongs to no DataSet, so it can be added to
			// SelectData.
			DataTable ADataTable = _GridInput.GridDataSource;	//原始数据
			DataTable bDataTable = _GridInput.GridDataSource.Copy();	//过滤后的数据
			if(ADataTable.Rows.Count == 0)
				MessageWindow.Show("请选定一条销售发票申请单分录！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else 
			{
				//增加提示
				if ((ADataTable.Rows.Count > 1)&&(ADataTable.Rows[0]["InvoiceFlag"].ToString().Trim() != "1"))
				{
					// On the first mismatch the handler returns before SelectData is set, so the
					// form stays open.
					for(int i = 0; i < ADataTable.Rows.Count; i++)
					{
						if(ADataTable.Rows[0]["InvoiceApplyCode"].ToString().Trim() != ADataTable.Rows[i]["InvoiceApplyCode"].ToString().Trim())
						{
							MessageWindow.Show("单据号不一致！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
					}
				}
				else
				{
					//////////////////////////////////先将客户一致性校验
					for(int i = 0; i < ADataTable.Rows.Count; i++)
					{
						// Same early return as the InvoiceApplyCode check, but comparing
						// customers.
						if(ADataTable.Rows[0]["CusCode"].ToString().Trim() != ADataTable.Rows[i]["CusCode"].ToString().Trim())
						{
							MessageWindow.Show("客户不一致！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
							return;
						}
					}
					//////////////////////////////////再处理将同存货单据的进行数量合计
					for(int i = ADataTable.Rows.Count - 1; i > 0; i--)	//先清空
						bDataTable.Rows.RemoveAt(i);
					// After the removal loop only row 0 of ADataTable is left. This loop appends
					// each row whose MaterialCode is not yet present, with tn acting as a found
					// flag. For materials X, Y, X, Z the result is X, Y, Z, each taken from its
					// first occurrence.
					for(int j = 0; j < ADataTable.Rows.Count; j++)		//再新增
					{
						int tn = 0;
						for(int k = 0; k < bDataTable.Rows.Count; k++)
						{
							if(bDataTable.Rows[k]["MaterialCode"].ToString().Trim() == ADataTable.Rows[j]["MaterialCode"].ToString().Trim())
							{
								tn += 1;
								break;
							}
						}
						if(tn == 0) bDataTable.ImportRow(ADataTable.Rows[j]);
					}
					// Each merged row must skip the source row it was copied from. Row 0 came from
					// ADataTable row 0, which the inner loop never visits because it starts at 1,
					// so its flag starts as true. Any other row's first match in ADataTable is its
					// own source row, and the flag skips that one.
					for(int l = 0; l < bDataTable.Rows.Count; l++)		//显示的内容是合并后的
					{
						//首行来自原始数据第0行，其余行来自原始数据中该存货第一次出现的行
						bool sourceRowSkipped = (l == 0);
						//合并
						for(int m = 1; m < ADataTable.Rows.Count; m++)
						{
							if(bDataTable.Rows[l]["MaterialCode"].ToString().Trim() == ADataTable.Rows[m]["MaterialCode"].ToString().Trim())
							{
								if(!sourceRowSkipped)
								{
									sourceRowSkipped = true;
									continue;
								}
								// Codes are joined with a comma and the quantities and amounts are
								// summed. Both unit prices are then recomputed from the totals,
								// rounded to 4 places. Example: X with qty 2, WholeMoney 20,
								// TaxMoney 2 merged with X with qty 3, 30, 3 gives qty 5, 50, 5,
								// TaxUnitPrice 10 and UnitPrice 9. Rows that are never merged keep
								// their original prices.
								bDataTable.Rows[l]["InvoiceApplyCode"] = bDataTable.Rows[l]["InvoiceApplyCode"].ToString() + "," + ADataTable.Rows[m]["InvoiceApplyCode"].ToString();
								bDataTable.Rows[l]["NowQuantity"] = decimal.Parse(bDataTable.Rows[l]["NowQuantity"].ToString()) + decimal.Parse(ADataTable.Rows[m]["NowQuantity"].ToString());
								bDataTable.Rows[l]["EInvAssiQuantity"] = decimal.Parse(bDataTable.Rows[l]["EInvAssiQuantity"].ToString()) + decimal.Parse(ADataTable.Rows[m]["EInvAssiQuantity"].ToString());
								bDataTable.Rows[l]["BillMoney"] = decimal.Parse(bDataTable.Rows[l]["BillMoney"].ToString()) + decimal.Parse(ADataTable.Rows[m]["BillMoney"].ToString());
								bDataTable.Rows[l]["WholeMoney"] = decimal.Parse(bDataTable.Rows[l]["WholeMoney"].ToString()) + decimal.Parse(ADataTable.Rows[m]["WholeMoney"].ToString());
								bDataTable.Rows[l]["TaxMoney"] = decimal.Parse(bDataTable.Rows[l]["TaxMoney"].ToString()) + decimal.Parse(ADataTable.Rows[m]["TaxMoney"].ToString());
								bDataTable.Rows[l]["CapBillMoney"] = decimal.Parse(bDataTable.Rows[l]["CapBillMoney"].ToString()) + decimal.Parse(ADataTable.Rows[m]["CapBillMoney"].ToString());
								bDataTable.Rows[l]["CapWholeMoney"] = decimal.Parse(bDataTable.Rows[l]["CapWholeMoney"].ToString()) + decimal.Parse(ADataTable.Rows[m]["CapWholeMoney"].ToString());
								bDataTable.Rows[l]["CapTaxMoney"] = decimal.Parse(bDataTable.Rows[l]["CapTaxMoney"].ToString()) + decimal.Parse(ADataTable.Rows[m]["CapTaxMoney"].ToString());

								//计算含税单价
								bDataTable.Rows[l]["TaxUnitPrice"] = decimal.Round(decimal.Parse(bDataTable.Rows[l]["WholeMoney"].ToString())/decimal.Parse(bDataTable.Rows[l]["NowQuantity"].ToString()), 4);
								//计算无税单价
								bDataTable.Rows[l]["UnitPrice"] = decimal.Round((decimal.Parse(bDataTable.Rows[l]["WholeMoney"].ToString()) - decimal.Parse(bDataTable.Rows[l]["TaxMoney"].ToString()))/decimal.Parse(bDataTable.Rows[l]["NowQuantity"].ToString()), 4);
							}
						}
					}
				}
				// The caller reads the result from SelectData once the form closes.
				SelectData = new DataSet();
				SelectData.Tables.Add(bDataTable);
				this.Close();
			}
		}

		private void Xs_InvoiceReferInvoiceApplyDsc_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
		{
		}

		/// <summary>
		/// 功能查询操作
		/// </summary>
		/// <param name="ObjectCode">功能查询对象编码</param>
		/// <param name="QueryCondition">查询条件</param>
		private void QueryOperation(string ObjectCode, DataTable QueryCondition)
		{
			// Builds the request DataSet for ObjectCode and adds the condition table. On success
			// the table named by QueryReturnTableName replaces the grid's data source with the
			// select column shown; on failure the first Exception row's Message is shown.
			AccessDataSet XMLdata = new AccessDataSet();
			DataSet QueryRequestData = XMLdata.CreatInDataSet(ObjectCode);
			if (QueryCondition != null)	QueryRequestData.Tables.Add(QueryCondition);
			DataSet ReturnData = new DataSet();
			if (StaticVariable.sZENLEREXWebService.Execute(QueryRequestData, out ReturnData))
			{
				DataTable retDT;
				retDT = ReturnData.Tables[QueryReturnTableName];
				_GridInput.SelectColumnName = this.SelectColumnName;
				_GridInput.ShowSelectColumn = true;
				_GridInput.GridDataSource = retDT;
			}
			else
				MessageWindow.Show(ReturnData.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
			// Detaches the condition table from the request DataSet, because a DataTable can
			// belong to only one DataSet at a time.
			if (QueryCondition != null) QueryRequestData.Tables.Remove(QueryCondition);
		}

		/// <summary>
		/// Dispatches on the sender's Name, so the button names must match these literals exactly.
		/// </summary>
		private void Xs_InvoiceReferInvoiceApplyDsc_ButtonClick(object sender, System.EventArgs e)
		{
			//功能查询
			if(((XPButton)sender).Name == "QuerySumButton")
			{
				//检查查询条件DataValidity
				Control ControlItem = FindControl("QueryConditionGroupBox");// 查询条件面板
				CommonProcess CP = new CommonProcess();
				if(!CP.DataValidity(ControlItem)) return;
				DataSet QueryConditionData = CP.CreateQueryCondition(ControlItem); // 创建查询条件
				DataTable MyQueryCondition = QueryConditionData.Tables["QueryCondition"];	// 获取查询数据对象
				// The condition table must leave its own DataSet before QueryOperation can add it
				// to the request DataSet.
				QueryConditionData.Tables.Remove(MyQueryCondition);	// 清除查询数据对象
				// 功能查询操作
				QueryOperation(ServerQueryOperationObjectCode, MyQueryCondition);	// 功能查询
			}

			
			// Ticks every data row with a non-null ConsignCode except the subtotal and total rows,
			// which are identified by the text in ConsignCode.
			if(((XPButton)sender).Name == "AllSelectButton2")
			{
				for(int i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
				{   
					if(_GridInput.Rows[i]["ConsignCode"] != null )
						if(_GridInput.Rows[i]["ConsignCode"].ToString().Trim() != "小计" && _GridInput.Rows[i]["ConsignCode"].ToString().Trim() != "合计")
							_GridInput.Rows[i]["Select"] = true;
				}
			}
			// Unlike select-all, this also clears subtotal and total rows.
			if(((XPButton)sender).Name == "AllClearButton2")
			{
				for(int i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
				{  
					if(_GridInput.Rows[i]["ConsignCode"] != null)_GridInput.Rows[i]["Select"] = false;
				}
			}
		}

		/// <summary>
		///  - 加载时获取数据表格对象
		/// </summary>
		private void Xs_InvoiceReferInvoiceApplyDsc_Load(object sender, System.EventArgs e)
		{
			//从FrmDataSourceConsult引用DataGrid对象
			_GridInput = (GridInput)this.FindControl(GridName);
		}
		/// <summary>
		/// Null until Load runs.
		/// </summary>
		private GridInput _GridInput = null;

	}
}
