using System;

namespace DrariRio.Types
{
	/// <summary>
	/// string is sometimes too intelligent for its own good.
	/// StringQ does the job –
	/// (1) unsure if it's an identifier string or a data string
	/// (2) sometimes need string ref instead of rend immutable string copy
	/// </summary>
	public class StringQ
	{
		/// <summary>
		/// Public mutable field, so holders of the same StringQ see each other's replacement of s.
		/// </summary>
		public String s;
		public StringQ(String _s)
		{
			s = _s;
		}
	}

}
