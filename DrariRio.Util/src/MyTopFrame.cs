/*
 * Framed panel with a caption label at the top left, a small "x" button at the top right and an
 * inner panel, anchored on all sides, that holds the content. Text reads and writes the caption,
 * and MyAddControl puts controls into the inner panel rather than into the frame.
 */
using System.Drawing;
using System.Windows.Forms;
using DrariRio.Types;

namespace DrariRio.Util
{
	public class MyTopFrame : Panel
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.Container components = null;

		public			MyTopFrame()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			BorderStyle = BorderStyle.Fixed3D;
		}
		
		public override string Text
		{
			get
			{
				return label1.Text;
			}
			set
			{
				label1.Text = value;
			}
		}
		
		public void MyAddControl(Control c)
		{
			panel1.Controls.Add(c);
		}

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
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// panel1
			// 
			panel1.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right);
			panel1.Location = new Point(4, 16);
			panel1.Name = "panel1";
			panel1.Size = new Size(this.Width - 6, this.Height - 20);
			panel1.TabIndex = 1;
			// 
			// label1
			// 
			label1.Location = new Point(2, 1);
			label1.Size = new Size(88, 16);
			label1.TabIndex = 0;
			label1.Text = "label1";

			button1.Location = new Point(this.Width - 18, 1);			
			button1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			button1.FlatStyle = FlatStyle.Popup;
			button1.Name = "button1";
			button1.Size = new Size(15, 15);
			button1.TabIndex = 2;
			button1.Text = "x";
			this.Controls.Add(this.button1);
			// 
			// MyTopFrame
			// 
			this.Controls.Add(panel1);
			this.Controls.Add(label1);
			this.Name = "MyTopFrame";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
