/*
 * Checks the form's starting layout and control behaviour through FormHost with a three-entry
 * phonebook, without arming the timer. The entry names should load into the connection list in
 * file order, with the first one selected and its user shown. Choosing another entry should show
 * that entry's user. The program list's add and delete buttons should follow the text box and the
 * selection. Unchecking dial should disable its group, and Exit should close an idle window.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoWakeUp.Tests
{
	public class WindowTests
	{
		/// <summary>
		/// Three sections separated by blank lines; only Office has a password, and each entry has
		/// a different user.
		/// </summary>
		const string Phonebook = "[Office]\nUser=alice\nPassword=pw1\n\n[Home ISP]\nUser=bob\n\n[Backup]\nUser=carol\n";

		[Fact]
		public void OpensWithViewAndPhonebookEntries()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				Assert.Equal("AutoWakeUp", app.Form.Text);
				Assert.Equal("Connection:", app.Get<Label>("label5").Text);
				Assert.Equal(new Point(8, 68), app.Get<GroupBox>("GBOX_DIAL").Location);
				var conns = app.Get<ComboBox>("CBOX_CONNS");
				Assert.Equal(new[] { "Office", "Home ISP", "Backup" }, conns.Items.Cast<string>());
				Assert.Equal("Office", conns.SelectedItem);
				Assert.Equal("alice", app.Get<TextBox>("TBOX_USER").Text);
			}
		}

		[Fact]
		public void ChoosingAnotherConnectionShowsItsUserName()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				// Index 2 is Backup, whose User line is carol.
				app.Do(() => app.Get<ComboBox>("CBOX_CONNS").SelectedIndex = 2);
				Assert.Equal("carol", app.Get<TextBox>("TBOX_USER").Text);
			}
		}

		[Fact]
		public void ProgramListAddsAndDeletesSelectedRows()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				var path = app.Get<TextBox>("TBOX_APPS");
				var add = app.Get<Button>("BUTT_ADD");
				var del = app.Get<Button>("BUTT_DEL");
				var list = app.Get<ListBox>("LBOX_APPS");
				app.Do(() => path.Text = "/bin/a");
				Assert.True(add.Enabled);
				app.Do(() => path.Text = "");
				Assert.False(add.Enabled);
				foreach ( var p in new[] { "/bin/a", "/bin/b", "/bin/c" } )
					app.Do(() => { path.Text = p; add.PerformClick(); });
				Assert.Equal(new[] { "/bin/a", "/bin/b", "/bin/c" }, list.Items.Cast<string>());
				Assert.Equal("", path.Text);
				// Selecting rows 0 and 2 removes /bin/a and /bin/c in one click, leaving /bin/b;
				// with no row selected afterwards, delete is disabled.
				app.Do(() => { list.SetSelected(0, true); list.SetSelected(2, true); });
				Assert.True(del.Enabled);
				app.Do(() => del.PerformClick());
				Assert.Equal(new[] { "/bin/b" }, list.Items.Cast<string>());
				Assert.False(del.Enabled);
			}
		}

		[Fact]
		public void UncheckingDialDisablesConnectionGroup()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				app.Do(() => app.Get<CheckBox>("CHKBOX_DIAL").Checked = false);
				Assert.False(app.Get<GroupBox>("GBOX_DIAL").Enabled);
			}
		}

		[Fact]
		public void ExitClosesIdleWindow()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				app.Do(() => app.Get<Button>("BUTT_EXIT").PerformClick());
				Assert.True(app.WaitClosed(10000));
			}
		}
	}
}
