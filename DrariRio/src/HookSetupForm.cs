/*
 * A fixed dialog edits the managed hook criteria as the lines of a multiline box, and the default
 * hook safety from 0 to 10. The constructor fills the box and remembers its text; OK writes the
 * safety straight into its SavedInt and builds a new criteria collection only when that text
 * changed, so a caller can tell untouched criteria (null output) from edited ones.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using DrariRio.Util;

namespace DrariRio
{
	/// <summary>
	/// Edits the managed hook criteria, a line each, and the default hook safety.
	/// </summary>
	public class HookSetupForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxCriteria;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown ncHookSafety;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		private string criteriaInput;
		private SavedInt defaultHookSafety;

		/// <summary>
		/// The edited criteria after OK, null when they were left as they came.
		/// </summary>
		public StringCollection managedHookCriteriaOutput;

		public HookSetupForm(StringCollection managedHookCriteria, SavedInt defaultHookSafety)
		{
			this.InitializeComponent();
			this.defaultHookSafety = defaultHookSafety;
			if (managedHookCriteria != null)
			{
				string[] lines = new string[managedHookCriteria.Count];
				managedHookCriteria.CopyTo(lines, 0);
				this.textBoxCriteria.Lines = lines;
			}
			// Text is compared, not lines: adding a line and deleting it again leaves the text
			// equal, so the output stays null.
			criteriaInput = this.textBoxCriteria.Text;
			// The control's range is 0 to 10, so a saved value outside it makes this assignment
			// throw.
			this.ncHookSafety.Value = defaultHookSafety.curValue;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxCriteria = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ncHookSafety = new System.Windows.Forms.NumericUpDown();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.ncHookSafety)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(300, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Managed hook criteria, one a line";
			// 
			// textBoxCriteria
			// 
			this.textBoxCriteria.Location = new System.Drawing.Point(12, 28);
			this.textBoxCriteria.Multiline = true;
			this.textBoxCriteria.Name = "textBoxCriteria";
			this.textBoxCriteria.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxCriteria.Size = new System.Drawing.Size(330, 160);
			this.textBoxCriteria.TabIndex = 1;
			this.textBoxCriteria.WordWrap = false;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 198);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Default hook safety";
			// 
			// ncHookSafety
			// 
			this.ncHookSafety.Location = new System.Drawing.Point(138, 196);
			this.ncHookSafety.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.ncHookSafety.Name = "ncHookSafety";
			this.ncHookSafety.Size = new System.Drawing.Size(48, 20);
			this.ncHookSafety.TabIndex = 3;
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(186, 228);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(267, 228);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			// 
			// HookSetupForm
			// 
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(354, 263);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxCriteria);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.ncHookSafety);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HookSetupForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Hooks";
			((System.ComponentModel.ISupportInitialize)(this.ncHookSafety)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// The safety is saved on every OK, changed criteria or not; Cancel saves nothing.
			defaultHookSafety.curValue = (int)this.ncHookSafety.Value;
			if (this.textBoxCriteria.Text != criteriaInput)
			{
				managedHookCriteriaOutput = new StringCollection();
				managedHookCriteriaOutput.AddRange(this.textBoxCriteria.Lines);
			}
			this.DialogResult = DialogResult.OK;
		}
	}
}
