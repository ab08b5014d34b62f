/*
 * Collects a project name and an optional exe path. OK is enabled only while the trimmed name is
 * non-empty. Clicking OK creates that directory relative to the current directory, and sets
 * newProjectName and exeFilename only when that succeeds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace DrariRio
{
	/// <summary>
	/// Asks for a new project's name and, optionally, its target exe. OK creates the project
	/// directory in the current directory (the projects path).
	/// </summary>
	public class newProjectForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxExe;
		private System.Windows.Forms.Button buttonPickExe;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public string newProjectName;
		/// <summary>
		/// Null when no exe was given.
		/// </summary>
		public string exeFilename;

		public newProjectForm()
		{
			this.InitializeComponent();
			// Starts disabled because TextChanged has not yet fired for the empty name box.
			this.buttonOK.Enabled = false;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxExe = new System.Windows.Forms.TextBox();
			this.buttonPickExe = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Project name";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(12, 30);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(290, 20);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 60);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(200, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Target exe (optional)";
			// 
			// textBoxExe
			// 
			this.textBoxExe.Location = new System.Drawing.Point(12, 78);
			this.textBoxExe.Name = "textBoxExe";
			this.textBoxExe.Size = new System.Drawing.Size(260, 20);
			this.textBoxExe.TabIndex = 3;
			// 
			// buttonPickExe
			// 
			this.buttonPickExe.Location = new System.Drawing.Point(278, 78);
			this.buttonPickExe.Name = "buttonPickExe";
			this.buttonPickExe.Size = new System.Drawing.Size(24, 20);
			this.buttonPickExe.TabIndex = 4;
			this.buttonPickExe.Text = "...";
			this.buttonPickExe.Click += new System.EventHandler(this.buttonPickExe_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new System.Drawing.Point(146, 112);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(227, 112);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			// 
			// newProjectForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(314, 147);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxExe);
			this.Controls.Add(this.buttonPickExe);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "newProjectForm";
			this.ShowInTaskbar = false;
			this.Text = "New project";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			// A name of only spaces, such as "   ", trims to length 0 and keeps OK disabled.
			this.buttonOK.Enabled = this.textBoxName.Text.Trim().Length > 0;
		}

		private void buttonPickExe_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "(*.exe)|*.exe";
			ofd.RestoreDirectory = true;
			if (ofd.ShowDialog(this) == DialogResult.OK)
				this.textBoxExe.Text = ofd.FileName;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			string name = this.textBoxName.Text.Trim();
			try
			{
				// CreateDirectory does not throw for an existing directory, so an existing project
				// name is accepted.
				Directory.CreateDirectory(name);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "DrariRio Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Returning without setting DialogResult keeps the dialog open so the name can be
				// changed.
				return;
			}
			this.newProjectName = name;
			if (this.textBoxExe.Text.Trim().Length > 0)
				this.exeFilename = this.textBoxExe.Text.Trim();
			this.DialogResult = DialogResult.OK;
		}
	}
}
