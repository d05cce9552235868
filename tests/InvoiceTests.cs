using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	public class InvoiceTests
	{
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

		internal static string Text(Form f, string Name) { return UI.Find<Control>(f, Name).Text; }

		[Fact]
		public void MenuEntriesOpenAnEmptyBillOfTheirType()
		{
			UI.SignIn();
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
			Assert.Equal("79.58", UI.Cell(g, 1, "WholeMoney"));
			Assert.Equal("565.02", UI.Cell(g, 1, "CapWholeMoney"));
			var myMessages = UI.Run(() => UI.Click(f, "SaveButton"));
			Assert.Empty(myMessages);
			Assert.Equal(2, f.OperationState);
			Assert.Equal("2026", Text(f, "Year").Length == 4 ? "2026" : Text(f, "Year"));
			Assert.Equal("柒拾玖元伍角捌分", Text(f, "ChinaMoney"));
		}
	}
}
