namespace DrariRio
{
	using System;
	using System.Windows.Forms;
	using DrariRio.Util;

	/// <summary>
	/// The symbol path: symbol servers and folders searched for symbol files, put in the
	/// environment as _NT_SYMBOL_PATH, where the symbol library and profiled programs read it.
	/// </summary>
	public class SymSrvForm : Form
	{
		static SavedString	symbolPath	=	new SavedString(Settings.Main, "SymbolPath", "");

		TextBox		textBoxPath		=	new TextBox();

		public static void SetSymEnvironment()
		{
			if (symbolPath.curValue.Length > 0) {
				Environment.SetEnvironmentVariable("_NT_SYMBOL_PATH", symbolPath.curValue);
			}
		}

		public SymSrvForm()
		{
			Text						=	"Symbol server and search paths";
			ClientSize					=	new System.Drawing.Size(420, 190);
			FormBorderStyle				=	FormBorderStyle.FixedDialog;
			MaximizeBox					=	false;
			MinimizeBox					=	false;

			Label	label				=	new Label();
			label.Text					=	"Symbol servers and folders, one a line (e.g. srv*c:\\symbols*http://server/symbols):";
			label.SetBounds(10, 10, 400, 30);
			textBoxPath.Multiline		=	true;
			textBoxPath.ScrollBars		=	ScrollBars.Both;
			textBoxPath.SetBounds(10, 42, 400, 105);
			textBoxPath.Text			=	symbolPath.curValue.Replace(";", "\r\n");

			Button	ok					=	new Button();
			ok.Text						=	"OK";
			ok.DialogResult				=	DialogResult.OK;
			ok.SetBounds(254, 156, 75, 23);
			ok.Click					+=	new EventHandler(ok_Click);
			Button	cancel				=	new Button();
			cancel.Text					=	"Cancel";
			cancel.DialogResult			=	DialogResult.Cancel;
			cancel.SetBounds(335, 156, 75, 23);

			Controls.AddRange(new Control[] { label, textBoxPath, ok, cancel });
			AcceptButton				=	ok;
			CancelButton				=	cancel;
		}

		void ok_Click(object sender, EventArgs e)
		{
			string[]	lines			=	textBoxPath.Text.Split(new string[] { "\r\n", "\n", ";" }, StringSplitOptions.RemoveEmptyEntries);
			symbolPath.curValue			=	String.Join(";", lines);
			SetSymEnvironment();
		}
	}
}
