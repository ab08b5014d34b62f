using System;
using System.Diagnostics;
using System.Windows.Forms;
using DrariRio.Types;
using DrariRio.Misc;

namespace DrariRio
{
	[CommandInfo("Dialog", "", "Dialogs")]
	public class DialogCommands
	{
		/// <summary>
		/// A process picker. Mode 2 returns the chosen process's program file, any other mode its
		/// process id as text. Null when cancelled.
		/// </summary>
		[CommandInfo("", "<mode> <owner form>", "Pick a process: 0 gives its id, 2 its program file")]
		public string Processes(int mode, Form owner)
		{
			ListBox list = new ListBox();
			list.Sorted = true;
			foreach (Process p in Process.GetProcesses())
			{
				// A process that ends while the list is built has no name left to read
				try
				{
					list.Items.Add(new StringObject(string.Format("{0}  ({1})", p.ProcessName, p.Id), p));
				}
				catch (InvalidOperationException)
				{}
			}

			okForm form = new okForm("Processes", list);
			if (form.ShowDialog(owner) != DialogResult.OK || list.SelectedItem == null)
				return null;
			Process process = (Process)((StringObject)list.SelectedItem).o;
			if (mode == 2)
				return process.MainModule.FileName;
			return process.Id.ToString();
		}
	}
}
