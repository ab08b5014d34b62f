/*
 * Hosts arbitrary controls inside status bar panels. AddEx appends a panel and records the control
 * with its panel's one-based position. Each resize, or switching ShowPanels on, moves every
 * recorded control over its panel's rectangle as reported by the native status bar.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using DrariRio.Util;



	
namespace DrariRio
{
	public class StatusBarEx : StatusBar
	{
		public new bool ShowPanels
		{
			get { return base.ShowPanels; }
			set
			{
				base.ShowPanels = value;
				if (value)
				{
					ReSizeControls();
				}
			}
		}

		public void AddEx( Control control, int width )
		{
			StatusBarPanel	panel = new StatusBarPanel();
			panel.Width = width;
			Panels.Add( panel );	

			controls.Add( new ControlItem( control, Panels.Count ) );
			control.Parent = this;
		}



		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);

			ReSizeControls();
		}

		internal unsafe void ReSizeControls()
		{
			Win32.RECT	rc;
			foreach ( ControlItem item in controls )
			{
				// The id minus one gives the zero-based part index whose rectangle the native bar
				// writes into rc.
				Win32.SendMessage( this.Handle, Win32.SB_GETRECT, item.id - 1, (int)( &rc ));
				int d = 2;

				item.control.Left		= rc.left	+ d;
				item.control.Top		= rc.top	+ d;
				item.control.Width		= rc.width()	- 2 * d;
				item.control.Height		= rc.height()	- 2 * d;
				item.control.Visible	= true;
			}
		}



		private ArrayList	controls = new ArrayList();



		protected class ControlItem
		{
			internal Control control;
			internal int	id;
			internal ControlItem( Control _control, int _id )
			{
				control = _control;
				id		= _id;
			}
		}

	}
}
