/*
 * Hosts the profiler's main MDI window. The constructor loads viewer factories from plug-in
 * assemblies and builds the menu, toolbar, side tabs, command console and status bar. It then runs
 * startup scripts and command-line commands through the shared commander. Methods marked with
 * CommandInfo are registered with that commander, so menus, toolbar buttons and scripts reach them
 * as commands such as "Main.ShowWizard". Each viewer a factory creates becomes a maximized MDI
 * child with a matching tab, and formList and the tab pages are kept in the same order. Two timers
 * poll: one refreshes the viewers, the other redraws buffer statistics in the status bar.
 */
namespace DrariRio {

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;
	using System.Diagnostics;
	using DrariRio.Types;
	using DrariRio.Util;
	using DrariRio.Misc;
 	using System.Reflection;
	using System.Text;
	using Microsoft.VisualBasic;
    
	/// <summary>
	/// The attribute's first argument names the command group; the commands this form issues to
	/// itself use the "Main." prefix.
	/// </summary>
	[CommandInfo("Main", "", "Main form commands")]
  	public class MainForm : System.Windows.Forms.Form, IViewerHost
  	{
		/// <summary>
		/// Set to this form by the constructor before it registers with the commander, so
		/// ShowWizard and other code can reach the single main window.
		/// </summary>
		public static MainForm mainForm;
		
		/// <summary>
		/// Vertical button tabs, one per viewer form; hidden while no viewer is open.
		/// </summary>
		TabControl				tabs;
        CommandUI               commandUI;
		StatusBarEx				statusBar;
		StatusBarPanel			sbpMainSegment			=	new StatusBarPanel();
		StatusBarPanel			sbpEventCurRate			=	new StatusBarPanel();
		StatusBarPanel			sbpEventsTotal			=	new StatusBarPanel();
		StatusBarPanel			sbpEventPeakRate		=	new StatusBarPanel();
		StatusBarPanel			sbpStalls				=	new StatusBarPanel();
		/// <summary>
		/// Embedded in the status bar between the current-rate and peak-rate panels; its range is
		/// the peak rate and its value the current rate.
		/// </summary>
		ActivityGauge			statusActivityGauge;
		public MyToolStrip		myToolStrip				=	new MyToolStrip("Main.ToolStrip");
		ToolStripComboBox		percentPrecisonComboBox	=	new ToolStripComboBox();

	    /// <summary>
	    /// Parallel to tabs.TabPages: entry i is the viewer form for tab i, which OnChildClosed and
	    /// tabs_SelectedIndexChanged rely on.
	    /// </summary>
	    ArrayList				formList				=   new ArrayList();
	    ToolTip                 toolTip                 =   new ToolTip ();
	    /// <summary>
	    /// Drives OnRefreshViewer; SetViewerRefreshRate sets its interval, and 9999 means stopped.
	    /// </summary>
	    System.Windows.Forms.Timer      			m_updateTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Drives OnStatusTimer every 500 ms from StatusBar_Init, unless SetStatusRefreshRate
		/// changes it.
		/// </summary>
		System.Windows.Forms.Timer      			m_statusTimer = new System.Windows.Forms.Timer();
	    
		ICommander				ic;
		
		MenuItem								viewerMenuItem;
		/// <summary>
		/// Filled by LoadPlugIns and shared through Main.viewerFactoryList; Menu_Init and
		/// OpenViewerFromFile walk it in load order.
		/// </summary>
		List<ITraceViewerFactory>				viewerFactoryList		=	new List<ITraceViewerFactory>();
		ViewerList								viewerList;
		/// <summary>
		/// Selected index of the time-unit combo: 0 seconds, 1 milliseconds, 2 microseconds; other
		/// values make GetTimeStr return an error text.
		/// </summary>
		SavedInt								timeUnit				=	new SavedInt(Settings.Main, 1,		"timeUnit");
		/// <summary>
		/// Number of decimal digits when time is shown in seconds; GetTimeStr removes three digits
		/// per step of timeUnit.
		/// </summary>
		SavedInt								timePrecision			=	new SavedInt(Settings.Main, 6,		"timePrecision");
		/// <summary>
		/// Each SavedInt is stored under its name in the main settings, with the second argument as
		/// its default.
		/// </summary>
		SavedInt								viewerRefreshRate		=	new SavedInt(Settings.Main, 500,	"ViewerRefreshRate");
		SavedInt								commandUI_Height		=	new SavedInt(Settings.Main, 100,	"CommandUI_Height");
		SavedInt								showWizardOnStartup		=	new SavedInt(Settings.Main, 1,		"ShowWizardOnStartup");
		SavedInt								moveWizardWithMain		=	new SavedInt(Settings.Main, 1,		"MoveWizardWithMain");
		public SavedInt							hideWizardOnResume		=	new SavedInt(Settings.Main, 1,		"HideWizardOnResume");
		SavedInt								symbolDiagnosticOutput	=	new SavedInt(Settings.Main, 1,		"SymbolDiagnosticOutput");
		SavedInt								logToFile				=	new SavedInt(Settings.Main, 1,		"LogToFile");
		/// <summary>
		/// Saved copy of commandUI.bErrorMessageBox, written back by SaveSettings and read once in
		/// the constructor.
		/// </summary>
		SavedInt								errorMessagePrompts		=	new SavedInt(Settings.Main, 0,		"ErrorMessagePromts");
		/// <summary>
		/// Window location seen at the previous OnLocationChanged, used to compute how far the main
		/// window moved.
		/// </summary>
		System.Drawing.Point					curLocation;
		System.Globalization.NumberFormatInfo	numberFormatInfo;
		/// <summary>
		/// Message id obtained by RegisterDrariRioWindowMessage; WndProc treats messages with this
		/// id as commands from another process.
		/// </summary>
		int										DrariRioWindowMessage;
		/// <summary>
		/// Holds the menu removed by ShowMenu(false), so ShowMenu(true) can put it back.
		/// </summary>
		MainMenu								saveMainMenu;
		ProfilerWizardForm						profilerWizardForm;

		/// <summary>
		/// Kept in a field by EditSrcFile, so the attached or created Visual Studio instance stays
		/// referenced after the call.
		/// </summary>
		EnvDTE.DTE myDTE;

		/// <summary>
		/// The order of setup matters. numberFormatInfo is loaded before Toolbar_Init reads its
		/// percent digits, and plug-ins are loaded before Menu_Init lists their factories.
		/// viewerList exists before the refresh timer starts, and the wizard form is created before
		/// ShowWizard may show it.
		/// </summary>
		public MainForm(ICommander commander)
		{
			ic = commander;
			
			InitializeComponent();
			UpdateLogToFile(logToFile.curValue != 0);

			DateTime dt   = DateTime.Now;
			AssemblyFileVersionAttribute asmVer = (AssemblyFileVersionAttribute) Attribute.GetCustomAttribute(GetType().Assembly, typeof(AssemblyFileVersionAttribute), false);
			ic.Exec("print", String.Format("\nDrariRio {0}, start {1} {2}", asmVer.Version, dt.ToShortDateString(), dt.ToLongTimeString()));
			
			// Falls back to a fresh NumberFormatInfo when none was saved; GetPercentStr and
			// GetTimeStr format with this object.
			numberFormatInfo = Settings.Main.GetInit("NumberFormat", new System.Globalization.NumberFormatInfo()) as System.Globalization.NumberFormatInfo;
			
			mainForm = this;
			ic.AddCommandObject(this);
			
			// Published on Main so viewers can reach this host's formatting, title and form
			// methods through IViewerHost.
			Main.viewerHost		=	this;
			Main.viewerFactoryList	=	viewerFactoryList;
			
			// The fast buffer name includes the current process id, e.g. process 4120 gives
			// "FastBuffer_4120".
			ic.SetVar("@FastBufferName", String.Format("FastBuffer_{0}", Process.GetCurrentProcess().Id) );
			ic.SetVar("@SlowBufferName", String.Format("SlowBuffer") );
			ic.SetVar("@TrackDllLoad", "True");

			LoadPlugIns();
			Menu_Init();
			Toolbar_Init();

            // Docked left at width 25 with left-aligned flat buttons, so only a narrow tab strip
            // shows beside the MDI area.
            tabs                        =   new TabControl();
            tabs.Parent                 =   this;
            tabs.Dock                   =   DockStyle.Left;
            tabs.Appearance             =   TabAppearance.FlatButtons;
            tabs.Width                  =   25;
            tabs.Alignment              =   TabAlignment.Left;
            tabs.SelectedIndexChanged   +=  new EventHandler(tabs_SelectedIndexChanged);
            tabs.Visible                =   false;
            
            Splitter s                  =   new System.Windows.Forms.Splitter();
            s.Parent                    =   this;
			s.Dock						=	DockStyle.Bottom;
			
			// The as cast yields null when the commander's object for IFastBufferRange doesn't
			// implement it.
			viewerList					=	new ViewerList(ic.GetObjectInterface(typeof(IFastBufferRange)) as IFastBufferRange);
		
            commandUI                   =   new CommandUI(ic);
            commandUI.Parent            =   this;
            commandUI.Dock              =   DockStyle.Bottom;
            // Height is restored from the saved value; commandUI_SizeChanged writes back every
            // later resize.
            commandUI.Height            =   commandUI_Height.curValue;
            commandUI.SizeChanged       +=  new EventHandler(commandUI_SizeChanged);
            commandUI.Visible           =   (bool) Settings.Main.GetInit("CommandUI_Visible", false);
            
            commandUI.bErrorMessageBox	=	(errorMessagePrompts.curValue != 0);

			StatusBar_Init();

			// Viewer forms created by LoadViewer are attached as MDI children, which requires this
			// flag.
			IsMdiContainer				=	true;

			SymSrvForm.SetSymEnvironment();
			
			ic.Exec("CommandUI.LoadHistory");
			ic.Exec("Target.UpdateMainTitle");
			
			// Closes any MDI children that exist at this point and hides the tab strip, so startup
			// begins with no viewer open.
			CloseViewers();
			
			m_updateTimer.Tick			+=	new EventHandler(OnRefreshViewer);
			m_updateTimer.Start();
			// Applies the saved rate right after Start: 9999 disables the timer again, and other
			// values set its interval.
			SetViewerRefreshRate(viewerRefreshRate);
			
			// Startup scripts run after the UI exists, so commands they contain can use the
			// console, viewers and status bar.
			ic.Exec("RunIfExists", ic.GetVarStr("@SettingDir") + "\\myStartup.txt");

			Globals.SetProjectsPath();
			
			ic.Exec("RunIfExists", "initProjects.txt");
			
			// Index 0 holds the program path, so the scan starts at 1. An argument such as
			// "/cmd:Main.ShowWizard" has its five-character prefix removed, and "Main.ShowWizard"
			// is executed; other arguments are ignored.
			string[] args = Environment.GetCommandLineArgs();
			for (int i = 1; i < args.Length; i++) {
				if (args[i].StartsWith("/cmd:")) {
					ic.Execute(args[i].Substring(5));
				}
			}
			

			// The wizard is owned by this form and placed by code, which ShowWizard and
			// OnLocationChanged use to keep it positioned relative to the main window.
			profilerWizardForm = new ProfilerWizardForm(ic);
			profilerWizardForm.Owner = mainForm;
			profilerWizardForm.StartPosition = FormStartPosition.Manual;

			if (showWizardOnStartup == 1) {
				ShowWizard();
			}
			
			ic.Exec("CommandUI.LoadCommandChooser");
		}

		/// <summary>
		/// Registers a system-wide message name and stores the id; any process registering the same
		/// name gets the same id and can send commands to this window through WndProc.
		/// </summary>
		[CommandInfo()]
		int
		RegisterDrariRioWindowMessage(string name)
		{
			DrariRioWindowMessage = Win32.RegisterWindowMessage(name);
			return DrariRioWindowMessage;
		}

		/// <summary>
		/// For the registered message, WParam carries a global atom whose name is the command text.
		/// The name is read as up to 255 ASCII bytes, an atom for the reply text "bye" is returned
		/// in m.Result, and the command is executed before returning. All other messages go to the
		/// base handler.
		/// </summary>
		protected override void
		WndProc(ref Message m)
		{
			if (m.Msg == DrariRioWindowMessage)
			{
				ushort hAtom = (ushort)(int)m.WParam;
				byte[] cmd = new byte[255];
				uint length = Win32.GlobalGetAtomNameA(hAtom, cmd, 255);
				// Only the length GlobalGetAtomNameA reports becomes the string, so a failed
				// lookup returning 0 gives an empty command.
				string cmdString = Encoding.ASCII.GetString(cmd, 0, (int)length);

				ushort hResult = Win32.GlobalAddAtomA("bye");

				m.Result = (IntPtr)hResult;

				ic.Execute(cmdString);
				return;
			}
			
			base.WndProc(ref m);
		}

		/// <summary>
		/// The log file is log.txt in the projects directory; switching off sends LogStop through
		/// the commander.
		/// </summary>
		void
		UpdateLogToFile(bool bOn)
		{
			if (bOn) {
				string logFileName = String.Format("{0}\\log.txt", Globals.ProjectsPath);
				ic.Exec("LogStart", logFileName);
			} else {
				ic.Exec("LogStop");
			}
		}

		/// <summary>
		/// Stores each new console height so the next start restores it.
		/// </summary>
		void commandUI_SizeChanged(object sender, System.EventArgs e) {
		    Control c = sender as Control;
		    if (c != null) {
				commandUI_Height.curValue  = c.Size.Height;
		    }
		}
		public void OnObjectDying(object o)
		{
		}

        /// <summary>
        /// Edits a clone in a property grid so Cancel leaves the live format unchanged. On OK the
        /// clone replaces it and is saved. The percent combo is then synced to its
        /// PercentDecimalDigits, and the active viewer redraws.
        /// </summary>
        [CommandInfo()]
		void
		SetNumberFormatForm()
		{
           PropertyGrid pg	=	new PropertyGrid();
		   pg.Dock			=	DockStyle.Fill;
		   Form f			=	new okForm("NumberFormat", pg);
		  
		   System.Globalization.NumberFormatInfo nfi = numberFormatInfo.Clone() as System.Globalization.NumberFormatInfo;
		   pg.SelectedObject = nfi;
		   if (f.ShowDialog(this) == DialogResult.OK) {
           	numberFormatInfo = nfi;
		   Settings.Main.Set("NumberFormat", nfi);
		   percentPrecisonComboBox.SelectedIndex	=	numberFormatInfo.PercentDecimalDigits;
		   RedrawViewers();
			}
		}
		
		/// <summary>
		/// Uses the clock frequency from Main.debugInfo as ticks per second.
		/// </summary>
		[CommandInfo()]
		string
		GetTimeString(ulong ticks) {
			return ((IViewerHost)this).GetTimeStr(ticks, Main.debugInfo.GetClkFreq());
		}

		/// <summary>
		/// The "P" format multiplies by 100 and uses PercentDecimalDigits, e.g. 0.1234 with one
		/// digit shows 12.3 laid out by the format's percent pattern.
		/// </summary>
		string
		IViewerHost.GetPercentStr(double percent) {
			return percent.ToString("P", numberFormatInfo);
		}

		System.Globalization.NumberFormatInfo
		IViewerHost.GetNumberFormatInfo()
		{
			return numberFormatInfo;
		}
		
		/// <summary>
		/// Ticks divided by freq give seconds, which are scaled to the chosen unit. Digits shown
		/// are timePrecision minus 3 per unit step, floored at 0. Example: ticks 2,500,000, freq
		/// 1,000,000, precision 6, unit 1: 2.5 s becomes 2500 ms with 3 digits, i.e. 2,500.000,
		/// since N adds group separators.
		/// </summary>
		string
		IViewerHost.GetTimeStr(ulong ticks, ulong freq)
		{
			double timeSec		=	(double)(long)ticks / (double)freq;
			
			// Keeps the same absolute resolution across units: 6 digits of seconds equals 3 digits
			// of milliseconds equals 0 of microseconds.
			int timeDigits		=	timePrecision.curValue - (3 * (int)timeUnit);
			timeDigits			=	(timeDigits < 0) ? 0 : timeDigits;
			string format		=	String.Format("N{0}", timeDigits);

			switch (timeUnit.curValue) {
				case 0:
					return timeSec.ToString(format, numberFormatInfo);
				case 1:
					double timeMs	=	timeSec * 1000.0;
					return timeMs.ToString(format, numberFormatInfo);
				case 2:
					double timeUs	=	timeSec * 1000000.0;
					return	timeUs.ToString(format, numberFormatInfo);
				default:
					return "timeUnit not supported";
			}
		}
		
		/// <summary>
		/// Callable from any thread: off the UI thread it re-invokes itself through Invoke, which
		/// blocks until the UI thread has set the caption.
		/// </summary>
		void
		SetTitle(string s)
		{
			if (InvokeRequired) {
				StringConsumer d = new StringConsumer(SetTitle);
				
				string[] args	=	new string[1];
				args[0]			=	s;

				this.Invoke(d, args);
				return;
			}

			Text = s;
		}
		
		void
		IViewerHost.SetTitle(string s) {
			SetTitle(s);
		}
		
		System.Windows.Forms.Form
		IViewerHost.GetForm() {
			return this;
		}
		
		/// <summary>
		/// Only the active MDI child is invalidated, together with its child controls; other
		/// viewers show format changes at their next paint.
		/// </summary>
		void
		RedrawViewers()
		{
			Form	f	=	ActiveMdiChild;
			if (f != null) {
				f.Invalidate(true);
			}
		}
		
		/// <summary>
		/// The selected index is the timeUnit value itself, so the item order second, millisec,
		/// microsec must match GetTimeStr's cases.
		/// </summary>
		protected void 
		timeUnitComboBoxSelectedIndexChanged(Object sender, EventArgs e) {
			timeUnit.curValue		=	(sender as ToolStripComboBox).SelectedIndex;
			RedrawViewers();
		}
		
		/// <summary>
		/// The index equals the number of decimal digits for seconds, matching the labels from "1.
		/// sec" (0) to "1.123456789 sec" (9).
		/// </summary>
		protected void 
		timePrecisionComboBoxSelectedIndexChanged(Object sender, EventArgs e) {
			timePrecision.curValue	=	(sender as ToolStripComboBox).SelectedIndex;
			RedrawViewers();
		}

		/// <summary>
		/// Changes the shared NumberFormatInfo in place; GetPercentStr uses the new digit count at
		/// the next redraw.
		/// </summary>
		protected void 
		percentPrecisionComboBoxSelectedIndexChanged(Object sender, EventArgs e) {
			numberFormatInfo.PercentDecimalDigits	=	(sender as ToolStripComboBox).SelectedIndex;
			RedrawViewers();
		}

		/// <summary>
		/// Scans the install directory for files named view*.dll and instantiates every type
		/// implementing ITraceViewerFactory with its parameterless constructor. Each factory and
		/// its menu name are recorded. A failing assembly is reported through ExceptionAction, and
		/// the scan continues with the next file.
		/// </summary>
		[CommandInfo("", "", "LoadPlugIns")]
		void
		LoadPlugIns() {
			DirectoryInfo		di		=	new DirectoryInfo(ic.GetVarStr("@InstallDir"));
			StringCollection	nameList	=	new StringCollection();
				
			foreach (FileInfo fi in di.GetFiles("view*.dll")) {
				try {
					Assembly plugInAssembly = Assembly.LoadFrom(fi.FullName);
 					
					foreach(Type t in plugInAssembly.GetTypes()) {
						if (t.GetInterface("ITraceViewerFactory")!= null) {
							ITraceViewerFactory	tvf		=	Activator.CreateInstance(t) as ITraceViewerFactory;

							viewerFactoryList.Add(tvf);
							nameList.Add(tvf.GetMenuName());
							tvf.IsAutoCreate();
						}
						
					}
					
					// nameList spans the whole scan, so @ViewerNames holds the names from this
					// assembly and all earlier ones.
					ic.SetVar("@ViewerNames", nameList);
				}
				catch (Exception x) {
					Util.Misc.ExceptionAction(x);
				}
			}
		}

		/// <summary>
		/// Returns the viewer from the first factory whose menu name matches exactly, or null when
		/// none does.
		/// </summary>
		[CommandInfo("", "<name>", "Start a named viewer")]
		ITraceViewer 
		StartNamedViewer(string name)
		{
			foreach (ITraceViewerFactory tvf in viewerFactoryList) {
				if (tvf.GetMenuName() == name) {
					return LoadViewer(tvf, true);
				}
			}
			
			return null;
		}
        
        /// <summary>
        /// A form viewer becomes a maximized MDI child at the origin with a new selected tab, and
        /// its Closed event is hooked so the tab and list entry go away with it. The viewer joins
        /// viewerList for timed refresh only when bAddToTraceContext is set. Returns null when the
        /// created object isn't an ITraceViewer.
        /// </summary>
        ITraceViewer
        LoadViewer(ITraceViewerFactory factory, bool bAddToTraceContext)
        {
			Object o			=	factory.CreateObject(null, Main.commander);
			
			Form f				=	o as Form;
			if (f != null) {
				f.MdiParent		=	this;
				f.WindowState	=	FormWindowState.Maximized;
				f.StartPosition	=	FormStartPosition.Manual;
				f.Location		=	new Point(0, 0);
				f.Size			=	ClientSize;
				f.Show();
				
				TabPage	tp		=	new TabPage(f.Text);
				tabs.TabPages.Add(tp);
				tabs.Visible		=	true;
				tabs.SelectedIndex	=	tabs.TabCount - 1;
				
	    	    // Added right after its tab page, so the form and the tab share the same index.
	    	    formList.Add(f);
				f.Closed			+=  new EventHandler(OnChildClosed);
			}
			ITraceViewer	tvo		=	o as ITraceViewer;
			if (bAddToTraceContext && tvo != null) {
				viewerList.AddViewer(tvo);
			}
			
			return tvo;
        }
		
		[CommandInfo("Close all viewers")]
		void
		CloseViewers()
		{
			// Each Close raises Closed, and OnChildClosed then removes the matching tab and
			// formList entry.
			foreach (Form f in MdiChildren) {
				f.Close();
			}
			
			tabs.Visible	=	false;
		}

		[CommandInfo("Exit program")]
		void
		ExitProgram()
		{
			Close();
		}

	    /// <summary>
	    /// Finds the closed form's position in formList and removes the tab and list entry at that
	    /// position, keeping both aligned. If the form isn't listed, IndexOf gives -1, RemoveAt
	    /// throws, and the empty catch ignores it.
	    /// </summary>
	    void
	    OnChildClosed(Object obj, EventArgs ea) {
	        try {
	            int	n	=	formList.IndexOf(obj);

				tabs.TabPages.RemoveAt(n);
	            formList.RemoveAt(n);
	            
	            ITraceViewer	tvo	=	obj as ITraceViewer;
	            if (tvo != null) {
	            	viewerList.RemoveViewer(tvo);
	            }
	        }
	        catch (Exception) {
	        }
	    }

     	/// <summary>
     	/// Every project-state button runs the same "Main.ShowWizard" command, and the arrow
     	/// buttons step the ProfilingController pages. The three combos follow, each sized to its
     	/// widest label plus 20 pixels.
     	/// </summary>
     	public void
     	Toolbar_Init() {
     		ic.AddCommandObject(myToolStrip);
			Controls.Add(myToolStrip);

			myToolStrip.AddButton("Open",    "Main.ShowWizard", "Open or create a project");
			myToolStrip.AddButton("Target",  "Main.ShowWizard", "Set the profiling target");
			myToolStrip.AddButton("Setup",   "Main.ShowWizard", "Pre-running options");
			myToolStrip.AddButton("Running", "Main.ShowWizard", "Change running settings");
			myToolStrip.AddButton("Stop",    "Main.ShowWizard", "Stop profiling");
			myToolStrip.AddButton("Close",   "Main.ShowWizard", "Close a project");
			myToolStrip.AddSeparator();

			myToolStrip.AddButton("<",       "ProfilingController.PrevTabPage", "Prev Profiling Controller state");
			myToolStrip.AddButton(">",       "ProfilingController.NextTabPage", "Next Profiling Controller state");
			myToolStrip.AddSeparator();



			ToolStripComboBox tscbTimeUnit	=	new ToolStripComboBox();
			myToolStrip.Items.Add(tscbTimeUnit);
			tscbTimeUnit.Width				=	70;
			tscbTimeUnit.DropDownStyle		=	ComboBoxStyle.DropDownList;
			tscbTimeUnit.Items.Add("second");
			tscbTimeUnit.Items.Add("millisec");
			tscbTimeUnit.Items.Add("microsec");
			tscbTimeUnit.SelectedIndex		=	timeUnit.curValue;
			tscbTimeUnit.SelectedIndexChanged += new EventHandler(timeUnitComboBoxSelectedIndexChanged);
			tscbTimeUnit.BackColor			=	SystemColors.Control; // toolStrip background
			// One Graphics object measures the labels for all three combos and is disposed at the
			// end.
			Graphics	g					=	CreateGraphics();
			SizeF		textSize	=	g.MeasureString("microsec", tscbTimeUnit.Font);
			tscbTimeUnit.ComboBox.Width		=	(int) textSize.Width + 20;
			tscbTimeUnit.ToolTipText		=	"Time presentation unit";
			
			ToolStripComboBox tscbTimePrecision	=	new ToolStripComboBox();
			myToolStrip.Items.Add(tscbTimePrecision);
			tscbTimePrecision.DropDownStyle		=	ComboBoxStyle.DropDownList;
			tscbTimePrecision.Items.Add("1. sec");
			tscbTimePrecision.Items.Add("1.1 sec");
			tscbTimePrecision.Items.Add("1.12 sec");
			tscbTimePrecision.Items.Add("1.123 sec");
			tscbTimePrecision.Items.Add("1.1234 sec");
			tscbTimePrecision.Items.Add("1.12345 sec");
			tscbTimePrecision.Items.Add("1.123456 sec");
			tscbTimePrecision.Items.Add("1.1234567 sec");
			tscbTimePrecision.Items.Add("1.12345678 sec");
			tscbTimePrecision.Items.Add("1.123456789 sec");
			tscbTimePrecision.SelectedIndex			=	timePrecision.curValue;
			tscbTimePrecision.SelectedIndexChanged	+=	new EventHandler(timePrecisionComboBoxSelectedIndexChanged);
			tscbTimePrecision.BackColor				=	SystemColors.Control; // toolStrip background
			textSize						=	g.MeasureString("1.123456789 sec", tscbTimeUnit.Font);
			tscbTimePrecision.ComboBox.Width		=	(int) textSize.Width + 20;
			tscbTimePrecision.ToolTipText			=	"Time presentation precision";
			
			
			myToolStrip.Items.Add(percentPrecisonComboBox);
			percentPrecisonComboBox.DropDownStyle		=	ComboBoxStyle.DropDownList;
			percentPrecisonComboBox.Items.Add	("0.%");
			percentPrecisonComboBox.Items.Add	("0.1%");
			percentPrecisonComboBox.Items.Add	("0.12%");
			percentPrecisonComboBox.Items.Add	("0.123%");
			percentPrecisonComboBox.Items.Add	("0.1234%");
			percentPrecisonComboBox.Items.Add	("0.12345%");
			percentPrecisonComboBox.Items.Add	("0.123456%");
			// The index equals PercentDecimalDigits, so the items cover 0 to 6 digits.
			percentPrecisonComboBox.SelectedIndex			=	numberFormatInfo.PercentDecimalDigits;
			percentPrecisonComboBox.SelectedIndexChanged	+=	new EventHandler(percentPrecisionComboBoxSelectedIndexChanged);
			percentPrecisonComboBox.BackColor				=	SystemColors.Control; // toolStrip background
			textSize									=	g.MeasureString("0.123456%", percentPrecisonComboBox.Font);
			percentPrecisonComboBox.ComboBox.Width			=	(int) textSize.Width + 20;
			percentPrecisonComboBox.ToolTipText				=	"Percent presentation precision";
			
			g.Dispose();
		}

		/// <summary>
		/// The item text equals a factory menu name set in Menu_Init, so it picks that factory.
		/// </summary>
		void
		MenuHit_ViewerCreate(Object obj, EventArgs ea)
		{
			MenuItem	mi		=	obj as MenuItem;
			
			StartNamedViewer(mi.Text);
		}

		/// <summary>
		/// Builds a filter with one combined entry for all factory extensions, then one entry per
		/// factory, then a catch-all. E.g. factories with .aaa and .bbb give "All viewer
		/// files|*.aaa;*.bbb|NameA|*.aaa|NameB|*.bbb|All files(*.*)|*.*". Factories whose extension
		/// is null are left out.
		/// </summary>
		[CommandInfo()]
		void OpenViewerFromFile() {
			StringBuilder	sb	=	new StringBuilder("All viewer files|");
			StringBuilder	viewerFilters	=	new StringBuilder("");
			
			int				n	=	0;
			foreach(ITraceViewerFactory tvf in viewerFactoryList) {
				if (tvf.GetFileExtension() != null) {
					if (n > 0) {
						sb.Append(";");
					}
					string s =	String.Format("*{0}", tvf.GetFileExtension());
                    sb.Append(s);

					s =	String.Format("|{0}|*{1}", tvf.GetMenuName(), tvf.GetFileExtension());
					viewerFilters.Append(s);
					n++;
				}
			}

            OpenFileDialog dlg  = new OpenFileDialog();
            dlg.Filter          = sb.ToString() + viewerFilters.ToString() + "|All files(*.*)|*.*";
            dlg.RestoreDirectory= true;
            dlg.InitialDirectory= System.IO.Directory.GetCurrentDirectory();
            if (dlg.ShowDialog() == DialogResult.OK) {
            
            	string	fname				=	dlg.FileName;
            	string	fextension			=	Path.GetExtension(fname);
            	
            	foreach (ITraceViewerFactory tvf in viewerFactoryList) {
					// Extensions compare case-insensitively. Every matching factory that can open
					// files creates a viewer, which is not added to viewerList and opens the file
					// itself.
					if (tvf.CanFile() && tvf.GetFileExtension().ToLower() == fextension.ToLower()) {
						ITraceViewer tvo	=	LoadViewer(tvf, false);
						tvo.OpenSelf(fname);
					}
				}
            }
		}

		void
		MenuHit_OpenViewer(Object obj, EventArgs ea)
		{
			OpenViewerFromFile();
		}

		/// <summary>
		/// Items are identified by position: 0 Cascade, 1 Tile vertically, 2 Tile horizontally, 3
		/// the separator, 4 Close All, as built in Menu_Init.
		/// </summary>
		void
		MenuHit_Window(Object obj, EventArgs ea)
		{
			MenuItem	mi	=	(MenuItem) obj;
			
			switch (mi.Index) {
				case 0		:
					LayoutMdi(MdiLayout.Cascade);
					break;

				case 1		:
					LayoutMdi(MdiLayout.TileVertical);
					break;

				case 2		:
                    LayoutMdi(MdiLayout.TileHorizontal);
					break;

				case 3		:	break;

				case 4		:
					foreach (Form f in MdiChildren)
						f.Close();
					break;
			}
		}

	    /// <summary>
	    /// Dispatches on the exact item text, so these labels must stay identical to those in
	    /// Menu_Init; help topics open from the .chm file beside the executable.
	    /// </summary>
	    void
	    MenuHit_Help(Object obj, EventArgs ea) {
			MenuItem	mi				=	(MenuItem) obj;
			string		theExePath		=	Path.GetDirectoryName(Application.ExecutablePath);

			switch (mi.Text) {
				case "DrariRio &Help"			:
					Help.ShowHelp(profilerWizardForm, theExePath + "/DrariRio6.chm", "intro/01home.htm");
					break;
					
				case "Quickstart profiling"		:
					Help.ShowHelp(profilerWizardForm, theExePath + "/DrariRio6.chm", "intro/quickstart.htm");
					break;
					
				case "Quickstart leak detection":
					Help.ShowHelp(profilerWizardForm, theExePath + "/DrariRio6.chm", "explorer/memory_intro_native.htm");
					break;

				case "Troubleshooting checklist":
					Help.ShowHelp(profilerWizardForm, theExePath + "/DrariRio6.chm", "troubleshoot/trouble-checklist.htm");
					break;

				case "User license..."			:
					License.DoSoftwareRegistration(this);
					break;
					
				case "License agreement..."		:
					Process.Start("IExplore.exe", theExePath + "/license.htm");
					break;
					
				case "Buy licenses"				:
					Process.Start("IExplore.exe", "www.vendor.example/buy.htm");
					break;
					
				case "Download update"			:
					Process.Start("IExplore.exe", "www.vendor.example/update.htm");
					break;
					
				case "DrariRio website"			:
					Process.Start("IExplore.exe", "www.vendor.example/summary.htm");
					break;

				// Prefills a support mail with the registration text, the console output and the
				// sender address found in the registration; the SMTP host is saved only when the
				// dialog ends with OK.
				case "Email support..."			:
					string logFileName	=	String.Format("{0}\\log.txt", Globals.ProjectsPath);
					string logDupFileName	=	String.Format("{0}\\log.dup.txt", Globals.ProjectsPath);
					bool bFile	=	false;

					SavedString	smtpHost		=	new SavedString(Settings.Main, "SmtpHost", "");
					EmailForm	emailForm		=	new EmailForm();
					emailForm.tbSubject.Text	=	"DrariRio support";
					emailForm.tbTo.Text			=	"support@vendor.example";
					emailForm.tbFrom.Text		=	"";
					if (bFile) {
						emailForm.tbFile.Text	=	logDupFileName;
					}
					emailForm.tbSmtpHost.Text	=	smtpHost.curValue;

					string registerText			=	License.RegisteredText;

					// cut off validation
					registerText				=	registerText.Substring(0, registerText.IndexOf("Validation"));
					// Converts bare line feeds so the multi-line text box shows line breaks.
					registerText				=	registerText.Replace("\n", "\r\n");
					emailForm.tbMessage.AppendText(registerText);
					emailForm.tbMessage.AppendText("\r\nTo support:");
					emailForm.tbMessage.AppendText(commandUI.results.Text);
					emailForm.tbMessage.Focus();
					emailForm.tbMessage.ScrollToCaret();

					// fill FROM
					emailForm.tbFrom.Text	=	License.FindNameValue(registerText, "Email=");

					if (DialogResult.OK ==	emailForm.ShowDialog(this)) {
						smtpHost.curValue	=	emailForm.tbSmtpHost.Text;
					}

					break;

				case "About DrariRio ..."		:
					string	theFile		=	Application.ExecutablePath;
					DateTime theLdt		=	File.GetLastWriteTime(theFile);
					
        			AssemblyFileVersionAttribute asmVer = (AssemblyFileVersionAttribute) Attribute.GetCustomAttribute(GetType().Assembly, typeof(AssemblyFileVersionAttribute), false);

					// The first three dot-separated parts of the file version become major, minor
					// and build, so "a.b.c.d" shows va.b and Build c.
					string[]	verParts = asmVer.Version.Split('.');
					string		infoStr  = "DrariRio x64 (beta)";
					infoStr = infoStr + String.Format(" v{0}.{1}\n\nBuild {2}\nFile date: {3}\nPath: {4}\n\nCopyright 1998-2008 Sample Vendor Corp.", verParts[0], verParts[1], verParts[2], theLdt.ToString(), theFile);
					
					MessageBox.Show(this, infoStr, "About DrariRio");
					break;
			}
	    }


	    /// <summary>
	    /// Runs as the Refresh rate submenu opens and clears all checks. It checks "manual" (item
	    /// 4) if the timer is stopped, else the item whose interval matches, e.g. 500 checks item
	    /// 1. An interval set by command to another value, such as 250, leaves nothing checked.
	    /// </summary>
	    void
	    MenuPopup_OptionsRefresh(Object obj, EventArgs ea) {
	    	MenuItem	mi  =   obj as MenuItem;
	    	foreach (MenuItem mia in mi.MenuItems) {
	    		mia.Checked		=	false;
	    	}
	    	
	    	if (!m_updateTimer.Enabled) {
	    		mi.MenuItems[4].Checked	=	true;
	    	}
	    	else {
		    	int[]	theTimes	=	{100, 500, 1000, 5000};
	    	
	    		for (int i = 0; i <= theTimes.GetUpperBound(0); i++) {
	    			if (theTimes[i] == m_updateTimer.Interval) {
	    				mi.MenuItems[i].Checked	=	true;
	    				break;
	    			}
	    		}
    		}
	    }

	    /// <summary>
	    /// Syncs check marks each time the Options menu opens, since the same states can also
	    /// change through commands.
	    /// </summary>
	    void
	    MenuPopup_Options(Object obj, EventArgs ea) {
	        MenuItem mi  =   obj as MenuItem;
	        foreach (MenuItem mia in mi.MenuItems) {
	            switch (mia.Text) {
	            	case "Toolbar" :	mia.Checked			=	myToolStrip.Visible;		break;
	                case "Commander":   mia.Checked         =   commandUI.Visible;          break;
	                case "Statusbar":   mia.Checked         =   statusBar.Visible;          break;
	                case "Log to file": mia.Checked         =   logToFile.curValue != 0;          break;
	                case "Error message prompts": mia.Checked   =   commandUI.bErrorMessageBox;   break;
	                case "Symbol library diagnostic output": mia.Checked  =   (symbolDiagnosticOutput.curValue != 0);   break;
				}
	        }
	    }

	    /// <summary>
	    /// Reads the wizard submenu's check marks from the wizard's visibility and the saved flags
	    /// each time it opens.
	    /// </summary>
	    void
	    MenuPopup_ProjectWizard(Object obj, EventArgs ea) {
	        MenuItem mi  =   obj as MenuItem;
	        foreach (MenuItem mia in mi.MenuItems) {
	            switch (mia.Text) {
	            	case "Visible" :			mia.Checked			=	profilerWizardForm.Visible;			break;
					case "Moves with main window": 
												mia.Checked			=	(moveWizardWithMain.curValue == 1);	break;
					case "Show at startup":		mia.Checked			=	(showWizardOnStartup.curValue == 1);	break;
					case "Hide after running resumes":	mia.Checked			=	(hideWizardOnResume.curValue == 1);		break;
				}
			}
		}

		/// <summary>
		/// Toggles the wizard's visibility, or flips the chosen saved flag between 0 and 1.
		/// </summary>
		void
		MenuHit_ProjectWizard(Object obj, EventArgs ea) {
	        MenuItem mi  =   obj as MenuItem;
            switch (mi.Text) {
				case "Visible":
					profilerWizardForm.Visible	=	!profilerWizardForm.Visible;
					break;

				case "Moves with main window":
					if (moveWizardWithMain.curValue == 0)	moveWizardWithMain.curValue  = 1;
					else									moveWizardWithMain.curValue  = 0;
					break;

				case "Show at startup":
					if (showWizardOnStartup.curValue == 0)	showWizardOnStartup.curValue  = 1;
					else									showWizardOnStartup.curValue  = 0;
					break;

				case "Hide after running resumes":
					if (hideWizardOnResume.curValue == 0)	hideWizardOnResume.curValue  = 1;
					else									hideWizardOnResume.curValue  = 0;
					break;
			}
		}


	    /// <summary>
	    /// Dispatches by item text; "Log to file" flips the saved flag and at once starts or stops
	    /// logging.
	    /// </summary>
	    void
	    MenuHit_Options(Object obj, EventArgs ea) {
	        MenuItem mi  =   obj as MenuItem;
	        switch (mi.Text) {
	        	case "Toolbar":
	        		myToolStrip.Visible		=	!myToolStrip.Visible;
	        		break;

	            case "Commander":
	                commandUI.Visible       =   !commandUI.Visible;
	                break;

	            case "Statusbar":
	                statusBar.Visible       =   !statusBar.Visible;
	                break;

	            case "Log to file":
	                logToFile.curValue      =   (logToFile.curValue == 0) ? 1 : 0;
	                UpdateLogToFile(logToFile.curValue != 0);
	                break;

	            case "Error message prompts":
	                commandUI.bErrorMessageBox  = !commandUI.bErrorMessageBox;
					break;

	            case "Symbol server and search paths...":
					SymSrvForm symSrvDlg	=	new SymSrvForm();
					symSrvDlg.ShowDialog(this);
	                break;

	            case "Source files search paths":
					SrcSearchPaths srcPathsDlg	=	new SrcSearchPaths();
					srcPathsDlg.ShowDialog(this);
	                break;

	            case "Symbol library diagnostic output":
					if (symbolDiagnosticOutput.curValue == 0)
						symbolDiagnosticOutput.curValue		=	1;
					else
						symbolDiagnosticOutput.curValue		=	0;
	                break;
	        }
	    }

	    void
	    MenuHit_OptionsTime(Object obj, EventArgs ea) {
		}
		
		/// <summary>
		/// "manual" passes 9999, which SetViewerRefreshRate treats as stopping the timer; "Refresh
		/// now" refreshes once without touching the timer.
		/// </summary>
		void
		MenuHit_OptionsRefresh(Object obj, EventArgs ea) {
	        MenuItem    mi  =   obj as MenuItem;
	        switch (mi.Text) {
				case "0.1 sec"		:	SetViewerRefreshRate(100); break;
				case "0.5 sec"		:	SetViewerRefreshRate(500); break;
				case "1.0 sec"		:	SetViewerRefreshRate(1000); break;
				case "5.0 sec"		:	SetViewerRefreshRate(5000); break;
				case "manual"		:	SetViewerRefreshRate(9999); break;
				case "Refresh now"	:	ViewerRefreshNow();	break;
			}
		}
				
		/// <summary>
		/// Hiding stores the current menu first; showing restores whatever was stored, which is
		/// null if no menu was hidden before.
		/// </summary>
		[CommandInfo()]
		void
		ShowMenu(bool bShow) {
			if (bShow) {
				Menu		=	saveMainMenu;
			}
			else {
				saveMainMenu=	Menu;
				Menu		=	null;
			}
		}

	    /// <summary>
	    /// Exit closes the form, which runs OnClosing's save steps.
	    /// </summary>
	    void
	    MenuHit_File(Object obj, EventArgs ea) {
	        MenuItem    mi  =   obj as MenuItem;
	        switch (mi.Text) {
				case "Profiling Controller"	:	ShowWizard();	break;
				case "Exit"	:	Close();	break;
			}
		}
		
		/// <summary>
		/// Builds the File, Viewers, Options, Window and Help menus. The "Create now" submenu gets
		/// one entry per factory found by LoadPlugIns, so this must run after it. The click
		/// handlers dispatch on the texts set here.
		/// </summary>
		void
		Menu_Init() {
			Menu				=	new MainMenu();
			Menu.MenuItems.Add(viewerMenuItem	=	new MenuItem("File"));
			viewerMenuItem.MenuItems.Add(		new MenuItem("Profiling Controller",	new EventHandler(MenuHit_File)));
			viewerMenuItem.MenuItems.Add(		new MenuItem("-"));
			viewerMenuItem.MenuItems.Add(		new MenuItem("Exit", 					new EventHandler(MenuHit_File)));

			Menu.MenuItems.Add(viewerMenuItem	=	new MenuItem("Viewers"));

			viewerMenuItem.MenuItems.Add(		new MenuItem("Open viewer from file...",new EventHandler(MenuHit_OpenViewer)));
			MenuItem newMenu;
			viewerMenuItem.MenuItems.Add(newMenu =	new MenuItem("Create now"));
			foreach (ITraceViewerFactory tvf in viewerFactoryList) {
				newMenu.MenuItems.Add(new MenuItem(tvf.GetMenuName(), new EventHandler(MenuHit_ViewerCreate)));
			}

			viewerMenuItem.MenuItems.Add(newMenu	=	new MenuItem("-"));

			viewerMenuItem.MenuItems.Add(newMenu	=	new MenuItem("Refresh rate"));
			newMenu.Popup							+=	new EventHandler(MenuPopup_OptionsRefresh);
			newMenu.MenuItems.Add(new MenuItem("0.1 sec",		new EventHandler(MenuHit_OptionsRefresh)));
			newMenu.MenuItems.Add(new MenuItem("0.5 sec",		new EventHandler(MenuHit_OptionsRefresh)));
			newMenu.MenuItems.Add(new MenuItem("1.0 sec",		new EventHandler(MenuHit_OptionsRefresh)));
			newMenu.MenuItems.Add(new MenuItem("5.0 sec",		new EventHandler(MenuHit_OptionsRefresh)));
			newMenu.MenuItems.Add(new MenuItem("manual",		new EventHandler(MenuHit_OptionsRefresh)));
			newMenu.MenuItems.Add(new MenuItem("-"));
			newMenu.MenuItems.Add(new MenuItem("Refresh now",	new EventHandler(MenuHit_OptionsRefresh)));

			// options
			MenuItem	options	=	new MenuItem("Options");
			Menu.MenuItems.Add(options);
			
			options.Popup	+=	new EventHandler(MenuPopup_Options);
			
			options.MenuItems.Add(newMenu =	new MenuItem("Toolbar",				  new EventHandler(MenuHit_Options)));
			options.MenuItems.Add(newMenu =	new MenuItem("Commander",             new EventHandler(MenuHit_Options)));
			options.MenuItems.Add(newMenu =	new MenuItem("Statusbar",             new EventHandler(MenuHit_Options)));

			options.MenuItems.Add(new MenuItem("-"));
			options.MenuItems.Add(newMenu =	new MenuItem("Profiling Controller"));
			newMenu.Popup	+=	new EventHandler(MenuPopup_ProjectWizard);
			newMenu.MenuItems.Add(new MenuItem("Visible",	                new EventHandler(MenuHit_ProjectWizard)));
			newMenu.MenuItems.Add(new MenuItem("Moves with main window",	new EventHandler(MenuHit_ProjectWizard)));
			newMenu.MenuItems.Add(new MenuItem("Show at startup",	        new EventHandler(MenuHit_ProjectWizard)));
			
			options.MenuItems.Add(new MenuItem("-"));
			options.MenuItems.Add(newMenu =	new MenuItem("Log to file",           new EventHandler(MenuHit_Options)));
			options.MenuItems.Add(newMenu =	new MenuItem("Error message prompts", new EventHandler(MenuHit_Options)));
			
			options.MenuItems.Add(new MenuItem("-"));
			options.MenuItems.Add(newMenu =	new MenuItem("Symbol library diagnostic output",    new EventHandler(MenuHit_Options)));
			options.MenuItems.Add(newMenu =	new MenuItem("Symbol server and search paths...",   new EventHandler(MenuHit_Options)));

			options.MenuItems.Add(new MenuItem("-"));
			options.MenuItems.Add(newMenu =	new MenuItem("Source files search paths",   new EventHandler(MenuHit_Options)));
			
			// window
			Menu.MenuItems.Add(newMenu		= new MenuItem("Window"));
			newMenu.MenuItems.Add(new MenuItem("Cascade",		new EventHandler(MenuHit_Window)));
			newMenu.MenuItems.Add(new MenuItem("Tile vertically", new EventHandler(MenuHit_Window)));
			newMenu.MenuItems.Add(new MenuItem("Tile horizontally", new EventHandler(MenuHit_Window)));
			newMenu.MenuItems.Add(new MenuItem("-"));
			newMenu.MenuItems.Add(new MenuItem("Close All",	    new EventHandler(MenuHit_Window)));
			// MdiList makes Windows Forms append the open MDI children to the Window menu.
			newMenu.MdiList					=   true;
			
			Menu.MenuItems.Add(newMenu		=	new MenuItem("Help"));
			newMenu.MenuItems.Add(new MenuItem("DrariRio &Help",           		new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("Quickstart profiling",     		new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("Quickstart leak detection",		new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("Troubleshooting checklist",		new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("-"));
			newMenu.MenuItems.Add(new MenuItem("User license...", 				new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("License agreement...", 			new EventHandler(MenuHit_Help)));

			newMenu.MenuItems.Add(new MenuItem("-"));
			newMenu.MenuItems.Add(new MenuItem("DrariRio website", 				new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("Download update", 				new EventHandler(MenuHit_Help)));
			newMenu.MenuItems.Add(new MenuItem("Buy licenses", 					new EventHandler(MenuHit_Help)));

			newMenu.MenuItems.Add(new MenuItem("-"));
			newMenu.MenuItems.Add(new MenuItem("About DrariRio ...",			new EventHandler(MenuHit_Help)));
		}
		
		/// <summary>
		/// Panels are added left to right: main text (stretching), total events, current rate,
		/// activity gauge, peak rate, stalls. Commander output and error output both go to the main
		/// panel.
		/// </summary>
		void
		StatusBar_Init() {
		    statusBar					    =   new StatusBarEx();
		    statusBar.Parent			    =   this;
		    statusBar.Text				    =   " Trace buffer closed.";

			sbpMainSegment.AutoSize			=	StatusBarPanelAutoSize.Spring;
		    sbpMainSegment.Text				=   "[buffer description]";
            sbpMainSegment.BorderStyle		=   StatusBarPanelBorderStyle.None;
		    statusBar.Panels.Add(sbpMainSegment);

		    sbpEventsTotal.AutoSize			=	StatusBarPanelAutoSize.Contents;
		    sbpEventsTotal.Text				=   "0 events";
		    sbpEventsTotal.Alignment		=   HorizontalAlignment.Center;
		    statusBar.Panels.Add(sbpEventsTotal);

		    sbpEventCurRate.AutoSize		=	StatusBarPanelAutoSize.Contents;
		    sbpEventCurRate.Text			=   "0 events/sec";
		    sbpEventCurRate.Alignment		=   HorizontalAlignment.Center;
		    statusBar.Panels.Add(sbpEventCurRate);
		    
		    statusActivityGauge	            =   new ActivityGauge();
            statusBar.AddEx(statusActivityGauge, 18);

		    sbpEventPeakRate.AutoSize		=	StatusBarPanelAutoSize.Contents;
		    sbpEventPeakRate.Text			=   "0 peak events/sec";
		    sbpEventPeakRate.Alignment		=   HorizontalAlignment.Center;
		    statusBar.Panels.Add(sbpEventPeakRate);

		    sbpStalls.AutoSize				=	StatusBarPanelAutoSize.Contents;
		    sbpStalls.Text					=   "0 stalls";
		    sbpStalls.Alignment				=   HorizontalAlignment.Center;
		    statusBar.Panels.Add(sbpStalls);

		    m_statusTimer.Interval          =   500;
		    m_statusTimer.Tick              +=  new EventHandler(OnStatusTimer);
		    m_statusTimer.Enabled           =   true;
		    m_statusTimer.Start();
		    
		    ic.AddOutput(new StringConsumer(Write_sbpMainSegment));
		    ic.AddErrorOutput(new StringConsumer(Write_sbpMainSegment));
		}
		
		/// <summary>
		/// 0 becomes 1 because a Windows Forms timer interval must be at least 1. 9999 disables the
		/// timer, and the value is saved either way.
		/// </summary>
		[CommandInfo("Set the viewer refresh rate, 9999 for manual refresh only")]
		void
		SetViewerRefreshRate(int millisec) {
			if (millisec == 0)
				millisec	=	1;

			m_updateTimer.Interval	=	millisec;
			m_updateTimer.Enabled	=	(millisec != 9999); // disable when manual
			viewerRefreshRate.curValue			=	millisec;
		}

		/// <summary>
		/// Calls the optional Main.refreshList delegate first, then refreshes the viewers held in
		/// viewerList.
		/// </summary>
		[CommandInfo("Refresh viewers now")]
		void
		ViewerRefreshNow( )  {
			if (Main.refreshList != null) {
				Main.refreshList();
			}
			viewerList.Refresh();
		}

		void
		OnRefreshViewer(Object obj, EventArgs ea) {
			ViewerRefreshNow();
		}

		/// <summary>
		/// 9999 stops status polling; any other value becomes the timer interval.
		/// </summary>
		[CommandInfo("Set the status refresh rate, 9999 for manual refresh only")]
		void
		SetStatusRefreshRate(int millisec) {
			m_statusTimer.Interval	=	millisec;
			m_statusTimer.Enabled	=	(millisec != 9999); // disable when manual
		}

		void
		Write_sbpMainSegment(String s) {
			sbpMainSegment.Text	    =   s;
		}

		/// <summary>
		/// Does nothing when no fast buffer status object exists; the panels show only while the
		/// buffer is open.
		/// </summary>
		[CommandInfo("Refresh status now")]
		void
		RefreshStatusNow() {
			IFastBufferStatus	fbs	=	Main.fastBuffer as IFastBufferStatus;
			if (fbs == null) {
				return;
			}
			
			statusBar.ShowPanels	=	fbs.IsOpen();
			if (fbs.IsOpen()) {
				sbpMainSegment.Text = String.Format("{0}, {1}% recycled",
						fbs.GetDescription(),
						fbs.GetPercentUsed().ToString("F0"));

				UInt32	eventsPerSec	=	fbs.GetEventsPerSec();
				UInt32	eventsPerSecPeak=	fbs.GetEventsPerSecPeak();
				
				sbpEventCurRate.Text	=	String.Format("{0} events/sec", eventsPerSec.ToString("n0"));
				// Raising MinWidth to the current width keeps the rate panel from shrinking back
				// when the number gets shorter.
				sbpEventCurRate.MinWidth=	sbpEventCurRate.Width;
				
				int		prevWidth				= sbpEventPeakRate.Width;
				sbpEventPeakRate.Text			= String.Format("{0} peak events/sec", eventsPerSecPeak.ToString("n0"));
				
				// When the peak panel's width changes, ReSizeControls is called so the status bar
				// can re-lay out its embedded controls.
				if (sbpEventPeakRate.Width != prevWidth) {
					statusBar.ReSizeControls();
				}
				
				sbpEventsTotal.Text				= fbs.GetEventsTotal().ToString("n0") + " events";
	            sbpStalls.Text					= String.Format("{0}::{1} stalls", fbs.GetStallsThrd(), fbs.GetStallsApp());
				// The gauge's range is the peak rate, so it shows the current rate as a fraction
				// of the peak.
				statusActivityGauge.Maximum		= (int) eventsPerSecPeak;
				statusActivityGauge.Value		= (int) eventsPerSec;
				statusActivityGauge.Invalidate();
			}
		}

		void
		OnStatusTimer(Object obj, EventArgs ea) {
			RefreshStatusNow();
		}

		/// <summary>
		/// Shows the wizard, then places it 2 pixels right of and 75 pixels below the main window's
		/// top-left corner.
		/// </summary>
		[CommandInfo("Show the Profiling Wizard")]
		void ShowWizard() {
			profilerWizardForm.Show();
			profilerWizardForm.SuspendLayout();
			
			profilerWizardForm.Left	= mainForm.Left + 2;
			profilerWizardForm.Top	= mainForm.Top + 75;
			
			profilerWizardForm.ResumeLayout();
		}

		[CommandInfo()]
		void
		ShowToolbar(bool bOn) {
			myToolStrip.Visible	=	bOn;
		}

		/// <summary>
		/// Called through "Main.SaveSettings" on closing; it stores the console's visibility and
		/// turns the error prompt flag into the saved 0/1 value.
		/// </summary>
		[CommandInfo()]
		void
		SaveSettings() {
			Settings.Main.Set("CommandUI_Visible",	commandUI.Visible);
			if (commandUI.bErrorMessageBox) {
				errorMessagePrompts.curValue				=	1;
			} else {
				errorMessagePrompts.curValue				=	0;
			}
		}

		[CommandInfo()]
		void
		EditSrcFile1(string name, uint lineNum) {
			string foundFile	=	FindFile(name);
			if (null == foundFile) {
				return;
			}

			const string		DTEClassName	=	"VisualStudio.DTE";

			EnvDTE80.DTE2 myDTE;
			try {
				myDTE	=	(EnvDTE80.DTE2)Microsoft.VisualBasic.Interaction.GetObject(null, DTEClassName);
			} catch (Exception) {
				myDTE	=	(EnvDTE80.DTE2)Microsoft.VisualBasic.Interaction.CreateObject(DTEClassName, "");
			}

			myDTE.MainWindow.Visible						=	true;
			myDTE.ItemOperations.OpenFile(foundFile, "");
			EnvDTE.TextDocument		d	=	(EnvDTE.TextDocument) myDTE.ActiveDocument.Object("TextDocument");
			EnvDTE.TextSelection	sel	=	d.Selection;
			uint lineNumToUse = (lineNum < 1) ? 1 : lineNum;
			sel.GotoLine((int) lineNumToUse, true);
			
		}
		
		/// <summary>
		/// Same steps as EditSrcFile1, but through the DTE interface and with the instance kept in
		/// myDTE.
		/// </summary>
		[CommandInfo()]
		void
		EditSrcFile(string name, uint lineNum) {
			string foundFile	=	FindFile(name);
			if (null == foundFile) {
				return;
			}

			const string		DTEClassName	=	"VisualStudio.DTE";

			try {
				myDTE				=	(EnvDTE.DTE)Microsoft.VisualBasic.Interaction.GetObject(null, DTEClassName);
			} catch (Exception) {
				myDTE				=	(EnvDTE.DTE)Microsoft.VisualBasic.Interaction.CreateObject(DTEClassName, "");
			}
			myDTE.MainWindow.Visible	=	true;
			myDTE.ItemOperations.OpenFile(foundFile, "");
			
			EnvDTE.TextDocument		d	=	(EnvDTE.TextDocument) myDTE.ActiveDocument.Object("TextDocument");
			EnvDTE.TextSelection	sel	=	d.Selection;
			uint lineNumToUse = (lineNum < 1) ? 1 : lineNum;
			sel.GotoLine((int) lineNumToUse, true);
			
		}

		/// <summary>
		/// Returns the name itself if it exists. Otherwise it searches each semicolon-separated
		/// source path for the bare file name, with subfolders when nested search is on, and
		/// returns the first hit. After a miss the search-paths dialog opens and the search repeats
		/// until the user cancels, which returns null.
		/// </summary>
		[CommandInfo()]
		string
		FindFile(string name) {
			char[] invalidChars	=	System.IO.Path.GetInvalidPathChars();
			if (name.IndexOfAny(invalidChars) >= 0) {
				MessageBox.Show(this, "Not a valid filename: " + name, "DrariRio");
				return null;
			}

			if (File.Exists(name)) {
				return name;
			}

			string	lookForFile		=	Path.GetFileName(name);

			for (bool bFound = true; bFound; )  {
				char[]	separators	=	{ ';' };
				string[] pathList		=	SrcSearchPaths.searchPaths.curValue.Split(separators);

				foreach (string s in pathList) {
					try {
						string[]	files = Directory.GetFiles(s, lookForFile, (SrcSearchPaths.enableNestedSearch.curValue == 1) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
						if (files.Length > 0) {
							return files[0];
						}
					}
					catch (Exception x) {
						// A bad or missing path entry is logged and skipped, so the remaining
						// paths are still searched.
						Main.WriteErrorLine(String.Format("GetFiles failed on {0} with {1}, {2}", s, lookForFile, x.Message));
					}
				}
				
				SrcSearchPaths		sscf	=	new SrcSearchPaths();

				bFound			=	(sscf.ShowDialog(this) == DialogResult.OK);
			}

			return null;
		}

		/// <summary>
		/// Saves console history and settings, stops logging and closes the named pipe commander
		/// before the base handler raises Closing.
		/// </summary>
		protected override void
		OnClosing(CancelEventArgs	e) {
			ic.Exec("CommandUI.SaveHistory");
			ic.Exec("Main.SaveSettings");

			ic.Exec("LogStop");
			ic.Exec("NamedPipeCommander.Close");
			base.OnClosing(e);
		}

		/// <summary>
		/// The tab index maps directly into formList, so selecting a tab activates its viewer form;
		/// a failed lookup is ignored by the empty catch.
		/// </summary>
		void
		tabs_SelectedIndexChanged(object obj, EventArgs ea) {
			if (tabs.SelectedIndex >= 0) {
				try {
					((Form)formList[tabs.SelectedIndex]).Activate();
				}
				catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Sets the initial client size, icon and name; the constructor creates everything else.
		/// </summary>
		void
		InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));

			this.SuspendLayout();
			this.ClientSize	=	new System.Drawing.Size(292, 266);
			this.Icon		=	((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name		=	"MainForm";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// While the wizard is visible and set to follow, it moves by the same offset as the main
		/// window. E.g. main moving from (100,100) to (130,90) moves a wizard at (102,175) to
		/// (132,165). curLocation updates on every call, so the next offset is measured from here.
		/// </summary>
		protected override void
		OnLocationChanged(EventArgs e) {
			if (profilerWizardForm != null && profilerWizardForm.Visible && moveWizardWithMain.curValue == 1) {
				System.Drawing.Point ptTargLoc  = profilerWizardForm.Location;
				System.Drawing.Point ptMainLoc  = this.Location;
				ptTargLoc.Offset(ptMainLoc.X - curLocation.X, ptMainLoc.Y - curLocation.Y);
				profilerWizardForm.Location     = ptTargLoc;
			}
			curLocation = this.Location;
		}


  	}
}
