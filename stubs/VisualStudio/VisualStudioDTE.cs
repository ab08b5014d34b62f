// Stand-in for Visual Studio's automation object (ProgId "VisualStudio.DTE"), which the program
// asks to open a source file at a line. Visual Studio can't be had here: this records the file it
// is asked to open and the line it goes to, printed to its output. Every other member of the
// interfaces throws NotImplementedException. Mono's CreateObject finds the class by its ProgId in
// the program's folder.
using System;
using System.Runtime.InteropServices;
namespace VisualStudio {
[ProgId("VisualStudio.DTE")]
public class VisualStudioDTE : EnvDTE.DTE, EnvDTE80.DTE2 {
	/// <summary>
	/// The one window object here is what MainWindow returns and also what every OpenFile returns,
	/// whereas in Visual Studio the main window and an opened file's editor window are separate
	/// windows.
	/// </summary>
	internal DteWindow window = new DteWindow();
	/// <summary>
	/// Only ItemOperations.OpenFile sets this, and each call replaces it, so ActiveDocument gives
	/// the last file asked for and null before any OpenFile; in Visual Studio the active document
	/// is whichever document window has focus.
	/// </summary>
	internal DteDocument document;
	DteItemOperations itemOperations;
	public VisualStudioDTE() { itemOperations = new DteItemOperations(this); }
	void EnvDTE.DTE.Quit() { throw new NotImplementedException(); }
	object EnvDTE.DTE.GetObject(string Name) { throw new NotImplementedException(); }
	EnvDTE.Window EnvDTE.DTE.OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
	void EnvDTE.DTE.ExecuteCommand(string CommandName, string CommandArgs) { throw new NotImplementedException(); }
	EnvDTE.wizardResult EnvDTE.DTE.LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
	string EnvDTE.DTE.SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
	string EnvDTE.DTE.Name { get { throw new NotImplementedException(); } }
	string EnvDTE.DTE.FileName { get { throw new NotImplementedException(); } }
	string EnvDTE.DTE.Version { get { throw new NotImplementedException(); } }
	object EnvDTE.DTE.CommandBars { get { throw new NotImplementedException(); } }
	EnvDTE.Windows EnvDTE.DTE.Windows { get { throw new NotImplementedException(); } }
	EnvDTE.Events EnvDTE.DTE.Events { get { throw new NotImplementedException(); } }
	EnvDTE.AddIns EnvDTE.DTE.AddIns { get { throw new NotImplementedException(); } }
	EnvDTE.Window EnvDTE.DTE.MainWindow { get { return window; } }
	EnvDTE.Window EnvDTE.DTE.ActiveWindow { get { throw new NotImplementedException(); } }
	EnvDTE.vsDisplay EnvDTE.DTE.DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.Solution EnvDTE.DTE.Solution { get { throw new NotImplementedException(); } }
	EnvDTE.Commands EnvDTE.DTE.Commands { get { throw new NotImplementedException(); } }
	EnvDTE.Properties EnvDTE.DTE.get_Properties(string Category, string Page) { throw new NotImplementedException(); }
	EnvDTE.SelectedItems EnvDTE.DTE.SelectedItems { get { throw new NotImplementedException(); } }
	string EnvDTE.DTE.CommandLineArguments { get { throw new NotImplementedException(); } }
	bool EnvDTE.DTE.get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
	EnvDTE.DTE EnvDTE.DTE.DTE { get { throw new NotImplementedException(); } }
	int EnvDTE.DTE.LocaleID { get { throw new NotImplementedException(); } }
	EnvDTE.WindowConfigurations EnvDTE.DTE.WindowConfigurations { get { throw new NotImplementedException(); } }
	EnvDTE.Documents EnvDTE.DTE.Documents { get { throw new NotImplementedException(); } }
	EnvDTE.Document EnvDTE.DTE.ActiveDocument { get { return document; } }
	EnvDTE.Globals EnvDTE.DTE.Globals { get { throw new NotImplementedException(); } }
	EnvDTE.StatusBar EnvDTE.DTE.StatusBar { get { throw new NotImplementedException(); } }
	string EnvDTE.DTE.FullName { get { throw new NotImplementedException(); } }
	bool EnvDTE.DTE.UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.ObjectExtenders EnvDTE.DTE.ObjectExtenders { get { throw new NotImplementedException(); } }
	EnvDTE.Find EnvDTE.DTE.Find { get { throw new NotImplementedException(); } }
	EnvDTE.vsIDEMode EnvDTE.DTE.Mode { get { throw new NotImplementedException(); } }
	EnvDTE.ItemOperations EnvDTE.DTE.ItemOperations { get { return itemOperations; } }
	EnvDTE.UndoContext EnvDTE.DTE.UndoContext { get { throw new NotImplementedException(); } }
	EnvDTE.Macros EnvDTE.DTE.Macros { get { throw new NotImplementedException(); } }
	object EnvDTE.DTE.ActiveSolutionProjects { get { throw new NotImplementedException(); } }
	EnvDTE.DTE EnvDTE.DTE.MacrosIDE { get { throw new NotImplementedException(); } }
	string EnvDTE.DTE.RegistryRoot { get { throw new NotImplementedException(); } }
	EnvDTE.DTE EnvDTE.DTE.Application { get { throw new NotImplementedException(); } }
	EnvDTE.ContextAttributes EnvDTE.DTE.ContextAttributes { get { throw new NotImplementedException(); } }
	EnvDTE.SourceControl EnvDTE.DTE.SourceControl { get { throw new NotImplementedException(); } }
	bool EnvDTE.DTE.SuppressUI { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.Debugger EnvDTE.DTE.Debugger { get { throw new NotImplementedException(); } }
	string EnvDTE.DTE.Edition { get { throw new NotImplementedException(); } }
	void EnvDTE80.DTE2.Quit() { throw new NotImplementedException(); }
	object EnvDTE80.DTE2.GetObject(string Name) { throw new NotImplementedException(); }
	EnvDTE.Window EnvDTE80.DTE2.OpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
	void EnvDTE80.DTE2.ExecuteCommand(string CommandName, string CommandArgs) { throw new NotImplementedException(); }
	EnvDTE.wizardResult EnvDTE80.DTE2.LaunchWizard(string VSZFile, ref object[] ContextParams) { throw new NotImplementedException(); }
	string EnvDTE80.DTE2.SatelliteDllPath(string Path, string Name) { throw new NotImplementedException(); }
	System.UInt32 EnvDTE80.DTE2.GetThemeColor(EnvDTE80.vsThemeColors Element) { throw new NotImplementedException(); }
	string EnvDTE80.DTE2.Name { get { throw new NotImplementedException(); } }
	string EnvDTE80.DTE2.FileName { get { throw new NotImplementedException(); } }
	string EnvDTE80.DTE2.Version { get { throw new NotImplementedException(); } }
	object EnvDTE80.DTE2.CommandBars { get { throw new NotImplementedException(); } }
	EnvDTE.Windows EnvDTE80.DTE2.Windows { get { throw new NotImplementedException(); } }
	EnvDTE.Events EnvDTE80.DTE2.Events { get { throw new NotImplementedException(); } }
	EnvDTE.AddIns EnvDTE80.DTE2.AddIns { get { throw new NotImplementedException(); } }
	EnvDTE.Window EnvDTE80.DTE2.MainWindow { get { return window; } }
	EnvDTE.Window EnvDTE80.DTE2.ActiveWindow { get { throw new NotImplementedException(); } }
	EnvDTE.vsDisplay EnvDTE80.DTE2.DisplayMode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.Solution EnvDTE80.DTE2.Solution { get { throw new NotImplementedException(); } }
	EnvDTE.Commands EnvDTE80.DTE2.Commands { get { throw new NotImplementedException(); } }
	EnvDTE.Properties EnvDTE80.DTE2.get_Properties(string Category, string Page) { throw new NotImplementedException(); }
	EnvDTE.SelectedItems EnvDTE80.DTE2.SelectedItems { get { throw new NotImplementedException(); } }
	string EnvDTE80.DTE2.CommandLineArguments { get { throw new NotImplementedException(); } }
	bool EnvDTE80.DTE2.get_IsOpenFile(string ViewKind, string FileName) { throw new NotImplementedException(); }
	EnvDTE.DTE EnvDTE80.DTE2.DTE { get { throw new NotImplementedException(); } }
	int EnvDTE80.DTE2.LocaleID { get { throw new NotImplementedException(); } }
	EnvDTE.WindowConfigurations EnvDTE80.DTE2.WindowConfigurations { get { throw new NotImplementedException(); } }
	EnvDTE.Documents EnvDTE80.DTE2.Documents { get { throw new NotImplementedException(); } }
	EnvDTE.Document EnvDTE80.DTE2.ActiveDocument { get { return document; } }
	EnvDTE.Globals EnvDTE80.DTE2.Globals { get { throw new NotImplementedException(); } }
	EnvDTE.StatusBar EnvDTE80.DTE2.StatusBar { get { throw new NotImplementedException(); } }
	string EnvDTE80.DTE2.FullName { get { throw new NotImplementedException(); } }
	bool EnvDTE80.DTE2.UserControl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.ObjectExtenders EnvDTE80.DTE2.ObjectExtenders { get { throw new NotImplementedException(); } }
	EnvDTE.Find EnvDTE80.DTE2.Find { get { throw new NotImplementedException(); } }
	EnvDTE.vsIDEMode EnvDTE80.DTE2.Mode { get { throw new NotImplementedException(); } }
	EnvDTE.ItemOperations EnvDTE80.DTE2.ItemOperations { get { return itemOperations; } }
	EnvDTE.UndoContext EnvDTE80.DTE2.UndoContext { get { throw new NotImplementedException(); } }
	EnvDTE.Macros EnvDTE80.DTE2.Macros { get { throw new NotImplementedException(); } }
	object EnvDTE80.DTE2.ActiveSolutionProjects { get { throw new NotImplementedException(); } }
	EnvDTE.DTE EnvDTE80.DTE2.MacrosIDE { get { throw new NotImplementedException(); } }
	string EnvDTE80.DTE2.RegistryRoot { get { throw new NotImplementedException(); } }
	EnvDTE.DTE EnvDTE80.DTE2.Application { get { throw new NotImplementedException(); } }
	EnvDTE.ContextAttributes EnvDTE80.DTE2.ContextAttributes { get { throw new NotImplementedException(); } }
	EnvDTE.SourceControl EnvDTE80.DTE2.SourceControl { get { throw new NotImplementedException(); } }
	bool EnvDTE80.DTE2.SuppressUI { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.Debugger EnvDTE80.DTE2.Debugger { get { throw new NotImplementedException(); } }
	string EnvDTE80.DTE2.Edition { get { throw new NotImplementedException(); } }
	EnvDTE80.ToolWindows EnvDTE80.DTE2.ToolWindows { get { throw new NotImplementedException(); } }
}
class DteWindow : EnvDTE.Window {
	bool visible;
	void EnvDTE.Window.SetFocus() { throw new NotImplementedException(); }
	void EnvDTE.Window.SetKind(EnvDTE.vsWindowType eKind) { throw new NotImplementedException(); }
	void EnvDTE.Window.Detach() { throw new NotImplementedException(); }
	void EnvDTE.Window.Attach(System.IntPtr lWindowHandle) { throw new NotImplementedException(); }
	void EnvDTE.Window.Activate() { throw new NotImplementedException(); }
	void EnvDTE.Window.Close(EnvDTE.vsSaveChanges SaveChanges) { throw new NotImplementedException(); }
	void EnvDTE.Window.SetSelectionContainer(ref object[] Objects) { throw new NotImplementedException(); }
	void EnvDTE.Window.SetTabPicture(object Picture) { throw new NotImplementedException(); }
	EnvDTE.Windows EnvDTE.Window.Collection { get { throw new NotImplementedException(); } }
	/// <summary>
	/// In Visual Studio, setting Visible shows or hides the window; here it only stores the flag,
	/// and nothing is shown or hidden.
	/// </summary>
	bool EnvDTE.Window.Visible { get { return visible; } set { visible = value; } }
	int EnvDTE.Window.Left { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	int EnvDTE.Window.Top { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	int EnvDTE.Window.Width { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	int EnvDTE.Window.Height { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.vsWindowState EnvDTE.Window.WindowState { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.vsWindowType EnvDTE.Window.Type { get { throw new NotImplementedException(); } }
	EnvDTE.LinkedWindows EnvDTE.Window.LinkedWindows { get { throw new NotImplementedException(); } }
	EnvDTE.Window EnvDTE.Window.LinkedWindowFrame { get { throw new NotImplementedException(); } }
	System.IntPtr EnvDTE.Window.HWnd { get { throw new NotImplementedException(); } }
	string EnvDTE.Window.Kind { get { throw new NotImplementedException(); } }
	string EnvDTE.Window.ObjectKind { get { throw new NotImplementedException(); } }
	object EnvDTE.Window.Object { get { throw new NotImplementedException(); } }
	object EnvDTE.Window.get_DocumentData(string bstrWhichData) { throw new NotImplementedException(); }
	EnvDTE.ProjectItem EnvDTE.Window.ProjectItem { get { throw new NotImplementedException(); } }
	EnvDTE.Project EnvDTE.Window.Project { get { throw new NotImplementedException(); } }
	EnvDTE.DTE EnvDTE.Window.DTE { get { throw new NotImplementedException(); } }
	EnvDTE.Document EnvDTE.Window.Document { get { throw new NotImplementedException(); } }
	object EnvDTE.Window.Selection { get { throw new NotImplementedException(); } }
	bool EnvDTE.Window.Linkable { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	string EnvDTE.Window.Caption { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	bool EnvDTE.Window.IsFloating { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	bool EnvDTE.Window.AutoHides { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.ContextAttributes EnvDTE.Window.ContextAttributes { get { throw new NotImplementedException(); } }
}
class DteItemOperations : EnvDTE.ItemOperations {
	VisualStudioDTE dte;
	public DteItemOperations(VisualStudioDTE dte) { this.dte = dte; }
	/// <summary>
	/// Visual Studio opens the file in an editor, in the view ViewKind names, and returns that
	/// file's window. This stub ignores ViewKind and opens nothing. It prints the name, replaces
	/// the recorded document with a new one for FileName, and returns the shared window.
	/// </summary>
	EnvDTE.Window EnvDTE.ItemOperations.OpenFile(string FileName, string ViewKind) { Console.WriteLine("VisualStudio.DTE: open " + FileName); dte.document = new DteDocument(FileName); return dte.window; }
	EnvDTE.Window EnvDTE.ItemOperations.NewFile(string Item, string Name, string ViewKind) { throw new NotImplementedException(); }
	bool EnvDTE.ItemOperations.IsFileOpen(string FileName, string ViewKind) { throw new NotImplementedException(); }
	EnvDTE.ProjectItem EnvDTE.ItemOperations.AddExistingItem(string FileName) { throw new NotImplementedException(); }
	EnvDTE.ProjectItem EnvDTE.ItemOperations.AddNewItem(string Item, string Name) { throw new NotImplementedException(); }
	EnvDTE.Window EnvDTE.ItemOperations.Navigate(string URL, EnvDTE.vsNavigateOptions Options) { throw new NotImplementedException(); }
	EnvDTE.DTE EnvDTE.ItemOperations.DTE { get { throw new NotImplementedException(); } }
	EnvDTE.DTE EnvDTE.ItemOperations.Parent { get { throw new NotImplementedException(); } }
	EnvDTE.vsPromptResult EnvDTE.ItemOperations.PromptToSave { get { throw new NotImplementedException(); } }
}
class DteDocument : EnvDTE.Document {
	internal string fileName;
	public DteDocument(string fileName) { this.fileName = fileName; }
	void EnvDTE.Document.Activate() { throw new NotImplementedException(); }
	void EnvDTE.Document.Close(EnvDTE.vsSaveChanges Save) { throw new NotImplementedException(); }
	EnvDTE.Window EnvDTE.Document.NewWindow() { throw new NotImplementedException(); }
	bool EnvDTE.Document.Redo() { throw new NotImplementedException(); }
	bool EnvDTE.Document.Undo() { throw new NotImplementedException(); }
	EnvDTE.vsSaveStatus EnvDTE.Document.Save(string FileName) { throw new NotImplementedException(); }
	/// <summary>
	/// In Visual Studio, ModelKind names the kind of object wanted, and "TextDocument" gives the
	/// text document. This stub ignores ModelKind and returns a new text document for this file
	/// whatever kind is asked for.
	/// </summary>
	object EnvDTE.Document.Object(string ModelKind) { return new DteTextDocument(this); }
	void EnvDTE.Document.PrintOut() { throw new NotImplementedException(); }
	void EnvDTE.Document.ClearBookmarks() { throw new NotImplementedException(); }
	bool EnvDTE.Document.MarkText(string Pattern, int Flags) { throw new NotImplementedException(); }
	bool EnvDTE.Document.ReplaceText(string FindText, string ReplaceText, int Flags) { throw new NotImplementedException(); }
	EnvDTE.DTE EnvDTE.Document.DTE { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.Kind { get { throw new NotImplementedException(); } }
	EnvDTE.Documents EnvDTE.Document.Collection { get { throw new NotImplementedException(); } }
	EnvDTE.Window EnvDTE.Document.ActiveWindow { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.FullName { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.Name { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.Path { get { throw new NotImplementedException(); } }
	bool EnvDTE.Document.ReadOnly { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	bool EnvDTE.Document.Saved { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.Windows EnvDTE.Document.Windows { get { throw new NotImplementedException(); } }
	EnvDTE.ProjectItem EnvDTE.Document.ProjectItem { get { throw new NotImplementedException(); } }
	object EnvDTE.Document.Selection { get { throw new NotImplementedException(); } }
	object EnvDTE.Document.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
	object EnvDTE.Document.ExtenderNames { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.ExtenderCATID { get { throw new NotImplementedException(); } }
	int EnvDTE.Document.IndentSize { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.Language { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	int EnvDTE.Document.TabSize { get { throw new NotImplementedException(); } }
	string EnvDTE.Document.Type { get { throw new NotImplementedException(); } }
}
class DteTextDocument : EnvDTE.TextDocument {
	DteDocument document;
	public DteTextDocument(DteDocument document) { this.document = document; }
	void EnvDTE.TextDocument.ClearBookmarks() { throw new NotImplementedException(); }
	bool EnvDTE.TextDocument.MarkText(string Pattern, int vsFindOptionsValue) { throw new NotImplementedException(); }
	bool EnvDTE.TextDocument.ReplacePattern(string Pattern, string Replace, int vsFindOptionsValue, ref EnvDTE.TextRanges Tags) { throw new NotImplementedException(); }
	EnvDTE.EditPoint EnvDTE.TextDocument.CreateEditPoint(EnvDTE.TextPoint TextPoint) { throw new NotImplementedException(); }
	bool EnvDTE.TextDocument.ReplaceText(string FindText, string ReplaceText, int vsFindOptionsValue) { throw new NotImplementedException(); }
	void EnvDTE.TextDocument.PrintOut() { throw new NotImplementedException(); }
	EnvDTE.DTE EnvDTE.TextDocument.DTE { get { throw new NotImplementedException(); } }
	EnvDTE.Document EnvDTE.TextDocument.Parent { get { throw new NotImplementedException(); } }
	EnvDTE.TextSelection EnvDTE.TextDocument.Selection { get { return new DteTextSelection(document); } }
	EnvDTE.TextPoint EnvDTE.TextDocument.StartPoint { get { throw new NotImplementedException(); } }
	EnvDTE.TextPoint EnvDTE.TextDocument.EndPoint { get { throw new NotImplementedException(); } }
	string EnvDTE.TextDocument.Language { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	string EnvDTE.TextDocument.Type { get { throw new NotImplementedException(); } }
	int EnvDTE.TextDocument.IndentSize { get { throw new NotImplementedException(); } }
	int EnvDTE.TextDocument.TabSize { get { throw new NotImplementedException(); } }
}
class DteTextSelection : EnvDTE.TextSelection {
	DteDocument document;
	public DteTextSelection(DteDocument document) { this.document = document; }
	void EnvDTE.TextSelection.ChangeCase(EnvDTE.vsCaseOptions How) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.CharLeft(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.CharRight(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.ClearBookmark() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Collapse() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.OutlineSection() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Copy() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Cut() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Paste() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Delete(int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.DeleteLeft(int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.DeleteWhitespace(EnvDTE.vsWhitespaceOptions Direction) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.EndOfLine(bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.StartOfLine(EnvDTE.vsStartOfLineOptions Where, bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.EndOfDocument(bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.StartOfDocument(bool Extend) { throw new NotImplementedException(); }
	bool EnvDTE.TextSelection.FindPattern(string Pattern, int vsFindOptionsValue, ref EnvDTE.TextRanges Tags) { throw new NotImplementedException(); }
	bool EnvDTE.TextSelection.ReplacePattern(string Pattern, string Replace, int vsFindOptionsValue, ref EnvDTE.TextRanges Tags) { throw new NotImplementedException(); }
	bool EnvDTE.TextSelection.FindText(string Pattern, int vsFindOptionsValue) { throw new NotImplementedException(); }
	bool EnvDTE.TextSelection.ReplaceText(string Pattern, string Replace, int vsFindOptionsValue) { throw new NotImplementedException(); }
	/// <summary>
	/// Visual Studio moves the caret to the start of Line and selects that line when Select is
	/// true. This stub moves nothing, ignores Select and does not check Line. It only prints the
	/// recorded file name and the line number.
	/// </summary>
	void EnvDTE.TextSelection.GotoLine(int Line, bool Select) { Console.WriteLine("VisualStudio.DTE: " + document.fileName + " line " + Line); }
	void EnvDTE.TextSelection.Indent(int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Unindent(int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Insert(string Text, int vsInsertFlagsCollapseToEndValue) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.InsertFromFile(string File) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.LineDown(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.LineUp(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.MoveToPoint(EnvDTE.TextPoint Point, bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.MoveToLineAndOffset(int Line, int Offset, bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.MoveToAbsoluteOffset(int Offset, bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.NewLine(int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.SetBookmark() { throw new NotImplementedException(); }
	bool EnvDTE.TextSelection.NextBookmark() { throw new NotImplementedException(); }
	bool EnvDTE.TextSelection.PreviousBookmark() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.PadToColumn(int Column) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.SmartFormat() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.SelectAll() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.SelectLine() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.SwapAnchor() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Tabify() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Untabify() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.WordLeft(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.WordRight(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Backspace(int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.Cancel() { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.DestructiveInsert(string Text) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.MoveTo(int Line, int Column, bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.MoveToDisplayColumn(int Line, int Column, bool Extend) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.PageUp(bool Extend, int Count) { throw new NotImplementedException(); }
	void EnvDTE.TextSelection.PageDown(bool Extend, int Count) { throw new NotImplementedException(); }
	EnvDTE.DTE EnvDTE.TextSelection.DTE { get { throw new NotImplementedException(); } }
	EnvDTE.TextDocument EnvDTE.TextSelection.Parent { get { throw new NotImplementedException(); } }
	EnvDTE.VirtualPoint EnvDTE.TextSelection.AnchorPoint { get { throw new NotImplementedException(); } }
	EnvDTE.VirtualPoint EnvDTE.TextSelection.ActivePoint { get { throw new NotImplementedException(); } }
	int EnvDTE.TextSelection.AnchorColumn { get { throw new NotImplementedException(); } }
	int EnvDTE.TextSelection.BottomLine { get { throw new NotImplementedException(); } }
	EnvDTE.VirtualPoint EnvDTE.TextSelection.BottomPoint { get { throw new NotImplementedException(); } }
	int EnvDTE.TextSelection.CurrentColumn { get { throw new NotImplementedException(); } }
	int EnvDTE.TextSelection.CurrentLine { get { throw new NotImplementedException(); } }
	bool EnvDTE.TextSelection.IsEmpty { get { throw new NotImplementedException(); } }
	bool EnvDTE.TextSelection.IsActiveEndGreater { get { throw new NotImplementedException(); } }
	string EnvDTE.TextSelection.Text { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	int EnvDTE.TextSelection.TopLine { get { throw new NotImplementedException(); } }
	EnvDTE.VirtualPoint EnvDTE.TextSelection.TopPoint { get { throw new NotImplementedException(); } }
	EnvDTE.TextPane EnvDTE.TextSelection.TextPane { get { throw new NotImplementedException(); } }
	EnvDTE.vsSelectionMode EnvDTE.TextSelection.Mode { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	EnvDTE.TextRanges EnvDTE.TextSelection.TextRanges { get { throw new NotImplementedException(); } }
}
}
