namespace DrariRio
{
	using System;
	using DrariRio.Util;

	/// <summary>
	/// The symbol path: symbol servers and folders searched for symbol files, put in the
	/// environment as _NT_SYMBOL_PATH, where the symbol library and profiled programs read it.
	/// </summary>
	public class SymSrvForm : PathListForm
	{
		static SavedString	symbolPath	=	new SavedString(Settings.Main, "SymbolPath", "");

		public static void SetSymEnvironment()
		{
			if (symbolPath.curValue.Length > 0) {
				Environment.SetEnvironmentVariable("_NT_SYMBOL_PATH", symbolPath.curValue);
			}
		}

		public SymSrvForm()
			: base("Symbol server and search paths", "Symbol servers and folders, one a line (e.g. srv*c:\\symbols*http://server/symbols):", symbolPath, 0)
		{
		}

		protected override void ok_Click(object sender, EventArgs e)
		{
			base.ok_Click(sender, e);
			SetSymEnvironment();
		}
	}
}
