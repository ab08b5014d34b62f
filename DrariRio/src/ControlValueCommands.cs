using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DrariRio.Types;

namespace DrariRio
{
	/// <summary>
	/// A page's input controls as interpreter variables and back. A control's variable is named
	/// after the nearest TabPage text, the GroupBox texts below it, then its AccessibleName (else
	/// its Text), then a checked-list item's text, spaces as underscores; for example
	/// "@Native.Resource_tracking.Track.Kernel32_Heap". Check boxes, radio buttons and checked-list
	/// items hold "True" or "False", a DropDownList combo box its selected index, a numeric its
	/// value, a multiline text box a StringCollection of its lines, the others their text. A text
	/// box without an AccessibleName is not an input: its Text is content, not a name.
	/// </summary>
	[CommandInfo("", "", "Page control values as variables")]
	public class ControlValueCommands
	{
		private ICommander commander;

		public ControlValueCommands(ICommander commander)
		{
			this.commander = commander;
		}

		/// <summary>
		/// Sets the variable of every input control. With a file, the values are also written to
		/// it as interpreter commands, so running the file sets the same variables again. A
		/// StringCollection goes to a file of its own beside it, read back with
		/// StringCollection.Read.
		/// </summary>
		[CommandInfo("", "<controls> <file or null>", "Set a variable from each input control, and write them to the file as commands")]
		public void WriteControlValues(Control.ControlCollection controls, string file)
		{
			StringBuilder commands = new StringBuilder();
			WriteValues(controls, file, commands);
			if (file != null)
				File.WriteAllText(file, commands.ToString());
		}

		[CommandInfo("", "<controls>", "Set each input control from its variable, when there is one")]
		public void ReadControlValues(Control.ControlCollection controls)
		{
			foreach (Control c in controls)
			{
				string name = VarName(c);
				CheckedListBox clb = c as CheckedListBox;
				if (clb != null)
				{
					for (int i = 0; i < clb.Items.Count; i++)
					{
						object val = commander.GetVar(ItemName(name, clb.Items[i]));
						if (val != null)
							clb.SetItemChecked(i, val.ToString() == "True");
					}
				}
				else if (IsInput(c))
				{
					object val = commander.GetVar(name);
					if (val != null)
						SetValue(c, val);
				}
				else
					ReadControlValues(c.Controls);
			}
		}

		private void WriteValues(Control.ControlCollection controls, string file, StringBuilder commands)
		{
			foreach (Control c in controls)
			{
				string name = VarName(c);
				CheckedListBox clb = c as CheckedListBox;
				if (clb != null)
				{
					for (int i = 0; i < clb.Items.Count; i++)
						SetVar(ItemName(name, clb.Items[i]), clb.GetItemChecked(i).ToString(), file, commands);
				}
				else if (IsInput(c))
					SetVar(name, GetValue(c), file, commands);
				else
					WriteValues(c.Controls, file, commands);
			}
		}

		/// <summary>
		/// A value starting with a quote is taken as it stands by the interpreter, so every value
		/// line is written "@name = "value" (no closing quote).
		/// </summary>
		private void SetVar(string name, object val, string file, StringBuilder commands)
		{
			commander.SetVar(name, val);
			if (file == null)
				return;
			StringCollection lines = val as StringCollection;
			if (lines != null)
			{
				// initSetup.txt keeps @Custom.Commands in initSetup.Custom.Commands.txt
				string linesFile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + name.Replace('@', '.') + ".txt");
				StringCollectionCommands.WriteToFile(lines, linesFile);
				commands.AppendFormat("{0} = StringCollection.Read \"{1}\"\r\n", name, linesFile);
			}
			else
				commands.AppendFormat("{0} = \"{1}\r\n", name, val);
		}

		private static bool IsInput(Control c)
		{
			if (c is TextBoxBase)
				return c.AccessibleName != null && c.AccessibleName.Length > 0;
			return c is CheckBox || c is RadioButton || c is ComboBox || c is NumericUpDown;
		}

		private static object GetValue(Control c)
		{
			if (c is CheckBox)
				return ((CheckBox)c).Checked.ToString();
			if (c is RadioButton)
				return ((RadioButton)c).Checked.ToString();
			if (c is NumericUpDown)
				return ((NumericUpDown)c).Value.ToString();
			ComboBox cb = c as ComboBox;
			if (cb != null && cb.DropDownStyle == ComboBoxStyle.DropDownList)
				return cb.SelectedIndex.ToString();
			TextBox tb = c as TextBox;
			if (tb != null && tb.Multiline)
			{
				StringCollection lines = new StringCollection();
				lines.AddRange(tb.Lines);
				return lines;
			}
			return c.Text;
		}

		private static void SetValue(Control c, object val)
		{
			string s = val.ToString();
			ComboBox cb = c as ComboBox;
			StringCollection lines = val as StringCollection;
			if (c is CheckBox)
				((CheckBox)c).Checked = s == "True";
			else if (c is RadioButton)
				((RadioButton)c).Checked = s == "True";
			else if (c is NumericUpDown)
				((NumericUpDown)c).Value = Decimal.Parse(s);
			else if (cb != null && cb.DropDownStyle == ComboBoxStyle.DropDownList)
				cb.SelectedIndex = Int32.Parse(s);
			else if (lines != null)
			{
				string[] a = new string[lines.Count];
				lines.CopyTo(a, 0);
				((TextBoxBase)c).Lines = a;
			}
			else
				c.Text = s;
		}

		private static string VarName(Control c)
		{
			string name = c.AccessibleName;
			if (name == null || name.Length == 0)
				name = c.Text;
			for (Control p = c.Parent; p != null; p = p.Parent)
			{
				if (p is GroupBox)
					name = p.Text + "." + name;
				else if (p is TabPage)
				{
					name = p.Text + "." + name;
					break;
				}
			}
			return "@" + name.Replace(' ', '_');
		}

		private static string ItemName(string name, object item)
		{
			return name + "." + item.ToString().Replace(' ', '_');
		}
	}
}
