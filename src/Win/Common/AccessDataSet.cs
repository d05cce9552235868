/*
 * Builds the request DataSet that the server's Execute takes: a table holding the operation's
 * object code, optionally followed by a one-row QueryCondition table. Query sends it and returns
 * the ReturnTable on success or null on failure.
 */
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 服务器请求数据集
	/// </summary>
	public class AccessDataSet
	{
		public DataSet CreatInDataSet(string ObjectCode)
		{
			DataSet myDataSet = new DataSet("InDataSet");
			DataTable myDataTable = myDataSet.Tables.Add("ObjectCode");
			myDataTable.Columns.Add("ObjectCode");
			myDataTable.Rows.Add(new object[] { ObjectCode });
			return myDataSet;
		}

		/// <summary>
		/// 以一个条件执行服务器操作，返回ReturnTable，失败时为null
		/// </summary>
		internal static DataTable Query(string ObjectCode, string Name, string Value)
		{
			// Example: Query("Gy_User", "UserCode", code) sends an ObjectCode row Gy_User plus one
			// QueryCondition row (UserCode, code).
			DataSet myDataSet = new AccessDataSet().CreatInDataSet(ObjectCode);
			DataTable myCondition = myDataSet.Tables.Add("QueryCondition");
			myCondition.Columns.Add("Name");
			myCondition.Columns.Add("Value");
			myCondition.Rows.Add(new object[] { Name, Value });
			DataSet returnDS;
			if (StaticVariable.sZENLEREXWebService.Execute(myDataSet, out returnDS))
				return returnDS.Tables["ReturnTable"];
			return null;
		}
	}
}
