using System;
using System.Collections.Generic;
using System.IO;
using DrariRio.Types;

namespace DrariRio
{
	/// <summary>
	/// A stack of current directories: Push saves the current directory, Pop goes back to the
	/// last one saved, Set changes it.
	/// </summary>
	[CommandInfo("CurDir", "", "Current directory stack")]
	public class CurDirCommands
	{
		private Stack<string> dirs = new Stack<string>();

		[CommandInfo("", "", "Save the current directory")]
		public void Push()
		{
			dirs.Push(Directory.GetCurrentDirectory());
		}

		[CommandInfo("", "", "Go back to the last saved directory")]
		public void Pop()
		{
			Directory.SetCurrentDirectory(dirs.Pop());
		}

		[CommandInfo("", "<dir>", "Set the current directory")]
		public void Set(string dir)
		{
			Directory.SetCurrentDirectory(dir);
		}
	}
}
