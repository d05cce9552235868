/*
 * Drives the invoice form end to end. One test saves, checks and issues a tax invoice for a new
 * bill, then reopens it to issue again, print, cancel and print once more. The other test previews
 * a bill twice, then prints it and reads the resulting PDF's text and word positions back with
 * pdftotext. The card's XML file is deleted first, and the first issued number is asserted to be
 * 00000001.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using ZENLEREX.Client.Xs;

namespace ZENLEREX.Tests
{
	public class GoldTaxPrintTests
	{
		/// <summary>
		/// Finds the toolbar button tagged GoldTaxButton and the item with the given text in its
		/// drop-down menu. First throws when either is missing, which fails the test.
		/// </summary>
		static MenuItem GoldTaxItem(Form f, string Text)
		{
			return f.Controls.OfType<ToolBar>().First().Buttons.Cast<ToolBarButton>().First(b => "GoldTaxButton".Equals(b.Tag)).DropDownMenu.MenuItems.Cast<MenuItem>().First(m => m.Text == Text);
		}

		[Fact]
		public void GoldTaxIssuesPrintsAndCancelsTheInvoiceOfABillMadeInTheProgram()
		{
			// The lambda rewrites InvoiceMainID 4 to 40000 in the file it receives, and the new
			// bill is then expected to get 40001.
			UI.SignIn("admin", d => File.WriteAllText(d, File.ReadAllText(d).Replace("InvoiceMainID=\"4\"", "InvoiceMainID=\"40000\"")));
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GoldTaxCard.xml"));
			Xs_Invoice myBill = InvoiceTests.Open("1460");
			InvoiceTests.AddBill(myBill, "C002", "M002", "4");
			Assert.Equal("40001", InvoiceTests.Text(myBill, "InvoiceMainID"));
			UI.Run(() => UI.Click(myBill, "SaveButton"));
			UI.Run(() => UI.Click(myBill, "CheckButton"));
			UI.Click(myBill, "GoldTaxButton");
			Assert.Equal("00000001", InvoiceTests.Text(myBill, "OriginCode"));
			myBill.MdiParent.Close();
			Assert.Equal("00000001", ListTests.Grid(ListTests.Query())[5, "OriginCode"]);
			InvoiceTests.Browse(5, f =>
			{
				Assert.Equal("00000001", InvoiceTests.Text(f, "OriginCode"));
				GoldTaxItem(f, "开票").PerformClick();
				// Issuing a second time must leave OriginCode at the same number.
				Assert.Equal("00000001", InvoiceTests.Text(f, "OriginCode"));
				Assert.Equal("金税发票00000001已打印！", UI.Run(() => GoldTaxItem(f, "打印").PerformClick()).Single());
				GoldTaxItem(f, "作废").PerformClick();
				// After the cancel, the invalid-maker name must be the administrator's and Checker
				// must be empty.
				Assert.Equal(new[] { "系统管理员", "" }, new[] { InvoiceTests.Text(f, "InvalideMakerName"), InvoiceTests.Text(f, "Checker") });
				Assert.Contains("金税卡拒绝打印", UI.Run(() => GoldTaxItem(f, "打印").PerformClick()).Single());
			});
		}

		[Fact]
		public void PrintViewShowsTheBillAndPrintMakesAPdf()
		{
			UI.SignIn();
			// Both PDF folders are emptied first, so the poll below can only find the file that
			// this print makes.
			string[] myDirs = { "/root/PDF", "/var/spool/cups-pdf/ANONYMOUS" };
			foreach (string d in myDirs.Where(Directory.Exists))
				foreach (string p in Directory.GetFiles(d, "*.pdf"))
					File.Delete(p);
			InvoiceTests.Browse(3, f =>
			{
				string[] myPreview = new string[2];
				for (int i = 0; i < 2; i++)
					UI.Run(() => UI.Click(f, "PrintViewButton2"), p => { myPreview[i] = p.Text + ((PrintPreviewDialog)p).Document.DocumentName + p.Location; p.Close(); });
				Assert.StartsWith("打印预览 - 销售专用发票销售专用发票", myPreview[0]);
				Assert.Equal(myPreview[0], myPreview[1]);
				UI.Click(f, "PrintButton2");
			});
			string sPdf = null;
			// Polls every 500 ms, at most 60 times (30 seconds), for the first PDF in either
			// folder.
			for (int i = 0; i < 60 && sPdf == null; i++, System.Threading.Thread.Sleep(500))
				sPdf = myDirs.Where(Directory.Exists).SelectMany(d => Directory.GetFiles(d, "*.pdf")).FirstOrDefault();
			Assert.NotNull(sPdf);
			Process p2 = Process.Start(new ProcessStartInfo("pdftotext", "\"" + sPdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
			string sText = p2.StandardOutput.ReadToEnd();
			Assert.Contains("1462-20261203-001", sText);
			Assert.Contains("北方机械厂", sText);
			Assert.Contains("1356", sText);
			p2 = Process.Start(new ProcessStartInfo("pdftotext", "-bbox \"" + sPdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
			string sBox = p2.StandardOutput.ReadToEnd();
			// pdftotext -bbox gives the page width and each word's xMin and xMax in points, parsed
			// with the invariant culture. The leftmost word must start between 71 and 73, about
			// one inch in. The rightmost word must end at least 71 points before the right edge,
			// e.g. by 541 on a 612-point-wide page.
			double dWidth = double.Parse(Regex.Match(sBox, "<page width=\"([0-9.]+)\"").Groups[1].Value, CultureInfo.InvariantCulture);
			double[] myLeft = Regex.Matches(sBox, "xMin=\"([0-9.]+)\"").Cast<Match>().Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
			double[] myRight = Regex.Matches(sBox, "xMax=\"([0-9.]+)\"").Cast<Match>().Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
			Assert.InRange(myLeft.Min(), 71, 73);
			Assert.InRange(myRight.Max(), myLeft.Min(), dWidth - 71);
		}
	}
}
