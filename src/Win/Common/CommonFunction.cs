/*
 * Checks operation rights and rounds numbers to the account-set precisions, and both query the
 * server on every call.
 */
using System;
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 公共函数：权限与精度
	/// </summary>
	public class CommonFunction
	{
		public static bool Security(string RightCode)
		{
			return Security(RightCode, true);
		}

		public static bool Security(string RightCode, bool ShowMessage)
		{
			// A right is granted only when the user's Rights field, split on commas, contains
			// RightCode exactly. For example, "A01,B02" grants "B02" but not "B0" or " B02". A
			// failed query or no matching user counts as no right.
			DataTable myDataTable = AccessDataSet.Query("Gy_User", "UserCode", StaticVariable.OperationUserCode);
			if (myDataTable != null && myDataTable.Rows.Count > 0
				&& Array.IndexOf(myDataTable.Rows[0]["Rights"].ToString().Split(','), RightCode) >= 0)
				return true;
			if (ShowMessage)
				MessageWindow.Show("用户" + StaticVariable.OperationUserName + "没有此操作权限(" + RightCode + ")！", StaticVariable.MessageBoxTitle);
			return false;
		}

		public static decimal NumberDeci(decimal Value)
		{
			return Deci(Value, "Gy_NumberDecimalDigits");
		}

		public static decimal MoneyDeci(decimal Value)
		{
			return Deci(Value, "Gy_MoneyDecimalDigits");
		}

		public static decimal UnitPriceDeci(decimal Value)
		{
			return Deci(Value, "Gy_UnitPriceDecimalDigits");
		}

		private static decimal Deci(decimal Value, string DigitsName)
		{
			// Digits come from the account parameter as text, and midpoints round away from zero,
			// so 2.345 at 2 digits becomes 2.35. An empty or non-numeric parameter makes int.Parse
			// throw.
			return decimal.Round(Value, int.Parse(StaticVariable.GetAccInformation(DigitsName)), MidpointRounding.AwayFromZero);
		}
	}
}
