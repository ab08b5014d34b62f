/*
 * Builds a sorted three-column list of every method marked with CommandInfo on the commander's
 * registered command objects, shows it in an okForm, and returns the picked command's name. Each
 * name is prefixed by its object's CommandInfo name and a dot, and the arguments column lists the
 * method's parameter names in angle brackets.
 */
namespace DrariRio
{
	using System;
	using System.Reflection;
	using System.Text;
	using System.Windows.Forms;
	using DrariRio.Misc;
	using DrariRio.Types;

	/// <summary>
	/// F1 in the Commander: lists every command of the registered command objects and returns
	/// the one picked, ready to edit.
	/// </summary>
	[CommandInfo("", "", "Command help")]
	public class CommandHelp
	{
		ICommander ic;

		public CommandHelp(ICommander ic)
		{
			this.ic = ic;
		}

		[CommandInfo("", "<owner form>", "Pick a command from the list of all commands")]
		public string ShowCommandHelp(Form owner)
		{
			ListView	list	=	new ListView();
			list.View			=	View.Details;
			list.FullRowSelect	=	true;
			list.Sorting		=	SortOrder.Ascending;
			list.Columns.Add("Command", 200);
			list.Columns.Add("Args", 150);
			list.Columns.Add("Description", 300);

			foreach (object o in ic.CommandObjects) {
				// The class attribute gives the prefix: CurDirCommands has "CurDir", so its Push
				// is listed as "CurDir.Push"; an empty name, as on this class, lists methods bare.
				CommandInfo	ci	=	Attribute.GetCustomAttribute(o.GetType(), typeof(CommandInfo), false) as CommandInfo;
				string		prefix	=	(ci != null && ci.name.Length > 0) ? ci.name + "." : "";
				// NonPublic is included so that marked private methods are listed too; inherited
				// methods without the attribute are skipped below.
				foreach (MethodInfo m in o.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					CommandInfo	mci	=	Attribute.GetCustomAttribute(m, typeof(CommandInfo), false) as CommandInfo;
					if (mci == null) {
						continue;
					}
					StringBuilder	args	=	new StringBuilder();
					foreach (ParameterInfo p in m.GetParameters()) {
						// Arguments come from the parameter names, not the attribute's text;
						// ShowCommandHelp(Form owner) shows "<owner>".
						args.AppendFormat("<{0}> ", p.Name);
					}
					ListViewItem	item	=	new ListViewItem(prefix + m.Name);
					item.SubItems.Add(args.ToString().Trim());
					item.SubItems.Add(mci.description);
					list.Items.Add(item);
				}
			}

			okForm	f	=	new okForm("Commands", list);
			f.Size		=	new System.Drawing.Size(680, 420);
			// Cancel, or OK with no row selected, returns null.
			if (f.ShowDialog(owner) != DialogResult.OK || list.SelectedItems.Count == 0) {
				return null;
			}
			// The trailing space lets the user type the first argument straight after the name.
			return list.SelectedItems[0].Text + " ";
		}
	}
}
