using System;

namespace DrariRio.Types
{
	/// <summary>
	/// Method or function description, including language, class, status.
	/// </summary>
	[Serializable]
	public class FuncInfo
	{
		/// <summary>
		/// classInfo and moduleInfo are shared references. They are not copies, so several
		/// functions can point at one ClassInfo.
		/// </summary>
		public string name;
		public string srcFile;
		public ClassInfo classInfo;
		public ModuleInfo moduleInfo;
		public string status;
		/// <summary>
		/// The constructor takes lineNum before srcFile, an order that differs from the field list.
		/// </summary>
		public uint lineNum;
		public FuncInfo(string name, uint lineNum, string srcFile, ClassInfo classInfo, ModuleInfo moduleInfo, string status)
		{
			this.name = name;
			this.lineNum = lineNum;
			this.srcFile = srcFile;
			this.classInfo = classInfo;
			this.moduleInfo = moduleInfo;
			this.status = status;
		}
	}

}	// end: namespace
