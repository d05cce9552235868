// Stand-in for the ZENLEREX application server: the sales-invoice (销售发票) operations, run on the data file.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZENLEREX.Server
{
	public partial class ZENLEREXWebService
	{
		private static readonly string[] SumColumns = { "Quantity", "AssiQuantity", "NowQuantity", "EInvAssiQuantity", "BillMoney", "TaxMoney", "WholeMoney", "CapBillMoney", "CapTaxMoney", "CapWholeMoney" };
		private static readonly string[] ServerColumns = { "InvoiceMainID", "InvoiceSubID", "Checker", "CheckDate", "CheckerName", "InvalideMaker", "InvalideMakerName", "OriginCode" };

		private DataRow Invoice(string InvoiceMainID)
		{
			DataRow myRow = Table("Invoice").Select().FirstOrDefault(r => V(r, "InvoiceMainID") == InvoiceMainID);
			if (myRow == null)
				throw new ServerException("单据不存在或已被删除！");
			return myRow;
		}

		private IEnumerable<DataRow> Lines(string InvoiceMainID)
		{
			return Table("InvoiceSub").Select().Where(r => V(r, "InvoiceMainID") == InvoiceMainID);
		}

		private static bool Checked(DataRow Row) { return V(Row, "Checker") != ""; }
		private static bool Invalid(DataRow Row) { return V(Row, "InvalideMaker") != ""; }

		private static void CanChange(DataRow Row, string Operation)
		{
			if (Checked(Row))
				throw new ServerException("单据已审核，不能" + Operation + "！");
			if (Invalid(Row))
				throw new ServerException("单据已作废，不能" + Operation + "！");
		}

		private static DataTable SumByMaterial(DataSet Reply, string Name, IEnumerable<DataRow> Rows)
		{
			DataTable myTable = Reply.Tables.Add(Name);
			foreach (DataRow r in Rows)
			{
				DataRow mySum = myTable.Select().FirstOrDefault(s => V(s, "MaterialCode") == V(r, "MaterialCode"));
				if (mySum == null)
					AddRow(myTable, r);
				else
					foreach (string c in SumColumns.Where(r.Table.Columns.Contains))
						Set(mySum, c, D(mySum, c) + D(r, c));
			}
			return myTable;
		}

		private void SaveLines(DataSet Request, string InvoiceMainID)
		{
			DataTable mySub = Table("InvoiceSub");
			foreach (DataRow r in Lines(InvoiceMainID).ToList())
				r.Delete();
			int iSubID = mySub.Select().Select(r => (int)D(r, "InvoiceSubID")).DefaultIfEmpty(0).Max();
			foreach (DataRow r in Request.Tables["BillSubDataTable"].Rows)
			{
				DataRow myLine = AddRow(mySub, r, ServerColumns);
				Set(myLine, "InvoiceSubID", ++iSubID);
				Set(myLine, "InvoiceMainID", InvoiceMainID);
			}
		}

		private static void ReturnID(DataSet Reply, DataRow Row)
		{
			DataTable myTable = Reply.Tables.Add("ReturnTable");
			myTable.Columns.Add("InvoiceMainID");
			myTable.Columns.Add("InvoiceCode");
			myTable.Rows.Add(new object[] { V(Row, "InvoiceMainID"), V(Row, "InvoiceCode") });
		}

		private void Xs_Invoice_ConditionQuery(DataSet Request, DataSet Reply)
		{
			DataTable myTable = Result(Reply, "ReturnTable", Filter(Table("Invoice").Select(), Request).OrderBy(r => (int)D(r, "InvoiceMainID")));
			foreach (DataRow r in myTable.Rows)
			{
				Set(r, "WholeMoney", Lines(V(r, "InvoiceMainID")).Sum(l => D(l, "WholeMoney")));
				Set(r, "CheckerName", UserName(V(r, "Checker")));
				Set(r, "InvalideMakerName", UserName(V(r, "InvalideMaker")));
			}
		}

		private void Xs_Invoice_QueryOne(DataSet Request, DataSet Reply)
		{
			DataTable myMain = Result(Reply, "BillMainDataTable", new[] { Invoice(Cond(Request, "InvoiceMainID")) });
			Set(myMain.Rows[0], "CheckerName", UserName(V(myMain.Rows[0], "Checker")));
			Set(myMain.Rows[0], "InvalideMakerName", UserName(V(myMain.Rows[0], "InvalideMaker")));
			List<DataRow> myLines = Lines(Cond(Request, "InvoiceMainID")).OrderBy(r => (int)D(r, "InvoiceSubID")).ToList();
			Result(Reply, "BillSubDataTable", myLines);
			SumByMaterial(Reply, "RefConsignSubList", myLines);
		}

		private void Xs_Invoice_Insert(DataSet Request, DataSet Reply)
		{
			DataRow myMain = AddRow(Table("Invoice"), Request.Tables["BillMainDataTable"].Rows[0], ServerColumns);
			string sID = Request.Tables["BillMainDataTable"].Rows[0]["InvoiceMainID"].ToString().Trim(), sCode = V(myMain, "InvoiceCode");
			if (sID == "" || Table("Invoice").Select().Any(r => V(r, "InvoiceMainID") == sID || (r != myMain && V(r, "InvoiceCode") == sCode)))
				NewBillIdCode(V(myMain, "BillCode"), V(myMain, "BillDate"), out sID, out sCode);
			Set(myMain, "InvoiceMainID", sID);
			Set(myMain, "InvoiceCode", sCode);
			SaveLines(Request, sID);
			ReturnID(Reply, myMain);
		}

		private void Xs_Invoice_Update(DataSet Request, DataSet Reply)
		{
			DataRow mySource = Request.Tables["BillMainDataTable"].Rows[0];
			DataRow myMain = Invoice(mySource["InvoiceMainID"].ToString().Trim());
			CanChange(myMain, "修改");
			foreach (DataColumn c in mySource.Table.Columns)
				if (Array.IndexOf(ServerColumns, c.ColumnName) < 0)
					Set(myMain, c.ColumnName, mySource[c]);
			SaveLines(Request, V(myMain, "InvoiceMainID"));
			ReturnID(Reply, myMain);
		}

		private void Xs_Invoice_Delete(DataSet Request, DataSet Reply)
		{
			DataRow myMain = Invoice(Cond(Request, "InvoiceMainID"));
			CanChange(myMain, "删除");
			foreach (DataRow r in Lines(V(myMain, "InvoiceMainID")).ToList())
				r.Delete();
			myMain.Delete();
		}

		private void Xs_Invoice_Check(DataSet Request, DataSet Reply)
		{
			DataRow myMain = Invoice(Cond(Request, "InvoiceMainID"));
			CanChange(myMain, "审核");
			Set(myMain, "Checker", Cond(Request, "Checker"));
			Set(myMain, "CheckDate", Cond(Request, "CheckDate"));
		}

		private void Xs_Invoice_AbandonCheck(DataSet Request, DataSet Reply)
		{
			DataRow myMain = Invoice(Cond(Request, "InvoiceMainID"));
			if (!Checked(myMain))
				throw new ServerException("单据未审核，不能弃审！");
			Set(myMain, "Checker", "");
			Set(myMain, "CheckDate", "");
		}

		/// <summary>
		/// 作废：OptSort为"1"时为金税作废，同时取消审核
		/// </summary>
		private void Xs_Invoice_Invalide(DataSet Request, DataSet Reply)
		{
			DataRow myMain = Invoice(Cond(Request, "InvoiceMainID"));
			if (Invalid(myMain))
				throw new ServerException("单据已作废！");
			if (Cond(Request, "OptSort") == "1")
			{
				Set(myMain, "Checker", "");
				Set(myMain, "CheckDate", "");
			}
			else if (Checked(myMain))
				throw new ServerException("单据已审核，不能作废！");
			Set(myMain, "InvalideMaker", Cond(Request, "InvalideMaker"));
		}

		private void Xs_Invoice_UpdateName(DataSet Request, DataSet Reply)
		{
			DataTable mySelect = Request.Tables["SelectDataTable"];
			if (mySelect.Rows.Count == 0)
				throw new ServerException("请选择要更名的记录！");
			foreach (DataRow s in mySelect.Rows)
				foreach (DataRow r in Lines(s["InvoiceMainID"].ToString()).Where(l => V(l, "InvoiceSubID") == s["InvoiceSubID"].ToString()))
					Set(r, "InvMaterialName", Cond(Request, "InvMaterialName"));
		}

		private void Xs_Invoice_SetOriginCode(DataSet Request, DataSet Reply)
		{
			Set(Invoice(Cond(Request, "InvoiceMainID")), "OriginCode", Cond(Request, "OriginCode"));
		}

		/// <summary>
		/// 信用控制：客户已审核未作废发票(红字为负)加本次金额是否超出信用额度
		/// </summary>
		private void Xs_Invoice_CreditControl(DataSet Request, DataSet Reply)
		{
			DataRow myCondition = Request.Tables["QueryCondition"].Rows[0];
			DataRow myCustomer = Table("Customer").Select().FirstOrDefault(r => V(r, "CusCode") == V(myCondition, "CusCode"));
			decimal dUsed = Table("Invoice").Select().Where(r => V(r, "CusCode") == V(myCondition, "CusCode") && Checked(r) && !Invalid(r))
				.Sum(r => (V(r, "RedBlueFlag") == "1" ? -1 : 1) * Lines(V(r, "InvoiceMainID")).Sum(l => D(l, "CapWholeMoney")));
			decimal dMoney = D(myCondition, "CapWholeMoney");
			bool bOver = myCustomer != null && V(myCustomer, "CreditLimit") != "" && dUsed + dMoney > D(myCustomer, "CreditLimit");
			DataTable myTable = Reply.Tables.Add("DataTable");
			myTable.Columns.Add("ReturnValue");
			myTable.Columns.Add("ReturnMessage");
			myTable.Rows.Add(new object[] { bOver.ToString(), bOver ? "客户" + V(myCustomer, "CusName") + "信用额度" + D(myCustomer, "CreditLimit").ToString("0.00")
				+ "，已用" + dUsed.ToString("0.00") + "，本次" + dMoney.ToString("0.00") + "，超出信用额度！" : "" });
		}

		/// <summary>
		/// 价格政策：客户价 > 价格等级价 > 存货价，按日期有效；每个有存货的条件行一行
		/// </summary>
		private void Xs_Invoice_PricePolicy(DataSet Request, DataSet Reply)
		{
			DataTable myTable = Reply.Tables.Add("DataTable");
			myTable.Columns.Add("Price");
			foreach (DataRow c in Request.Tables["QueryCondition"].Rows)
			{
				if (V(c, "MaterialCode") == "")
					continue;
				DataRow myPolicy = Table("PricePolicy").Select()
					.Where(p => V(p, "MaterialCode") == V(c, "MaterialCode") && string.CompareOrdinal(V(p, "StartDate"), V(c, "BillDate")) <= 0 && (V(p, "EndDate") == "" || string.CompareOrdinal(V(p, "EndDate"), V(c, "BillDate")) >= 0))
					.Where(p => V(p, "CusCode") == "" ? V(p, "CusPriceCode") == "" || V(p, "CusPriceCode") == V(c, "CusPriceCode") : V(p, "CusCode") == V(c, "CusCode"))
					.OrderBy(p => V(p, "CusCode") != "" ? 0 : V(p, "CusPriceCode") != "" ? 1 : 2).FirstOrDefault();
				myTable.Rows.Add(new object[] { myPolicy == null ? 0 : D(myPolicy, "Price") });
			}
		}

		private void Xs_Invoice_GetCusMaterial(DataSet Request, DataSet Reply)
		{
			DataRow myCondition = Request.Tables["QuoteCusMaterialCondition"].Rows[0];
			Result(Reply, "QuoteCusMaterial", Table("CusMaterial").Select().Where(r => V(r, "CusCode") == V(myCondition, "CusCode") && V(r, "MaterialCode") == V(myCondition, "MaterialCode")));
		}

		/// <summary>
		/// 现销订单：未开票的现销订单表头与表体
		/// </summary>
		private void XS_InvoiceOrder(DataSet Request, DataSet Reply)
		{
			string sOrderCode = Cond(Request, "OrderCode");
			bool bInvoiced = Table("Invoice").Select().Any(r => V(r, "OrderCode") == sOrderCode && !Invalid(r));
			List<DataRow> myOrder = Table("SaleOrder").Select().Where(r => V(r, "OrderCode") == sOrderCode && V(r, "CashSale") == "1" && !bInvoiced).ToList();
			Result(Reply, "ReturnTableMain", myOrder);
			Result(Reply, "ReturnTableSub", Table("SaleOrderSub").Select().Where(r => myOrder.Count > 0 && V(r, "OrderCode") == sOrderCode));
		}

		private void Xs_Invoice_SumInvSub(DataSet Request, DataSet Reply)
		{
			SumByMaterial(Reply, "ReturnTable", Request.Tables["QueryCondition"].Select());
		}

		/// <summary>
		/// 发票申请单：未被发票引用的申请分录
		/// </summary>
		private void Xs_InvoiceReferInvoiceApply_Query(DataSet Request, DataSet Reply)
		{
			HashSet<string> myInvoiced = new HashSet<string>(Table("InvoiceSub").Select()
				.SelectMany(l => V(l, "InvoiceApplyCode").Split(',').Select(a => a.Trim() + "|" + V(l, "MaterialCode"))));
			Result(Reply, "ReturnTable", Filter(Table("InvoiceApply").Select(), Request).Where(r => !myInvoiced.Contains(V(r, "InvoiceApplyCode") + "|" + V(r, "MaterialCode"))));
		}

		/// <summary>
		/// 已审核未作废的蓝字发票分录，供红字发票引用
		/// </summary>
		private void Xs_InvoiceReferInvoice_Query(DataSet Request, DataSet Reply)
		{
			DataTable myTable = Reply.Tables.Add("ReturnTable");
			foreach (DataRow m in Filter(Table("Invoice").Select(), Request).Where(r => V(r, "RedBlueFlag") == "0" && Checked(r) && !Invalid(r)))
				foreach (DataRow l in Lines(V(m, "InvoiceMainID")))
				{
					DataRow myRow = AddRow(myTable, m, ServerColumns);
					foreach (DataColumn c in l.Table.Columns)
						if (Array.IndexOf(ServerColumns, c.ColumnName) < 0)
							Set(myRow, c.ColumnName, l[c]);
					Set(myRow, "SourceMainID", V(m, "InvoiceMainID"));
					Set(myRow, "SourceInvoiceCode", V(m, "InvoiceCode"));
				}
		}
	}
}
