using System;

namespace DrariRio.Types
{
	/// <summary>
	/// Class shape and name and size information.
	/// </summary>
	[Serializable]
	public class ClassInfo
	{
		/// <summary>
		/// superName holds only the base class name, not a ClassInfo.
		/// </summary>
		public string name;
		public string superName;
		public uint size;
		public bool bValueType;

		public ClassInfo(string name, string superName, uint size, bool bValueType)
		{
			this.name = name;
			this.superName = superName;
			this.size = size;
			this.bValueType = bValueType;
		}
		public string typeDescription()
		{
			// Value types are labelled as boxed values, because instances seen this way are boxes.
			if( bValueType )
				return "boxValue";
			else
				return "refType";
		}
	}

}	// end:  namespace
