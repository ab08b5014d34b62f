/*
 * Toolbar whose contents are built through command methods. Buttons run a fixed command text on
 * click, and combo boxes run their command text followed by the typed text on Enter, both through
 * Main.commander. Its window procedure lets one click on an inactive window both activate it and
 * press the item. It can also hide hover highlighting while the application is in the background.
 */
using System;
using System.Windows.Forms;
using DrariRio.Types;

namespace DrariRio.Util
{
	public class MyToolStrip : ToolStrip, ICommandInfo
	{
		public MyToolStrip(string name)
		{
			this.name = name;
			RenderMode = ToolStripRenderMode.System;
		}
		string name;
		string description="";
		
		////////////////////////////////////////////////////////////
		// Click through on Win XP or later
		////////////////////////////////////////////////////////////

		// Window message parameters.
		internal sealed class WinConst
		{
			internal const uint WM_MOUSEACTIVATE   = 0x0021;
			internal const uint WM_MOUSEMOVE       = 0x0200;
			internal const uint MA_ACTIVATE        = 1;
			internal const uint MA_ACTIVATEANDEAT  = 2;
			internal const uint MA_NOACTIVATE      = 3;
			internal const uint MA_NOACTIVATEANDEAT= 4;
		}

		/// <summary>
		/// Mouse moves are dropped before the base handler sees them, while the activation result
		/// is changed only after the base handler has produced it.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			// catch WM_MOUSEMOVE
			if ((m.Msg == WinConst.WM_MOUSEMOVE) && SuppressHighlighting)
			{
				// if the window isn't in the active app, don't do any highlighting.
				if (!TopLevelControl.ContainsFocus)
					return;
			}

			base.WndProc (ref m);

			// catch WM_MOUSEACTIVATE
			if ((m.Msg == WinConst.WM_MOUSEACTIVATE) && ClickThrough)
			{
				// check for MA_ACTIVATEANDEAT mouse hit result.
				if (m.Result == (IntPtr) WinConst.MA_ACTIVATEANDEAT)
				{
					// change return value to MA_ACTIVATE.
					m.Result = (IntPtr) WinConst.MA_ACTIVATE;
				}
			}
		}
		

		////////////////////////////////////////////////////////////	
		// Commands
		////////////////////////////////////////////////////////////
		
		string ICommandInfo.name
			{
				get
				{
					return name;
				}
			}
		string ICommandInfo.description
			{
				get
				{
					return description;
				}
			}

		/// <summary>
		/// Only the first item whose text matches is changed; if no item matches, nothing happens.
		/// </summary>
		[CommandInfo("Enable a toolbar button")]
		public void EnableItem(string name, bool bEnable)
		{
			foreach (ToolStripItem i in Items)
				if (i.Text == name)
				{
					i.Enabled = bEnable;
					break;
				}
		}
		
		[CommandInfo]
		public void AddSeparator()
			{
				Items.Add(new ToolStripSeparator());
			}
		
		[CommandInfo]
		public void AddButton(string name, string commandText, string toolTipText)
			{
				Items.Add(new MyToolStripButton(name, commandText, toolTipText));
			}
		
		[CommandInfo]
		public void AddTextBox(string commandText, string toolTipText)
			{
				 this.Items.Add(new MyToolStripComboBox(commandText, toolTipText));
			}
		
		[CommandInfo]
		public void AddDropDownList(string commandText, string toolTipText)
			{
				// Builds the same combo-box item as AddTextBox.
				this.Items.Add(new MyToolStripComboBox(commandText, toolTipText));
			}

		public class		MyToolStripButton : ToolStripButton
		{
			public MyToolStripButton(string name, string commandText, string toolTipText)
				:base(name)
				{
					ToolTipText = toolTipText;
					this.commandText = commandText;
				}

			/// <summary>
			/// Runs the command without calling the base handler, so Click subscribers are not
			/// raised.
			/// </summary>
			protected override void OnClick(EventArgs e)
				{
					Main.commander.Execute(commandText);
				}
			
			public string commandText;
		}

		public class			MyToolStripComboBox : ToolStripComboBox
		{
			public MyToolStripComboBox(string commandText, string toolTipText)
				{
					ToolTipText = toolTipText;
					this.commandText = commandText;
				}

			/// <summary>
			/// On Enter, runs commandText with the typed text appended. The text is then moved to
			/// the end of the item list, keeping one copy, and restored, selected and focused.
			/// Other keys go to the base handler.
			/// </summary>
			protected override void OnKeyDown(KeyEventArgs e)
				{
					if (e.KeyCode == Keys.Enter)
					{	// save dropdown list item in dropdown list, suggested text
						Main.commander.Execute(commandText + Text);
						ComboBox c = ComboBox;
						string text = c.Text;
						c.Items.Remove(text);
						c.Items.Add(text);
						c.Text = text;
						c.SelectAll();
						c.Focus();
					}
					else
						base.OnKeyDown(e);
				}

			string commandText;
		}
		
		public bool SuppressHighlighting;
		/// <summary>
		/// Click-through is on by default, and highlight suppression is off.
		/// </summary>
		public bool ClickThrough = true;
	}
}
