using System;
using System.Drawing;

namespace DrariRio.Util
{
	/// <summary>
	/// Rectangle setting that loads from Persist on first read and writes back on change. Storage
	/// errors are swallowed, so the default or last value is kept.
	/// </summary>
	public class SavedRectangle
	{
		/// <summary>
		/// SavedRectangle - Saved rectangle value
		/// </summary>
		/// <param name="persist">Persistance object</param>
		/// <param name="defRect">Default rectangle</param>
		/// <param name="name">Storage Key</param>
		public SavedRectangle(Persist persist, Rectangle defRect, string name)
		{
			this.persist = persist;
			this.name = name;

			// Assign default;
			this.rect = defRect;
		}

		/// <summary>
		/// curValue - rectangle
		/// </summary>
		public Rectangle curValue
		{
			get
			{
				if (!bInit) 
				{
					getSaved();
					bInit = true;
				}

				return rect;
			}
			set
			{
				// Before the first read, any assignment is written even if it equals the default.
				if (!bInit || rect != value) 
				{
					rect = value;
					putSaved();
				}
			}
		}

		void getSaved()
		{
			try 
			{
				rect = (Rectangle) persist.GetInit(name, rect);
			}
			catch(Exception)
			{
			}
		}
		void putSaved()
		{
			try
			{
				persist.Set(name, rect);
			}
			catch(Exception)
			{
			}
		}
		Persist persist;
		Rectangle rect;
		bool bInit;
		string name;
	}
}
