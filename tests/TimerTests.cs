/*
 * Holds the shared test helpers plus tests of timer-driven runs without dialing. AddProgram lists
 * a shell script that writes a marker file, Arm sets the picker a few seconds ahead and checks the
 * timer box, WaitFor polls a condition every 100 ms until a deadline, and Serve answers a single
 * HTTP request on a free loopback port. The tests cover the settings lock while armed, the warning
 * for a past time, program start and download, a failed download, the window closing after a run,
 * and exit while armed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace AutoWakeUp.Tests
{
	public class TimerTests
	{
		/// <summary>
		/// One Office entry with user alice and password pw1; the dial tests append Answer lines to
		/// it.
		/// </summary>
		internal const string Phonebook = "[Office]\nUser=alice\nPassword=pw1\n";

		// Lists a script that writes a file when it runs, and returns that file's path.
		internal static string AddProgram(FormHost app)
		{
			string script = Path.Combine(app.Dir, "app.sh"), mark = Path.Combine(app.Dir, "ran.txt");
			// The script writes the mark file, so the file existing proves the listed program ran;
			// the path is single-quoted in the shell line.
			File.WriteAllText(script, "#!/bin/sh\necho ran > '" + mark + "'\n");
			// chmod is waited for so the script is executable before it is listed.
			Process.Start("chmod", "+x " + script).WaitForExit();
			app.Do(() => { app.Get<TextBox>("TBOX_APPS").Text = script; app.Get<Button>("BUTT_ADD").PerformClick(); });
			return mark;
		}

		internal static void Arm(FormHost app, double seconds)
		{
			app.Do(() =>
			{
				app.Get<DateTimePicker>("DTPICKER").Value = DateTime.Now.AddSeconds(seconds);
				app.Get<CheckBox>("CHKBOX_SETTIMER").Checked = true;
			});
		}

		internal static bool WaitFor(Func<bool> condition, int seconds)
		{
			// Checks every 100 ms until the deadline, then once more, so a condition that becomes
			// true at the very end still passes; with seconds at 0 there is exactly one check.
			for ( var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < seconds; Thread.Sleep(100) )
				if ( condition() ) return true;
			return condition();
		}

		// Serves the bytes once on 127.0.0.1 and returns the URL.
		internal static string Serve(byte[] body, string name, int chunkDelayMs = 0)
		{
			// Binding to port 0 lets the system pick a free port, which is read and released so
			// HttpListener can use it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:" + port + "/");
			http.Start();
			new Thread(() =>
			{
				// GetContext blocks until the first request arrives; only that one request is
				// answered.
				var ctx = http.GetContext();
				// The length is set before the body is written, so the client knows the full size,
				// and the progress shows a total.
				ctx.Response.ContentLength64 = body.Length;
				try
				{
					for ( int i = 0; i < body.Length; i += 16384 )
					{
						ctx.Response.OutputStream.Write(body, i, Math.Min(16384, body.Length - i));
						Thread.Sleep(chunkDelayMs);
					}
					ctx.Response.Close();
				}
				catch ( Exception ) { }
			}) { IsBackground = true }.Start();
			// The listener's prefix covers every path, so the /files/ part only gives the URL a
			// file name, which is what the saved file is named in the tests.
			return "http://127.0.0.1:" + port + "/files/" + name;
		}

		[Fact]
		public void ArmingStoresCredentialsAndDisablesSettings()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				var user = app.Get<TextBox>("TBOX_USER");
				var status = app.Get<TextBox>("TBOX_STATUS");
				var all = app.Get<GroupBox>("GBOX_ALL");
				app.Do(() => app.Get<TextBox>("TBOX_PASS").Text = "pw1");
				// Arming 60 seconds ahead leaves time to check the locked state before the timer
				// fires.
				Arm(app, 60);
				Assert.Equal("", user.Text);
				Assert.Equal("", app.Get<TextBox>("TBOX_PASS").Text);
				Assert.False(all.Enabled);
				Assert.Equal("Waiting for wakeup timer to fire.", status.Text);
				app.Do(() => app.Get<CheckBox>("CHKBOX_SETTIMER").Checked = false);
				Assert.True(all.Enabled);
				Assert.Equal("Idle", status.Text);
			}
		}

		[Fact]
		public void PastTimeWarnsAndLeavesTimerUnchecked()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				var timer = app.Get<CheckBox>("CHKBOX_SETTIMER");
				// BeginInvoke is used because the warning box is modal, and a blocking Invoke
				// would not return until it closed.
				app.Form.BeginInvoke((Action)(() =>
				{
					app.Get<DateTimePicker>("DTPICKER").Value = DateTime.Now.AddMinutes(-1);
					timer.Checked = true;
				}));
				Form warning = null;
				Assert.True(WaitFor(() => (warning = Application.OpenForms.Cast<Form>()
					.FirstOrDefault(f => f.Text == "Can't set wake up timer")) != null, 10));
				warning.Invoke((Action)warning.Close);
				Assert.True(WaitFor(() => !timer.Checked, 5));
				// An empty Do runs only after the UI thread has handled earlier work, so the
				// checks below see its settled state.
				app.Do(() => { });
				Assert.False(timer.Checked);
				Assert.True(app.Get<GroupBox>("GBOX_ALL").Enabled);
			}
		}

		[Fact]
		public void RunStartsProgramsAndDownloads()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				var body = new byte[200000];
				new Random(1).NextBytes(body);
				string mark = AddProgram(app), saved = Path.Combine(app.Dir, "data.bin");
				var status = app.Get<TextBox>("TBOX_STATUS");
				app.Do(() =>
				{
					app.Get<CheckBox>("CHKBOX_DIAL").Checked = false;
					app.Get<TextBox>("TBOX_DOWNLOAD").Text = Serve(body, "data.bin");
					app.Get<TextBox>("TBOX_SAVEIN").Text = app.Dir;
				});
				Arm(app, 2);
				Assert.True(WaitFor(() => status.Text.Contains("Download completed"), 30), status.Text);
				// 200000 bytes divided by 1024 is 195.3, shown as 195KB of 195KB.
				Assert.StartsWith("Downloading file : 195KB/195KB - 100%", status.Text);
				Assert.Equal(body, File.ReadAllBytes(saved));
				Assert.True(File.Exists(mark));
			}
		}

		[Fact]
		public void FailedDownloadShowsError()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				var status = app.Get<TextBox>("TBOX_STATUS");
				app.Do(() =>
				{
					app.Get<CheckBox>("CHKBOX_DIAL").Checked = false;
					app.Get<TextBox>("TBOX_DOWNLOAD").Text = Serve(new byte[1000], "data.bin");
					// Saving into a folder that does not exist makes the download fail.
					app.Get<TextBox>("TBOX_SAVEIN").Text = Path.Combine(app.Dir, "missing");
				});
				Arm(app, 1);
				Assert.True(WaitFor(() => status.Text.Contains(" - Download aborted on "), 30), status.Text);
				Assert.DoesNotContain("completed", status.Text);
			}
		}

		[Fact]
		public void RunWithoutDownloadClosesWindow()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				string mark = AddProgram(app);
				app.Do(() => app.Get<CheckBox>("CHKBOX_DIAL").Checked = false);
				Arm(app, 2);
				Assert.True(app.WaitClosed(30000));
				Assert.True(WaitFor(() => File.Exists(mark), 5));
			}
		}

		[Fact]
		public void ExitWhileArmedCancelsTimer()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				string mark = AddProgram(app);
				app.Do(() => app.Get<CheckBox>("CHKBOX_DIAL").Checked = false);
				Arm(app, 2);
				app.Do(() => app.Get<Button>("BUTT_EXIT").PerformClick());
				Assert.True(app.WaitClosed(10000));
				// Four seconds after closing is past the 2-second arm time, so a timer left armed
				// would have run the program and written the mark.
				Thread.Sleep(4000);
				Assert.False(File.Exists(mark));
			}
		}
	}
}
