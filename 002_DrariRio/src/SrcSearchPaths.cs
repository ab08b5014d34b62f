namespace DrariRio
{
	using System;
	using System.Windows.Forms;
	using DrariRio.Util;

	/// <summary>
	/// The folders searched for source files, ';' separated, and whether their subfolders are
	/// searched too.
	/// </summary>
	public class SrcSearchPaths : Form
	{
		public static SavedString	searchPaths			=	new SavedString(Settings.Main, "SrcSearchPaths", "");
		public static SavedInt		enableNestedSearch	=	new SavedInt(Settings.Main, 1, "SrcEnableNestedSearch");

		TextBox		textBoxPaths	=	new TextBox();
		CheckBox	checkBoxNested	=	new CheckBox();

		public SrcSearchPaths()
		{
			Text						=	"Source files search paths";
			ClientSize					=	new System.Drawing.Size(420, 220);
			FormBorderStyle				=	FormBorderStyle.FixedDialog;
			MaximizeBox					=	false;
			MinimizeBox					=	false;

			Label	label				=	new Label();
			label.Text					=	"Folders, one a line:";
			label.SetBounds(10, 10, 400, 16);
			textBoxPaths.Multiline		=	true;
			textBoxPaths.ScrollBars		=	ScrollBars.Both;
			textBoxPaths.SetBounds(10, 28, 400, 120);
			textBoxPaths.Text			=	searchPaths.curValue.Replace(";", "\r\n");
			checkBoxNested.Text			=	"Search subfolders";
			checkBoxNested.SetBounds(10, 154, 200, 20);
			checkBoxNested.Checked		=	(enableNestedSearch.curValue == 1);

			Button	ok					=	new Button();
			ok.Text						=	"OK";
			ok.DialogResult				=	DialogResult.OK;
			ok.SetBounds(254, 186, 75, 23);
			ok.Click					+=	new EventHandler(ok_Click);
			Button	cancel				=	new Button();
			cancel.Text					=	"Cancel";
			cancel.DialogResult			=	DialogResult.Cancel;
			cancel.SetBounds(335, 186, 75, 23);

			Controls.AddRange(new Control[] { label, textBoxPaths, checkBoxNested, ok, cancel });
			AcceptButton				=	ok;
			CancelButton				=	cancel;
		}

		void ok_Click(object sender, EventArgs e)
		{
			string[]	lines			=	textBoxPaths.Text.Split(new string[] { "\r\n", "\n", ";" }, StringSplitOptions.RemoveEmptyEntries);
			searchPaths.curValue		=	String.Join(";", lines);
			enableNestedSearch.curValue	=	checkBoxNested.Checked ? 1 : 0;
		}
	}
}
