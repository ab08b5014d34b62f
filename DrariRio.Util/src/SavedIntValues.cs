/*
 * Holds int settings keyed by index and caches them in a Dictionary. Each one is kept through
 * Persist under "name.index". Init loads an index, or falls back to its default, and must come
 * before the indexer, since the indexer throws KeyNotFoundException for any index not yet loaded.
 * The setter writes to Persist only on change.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace DrariRio.Util
{
	/// <summary>
	/// SavedIntValues is array of values that stored in persistant storage.
	/// </summary>
	public class SavedIntValues
	{
		public SavedIntValues(Persist persist, string name)
		{
			this.persist = persist;
			this.name = name;
		}

		public int Init(int idx, int defaultValue)
		{
			int val = getSaved(idx, defaultValue);
			storage[idx] = val;
			return val;
		}

		public bool TryGetValue(int idx, out int v)
		{
			return storage.TryGetValue(idx, out v);
		}

		public int this[int idx]
		{
			get
			{
				return storage[idx];
			}
			set
			{
				if (storage[idx] != value) 
				{
					storage[idx] = value;
					putSaved(idx, value);
				}
			}
		}

		private int getSaved(int idx, int defaultValue)
		{
			try
			{
				// Example: name "col" with idx 3 gives the key "col.3".
				string full = string.Format("{0}.{1}", name, idx);

				object val = persist.GetInit(full, defaultValue);
				return (int) val;
			}				
			catch(Exception)
			{
				return defaultValue;
			}	
		}

		private void putSaved(int idx, int newValue)
		{
			try
			{
				string full = string.Format("{0}.{1}", name, idx);
				persist.Set(full, newValue);
			}
			catch (Exception) 
			{
			}
		}

		private Persist persist;
		private Dictionary<int, int> storage = new Dictionary<int,int>();
		private string name;
	}
}
