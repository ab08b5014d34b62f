/*
 * An int setting kept through Persist under one name and loaded lazily the first time curValue is
 * read. Until then val holds the constructor default, which is also the fallback given to GetInit.
 * Load and save errors are ignored, so the in-memory value stays.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using Microsoft.Win32;

namespace DrariRio.Util
{
	/// <summary>
	/// Integer that is saved to persistent storage.
	/// </summary>
	public class SavedInt
	{
		public static implicit operator int(SavedInt SavedInt)
		{
			return SavedInt.curValue;
		}

		public static implicit operator uint(SavedInt SavedInt)
		{
			return (uint) SavedInt.curValue;
		}

		public static implicit operator bool(SavedInt SavedInt)
		{
			return SavedInt.curValue != 0;
		}

		public SavedInt(Persist persist, int defaultValue, string name)
		{
			this.persist = persist;
			val= defaultValue;
			this.name = name;
		}

		void getSaved()
		{
			try 
			{
				val = (int) persist.GetInit(name, val);
			}
			catch(Exception)
			{
			}
		}
		
		void putSaved()
		{
			try
			{
				persist.Set(name, val);
			}
			catch(Exception)
			{
			}
		}
		
		Persist persist;
		string name;
		int val;
		bool bInit;

		public int curValue 
		{
			get
			{
				if (!bInit) 
				{
					getSaved();
				}

				bInit = true;
				return val;
			}
			set
			{
				// The setter leaves bInit unset, so before the first read every assignment saves.
				// After the first read, only changed values are saved.
				if (!bInit || value != val) 
				{
					val = value;
					putSaved();
				}
			}
		} // curValue
	}
}
