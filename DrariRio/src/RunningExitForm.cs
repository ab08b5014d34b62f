/*
 * Offers a fixed dialog for ending the profiled application, and on OK sends the chosen command
 * through the shared commander's "Pipe.Transact". InitializeComponent builds the controls, and the
 * combo box items match the command array in buttonOK_Click by index. Cancel has no handler and
 * only sets the dialog result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DrariRio.Types;
namespace DrariRio
{
   /// <summary>
   /// Dialog offering the ways to end the profiled application.
   /// </summary>
   public class RunningExitForm : System.Windows.Forms.Form
   {
      private System.Windows.Forms.RichTextBox richTextBox1;
      private System.Windows.Forms.Button buttonOK;
      private System.Windows.Forms.Button button2;
      /// <summary>
      /// Uses DropDownList style, so free text can't be typed and the index stays between -1 and 2.
      /// </summary>
      private System.Windows.Forms.ComboBox ExitOptionsComboBox;
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      public RunningExitForm()
      {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();
      }

      private void buttonOK_Click(object sender, System.EventArgs e)
      {
         // The option chosen in the combo box picks the command, ExitProcess when none is chosen.
         ICommander ic = Main.commander;
         // Order must match the combo box items: index 1 sends "TerminateProcess 0", index 2
         // detaches; reordering either list alone breaks the mapping.
         string[] commands = { "ExitProcess", "TerminateProcess 0", "DetachDrariRio" };

         // A SelectedIndex of -1 becomes 0 here.
         ic.Exec("Pipe.Transact", commands[Math.Max(0, ExitOptionsComboBox.SelectedIndex)]);
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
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


      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunningExitForm));
         this.richTextBox1 = new System.Windows.Forms.RichTextBox();
         this.buttonOK = new System.Windows.Forms.Button();
         this.button2 = new System.Windows.Forms.Button();
         this.ExitOptionsComboBox = new System.Windows.Forms.ComboBox();
         this.SuspendLayout();
         // 
         // richTextBox1
         // 
         this.richTextBox1.Location = new System.Drawing.Point(13, 16);
         this.richTextBox1.Name = "richTextBox1";
         this.richTextBox1.ReadOnly = true;
         this.richTextBox1.Size = new System.Drawing.Size(267, 144);
         this.richTextBox1.TabIndex = 0;
         this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
         // 
         // buttonOK
         // 
         this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonOK.Location = new System.Drawing.Point(67, 215);
         this.buttonOK.Name = "buttonOK";
         this.buttonOK.Size = new System.Drawing.Size(71, 25);
         this.buttonOK.TabIndex = 1;
         this.buttonOK.Text = "OK";
         this.buttonOK.UseVisualStyleBackColor = true;
         this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
         // 
         // button2
         // 
         this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.button2.Location = new System.Drawing.Point(144, 215);
         this.button2.Name = "button2";
         this.button2.Size = new System.Drawing.Size(70, 25);
         this.button2.TabIndex = 2;
         this.button2.Text = "Cancel";
         this.button2.UseVisualStyleBackColor = true;
         // 
         // ExitOptionsComboBox
         // 
         this.ExitOptionsComboBox.AccessibleName = "ExitOptions";
         this.ExitOptionsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.ExitOptionsComboBox.DropDownWidth = 400;
         this.ExitOptionsComboBox.FormattingEnabled = true;
         this.ExitOptionsComboBox.Items.AddRange(new object[] {
            "Force the profiled app to exit using ExitProcess",
            "Force the profiled app to exit using TerminateProcess",
            "Detach from the profiled app allowing it to keep running"});
         this.ExitOptionsComboBox.Location = new System.Drawing.Point(13, 175);
         this.ExitOptionsComboBox.Name = "ExitOptionsComboBox";
         this.ExitOptionsComboBox.Size = new System.Drawing.Size(269, 21);
         this.ExitOptionsComboBox.TabIndex = 12;
         // 
         // RunningExitForm
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(292, 266);
         this.ControlBox = false;
         this.Controls.Add(this.ExitOptionsComboBox);
         this.Controls.Add(this.button2);
         this.Controls.Add(this.buttonOK);
         this.Controls.Add(this.richTextBox1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "RunningExitForm";
         this.ShowInTaskbar = false;
         this.Text = "Exit Target Options";
         this.ResumeLayout(false);

      }
      #endregion
   }
}
