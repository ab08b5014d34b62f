using System;

namespace DrariRio.Types
{
	/// <summary>
	/// Information about an assembly.
	/// </summary>
	[Serializable]
	public class AssemblyInfo
	{
		public string name;
	}
}
