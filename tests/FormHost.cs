/*
 * Hosts each test's form on one shared STA UI thread. The constructor writes the phonebook, points
 * RASPHONEBOOK at it, queues itself and blocks until the form is shown. The thread runs the queued
 * forms one at a time with Application.Run and signals closed when each one returns. Tests find
 * controls by name and run code on the UI thread through Do. Dispose closes a form that is still
 * open, waits for it to close and deletes the temp directory.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoWakeUp.Tests
{
	// Runs the program's form as Main does, with a phonebook of the test's. All forms run on one UI
	// thread, one after another, since Mono posts WebClient's events to the first UI thread.
	sealed class FormHost : IDisposable
	{
		/// <summary>
		/// Consumed only by the UI thread, so a queued host's form opens only after the previous
		/// one has closed.
		/// </summary>
		static readonly BlockingCollection<FormHost> starts = new BlockingCollection<FormHost>();
		public global::AutoWakeUp.AutoWakeUp Form;
		public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly ManualResetEvent shown = new ManualResetEvent(false), closed = new ManualResetEvent(false);

		static FormHost()
		{
			var ui = new Thread(() =>
			{
				foreach ( var host in starts.GetConsumingEnumerable() )
				{
					host.Form = new global::AutoWakeUp.AutoWakeUp();
					host.Form.Shown += (s, e) => host.shown.Set();
					Application.Run(host.Form);
					host.closed.Set();
				}
			}) { IsBackground = true };
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
		}

		public FormHost(string phonebook)
		{
			Directory.CreateDirectory(Dir);
			WritePhonebook(phonebook);
			// The variable is process-wide, so it is set before queueing for the new form to read
			// this test's phonebook; tests run one at a time, so none can overwrite it mid-run.
			Environment.SetEnvironmentVariable("RASPHONEBOOK", Path.Combine(Dir, "rasphone.pbk"));
			starts.Add(this);
			Assert.True(shown.WaitOne(20000), "the window did not open");
		}

		public void WritePhonebook(string text) => File.WriteAllText(Path.Combine(Dir, "rasphone.pbk"), text);

		/// <summary>
		/// Find searches nested controls, and indexing [0] throws when no control has that name.
		/// </summary>
		public T Get<T>(string name) where T : Control => (T)Form.Controls.Find(name, true)[0];

		/// <summary>
		/// Invoke waits until the action has run on the UI thread, so the assertions that follow
		/// see its effects.
		/// </summary>
		public void Do(Action action) => Form.Invoke(action);

		public bool WaitClosed(int ms) => closed.WaitOne(ms);

		public void Dispose()
		{
			if ( !closed.WaitOne(0) ) Do(() => Form.Close());
			closed.WaitOne(20000);
			Directory.Delete(Dir, true);
		}
	}
}
