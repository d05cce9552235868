/*
 * Sends real key presses to the forms through an external X tool. It checks that the bill and list
 * windows react to their shortcut keys, and that a browse-only bill hides its editing buttons but
 * still shows the bill.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;

namespace ZENLEREX.Tests
{
	public class KeyTests
	{
		/// <summary>Presses keys on the X display (xdotool) with the form focused, as a user does.</summary>
		internal static void Press(Form f, string Keys)
		{
			// Activating, focusing and pumping messages lets the window take focus before keys go
			// to its handle. The loop afterwards pumps for about 400 ms, so the handlers run
			// before the test reads the form.
			f.Activate();
			(f.ActiveControl ?? f).Focus();
			Application.DoEvents();
			Process.Start("xdotool", "windowfocus --sync " + f.Handle.ToInt64() + " key --delay 50 " + Keys).WaitForExit();
			for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
		}

		[Fact]
		public void CtrlKeysPageTheBillAndListKeysQueryAndCopy()
		{
			UI.SignIn();
			InvoiceTests.Browse(2, f =>
			{
				// Starting from bill 2, End goes to 4 and Prior (Page Up) goes back to 3. Home and
				// then Next (Page Down) lands on 2.
				Press(f, "ctrl+End");
				Assert.Equal("4", InvoiceTests.Text(f, "InvoiceMainID"));
				Press(f, "ctrl+Prior");
				Assert.Equal("3", InvoiceTests.Text(f, "InvoiceMainID"));
				Press(f, "ctrl+Home");
				Press(f, "ctrl+Next");
				Assert.Equal("2", InvoiceTests.Text(f, "InvoiceMainID"));
			});
		}
	
		[Fact]
		public void ListKeysAddQueryAndCopy()
		{
			UI.SignIn();
			Xs_InvoiceList myList = ListTests.Query("CusCode", "C002");
			UI.Run(() => Press(myList, "ctrl+f"), q => { UI.Find<Control>(q, "CusCode").Text = "C001"; UI.Press(q, "OkButton"); });
			Assert.Equal("C001", ListTests.Grid(myList)[1, "CusCode"]);
			string sTitle = null;
			UI.Run(() => Press(myList, "F5"), t => UI.Press(t, "OkButton"), b => { sTitle = b.Text; b.Close(); });
			Assert.Equal("销售普通发票", sTitle);
			UI.Run(() => Press(myList, "ctrl+c"), b => { sTitle = InvoiceTests.Text(b, "CusCode") + InvoiceTests.Text(b, "InvoiceMainID"); b.Close(); });
			// The copy keeps customer C001 and takes the next ID, 5, which is read back joined as
			// C0015.
			Assert.Equal("C0015", sTitle);
		}

		[Fact]
		public void BrowserOnlyBillHidesEditingButtonsAndStillBrowses()
		{
			UI.SignIn();
			Xs_Invoice f = new Xs_Invoice();
			f.QueryCondition = new System.Data.DataTable("QueryCondition");
			f.QueryCondition.Columns.Add("Name");
			f.QueryCondition.Columns.Add("Value");
			f.QueryCondition.Rows.Add(new object[] { "InvoiceMainID", "3" });
			f.IsBrower = true;
			f.BillIdNumberCode = "1462";
			f.Show();
			Assert.Equal("1462-20261203-001", InvoiceTests.Text(f, "InvoiceCode"));
			Assert.False(UI.Enabled(f, "AddButton") || UI.Enabled(f, "CheckButton") || UI.Enabled(f, "HeadRowButton"));
			Assert.True(UI.Enabled(f, "PrintButton2") && UI.Enabled(f, "PrintViewButton2") && UI.Enabled(f, "ExitButton"));
		}
	}
}
