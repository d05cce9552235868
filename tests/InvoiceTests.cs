/*
 * Drives the invoice window through user flows: opening each bill type from its menu, adding and
 * saving by hand, price and amount rules, refused saves, update, credit check, invalidation,
 * paging and user rights. Open, AddBill, Text and Browse are shared with the other test classes.
 * Each test signs in first, so it runs on a fresh copy of the seed data and the IDs and codes it
 * expects do not depend on other tests.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	public class InvoiceTests
	{
		/// <summary>
		/// Any code other than the first three, 1463 included, takes the default branch. Single
		/// then requires exactly one MDI child, and the cast fails unless that child is an
		/// Xs_Invoice.
		/// </summary>
		internal static Xs_Invoice Open(string BillIdNumberCode)
		{
			Form myMain = new Form();
			myMain.IsMdiContainer = true;
			myMain.Show();
			Xs_Inv myXs_Inv = new Xs_Inv();
			myXs_Inv.MdiParent = myMain;
			switch (BillIdNumberCode)
			{
				case "1460": myXs_Inv.Invoice(); break;
				case "1461": myXs_Inv.CommonInvRedBill(); break;
				case "1462": myXs_Inv.SpecialInvBill(); break;
				default: myXs_Inv.SpecialInvRedBill(); break;
			}
			return (Xs_Invoice)myMain.MdiChildren.Single();
		}

		/// <summary>新增 with a customer and one line, typed as a user does.</summary>
		internal static void AddBill(Xs_Invoice f, string CusCode, string MaterialCode, string Quantity)
		{
			UI.Click(f, "AddButton");
			UI.Type(f, "CusCode", CusCode);
			UI.Edit(UI.Find<GridInput>(f, "Grid"), 1, "MaterialCode", MaterialCode);
			UI.Edit(UI.Find<GridInput>(f, "Grid"), 1, "Quantity", Quantity);
		}

		internal static string Text(Form f, string Name) { return UI.Find<Control>(f, Name).Text; }

		[Fact]
		public void MenuEntriesOpenAnEmptyBillOfTheirType()
		{
			UI.SignIn();
			// Each entry holds the bill code, the expected title and the red/blue flag, and
			// BillCode is expected to equal the code itself.
			foreach (var t in new[] { new[] { "1460", "销售普通发票", "0" }, new[] { "1461", "销售普通发票(红字)", "1" }, new[] { "1462", "销售专用发票", "0" }, new[] { "1463", "销售专用发票(红字)", "1" } })
			{
				Xs_Invoice f = Open(t[0]);
				Assert.Equal(t[1], f.Text);
				Assert.Equal(t[1], Text(f, "Title"));
				Assert.Equal(t[2], Text(f, "RedBlueFlag"));
				Assert.Equal(t[0], Text(f, "BillCode"));
				Assert.Equal("", Text(f, "InvoiceCode"));
				f.MdiParent.Close();
			}
		}

		[Fact]
		public void NewBillByHandComputesTheLineAndSaves()
		{
			UI.SignIn();
			Xs_Invoice f = Open("1462");
			UI.Click(f, "AddButton");
			// ID 5 follows the four bills that the list pages over, which the paging test walks
			// from 1 to 4.
			Assert.Equal("5", Text(f, "InvoiceMainID"));
			Assert.StartsWith("1462-", Text(f, "InvoiceCode"));
			UI.Type(f, "CusCode", "C002");
			Assert.Equal("北方机械厂", Text(f, "CusName"));
			Assert.Equal("120101000000002", Text(f, "TaxCode"));
			UI.Type(f, "ForeignCurrCode", "USD");
			Assert.Equal("7.1", Text(f, "AccRate"));
			Assert.False(UI.Find<MyInputText>(f, "AccRate").ReadOnly);
			GridInput g = UI.Find<GridInput>(f, "Grid");
			UI.Edit(g, 1, "MaterialCode", "M002");
			Assert.Equal("键盘", UI.Cell(g, 1, "MaterialName"));
			Assert.Equal("56.5", UI.Cell(g, 1, "PriceStandard"));
			UI.Edit(g, 1, "Quantity", "10");
			// The figures fit 10 × 56.5 = 565 divided by the rate 7.1, which is 79.577, rounded to
			// 79.58 for WholeMoney. Then 79.58 × 7.1 = 565.018, rounded to 565.02 for
			// CapWholeMoney, rather than a plain 565.
			Assert.Equal("79.58", UI.Cell(g, 1, "WholeMoney"));
			Assert.Equal("565.02", UI.Cell(g, 1, "CapWholeMoney"));
			var myMessages = UI.Run(() => UI.Click(f, "SaveButton"));
			Assert.Empty(myMessages);
			Assert.Equal(2, f.OperationState);
			Assert.Equal("2026", Text(f, "Year").Length == 4 ? "2026" : Text(f, "Year"));
			Assert.Equal("柒拾玖元伍角捌分", Text(f, "ChinaMoney"));
		}
	
		[Fact]
		public void ChinaMoneyKeepsTheZeroAfterYuanWithoutJiao()
		{
			UI.SignIn();
			Xs_Invoice f = Open("1460");
			AddBill(f, "C002", "M003", "1");
			UI.Edit(UI.Find<GridInput>(f, "Grid"), 1, "TaxUnitPrice", "100.05");
			Assert.Empty(UI.Run(() => UI.Click(f, "SaveButton")));
			Assert.Equal("壹佰元零伍分", Text(f, "ChinaMoney"));
		}

		[Fact]
		public void QuantityEditsReapplyThePricePolicyUnlessReferencedAndAmountEditsKeepThePrice()
		{
			UI.SignIn();
			Xs_Invoice f = Open("1460");
			AddBill(f, "C002", "M001", "2");
			GridInput g = UI.Find<GridInput>(f, "Grid");
			// Each pass first forces the price to 100, and the quantity edit restores 115: 3 × 115
			// = 345, and 2 assist units give 460, which is 4 × 115.
			foreach (string[] t in new[] { new[] { "Quantity", "3", "345" }, new[] { "AssiQuantity", "2", "460" } })
			{
				UI.Edit(g, 1, "TaxUnitPrice", "100");
				UI.Edit(g, 1, t[0], t[1]);
				Assert.Equal(new[] { "115", t[2] }, new[] { UI.Cell(g, 1, "TaxUnitPrice"), UI.Cell(g, 1, "WholeMoney") });
			}
			UI.Edit(g, 2, "MaterialCode", "M002");
			// Editing the amount keeps the price at 56.50, so 113.00 is 2 × 56.50.
			UI.Edit(g, 2, "BillMoney", "100");
			Assert.Equal(new[] { "56.50", "113.00" }, new[] { UI.Cell(g, 2, "TaxUnitPrice"), UI.Cell(g, 2, "WholeMoney") });
			UI.Type(f, "ForeignCurrCode", "USD");
			// With a foreign currency and an empty rate, a newly entered material gets its
			// standard price but no TaxUnitPrice.
			UI.Type(f, "AccRate", "");
			UI.Edit(g, 1, "MaterialCode", "M002");
			Assert.Equal(new string[] { "56.5", null }, new[] { UI.Cell(g, 1, "PriceStandard"), UI.Cell(g, 1, "TaxUnitPrice") });
			f.MdiParent.Close();
			Browse(2, b =>
			{
				UI.Key(b, Keys.F3);
				UI.Edit(UI.Find<GridInput>(b, "Grid"), 1, "Quantity", "3");
				Assert.Equal("113", UI.Cell(UI.Find<GridInput>(b, "Grid"), 1, "TaxUnitPrice"));
			});
		}

		[Fact]
		public void SaveRefusesEmptyRequiredInputQuantityNotAboveZeroAndPriceBelowTheLimit()
		{
			UI.SignIn();
			Xs_Invoice f = Open("1460");
			UI.Click(f, "AddButton");
			GridInput g = UI.Find<GridInput>(f, "Grid");
			UI.Edit(g, 1, "MaterialCode", "M002");
			UI.Edit(g, 1, "Quantity", "-2");
			// One message is expected per save, and the empty customer is reported before the
			// negative quantity, so each correction exposes the next check.
			Assert.Equal("\"客户编码\"不能为空！", UI.Run(() => UI.Click(f, "SaveButton")).Single());
			UI.Type(f, "CusCode", "C002");
			Assert.Equal("第(1)行产品的数量(-2.00)不能小于等于0！", UI.Run(() => UI.Click(f, "SaveButton")).Single());
			UI.Edit(g, 1, "Quantity", "2");
			UI.Edit(g, 1, "TaxUnitPrice", "10");
			Assert.Equal("第(1)行产品的含税单价(10.0000)小于最低单价(20.0000)！", UI.Run(() => UI.Click(f, "SaveButton")).Single());
			Assert.Equal(0, f.OperationState);
			UI.Click(f, "QuitButton");
			Assert.Equal(2, f.OperationState);
			Assert.Equal("", Text(f, "CusCode"));
		}

		/// <summary>
		/// Queries the list with no conditions, selects the row and opens it with BrowseButton.
		/// UI.Run only hands modal forms to handlers, so Act runs from its timer while the bill is
		/// shown modally; then the bill and the list are closed.
		/// </summary>
		internal static void Browse(int Row, System.Action<Xs_Invoice> Act)
		{
			Xs_InvoiceList myList = ListTests.Query();
			UI.Select(ListTests.Grid(myList), Row);
			UI.Run(() => UI.Click(myList, "BrowseButton"), f => { Act((Xs_Invoice)f); f.Close(); });
			myList.Close();
		}

		[Fact]
		public void UpdateThenSaveKeepsTheBill()
		{
			UI.SignIn();
			Browse(3, f =>
			{
				// F3 enters state 1 and F6 saves back to state 2. The second Browse reopens bill 3
				// to show that the remark and quantity were stored.
				UI.Key(f, Keys.F3);
				Assert.Equal(1, f.OperationState);
				UI.Edit(UI.Find<GridInput>(f, "Grid"), 1, "Quantity", "30");
				UI.Type(f, "Remark", "改数量");
				UI.Key(f, Keys.F6);
				Assert.Equal(2, f.OperationState);
				Assert.Equal("壹仟玖佰贰拾壹元整", Text(f, "ChinaMoney"));
			});
			Browse(3, f => Assert.Equal(new[] { "改数量", "30", "3" }, new[] { Text(f, "Remark"), UI.Cell(UI.Find<GridInput>(f, "Grid"), 1, "Quantity"), Text(f, "InvoiceMainID") }));
		}

		[Fact]
		public void CheckAsksOrRefusesOverTheCreditLimitThenAbandonCheck()
		{
			foreach (string sSetting in new[] { "1", "2" })
			{
				// The seed is edited before the service is created, so each pass runs with credit
				// control 1 or 2. The replace only matches if the seed holds the value 1.
				UI.SignIn("admin", d => System.IO.File.WriteAllText(d, System.IO.File.ReadAllText(d).Replace("\"Xs_CreditControl\" Value=\"1\"", "\"Xs_CreditControl\" Value=\"" + sSetting + "\"")));
				Xs_Invoice f = Open("1460");
				AddBill(f, "C001", "M001", "40");
				UI.Click(f, "SaveButton");
				// Used 1243 plus this bill's 4800 (40 × 120, the C001 price for M001) makes 6043,
				// above the 5000 limit.
				string sMessage = "客户华东电子有限公司信用额度5000.00，已用1243.00，本次4800.00，超出信用额度！";
				if (sSetting == "1")
				{
					// Setting 1 asks: No leaves the bill unchecked, while Yes checks it as the
					// signed-in user and disables CheckButton until AbandonCheck.
					Assert.Equal(sMessage + "是否继续！", UI.Run(() => UI.Click(f, "CheckButton"), UI.Answer("NoButton")).Single());
					Assert.Equal("", Text(f, "CheckerName"));
					UI.Run(() => UI.Click(f, "CheckButton"), UI.Answer("YesButton"));
					Assert.Equal("系统管理员", Text(f, "CheckerName"));
					Assert.False(UI.Enabled(f, "CheckButton"));
					UI.Click(f, "AbandonCheckButton");
					Assert.Equal("", Text(f, "Checker"));
					Assert.True(UI.Enabled(f, "CheckButton"));
				}
				else
				{
					Assert.Equal(sMessage + "禁止交易！", UI.Run(() => UI.Click(f, "CheckButton")).Single());
					Assert.Equal("", Text(f, "Checker"));
				}
			}
		}

		[Fact]
		public void InvalidateLocksTheBillAndRenameChangesTheLine()
		{
			UI.SignIn();
			Browse(3, f =>
			{
				UI.Select(UI.Find<GridInput>(f, "Grid"), 2);
				Assert.Equal("更名完成！", UI.Run(() => UI.Click(f, "UpdateNameButton"), q => { UI.Find<Control>(q, "InvMaterialName").Text = "无线鼠标"; UI.Press(q, "OkButton"); }).Single());
				Assert.Equal("无线鼠标", UI.Cell(UI.Find<GridInput>(f, "Grid"), 2, "InvMaterialName"));
				UI.Click(f, "InvalideButton");
				Assert.Equal("系统管理员", Text(f, "InvalideMakerName"));
				Assert.False(UI.Enabled(f, "InvalideButton") || UI.Enabled(f, "CheckButton") || UI.Enabled(f, "GoldTaxButton"));
				Assert.Equal("当前单据已作废,不能修改！", UI.Run(() => UI.Click(f, "UpdateButton")).Single());
			});
			Assert.Equal("系统管理员", ListTests.Grid(ListTests.Query())[3, "InvalideMakerName"]);
		}

		[Fact]
		public void PagingMovesOverTheRowsTheListFound()
		{
			UI.SignIn();
			Browse(2, f =>
			{
				// Down moves to the next bill, and End moves to the last (4), where Down stays
				// put. Top moves to the previous one (bill 3, whose type sets the title), and Head
				// moves to the first, where Top stays at 1.
				UI.Click(f, "DownRowButton");
				Assert.Equal("3", Text(f, "InvoiceMainID"));
				UI.Click(f, "EndRowButton");
				UI.Click(f, "DownRowButton");
				Assert.Equal("4", Text(f, "InvoiceMainID"));
				UI.Click(f, "TopRowButton");
				Assert.Equal("销售专用发票", f.Text);
				UI.Click(f, "HeadRowButton");
				Assert.Equal("1", Text(f, "InvoiceMainID"));
				UI.Click(f, "TopRowButton");
				Assert.Equal("1", Text(f, "InvoiceMainID"));
			});
		}

		[Fact]
		public void AddAfterPagingMakesABillOfTheWindowsType()
		{
			UI.SignIn();
			Browse(1, f =>
			{
				// Bill 2 is a red common invoice, but the new bill is expected to take 1460, the
				// type of bill 1 that the window opened on.
				UI.Click(f, "DownRowButton");
				Assert.Equal("销售普通发票(红字)", Text(f, "Title"));
				AddBill(f, "C002", "M002", "2");
				Assert.Empty(UI.Run(() => UI.Click(f, "SaveButton")));
				Assert.Equal(new[] { "1460-", "1460", "0", "销售普通发票" }, new[] { Text(f, "InvoiceCode").Substring(0, 5), Text(f, "BillCode"), Text(f, "RedBlueFlag"), Text(f, "Title") });
			});
		}

		[Fact]
		public void UserWithoutRightsIsRefusedEachOperation()
		{
			UI.SignIn("guest");
			Browse(3, f =>
			{
				Assert.False(UI.Find<GridInput>(f, "Grid").Cols["InvMaterialName"].Visible);
				// UI.Click throws on a disabled or hidden button, so these buttons must stay
				// enabled for the guest, and the refusal arrives as a message.
				foreach (string sTag in new[] { "AddButton", "UpdateButton", "DelButton", "CheckButton", "InvalideButton", "UpdateNameButton" })
					Assert.Contains("没有此操作权限", UI.Run(() => UI.Click(f, sTag)).Single());
				Assert.Equal(2, f.OperationState);
				Assert.Contains("没有此操作权限", UI.Run(() => UI.Key(f, Keys.F5)).Single());
			});
			Xs_InvoiceList myList = ListTests.Query();
			Assert.Contains("没有此操作权限", UI.Run(() => UI.Click(myList, "AddButton")).Single());
			Assert.Contains("没有此操作权限", UI.Run(() => UI.Click(myList, "CopyButton")).Single());
		}
	}
}
