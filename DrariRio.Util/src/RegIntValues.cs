/*
 * Holds int settings keyed by index and caches them in a Hashtable. Each one is stored in the
 * application registry key under "name.index". Init must run for an index before the indexer uses
 * it, since both accessors cast the cached entry to int. The setter writes to the registry only
 * when the value changes.
 */
using System;
using Microsoft.Win32;
using System.Collections;

namespace DrariRio.Util
{
	/// <summary>
	/// RegIntValues is array of values that stored in the registry.
	/// </summary>
	public class RegIntValues
	{
		private string _name;
		private Hashtable _storage = new Hashtable();

		public RegIntValues(string name)
		{
			_name = name;
		}

		public int Init(int idx, int defaultValue)
		{
			int val = readFromRegistry(idx, defaultValue);
			_storage[idx] = val;
			return val;
		}

		public int this[int idx]
		{
			get
			{
				return (int) _storage[idx];
			}
			set
			{
				if ((int) _storage[idx] != value)
				{
					_storage[idx] = value;
					writeToRegistry(idx, value);
				}
			}
		}

		private int readFromRegistry(int idx, int defaultValue)
		{
			try
			{
				RegistryKey regKey = Globals.GetAppRegistryKey();
				string fullName = String.Format("{0}.{1}", _name, idx);
				object oVal = regKey.GetValue(fullName);
				// A missing entry is written with the default so it exists next time. If anything
				// fails, including a stored value that is not an int, the default is returned.
				if (oVal == null)
				{
					regKey.SetValue(fullName, defaultValue);
					oVal = defaultValue;
				}
				regKey.Close();

				return (int) oVal;
			}
			catch(Exception)
			{
				return defaultValue;
			}	
		}

		private void writeToRegistry(int idx, int newValue)
		{
			try
			{
				RegistryKey regKey = Globals.GetAppRegistryKey();
				string fullName = String.Format("{0}.{1}", _name, idx);
				regKey.SetValue(fullName, newValue);
				regKey.Close();
			}
			catch (Exception) 
			{
			}
		}

	}
}
