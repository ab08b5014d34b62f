/*
 * Adds a "Search subfolders" check box to the path list dialog, in the 30 pixels of extra height,
 * and keeps the folders in SrcSearchPaths and the check box as 1 or 0 in SrcEnableNestedSearch.
 */
namespace DrariRio
{
	using System;
	using System.Windows.Forms;
	using DrariRio.Util;

	/// <summary>
	/// The folders searched for source files, ';' separated, and whether their subfolders are
	/// searched too.
	/// </summary>
	public class SrcSearchPaths : PathListForm
	{
		public static SavedString	searchPaths			=	new SavedString(Settings.Main, "SrcSearchPaths", "");
		public static SavedInt		enableNestedSearch	=	new SavedInt(Settings.Main, 1, "SrcEnableNestedSearch");

		CheckBox	checkBoxNested	=	new CheckBox();

		public SrcSearchPaths()
			: base("Source files search paths", "Folders, one a line:", searchPaths, 30)
		{
			checkBoxNested.Text			=	"Search subfolders";
			checkBoxNested.SetBounds(10, 154, 200, 20);
			// Only 1 shows as checked; any other saved value shows unchecked.
			checkBoxNested.Checked		=	(enableNestedSearch.curValue == 1);
			Controls.Add(checkBoxNested);
		}

		protected override void ok_Click(object sender, EventArgs e)
		{
			// The base stores the paths first; the check box is stored only on OK.
			base.ok_Click(sender, e);
			enableNestedSearch.curValue	=	checkBoxNested.Checked ? 1 : 0;
		}
	}
}
