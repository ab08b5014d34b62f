/*
 * Tests for program-level pieces: the named pipe command server, the commander window, and the
 * persistence of MainForm settings. DirectInvoke runs marshalled calls synchronously on the
 * caller's thread, so code that invokes through Main.synchronizeInvoke works without a message
 * loop.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DrariRio.Commander;
using DrariRio.Types;
using DrariRio.Util;
using Xunit;

namespace DrariRio.Tests
{
	// Runs what is asked on the calling thread, standing in for the main window's message loop.
	class DirectInvoke : ISynchronizeInvoke
	{
		public bool InvokeRequired { get { return false; } }
		/// <summary>
		/// InvokeRequired is false, so callers may call directly; Invoke runs the delegate at once
		/// with DynamicInvoke. Asynchronous invocation is not supported and throws.
		/// </summary>
		public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
		public IAsyncResult BeginInvoke(Delegate method, object[] args) { throw new NotSupportedException(); }
		public object EndInvoke(IAsyncResult result) { throw new NotSupportedException(); }
	}

	[Collection("Program")]
	public class ProgramTests
	{
		[Fact]
		public void NamedPipeCommanderAnswersCommands()
		{
			CommandInterpreter ci = new CommandInterpreter();
			Main.synchronizeInvoke = new DirectInvoke();
			NamedPipeCommander server = new NamedPipeCommander(ci);
			ci.AddCommandObject(server);
			string name = "DrariRioTest_" + Guid.NewGuid().ToString("N");
			server.Open(name);
			using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.InOut))
			{
				client.Connect(5000);
				StreamReader reader = new StreamReader(client);
				StreamWriter writer = new StreamWriter(client);
				writer.AutoFlush = true;

				// Each command is answered by its echo prefixed with ">", then its output, then a
				// line of "=".
				writer.WriteLine("@x = SetString piped");
				Assert.Equal(">@x = SetString piped", reader.ReadLine());
				Assert.Equal("piped, a System.String", reader.ReadLine());
				Assert.Equal("=", reader.ReadLine());
				Assert.Equal("piped", ci.GetVarStr("@x"));

				writer.WriteLine("NoSuchCommand");
				// An unknown command gets the echo and an error line, with no "=" line read here.
				Assert.Equal(">NoSuchCommand", reader.ReadLine());
				Assert.Equal("Command not found: NoSuchCommand", reader.ReadLine());
			}
			// Closes the server through the command it registered on ci with AddCommandObject.
			ci.Exec("NamedPipeCommander.Close");
		}

		[Fact]
		public void CommanderWindowIgnoresClicksOnNothing()
		{
			CommandUI ui = new CommandUI(new CommandInterpreter());
			// A click on the history or the command list with no row selected does nothing.
			MethodInfo onMouseClick = typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (Control list in ViewersTests.All(ui).Where(c => c is ListBox || c is ListView))
				onMouseClick.Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0) });
			ui.Dispose();
		}

		[Fact]
		public void MainFormSettingsSurviveARestart()
		{
			string dir = Path.Combine(Path.GetTempPath(), "DrariRioTest_" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			// A fresh temporary settings file, so the test starts from no saved values.
			Settings.Main = new Persist(Path.Combine(dir, "settings.xml"));
			Globals.ProjectsPath = dir;

			CommandInterpreter ci = new CommandInterpreter();
			Main.commander = ci;
			ci.SetVar("@InstallDir", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
			ci.SetVar("@SettingDir", dir);
			MainForm first = new MainForm(ci);
			// The first window saves 1000 on Dispose; the default of 500 passed to SavedInt below
			// tells a saved value apart from a missing one.
			ci.Execute("Main.SetViewerRefreshRate 1000");
			first.Dispose();

			CommandInterpreter ci2 = new CommandInterpreter();
			Main.commander = ci2;
			ci2.SetVar("@InstallDir", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
			ci2.SetVar("@SettingDir", dir);
			MainForm second = new MainForm(ci2);
			second.Dispose();
			// The second window started from the saved rate and wrote it back unchanged.
			Assert.Equal(1000, new SavedInt(new Persist(Path.Combine(dir, "settings.xml")), 500, "ViewerRefreshRate").curValue);
		}
	}
}
