/*
 * Holds process-wide state that startup fills in (the service object and the user code and name)
 * and reads account-set parameters from the server by name.
 */
using System;
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统静态变量
	/// </summary>
	public class StaticVariable
	{
		public enum OperationStateConst { DataAdd = 0, DataUpdate = 1, DataBrowse = 2 }

		public static string MessageBoxTitle = "ZENLEREX";
		public static ZENLEREX.Server.ZENLEREXWebService sZENLEREXWebService;
		public static string OperationUserCode = "";
		public static string OperationUserName = "";

		public static DateTime NewDateTime
		{
			get { return DateTime.Now; }
		}

		/// <summary>
		/// 账套参数
		/// </summary>
		public static string GetAccInformation(string Name)
		{
			DataTable myDataTable = AccessDataSet.Query("Gy_AccInformation", "Name", Name);
			// Returns the trimmed Value of the first matching row, or an empty string when the
			// query fails or finds nothing, so callers that parse the result must handle empty.
			return myDataTable != null && myDataTable.Rows.Count > 0 ? myDataTable.Rows[0]["Value"].ToString().Trim() : "";
		}
	}

	/// <summary>
	/// 模块菜单入口
	/// </summary>
	public interface IShowForm
	{
		object MdiParent { get; set; }
	}
}
