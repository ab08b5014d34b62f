/*
 * Drives the profiling wizard and the command objects around it without a real main window. Each
 * test runs in its own temporary folder, which is made the current directory, with one
 * auto-created viewer factory and a MainForm built without its constructor that only has a tool
 * strip. NewInterpreter registers the command objects and makes the interpreter the global
 * commander. A recorder registered as Pipe keeps every line sent to the target, so tests compare
 * exact command text. The tests check how page values are named, how projects are saved and
 * reopened, page navigation, exit options, the directory stack, string collection files,
 * preference loading and hook files.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Windows.Forms;
using DrariRio.Commander;
using DrariRio.Types;
using DrariRio.Util;
using Xunit;

namespace DrariRio.Tests
{
	// These tests change the process's current directory and Main's statics: run them alone.
	[CollectionDefinition("Controller", DisableParallelization = true)]
	public class ControllerCollection
	{
	}

	[Collection("Controller")]
	public class ControllerTests : IDisposable
	{
		/// <summary>
		/// Dispose uses this to restore the starting directory, so the temporary root is no longer
		/// current when it is deleted.
		/// </summary>
		string saveDir = Directory.GetCurrentDirectory();
		/// <summary>
		/// A GUID per instance keeps tests in separate folders. The N format writes only hex
		/// digits.
		/// </summary>
		string root = Path.Combine(Path.GetTempPath(), "ctl_" + Guid.NewGuid().ToString("N"));
		StringBuilder errors = new StringBuilder();
		/// <summary>
		/// Holds each line given to Pipe.Transact, in order, so tests can compare against the exact
		/// commands expected.
		/// </summary>
		List<string> sent = new List<string>();

		/// <summary>
		/// Because of the CommandInfo name, commands sent as Pipe.Transact reach this object, which
		/// only records each line.
		/// </summary>
		[CommandInfo("Pipe")]
		internal class PipeRecorder
		{
			public List<string> sent;
			public void Transact(string line) { sent.Add(line); }
		}

		class Factory : ITraceViewerFactory
		{
			public string GetMenuName() { return "TraceBuffer"; }
			public string GetMenuDescription() { return ""; }
			public bool CanFile() { return false; }
			public string GetFileExtension() { return null; }
			public bool IsSingleton() { return false; }
			public bool IsAutoCreate() { return true; }
			public object CreateObject(IViewerHost host, ICommander commander) { return null; }
		}

		public ControllerTests()
		{
			Directory.CreateDirectory(root);
			Directory.SetCurrentDirectory(root);
			// Replacing the global list means the Viewers page offers exactly this one entry.
			Main.viewerFactoryList = new List<ITraceViewerFactory> { new Factory() };
			// The wizard only reads the main form's tool strip
			MainForm main = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
			// GetUninitializedObject skips the constructor, so no other field of the form is set.
			// Suppressing finalization keeps the finalizer from running on this half-built form.
			GC.SuppressFinalize(main);
			main.myToolStrip = new MyToolStrip("Main.ToolStrip");
			MainForm.mainForm = main;
		}

		public void Dispose()
		{
			// The working directory is restored before the delete, because the folder being
			// deleted is the current one.
			Directory.SetCurrentDirectory(saveDir);
			Directory.Delete(root, true);
		}

		// The command objects the start registers
		CommandInterpreter NewInterpreter()
		{
			CommandInterpreter ic = new CommandInterpreter();
			ic.AddErrorOutput(new StringConsumer(s => errors.Append(s)));
			ic.AddCommandObject(new ControlValueCommands(ic));
			ic.AddCommandObject(new CurDirCommands());
			ic.AddCommandObject(new StringCollectionCommands());
			ic.AddCommandObject(new PipeRecorder { sent = sent });
			// A second call, as in the restart test, replaces the global commander with the new
			// interpreter.
			Main.commander = ic;
			return ic;
		}

		/// <summary>
		/// Searches the control tree depth first. A control is tested before its children, the
		/// first match in child order wins, and the result is null when nothing matches.
		/// </summary>
		static T Find<T>(Control parent, Func<T, bool> match) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				T t = c as T;
				if (t != null && match(t))
					return t;
				t = Find(c, match);
				if (t != null)
					return t;
			}
			return null;
		}

		[Fact]
		public void PageValuesAreNamedAfterTheirControls()
		{
			CommandInterpreter ic = NewInterpreter();
			new ProfilerWizardForm(ic);
			// As these keys show, each name is the page name followed by control texts with spaces
			// turned into underscores, joined by dots. Check boxes give the text True or False.
			Assert.Equal("", ic.GetVarStr("@Target.Name"));
			Assert.Equal("True", ic.GetVarStr("@Native.Instrument_function_calls"));
			Assert.Equal("True", ic.GetVarStr("@Native.Resource_tracking.Track.Kernel32_Heap"));
			Assert.Equal("False", ic.GetVarStr("@Native.Resource_tracking.Track.GDI32_Handles"));
			Assert.Equal("True", ic.GetVarStr("@Managed.Track.Function_call/returns"));
			Assert.Equal("True", ic.GetVarStr("@Viewers.Create.TraceBuffer"));
			Assert.Equal("False", ic.GetVarStr("@Stop.Detach"));
			Assert.Equal("True", ic.GetVarStr("@Stop.TerminateProcess"));
			Assert.Equal("50", ic.GetVarStr("@FastBuffer.Size"));
			// A DropDownList combo box holds its index, for SharedBuffer.Create
			Assert.Equal("0", ic.GetVarStr("@FastBuffer.Mode"));
			// The custom commands start as an empty StringCollection, not as null.
			Assert.Empty((StringCollection)ic.GetVar("@Custom.Commands"));
		}

		[Fact]
		public void ProjectValuesComeBackAfterARestart()
		{
			CommandInterpreter ic = NewInterpreter();
			ProfilerWizardForm wiz = new ProfilerWizardForm(ic);
			// Naming a project and moving to Target creates a folder with that name under root,
			// makes it the current directory and sets @ProjectDir.
			ic.Exec("ProfilingController.SetProjectName", "p1");
			Assert.Equal("Target", ic.Execute("ProfilingController.NextTabPage"));
			string project = Path.Combine(root, "p1");
			Assert.Equal(project, Directory.GetCurrentDirectory());
			// Slashes are normalized on both sides, so either separator in the stored path
			// compares equal.
			Assert.Equal(project.Replace('/', '\\'), ic.GetVarStr("@ProjectDir").Replace('/', '\\'));
			ic.Exec("ProfilingController.SetTargetName", "/opt/app/app.exe");
			Assert.Equal("Setup", ic.Execute("ProfilingController.NextTabPage"));
			// The controls are edited directly, not the variables. After the restart, the values
			// must come back from what was saved when the page was left.
			Find<TextBox>(wiz, t => t.AccessibleName == "Commands").Lines = new[] { "print one", "Pipe.Transact x \"y\"" };
			Find<NumericUpDown>(wiz, n => n.AccessibleName == "Size").Value = 70;
			// Item 1 of this list is the one read back after the restart as
			// @Native.Resource_tracking.Track.Kernel32_Handles being True.
			Find<CheckedListBox>(wiz, l => l.Items.Contains("Kernel32 Heap")).SetItemChecked(1, true);
			Assert.Equal("Target", ic.Execute("ProfilingController.PrevTabPage"));
			// Going back to Open leaves the project. The current directory returns to root,
			// @ProjectDir is removed, and the custom commands are written into the project folder.
			Assert.Equal("Open", ic.Execute("ProfilingController.PrevTabPage"));
			Assert.Equal(root, Directory.GetCurrentDirectory());
			Assert.Null(ic.GetVar("@ProjectDir"));
			Assert.True(File.Exists(Path.Combine(project, "initSetup.Custom.Commands.txt")));

			// A new interpreter and wizard reopen the last project from its init files
			ic = NewInterpreter();
			wiz = new ProfilerWizardForm(ic);
			Assert.Equal("Target", ic.Execute("ProfilingController.NextTabPage"));
			Assert.Equal("/opt/app/app.exe", ic.GetVarStr("@Target.Name"));
			// The initial directory comes from the target path without its file name:
			// /opt/app/app.exe gives /opt/app.
			Assert.Equal("/opt/app", Find<TextBox>(wiz, t => t.AccessibleName == "InitDir").Text);
			Assert.Equal("Setup", ic.Execute("ProfilingController.NextTabPage"));
			Assert.Equal("True", ic.GetVarStr("@Native.Resource_tracking.Track.Kernel32_Handles"));
			Assert.Equal("70", ic.GetVarStr("@FastBuffer.Size"));
			StringCollection commands = (StringCollection)ic.GetVar("@Custom.Commands");
			Assert.Equal(new[] { "print one", "Pipe.Transact x \"y\"" }, commands.Cast<string>());
			// Restored values must reach the controls as well as the variables.
			Assert.Equal(70, Find<NumericUpDown>(wiz, n => n.AccessibleName == "Size").Value);
			Assert.Equal("Pipe.Transact x \"y\"", Find<TextBox>(wiz, t => t.AccessibleName == "Commands").Lines[1]);
		}

		[Fact]
		public void AnEmptyProjectNameKeepsNextDisabled()
		{
			CommandInterpreter ic = NewInterpreter();
			ProfilerWizardForm wiz = new ProfilerWizardForm(ic);
			Button next = Find<Button>(wiz, b => b.Text == "Next >");
			ic.Exec("ProfilingController.SetProjectName", "p");
			Assert.True(next.Enabled);
			// A name made only of whitespace counts as empty. Next is disabled and NextTabPage
			// stays on Open.
			ic.Exec("ProfilingController.SetProjectName", " ");
			Assert.False(next.Enabled);
			Assert.Equal("Open", ic.Execute("ProfilingController.NextTabPage"));
			// Going to the last page stops where it can't go on.
			System.Threading.Tasks.Task<object> last = System.Threading.Tasks.Task.Run(() => ic.Execute("ProfilingController.LastTabPage"));
			Assert.True(last.Wait(5000));
			Assert.Equal("Open", last.Result);
		}

		[Fact]
		public void ExitOptionsAndDllLoadTrackingGoToTheTarget()
		{
			CommandInterpreter ic = NewInterpreter();
			// The exit dialog sends the option chosen.
			RunningExitForm exit = new RunningExitForm();
			exit.Show();
			// Choosing option 2 and pressing OK must send exactly one line, DetachDrariRio, to the
			// Pipe recorder.
			Find<ComboBox>(exit, c => true).SelectedIndex = 2;
			Find<Button>(exit, b => b.Text == "OK").PerformClick();
			exit.Dispose();
			Assert.Equal(new[] { "DetachDrariRio" }, sent);

			// Resume turns on DLL load tracking when its variable says True.
			new ProfilerWizardForm(ic);
			// RunResume reads @TrackDllLoad as text. The value True makes it send
			// Track.LoadLibrary true.
			ic.Execute("@TrackDllLoad = SetString True");
			ic.Exec("ProfilingController.RunResume");
			Assert.Contains("Track.LoadLibrary true", sent);
		}

		[Fact]
		public void CurDirPushSetPop()
		{
			CommandInterpreter ic = NewInterpreter();
			// The path is relative, so the folder is made under root, which is the current
			// directory.
			Directory.CreateDirectory("sub");
			ic.Execute("CurDir.Push");
			ic.Execute("CurDir.Set sub");
			Assert.Equal(Path.Combine(root, "sub"), Directory.GetCurrentDirectory());
			ic.Execute("CurDir.Pop");
			Assert.Equal(root, Directory.GetCurrentDirectory());
			// Popping an empty stack leaves the directory unchanged and writes an error instead of
			// throwing.
			ic.Execute("CurDir.Pop");
			Assert.Equal(root, Directory.GetCurrentDirectory());
			Assert.NotEqual("", errors.ToString());
		}

		// A type of no file of the program's: counts the objects of it that a formatter makes.
		[Serializable]
		internal class Made : ISerializable
		{
			/// <summary>
			/// Only the deserialization constructor increments this, so the count is the number of
			/// objects a formatter rebuilt.
			/// </summary>
			public static int count;
			public Made() { }
			Made(SerializationInfo info, StreamingContext context) { count++; }
			public void GetObjectData(SerializationInfo info, StreamingContext context) { }
		}

		[Fact]
		public void UserPreferencesAreReadOnlyAsTheirOwnTypes()
		{
			// A file in the folder of another type is not read back: no object of it is made.
			using (Stream stream = File.Create("userpref.xml"))
				new SoapFormatter().Serialize(stream, new Made());
			// Globals.Open must reject the file before any Made is constructed, so the count stays
			// 0 and bFileRead stays false.
			Globals.Open();
			Assert.Equal(0, Made.count);
			Assert.False(Globals.bFileRead);
		}

		[Fact]
		public void StringCollectionFiles()
		{
			CommandInterpreter ic = NewInterpreter();
			StringCollection lines = new StringCollection();
			lines.AddRange(new[] { "a", "", "b c" });
			// The blank line survives the round trip, so empty entries are kept in their place.
			StringCollectionCommands.WriteToFile(lines, "l.txt");
			ic.Execute("@l = StringCollection.Read l.txt");
			Assert.Equal(new[] { "a", "", "b c" }, ((StringCollection)ic.GetVar("@l")).Cast<string>());
			// No file: null both ways
			Assert.Null(StringCollectionCommands.ReadFromFile("none.txt"));
			// Writing a null collection creates no file.
			StringCollectionCommands.WriteToFile(null, "none.txt");
			Assert.False(File.Exists("none.txt"));
		}

		[Fact]
		public void NativeHookFilesGoOutWhenChanged()
		{
			CommandInterpreter ic = NewInterpreter();
			// The hook file is named after the target's file name only, app.exe.gcHook, and starts
			// with the single criterion *.
			ic.SetVar("@Target.Name", "/opt/app/app.exe");
			NativeHookFiles.UpdateDirectory();
			NativeHookFiles.Build();
			Assert.Equal(new[] { "*" }, File.ReadAllLines("app.exe.gcHook"));
			// The earliest DateTime makes the files count as changed, so the open, criterion and
			// close commands are sent. A time after now sends nothing.
			NativeHookFiles.Output(new DateTime(1, 1, 1));
			Assert.Equal(new[] { "Native.OpenFuncHooks \"app.exe\"", "Native.AddHookCriteria *", "Native.CloseFuncHooks" }, sent);
			sent.Clear();
			NativeHookFiles.Output(DateTime.Now.AddSeconds(1));
			Assert.Empty(sent);
		}
	}
}
