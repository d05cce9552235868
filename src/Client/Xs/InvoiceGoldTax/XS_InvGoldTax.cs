/*
 * Drives a tax-card object to issue, print and cancel the tax invoice that belongs to one sales
 * invoice, keyed by the invoice's main ID. Each of the three public methods first fetches the bill
 * through Operation. Operation sends a request that names a server operation plus an InvoiceMainID
 * condition, and it returns the reply, or null after showing the server's message. The issued
 * number is stored back on the bill as OriginCode. Printing and cancelling read it from there, so
 * they do nothing until an invoice has been issued.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Xs.InvoiceGoldTax
{
	/// <summary>
	/// 金税接口：按发票开具、打印、作废金税发票
	/// </summary>
	public class XS_InvGoldTax
	{
		/// <summary>
		/// Passed unchanged as the kind argument of every card call, so one instance works with a
		/// single invoice kind.
		/// </summary>
		private readonly byte _TaxType;
		private readonly GoldTax.GoldTaxCard myCard;

		/// <summary>
		/// </summary>
		/// <param name="TaxType">0 专用发票，2 普通发票</param>
		public XS_InvGoldTax(byte TaxType)
		{
			_TaxType = TaxType;
			// The card's data file lies under the application base directory. The GoldTaxFile
			// setting names it, and GoldTaxCard.xml is used when that setting is absent.
			myCard = new GoldTax.GoldTaxCard(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["GoldTaxFile"] ?? "GoldTaxCard.xml"));
		}

		/// <summary>
		/// Builds a request for ObjectCode whose QueryCondition table holds InvoiceMainID and, when
		/// Name is not null, one more Name/Value pair. When Execute succeeds it returns the reply.
		/// Otherwise it shows the first message in the reply's Exception table and returns null.
		/// </summary>
		private static DataSet Operation(string ObjectCode, int InvoiceMainID, string Name, string Value)
		{
			DataSet myDataSet = new AccessDataSet().CreatInDataSet(ObjectCode);
			DataTable myCondition = myDataSet.Tables.Add("QueryCondition");
			myCondition.Columns.Add("Name");
			myCondition.Columns.Add("Value");
			myCondition.Rows.Add(new object[] { "InvoiceMainID", InvoiceMainID });
			if (Name != null)
				myCondition.Rows.Add(new object[] { Name, Value });
			DataSet returnDS;
			if (StaticVariable.sZENLEREXWebService.Execute(myDataSet, out returnDS))
				return returnDS;
			MessageWindow.Show(returnDS.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle);
			return null;
		}

		/// <summary>
		/// 开具金税发票，发票号写入单据的OriginCode；已开具的不再开具
		/// </summary>
		public string GoldTaxMakeInvoice(int InvoiceMainID)
		{
			DataSet myBill = Operation("Xs_Invoice_QueryOne", InvoiceMainID, null, null);
			if (myBill == null)
				return "";
			DataRow myMain = myBill.Tables["BillMainDataTable"].Rows[0];
			// A bill that already carries an OriginCode gets that number back, so calling this
			// again never issues a second tax invoice for the same bill.
			if (myMain["OriginCode"].ToString().Trim() != "")
				return myMain["OriginCode"].ToString().Trim();
			DataTable myLines = new DataTable("Lines");
			foreach (string c in new[] { "Name", "Quantity", "UnitPrice", "TaxRate", "Amount", "Tax" })
				myLines.Columns.Add(c);
			// Each bill line becomes one card line. The card line uses InvMaterialName when it is
			// not blank and MaterialName otherwise, and BillMoney and TaxMoney become Amount and
			// Tax.
			foreach (DataRow r in myBill.Tables["BillSubDataTable"].Rows)
				myLines.Rows.Add(new object[] { r["InvMaterialName"].ToString().Trim() != "" ? r["InvMaterialName"] : r["MaterialName"], r["Quantity"], r["UnitPrice"], r["TaxRate"], r["BillMoney"], r["TaxMoney"] });
			// The bank and the consign address are joined with one space into a single field.
			string sNumber = myCard.Issue(_TaxType, myMain["CusName"].ToString(), myMain["TaxCode"].ToString(), myMain["Bank"] + " " + myMain["ConsignAddress"], myLines);
			if (Operation("Xs_Invoice_SetOriginCode", InvoiceMainID, "OriginCode", sNumber) != null)
				return sNumber;
			// If the number cannot be stored on the bill, the invoice just issued is cancelled on
			// the card, so no card invoice is left that no bill points at; the caller then gets an
			// empty string.
			myCard.Cancel(_TaxType, sNumber);
			return "";
		}

		/// <summary>
		/// Returns the bill's trimmed OriginCode. An empty result means either that the query
		/// failed, with its message already shown, or that no tax invoice was issued yet, which is
		/// reported here.
		/// </summary>
		private string OriginCode(int InvoiceMainID)
		{
			DataSet myBill = Operation("Xs_Invoice_QueryOne", InvoiceMainID, null, null);
			string sNumber = myBill == null ? "" : myBill.Tables["BillMainDataTable"].Rows[0]["OriginCode"].ToString().Trim();
			if (myBill != null && sNumber == "")
				MessageWindow.Show("当前发票尚未开具金税发票！", StaticVariable.MessageBoxTitle);
			return sNumber;
		}

		public void GoldTaxPrintInvoice(int InvoiceMainID)
		{
			string sNumber = OriginCode(InvoiceMainID);
			if (sNumber != "")
				MessageWindow.Show(myCard.Print(_TaxType, sNumber) ? "金税发票" + sNumber + "已打印！" : "金税卡拒绝打印发票" + sNumber + "(未开具或已作废)！", StaticVariable.MessageBoxTitle);
		}

		public bool GoldTaxCancelInvoice(int InvoiceMainID)
		{
			string sNumber = OriginCode(InvoiceMainID);
			if (sNumber == "")
				return false;
			// True only when the card accepts the cancel. The bill's own record is not changed by
			// this method.
			if (myCard.Cancel(_TaxType, sNumber))
				return true;
			MessageWindow.Show("金税卡拒绝作废发票" + sNumber + "(未开具或已作废)！", StaticVariable.MessageBoxTitle);
			return false;
		}
	}
}
