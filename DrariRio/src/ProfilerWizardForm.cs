/*
 * Drives a profiling session through a six-page wizard: Open, Target, Setup, Running, Stop and
 * Close. Every transition is issued as a "ProfilingController.*" command through the shared
 * ICommander, so buttons, the tool strip and scripts all share one path. That path is
 * CanLeaveState*, then LeaveState* (which saves the page's controls to init<Page>.txt), then the
 * tab change, then EnterState* (which replays that script into the controls). Control values live
 * as commander variables, and most of the profiling work reads those variables rather than the
 * controls. Entering Running creates the shared buffers, launches or attaches to the target, opens
 * the pipe and prepares hooks. RunResume then sends the tracking setup and resumes the target.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Collections.Specialized;
using DrariRio.Types;
using DrariRio.Util;
using DrariRio.Commander;
using DrariRio.Misc;

namespace DrariRio
{
	/// <summary>
	/// The attribute's "ProfilingController" name is the prefix under which the methods marked with
	/// CommandInfo are reached, as in the "ProfilingController.NextTabPage" calls made by the
	/// buttons.
	/// </summary>
	[CommandInfo("ProfilingController", "", "")]
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	public class ProfilerWizardForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonPrev;
		private System.Windows.Forms.ListBox listBoxProjects;
		private System.Windows.Forms.TextBox textBox_ProjectName;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxInitialDir;
		private System.Windows.Forms.TextBox textBoxAppName;
		private System.Windows.Forms.TextBox textBoxArgs;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabControl tabControl2;
		private System.Windows.Forms.TabPage tpNative;
		private System.Windows.Forms.CheckedListBox checkedListBox_Native;
		private System.Windows.Forms.TabPage tpViewers;
		private System.Windows.Forms.CheckedListBox checkedListBox3;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonPickApp;
		private System.Windows.Forms.Button buttonPickDir;
		private System.Windows.Forms.GroupBox gbFunctionCalls;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.RadioButton radioButton_TerminateProcess;
		private System.Windows.Forms.RadioButton radioButton_ExitProcess;
		private System.Windows.Forms.RadioButton radioButton_Detach;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox suspendBeforeRunning_checkBox;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.TabPage tpCustom;
		private System.Windows.Forms.Button buttonSymbols;
		/// <summary>
		/// Every action in the wizard goes through this object: running script commands, reading
		/// and writing variables, and talking to the target over the pipe.
		/// </summary>
		private ICommander commander;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button buttonResume;
		private System.Windows.Forms.TabPage tpManaged;
		private System.Windows.Forms.CheckedListBox checkedListBox_Managed;
		private System.Windows.Forms.TextBox textBox_CustomCommands;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.GroupBox FastBuffer;
		private System.Windows.Forms.ComboBox fastBufferModeCB;
		private System.Windows.Forms.NumericUpDown FastBufferSizeNC;
		private System.Windows.Forms.Button buttonProjectsPath;
		private System.Windows.Forms.Button button11;
		private System.Windows.Forms.Button buttonNativeCheckAll;
		private System.Windows.Forms.Button buttonNativeUncheckAll;
		private System.Windows.Forms.ComboBox comboBoxThresholdTime;
		private System.Windows.Forms.TextBox textBoxProjectsPath;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.ComboBox cb_StartMode;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Button buttonPickSymbolPath;
		private System.Windows.Forms.TextBox textBoxSymbolPath;
		private System.Windows.Forms.CheckBox checkBox_FastBuffer;
		private System.Windows.Forms.Button buttonHide;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.NumericUpDown stackWalkDepthNC;
		private System.Windows.Forms.CheckBox cbInstrumentFunctionCalls;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.ComboBox stackWalkCB;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.GroupBox gbProcessAffinity;
		private System.Windows.Forms.NumericUpDown ncProcessorAffinity;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.GroupBox WaitAfterNormalExit;
		private System.Windows.Forms.ComboBox ExitOptionsCB;
		private System.Windows.Forms.TabControl TransitionsTabControl;
		private System.Windows.Forms.TabPage tabPage7;
		private System.Windows.Forms.TabPage tabPage8;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.CheckBox hideAfterResume_checkBox;
		private System.Windows.Forms.TabPage tpFastBuffer;
		private string[] managedOptions;
		/// <summary>
		/// True when any managed tracking variable is "True"; it picks the managed launch path and
		/// makes RunResume send the managed options.
		/// </summary>
		private bool bManagedOptions;

		/// <summary>
		/// Holds the wizard's logical page, which can differ from the tab shown when the user
		/// clicks another tab; DrawItem and SelectedIndexChanged compare tab text against it.
		/// </summary>
		private string  stateName = "Open"; // Not quite, must match tab page name for now

		private static RegInt regTopMost = new RegInt(1, "TopMost");

		/// <summary>
		/// Per-project hook safety level with a default of 5, sent to the target by OutputHooks and
		/// adjusted by the hook setup dialog.
		/// </summary>
		private SavedInt defaultHookSafety = new SavedInt( Settings.Project, 5, "DefaultHookSafety" );

		/// <summary>
		/// Registers the form as a command object, then seeds the variables from the designer
		/// defaults and enters the Open page the same way a forward transition would.
		/// </summary>
		public ProfilerWizardForm(ICommander commander)
		{
			//
			// Required for Windows Form Designer support
			//

			this.InitializeComponent();
			this.commander = commander;

			// This registration must come before any "ProfilingController.*" command can reach
			// this instance.
			commander.AddCommandObject(this);

			ContextMenu menu = new ContextMenu();
			menu.Popup += new EventHandler(contextMenu_Popup);
			this.listBoxProjects.ContextMenu = menu;
			this.fastBufferModeCB.SelectedIndex = 0;
			this.cb_StartMode.SelectedIndex = 0;
			this.stackWalkCB.SelectedIndex = 0;
			ExitOptionsCB.SelectedIndex = 0;

			if (checkedListBox_Native.Items.Count > 0)
				checkedListBox_Native.SetItemChecked(0, true);
			for (int i = 0; i < checkedListBox_Managed.Items.Count; i++)
				checkedListBox_Managed.SetItemChecked(i, true);

			foreach (ITraceViewerFactory tv in Main.viewerFactoryList)
				this.checkedListBox3.Items.Add(tv.GetMenuName(), tv.IsAutoCreate());
			
			// A null file name seems to write the current control defaults into the variables
			// only, without saving a script, so every page has values before any init<Page>.txt is
			// read.
			foreach (TabPage tp in this.tabControl1.TabPages)
				commander.Exec("WriteControlValues", tp.Controls, null);

			// Make sure we start on page 0
			this.tabControl1.SelectedIndex = 0;		

			// We need to initialize in Forward mode
			EnterStateForward(); 

			// The constructor chooses the buttons and tool strip state itself, because
			// EnterStateForward on Open does not do it.
			UpdateButtons();
			UpdateToolStrip();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilerWizardForm));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.textBoxProjectsPath = new System.Windows.Forms.TextBox();
			this.buttonProjectsPath = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.button6 = new System.Windows.Forms.Button();
			this.textBox_ProjectName = new System.Windows.Forms.TextBox();
			this.listBoxProjects = new System.Windows.Forms.ListBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.buttonPickSymbolPath = new System.Windows.Forms.Button();
			this.textBoxSymbolPath = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.cb_StartMode = new System.Windows.Forms.ComboBox();
			this.buttonPickDir = new System.Windows.Forms.Button();
			this.buttonPickApp = new System.Windows.Forms.Button();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.label6 = new System.Windows.Forms.Label();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.textBoxInitialDir = new System.Windows.Forms.TextBox();
			this.textBoxAppName = new System.Windows.Forms.TextBox();
			this.textBoxArgs = new System.Windows.Forms.TextBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.hideAfterResume_checkBox = new System.Windows.Forms.CheckBox();
			this.suspendBeforeRunning_checkBox = new System.Windows.Forms.CheckBox();
			this.tabControl2 = new System.Windows.Forms.TabControl();
			this.tpNative = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label14 = new System.Windows.Forms.Label();
			this.stackWalkCB = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.stackWalkDepthNC = new System.Windows.Forms.NumericUpDown();
			this.buttonNativeUncheckAll = new System.Windows.Forms.Button();
			this.buttonNativeCheckAll = new System.Windows.Forms.Button();
			this.checkedListBox_Native = new System.Windows.Forms.CheckedListBox();
			this.cbInstrumentFunctionCalls = new System.Windows.Forms.CheckBox();
			this.tpManaged = new System.Windows.Forms.TabPage();
			this.checkedListBox_Managed = new System.Windows.Forms.CheckedListBox();
			this.tpViewers = new System.Windows.Forms.TabPage();
			this.checkedListBox3 = new System.Windows.Forms.CheckedListBox();
			this.tpFastBuffer = new System.Windows.Forms.TabPage();
			this.gbProcessAffinity = new System.Windows.Forms.GroupBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.ncProcessorAffinity = new System.Windows.Forms.NumericUpDown();
			this.fastBufferModeCB = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.FastBufferSizeNC = new System.Windows.Forms.NumericUpDown();
			this.tpCustom = new System.Windows.Forms.TabPage();
			this.textBox_CustomCommands = new System.Windows.Forms.TextBox();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.TransitionsTabControl = new System.Windows.Forms.TabControl();
			this.tabPage7 = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonResume = new System.Windows.Forms.Button();
			this.tabPage8 = new System.Windows.Forms.TabPage();
			this.WaitAfterNormalExit = new System.Windows.Forms.GroupBox();
			this.ExitOptionsCB = new System.Windows.Forms.ComboBox();
			this.FastBuffer = new System.Windows.Forms.GroupBox();
			this.checkBox_FastBuffer = new System.Windows.Forms.CheckBox();
			this.gbFunctionCalls = new System.Windows.Forms.GroupBox();
			this.comboBoxThresholdTime = new System.Windows.Forms.ComboBox();
			this.button11 = new System.Windows.Forms.Button();
			this.label15 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.buttonSymbols = new System.Windows.Forms.Button();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.radioButton_TerminateProcess = new System.Windows.Forms.RadioButton();
			this.radioButton_ExitProcess = new System.Windows.Forms.RadioButton();
			this.radioButton_Detach = new System.Windows.Forms.RadioButton();
			this.tabPage6 = new System.Windows.Forms.TabPage();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonPrev = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.buttonHide = new System.Windows.Forms.Button();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabControl2.SuspendLayout();
			this.tpNative.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.stackWalkDepthNC)).BeginInit();
			this.tpManaged.SuspendLayout();
			this.tpViewers.SuspendLayout();
			this.tpFastBuffer.SuspendLayout();
			this.gbProcessAffinity.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ncProcessorAffinity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.FastBufferSizeNC)).BeginInit();
			this.tpCustom.SuspendLayout();
			this.tabPage4.SuspendLayout();
			this.TransitionsTabControl.SuspendLayout();
			this.tabPage7.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.tabPage8.SuspendLayout();
			this.WaitAfterNormalExit.SuspendLayout();
			this.FastBuffer.SuspendLayout();
			this.gbFunctionCalls.SuspendLayout();
			this.tabPage5.SuspendLayout();
			this.tabPage6.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage4);
			this.tabControl1.Controls.Add(this.tabPage5);
			this.tabControl1.Controls.Add(this.tabPage6);
			this.tabControl1.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(351, 284);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabControl1_Selecting);
			this.tabControl1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabControl1_DrawItem);
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.textBoxProjectsPath);
			this.tabPage1.Controls.Add(this.buttonProjectsPath);
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.button6);
			this.tabPage1.Controls.Add(this.textBox_ProjectName);
			this.tabPage1.Controls.Add(this.listBoxProjects);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(343, 258);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Open";
			this.tabPage1.ToolTipText = "Create a new project";
			// 
			// textBoxProjectsPath
			// 
			this.textBoxProjectsPath.Location = new System.Drawing.Point(16, 232);
			this.textBoxProjectsPath.Name = "textBoxProjectsPath";
			this.textBoxProjectsPath.ReadOnly = true;
			this.textBoxProjectsPath.Size = new System.Drawing.Size(221, 20);
			this.textBoxProjectsPath.TabIndex = 7;
			// 
			// buttonProjectsPath
			// 
			this.buttonProjectsPath.AutoSize = true;
			this.buttonProjectsPath.Location = new System.Drawing.Point(240, 231);
			this.buttonProjectsPath.Name = "buttonProjectsPath";
			this.buttonProjectsPath.Size = new System.Drawing.Size(91, 23);
			this.buttonProjectsPath.TabIndex = 6;
			this.buttonProjectsPath.Text = "Projects path ...";
			this.toolTip1.SetToolTip(this.buttonProjectsPath, "Parent directory of all projects");
			this.buttonProjectsPath.UseVisualStyleBackColor = true;
			this.buttonProjectsPath.Click += new System.EventHandler(this.button_SetProjRoot_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(17, 20);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(150, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Open a new or existing project";
			// 
			// button6
			// 
			this.button6.AutoSize = true;
			this.button6.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.button6.Location = new System.Drawing.Point(282, 38);
			this.button6.Name = "button6";
			this.button6.Size = new System.Drawing.Size(48, 23);
			this.button6.TabIndex = 4;
			this.button6.Text = "New...";
			this.toolTip1.SetToolTip(this.button6, "Create a new project");
			this.button6.Click += new System.EventHandler(this.button6_Click);
			// 
			// textBox_ProjectName
			// 
			this.textBox_ProjectName.AccessibleName = "ActiveProject";
			this.textBox_ProjectName.Location = new System.Drawing.Point(16, 40);
			this.textBox_ProjectName.Name = "textBox_ProjectName";
			this.textBox_ProjectName.ReadOnly = true;
			this.textBox_ProjectName.Size = new System.Drawing.Size(264, 20);
			this.textBox_ProjectName.TabIndex = 2;
			this.toolTip1.SetToolTip(this.textBox_ProjectName, "Name of project");
			this.textBox_ProjectName.TextChanged += new System.EventHandler(this.textBox_ProjectName_TextChanged);
			// 
			// listBoxProjects
			// 
			this.listBoxProjects.HorizontalScrollbar = true;
			this.listBoxProjects.Location = new System.Drawing.Point(16, 65);
			this.listBoxProjects.Name = "listBoxProjects";
			this.listBoxProjects.Size = new System.Drawing.Size(313, 160);
			this.listBoxProjects.TabIndex = 1;
			this.toolTip1.SetToolTip(this.listBoxProjects, "List of existing projects");
			this.listBoxProjects.SelectedIndexChanged += new System.EventHandler(this.listBoxProjects_SelectedIndexChanged);
			this.listBoxProjects.DoubleClick += new System.EventHandler(this.NextButton_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.buttonPickSymbolPath);
			this.tabPage2.Controls.Add(this.textBoxSymbolPath);
			this.tabPage2.Controls.Add(this.label8);
			this.tabPage2.Controls.Add(this.groupBox4);
			this.tabPage2.Controls.Add(this.buttonPickDir);
			this.tabPage2.Controls.Add(this.buttonPickApp);
			this.tabPage2.Controls.Add(this.radioButton3);
			this.tabPage2.Controls.Add(this.label6);
			this.tabPage2.Controls.Add(this.radioButton2);
			this.tabPage2.Controls.Add(this.label5);
			this.tabPage2.Controls.Add(this.label4);
			this.tabPage2.Controls.Add(this.radioButton1);
			this.tabPage2.Controls.Add(this.textBoxInitialDir);
			this.tabPage2.Controls.Add(this.textBoxAppName);
			this.tabPage2.Controls.Add(this.textBoxArgs);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(343, 258);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Target";
			// 
			// buttonPickSymbolPath
			// 
			this.buttonPickSymbolPath.Location = new System.Drawing.Point(308, 229);
			this.buttonPickSymbolPath.Name = "buttonPickSymbolPath";
			this.buttonPickSymbolPath.Size = new System.Drawing.Size(24, 16);
			this.buttonPickSymbolPath.TabIndex = 41;
			this.buttonPickSymbolPath.Text = "...";
			this.buttonPickSymbolPath.Visible = false;
			this.buttonPickSymbolPath.Click += new System.EventHandler(this.buttonPickSymbolPath_Click);
			// 
			// textBoxSymbolPath
			// 
			this.textBoxSymbolPath.AccessibleName = "SymbolPath";
			this.textBoxSymbolPath.Location = new System.Drawing.Point(16, 225);
			this.textBoxSymbolPath.Name = "textBoxSymbolPath";
			this.textBoxSymbolPath.Size = new System.Drawing.Size(286, 20);
			this.textBoxSymbolPath.TabIndex = 40;
			this.textBoxSymbolPath.Visible = false;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(16, 208);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(141, 16);
			this.label8.TabIndex = 39;
			this.label8.Text = "Symbol search path";
			this.label8.Visible = false;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.cb_StartMode);
			this.groupBox4.Location = new System.Drawing.Point(16, 32);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(251, 45);
			this.groupBox4.TabIndex = 38;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Start mode";
			// 
			// cb_StartMode
			// 
			this.cb_StartMode.AccessibleName = "StartMode";
			this.cb_StartMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_StartMode.FormattingEnabled = true;
			this.cb_StartMode.Items.AddRange(new object[] {
            "Launch",
            "Attach by name",
            "Attach by processId"});
			this.cb_StartMode.Location = new System.Drawing.Point(30, 14);
			this.cb_StartMode.Name = "cb_StartMode";
			this.cb_StartMode.Size = new System.Drawing.Size(169, 21);
			this.cb_StartMode.TabIndex = 4;
			this.cb_StartMode.SelectedIndexChanged += new System.EventHandler(this.cb_StartMode_SelectedIndexChanged);
			// 
			// buttonPickDir
			// 
			this.buttonPickDir.Location = new System.Drawing.Point(308, 145);
			this.buttonPickDir.Name = "buttonPickDir";
			this.buttonPickDir.Size = new System.Drawing.Size(24, 16);
			this.buttonPickDir.TabIndex = 22;
			this.buttonPickDir.Text = "...";
			this.buttonPickDir.Click += new System.EventHandler(this.buttonPickDir_Click);
			// 
			// buttonPickApp
			// 
			this.buttonPickApp.Location = new System.Drawing.Point(308, 102);
			this.buttonPickApp.Name = "buttonPickApp";
			this.buttonPickApp.Size = new System.Drawing.Size(24, 16);
			this.buttonPickApp.TabIndex = 21;
			this.buttonPickApp.Text = "...";
			this.buttonPickApp.Click += new System.EventHandler(this.buttonPickApp_Click);
			// 
			// radioButton3
			// 
			this.radioButton3.Enabled = false;
			this.radioButton3.Location = new System.Drawing.Point(208, 8);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(77, 24);
			this.radioButton3.TabIndex = 19;
			this.radioButton3.Text = "Service";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 123);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(88, 16);
			this.label6.TabIndex = 16;
			this.label6.Text = "Initial directory";
			// 
			// radioButton2
			// 
			this.radioButton2.Enabled = false;
			this.radioButton2.Location = new System.Drawing.Point(120, 8);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(82, 24);
			this.radioButton2.TabIndex = 18;
			this.radioButton2.Text = "ASP.net";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 166);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 16);
			this.label5.TabIndex = 15;
			this.label5.Text = "Arguments";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 82);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 14;
			this.label4.Text = "Name";
			// 
			// radioButton1
			// 
			this.radioButton1.Checked = true;
			this.radioButton1.Location = new System.Drawing.Point(40, 8);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(88, 24);
			this.radioButton1.TabIndex = 17;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "Application";
			// 
			// textBoxInitialDir
			// 
			this.textBoxInitialDir.AccessibleName = "InitDir";
			this.textBoxInitialDir.Location = new System.Drawing.Point(16, 139);
			this.textBoxInitialDir.Name = "textBoxInitialDir";
			this.textBoxInitialDir.Size = new System.Drawing.Size(286, 20);
			this.textBoxInitialDir.TabIndex = 13;
			this.textBoxInitialDir.TextChanged += new System.EventHandler(this.TargetTextChanged);
			// 
			// textBoxAppName
			// 
			this.textBoxAppName.AccessibleName = "Name";
			this.textBoxAppName.Location = new System.Drawing.Point(16, 98);
			this.textBoxAppName.Name = "textBoxAppName";
			this.textBoxAppName.Size = new System.Drawing.Size(286, 20);
			this.textBoxAppName.TabIndex = 12;
			this.textBoxAppName.TextChanged += new System.EventHandler(this.TargetTextChanged);
			// 
			// textBoxArgs
			// 
			this.textBoxArgs.AccessibleName = "Args";
			this.textBoxArgs.Location = new System.Drawing.Point(16, 182);
			this.textBoxArgs.Name = "textBoxArgs";
			this.textBoxArgs.Size = new System.Drawing.Size(286, 20);
			this.textBoxArgs.TabIndex = 11;
			this.textBoxArgs.TextChanged += new System.EventHandler(this.textBoxArgs_TextChanged);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.hideAfterResume_checkBox);
			this.tabPage3.Controls.Add(this.suspendBeforeRunning_checkBox);
			this.tabPage3.Controls.Add(this.tabControl2);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(343, 258);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Setup";
			// 
			// hideAfterResume_checkBox
			// 
			this.hideAfterResume_checkBox.AutoSize = true;
			this.hideAfterResume_checkBox.Location = new System.Drawing.Point(179, 219);
			this.hideAfterResume_checkBox.Name = "hideAfterResume_checkBox";
			this.hideAfterResume_checkBox.Size = new System.Drawing.Size(152, 17);
			this.hideAfterResume_checkBox.TabIndex = 40;
			this.hideAfterResume_checkBox.Text = "Hide after running resumes";
			this.hideAfterResume_checkBox.UseVisualStyleBackColor = true;
			// 
			// suspendBeforeRunning_checkBox
			// 
			this.suspendBeforeRunning_checkBox.Checked = true;
			this.suspendBeforeRunning_checkBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.suspendBeforeRunning_checkBox.Location = new System.Drawing.Point(26, 216);
			this.suspendBeforeRunning_checkBox.Name = "suspendBeforeRunning_checkBox";
			this.suspendBeforeRunning_checkBox.Size = new System.Drawing.Size(146, 22);
			this.suspendBeforeRunning_checkBox.TabIndex = 39;
			this.suspendBeforeRunning_checkBox.Text = "Suspend before running";
			// 
			// tabControl2
			// 
			this.tabControl2.Controls.Add(this.tpNative);
			this.tabControl2.Controls.Add(this.tpManaged);
			this.tabControl2.Controls.Add(this.tpViewers);
			this.tabControl2.Controls.Add(this.tpFastBuffer);
			this.tabControl2.Controls.Add(this.tpCustom);
			this.tabControl2.Location = new System.Drawing.Point(17, 17);
			this.tabControl2.Name = "tabControl2";
			this.tabControl2.SelectedIndex = 0;
			this.tabControl2.Size = new System.Drawing.Size(311, 184);
			this.tabControl2.TabIndex = 35;
			this.toolTip1.SetToolTip(this.tabControl2, "Script commands executed after profiling starts");
			// 
			// tpNative
			// 
			this.tpNative.BackColor = System.Drawing.SystemColors.Control;
			this.tpNative.Controls.Add(this.groupBox1);
			this.tpNative.Controls.Add(this.cbInstrumentFunctionCalls);
			this.tpNative.Location = new System.Drawing.Point(4, 22);
			this.tpNative.Name = "tpNative";
			this.tpNative.Size = new System.Drawing.Size(303, 158);
			this.tpNative.TabIndex = 0;
			this.tpNative.Text = "Native";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label14);
			this.groupBox1.Controls.Add(this.stackWalkCB);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.stackWalkDepthNC);
			this.groupBox1.Controls.Add(this.buttonNativeUncheckAll);
			this.groupBox1.Controls.Add(this.buttonNativeCheckAll);
			this.groupBox1.Controls.Add(this.checkedListBox_Native);
			this.groupBox1.Location = new System.Drawing.Point(3, 31);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(289, 124);
			this.groupBox1.TabIndex = 26;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Resource tracking";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(187, 25);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(63, 13);
			this.label14.TabIndex = 28;
			this.label14.Text = "StackTrace";
			// 
			// stackWalkCB
			// 
			this.stackWalkCB.AccessibleName = "StackWalkMode";
			this.stackWalkCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.stackWalkCB.DropDownWidth = 300;
			this.stackWalkCB.FormattingEnabled = true;
			this.stackWalkCB.Items.AddRange(new object[] {
            "None",
            "Use EBP, best for debug builds",
            "Lookup omitted frames using Dbghelp.dll, best for release builds"});
			this.stackWalkCB.Location = new System.Drawing.Point(187, 44);
			this.stackWalkCB.Name = "stackWalkCB";
			this.stackWalkCB.Size = new System.Drawing.Size(96, 21);
			this.stackWalkCB.TabIndex = 27;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(201, 71);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(36, 13);
			this.label9.TabIndex = 26;
			this.label9.Text = "Depth";
			// 
			// stackWalkDepthNC
			// 
			this.stackWalkDepthNC.AccessibleName = "StackWalkDepth";
			this.stackWalkDepthNC.Location = new System.Drawing.Point(243, 69);
			this.stackWalkDepthNC.Name = "stackWalkDepthNC";
			this.stackWalkDepthNC.Size = new System.Drawing.Size(40, 20);
			this.stackWalkDepthNC.TabIndex = 25;
			this.stackWalkDepthNC.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.stackWalkDepthNC.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
			// 
			// buttonNativeUncheckAll
			// 
			this.buttonNativeUncheckAll.Location = new System.Drawing.Point(119, 100);
			this.buttonNativeUncheckAll.Name = "buttonNativeUncheckAll";
			this.buttonNativeUncheckAll.Size = new System.Drawing.Size(44, 20);
			this.buttonNativeUncheckAll.TabIndex = 24;
			this.buttonNativeUncheckAll.Text = "None";
			this.toolTip1.SetToolTip(this.buttonNativeUncheckAll, "Uncheck all");
			this.buttonNativeUncheckAll.UseVisualStyleBackColor = true;
			this.buttonNativeUncheckAll.Click += new System.EventHandler(this.buttonNativeUncheckAll_Click);
			// 
			// buttonNativeCheckAll
			// 
			this.buttonNativeCheckAll.Location = new System.Drawing.Point(75, 100);
			this.buttonNativeCheckAll.Name = "buttonNativeCheckAll";
			this.buttonNativeCheckAll.Size = new System.Drawing.Size(42, 20);
			this.buttonNativeCheckAll.TabIndex = 23;
			this.buttonNativeCheckAll.Text = "All";
			this.toolTip1.SetToolTip(this.buttonNativeCheckAll, "Check all");
			this.buttonNativeCheckAll.UseVisualStyleBackColor = true;
			this.buttonNativeCheckAll.Click += new System.EventHandler(this.buttonNativeCheckAll_Click);
			// 
			// checkedListBox_Native
			// 
			this.checkedListBox_Native.AccessibleName = "Track";
			this.checkedListBox_Native.BackColor = System.Drawing.SystemColors.Control;
			this.checkedListBox_Native.Items.AddRange(new object[] {
            "Kernel32 Heap",
            "Kernel32 Handles",
            "Kernel32 VirtualAlloc",
            "GDI32 Handles",
            "User32 Device Contexts",
            "Ole32 IMalloc",
            "OleAuto32 SysString",
            "User32 Menus"});
			this.checkedListBox_Native.Location = new System.Drawing.Point(12, 19);
			this.checkedListBox_Native.Name = "checkedListBox_Native";
			this.checkedListBox_Native.Size = new System.Drawing.Size(168, 79);
			this.checkedListBox_Native.TabIndex = 22;
			this.toolTip1.SetToolTip(this.checkedListBox_Native, "Native intrumentation options\r\n");
			// 
			// cbInstrumentFunctionCalls
			// 
			this.cbInstrumentFunctionCalls.AutoSize = true;
			this.cbInstrumentFunctionCalls.Checked = true;
			this.cbInstrumentFunctionCalls.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbInstrumentFunctionCalls.Location = new System.Drawing.Point(17, 8);
			this.cbInstrumentFunctionCalls.Name = "cbInstrumentFunctionCalls";
			this.cbInstrumentFunctionCalls.Size = new System.Drawing.Size(140, 17);
			this.cbInstrumentFunctionCalls.TabIndex = 25;
			this.cbInstrumentFunctionCalls.Text = "Instrument function calls";
			this.cbInstrumentFunctionCalls.UseVisualStyleBackColor = true;
			// 
			// tpManaged
			// 
			this.tpManaged.BackColor = System.Drawing.SystemColors.Control;
			this.tpManaged.Controls.Add(this.checkedListBox_Managed);
			this.tpManaged.Location = new System.Drawing.Point(4, 22);
			this.tpManaged.Name = "tpManaged";
			this.tpManaged.Padding = new System.Windows.Forms.Padding(3);
			this.tpManaged.Size = new System.Drawing.Size(303, 158);
			this.tpManaged.TabIndex = 5;
			this.tpManaged.Text = "Managed";
			// 
			// checkedListBox_Managed
			// 
			this.checkedListBox_Managed.AccessibleName = "Track";
			this.checkedListBox_Managed.BackColor = System.Drawing.SystemColors.Control;
			this.checkedListBox_Managed.FormattingEnabled = true;
			this.checkedListBox_Managed.Items.AddRange(new object[] {
            "Function call/returns",
            "Object allocations"});
			this.checkedListBox_Managed.Location = new System.Drawing.Point(24, 10);
			this.checkedListBox_Managed.Name = "checkedListBox_Managed";
			this.checkedListBox_Managed.Size = new System.Drawing.Size(195, 139);
			this.checkedListBox_Managed.TabIndex = 0;
			this.toolTip1.SetToolTip(this.checkedListBox_Managed, "Managed code instrumentation options");
			// 
			// tpViewers
			// 
			this.tpViewers.BackColor = System.Drawing.SystemColors.Control;
			this.tpViewers.Controls.Add(this.checkedListBox3);
			this.tpViewers.Location = new System.Drawing.Point(4, 22);
			this.tpViewers.Name = "tpViewers";
			this.tpViewers.Size = new System.Drawing.Size(303, 158);
			this.tpViewers.TabIndex = 2;
			this.tpViewers.Text = "Viewers";
			this.tpViewers.Visible = false;
			// 
			// checkedListBox3
			// 
			this.checkedListBox3.AccessibleName = "Create";
			this.checkedListBox3.BackColor = System.Drawing.SystemColors.Control;
			this.checkedListBox3.Location = new System.Drawing.Point(24, 10);
			this.checkedListBox3.Name = "checkedListBox3";
			this.checkedListBox3.Size = new System.Drawing.Size(195, 139);
			this.checkedListBox3.TabIndex = 0;
			// 
			// tpFastBuffer
			// 
			this.tpFastBuffer.BackColor = System.Drawing.SystemColors.Control;
			this.tpFastBuffer.Controls.Add(this.gbProcessAffinity);
			this.tpFastBuffer.Controls.Add(this.fastBufferModeCB);
			this.tpFastBuffer.Controls.Add(this.label3);
			this.tpFastBuffer.Controls.Add(this.FastBufferSizeNC);
			this.tpFastBuffer.Location = new System.Drawing.Point(4, 22);
			this.tpFastBuffer.Name = "tpFastBuffer";
			this.tpFastBuffer.Size = new System.Drawing.Size(303, 158);
			this.tpFastBuffer.TabIndex = 6;
			this.tpFastBuffer.Text = "FastBuffer";
			// 
			// gbProcessAffinity
			// 
			this.gbProcessAffinity.Controls.Add(this.textBox1);
			this.gbProcessAffinity.Controls.Add(this.ncProcessorAffinity);
			this.gbProcessAffinity.Location = new System.Drawing.Point(23, 82);
			this.gbProcessAffinity.Name = "gbProcessAffinity";
			this.gbProcessAffinity.Size = new System.Drawing.Size(266, 66);
			this.gbProcessAffinity.TabIndex = 6;
			this.gbProcessAffinity.TabStop = false;
			this.gbProcessAffinity.Text = "Processor affinity";
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Location = new System.Drawing.Point(76, 16);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(174, 42);
			this.textBox1.TabIndex = 8;
			this.textBox1.Text = "A  bit vector in which each bit represents the processors that the target process" +
    " is allowed to run on.";
			// 
			// ncProcessorAffinity
			// 
			this.ncProcessorAffinity.AccessibleDescription = "";
			this.ncProcessorAffinity.AccessibleName = "Val";
			this.ncProcessorAffinity.Location = new System.Drawing.Point(17, 22);
			this.ncProcessorAffinity.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this.ncProcessorAffinity.Name = "ncProcessorAffinity";
			this.ncProcessorAffinity.Size = new System.Drawing.Size(43, 20);
			this.ncProcessorAffinity.TabIndex = 7;
			this.ncProcessorAffinity.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip1.SetToolTip(this.ncProcessorAffinity, "Size of the FastBuffer");
			this.ncProcessorAffinity.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// fastBufferModeCB
			// 
			this.fastBufferModeCB.AccessibleDescription = "";
			this.fastBufferModeCB.AccessibleName = "Mode";
			this.fastBufferModeCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fastBufferModeCB.ForeColor = System.Drawing.Color.Black;
			this.fastBufferModeCB.Items.AddRange(new object[] {
            "Recycle on full",
            "Stop on full"});
			this.fastBufferModeCB.Location = new System.Drawing.Point(21, 45);
			this.fastBufferModeCB.Name = "fastBufferModeCB";
			this.fastBufferModeCB.Size = new System.Drawing.Size(110, 21);
			this.fastBufferModeCB.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(72, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.TabIndex = 4;
			this.label3.Text = "megaBytes";
			// 
			// FastBufferSizeNC
			// 
			this.FastBufferSizeNC.AccessibleDescription = "";
			this.FastBufferSizeNC.AccessibleName = "Size";
			this.FastBufferSizeNC.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.FastBufferSizeNC.Location = new System.Drawing.Point(21, 19);
			this.FastBufferSizeNC.Maximum = new decimal(new int[] {
            4000,
            0,
            0,
            0});
			this.FastBufferSizeNC.Name = "FastBufferSizeNC";
			this.FastBufferSizeNC.Size = new System.Drawing.Size(48, 20);
			this.FastBufferSizeNC.TabIndex = 3;
			this.FastBufferSizeNC.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.toolTip1.SetToolTip(this.FastBufferSizeNC, "Size of the FastBuffer");
			this.FastBufferSizeNC.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
			// 
			// tpCustom
			// 
			this.tpCustom.BackColor = System.Drawing.SystemColors.Control;
			this.tpCustom.Controls.Add(this.textBox_CustomCommands);
			this.tpCustom.Location = new System.Drawing.Point(4, 22);
			this.tpCustom.Name = "tpCustom";
			this.tpCustom.Size = new System.Drawing.Size(303, 158);
			this.tpCustom.TabIndex = 4;
			this.tpCustom.Text = "Custom";
			// 
			// textBox_CustomCommands
			// 
			this.textBox_CustomCommands.AccessibleName = "Commands";
			this.textBox_CustomCommands.Location = new System.Drawing.Point(12, 8);
			this.textBox_CustomCommands.Multiline = true;
			this.textBox_CustomCommands.Name = "textBox_CustomCommands";
			this.textBox_CustomCommands.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox_CustomCommands.Size = new System.Drawing.Size(278, 136);
			this.textBox_CustomCommands.TabIndex = 0;
			this.textBox_CustomCommands.WordWrap = false;
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.Add(this.TransitionsTabControl);
			this.tabPage4.Controls.Add(this.FastBuffer);
			this.tabPage4.Controls.Add(this.gbFunctionCalls);
			this.tabPage4.Location = new System.Drawing.Point(4, 22);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Size = new System.Drawing.Size(343, 258);
			this.tabPage4.TabIndex = 3;
			this.tabPage4.Text = "Running";
			// 
			// TransitionsTabControl
			// 
			this.TransitionsTabControl.Controls.Add(this.tabPage7);
			this.TransitionsTabControl.Controls.Add(this.tabPage8);
			this.TransitionsTabControl.Location = new System.Drawing.Point(14, 157);
			this.TransitionsTabControl.Multiline = true;
			this.TransitionsTabControl.Name = "TransitionsTabControl";
			this.TransitionsTabControl.SelectedIndex = 0;
			this.TransitionsTabControl.Size = new System.Drawing.Size(319, 92);
			this.TransitionsTabControl.TabIndex = 6;
			// 
			// tabPage7
			// 
			this.tabPage7.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage7.Controls.Add(this.groupBox3);
			this.tabPage7.Location = new System.Drawing.Point(4, 22);
			this.tabPage7.Name = "tabPage7";
			this.tabPage7.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage7.Size = new System.Drawing.Size(311, 66);
			this.tabPage7.TabIndex = 0;
			this.tabPage7.Text = "Starting";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.buttonCancel);
			this.groupBox3.Controls.Add(this.buttonResume);
			this.groupBox3.Location = new System.Drawing.Point(20, 6);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(267, 54);
			this.groupBox3.TabIndex = 3;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Run state: startup suspended";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonCancel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonCancel.Location = new System.Drawing.Point(94, 19);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(67, 22);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonResume
			// 
			this.buttonResume.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.buttonResume.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buttonResume.Location = new System.Drawing.Point(21, 19);
			this.buttonResume.Name = "buttonResume";
			this.buttonResume.Size = new System.Drawing.Size(67, 22);
			this.buttonResume.TabIndex = 0;
			this.buttonResume.Text = "Resume";
			this.buttonResume.UseVisualStyleBackColor = true;
			this.buttonResume.Click += new System.EventHandler(this.buttonResume_Click);
			// 
			// tabPage8
			// 
			this.tabPage8.BackColor = System.Drawing.SystemColors.Control;
			this.tabPage8.Controls.Add(this.WaitAfterNormalExit);
			this.tabPage8.Location = new System.Drawing.Point(4, 22);
			this.tabPage8.Name = "tabPage8";
			this.tabPage8.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage8.Size = new System.Drawing.Size(311, 66);
			this.tabPage8.TabIndex = 1;
			this.tabPage8.Text = "Ending";
			// 
			// WaitAfterNormalExit
			// 
			this.WaitAfterNormalExit.Controls.Add(this.ExitOptionsCB);
			this.WaitAfterNormalExit.Location = new System.Drawing.Point(18, 12);
			this.WaitAfterNormalExit.Name = "WaitAfterNormalExit";
			this.WaitAfterNormalExit.Size = new System.Drawing.Size(284, 47);
			this.WaitAfterNormalExit.TabIndex = 5;
			this.WaitAfterNormalExit.TabStop = false;
			this.WaitAfterNormalExit.Text = "If target\'s File -> Exit is selected";
			// 
			// ExitOptionsCB
			// 
			this.ExitOptionsCB.AccessibleName = "ExitOptions";
			this.ExitOptionsCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ExitOptionsCB.FormattingEnabled = true;
			this.ExitOptionsCB.Items.AddRange(new object[] {
            "Exit target",
            "Wait for DrariRio Detach before final target exit"});
			this.ExitOptionsCB.Location = new System.Drawing.Point(10, 16);
			this.ExitOptionsCB.Name = "ExitOptionsCB";
			this.ExitOptionsCB.Size = new System.Drawing.Size(268, 21);
			this.ExitOptionsCB.TabIndex = 0;
			this.ExitOptionsCB.SelectionChangeCommitted += new System.EventHandler(this.ExitOptionsCB_SelectionChangeCommitted);
			this.ExitOptionsCB.SelectedIndexChanged += new System.EventHandler(this.ExitOptionsCB_SelectedIndexChanged);
			// 
			// FastBuffer
			// 
			this.FastBuffer.Controls.Add(this.checkBox_FastBuffer);
			this.FastBuffer.Location = new System.Drawing.Point(8, 107);
			this.FastBuffer.Name = "FastBuffer";
			this.FastBuffer.Size = new System.Drawing.Size(150, 44);
			this.FastBuffer.TabIndex = 4;
			this.FastBuffer.TabStop = false;
			this.FastBuffer.Text = "FastBuffer";
			// 
			// checkBox_FastBuffer
			// 
			this.checkBox_FastBuffer.AutoSize = true;
			this.checkBox_FastBuffer.Checked = true;
			this.checkBox_FastBuffer.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBox_FastBuffer.Location = new System.Drawing.Point(31, 18);
			this.checkBox_FastBuffer.Name = "checkBox_FastBuffer";
			this.checkBox_FastBuffer.Size = new System.Drawing.Size(113, 17);
			this.checkBox_FastBuffer.TabIndex = 12;
			this.checkBox_FastBuffer.Text = "Collect profile data";
			this.checkBox_FastBuffer.UseVisualStyleBackColor = true;
			this.checkBox_FastBuffer.CheckedChanged += new System.EventHandler(this.checkBox_FastBuffer_CheckedChanged);
			// 
			// gbFunctionCalls
			// 
			this.gbFunctionCalls.Controls.Add(this.comboBoxThresholdTime);
			this.gbFunctionCalls.Controls.Add(this.button11);
			this.gbFunctionCalls.Controls.Add(this.label15);
			this.gbFunctionCalls.Controls.Add(this.label13);
			this.gbFunctionCalls.Controls.Add(this.comboBox1);
			this.gbFunctionCalls.Controls.Add(this.buttonSymbols);
			this.gbFunctionCalls.Location = new System.Drawing.Point(8, 9);
			this.gbFunctionCalls.Name = "gbFunctionCalls";
			this.gbFunctionCalls.Size = new System.Drawing.Size(331, 88);
			this.gbFunctionCalls.TabIndex = 0;
			this.gbFunctionCalls.TabStop = false;
			this.gbFunctionCalls.Text = "Function calls";
			// 
			// comboBoxThresholdTime
			// 
			this.comboBoxThresholdTime.AccessibleName = "ThresholdTime";
			this.comboBoxThresholdTime.FormattingEnabled = true;
			this.comboBoxThresholdTime.Items.AddRange(new object[] {
            "<none>",
            "0.1",
            "0.5",
            "1.0",
            "5.0",
            "10.",
            "50.",
            "100",
            "500",
            "1000",
            "5000"});
			this.comboBoxThresholdTime.Location = new System.Drawing.Point(215, 54);
			this.comboBoxThresholdTime.Name = "comboBoxThresholdTime";
			this.comboBoxThresholdTime.Size = new System.Drawing.Size(81, 21);
			this.comboBoxThresholdTime.TabIndex = 11;
			this.comboBoxThresholdTime.Text = "<none>";
			this.comboBoxThresholdTime.SelectionChangeCommitted += new System.EventHandler(this.comboBoxThresholdTime_SelectionChangeCommitted);
			this.comboBoxThresholdTime.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBoxThresholdTime_KeyDown);
			// 
			// button11
			// 
			this.button11.Location = new System.Drawing.Point(22, 52);
			this.button11.Name = "button11";
			this.button11.Size = new System.Drawing.Size(66, 22);
			this.button11.TabIndex = 10;
			this.button11.Text = "Hooks ...";
			this.button11.Click += new System.EventHandler(this.button_DefineHooks);
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(6, 22);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(42, 20);
			this.label15.TabIndex = 7;
			this.label15.Text = "Trigger";
			// 
			// label13
			// 
			this.label13.AccessibleDescription = "Events with a time less the threshold will be disabled";
			this.label13.Location = new System.Drawing.Point(130, 50);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(79, 26);
			this.label13.TabIndex = 6;
			this.label13.Text = "Threshold time\r\nmicrosec\r\n";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// comboBox1
			// 
			this.comboBox1.AccessibleName = "TriggerFunction";
			this.comboBox1.Items.AddRange(new object[] {
            "<always>",
            "<never>"});
			this.comboBox1.Location = new System.Drawing.Point(52, 20);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(245, 21);
			this.comboBox1.TabIndex = 0;
			this.comboBox1.Text = "<always>";
			this.comboBox1.SelectionChangeCommitted += new System.EventHandler(this.comboBox1_SelectionChangeCommitted);
			this.comboBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox1_KeyDown);
			// 
			// buttonSymbols
			// 
			this.buttonSymbols.Enabled = false;
			this.buttonSymbols.Location = new System.Drawing.Point(303, 21);
			this.buttonSymbols.Name = "buttonSymbols";
			this.buttonSymbols.Size = new System.Drawing.Size(22, 20);
			this.buttonSymbols.TabIndex = 1;
			this.buttonSymbols.Text = "...";
			this.buttonSymbols.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.toolTip1.SetToolTip(this.buttonSymbols, "View all trigger functions");
			this.buttonSymbols.Click += new System.EventHandler(this.buttonSymbols_Click);
			// 
			// tabPage5
			// 
			this.tabPage5.Controls.Add(this.richTextBox1);
			this.tabPage5.Controls.Add(this.radioButton_TerminateProcess);
			this.tabPage5.Controls.Add(this.radioButton_ExitProcess);
			this.tabPage5.Controls.Add(this.radioButton_Detach);
			this.tabPage5.Location = new System.Drawing.Point(4, 22);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Size = new System.Drawing.Size(343, 258);
			this.tabPage5.TabIndex = 4;
			this.tabPage5.Text = "Stop";
			// 
			// richTextBox1
			// 
			this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBox1.BulletIndent = 1;
			this.richTextBox1.Location = new System.Drawing.Point(29, 21);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
			this.richTextBox1.Size = new System.Drawing.Size(285, 170);
			this.richTextBox1.TabIndex = 10;
			this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
			// 
			// radioButton_TerminateProcess
			// 
			this.radioButton_TerminateProcess.Checked = true;
			this.radioButton_TerminateProcess.Location = new System.Drawing.Point(217, 208);
			this.radioButton_TerminateProcess.Name = "radioButton_TerminateProcess";
			this.radioButton_TerminateProcess.Size = new System.Drawing.Size(120, 24);
			this.radioButton_TerminateProcess.TabIndex = 7;
			this.radioButton_TerminateProcess.TabStop = true;
			this.radioButton_TerminateProcess.Text = "TerminateProcess";
			// 
			// radioButton_ExitProcess
			// 
			this.radioButton_ExitProcess.Location = new System.Drawing.Point(123, 208);
			this.radioButton_ExitProcess.Name = "radioButton_ExitProcess";
			this.radioButton_ExitProcess.Size = new System.Drawing.Size(88, 24);
			this.radioButton_ExitProcess.TabIndex = 6;
			this.radioButton_ExitProcess.Text = "ExitProcess";
			// 
			// radioButton_Detach
			// 
			this.radioButton_Detach.Location = new System.Drawing.Point(32, 208);
			this.radioButton_Detach.Name = "radioButton_Detach";
			this.radioButton_Detach.Size = new System.Drawing.Size(88, 24);
			this.radioButton_Detach.TabIndex = 5;
			this.radioButton_Detach.Text = "Detach";
			// 
			// tabPage6
			// 
			this.tabPage6.Controls.Add(this.textBox2);
			this.tabPage6.Location = new System.Drawing.Point(4, 22);
			this.tabPage6.Name = "tabPage6";
			this.tabPage6.Size = new System.Drawing.Size(343, 258);
			this.tabPage6.TabIndex = 5;
			this.tabPage6.Text = "Close";
			// 
			// textBox2
			// 
			this.textBox2.BackColor = System.Drawing.SystemColors.Control;
			this.textBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox2.Location = new System.Drawing.Point(36, 35);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(258, 133);
			this.textBox2.TabIndex = 3;
			this.textBox2.Text = resources.GetString("textBox2.Text");
			// 
			// buttonNext
			// 
			this.buttonNext.Location = new System.Drawing.Point(183, 297);
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Size = new System.Drawing.Size(72, 24);
			this.buttonNext.TabIndex = 2;
			this.buttonNext.Text = "Next >";
			this.buttonNext.Click += new System.EventHandler(this.NextButton_Click);
			// 
			// buttonPrev
			// 
			this.buttonPrev.Location = new System.Drawing.Point(111, 297);
			this.buttonPrev.Name = "buttonPrev";
			this.buttonPrev.Size = new System.Drawing.Size(72, 24);
			this.buttonPrev.TabIndex = 3;
			this.buttonPrev.Text = "< Prev";
			this.buttonPrev.Click += new System.EventHandler(this.PrevButton_Click);
			// 
			// buttonHide
			// 
			this.buttonHide.Location = new System.Drawing.Point(20, 297);
			this.buttonHide.Name = "buttonHide";
			this.buttonHide.Size = new System.Drawing.Size(40, 21);
			this.buttonHide.TabIndex = 5;
			this.buttonHide.Text = "Hide";
			this.toolTip1.SetToolTip(this.buttonHide, "Hide this wizard, unhide in Options menu");
			this.buttonHide.UseVisualStyleBackColor = true;
			this.buttonHide.Click += new System.EventHandler(this.buttonHide_Click);
			// 
			// buttonHelp
			// 
			this.buttonHelp.Location = new System.Drawing.Point(306, 297);
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.Size = new System.Drawing.Size(40, 21);
			this.buttonHelp.TabIndex = 4;
			this.buttonHelp.Text = "Help";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// ProfilerWizardForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(370, 337);
			this.Controls.Add(this.buttonHide);
			this.Controls.Add(this.buttonHelp);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.buttonNext);
			this.Controls.Add(this.buttonPrev);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProfilerWizardForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.ProfilerWizardForm_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.tabControl2.ResumeLayout(false);
			this.tpNative.ResumeLayout(false);
			this.tpNative.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.stackWalkDepthNC)).EndInit();
			this.tpManaged.ResumeLayout(false);
			this.tpViewers.ResumeLayout(false);
			this.tpFastBuffer.ResumeLayout(false);
			this.gbProcessAffinity.ResumeLayout(false);
			this.gbProcessAffinity.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ncProcessorAffinity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.FastBufferSizeNC)).EndInit();
			this.tpCustom.ResumeLayout(false);
			this.tpCustom.PerformLayout();
			this.tabPage4.ResumeLayout(false);
			this.TransitionsTabControl.ResumeLayout(false);
			this.tabPage7.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.tabPage8.ResumeLayout(false);
			this.WaitAfterNormalExit.ResumeLayout(false);
			this.FastBuffer.ResumeLayout(false);
			this.FastBuffer.PerformLayout();
			this.gbFunctionCalls.ResumeLayout(false);
			this.tabPage5.ResumeLayout(false);
			this.tabPage6.ResumeLayout(false);
			this.tabPage6.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The system close command only hides the window, so the wizard keeps its state and the
		/// running session, and it can be shown again.
		/// </summary>
		protected override void WndProc( ref Message m )
		{
			if ( m.Msg == 0x112 && (int)m.WParam == 0xF060 )
			{
				// Close button was clicked
				Hide();
				return;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Also bound to a double-click on the project list, so double-clicking a project moves
		/// forward just like Next.
		/// </summary>
		private void NextButton_Click(object sender, System.EventArgs e)
		{
			commander.Exec("ProfilingController.NextTabPage");
		}

		private void PrevButton_Click(object sender, System.EventArgs e)
		{
			commander.Exec("ProfilingController.PrevTabPage");
		}

		private void EnterStateBackward()
		{
			EnterState();
		}

		/// <summary>
		/// Only Target, Setup and Stop can step back; from Open, Running and Close the wizard only
		/// moves forward (Running can also be left through ForcePrevTabPage).
		/// </summary>
		private bool CanLeaveStateBackward()
		{
			switch (stateName)
			{
				case "Target":  return true;
				case "Setup":  return true;
				case "Stop":  return true;
			}
			return false;
		}

		/// <summary>
		/// Saves the page through LeaveState, then undoes what entering this page set up.
		/// </summary>
		private void LeaveStateBackward()
		{
			LeaveState();
			switch (stateName)
			{
				// Stepping back from Target to Open leaves the project: it saves localSettings.xml
				// while still in the project directory, then pops the directory and variables
				// pushed when Open was left forward.
				case "Target":
					// Get out of the project
					Settings.Project.WriteToFile("localSettings.xml");
					commander.Execute("CurDir.Pop");
					commander.Execute("VarsPop");
					break;

				// Reached only through ForcePrevTabPage (Cancel or a failed attach); it tears down
				// the session that entering Running built.
				case "Running":
					commander.Execute("Target.Close");
					commander.Execute("Pipe.transact TerminateProcess 0");
					commander.Execute("dbgSym.Uninit");
					commander.Execute("SharedBuffer.Close");
					commander.Execute("Main.CloseViewers");
					break;
			}
		}

		/// <summary>
		/// Lists the subdirectories of the current directory, which is the projects root while on
		/// Open, as project names, and reselects the active project if it is still there.
		/// </summary>
		private void LoadProjectNames()
		{
			textBoxProjectsPath.Text = Directory.GetCurrentDirectory();
			string[] dirs = Directory.GetDirectories(".");	
			listBoxProjects.Items.Clear();
			foreach (string d in dirs)
				listBoxProjects.Items.Add(Path.GetFileName(d));

			// Select project if it is the correct name
			int found = listBoxProjects.FindStringExact(textBox_ProjectName.Text);
			if (found >= 0)
				listBoxProjects.SetSelected(found, true);
		}

		/// <summary>
		/// Shared by both directions: replays the page's saved settings into its controls and
		/// refreshes the caption.
		/// </summary>
		private void EnterState()
		{
			ReadPageSettings();
			switch (stateName)
			{
				case "Open":  LoadProjectNames();  break;
			}
			this.Text = "Profiling Controller: " + textBox_ProjectName.Text;
		}

		/// <summary>
		/// Forward entry does the page's real work; most of it is in the Running case, which brings
		/// up the whole profiling session.
		/// </summary>
		private void EnterStateForward()
		{
			EnterState();
			switch (stateName)
			{
				case "Setup":
					// Suspending first is offered only for Launch (index 0); attached processes
					// are already running.
					suspendBeforeRunning_checkBox.Enabled = this.cb_StartMode.SelectedIndex == 0;
					break;

				// The order matters: the buffers exist before the target starts, the pipe opens
				// before anything is sent, and hooks are built before RunResume can send them.
				case "Running":
					this.checkBox_FastBuffer.Checked = true;
					this.TransitionsTabControl.SelectedIndex = 0;

					if (!File.Exists("ManagedHookCriteria.txt"))
						StringCollectionCommands.WriteToFile(commander.GetVar("@ManagedHookCriteria") as StringCollection, "ManagedHookCriteria.txt");

					// Set up the buffers
					string bufferFilename = commander.GetVarStr("@SlowBufferName");
					string fullFilename = bufferFilename;
					// A bare file name is anchored to the current directory, which is the project
					// directory here; for example "slow.buf" in C:\p\proj becomes
					// C:\p\proj\slow.buf, and the EndsWith check avoids a doubled separator at a
					// drive root such as C:\.
					if (Path.GetDirectoryName(bufferFilename)==string.Empty)
					{
						if (Environment.CurrentDirectory.EndsWith ("\\"))
							fullFilename = Environment.CurrentDirectory + bufferFilename;
						else
							fullFilename = Environment.CurrentDirectory + "\\" + bufferFilename;
					}
					commander.SetVar("@SlowBufferFullName", fullFilename);
					commander.Execute("SharedBuffer.Create @FastBufferName @FastBuffer.Mode @FastBuffer.Size @SlowBufferFullName");

					// Which managed options are selected
					managedOptions = commander.GetVarNames(@"@Managed\.Track\..*");
					// Any single managed tracking option set to "True" switches the launch to the
					// managed variant.
					bManagedOptions = false;
					foreach (string option in managedOptions)
						if (commander.GetVarStr(option) == "True")
							bManagedOptions = true;

					// Launch the target
					if (cb_StartMode.SelectedIndex == 0)
					{
						if (bManagedOptions)
							commander.Execute("@processId = Target.LaunchManagedSuspended @Target.Name @Target.Args @Target.InitDir");
						else
							commander.Execute("@processId = Target.LaunchNativeSuspended @Target.Name @Target.Args @Target.InitDir");
					}
					// Target already exists
					else if (cb_StartMode.SelectedIndex >= 1)
					{
						int processId = -1;

						// Attach by name matches the full main-module path, ignoring case, against
						// the Name box. Processes whose modules cannot be read throw and are
						// skipped, and each Process object is disposed whether or not it matched.
						if (cb_StartMode.SelectedIndex == 1)
						{
							// Find process with specified name
							foreach (Process p in Process.GetProcesses())
							{
								try
								{
									if (string.Compare(p.MainModule.FileName, textBoxAppName.Text, true) == 0)
									{
										processId = p.Id;
										break;
									}
								}
								catch (Exception)
								{}
								finally
								{
									p.Dispose();
								}
							}
						}

						// Attach by processId always gets here, and attach by name gets here when
						// no match was found; the process dialog supplies an id, and any text that
						// does not parse leaves -1.
						if (processId == -1)
						{
							string input = commander.Exec("Dialog.Processes", 0, this) as string;
							if (input != null)
							{
								try
								{
									processId = Int32.Parse(input);
								}
								catch (Exception)
								{}
							}
						}

						// Without a valid id the wizard falls back to Setup, and ForcePrevTabPage
						// runs the Running teardown on the buffers created above.
						if (processId == -1)
						{
							commander.WriteErrorLine("Illegal processId");
							ForcePrevTabPage();
							return;
						}

						// Inject DrariRio
						commander.SetVar("@processId", processId.ToString());
						commander.Execute("Target.Inject @processId");
					}

					// RecvWait comes right after opening the pipe, so the later Transact calls go
					// to a client that is already connected.
					commander.Execute("Pipe.OpenDrariRioClient @processId");
					commander.Execute("Pipe.RecvWait");
					commander.Execute(string.Format("Pipe.Transact Sys.SetProcessAffinity {0}", this.ncProcessorAffinity.Value));
					commander.Execute(string.Format("Pipe.Transact OpenEventBuffers \"{0}\" \"{1}\"", commander.GetVarStr("@FastBufferName"), commander.GetVarStr("@SlowBufferFullName")));
					commander.Execute(string.Format("Pipe.Transact FastBuffer.Enable {0}", this.checkBox_FastBuffer.Checked.ToString()));

					// Load native dll hook table(s)
					StringCollection dllNames = commander.GetVar("@Preload.Filenames") as StringCollection;
					if (dllNames != null)
					{
						foreach (string filename in dllNames)
						{
							uint dllLoadFlags = 8;		// LOAD_WITH_ALTERED_SEARCH_PATH is always included		
							commander.Execute(string.Format("Pipe.Transact LoadLibraryEx \"{0}\" {1}", filename, dllLoadFlags));
						}
					}

					commander.Execute("dbgSym.Init @processId");

					// Create viewers that are set to auto-create
					int nViewers = 0;
					// Viewer variables whose value is "True" start the viewer named by the rest of
					// the variable name; for example @Viewers.Create.X starts viewer X.
					foreach (object obj in commander.GetVarNames(@"^@Viewers\.Create\."))
					{
						string name = obj as string;
						if (commander.GetVarStr(name) == "True")
						{
							name = name.Replace("@Viewers.Create.", "");
							commander.Execute("Main.StartNamedViewer " + name);
							nViewers++;
						}
					}

					// Display command choose if needed...then profiling can be turned ON
					if (nViewers > 0)
						commander.Execute("CommandUI.LoadCommandChooser");

					// The hook file directory is refreshed before the hooks are built, and hooks
					// are built only when native function call instrumentation is on.
					NativeHookFiles.UpdateDirectory();
					
					if (commander.GetVarStr("@Native.Instrument_function_calls") == "True")
						NativeHookFiles.Build();

					// UI
					this.buttonResume.Enabled = true;
					this.buttonCancel.Enabled = true;
					this.groupBox3.Enabled = true;
					this.groupBox3.Text = "Running suspended";
					this.buttonNext.Enabled = false;

					// The form stays suspended on Running, waiting for Resume, only when it is
					// visible, "Suspend before running" is checked and the start mode is Launch;
					// in every other case it resumes at once.
					if ((!Visible) || suspendBeforeRunning_checkBox.Checked == false || cb_StartMode.SelectedIndex > 0)
						RunResume();
					break;
			}
		}

		/// <summary>
		/// Forward is refused only on Open, when the project directory cannot be created; all other
		/// pages can always move on.
		/// </summary>
		private bool CanLeaveStateForward()
		{
			switch (stateName)
			{
				case "Open":
					try
					{
						Directory.CreateDirectory(textBox_ProjectName.Text);
					}
					catch (Exception ex)
					{
						commander.WriteErrorLine(ex.Message);
						return false;
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// Runs on both forward and backward exits, so the page's controls are always saved to
		/// init&lt;Page&gt;.txt in the current directory.
		/// </summary>
		private void LeaveState()
		{
			switch (stateName)
			{
				case "Target":
				{
					string oldExeName = commander.GetVarStr("@Target.Name");
					// A changed target exe makes existing .gcSym files stale; the user can delete
					// them together with the matching .gcSym.bat files.
					if (oldExeName != textBoxAppName.Text)
					{
						string[] files = Directory.GetFiles(".", "*.gcSym");
						if (files.Length > 0)
						{
							if (MessageBox.Show(this, "The target has changed. Do you want DrariRio to create a new symbol file (.gcSym) for the new target exe, and remove the old .gcSym files from this DrariRio project?", "DrariRio", MessageBoxButtons.YesNo) == DialogResult.Yes)
							{
								commander.Exec("dos", "del *.gcSym");
								
								// Tell DrariRio to recreate new symbol file name at next default launch
								commander.Exec("dos", "del *.gcSym.bat");
							}
						}
					}
					break;
				}
			}

			WritePageSettings();
		}

		/// <summary>
		/// Saves the page, then sets up what the next page expects.
		/// </summary>
		private void LeaveStateForward()
		{
			LeaveState();
			switch (stateName)
			{
				case "Open":
					string projName = textBox_ProjectName.Text;
					try
					{
						Directory.CreateDirectory(projName);
					}
					catch (Exception e)
					{
						commander.WriteErrorLine(e.Message);
					}

					// Pushes the variables and the directory before moving into the project, so
					// that LeaveStateBackward from Target or the Close page can pop back to the
					// projects root.
					commander.Execute("VarsPush");
					commander.Execute("CurDir.Push");
					string fullName = string.Format("{0}\\{1}", Directory.GetCurrentDirectory(), projName);
					commander.SetVar("@ProjectDir", fullName);
					commander.Execute("CurDir.Set @ProjectDir");
					Settings.Project.ReadFromFile("localSettings.xml");
					break;

				case "Stop":
					// The stop action is chosen by the Stop page's radio buttons, checked in the
					// order Detach, ExitProcess, TerminateProcess, and is sent only while the
					// target is still alive.
					if (! Main.targetInfo.IsAppExited())
					{
						if (commander.GetVarStr("@Stop.Detach") == "True")
							commander.Execute("Pipe.transact DetachDrariRio");
						else if (commander.GetVarStr("@Stop.ExitProcess") == "True")
							commander.Execute("Pipe.transact ExitProcess 0");
						else if (commander.GetVarStr("@Stop.TerminateProcess") == "True")
							commander.Execute("Pipe.transact TerminateProcess 0");
					}
					break;

				// Tears down the session in a fixed order, saves project settings while still
				// inside the project directory, then pops back to the projects root.
				case "Close":
					commander.Execute("dbgSym.Uninit");
					commander.Execute("SharedBuffer.Close");
					commander.Execute("Target.Close");
					commander.Execute("Main.CloseViewers");
					Settings.Project.WriteToFile("localSettings.xml");
					commander.Execute("CurDir.Pop");
					commander.Execute("VarsPop");
					break;
			}
		}

		private void SetTriggerFunc(string name)
		{
			commander.Execute(string.Format("Pipe.transact SetTriggerFunc {0}", Misc.Misc.Quote(name)));
		}

		/// <summary>
		/// Sends the trigger to the target and moves the name to the end of the combo list, so
		/// choosing it again never adds a duplicate entry; a null name from a cancelled picker does
		/// nothing.
		/// </summary>
		[CommandInfo("","","")]
		private void SetTriggerFunction(string name)
		{
			if (name == null)
				return;
			
			SetTriggerFunc(name);
			this.comboBox1.Items.Remove(name);
			this.comboBox1.Items.Add(name);
			this.comboBox1.Text = name;
		}

		[CommandInfo("","","Get the state name")]
		private string GetStateName()
		{
			return stateName;
		}

		/// <summary>
		/// Returns the visibility that results, not the value asked for.
		/// </summary>
		[CommandInfo("", "", "")]
		private bool SetVisible(bool bVal)
		{
			this.Visible = bVal;
			return this.Visible;
		}
        
		/// <summary>
		/// Because only Open can refuse a forward move, this normally walks forward from any page
		/// and wraps from Close to Open; the backward and forced branches handle the case where
		/// Open cannot be left.
		/// </summary>
		[CommandInfo("", "", "Go to Open tab page")]
		private string FirstTabPage()
		{
			while (GetStateName() != "Open")
			{
				if (CanLeaveStateForward() == true)
					NextTabPage();
				else if (CanLeaveStateBackward() == true)
					PrevTabPage();
				else
					ForcePrevTabPage();
			}

			return GetStateName();
		}

		/// <summary>
		/// Stops early and reports the page it reached when a forward step is refused, which only
		/// happens on Open.
		/// </summary>
		[CommandInfo("", "", "Go to Close tab page")]
		private string LastTabPage()
		{
			while (GetStateName() != "Close")
			{
				if (CanLeaveStateForward() == true)
					NextTabPage();
				else
					break;
			}

			return GetStateName();
		}

		/// <summary>
		/// Both the form and the cursor are busy for the whole transition, and the previous Enabled
		/// value is restored, so nested calls keep the caller's state.
		/// </summary>
		[CommandInfo("", "", "Go to next tab page")]
		private string NextTabPage()
		{
			bool bVal = this.Enabled;
			this.Enabled = false;
			if (CanLeaveStateForward() == true)
			{
				using (new WaitCursor())
				{
					LeaveStateForward();
					int sel = tabControl1.SelectedIndex;
					// After the last page (Close) the wizard wraps to the first page (Open) to
					// start a new session.
					if (sel < tabControl1.TabCount - 1)
						sel++;
					else
						sel = 0;
					// The state is set before the tab is selected so that SelectedIndexChanged
					// sees a match and enables the page.
					stateName = tabControl1.TabPages[sel].Text;
					tabControl1.SelectedIndex = sel;
					UpdateToolStrip();
					EnterStateForward();
				}
			}
			this.Enabled = bVal;
			return stateName;
		}

		/// <summary>
		/// Mirrors NextTabPage but goes backward; wrapping from the first page to the last never
		/// happens, because Open cannot be left backward.
		/// </summary>
		[CommandInfo("", "", "Go to previous tab page")]
		private string PrevTabPage()
		{
			bool bVal = this.Enabled;
			this.Enabled = false;
			if (CanLeaveStateBackward() == true)
			{
				using (new WaitCursor())
				{
					LeaveStateBackward();
					int sel = tabControl1.SelectedIndex;
					if (sel > 0)
						sel--;
					else
						sel = tabControl1.TabCount - 1;
					stateName = tabControl1.TabPages[sel].Text;
					tabControl1.SelectedIndex = sel;
					UpdateToolStrip();
					EnterStateBackward();
				}
			}
			this.Enabled = bVal;
			return stateName;
		}

		/// <summary>
		/// A name is rejected when it is blank or contains characters that are invalid in file
		/// names or paths, since it becomes a directory name.
		/// </summary>
		private bool ValidProjectName()
		{
			if (textBox_ProjectName.Text.Trim() == string.Empty)
				return false;
			return textBox_ProjectName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
				&& textBox_ProjectName.Text.IndexOfAny(Path.GetInvalidPathChars()) < 0;
		}

		/// <summary>
		/// Decides only the Next button and the tool strip; commanded transitions check
		/// CanLeaveStateForward instead.
		/// </summary>
		private bool CanMoveForward()
		{
			switch (tabControl1.SelectedTab.Text)
			{
				case "Open":
					return ValidProjectName();

				// On Running, Next stays off until RunResume has disabled the Resume button.
				case "Running":
					return !buttonResume.Enabled;
			}
			return true;
		}

		public bool CanMoveBackward()
		{
			switch (tabControl1.SelectedTab.Text)
			{
				case "Target":  return true;
				case "Setup":  return true;
				case "Stop":  return true;
			}
			return false;
		}

		private void UpdateButtons()
		{
			EnablePrevButton = CanMoveBackward();
			EnableNextButton = CanMoveForward();
		}

		/// <summary>
		/// A tab the user clicks that is not the current state is shown but disabled, and both
		/// navigation buttons are turned off, so the wizard can only be moved by its own
		/// transitions.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TabPage tp = tabControl1.SelectedTab;
			if (tp.Text == stateName)
			{
				tp.Enabled = true;
				UpdateButtons();
			}
			else
			{
				tp.Enabled = false;
				EnableNextButton = false;
				EnablePrevButton = false;
			}
		}

		private void ProfilerWizardForm_Load(object sender, System.EventArgs e)
		{
		}
	
		/// <summary>
		/// Changes the project name only while on Open, because the other pages already work inside
		/// a project directory.
		/// </summary>
		[CommandInfo("", "", "Must be in Open tab")]
		private bool SetProjectName(string directoryName)
		{
			if (this.stateName == "Open")
			{				
				this.textBox_ProjectName.Text = directoryName;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Goes through the command so the name change runs the Open-only check in SetProjectName.
		/// </summary>
		private void listBoxProjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.listBoxProjects.SelectedIndex >= 0)
				commander.Exec("ProfilingController.SetProjectName", this.listBoxProjects.SelectedItem.ToString());
		}

		/// <summary>
		/// Creates a new project and, when an exe was chosen, saves its Target page settings into
		/// the new project directory straight away.
		/// </summary>
		private void button6_Click(object sender, System.EventArgs e)
		{
			newProjectForm npf = new newProjectForm();
			npf.StartPosition = FormStartPosition.CenterParent;
			if (npf.ShowDialog(this) == DialogResult.OK)
			{
				textBox_ProjectName.Text = npf.newProjectName;
				if (npf.exeFilename != null)
				{	
					// Reads the current variables into the Target controls first, so the saved
					// file keeps the current values for everything other than the new exe and its
					// folder.
					commander.Exec("ReadControlValues", tabPage2.Controls);
					SetTargetName(npf.exeFilename);
					// Enters the project directory only long enough to write initTarget.txt there,
					// then restores the variables and the directory.
					commander.Exec("VarsPush");
					commander.Exec("CurDir.Push");
					commander.Exec("CurDir.Set", npf.newProjectName);
					WritePageSettings(tabPage2);
					commander.Exec("CurDir.Pop");
					commander.Exec("VarsPop");
				}
				LoadProjectNames();
			}
		}

		private bool EnablePrevButton
		{
			set { buttonPrev.Enabled = value; }
		}

		private bool EnableNextButton
		{
			set { buttonNext.Enabled = value; }
		}

		/// <summary>
		/// Of the page items on the tool strip, only the current page's item is enabled; the "&lt;"
		/// and "&gt;" items follow the same rules as the Prev and Next buttons.
		/// </summary>
		private void UpdateToolStrip()
		{
			MyToolStrip toolStrip = MainForm.mainForm.myToolStrip;
			foreach (TabPage tp in tabControl1.TabPages)
				toolStrip.EnableItem(tp.Text, tabControl1.SelectedTab == tp);
			toolStrip.EnableItem("<", CanMoveBackward());
			toolStrip.EnableItem(">", CanMoveForward());
		}

		private void process_Exited(object sender, System.EventArgs e)
		{
		}


		/// <summary>
		/// The page's script runs first and the controls are read afterwards, so values set by the
		/// script reach the controls.
		/// </summary>
		private void ReadPageSettings(TabPage tp)
		{
			string s = string.Format("init{0}.txt", tp.Text);
			commander.Exec("RunIfExists", s);			
			commander.Exec("ReadControlValues", tp.Controls);
			commander.Exec("Target.UpdateMainTitle");
		}

		private void ReadPageSettings()
		{
			ReadPageSettings(tabControl1.SelectedTab);
		}

		private void WritePageSettings(TabPage tp)
		{
			string s = string.Format("init{0}.txt", tp.Text);
			// Output is silenced while the controls are written, and the previous Silent value is
			// put back afterwards.
			bool bVal = (bool)commander.Exec("Silent", true);
			commander.Exec("WriteControlValues", tp.Controls, s);
			commander.Exec("Silent", bVal);
		}

		private void WritePageSettings()
		{
			WritePageSettings(tabControl1.SelectedTab);
		}
	
		/// <summary>
		/// The caption shows "&lt;no project&gt;" until the name would make a usable directory.
		/// </summary>
		private void textBox_ProjectName_TextChanged(object sender, System.EventArgs e)
		{
			UpdateButtons();
			if (ValidProjectName())
				this.Text = "Profiling Controller: " + textBox_ProjectName.Text;
			else
				this.Text = "Profiling Controller: <no project>";
		}

		private void textBoxArgs_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
	
		}

		private void button12_Click(object sender, System.EventArgs e)
		{
			Hide();
		}

		/// <summary>
		/// Tab headers are owner-drawn: only the tab matching stateName has black text and the rest
		/// are grey, and the selected tab's background is extended down 2 pixels.
		/// </summary>
		private void tabControl1_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{			
			Graphics g = e.Graphics;
			TabPage curTab  = this.tabControl1.TabPages[e.Index];
			Font    tabFont = e.Font;
 
			// Make the selected tab rect back larger than usual...paint the entire backround up to top of tab.
			if (curTab == tabControl1.SelectedTab)
			{
				Rectangle r = e.Bounds;
				r.Height += 2;
				g.FillRectangle(SystemBrushes.Control, r);
			}
 
			// Draw string. Center the text.
			Rectangle irect = this.tabControl1.GetTabRect(e.Index);
			Brush tb;
			if (curTab.Text == this.stateName)
				tb = Brushes.Black;
			else
				tb = Brushes.DarkGray;
			StringFormat sf =   new StringFormat();
			sf.Alignment = StringAlignment.Center;
			irect.Y += 3;
			g.DrawString(curTab.Text, tabFont, tb, irect, sf);
			sf.Dispose();
		}

		private void textBox5_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void buttonResume_Click(object sender, System.EventArgs e)
		{
			commander.Exec("ProfilingController.RunResume");
		}

		/// <summary>
		/// The trigger function is sent only on Enter, so partial typing is never sent to the
		/// target.
		/// </summary>
		private void comboBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			toolTip1.SetToolTip(cb, "Press ENTER to set Trigger function");
			if (e.KeyCode == Keys.Return)
			{
				SetTriggerFunc(cb.Text);
			}
		}

		private void comboBox1_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			SetTriggerFunc(cb.SelectedItem.ToString());
		}

		private void buttonSymbols_Click(object sender, System.EventArgs e)
		{
			SymbolsForm symForm = new SymbolsForm();
			symForm.StartPosition = FormStartPosition.CenterParent;
			if (symForm.ShowDialog(this) == DialogResult.OK)
				SetTriggerFunction(symForm.result);
		}

		/// <summary>
		/// A close by the user only hides the form; other close reasons, such as the application
		/// exiting, go to the base handler.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				Hide();
			}
			else
				base.OnFormClosing (e);
		}
		/// <summary>
		/// Steps back without asking CanLeaveStateBackward, so Running can be abandoned (by Cancel
		/// or a failed attach) even though it normally never goes back.
		/// </summary>
		private void ForcePrevTabPage()
		{
			LeaveStateBackward();
			int sel = tabControl1.SelectedIndex;
			stateName = tabControl1.TabPages[--sel].Text;
			tabControl1.SelectedIndex = sel;
			EnterStateBackward();
			UpdateToolStrip();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			ForcePrevTabPage();
		}

		private void button1_Click_1(object sender, System.EventArgs e)
		{
			commander.Execute("Pipe.Transact DebugBreak");
		}

		private void button_SetProjRoot_Click(object sender, System.EventArgs e)
		{
			if (Globals.ProjectsPathForm())
				LoadProjectNames();
		}

		/// <summary>
		/// Resends the whole ManagedHookCriteria.txt as one open/add/close sequence, but only if
		/// the file was written after lastTime.
		/// </summary>
		private void OutputManagedHooks(DateTime lastTime)
		{
			string filename = "ManagedHookCriteria.txt";
			if (File.GetLastWriteTime(filename) > lastTime)
			{
				StringCollection lines = StringCollectionCommands.ReadFromFile(filename);
				if (lines != null)
				{
					commander.Execute("Pipe.Transact Managed.OpenFuncHooks");
					foreach (string line in lines)
						commander.Execute(string.Format("Pipe.Transact Managed.AddHookCriteria {0}", line));
					commander.Execute("Pipe.Transact Managed.CloseFuncHooks");
				}
			}
		}

		/// <summary>
		/// Sends the hook safety level and any hook files changed since lastTime; passing
		/// DateTime(1,1,1) sends everything. Both this form and the main form are disabled
		/// meanwhile and restored to their earlier states.
		/// </summary>
		[CommandInfo("","","")]
		private void OutputHooks(DateTime lastTime)
		{
			using (new WaitCursor())
			{
				// Disable form and main form temporarily
				bool val = this.Enabled;
				this.Enabled = false;
				bool mainval = MainForm.mainForm.Enabled;
				MainForm.mainForm.Enabled = false;
				commander.Execute(string.Format("Pipe.Transact SetDefaultHookSafety {0}", defaultHookSafety.curValue));
				if (commander.GetVarStr("@Native.Instrument_function_calls") == "True")
					NativeHookFiles.Output(lastTime);
				if (commander.GetVarStr("@Managed.Track.Function_call/returns")=="True")
					OutputManagedHooks(lastTime);
				MainForm.mainForm.Enabled = mainval;
				this.Enabled = val;
			}
		}

		/// <summary>
		/// Completes the Running setup on the target: custom commands, tracking options, managed
		/// options, exit option, hooks, threshold and trigger; it then resumes a launched target
		/// and switches the UI to the resumed state.
		/// </summary>
		[CommandInfo("","","")]
		public void RunResume()
		{
			using (new WaitCursor())
			{
				// Each line of the Custom page's commands runs in order before any tracking is
				// turned on.
				StringCollection customCommands = commander.GetVar("@Custom.Commands") as StringCollection;
				if (customCommands != null)
					foreach (string s in customCommands)
						commander.Execute(s);

				// Track DLL loads - are not part of kernel32 tracking...have to track with hooks
				if (commander.GetVarStr("@TrackDllLoad")=="True")
				{
					// Track LoadLibraryEx - Xp Csr, XP Svchosts, W2K Csr
					object obj = commander.Execute("Pipe.TransactResult Track.LdrpMapDll@24 true 0x1c53f 0x0000a868");
					// The LdrpMapDll variants are tried in turn until one returns "=ok"; if none
					// does, LoadLibrary tracking is used instead.
					if ((obj == null)  ||  ((obj as string) != "=ok"))
						obj = commander.Execute("Pipe.TransactResult Track.LdrpMapDll@28 true 0x2e254 0x0000d068");
					if ((obj == null)  ||  ((obj as string) != "=ok"))
						obj = commander.Execute("Pipe.TransactResult Track.LdrpMapDll@28 true 0x34a6f 0x0000b868");
					if ((obj == null)  ||  ((obj as string) != "=ok"))
						commander.Execute("Pipe.Transact Track.LoadLibrary true");
				}

				commander.Execute(string.Format("Pipe.Transact Native.StackWalkMode {0}", commander.GetVarStr("@Native.Resource_tracking.StackWalkMode")));
				commander.Execute(string.Format("Pipe.Transact Native.StackWalkDepth {0}", commander.GetVarStr("@Native.Resource_tracking.StackWalkDepth")));

				// Each tracking switch is sent only when its variable is exactly "True"; the
				// variable names follow the Native page's group, list and item labels with spaces
				// turned into underscores, so renaming those items changes which variable is read.
				if (commander.GetVarStr("@Native.Resource_tracking.Track.Kernel32_Heap")=="True")
				{
					commander.Execute("Pipe.Transact Native.HeapWalk 0 1");
					commander.Execute("Pipe.Transact Native.TrackKernel32Heaps true");
				}

				if (commander.GetVarStr("@Native.Resource_tracking.Track.Kernel32_Handles")=="True")
					commander.Execute("Pipe.Transact Native.TrackKernel true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.GDI32_Handles")=="True")
					commander.Execute("Pipe.Transact Native.TrackGDI true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.User32_Device_Contexts")=="True")
					commander.Execute("Pipe.Transact Native.TrackHDC true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.Ole32_IMalloc")=="True")
					commander.Execute("Pipe.Transact Native.TrackIMalloc true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.OleAuto32_SysString")=="True")
					commander.Execute("Pipe.Transact Native.TrackSysString true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.User32_Menus")=="True")
					commander.Execute("Pipe.Transact Native.TrackMenu true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.Kernel32_VirtualAlloc")=="True")
					commander.Execute("Pipe.Transact Native.TrackVirtualAlloc true");

				if (commander.GetVarStr("@Native.Resource_tracking.Track.Internal_Profiler_Heap")=="True")
					commander.Execute("Pipe.Transact Native.TrackDrariRioHeap true");

				if (bManagedOptions)
				{
					foreach (string option in managedOptions)
					{
						// Drops the leading '@' so that a variable name such as @Managed.Track.X
						// becomes the pipe command Managed.Track.X, with the variable's value as
						// its argument.
						string method = option.Remove(0,1);
						commander.Execute(string.Format("Pipe.Transact {0} {1}", method, commander.GetVarStr(option)));
					}
				}

				// Important to send exit option as ExitProcess, if target's File->Exit is selected
				SendWaitBeforeExitOption();

				// To be safe - in case user somehow gets GUI disabled
				this.OutputHooks(new System.DateTime(1, 1, 1));

				// The threshold and trigger are taken from the combo text, so typed values that
				// were never confirmed with Enter are sent here.
				this.SetThresholdTime(comboBoxThresholdTime.Text);
				SetTriggerFunc(comboBox1.Text);

				// Only a launched target was created suspended; attached processes are already
				// running.
				if (cb_StartMode.SelectedIndex == 0)
					commander.Execute("Target.ResumeLaunchSuspended");

				// UI
				this.buttonResume.Enabled = false;
				this.buttonCancel.Enabled = false;
				buttonNext.Enabled = true;
				buttonSymbols.Enabled = true;
				this.groupBox3.Enabled = false;
				this.groupBox3.Text = "Run state: resumed";

				// Get notified when target is gone
				Process process = Main.targetInfo.GetProcess();
				// Registers the process_Exited handler on the target process if one is available.
				if (process != null)
				{
					process.Exited += new EventHandler(process_Exited);
				}
				commander.Exec("Target.UpdateMainTitle");

				if (hideAfterResume_checkBox.Checked)
					this.Visible = false;
			}
		}

		/// <summary>
		/// After the dialog saves new managed criteria, the hooks are sent straight away only when
		/// the target has already resumed; otherwise RunResume sends them later.
		/// </summary>
		private void button_DefineHooks(object sender, System.EventArgs e)
		{
			StringCollection fileContents = StringCollectionCommands.ReadFromFile("ManagedHookCriteria.txt");
			int origDefault = defaultHookSafety.curValue;
			DateTime oldTime = System.DateTime.Now;
			HookSetupForm form = new HookSetupForm(fileContents, defaultHookSafety);
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				if (form.managedHookCriteriaOutput!=null)
					StringCollectionCommands.WriteToFile(form.managedHookCriteriaOutput, "ManagedHookCriteria.txt");
				// Lowering the default safety can affect hooks whose files did not change, so
				// everything is resent; otherwise only files written since the dialog opened are
				// sent.
				if (this.buttonResume.Enabled == false)
				{
					// Possible change
					if (defaultHookSafety.curValue < origDefault)
						this.OutputHooks(new DateTime(1,1,1));
					else		// No change
						this.OutputHooks(oldTime);
				}
			}
		}

		private void buttonNativeCheckAll_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < checkedListBox_Native.Items.Count; i++)
				checkedListBox_Native.SetItemChecked(i, true);
		}

		private void buttonNativeUncheckAll_Click(object sender, System.EventArgs e)
		{
			for (int i = 0; i < checkedListBox_Native.Items.Count; i++)
				checkedListBox_Native.SetItemChecked(i, false);
		}

		private void comboBoxThresholdTime_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ComboBox cb = sender as ComboBox;
			toolTip1.SetToolTip(cb, "Press ENTER to set Threshold Time");
			if (e.KeyCode == Keys.Return)
			{
				this.SetThresholdTime(cb.Text);
			}
		}
		
		private void SetThresholdTime(string s)
		{
			try
			{
				if (s == "<none>")
				{
					commander.Execute(string.Format("Pipe.transact SetThresholdTime {0}", 0));
				}
				else
				{
					double t = double.Parse(s);
					uint thresh = (uint)(t / 1e6 * Main.debugInfo.GetClkFreq());
					commander.Execute(string.Format("Pipe.transact SetThresholdTime {0}", thresh.ToString()));
				}
			}
			catch (Exception)
			{
				comboBoxThresholdTime.Text = "<none>";
				commander.Execute(string.Format("Pipe.transact SetThresholdTime {0}", 0));
			}
		}
		
		private void comboBoxThresholdTime_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			SetThresholdTime(comboBoxThresholdTime.SelectedItem.ToString());
		}

		private void tabControl1_Selecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e)
		{
		}

		/// <summary>
		/// Launch (0) uses the name, directory and arguments; attach by name (1) uses only the
		/// name; attach by processId (2) uses none of them, because the id is picked when Running
		/// is entered.
		/// </summary>
		private void UpdateTargetButtons()
		{
			bool bLaunch = (cb_StartMode.SelectedIndex == 0);
			bool bAttachByName = cb_StartMode.SelectedIndex == 1;
			bool bAttachByProcessId = cb_StartMode.SelectedIndex == 2;
			textBoxAppName.Enabled = ! bAttachByProcessId;
			buttonPickApp.Enabled = ! bAttachByProcessId;
			label4.Enabled = ! bAttachByProcessId;
			label6.Enabled = bLaunch;
			textBoxInitialDir.Enabled = bLaunch;
			buttonPickDir.Enabled = bLaunch;
			label5.Enabled = bLaunch;
			textBoxArgs.Enabled = bLaunch;

			// Next needs both a name and a directory for Launch, only a name for attach by name,
			// and nothing for attach by processId.
			if (bLaunch)
				buttonNext.Enabled = textBoxAppName.TextLength > 0 && textBoxInitialDir.TextLength > 0;
			else if (bAttachByName)
				buttonNext.Enabled = textBoxAppName.TextLength > 0;
			else
				buttonNext.Enabled = true;
		}

		private void TargetTextChanged(object sender, System.EventArgs e)
		{
			UpdateTargetButtons();
		}

		private void radiobuttonLaunch_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateTargetButtons();
		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this, Globals.InstallationPath + "/DrariRio6.chm", "project/wizard.htm");
		}

		private void textBox_ProcessId_TextChanged(object sender, System.EventArgs e)
		{
			UpdateTargetButtons();
		}

		private void cb_StartMode_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateTargetButtons();
		}

		/// <summary>
		/// Launch mode browses for an exe and presets the initial directory and symbol path to its
		/// folder; attach by name picks from the running processes.
		/// </summary>
		private void buttonPickApp_Click(object sender, System.EventArgs e)
		{
			switch (this.cb_StartMode.SelectedIndex)
			{
				case 0:
				{
					OpenFileDialog ofd = new OpenFileDialog();
					ofd.Filter = "(*.exe)|*.exe";
					ofd.RestoreDirectory = true;
					if (ofd.ShowDialog(this) == DialogResult.OK)
					{
						this.textBoxAppName.Text = ofd.FileName;
						string dir = Path.GetDirectoryName(ofd.FileName);
						this.textBoxInitialDir.Text = dir;
						this.textBoxSymbolPath.Text = dir;
						this.textBoxArgs.Text = "";
					}
					break;
				}
				case 1:
				{
					string result = commander.Exec("Dialog.Processes", 2, this) as string;
					if (result != null)
						textBoxAppName.Text = result;
					break;
				}
			}
		}

		private void buttonPickDir_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			if (this.textBoxInitialDir.Text.Length > 0)
				fbd.SelectedPath = this.textBoxInitialDir.Text;
			if (fbd.ShowDialog() == DialogResult.OK)
				this.textBoxInitialDir.Text = fbd.SelectedPath;
		}

		private void buttonPickSymbolPath_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			if (this.textBoxInitialDir.Text.Length > 0)
				fbd.SelectedPath = this.textBoxInitialDir.Text;
			if (fbd.ShowDialog() == DialogResult.OK)
			{
				// Each chosen folder is appended to the symbol path with ';' as separator, instead
				// of replacing it.
				if (this.textBoxSymbolPath.Text.Length > 0)
					textBoxSymbolPath.Text += ";";
				this.textBoxSymbolPath.Text += fbd.SelectedPath;
			}
		}

		/// <summary>
		/// Keeps the checkbox and the target in step; setting the checkbox to the value it already
		/// has raises no CheckedChanged event, so there is no loop back through this command.
		/// </summary>
		[CommandInfo("", "", "")]
		private string CollectProfileData(bool bOn)
		{
			this.checkBox_FastBuffer.Checked = bOn;
			return commander.Exec("Pipe.transact", string.Format("FastBuffer.Enable {0}", bOn)) as string;
		}

		[CommandInfo("", "", "")]
		private bool TargetNameExists()
		{
			return File.Exists(this.textBoxAppName.Text);
		}

		[CommandInfo("","","")]
		private string SetTargetName(string name)
		{
			this.textBoxAppName.Text = name;
			string dir = Path.GetDirectoryName(name);
			this.textBoxInitialDir.Text = dir;
			return this.textBoxAppName.Text;
		}
		
		[CommandInfo("", "", "0=Launch, 1=Attach by name, 2=Attach by processId")]
		private bool SetStartMode(int mode)
		{
			// Accepts any index below the item count: 0 Launch, 1 attach by name, 2 attach by
			// processId.
			if (mode < this.cb_StartMode.Items.Count)
			{
				this.cb_StartMode.SelectedIndex = mode;
				return true;
			}
			return false;
		}
		
		[CommandInfo("", "", "0=Detach, 1=ExitProcess, 2=TerminateProcess")]
		private bool SetStopMode(int mode)
		{
			switch (mode)
			{
				case 0:
					this.radioButton_TerminateProcess.Checked = false;
					this.radioButton_ExitProcess.Checked = false;
					this.radioButton_Detach.Checked = true;
					break;
				case 1:
					this.radioButton_TerminateProcess.Checked = false;
					this.radioButton_ExitProcess.Checked = true;
					this.radioButton_Detach.Checked = false;
					break;
				case 2:
					this.radioButton_TerminateProcess.Checked = true;
					this.radioButton_ExitProcess.Checked = false;
					this.radioButton_Detach.Checked = false;
					break;
				default:
					return false;
			}
			return true;
		}

		[CommandInfo("", "", "")]
		private string CreateHookFile(string moduleName)
		{
			return NativeHookFiles.Create(moduleName);
		}
		
		/// <summary>
		/// Goes through the command so that scripts and the checkbox share one path to
		/// FastBuffer.Enable.
		/// </summary>
		private void checkBox_FastBuffer_CheckedChanged(object sender, System.EventArgs e)
		{
			commander.Exec("ProfilingController.CollectProfileData", checkBox_FastBuffer.Checked);
		}

		private void buttonHide_Click(object sender, System.EventArgs e)
		{
			Visible = false;
		}

		/// <summary>
		/// Sends the index of the Ending combo, where 0 means exit the target and 1 means wait for
		/// detach.
		/// </summary>
		private void SendWaitBeforeExitOption()
		{
			commander.Exec("Pipe.Transact", string.Format ("WaitBeforeExit {0}", this.ExitOptionsCB.SelectedIndex));
		}

		/// <summary>
		/// Before Resume this does nothing, because RunResume sends the option; after resume the
		/// change is sent at once.
		/// </summary>
		private void ExitOptionsCB_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (! buttonResume.Enabled)
				SendWaitBeforeExitOption();
		}

		private void ExitOptionsCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The menu is rebuilt on every popup, so the delete item names the current selection; with
		/// nothing selected it has no click handler.
		/// </summary>
		private void contextMenu_Popup(object sender, EventArgs e)
		{
			MenuItem item;

			if (this.listBoxProjects.SelectedIndex >= 0)
				item = new MenuItem("Delete project: " + this.listBoxProjects.SelectedItem, new EventHandler(MenuItemClick_DeleteProject));
			else
				item = new MenuItem("Delete project: <no project selected>");
			this.listBoxProjects.ContextMenu.MenuItems.Clear();
			this.listBoxProjects.ContextMenu.MenuItems.Add(item);
		}

		private void MenuItemClick_DeleteProject(object sender, EventArgs e)
		{
			string projName = this.listBoxProjects.SelectedItem as string;
			if (MessageBox.Show(this, "All files in project directory will be deleted: " + projName, "DrariRio user, please confirm", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
			{
				// Close the project and remove the project directory
				try
				{
					// Deletes the project directory and all its contents, relative to the current
					// directory, and then refreshes the list whether or not the delete succeeded.
					Directory.Delete(projName, true);
					this.textBox_ProjectName.Clear();
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, "DrariRio Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				this.LoadProjectNames();
			}
		}
	}
}
