/*
 * An enumerable view of an IntegerHashtable that yields the stored objects rather than their
 * Pairs.
 */
using System.Collections;

namespace DrariRio.Viewers
{
	public class IntegerHashtableValues : IEnumerable
	{
		private IntegerHashtable src;
		public IntegerHashtableValues(IntegerHashtable src)
		{
			this.src=src;
		}
		public IEnumerator GetEnumerator()
		{
			return new IntegerHashtableValueEnumerator(src);
		}
	}
}
