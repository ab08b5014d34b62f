/*
 * A map of int keys to int values, taken from Persist under one name with a new empty Hashtable as
 * the default. Reads and writes go to whatever Hashtable instance GetInit returned.
 */
using System.Collections;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Soap;

namespace DrariRio.Util
{
	/// <summary>
	/// SavedIntMap is map of int values that is kept in persistant storage.
	/// </summary>
	public class SavedIntMap
	{
		public SavedIntMap(Persist persist, string name)
		{
			this.persist = persist;

			storage = persist.GetInit(name, new Hashtable()) as Hashtable;
		}

		public int Init(int idx, int defaultValue)
		{
			if (storage.ContainsKey(idx))
			{
				return (int) storage[idx];
			}

			// add to hash
			storage[idx] = defaultValue;
			
			return defaultValue;
		}

		public int Count 
		{
			get
			{
				return storage.Count;
			}
		}

		/// <summary>
		/// A missing key gives false and sets val to 0.
		/// </summary>
		public bool TryGetValue(int key, out int val)
		{
			if (storage.ContainsKey(key))
			{
				val = (int) storage[key];
				return true;
			}
			
			val = 0;
			return false;
		}

		/// <summary>
		/// Reading a missing key unboxes null and throws, so call Init or TryGetValue first.
		/// </summary>
		public int this[int idx]
		{
			get
			{
				return ((int) storage[idx]);
			}
			set
			{
				storage[idx] = value;
			}
		}

		Persist persist;
		Hashtable storage = new Hashtable();
 	}
}
