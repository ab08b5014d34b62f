/*
 * A string setting kept through Persist under one name. It is loaded lazily the first time it is
 * read, and saved when an assigned value differs from the cached one. Load errors fall back to the
 * default.
 */
using System;
using Microsoft.Win32;

namespace DrariRio.Util
{
	/// <summary>
	/// String that is saved to persistent storage.
	/// </summary>
	public class SavedString
	{
		public SavedString(Persist persist, string name, string defaultValue)
		{
			this.persist = persist;
			this._name = name;
			this._defaultValue = defaultValue;
		}

		private void getSaved()
		{
			try 
			{
				// `as string` gives null when the stored object is not a string.
				_curValue = persist.GetInit(_name, _defaultValue) as string;
			}
			catch(Exception)
			{
				// just in case.
				_curValue = _defaultValue;
			}
		}

		private void putSaved()
		{
			try
			{
				persist.Set(_name, _curValue);
			}
			catch(Exception)
			{
			}
		}

		Persist persist;
		string _name;
		string _curValue;
		string _defaultValue;
		bool bInit;

		public string curValue
		{
			get 
			{
				if (!bInit)
				{
					getSaved();
					bInit = true;
				}

				return _curValue;
			}
			set 
			{
				// Before the first read _curValue is null, so assigning null skips the save and
				// any other value saves.
				if (value != _curValue)
				{
					_curValue = value;
					putSaved();

				}
			}
		} // curValue

		public static implicit operator string(SavedString ss)
		{
			return ss.curValue;
		}
	}
}
