/*
 * A Cancel dialog that BusyDialog shows only once long work has gone on for a while, on the same
 * thread as the work. The worker calls IsUpdateTime to create the form lazily and to decide when
 * to refresh it. It calls Update to set the text and pump messages, and IsCancelled to see whether
 * Cancel was clicked. While the form is up, the form that was active is disabled, and Close
 * restores its earlier Enabled state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DrariRio.Misc;

namespace DrariRio.Util
{
	/// <summary>
	/// CancelWorkForm - dialog that lets the user cancel lengthy work.
	/// </summary>
	public class CancelWorkForm : System.Windows.Forms.Form
	{
		// flag for cancelling work
		public bool bCancelled;

		private System.Windows.Forms.Button button1;
		public System.Windows.Forms.TextBox textBox1;
		private System.ComponentModel.Container components;

		// default constructor
		public CancelWorkForm()
		{
			// Required for designer support.
			InitializeComponent();
		}

		// form disposing
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(120, 96);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 24);
			this.button1.TabIndex = 1;
			this.button1.Text = "Cancel";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(8, 8);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(304, 80);
			this.textBox1.TabIndex = 2;
			this.textBox1.Text = "textBox1";
			// 
			// CancelWorkForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(322, 160);
			this.ControlBox = false;
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CancelWorkForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "CancelWork";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Only sets the flag; the form stays open until the worker sees it through
		/// BusyDialog.IsCancelled and calls Close.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			bCancelled = true;
		}
	}

	/// <summary>
	/// BusyDialog wraps CancelWork, and performs destruction of the form when scope
	/// of busy dialog is exited. (Out of the function)
	/// </summary>
	public class BusyDialog
	{
		DateTime startTime;
		CancelWorkForm form;
		DialogResult result;
		Form activeForm;
		bool activeFormEnabled;
		string title;

		CPU_time cpuTime = new CPU_time();

		public BusyDialog(string aTitle)
		{
			title = aTitle;
			startTime = DateTime.Now;
		}

		/// <summary>
		/// Returns false and creates nothing while cpuTime.elapsedTime() is under one second. The
		/// call that creates the form returns true, and later calls return whatever
		/// cpuTime.expiredTime(.5f) reports.
		/// </summary>
		public bool IsUpdateTime()
		{
			// At first, we don't want to create form, since it flickers.
			// So only create after 1 sec has elapsed.
			if (form == null)
			{
				if ( cpuTime.elapsedTime() < 1.0)
					return false;

				form = new CancelWorkForm();
				form.TopLevel = true;
				form.TopMost = true;
 
				// The form opens at the mouse pointer; StartPosition Manual makes Location take
				// effect.
				form.Location = Control.MousePosition;

				form.StartPosition = FormStartPosition.Manual;
				
				// The active form and its Enabled state are saved so Close can restore them;
				// disabling it blocks input to it while the work runs.
				activeForm = Form.ActiveForm;
				if (activeForm != null)
				{
					activeFormEnabled = activeForm.Enabled;
					activeForm.Enabled = false;
				}
				
				form.Visible = true;
				form.Text =  title;

				return true;
			}

			return cpuTime.expiredTime(.5f);
		}

		public bool IsCancelled()
		{
			if (form == null) return false;
			return form.bCancelled;
		}

		public void Update(string text)
		{
			if (form != null)
			{
				if (text != null)
					form.textBox1.Text = text;

				// DoEvents handles pending messages, including the Cancel click, so bCancelled can
				// change while the caller's loop runs.
				Application.DoEvents();
			}
		}

		public void Close()
		{
			if (form != null)
			{
				form.Close();
				if (activeForm != null)
					activeForm.Enabled = activeFormEnabled;
				// With form cleared, a second Close does nothing and IsCancelled returns false.
				form = null;
			}
		}

	}
}
