/*
 * A hash table keyed by uint that chains Pair records in one ArrayList per bucket, with the bucket
 * count taken from a fixed list of primes and raised as entries accumulate. Duplicate keys are not
 * rejected: Add always appends, while lookups and Remove take the first match in a bucket and
 * RemoveR takes the last. The enumerators walk the bucket array directly and yield Pairs, or,
 * through Values, the stored objects.
 */
using System;
using System.Collections;


namespace DrariRio.Viewers
{
	/// <summary>
	/// Yields each Pair's stored object instead of the Pair itself.
	/// </summary>
	public class IntegerHashtableValueEnumerator : IntegerHashtableEnumerator
	{
		public IntegerHashtableValueEnumerator(IntegerHashtable src) : base(src)
		{
		}

		public override Object Current
		{
			get
			{
				IntegerHashtable.Pair p=base.Current as IntegerHashtable.Pair;
				return p.obj;
			}
		}
	}

	[Serializable]
	public class IntegerHashtable : IEnumerable
	{
		[Serializable]
		public class Pair
		{
			public uint key;
			public object obj;
			public Pair(uint _key,object _obj)
			{
				key=_key;
				obj=_obj;
			}
		}

		static uint [] primes={
								 1,
								 3,
								 11,
								 101,
								 1009,
								 10007,
								 100003,
								 1000003,
								 10000019,
								 100000007,
							  };
		uint prime;
		/// <summary>
		/// When this is not null, the indexer's getter fills in a missing key with a new instance
		/// of this type, created through Activator.
		/// </summary>
		Type type;
		public System.Collections.ArrayList [] buckets;
		uint count;

		/// <summary>
		/// Returns the first listed prime strictly above n, or the largest one once n reaches it:
		/// n=0 gives 1 bucket and n=100 gives 101.
		/// </summary>
		uint NextPrime(uint n)
		{
			foreach(uint p in primes)
			{
				if(p>n)
					return p;
			}
			return primes[primes.Length-1];
		}

		public IEnumerator GetEnumerator()
		{
			return new IntegerHashtableEnumerator(this);
		}

		/// <summary>
		/// Gives the bucket index; with 11 buckets, key 25 lands in bucket 3.
		/// </summary>
		uint hf(uint key)
		{
			return key%prime;
		}

		void Init(Type t,uint s)
		{
			type=t;
			prime=NextPrime(s);
			buckets=new System.Collections.ArrayList [prime];
			for(uint i=0; i<prime; i++)
			{
				buckets[i]=new System.Collections.ArrayList();
			}
		}

		public IntegerHashtable(Type t,uint s)
		{
			Init(t,s);
		}
		public IntegerHashtable(Type t)
		{
			Init(t,0);
		}
		public IntegerHashtable(uint s)
		{
			Init(null,s);
		}
		public IntegerHashtable() : this((Type) null)
		{
		}

		public uint Count
		{
			get
			{
				return count;
			}
		}

		public IntegerHashtableValues Values
		{
			get
			{
				return new IntegerHashtableValues(this);
			}
		}

		public object Remove(uint key)
		{
			System.Collections.ArrayList bucket=buckets[hf(key)];
			for(int i=0; i<bucket.Count; i++)
			{
				Pair p=bucket[i] as Pair;
				if(p.key==key)
				{
					bucket.RemoveAt(i);
					count--;
					return p.obj;
				}
			}
			return null;
		}

		/// <summary>
		/// Scans from the end, so when a key is duplicated it removes the most recently added
		/// entry.
		/// </summary>
		public object RemoveR(uint key)
		{
			System.Collections.ArrayList bucket=buckets[hf(key)];
			for(int i=bucket.Count-1; i>=0; i--)
			{
				Pair p=bucket[i] as Pair;
				if(p.key==key)
				{
					bucket.RemoveAt(i);
					count--;
					return p.obj;
				}
			}
			return null;
		}

		public bool TryGetValue(uint key,out object v)
		{
			System.Collections.ArrayList bucket=buckets[hf(key)];
			for(int i=0; i<bucket.Count; i++)
			{
				Pair p=bucket[i] as Pair;
				if(p.key==key)
				{
					v=p.obj;
					return true;
				}
			}
			v=null;
			return false;			
		}

		public void Add(uint key,object o)
		{
			// Grow the buckets if needed
			if(count>10*prime)
			{
				// Growth starts once count exceeds ten per bucket, for example on the 12th Add to
				// a 1-bucket table. A table built from the current prime rounds up to the next
				// prime and every pair is re-added to it. Only its buckets, prime and count are
				// taken over, so type is kept. At the last prime the table stops growing.
				uint newPrime=NextPrime(prime);
				if(newPrime!=prime)
				{
					IntegerHashtable newTable=new IntegerHashtable(prime);
					foreach(Pair p in this)
					{
						newTable.Add(p.key,p.obj);
					}
					buckets=newTable.buckets;
					prime=newTable.prime;
					count=newTable.count;
				}
			}

			System.Collections.ArrayList bucket=buckets[hf(key)];
			bucket.Add(new Pair(key,o));
			count++;
		}

		public object this [uint key] 
		{
			get
			{
				System.Collections.ArrayList bucket=buckets[hf(key)];
				for(int i=0; i<bucket.Count; i++)
				{
					Pair p=bucket[i] as Pair;
					if(p.key==key)
						return p.obj;
				}
				// Couldn't find it. Create one.
				if(type==null)
					return null;
				// A value created here goes straight into the bucket and skips Add's growth check.
				Pair newPair=new Pair(key,System.Activator.CreateInstance(type));
				bucket.Add(newPair);
				count++;
				return newPair.obj;
			}

			set
			{
				System.Collections.ArrayList bucket=buckets[hf(key)];
				for(int i=0; i<bucket.Count; i++)
				{
					Pair p=bucket[i] as Pair;
					if(p.key==key)
					{
						p.obj=value;
						return;
					}
				}
				Add(key,value);
			}
		}
	}}
