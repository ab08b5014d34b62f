using System;
using System.Windows.Forms;
using DrariRio.Types;

namespace DrariRio.Viewers
{
	/// <summary>
	/// The CallExplorer's native leak search window, shown modeless over the viewer and closed
	/// with it. Its button asks the profiled program to search every heap for blocks that nothing
	/// points to; the viewer shows the HeapLeak events that come back in its Native Memory tab,
	/// stack trace view and call tree.
	/// </summary>
	public class LeaksForm : Form
	{
		public LeaksForm()
		{
			Text = "Native memory leaks";
			Button buttonSearch = new Button();
			buttonSearch.Text = "Search for native memory leaks";
			buttonSearch.SetBounds(12, 12, 220, 23);
			buttonSearch.Click += new EventHandler(buttonSearch_Click);
			ClientSize = new System.Drawing.Size(244, 47);
			Controls.Add(buttonSearch);
		}

		private void buttonSearch_Click(object sender, EventArgs e)
		{
			Main.commander.Execute("Pipe.Transact Native.HeapLeaks 0");
		}
	}
}
