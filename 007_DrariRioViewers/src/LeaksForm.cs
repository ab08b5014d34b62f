using System.Windows.Forms;

namespace DrariRio.Viewers
{
	/// <summary>
	/// The CallExplorer's native leak search window, shown modeless over the viewer and closed
	/// with it.
	/// </summary>
	public class LeaksForm : Form
	{
		public LeaksForm()
		{
			Text = "Native memory leaks";
		}
	}
}
