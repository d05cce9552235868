// Stand-in for the ZENLEREX application server (the object behind StaticVariable.sZENLEREXWebService).
// The real server is not rebuilt: this one runs each operation the client sends on a DataSet kept in an
// XML data file (the path is given to the constructor from a setting), and saves what an operation changes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace ZENLEREX.Server
{
	public partial class ZENLEREXWebService
	{
		private readonly string _DataFile;
		private readonly DataSet myData = new DataSet("ServerData");

		public ZENLEREXWebService(string DataFile)
		{
			_DataFile = DataFile;
			myData.ReadXml(DataFile);
			myData.AcceptChanges();
		}

		/// <summary>
		/// 执行请求中ObjectCode所指的操作；失败时返回false，应答首表为Exception(Message)
		/// </summary>
		public bool Execute(DataSet Request, out DataSet Reply)
		{
			Reply = new DataSet("ReturnDataSet");
			string sObjectCode = Request.Tables["ObjectCode"].Rows[0][0].ToString().Trim();
			try
			{
				MethodInfo myMethod = GetType().GetMethod(sObjectCode, BindingFlags.NonPublic | BindingFlags.Instance);
				if (myMethod == null)
					throw new ServerException("服务器不支持此操作：" + sObjectCode);
				try { myMethod.Invoke(this, new object[] { Request, Reply }); }
				catch (TargetInvocationException e) { throw e.InnerException; }
				if (myData.HasChanges())
				{
					myData.AcceptChanges();
					myData.WriteXml(_DataFile, XmlWriteMode.WriteSchema);
				}
				return true;
			}
			catch (ServerException e)
			{
				myData.RejectChanges();
				Reply = new DataSet("ReturnDataSet");
				Reply.Tables.Add("Exception").Columns.Add("Message");
				Reply.Tables["Exception"].Rows.Add(new object[] { e.Message });
				return false;
			}
		}

		private class ServerException : Exception
		{
			public ServerException(string Message) : base(Message) { }
		}

		#region 数据访问

		private DataTable Table(string Name)
		{
			return myData.Tables.Contains(Name) ? myData.Tables[Name] : myData.Tables.Add(Name);
		}

		private static string V(DataRow Row, string Column)
		{
			return Row.Table.Columns.Contains(Column) ? Row[Column].ToString().Trim() : "";
		}

		private static decimal D(DataRow Row, string Column)
		{
			decimal d;
			return decimal.TryParse(V(Row, Column), out d) ? d : 0;
		}

		private static void Set(DataRow Row, string Column, object Value)
		{
			if (!Row.Table.Columns.Contains(Column))
				Row.Table.Columns.Add(Column);
			Row[Column] = Value == null ? (object)DBNull.Value : Value.ToString();
		}

		private static DataRow AddRow(DataTable Table, DataRow Source, params string[] Skip)
		{
			DataRow myRow = Table.NewRow();
			Table.Rows.Add(myRow);
			foreach (DataColumn c in Source.Table.Columns)
				if (Array.IndexOf(Skip, c.ColumnName) < 0)
					Set(myRow, c.ColumnName, Source[c]);
			return myRow;
		}

		/// <summary>
		/// 请求中QueryCondition表名为Name的条件值，无则为""
		/// </summary>
		private static string Cond(DataSet Request, string Name)
		{
			DataTable myCondition = Request.Tables["QueryCondition"];
			if (myCondition != null && myCondition.Columns.Contains("Name"))
				foreach (DataRow r in myCondition.Rows)
					if (r["Name"].ToString().Trim() == Name)
						return r["Value"].ToString().Trim();
			return "";
		}

		/// <summary>
		/// 按查询条件过滤：Xxx_From/Xxx_To为范围，其余为包含
		/// </summary>
		private static IEnumerable<DataRow> Filter(IEnumerable<DataRow> Rows, DataSet Request)
		{
			DataTable myCondition = Request.Tables["QueryCondition"];
			if (myCondition == null || !myCondition.Columns.Contains("Name"))
				return Rows;
			foreach (DataRow c in myCondition.Rows)
			{
				string sName = c["Name"].ToString().Trim(), sValue = c["Value"].ToString().Trim();
				if (sValue == "")
					continue;
				if (sName.EndsWith("_From"))
					Rows = Rows.Where(r => string.CompareOrdinal(V(r, sName.Substring(0, sName.Length - 5)), sValue) >= 0).ToList();
				else if (sName.EndsWith("_To"))
					Rows = Rows.Where(r => string.CompareOrdinal(V(r, sName.Substring(0, sName.Length - 3)), sValue) <= 0).ToList();
				else
					Rows = Rows.Where(r => V(r, sName).Contains(sValue)).ToList();
			}
			return Rows;
		}

		private static DataTable Result(DataSet Reply, string Name, IEnumerable<DataRow> Rows)
		{
			DataTable myTable = Reply.Tables.Add(Name);
			foreach (DataRow r in Rows)
				AddRow(myTable, r);
			return myTable;
		}

		private string UserName(string UserCode)
		{
			DataRow myUser = Table("Users").Select().FirstOrDefault(r => V(r, "UserCode") == UserCode);
			return myUser == null ? "" : V(myUser, "UserName");
		}

		#endregion

		#region 公共操作

		private void Gy_AccInformation(DataSet Request, DataSet Reply)
		{
			Result(Reply, "ReturnTable", Table("AccSetting").Select().Where(r => V(r, "Name") == Cond(Request, "Name")));
		}

		private void Gy_User(DataSet Request, DataSet Reply)
		{
			Result(Reply, "ReturnTable", Table("Users").Select().Where(r => V(r, "UserCode") == Cond(Request, "UserCode")));
		}

		/// <summary>
		/// 编码参照：条件Table为资料表，另一条件为其编码列
		/// </summary>
		private void Gy_Lookup(DataSet Request, DataSet Reply)
		{
			IEnumerable<DataRow> myRows = Table(Cond(Request, "Table")).Select();
			foreach (DataRow c in Request.Tables["QueryCondition"].Rows)
				if (c["Name"].ToString() != "Table")
					myRows = myRows.Where(r => V(r, c["Name"].ToString()) == c["Value"].ToString().Trim());
			Result(Reply, "ReturnTable", myRows);
		}

		/// <summary>
		/// 新单据ID及单据号：单据类型-日期-流水号
		/// </summary>
		private void Gy_GetBillIdCode(DataSet Request, DataSet Reply)
		{
			string sID, sCode;
			NewBillIdCode(Cond(Request, "BillIdNumberCode"), Cond(Request, "BillDate"), out sID, out sCode);
			DataTable myTable = Reply.Tables.Add("ReturnTable");
			myTable.Columns.Add("BillID");
			myTable.Columns.Add("BillCode");
			myTable.Rows.Add(new object[] { sID, sCode });
		}

		private void NewBillIdCode(string BillIdNumberCode, string BillDate, out string BillID, out string BillCode)
		{
			DataRow[] myRows = Table("Invoice").Select();
			BillID = (myRows.Select(r => (int)D(r, "InvoiceMainID")).DefaultIfEmpty(0).Max() + 1).ToString();
			DateTime myDate;
			string sPrefix = BillIdNumberCode + "-" + (DateTime.TryParse(BillDate, out myDate) ? myDate : DateTime.Today).ToString("yyyyMMdd") + "-";
			int iNo = myRows.Where(r => V(r, "InvoiceCode").StartsWith(sPrefix)).Select(r => int.Parse(V(r, "InvoiceCode").Substring(sPrefix.Length))).DefaultIfEmpty(0).Max();
			BillCode = sPrefix + (iNo + 1).ToString("000");
		}

		#endregion
	}
}
