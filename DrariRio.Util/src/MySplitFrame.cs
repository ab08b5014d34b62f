using System.Windows.Forms;

namespace DrariRio.Util
{
	/// <summary>
	/// Two panels around a splitter; panel1 is the docked side and panel2 fills the rest.
	/// </summary>
	public class MySplitFrame : UserControl
	{
		public		MySplitFrame(bool bVertical)
		{
			// Must be set before InitializeComponent, which reads it to dock panel1 and the
			// splitter right or bottom.
			this.bVertical = bVertical;
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			Dock = DockStyle.Fill;
		}
		
		public Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		public Panel panel2;
		private System.ComponentModel.Container components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary> 
		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// panel1
			// 
			if (bVertical)
				panel1.Dock = DockStyle.Right;
			else
				panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			panel1.Name = "panel1";
			panel1.TabIndex = 0;
			// 
			// splitter1
			// 
			if (bVertical)
				splitter1.Dock = System.Windows.Forms.DockStyle.Right;
			else
				splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			splitter1.Name = "splitter1";
			splitter1.TabIndex = 1;
			splitter1.TabStop = false;
			// 
			// panel2
			// 
			panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			panel2.Name = "panel2";
			panel2.TabIndex = 2;
			// 
			// MySplitFrame
			// 
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Name = "MySplitFrame";
			this.ResumeLayout(false);
		}
		#endregion
		
		bool bVertical;
	}
}
