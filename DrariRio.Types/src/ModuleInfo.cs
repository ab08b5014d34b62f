/*
 * Serializable record of a module's load address, path, name and extension, each stored by the
 * constructor exactly as passed.
 */
using System;

namespace DrariRio.Types
{
	/// <summary>
	/// A DLL or assembly.
	/// </summary>
	[Serializable]
	public class ModuleInfo
	{
		public string path;
		public string name;
		public string ext;
		public uint address;
		private AssemblyInfo assemblyInfo;

		public ModuleInfo(uint address, string path, string name, string ext)
		{
			this.address = address;
			this.path = path;
			this.name = name;
			this.ext = ext;
		}
	}
}	// end: namespace
