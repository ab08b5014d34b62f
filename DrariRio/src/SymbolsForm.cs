using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using DrariRio.Types;
using DrariRio.Misc;

namespace DrariRio
{
	/// <summary>
	/// Picks a function name from the debug info, when there is debug info.
	/// </summary>
	public class SymbolsForm : okForm
	{
		private ListBox list;

		public SymbolsForm() : this(new ListBox())
		{
		}

		private SymbolsForm(ListBox list) : base("Functions", list)
		{
			this.list = list;
			list.Sorted = true;
			if (Main.debugInfo != null)
			{
				StringCollection names = Main.commander.Exec("DebugInfo.GetSymbols") as StringCollection;
				if (names != null)
					foreach (string name in names)
						list.Items.Add(name);
			}
		}

		/// <summary>
		/// The chosen function name, null when none was chosen.
		/// </summary>
		public string result
		{
			get { return list.SelectedItem as string; }
		}
	}
}
