using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Tests
{
	/// <summary>
	/// Drives the forms as a user would: a fresh server data file a test, toolbar clicks, typing, and
	/// modal dialogs answered from a Timer started before the call.
	/// </summary>
	public static class UI
	{
		public static string DataFile;

		public static void SignIn(string UserCode = "admin", Action<string> EditSeed = null)
		{
			// Each sign-in copies the seed data to its own temp file, so one test's saves never
			// reach another test.
			DataFile = Path.Combine(Path.GetTempPath(), "zenlerex-test-" + Guid.NewGuid().ToString("N") + ".xml");
			string sSeed = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.xml"));
			File.WriteAllText(DataFile, sSeed);
			// EditSeed changes the copy before the web service is built over it.
			if (EditSeed != null)
				EditSeed(DataFile);
			StaticVariable.sZENLEREXWebService = new ZENLEREX.Server.ZENLEREXWebService(DataFile);
			StaticVariable.OperationUserCode = UserCode;
			StaticVariable.OperationUserName = UserCode == "admin" ? "系统管理员" : "查询员";
		}

		/// <summary>Runs Act; each modal form that opens meanwhile goes to the next handler, or is closed
		/// with its first button. Returns the texts of the message windows shown.</summary>
		public static List<string> Run(Action Act, params Action<Form>[] Handlers)
		{
			List<string> myMessages = new List<string>();
			HashSet<Form> mySeen = new HashSet<Form>();
			int iNext = 0;
			// A WinForms Timer ticks on the UI thread, so it still fires while Act is blocked
			// inside ShowDialog.
			Timer myTimer = new Timer();
			myTimer.Interval = 60;
			myTimer.Tick += delegate
			{
				// The last open modal form is the topmost one. mySeen stops a dialog that is still
				// closing from being handled again on the next tick.
				Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !mySeen.Contains(x));
				if (f == null)
					return;
				mySeen.Add(f);
				Control l = f.Controls.Find("MessageLabel", false).FirstOrDefault();
				if (l != null)
					myMessages.Add(l.Text);
				// Handlers are used in the order the dialogs appear. Any dialog past the last
				// handler gets the default answer.
				if (iNext < Handlers.Length)
					Handlers[iNext++](f);
				else if (l != null)
					Press(f, f.Controls.OfType<Button>().First().Name);
				else
					f.Close();
			};
			myTimer.Start();
			try { Act(); }
			finally { myTimer.Stop(); myTimer.Dispose(); }
			return myMessages;
		}

		public static Action<Form> Answer(string ButtonName) { return f => Press(f, ButtonName); }

		public static void Press(Form f, string ButtonName)
		{
			((Button)f.Controls.Find(ButtonName, true).First()).PerformClick();
		}

		/// <summary>Clicks an enabled, visible toolbar button of the form by its Tag.</summary>
		public static void Click(Form f, string Tag)
		{
			ToolBar myToolBar = f.Controls.OfType<ToolBar>().First();
			ToolBarButton b = myToolBar.Buttons.Cast<ToolBarButton>().First(x => Tag.Equals(x.Tag));
			// This mirrors the user, who cannot click a disabled or hidden button.
			if (!b.Enabled || !b.Visible)
				throw new InvalidOperationException(Tag + " is not enabled");
			// This raises ButtonClick through the same path a real click takes.
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(myToolBar, new object[] { new ToolBarButtonClickEventArgs(b) });
		}

		public static bool Enabled(Form f, string Tag)
		{
			ToolBarButton b = f.Controls.OfType<ToolBar>().First().Buttons.Cast<ToolBarButton>().First(x => Tag.Equals(x.Tag));
			return b.Enabled && b.Visible;
		}

		public static void Key(Form f, Keys KeyData)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { new KeyEventArgs(KeyData) });
		}

		public static T Find<T>(Control f, string Name) where T : Control
		{
			return (T)f.Controls.Find(Name, true).First();
		}

		/// <summary>Types into an input and leaves it.</summary>
		public static void Type(Form f, string Name, string Text)
		{
			MyInputText myInput = Find<MyInputText>(f, Name);
			TextBox myTextBox = myInput.Controls.OfType<TextBox>().First();
			f.ActiveControl = myTextBox;
			myTextBox.Text = Text;
			// Moving focus away runs the input's leave handling. When the input is Remark itself,
			// focus goes to CusName instead, so focus really changes.
			f.ActiveControl = Find<Control>(f, "Remark") == myInput ? Find<Control>(f, "CusName") : Find<Control>(f, "Remark");
		}

		/// <summary>Edits a grid cell as the user does (a tick box as its click does).</summary>
		public static void Edit(GridInput g, int Row, string Column, string Text)
		{
			if (g.Columns[Column] is DataGridViewCheckBoxColumn)
			{
				// Row counts the fixed rows. With Rows.Fixed = 1, Row 1 is DataGridView row 0.
				g.CurrentCell = ((DataGridView)g).Rows[Row - g.Rows.Fixed].Cells[Column];
				g.BeginEdit(true);
				IDataGridViewEditingCell myCell = (IDataGridViewEditingCell)g.CurrentCell;
				// A tick box has no text editing control. Its edit value is set and marked changed
				// so EndEdit commits it.
				myCell.EditingCellFormattedValue = bool.Parse(Text);
				myCell.EditingCellValueChanged = true;
				g.NotifyCurrentCellDirty(true);
				g.EndEdit();
				return;
			}
			g.CurrentCell = ((DataGridView)g).Rows[Row - g.Rows.Fixed].Cells[Column];
			g.BeginEdit(true);
			if (g.EditingControl != null)
				g.EditingControl.Text = Text;
			else
				g.NotifyCurrentCellDirty(true);
			g.EndEdit();
		}

		/// <summary>Selects a row of a grid, as a click on it does.</summary>
		public static void Select(C1.Win.C1FlexGrid.C1FlexGrid g, int Row)
		{
			g.CurrentCell = ((DataGridView)g).Rows[Row - g.Rows.Fixed].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
		}

		public static string Cell(GridInput g, int Row, string Column)
		{
			return g[Row, Column] == null ? null : g[Row, Column].ToString();
		}
	}
}
