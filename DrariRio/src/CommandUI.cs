using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;

using DrariRio.Types;
using DrariRio.Util;
using System.Reflection;

namespace DrariRio
{
	/// <summary>
	/// CommandUI provides the main command processor.
	/// </summary>
	[CommandInfo("CommandUI")]
	public class CommandUI : MyTopFrame
	{
		bool bCommandEcho;
		ICommander ic;
		int errors = 0;
		MyToolStrip myToolStrip = new MyToolStrip("CommandUI.ToolStrip");

		MySplitFrame sf_horiz = new MySplitFrame(false);
		MySplitFrame sf = new MySplitFrame(true);
		public RichTextBox results = new RichTextBox();
		ListBox history = new ListBox();
		ComboBox cb = new ComboBox();

		ListView commandListView = new ListView();


		public bool bErrorMessageBox = true;


		/// <summary>
		/// The Constructor
		/// </summary>
		/// <param name="ic">A commander used to be used to hook commands, and then execute them.</param>
		public CommandUI(ICommander ic)
		{
			// Output and error sinks are hooked before this object is registered, so any text a
			// command writes while the form is being built already reaches the results pane.
			this.ic = ic;
			ic.AddOutput(new StringConsumer(WriteNormal));
			ic.AddErrorOutput(new StringConsumer(WriteError));
			// Registering this object makes its CommandInfo-marked methods, such as SaveHistory
			// and Find, callable by name through the commander.
			ic.AddCommandObject(this);
			this.Text = "Commander";


			// Command Split Frame
			MyAddControl(sf_horiz);
			sf_horiz.panel1.Controls.Add(sf);

			MyAddControl(myToolStrip);
			ic.AddCommandObject(myToolStrip);

			// History Window

			history.Dock = System.Windows.Forms.DockStyle.Fill;
			history.BackColor = System.Drawing.SystemColors.Control;
			history.HorizontalScrollbar = true;

			DateTime d = System.DateTime.Now;
			// The history list always starts with this header line, so it is never empty after
			// construction.
			history.Items.Add(string.Format("%History: {0} {1}", d.ToShortDateString(), d.ToLongTimeString()));

			history.MouseClick += new MouseEventHandler(history_MouseClick);
			history.MouseDoubleClick += new MouseEventHandler(history_MouseDoubleClick);


			sf.panel1.Controls.Add(history);

			// Results Window
			results.ReadOnly = true;
			results.WordWrap = false;
			results.Dock = System.Windows.Forms.DockStyle.Fill;
			results.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			results.BackColor = System.Drawing.SystemColors.Control;
			results.AppendText("Welcome to DrariRio 6.0\n");
			sf_horiz.panel2.Controls.Add(results);


			// Command Edit Control 
			cb.Dock = System.Windows.Forms.DockStyle.Bottom;
			cb.KeyDown += new KeyEventHandler(cbKeyDown);

			// Command Edit Control Container ListView.

			commandListView.Dock = System.Windows.Forms.DockStyle.Fill;
			commandListView.BackColor = this.history.BackColor;
			sf.panel2.Controls.Add(commandListView);
			commandListView.MouseClick += new MouseEventHandler(commandlistView_MouseClick);
			commandListView.MouseDoubleClick += new MouseEventHandler(commandlistView_MouseDoubleClick);


			sf.panel2.Controls.Add(cb);
		}

		/// <summary>
		/// Toggle the visibility of the command
		/// </summary>   
		[CommandInfo("", "", "Show/Hide the Command Window")]
		void VisibleT()
		{
			this.Visible = !this.Visible;
		}

		/// <summary>
		/// Load and Replace the help window with commands.
		/// </summary>
		/// <param name="o">Pass yourself to just load your commands.</param>
		[CommandInfo("", "", "Base commands only")]
		void LoadLocalCommandChooser(object o, bool bExtended)
		{
			LoadCommandChooserXX(new object[] { o }, bExtended);
		}

		/// <summary>
		/// Load and Replace the help window with basic Draririo commands.
		/// </summary>
		[CommandInfo("", "", "Base commands only")]
		void LoadCommandChooser()
		{
			LoadCommandChooserXX(ic.CommandObjects.ToArray(), false);
		}

		/// <summary>
		/// Load and Replace the help window will all commands,
		/// including commands to watch variables, create new watches, etc.
		/// </summary>
		[CommandInfo("", "", "Extended commands")]
		void LoadCommandChooserX()
		{
			LoadCommandChooserXX(ic.CommandObjects.ToArray(), true);
		}

		[CommandInfo("", "", "Add the commandInfo for an object ")]
		void AddCommandInfo(object commandObject, bool bExtendedCommands)
		{
			Type type = commandObject.GetType();
			// NonPublic is included because the command methods on this class are private.
			BindingFlags binding = BindingFlags.IgnoreCase |
				   	BindingFlags.Instance |
				   	BindingFlags.Public |
				   	BindingFlags.NonPublic | 
				   	BindingFlags.InvokeMethod;

			// Is there class info?
			CommandInfo ci = Attribute.GetCustomAttribute(type, typeof(CommandInfo), false) as CommandInfo;

			// Try to use the description object, for an extra human readable string, like:
			// " STool"
			if (ci == null)
			{
				ICommandInfo ici = commandObject as ICommandInfo;
				if (ici != null)
				{
					ci = new CommandInfo(ici.name);
				}
			}



			// For every method
			foreach (MethodInfo m in commandObject.GetType().GetMethods(binding))
			{
				CommandInfo mci = Attribute.GetCustomAttribute(m, typeof(CommandInfo), false)  as CommandInfo;


				// for classes, there is no method info, so we need to add an entry
				if(ci == null)
				{
					ci = new CommandInfo(Util.Misc.TrimTypeName(commandObject.GetType().ToString()));
					if(mci == null)
					{
						mci = new CommandInfo(m.Name);
					}
				}

				// check for extended commands
				if (bExtendedCommands && mci == null)
				{
					mci = new CommandInfo(m.Name);
				}

				//  if there is a command info
				if (mci != null)
				{
					string sFullName = m.Name;
					// An empty class name yields a bare method name, e.g. "Clear" rather than
					// "CommandUI.Clear".
					if (ci.name.Length > 0)
					{
						sFullName = string.Format("{0}.{1}", ci.name, m.Name);
					}

					string sClass = ci.name;
					if (sClass == string.Empty)
					{
						sClass = Util.Misc.TrimTypeName(commandObject.GetType().ToString());
					}


					ListViewItem item = new ListViewItem(sClass);
					item.SubItems.Add(sFullName);

					// Write out the arguments
					StringBuilder sb = new StringBuilder();
					foreach (ParameterInfo p in m.GetParameters())
					{
						// Each parameter is followed by ", ", so "string s" is written as "string
						// s, " and the trailing separator is kept.
						sb.Append(string.Format("{0} {1}, ", Util.Misc.TrimTypeName(p.ParameterType.ToString()), p.Name));
					}
					item.SubItems.Add(sb.ToString());

					item.SubItems.Add(mci.description);

					item.SubItems.Add(Util.Misc.TrimTypeName(m.ReturnType.ToString()));

					item.SubItems.Add(mci.usage);

					commandListView.Items.Add(item);

				}
			}
		}

		void LoadCommandChooserXX(object[] commandObjects, bool bExtendedCommands)
		{
			// Clear() removes the columns as well as the items, so they must be added again on
			// every load.
			commandListView.Clear();
			commandListView.FullRowSelect = true;
			commandListView.AllowColumnReorder = true;
			commandListView.View = View.Details;

			commandListView.Columns.Add("Class", 75);
			commandListView.Columns.Add("Command", 150);
			commandListView.Columns.Add("Args", 100);
			commandListView.Columns.Add("Description", 300);
			commandListView.Columns.Add("Return type", 50);
			commandListView.Columns.Add("Usage", 75);

			// Sorting is off while items are added and then switched on, so the list is sorted
			// once at the end instead of on every insert.
			commandListView.Sorting = SortOrder.None;
			foreach (object o in commandObjects)
			{
				AddCommandInfo(o, bExtendedCommands);
			}
			commandListView.Sorting = SortOrder.Ascending;

			commandListView.ListViewItemSorter = new ListViewItemComparer();
			commandListView.Sort();

		}

		/// <summary>
		/// This class provides a sort for the command name.
		/// </summary>
		class ListViewItemComparer : System.Collections.IComparer
		{
			private int col;

			public ListViewItemComparer()
			{
				col = 0;
			}

			/// <summary>
			/// The comparison runs on class text followed by command text, so items group by class
			/// and then by command name.
			/// </summary>
			public int Compare(Object x, Object y)
			{
				ListViewItem lvix = x as ListViewItem;
				ListViewItem lviy = y as ListViewItem;

				return string.Compare(lvix.SubItems[0].Text+lvix.SubItems[1].Text, lviy.SubItems[0].Text + lviy.SubItems[1].Text);
			}
		}

		void AddToHistory(string text, bool bEnsureVisible)
		{
			int n = history.Items.Count;

			// A command is skipped when it matches the last history entry, so repeating a command
			// does not add a duplicate line.
			if (n == 0 || history.Items[n - 1].ToString() != text)
			{
				history.Items.Add(text);
				if (bEnsureVisible)
					history.SelectedIndex = history.Items.Count - 1;
			}
		}

		void cbKeyDown(object sender, KeyEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			if (e.KeyCode == Keys.Return)
			{
				string text = cb.Text;
				// Removing and re-adding the text moves it to the end of the drop-down list, so
				// each command appears there only once.
				cb.Items.Remove(text);
				cb.Items.Add(text);
				cb.Text = text;
				cb.SelectAll();							 
				// The command runs before it is added to history, so a command that fails is still
				// recorded.
				ic.Execute(text);
				AddToHistory(text, true);
				cb.Focus();
			}
			else if (e.KeyCode == Keys.F1)
			{
				string s = ic.Exec("ShowCommandHelp", MainForm.mainForm) as string;
				if (s != null)
				{
					cb.Text = s;
				}
			}
		}

		/// <summary>
		/// Save the history file wit the content of the history window.]
		/// </summary>
		[CommandInfo("", "", "Save the history window to history.txt in the project root directory")]
		void SaveHistory()
		{
			// The file is overwritten on each save, and the history header line is saved along
			// with the commands.
			string fileName = ic.GetVarStr("@SettingDir") + "\\history.txt";
			StreamWriter stream = new StreamWriter(fileName);
			for (int i = 0; i < history.Items.Count; i++)
			{
				stream.WriteLine(history.Items[i].ToString());
			}
			stream.Close();
		}

		/// <summary>
		/// Loads the history file into the history window.]
		/// </summary>
		[CommandInfo("", "", "Load the history window with the content of the file history.txt in the project root directory")]
		void LoadHistory()
		{
			string fileName = ic.GetVarStr("@SettingDir") + "\\history.txt";

			if (File.Exists(fileName))
			{

				StreamReader stream = new StreamReader(fileName);
				string str;
				int i = 0;
				while ((str = stream.ReadLine()) != null)
				{
					// Loaded lines are inserted at the top, in file order, ahead of the current
					// session's entries. Duplicates of existing lines are kept.
					history.Items.Insert(i++, str);
				}
				stream.Close();
			}

		}


		[CommandInfo("", "", "Clear the results windows")]
		void Clear()
		{
			results.Clear();
		}

		[CommandInfo("", "", "Find the string")]
		void Find(string s)
		{
			// The search starts just after the current selection start, at most at the end of the
			// text; if nothing is found, it wraps and searches again from the beginning.
			int index = results.Find(s, Math.Min(results.SelectionStart + 1, results.TextLength), -1, RichTextBoxFinds.None);
			if (index < 0)
			{
				index = results.Find(s);
			}
			if (index >= 0)
			{
				results.Focus();
				results.Select(index, s.Length);
				results.ScrollToCaret();
			}
		}

		public void WriteError(string str)
		{
			// As in WriteNormal, a write from another thread is run on the UI thread.
			if (InvokeRequired)
			{
				Invoke(new WriteDelegate(WriteError), new object[] { str });
				return;
			}
			// Errors are counted even when the message box is turned off.
			errors++;

			results.Focus();
			results.SelectionColor = System.Drawing.Color.Red;
			results.AppendText(str);
			if (bErrorMessageBox)
			{
				DialogResult r = System.Windows.Forms.MessageBox.Show(str, "Commander Error: Click Cancel to disable error messages",
				   MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
				if (r == DialogResult.Cancel)
				{
					// After the user presses Cancel, message boxes stay off for the lifetime of
					// this form, but errors are still written in red.
					bErrorMessageBox = false;
				}
			}
		}

		/// <summary>
		/// To update the display while the command is executing, we need a way call the main thread.
		/// </summary>
		private delegate void WriteDelegate(string sNewMessage);



		/// <summary>
		/// This subroutine writes out the message given.
		/// The single string may have several new-line characters.
		/// </summary>
		public void WriteNormal(string str)
		{
			// if the ui is running on a different thread, we need to execute the command with Invoke.
		
			if (InvokeRequired)
			{
				// Invoke blocks the writing thread until the UI thread has appended the text, so
				// output stays in order.
				Invoke(new WriteDelegate(WriteNormal), new object[] { str });
			}
			else
			{
				results.Focus();
				results.SelectionColor = System.Drawing.Color.Blue;
				results.AppendText(str);
			}
		}

		void history_MouseClick(object sender, EventArgs e)
		{
			// SelectedItem is null when the click falls on no item.
			if (this.history.SelectedItem == null)
				return;
			cb.Text = this.history.SelectedItem.ToString();

			cb.Focus();
		}

		void history_MouseDoubleClick(object sender, EventArgs e)
		{
			if (this.history.SelectedItem == null)
				return;
			string item = this.history.SelectedItem.ToString();

			ic.Execute(item);

			// Save it.
			AddToHistory(item, false);
		}

		void commandlistView_MouseClick(object sender, EventArgs e)
		{
			// Nothing is done when no row is selected.
			if (commandListView.SelectedItems.Count == 0)
				return;
			ListViewItem lvi = commandListView.SelectedItems[0];
			cb.Text = lvi.SubItems[1].Text;
		}

		void commandlistView_MouseDoubleClick(object sender, EventArgs e)
		{
			if (commandListView.SelectedItems.Count == 0)
				return;
			ListViewItem lvi = commandListView.SelectedItems[0];
			string cmd = lvi.SubItems[1].Text;
			ic.Execute(cmd);
			AddToHistory(cmd, true);
		}
	}

	
}
