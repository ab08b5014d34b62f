using System;
using System.Collections.Specialized;
using System.IO;
using DrariRio.Types;

namespace DrariRio
{
	/// <summary>
	/// Native function hooks, kept in the project folder (the current directory) as one
	/// "&lt;module&gt;.gcHook" file a module, a hook criteria line each: a function name, or "*"
	/// for all the module's functions. They go to the target the way
	/// ProfilerWizardForm.OutputManagedHooks sends the managed ones: Native.OpenFuncHooks
	/// &lt;module&gt;, Native.AddHookCriteria &lt;line&gt; for each line, Native.CloseFuncHooks.
	/// </summary>
	public class NativeHookFiles
	{
		private const string extension = ".gcHook";
		private static string[] files = new string[0];

		/// <summary>
		/// Rereads the set of hook files in the project folder.
		/// </summary>
		public static void UpdateDirectory()
		{
			files = Directory.GetFiles(".", "*" + extension);
		}

		/// <summary>
		/// A project with no hook file yet gets one for the target's exe, so that instrumenting
		/// function calls hooks the target's own functions.
		/// </summary>
		public static void Build()
		{
			string target = Main.commander.GetVarStr("@Target.Name");
			if (files.Length == 0 && target != null && target.Length > 0)
				Create(target);
		}

		/// <summary>
		/// Sends the hook files written after lastTime.
		/// </summary>
		public static void Output(DateTime lastTime)
		{
			foreach (string filename in files)
			{
				if (File.GetLastWriteTime(filename) > lastTime)
				{
					StringCollection lines = StringCollectionCommands.ReadFromFile(filename);
					if (lines != null)
					{
						string module = Path.GetFileNameWithoutExtension(filename);
						Main.commander.Execute(string.Format("Pipe.Transact Native.OpenFuncHooks {0}", Misc.Misc.Quote(module)));
						foreach (string line in lines)
							Main.commander.Execute(string.Format("Pipe.Transact Native.AddHookCriteria {0}", line));
						Main.commander.Execute("Pipe.Transact Native.CloseFuncHooks");
					}
				}
			}
		}

		/// <summary>
		/// Writes the hook file of a module: the module's functions from the debug info when it
		/// has them, else "*". Returns the file's full name.
		/// </summary>
		public static string Create(string moduleName)
		{
			string module = Path.GetFileName(moduleName);
			StringCollection lines = null;
			if (Main.debugInfo != null)
				lines = Main.commander.Exec("DebugInfo.GetModuleFunctions", module) as StringCollection;
			if (lines == null || lines.Count == 0)
			{
				lines = new StringCollection();
				lines.Add("*");
			}
			string filename = module + extension;
			StringCollectionCommands.WriteToFile(lines, filename);
			UpdateDirectory();
			return Path.GetFullPath(filename);
		}
	}
}
