using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoWakeUp.Tests
{
	// Runs the program's form as Main does, on a UI thread of its own, with a phonebook of the test's.
	sealed class FormHost : IDisposable
	{
		public global::AutoWakeUp.AutoWakeUp Form;
		public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly Thread ui;

		public FormHost(string phonebook)
		{
			Directory.CreateDirectory(Dir);
			WritePhonebook(phonebook);
			Environment.SetEnvironmentVariable("RASPHONEBOOK", Path.Combine(Dir, "rasphone.pbk"));
			var shown = new ManualResetEvent(false);
			ui = new Thread(() =>
			{
				Form = new global::AutoWakeUp.AutoWakeUp();
				Form.Shown += (s, e) => shown.Set();
				Application.Run(Form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Assert.True(shown.WaitOne(20000), "the window did not open");
		}

		public void WritePhonebook(string text) => File.WriteAllText(Path.Combine(Dir, "rasphone.pbk"), text);

		public T Get<T>(string name) where T : Control => (T)Form.Controls.Find(name, true)[0];

		public void Do(Action action) => Form.Invoke(action);

		public bool WaitClosed(int ms) => ui.Join(ms);

		public void Dispose()
		{
			if ( ui.IsAlive ) Do(() => Form.Close());
			ui.Join(20000);
			Directory.Delete(Dir, true);
		}
	}
}
