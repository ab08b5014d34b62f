/*
 * A string setting in the application registry key under one name. It is read once in the
 * constructor and written back when changed. A missing entry is created with the default, and any
 * read error leaves the default in use. The implicit conversion lets the object be used where a
 * string is expected.
 */
using System;
using Microsoft.Win32;

namespace DrariRio.Util
{
	/// <summary>
	/// String that is saved to registry.
	/// </summary>
	public class RegString
	{
		public RegString(string name, string defaultValue)
		{
			_name = name;
			_defaultValue = defaultValue;
			readFromRegistry();
		}

		private void readFromRegistry()
		{
			RegistryKey regKey = null;
			try
			{
				regKey = Globals.GetAppRegistryKey();

				// Now read value, create key if no entry exists
				_curValue = _defaultValue;
				object oVal;
				oVal = regKey.GetValue(_name);
				if (oVal == null)
				{
					regKey.SetValue(_name, _defaultValue);
				}
				else
				{
					_curValue = (string) oVal;
				}
			}
			catch (Exception)
			{
				_curValue = _defaultValue;
			}
			finally
			{
				// finally closes the key whether the read succeeded or threw.
				if (regKey != null)
					regKey.Close();
			}
		}

		private void writeToRegistry()
		{
			try
			{
				RegistryKey regKey = Globals.GetAppRegistryKey();
				regKey.SetValue(_name, _curValue);
				regKey.Close();
			}
			catch(Exception)
			{
			}
		}

		private string _name;
		private string _curValue;
		private string _defaultValue;
		private bool _bDirty;

		public string curValue
		{
			get
			{
				return _curValue;
			}
			set 
			{
				// _bDirty is never cleared, so after the first real change every assignment writes
				// to the registry, even one that changes nothing.
				if (value != _curValue)
				{
					_curValue = value;
					_bDirty = true;
				}

				if (_bDirty)
				{
					writeToRegistry();
				}
			}
		} // curValue

		public static implicit operator string(RegString reg)
		{
			return reg.curValue;
		}
	}
}
