/*
 * Drives the program's dial-up run end to end through FormHost. Each test writes a phonebook whose
 * Answer line or password decides how the dial goes, fills in the settings, arms the timer and
 * watches the status text. The form's private connection handle is read by reflection and probed
 * through rasapi32 and kernel32 imports to check whether the connection is still held and whether
 * the machine is kept awake. The cases are a full dial, download and hang-up; refused dials that
 * keep redialing until the phonebook is corrected; failed dials that end in error text; a line
 * dropped mid-download; and exit while dialing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static AutoWakeUp.Tests.TimerTests;

namespace AutoWakeUp.Tests
{
	public class DialTests
	{
		[DllImport("rasapi32.dll")]
		static extern int RasConnectionNotification(IntPtr hrasconn, IntPtr hEvent, int dwFlags);

		// True while the stand-in still holds the connection.
		static bool Open(IntPtr connection) => RasConnectionNotification(connection, IntPtr.Zero, 0) == 0;

		// Windows has it in powrprof.dll; the kernel32 stand-in answers it here.
		[DllImport("kernel32.dll")]
		static extern int CallNtPowerInformation(int level, IntPtr input, int inputLength, out uint output, int outputLength);

		// True while some thread keeps the machine awake.
		static bool SystemRequired() => CallNtPowerInformation(16, IntPtr.Zero, 0, out uint state, 4) == 0 && state != 0;

		/// <summary>
		/// Reads the form's private h_ras field by reflection on every call, so each read sees the
		/// current value; the first test relies on this to see it fall to zero after hang-up.
		/// </summary>
		static IntPtr Connection(FormHost app) => (IntPtr)typeof(global::AutoWakeUp.AutoWakeUp)
			.GetField("h_ras", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.Form);

		/// <summary>
		/// Sets the run's settings in one UI-thread call, using the host's temp directory as the
		/// save folder; the busy and invalid-password fields get 3, which matches the "3 seconds
		/// later" in the refusal messages the theories expect.
		/// </summary>
		static void Settings(FormHost app, string password, string url = "", int retries = 4)
		{
			app.Do(() =>
			{
				app.Get<TextBox>("TBOX_PASS").Text = password;
				app.Get<TextBox>("TBOX_DOWNLOAD").Text = url;
				app.Get<TextBox>("TBOX_SAVEIN").Text = app.Dir;
				app.Get<NumericUpDown>("NUPDOWN_NRESPONSE").Value = retries;
				app.Get<NumericUpDown>("NUPDOWN_PLBUSY").Value = 3;
				app.Get<NumericUpDown>("NUPDOWN_UPINVALID").Value = 3;
			});
		}

		[Fact]
		public void ConnectsRunsDownloadsAndHangsUpAfterDownload()
		{
			// The phonebook's one entry has the matching password and no Answer line, so the dial
			// is expected to succeed.
			using ( var app = new FormHost(Phonebook) )
			{
				// 300000 seeded random bytes, served in 16384-byte chunks with 50 ms pauses, make
				// 19 chunks, about a second of download, so there is time for the checks made
				// while it runs.
				var body = new byte[300000];
				new Random(2).NextBytes(body);
				string mark = AddProgram(app);
				var status = app.Get<TextBox>("TBOX_STATUS");
				Settings(app, "pw1", Serve(body, "data.bin", 50));
				// With disconnect checked, the test expects the connection to close once the
				// download finishes.
				app.Do(() => app.Get<CheckBox>("CHKBOX_DISCONNECT").Checked = true);
				Arm(app, 1);
				Assert.True(WaitFor(() => status.Text.StartsWith("Downloading file"), 30), status.Text);
				// The handle is kept here because the form clears its own field after hang-up, and
				// Open still needs it then.
				IntPtr connection = Connection(app);
				Assert.True(Open(connection));
				Assert.True(WaitFor(() => File.Exists(mark), 5));
				// While the run is active the machine must be held awake, and it must be released
				// only after the hang-up.
				Assert.True(SystemRequired());
				Assert.True(WaitFor(() => status.Text.Contains("Download completed"), 30), status.Text);
				Assert.True(WaitFor(() => !Open(connection), 5));
				Assert.True(WaitFor(() => !SystemRequired(), 10));
				// The run forgets the connection once it has seen the hang-up.
				Assert.True(WaitFor(() => Connection(app) == IntPtr.Zero, 10));
				Assert.Equal(body, File.ReadAllBytes(Path.Combine(app.Dir, "data.bin")));
			}
		}

		[Theory]
		[InlineData("Answer=busy\n", "pw1", "Phone line is busy; dialing 3 seconds later.")]
		[InlineData("", "wrong", "Invalid username/password; dialing 3 seconds later.")]
		public void RefusedDialIsRetriedWithoutLimit(string answer, string password, string message)
		{
			// The appended Answer line makes the dial come back busy; the second case leaves the
			// phonebook as it is but passes a wrong password.
			using ( var app = new FormHost(Phonebook + answer) )
			{
				string mark = AddProgram(app), last = "";
				var status = app.Get<TextBox>("TBOX_STATUS");
				int refused = 0;
				// Retries is 0, so the redials seen here cannot come from the no-response retry
				// count.
				Settings(app, password, retries: 0);
				Arm(app, 1);
				// Counts only changes into the refusal message, so one message seen across several
				// 100 ms polls counts once; two counts prove that at least one redial happened.
				Assert.True(WaitFor(() =>
				{
					string now = status.Text;
					if ( now == message && last != message ) refused++;
					last = now;
					return refused == 2;
				}, 30), status.Text);
				// A phonebook with the matching password and no Answer line lets the next redial
				// succeed; with no URL set, the run then starts the program and closes the window.
				app.WritePhonebook("[Office]\nUser=alice\nPassword=" + password + "\n");
				Assert.True(app.WaitClosed(20000), status.Text);
				Assert.True(WaitFor(() => File.Exists(mark), 5));
			}
		}

		/// <summary>
		/// With retries at 1, only the no-answer case should show the retry message; no dial tone
		/// and an empty phonebook, which has no entry at all, fail on the first attempt.
		/// </summary>
		[Theory]
		[InlineData(Phonebook + "Answer=noanswer\n", true, "The remote computer did not answer.")]
		[InlineData(Phonebook + "Answer=nodialtone\n", false, "There is no dial tone.")]
		[InlineData("", false, "The phonebook entry was not found.")]
		public void FailedDialEndsWithErrorText(string phonebook, bool retried, string text)
		{
			using ( var app = new FormHost(phonebook) )
			{
				string mark = AddProgram(app);
				var status = app.Get<TextBox>("TBOX_STATUS");
				bool sawRetry = false;
				Settings(app, "pw1", retries: 1);
				Arm(app, 1);
				Assert.True(WaitFor(() =>
				{
					// The |= keeps sawRetry true once the retry message has been seen, even after
					// the text moves on.
					sawRetry |= status.Text == "No response from remote computer, remaining number of retries : 1";
					// Mono fills a multi-line text box a line at a time, so the whole text is waited for.
					return status.Text.Replace("\r", "") == "Operations canceled, dialing error :\n" + text;
				}, 30), status.Text);
				Assert.Equal(retried, sawRetry);
				// The one-second wait after the final error gives the program time to run if it
				// wrongly started; the mark must still be absent.
				Thread.Sleep(1000);
				Assert.False(File.Exists(mark));
			}
		}

		[Fact]
		public void DroppedLineCancelsDownload()
		{
			using ( var app = new FormHost(Phonebook) )
			{
				var status = app.Get<TextBox>("TBOX_STATUS");
				// 2000000 bytes at 16384 per chunk with 100 ms pauses is 123 chunks, over 12
				// seconds, so the download is still running when the phonebook is rewritten.
				Settings(app, "pw1", Serve(new byte[2000000], "data.bin", 100));
				Arm(app, 1);
				Assert.True(WaitFor(() => status.Text.StartsWith("Downloading file"), 30), status.Text);
				// The test expects the no-answer phonebook to end the open connection, and the
				// download to stop before it completes.
				app.WritePhonebook(Phonebook + "Answer=noanswer\n");
				Assert.True(WaitFor(() => status.Text.Contains(" - Download canceled, Connection disconnected on : "), 10), status.Text);
				Assert.DoesNotContain("completed", status.Text);
				Assert.True(WaitFor(() => !SystemRequired(), 10));
			}
		}

		[Theory]
		[InlineData("", "Dialing...")]
		[InlineData("Answer=busy\n", "Phone line is busy; dialing 3 seconds later.")]
		public void ExitWhileDialingHangsUpAndCloses(string answer, string dialing)
		{
			using ( var app = new FormHost(Phonebook + answer) )
			{
				string mark = AddProgram(app);
				var status = app.Get<TextBox>("TBOX_STATUS");
				Settings(app, "pw1");
				Arm(app, 1);
				// Exit is pressed 200 ms after the status shows the dialing stage, so it lands
				// while that stage is in progress.
				Assert.True(WaitFor(() => status.Text == dialing, 30), status.Text);
				Thread.Sleep(200);
				app.Do(() => app.Get<Button>("BUTT_EXIT").PerformClick());
				Assert.True(app.WaitClosed(15000));
				// Four seconds is longer than the 3-second redial delay in the busy case, so a
				// redial or program start that slipped through would show in the checks below.
				Thread.Sleep(4000);
				Assert.False(Open(Connection(app)));
				Assert.False(File.Exists(mark));
			}
		}
	}
}
