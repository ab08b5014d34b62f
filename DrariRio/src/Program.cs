/*
 * Creates the interpreter and publishes it as Types.Main.commander, sets @InstallDir and
 * @SettingDir (creating that folder), opens Globals, registers the command objects, builds the
 * main window, starts the pipe server, runs the message loop, and closes Globals once the window
 * is closed.
 */
namespace DrariRio
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using DrariRio.Commander;

	/// <summary>
	/// The start: makes the Commander and the command objects the program calls by name, then runs
	/// the main window.
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();

			CommandInterpreter	ic		=	new CommandInterpreter();
			Types.Main.commander		=	ic;
			// The trailing separator is trimmed, so "C:\App\" becomes "C:\App".
			ic.SetVar("@InstallDir", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'));
			string settingDir			=	Globals.BuildAppDataFullname(@"\DrariRio");
			Directory.CreateDirectory(settingDir);
			ic.SetVar("@SettingDir", settingDir);

			Globals.Open();
			Profiler.MyModule.Init(ic);
			ic.AddCommandObject(new ControlValueCommands(ic));
			ic.AddCommandObject(new CurDirCommands());
			ic.AddCommandObject(new DialogCommands());
			ic.AddCommandObject(new StringCollectionCommands());
			NamedPipeCommander	namedPipeCommander	=	new NamedPipeCommander(ic);
			ic.AddCommandObject(namedPipeCommander);
			ic.AddCommandObject(new CommandHelp(ic));

			MainForm	mainForm		=	new MainForm(ic);
			// Set before the pipe server opens, so it is in place before any pipe client can send
			// a command.
			Types.Main.synchronizeInvoke	=	mainForm;
			namedPipeCommander.Open("DrariRioCommander");

			Application.Run(mainForm);

			Globals.Close();
		}
	}
}
