namespace DrariRio
{
	using System;
	using System.Windows.Forms;
	using DrariRio.Util;

	/// <summary>
	/// A dialog editing a ';' separated list of paths kept in a setting, one path a line; OK stores
	/// it. extraHeight leaves room under the list for a form's own controls, from y = 154.
	/// </summary>
	public class PathListForm : Form
	{
		SavedString		paths;
		TextBox			textBoxPaths	=	new TextBox();

		public PathListForm(string title, string labelText, SavedString paths, int extraHeight)
		{
			this.paths					=	paths;
			Text						=	title;
			ClientSize					=	new System.Drawing.Size(420, 190 + extraHeight);
			FormBorderStyle				=	FormBorderStyle.FixedDialog;
			MaximizeBox					=	false;
			MinimizeBox					=	false;

			Label	label				=	new Label();
			label.Text					=	labelText;
			label.SetBounds(10, 10, 400, 30);
			textBoxPaths.Multiline		=	true;
			textBoxPaths.ScrollBars		=	ScrollBars.Both;
			textBoxPaths.SetBounds(10, 42, 400, 105);
			textBoxPaths.Text			=	paths.curValue.Replace(";", "\r\n");

			Button	ok					=	new Button();
			ok.Text						=	"OK";
			ok.DialogResult				=	DialogResult.OK;
			ok.SetBounds(254, 156 + extraHeight, 75, 23);
			ok.Click					+=	new EventHandler(ok_Click);
			Button	cancel				=	new Button();
			cancel.Text					=	"Cancel";
			cancel.DialogResult			=	DialogResult.Cancel;
			cancel.SetBounds(335, 156 + extraHeight, 75, 23);

			Controls.AddRange(new Control[] { label, textBoxPaths, ok, cancel });
			AcceptButton				=	ok;
			CancelButton				=	cancel;
		}

		protected virtual void ok_Click(object sender, EventArgs e)
		{
			string[]	lines			=	textBoxPaths.Text.Split(new string[] { "\r\n", "\n", ";" }, StringSplitOptions.RemoveEmptyEntries);
			paths.curValue				=	String.Join(";", lines);
		}
	}
}
