// Stand-in for the gold-tax card (金税卡), a device that is not rebuilt. It numbers the invoices of each
// kind in order and keeps what it issued, printed and cancelled in an XML file that a setting names.
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace GoldTax
{
	public class GoldTaxCard
	{
		private readonly string _DataFile;
		private readonly DataSet myData = new DataSet("GoldTaxCard");
		private readonly DataTable myInvoice;

		public GoldTaxCard(string DataFile)
		{
			_DataFile = DataFile;
			if (File.Exists(DataFile))
				myData.ReadXml(DataFile, XmlReadMode.ReadSchema);
			else
			{
				myData.Tables.Add("Invoice");
				foreach (string c in new[] { "Kind", "Number", "Buyer", "TaxCode", "BankAddress", "Lines", "Amount", "Tax", "Printed", "Cancelled" })
					myData.Tables["Invoice"].Columns.Add(c);
			}
			myInvoice = myData.Tables["Invoice"];
		}

		/// <summary>开具发票，返回发票号(每种发票按序编号)</summary>
		public string Issue(byte Kind, string Buyer, string TaxCode, string BankAddress, DataTable Lines)
		{
			string sNumber = (myInvoice.Select().Count(r => r["Kind"].ToString() == Kind.ToString()) + 1).ToString("00000000");
			myInvoice.Rows.Add(new object[] { Kind, sNumber, Buyer, TaxCode, BankAddress,
				string.Join(";", Lines.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray))),
				Lines.Rows.Cast<DataRow>().Sum(r => decimal.Parse(r["Amount"].ToString())), Lines.Rows.Cast<DataRow>().Sum(r => decimal.Parse(r["Tax"].ToString())), "0", "0" });
			Save();
			return sNumber;
		}

		public bool Print(byte Kind, string Number)
		{
			return Mark(Kind, Number, "Printed");
		}

		public bool Cancel(byte Kind, string Number)
		{
			return Mark(Kind, Number, "Cancelled");
		}

		/// <summary>已开具且未作废的发票才能打印或作废</summary>
		private bool Mark(byte Kind, string Number, string Column)
		{
			DataRow myRow = myInvoice.Select().FirstOrDefault(r => r["Kind"].ToString() == Kind.ToString() && r["Number"].ToString() == Number && r["Cancelled"].ToString() == "0");
			if (myRow == null)
				return false;
			myRow[Column] = "1";
			Save();
			return true;
		}

		private void Save()
		{
			myData.WriteXml(_DataFile, XmlWriteMode.WriteSchema);
		}
	}
}
