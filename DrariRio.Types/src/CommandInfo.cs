/*
 * Attribute placed on command methods to record a command name, a usage string and a description.
 */
using System;

namespace DrariRio.Types
{
	/// <summary>
	/// Used to annotate command methods.
	/// </summary>
	public class CommandInfo : Attribute
	{
		public string name;
		public string usage;
		public string description;

		private void Init()
		{
			name = "";
			usage = "";
			description = "";
		}
		public CommandInfo()
		{
			Init();
		}
		/// <summary>
		/// This constructor skips Init, so usage and description stay null here, not empty strings
		/// as with the other two constructors.
		/// </summary>
		public CommandInfo(string name)
		{
			this.name = name;
		}
		public CommandInfo(string name, string usage, string description)
		{
			Init();
			this.name = name;
			this.usage = usage;
			this.description = description;
		}
	}
}
