/*
 * Exercises the invoice list: querying through its condition dialog, opening the selected row by
 * button or double-click, deleting from a browsed bill, refreshing, and adding or copying bills of
 * each type. Query and Grid are the helpers the other test classes use to reach a list and its
 * result grid.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	public class ListTests
	{
		/// <summary>
		/// Conditions are name/value pairs written into the same-named controls of the query dialog
		/// before OK, so an odd count runs past the end of the array.
		/// </summary>
		internal static Xs_InvoiceList Query(params string[] Conditions)
		{
			Xs_InvoiceList myList = new Xs_InvoiceList();
			myList.Show();
			UI.Run(() => UI.Click(myList, "QueryButton"), f =>
			{
				for (int i = 0; i < Conditions.Length; i += 2)
					UI.Find<Control>(f, Conditions[i]).Text = Conditions[i + 1];
				UI.Press(f, "OkButton");
			});
			return myList;
		}

		internal static C1.Win.C1FlexGrid.C1FlexGrid Grid(Form f) { return UI.Find<C1.Win.C1FlexGrid.C1FlexGrid>(f, "gridQuery1"); }

		[Fact]
		public void QueryRefreshAndExit()
		{
			UI.SignIn();
			Xs_InvoiceList myList = Query("BillDate_From", "2026-12-02", "BillDate_To", "2026-12-03");
			// Rows 1 and 2 hold data, so a count of 3 fits one fixed row above them.
			Assert.Equal(3, Grid(myList).Rows.Count);
			Assert.Equal("1461-20261202-001", Grid(myList)[1, "InvoiceCode"]);
			Assert.Equal("1356", Grid(myList)[2, "WholeMoney"]);
			myList.Close();
			myList = Query("CusCode", "C002");
			Assert.Equal(new object[] { "1462", "1463" }, new[] { Grid(myList)[1, "BillCode"], Grid(myList)[2, "BillCode"] });
			UI.Select(Grid(myList), 2);
			// Row 2 of the C002 result is bill 4. Answering No keeps it, while Yes deletes it and
			// the window moves to bill 3, leaving one data row after the refresh.
			UI.Run(() => UI.Click(myList, "BrowseButton"), f =>
			{
				Assert.Equal("否", UI.Run(() => UI.Click(f, "DelButton"), UI.Answer("NoButton")).Count == 1 ? "否" : "");
				Assert.Equal("4", InvoiceTests.Text(f, "InvoiceMainID"));
				Assert.Equal("是否删除当前单据？", UI.Run(() => UI.Click(f, "DelButton"), UI.Answer("YesButton")).Single());
				Assert.Equal("3", InvoiceTests.Text(f, "InvoiceMainID"));
				f.Close();
			});
			UI.Click(myList, "RefreshButton");
			Assert.Equal(2, Grid(myList).Rows.Count);
			UI.Click(myList, "ExitButton");
			Assert.True(myList.IsDisposed);
		}

		[Fact]
		public void BrowseAndDoubleClickOpenTheSelectedBill()
		{
			UI.SignIn();
			Xs_InvoiceList myList = Query();
			UI.Select(Grid(myList), 3);
			string sCode = null;
			UI.Run(() => UI.Click(myList, "BrowseButton"), f => { sCode = InvoiceTests.Text(f, "InvoiceCode") + InvoiceTests.Text(f, "Title"); f.Close(); });
			Assert.Equal("1462-20261203-001销售专用发票", sCode);
			UI.Select(Grid(myList), 1);
			// The protected OnDoubleClick is invoked by reflection on the grid, which raises its
			// double-click as a user's would.
			UI.Run(() => typeof(Control).GetMethod("OnDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Grid(myList), new object[] { System.EventArgs.Empty }),
				f => { sCode = InvoiceTests.Text(f, "InvoiceCode"); f.Close(); });
			Assert.Equal("1460-20261201-001", sCode);
		}

		[Fact]
		public void AddAndCopyNumberTheBillAsItsType()
		{
			UI.SignIn();
			Xs_InvoiceList myList = Query();
			foreach (string sType in new[] { "1460", "1461", "1462", "1463" })
			{
				string[] myNew = null;
				// The first handler picks the type in the type dialog, and the second reads the
				// new bill and closes it unsaved, so each type gets ID 5 again.
				UI.Run(() => UI.Click(myList, "AddButton"),
					f => { UI.Find<RadioButton>(f, "InvoiceTypeSelect" + sType).Checked = true; UI.Press(f, "OkButton"); },
					f => { myNew = new[] { InvoiceTests.Text(f, "InvoiceMainID"), InvoiceTests.Text(f, "InvoiceCode").Substring(0, 5), InvoiceTests.Text(f, "BillCode") }; f.Close(); });
				Assert.Equal(new[] { "5", sType + "-", sType }, myNew);
			}
			UI.Select(Grid(myList), 3);
			UI.Run(() => UI.Key(myList, Keys.F5), f => f.Close());
			UI.Select(Grid(myList), 4);
			string[] myBill = null;
			// Copying bill 4 keeps its type, customer and line, but takes ID 5 and today's date in
			// the code and BillDate. After saving, it appears as row 3 of the C002 query.
			UI.Run(() => UI.Click(myList, "CopyButton"), f =>
			{
				GridInput g = UI.Find<GridInput>(f, "Grid");
				myBill = new[] { InvoiceTests.Text(f, "InvoiceMainID"), InvoiceTests.Text(f, "InvoiceCode").Substring(0, 13), InvoiceTests.Text(f, "BillDate"), InvoiceTests.Text(f, "BillCode"), InvoiceTests.Text(f, "RedBlueFlag"), InvoiceTests.Text(f, "Title"), InvoiceTests.Text(f, "CusCode"), UI.Cell(g, 1, "MaterialCode"), UI.Cell(g, 1, "Quantity") };
				UI.Run(() => UI.Click(f, "SaveButton"));
				f.Close();
			});
			Assert.Equal(new[] { "5", "1463-" + System.DateTime.Today.ToString("yyyyMMdd"), System.DateTime.Today.ToString("yyyy-MM-dd"), "1463", "1", "销售专用发票(红字)", "C002", "M002", "1" }, myBill);
			C1.Win.C1FlexGrid.C1FlexGrid myGrid = Grid(Query("CusCode", "C002"));
			Assert.Equal(new object[] { "1463", myBill[1], myBill[2] }, new[] { myGrid[3, "BillCode"], myGrid[3, "InvoiceCode"].ToString().Substring(0, 13), myGrid[3, "BillDate"].ToString().Substring(0, 10) });
		}
	}
}
