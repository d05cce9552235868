/*
 * Asserts that CommonFunction.NumberDeci and MoneyDeci round to two places and UnitPriceDeci to
 * four, e.g. 3.14159 to 3.1416. UnitPriceDeci then gives 3.14 once the lambda given to UI.SignIn
 * rewrites Gy_UnitPriceDecimalDigits from 4 to 2. It also asserts that the check right passes
 * after UI.SignIn(), fails after UI.SignIn with guest, and there yields exactly one no-permission
 * message.
 */
using System.Linq;
using Xunit;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Tests
{
	public class CommonTests
	{
		[Fact]
		public void RoundingFollowsEachAccountSetting()
		{
			UI.SignIn();
			Assert.Equal(1.24m, CommonFunction.NumberDeci(1.235m));
			Assert.Equal(2.35m, CommonFunction.MoneyDeci(2.345m));
			Assert.Equal(3.1416m, CommonFunction.UnitPriceDeci(3.14159m));
			UI.SignIn("admin", f => System.IO.File.WriteAllText(f, System.IO.File.ReadAllText(f).Replace("\"Gy_UnitPriceDecimalDigits\" Value=\"4\"", "\"Gy_UnitPriceDecimalDigits\" Value=\"2\"")));
			Assert.Equal(3.14m, CommonFunction.UnitPriceDeci(3.14159m));
		}

		[Fact]
		public void RightHeldPassesAndRightNotHeldIsRefusedWithMessage()
		{
			UI.SignIn();
			Assert.True(CommonFunction.Security("Xs_CommonInvBill_Check"));
			UI.SignIn("guest");
			Assert.False(CommonFunction.Security("Xs_CommonInvBill_Check", false));
			var myMessages = UI.Run(() => Assert.False(CommonFunction.Security("Xs_CommonInvBill_Check")));
			Assert.Contains("没有此操作权限", myMessages.Single());
		}
	}
}
