/*
 * Starts the client by resolving the data file from the DataFile app setting and seeding it from
 * ServerData.xml in the base directory when it is missing. It then creates the shared web-service
 * object over that file and takes the operating user code from the ZENLEREX_USER environment
 * variable or the UserCode setting. The user name is filled only when a Users row matches that
 * code, and otherwise stays empty. Exceptions on the UI thread are shown in a MessageWindow, and
 * the MDI main form runs the message loop.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Forms;
using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Xs
{
	/// <summary>
	/// 启动：读取设置，连接应用服务器，打开主窗口
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main()
		{
			string sDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"]);
			// A missing data file is copied from ServerData.xml, so later runs keep and reuse
			// their own copy, and an existing file is never overwritten.
			if (!File.Exists(sDataFile))
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.xml"), sDataFile);
			StaticVariable.sZENLEREXWebService = new ZENLEREX.Server.ZENLEREXWebService(sDataFile);
			// The environment variable takes precedence, and ?? falls back to the config setting
			// only when the variable is unset (null), not when it is empty.
			StaticVariable.OperationUserCode = Environment.GetEnvironmentVariable("ZENLEREX_USER") ?? ConfigurationManager.AppSettings["UserCode"];
			DataRow myUser = ZENLEREX.Win.UserControl.InputStyles.Lookup("Users", "UserCode", StaticVariable.OperationUserCode);
			if (myUser != null)
				StaticVariable.OperationUserName = myUser["UserName"].ToString();
			// Attached before Application.Run so that exceptions on the UI thread appear in the
			// program's own message window instead of the default exception dialog.
			Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { MessageWindow.Show(e.Exception.Message, StaticVariable.MessageBoxTitle); };
			Application.Run(new MainForm());
		}
	}

	/// <summary>
	/// 主窗口：销售发票菜单
	/// </summary>
	public class MainForm : Form
	{
		public MainForm()
		{
			// One Xs_Inv instance serves all four invoice menu items, while each click on the list
			// item opens a new Xs_InvoiceList child.
			Xs_Inv myXs_Inv = new Xs_Inv();
			myXs_Inv.MdiParent = this;
			MenuItem myMenu = new MenuItem("销售发票");
			myMenu.MenuItems.Add("销售发票列表", delegate { Xs_InvoiceList myList = new Xs_InvoiceList(); myList.MdiParent = this; myList.Show(); });
			myMenu.MenuItems.Add("销售普通发票", delegate { myXs_Inv.Invoice(); });
			myMenu.MenuItems.Add("销售普通发票(红字)", delegate { myXs_Inv.CommonInvRedBill(); });
			myMenu.MenuItems.Add("销售专用发票", delegate { myXs_Inv.SpecialInvBill(); });
			myMenu.MenuItems.Add("销售专用发票(红字)", delegate { myXs_Inv.SpecialInvRedBill(); });
			this.Menu = new MainMenu(new MenuItem[] { myMenu });
			this.IsMdiContainer = true;
			this.Text = "ZENLEREX 销售发票 - " + StaticVariable.OperationUserName;
			this.ClientSize = new System.Drawing.Size(1200, 840);
			this.WindowState = FormWindowState.Maximized;
		}
	}
}
