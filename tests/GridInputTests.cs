/*
 * Tests the input grid on its own: writing through the indexer raises no RowChange, while a user
 * edit through UI.Edit does. A missing required cell and an unknown code each give one message,
 * and the tick column decides which rows reach GridDataSource.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	public class GridInputTests
	{
		[Fact]
		public void UserEditRaisesRowChangeCodeSetDoesNotAndRequiredCellIsChecked()
		{
			UI.SignIn();
			Xs_Invoice f = InvoiceTests.Open("1460");
			UI.Click(f, "AddButton");
			GridInput g = UI.Find<GridInput>(f, "Grid");
			System.Collections.Generic.List<string> myChanges = new System.Collections.Generic.List<string>();
			g.RowChange += (s, e) => myChanges.Add(e.Row + e.ColumnName);
			g[1, "Quantity"] = 3;
			Assert.Empty(myChanges);
			// The lower-case name still finds the column, and RowChange reports it as Quantity, so
			// the row and column together read 1Quantity.
			UI.Edit(g, 1, "quantity", "4");
			Assert.Equal("1Quantity", myChanges.Single());
			Assert.Equal(2, g.Rows.Count - g.Rows.Fixed);
			Assert.Equal("第1行\"存货编码\"不能为空！", UI.Run(() => Assert.False(g.DataValidity())).Single());
			Assert.Equal("\"存货编码\"M999不存在！", UI.Run(() => UI.Edit(g, 1, "MaterialCode", "M999")).Single());
			Assert.Null(g[1, "MaterialCode"]);
		}

		[Fact]
		public void SelectColumnGivesOnlyTheTickedRows()
		{
			UI.SignIn();
			Xs_InvoiceReferInvoiceApplyDsc d = new Xs_InvoiceReferInvoiceApplyDsc();
			d.Show();
			UI.Press(d, "QueryButton");
			GridInput g = UI.Find<GridInput>(d, "Grid");
			Assert.Equal(7, g.AvailabilityDataRows);
			UI.Edit(g, 2, "Select", "True");
			UI.Edit(g, 5, "Select", "True");
			// Only rows 2 and 5 are ticked, so GridDataSource holds just their NowQuantity values,
			// 4 and 8.
			Assert.Equal(new[] { "4", "8" }, g.GridDataSource.Rows.Cast<System.Data.DataRow>().Select(r => r["NowQuantity"].ToString()));
			UI.Edit(g, 5, "Select", "False");
			Assert.Single(g.GridDataSource.Rows);
		}
	}
}
