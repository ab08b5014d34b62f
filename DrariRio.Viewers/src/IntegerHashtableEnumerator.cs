/*
 * Walks an IntegerHashtable bucket by bucket, with hiIndex naming the bucket and loIndex the
 * position within it. MoveNext skips empty buckets, and Current is valid only after MoveNext
 * returns true.
 */
using System;
using System.Collections;

namespace DrariRio.Viewers
{
	public class IntegerHashtableEnumerator : IEnumerator
	{
		int hiIndex;
		int loIndex;
		System.Collections.ArrayList[] buckets;

		internal IntegerHashtableEnumerator(IntegerHashtable src)
		{
			Reset();
			// The bucket array is captured once here, so if Add later grows the table, this
			// enumerator stays on the old array.
			buckets=src.buckets;
		}

		bool MoveNextLo()
		{
			return (++loIndex<buckets[hiIndex].Count);
		}
		bool MoveNextHi()
		{
			loIndex=-1;
			return (++hiIndex<buckets.Length);
		}

		public bool MoveNext()
		{
			do
			{
				if(MoveNextLo())
					return true;
			} while(MoveNextHi());
			return false;
		}

		public virtual Object Current
		{
			get
			{
				return buckets[hiIndex][loIndex];
			}
		}

		public void Reset()
		{
			hiIndex=0;
			loIndex=-1;
		}
	}
}
