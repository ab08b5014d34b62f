using System;
using System.Collections.Specialized;
using System.IO;
using DrariRio.Types;

namespace DrariRio
{
	/// <summary>
	/// Text files as StringCollections, a line an element.
	/// </summary>
	[CommandInfo("StringCollection", "", "Text files as StringCollections")]
	public class StringCollectionCommands
	{
		/// <summary>
		/// Null when there is no such file.
		/// </summary>
		public static StringCollection ReadFromFile(string filename)
		{
			if (!File.Exists(filename))
				return null;
			StringCollection lines = new StringCollection();
			lines.AddRange(File.ReadAllLines(filename));
			return lines;
		}

		/// <summary>
		/// A null collection writes no file.
		/// </summary>
		public static void WriteToFile(StringCollection lines, string filename)
		{
			if (lines == null)
				return;
			using (StreamWriter writer = new StreamWriter(filename))
			{
				foreach (string line in lines)
					writer.WriteLine(line);
			}
		}

		[CommandInfo("", "<file>", "The lines of a file, null when there is no such file")]
		public StringCollection Read(string filename)
		{
			return ReadFromFile(filename);
		}
	}
}
