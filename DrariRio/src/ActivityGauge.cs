/*
 * Draws a vertical bar whose lime fill height grows with Value against Maximum on a log scale,
 * over a dark green background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


	
namespace DrariRio
{
	public class ActivityGauge : UserControl
	{
		public int Maximum = 0;
		public int Value = 0;

		private double calcRatio()
		{
			// Example: Value 90 and Maximum 990 give log10(100)/log10(1000) = 2/3 of the height.
			if ( Maximum == 0 || Value == 0 ) return 0.0;

			double logValue   = Math.Log10( Value + 10 );
			double logMaximum = Math.Log10( Maximum + 10 );
			return logValue / logMaximum;
		}

		protected override void OnPaint(PaintEventArgs pea)
		{
			Graphics	g	= pea.Graphics;
			Rectangle	r	= ClientRectangle;

			g.FillRectangle( Brushes.DarkGreen, r );
			r.Height	= (int)( ( r.Height - 1) * calcRatio() );
			r.Y			= ClientRectangle.Bottom - r.Height;
			r.X			+= 1;
			r.Width		-= 2;
			g.FillRectangle( Brushes.LimeGreen, r );
		}

	}
}
