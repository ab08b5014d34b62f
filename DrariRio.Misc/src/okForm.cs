/*
 * Shows a caller's control in a modal dialog: a bordered panel that stretches with the window,
 * above OK and Cancel buttons. The constructor builds the layout, docks the control into the panel
 * and turns a double-click on it into closing with OK. Enter and Escape act as OK and Cancel
 * through AcceptButton and CancelButton. Disposal frees the components container before the base
 * form.
 */
namespace DrariRio.Misc {
using System;
using System.Windows.Forms;

public class okForm : System.Windows.Forms.Form {
	private System.Windows.Forms.Panel panel1;
	private System.Windows.Forms.Button button1;
	private System.Windows.Forms.Button button2;
	private System.ComponentModel.Container components = null;

    public okForm(string title, Control control) {
        bool bSucceeded = false;
        try {
            this.InitializeComponent();
            // The hosted control fills the panel, and double-clicking it acts like OK.
            control.Dock = System.Windows.Forms.DockStyle.Fill;
            control.DoubleClick += new EventHandler(this.control_DoubleClick);
            this.panel1.Controls.Add(control);
            // Set the window title
            this.Text = title;

            bSucceeded = true;
        } finally {
            // If setup throws, the half-built form is disposed before the exception leaves the
            // constructor.
            if (bSucceeded == false) {
                base.Dispose(true);
            }
        }
    }

    private void DisposeComponents() {
        if (this.components != null) {
            this.components.Dispose();
        }
    }

	#region Windows Form Designer generated code
	private void InitializeComponent() {
		this.panel1 = new System.Windows.Forms.Panel();
		this.button1 = new System.Windows.Forms.Button();
		this.button2 = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// panel1
		// 
		this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                    | System.Windows.Forms.AnchorStyles.Left) 
                    | System.Windows.Forms.AnchorStyles.Right));
		this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		this.panel1.Location = new System.Drawing.Point(1, 3);
		this.panel1.Name = "panel1";
		this.panel1.Size = new System.Drawing.Size(289, 223);
		this.panel1.TabIndex = 0;
		// 
		// button1
		// 
		this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.button1.AutoSize = true;
		this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.button1.Location = new System.Drawing.Point(82, 237);
		this.button1.Name = "button1";
		this.button1.Size = new System.Drawing.Size(59, 23);
		this.button1.TabIndex = 1;
		this.button1.Text = "OK";
		this.button1.UseVisualStyleBackColor = true;
		// 
		// button2
		// 
		this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.button2.AutoSize = true;
		this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.button2.Location = new System.Drawing.Point(147, 237);
		this.button2.Name = "button2";
		this.button2.Size = new System.Drawing.Size(59, 23);
		this.button2.TabIndex = 2;
		this.button2.Text = "Cancel";
		this.button2.UseVisualStyleBackColor = true;
		// 
		// okForm
		// 
		this.AcceptButton = this.button1;
		this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.CancelButton = this.button2;
		this.ClientSize = new System.Drawing.Size(292, 266);
		this.Controls.Add(this.button2);
		this.Controls.Add(this.button1);
		this.Controls.Add(this.panel1);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "okForm";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion
	private void control_DoubleClick(System.Object sender, 
			 System.EventArgs e) {
		// Setting DialogResult before Close makes ShowDialog return OK.
		DialogResult = System.Windows.Forms.DialogResult.OK;
		Close();
	}
    protected override void Dispose(bool disposing) {
        if (disposing) {
            try {
                this.DisposeComponents();
            } finally {
                // The base form is always disposed, even if disposing the components throws.
                base.Dispose(true);
            }
        } else {
            // When called from the finalizer, only the base form is released, and the components
            // container is left alone.
            base.Dispose(false);
        }
	}
}

}
