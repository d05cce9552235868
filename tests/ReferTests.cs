/*
 * Tests filling a new bill from other documents: invoice application lines through the reference
 * dialog, a whole source invoice for a red bill, an order code, and customer pricing. Tick builds
 * the handler that UI.Run passes the reference dialog to, and that handler leaves the dialog's own
 * messages in Messages.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	public class ReferTests
	{
		/// <summary>
		/// Set by the handler from Tick, which runs from UI.Run's timer and so cannot return the
		/// messages directly.
		/// </summary>
		static System.Collections.Generic.List<string> Messages;

		/// <summary>In a reference dialog: query, tick the rows given, then 确定 (its messages in Messages);
		/// a refused dialog is then closed.</summary>
		static Action<Form> Tick(params int[] Rows)
		{
			return d =>
			{
				UI.Press(d, "QueryButton");
				GridInput g = UI.Find<GridInput>(d, "Grid");
				foreach (int r in Rows)
					UI.Edit(g, r, "Select", "True");
				Messages = UI.Run(() => UI.Press(d, "OkButton"));
				// A refused OK leaves the dialog open, so it is closed here to let the outer call
				// return.
				if (d.Visible)
					d.Close();
			};
		}

		[Fact]
		public void InvoiceApplyLinesOfOneMaterialMergeAndTheBillSaves()
		{
			UI.SignIn();
			Xs_Invoice f = InvoiceTests.Open("1460");
			UI.Click(f, "AddButton");
			UI.Run(() => UI.Click(f, "ReferButton"), Tick());
			Assert.Equal("请选定一条销售发票申请单分录！", Messages.Single());
			// Rows 1 and 4 differ in bill number and rows 5 and 6 differ in customer. Rows 6 and 7
			// share both, so they are accepted with no message.
			UI.Run(() => UI.Click(f, "ReferButton"), Tick(1, 4));
			Assert.Equal("单据号不一致！", Messages.Single());
			UI.Run(() => UI.Click(f, "ReferButton"), Tick(5, 6));
			Assert.Equal("客户不一致！", Messages.Single());
			Assert.Empty(UI.Run(() => UI.Click(f, "ReferButton"), Tick(6, 7)));
			GridInput g = UI.Find<GridInput>(f, "Grid");
			// Both lines are M002, so they merge into one line of 5 units at 56.5, giving 282.5,
			// with both application codes listed.
			Assert.Equal(new[] { "M002", "5", "282.5", "A004,A005" }, new[] { UI.Cell(g, 1, "MaterialCode"), UI.Cell(g, 1, "Quantity"), UI.Cell(g, 1, "WholeMoney"), UI.Cell(g, 1, "InvoiceApplyCode") });
			Assert.Equal(1, g.AvailabilityDataRows);
			Assert.Equal("C001", InvoiceTests.Text(f, "CusCode"));
			Assert.Empty(UI.Run(() => UI.Click(f, "SaveButton")));
			Assert.Equal("贰佰捌拾贰元伍角整", InvoiceTests.Text(f, "ChinaMoney"));
			UI.Click(f, "AddButton");
			int iRows = 0;
			UI.Run(() => UI.Click(f, "ReferButton"), d => { UI.Press(d, "QueryButton"); iRows = UI.Find<GridInput>(d, "Grid").AvailabilityDataRows; d.Close(); });
			// After rows 6 and 7 are referenced and saved, the dialog is expected to offer 5 rows.
			Assert.Equal(5, iRows);
		}

		[Fact]
		public void RedBillReferencesAWholeSourceInvoiceAndSaves()
		{
			UI.SignIn();
			Xs_Invoice f = InvoiceTests.Open("1461");
			UI.Click(f, "AddButton");
			// The source-invoice entry is a menu item on the reference button's drop-down, found
			// by the button's Tag and the item's text.
			MenuItem myItem = f.Controls.OfType<ToolBar>().First().Buttons.Cast<ToolBarButton>().First(b => "ReferButton".Equals(b.Tag)).DropDownMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == "销售发票");
			UI.Run(() => myItem.PerformClick(), Tick(2));
			GridInput g = UI.Find<GridInput>(f, "Grid");
			Assert.Equal(2, g.AvailabilityDataRows);
			Assert.Equal("1460-20261201-001", InvoiceTests.Text(f, "SourceInvoiceCode"));
			Assert.Equal("1461", InvoiceTests.Text(f, "BillCode"));
			// Both lines of the source invoice come across, and the grid is locked against
			// editing.
			Assert.False(g.AllowEditing);
			Assert.Empty(UI.Run(() => UI.Click(f, "SaveButton")));
			Assert.Equal("5", InvoiceTests.Text(f, "InvoiceMainID"));
		}

		[Fact]
		public void OrderCodeFillsTheBillOrSaysWhyNot()
		{
			UI.SignIn();
			Xs_Invoice f = InvoiceTests.Open("1460");
			UI.Click(f, "AddButton");
			Assert.Equal("此订单不存在或已被引用或非现销！", UI.Run(() => UI.Type(f, "OrderCode", "SO002")).Single());
			UI.Type(f, "OrderCode", "SO001");
			Assert.Equal(new[] { "C002", "李华", "月结" }, new[] { InvoiceTests.Text(f, "CusCode"), InvoiceTests.Text(f, "PersonName"), InvoiceTests.Text(f, "SSName") });
			Assert.Equal("226", UI.Cell(UI.Find<GridInput>(f, "Grid"), 1, "WholeMoney"));
		}

		[Fact]
		public void CustomerPricesTheLinesAndLowPriceIsReported()
		{
			UI.SignIn();
			Xs_Invoice f = InvoiceTests.Open("1460");
			UI.Click(f, "AddButton");
			GridInput g = UI.Find<GridInput>(f, "Grid");
			UI.Edit(g, 1, "MaterialCode", "M001");
			Assert.Equal("118", UI.Cell(g, 1, "TaxUnitPrice"));
			UI.Type(f, "CusCode", "C001");
			Assert.Equal(new[] { "120", "HD-LCD", "华东液晶屏" }, new[] { UI.Cell(g, 1, "TaxUnitPrice"), UI.Cell(g, 1, "CusMaterialCode"), UI.Cell(g, 1, "CusMaterialName") });
			UI.Edit(g, 1, "Quantity", "2");
			UI.Edit(g, 1, "TaxUnitPrice", "90");
			// C001's pricing sets the minimum at 100, and only the first message is checked.
			Assert.Equal("第(1)行产品的含税单价(90.0000)小于最低单价(100.0000)！", UI.Run(() => UI.Click(f, "SaveButton")).First());
		}
	}
}
