/*
 * Settings backed by the registry. RegInt reads one int from the application registry key at
 * construction and writes it back when it changes. RegRectangle is built from four RegInts named
 * name.X, name.Y, name.Width and name.Height, and keeps its own Rectangle so reads come from
 * memory. Implicit conversions let a RegInt be used as an int, uint or bool.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Xml.Serialization;
using DrariRio.Misc;

namespace DrariRio.Util
{
	/// <summary>
	/// RegRectangle - saved rectangle
	/// </summary>
	public class RegRectangle
	{
		/// <summary>
		/// RegRectangle - Construct saved rectangle from defaults, useing name as storage key
		/// </summary>
		/// <param name="defRectangle"></param>
		/// <param name="name"></param>
		public RegRectangle(System.Drawing.Rectangle defRectangle, string name)
		{
			regX		= new RegInt(defRectangle.X, name + ".X");
			regY		= new RegInt(defRectangle.Y, name + ".Y");
			regWidth	= new RegInt(defRectangle.Width, name + ".Width");
			regHeight	= new RegInt(defRectangle.Height, name + ".Height");
			// regX is passed through the implicit int conversion, which is the same as
			// regX.curValue.
			rect		= new Rectangle(regX, regY.curValue, regWidth.curValue, regHeight.curValue);
		}

		/// <summary>
		/// curValue - rect (saves each access to sub-fields)
		/// </summary>
		public System.Drawing.Rectangle curValue
		{
			get
			{
				return rect;
			}
			// Each part's setter writes only when that part changes, or once that part is already
			// dirty.
			set
			{
				rect = value;

				regX.curValue		= rect.X;
				regY.curValue		= rect.Y;
				regWidth.curValue	= rect.Width;
				regHeight.curValue	= rect.Height;
			}
		}

		private RegInt		regX;
		private RegInt		regY;
		private RegInt		regWidth;
		private RegInt		regHeight;
		private Rectangle	rect;
	}

	/// <summary>
	/// RegInt - loads/saves int from registry
	/// </summary>
	public class RegInt
	{
		/// <summary>
		/// Options 
		/// </summary>
		public enum Options
		{
			bRoot = 1,		// store in app hive
			bImmediate = 2	// Does not cache value in memory
		};

		public static implicit operator int(RegInt regInt)
		{
			return regInt.curValue;
		}

		public static implicit operator uint(RegInt regInt)
		{
			// This is an unchecked cast by default, so -1 becomes 4294967295.
			return (uint) regInt.curValue;
		}

		public static implicit operator bool(RegInt regInt)
		{
			return regInt.curValue != 0;
		}


		private void readFromRegistry()
		{
			RegistryKey regKey = null;
			try
			{
				regKey = Globals.GetAppRegistryKey();

				_curValue = _defaultValue;

				// read int, create key if no entry exists
				object oVal;
				oVal = regKey.GetValue(_name);
				if (oVal == null)
				{
					regKey.SetValue(_name, _defaultValue);
				}
				else
				{
					// If the stored value is not an int, the cast throws and the catch keeps the
					// default.
					_curValue = (int) oVal;
				}
			}
			catch (Exception)
			{
				_curValue = _defaultValue;
			}
			finally
			{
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
		private int _curValue;
		private int _defaultValue;
		private bool _bDirty;

		public RegInt(int defaultValue, string name)
		{
			_defaultValue = defaultValue;
			_name = name;
			readFromRegistry();
		}

		/// <summary>
		/// A write-only form of the curValue setter with the same dirty-flag rule.
		/// </summary>
		public int Save
		{
			set
			{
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
		}

		public int curValue
		{
			get 
			{
				return _curValue;
			}

			set 
			{
				if (value != _curValue)
				{
					_curValue = value;
					_bDirty = true;
				}

				// Once _bDirty is set it stays set, so every later assignment writes, changed or
				// not.
				if (_bDirty)
				{
					writeToRegistry();
				}

			}
		}

		/// <summary>
		/// true is stored as 1, and any nonzero value reads as true.
		/// </summary>
		public bool Bool 
		{
			get 
			{
				return curValue != 0;
			}
			set 
			{
				if (value)
					curValue = 1;
				else
					curValue = 0;
			}
		}
	} // class RegInt
}
