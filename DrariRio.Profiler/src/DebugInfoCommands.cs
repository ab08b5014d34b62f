/*
 * Keeps symbol tables for a profiled process by reading a text log that the target writes as it
 * runs. SlowBuffer_Attach creates the file and stores a pointer to the writer's line counter. Each
 * Refresh, driven by Main.refreshList, reads only the lines counted since the last pass and files
 * each one by its keyword into shared tables of functions, classes, modules, source files and
 * generic names. The lookup commands answer from those tables, mostly from nativeInfo, and use
 * placeholder text for unknown ids. SlowBuffer_Detach closes the file and empties every table, so
 * a later attach starts again from zero.
 */
namespace DrariRio
{
	using System;
	using System.IO;
	using System.Collections.Specialized;
	using System.Runtime.InteropServices;
	using DrariRio.Util;
	using DrariRio.Types;
	using System.Collections.Generic;

namespace Profiler {
//====================================================================

[System.Serializable]
[DrariRio.Types.CommandInfo("DebugInfo")]
public class DebugInfoCommands: DrariRio.Types.ISlowBuffer, DrariRio.Types.IDebugInfo
{
	/// <summary>
	/// One set of lookup tables; all but the name table are keyed by the uint ids that the log
	/// lines carry, and SortedDictionary makes enumeration run in ascending key order.
	/// </summary>
	[System.Serializable]
	class RunInfo {
		public void					Clear() {
			funcInfoTable.Clear();
			classInfoTable.Clear();
			moduleInfoTable.Clear();
			assemblyInfoTable.Clear();
			namedModuleInfoTable.Clear();
		}
		public readonly SortedDictionary<uint, FuncInfo>		funcInfoTable = new SortedDictionary<uint, FuncInfo>();
		public readonly SortedDictionary<uint, ClassInfo>		classInfoTable = new SortedDictionary<uint, ClassInfo>();
		public readonly SortedDictionary<uint, ModuleInfo>		moduleInfoTable = new SortedDictionary<uint, ModuleInfo>();
		public readonly SortedDictionary<uint, AssemblyInfo>	assemblyInfoTable = new SortedDictionary<uint, AssemblyInfo>();
		/// <summary>
		/// Keyed by the module's full path as given in the "#Module" or "ModuleNative" line;
		/// GetModuleAddress looks names up here.
		/// </summary>
		public readonly SortedDictionary<string, ModuleInfo>	namedModuleInfoTable = new SortedDictionary<string, ModuleInfo>();
	}
	[System.Serializable]
	class AppInfo {
		public bool									bExited = false;
	}
	
	
	readonly RunInfo							nativeInfo = new RunInfo();
	readonly RunInfo							managedInfo = new RunInfo();
	/// <summary>
	/// Source file names keyed by the index from "SetSrcfile" lines, which "Function" lines then
	/// refer to.
	/// </summary>
	readonly SortedDictionary<uint, string>		srcfileNames = new SortedDictionary<uint, string>();
	/// <summary>
	/// Two-level map from namespace key to name id to name, filled by "GenericName" lines and read
	/// by GetGenericName.
	/// </summary>
	readonly SortedDictionary<string, SortedDictionary<uint, string>>		
												genericNameSpaces = new SortedDictionary<string, SortedDictionary<uint, string>>();
	[System.NonSerialized]
	DrariRio.Types.ICommander	ic;
	string						m_filename = null;
	[System.NonSerialized]
	FileStream					m_file = null;
	[System.NonSerialized]
	StreamReader				m_reader = null;
	[System.NonSerialized]
	unsafe private uint*		p_cDefinesWritten;
	/// <summary>
	/// Lines consumed so far; Refresh reads while this is below *p_cDefinesWritten.
	/// </summary>
	uint						cDefinesRead = 0;
	readonly AppInfo			appInfo;
	[System.NonSerialized]
	unsafe uint*				pDefinesUsed;
	ulong						clkFreq = 0;
	/// <summary>
	/// Counts the passes where the counter said more lines existed but ReadLine found no more data
	/// yet.
	/// </summary>
	public uint					cHiccup;
public DebugInfoCommands(DrariRio.Types.ICommander ic) {
	this.ic = ic;
	appInfo = new AppInfo();
	// Subscribing here means Refresh runs on every global refresh, and it returns at once until a
	// file is attached.
	Main.refreshList += new Refresh(Refresh);
}

#region slow buffer

[return: MarshalAs(UnmanagedType.U1)]
public unsafe bool SlowBuffer_Attach(string filename, uint* p_cDefinesWritten)
{
	this.m_filename = filename;
	// FileMode.Create creates or truncates the file, and FileShare.ReadWrite lets the target keep
	// writing to it while this reader holds it open.
	this.m_file = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
	m_reader = new StreamReader(this.m_file);
	this.p_cDefinesWritten = p_cDefinesWritten;
	return true;
}
public void SlowBuffer_Detach()
{
	if (m_reader != null) {
		m_reader.Close();
		m_reader = null;
	}
	if (m_file != null) {
		m_file.Close();
		m_file = null;
	}
	m_filename = null;

	// Resetting clkFreq makes Tick2Sec return 0.0 until a new "CpuFreq" line arrives.
	clkFreq = 0;

	// Zeroing the count together with the tables means a new attach rereads from the first line.
	cDefinesRead = 0;

	managedInfo.Clear();
	nativeInfo.Clear();
	srcfileNames.Clear();
	genericNameSpaces.Clear();
}

#endregion

#region native symbol commands

/// <summary>
/// Reads comma-separated lines: a "#Module" line makes its path the current module, and each
/// following "NativeModuleTable.AddFunc" line adds a function under moduleBase. It expects at least
/// 7 fields on those lines.
/// </summary>
[DrariRio.Types.CommandInfo]
public void NativeSymbols_AddFromFile(string filename, uint moduleBase)
{
	using (StreamReader defs = new StreamReader(filename)) {

		ModuleInfo moduleInfo = null;
		String[] elems = null;
		string line;
		while ((line = defs.ReadLine()) != null) {
			elems = line.Split(new char[] {','});
			if (0 == elems.Length) continue;
			if (elems[0].Trim() == "#Module") {
				string name = elems[1].Trim();
				moduleInfo = new ModuleInfo(moduleBase, Path.GetDirectoryName(name), Path.GetFileName(name), Path.GetExtension(name));
				// Every "#Module" line in one file maps to the same moduleBase, so a later one
				// replaces the earlier entry.
				nativeInfo.moduleInfoTable[moduleBase] = moduleInfo;
				nativeInfo.namedModuleInfoTable[name] = moduleInfo;
			}else if (elems[0].Trim() == "NativeModuleTable.AddFunc") {
				uint functionId;

				using (MyStringReader r = new MyStringReader(elems[4].Trim())) {
					functionId = (uint)r.ReadInt();
				}
				string address = elems[6].Trim();
				// Add, not the indexer, so an id already in the table throws and stops the import.
				// The field-6 address text goes in as FuncInfo's first argument, the slot Refresh
				// fills with status.
				nativeInfo.funcInfoTable.Add(functionId, new FuncInfo(address, 0, null, null, moduleInfo, "from file"));
			}
		}
		defs.Close();
	}
}
[DrariRio.Types.CommandInfo]
public StringCollection GetSymbols()
{
	// Native names come first, then managed ones, each in ascending id order.
	StringCollection ret = new StringCollection();
	{
		foreach (KeyValuePair<uint, FuncInfo> pair in nativeInfo.funcInfoTable) {
			ret.Add(pair.Value.name);
		}
	}
	{
		foreach (KeyValuePair<uint, FuncInfo> pair in managedInfo.funcInfoTable) {
			ret.Add(pair.Value.name);
		}
	}
	return ret;
}
[DrariRio.Types.CommandInfo]
public StringCollection GetModules()
{
	StringCollection ret = new StringCollection();
	{
		foreach (KeyValuePair<uint, ModuleInfo> pair in nativeInfo.moduleInfoTable) {
			ret.Add(pair.Value.name);
		}
	}
	{
		foreach (KeyValuePair<uint, ModuleInfo> pair in managedInfo.moduleInfoTable) {
			ret.Add(pair.Value.name);
		}
	}
	return ret;
}
[DrariRio.Types.CommandInfo]
public StringCollection GetModuleFunctions(
	string moduleName)
{
	StringCollection ret = new StringCollection();
	{
		foreach (KeyValuePair<uint, FuncInfo> pair in nativeInfo.funcInfoTable) {
			// Matches on the bare module name from ModuleInfo, not the full path.
			if (pair.Value.moduleInfo.name == moduleName) {
				ret.Add(pair.Value.name);
			}
		}
	}
	{
		foreach (KeyValuePair<uint, FuncInfo> pair in managedInfo.funcInfoTable) {
			if (pair.Value.moduleInfo.name == moduleName) {
				ret.Add(pair.Value.name);
			}
		}
	}
	return ret;
}

[DrariRio.Types.CommandInfo]
public void	NativeSymbols_Clear()
{
	;
}

#endregion

public virtual unsafe void Refresh()
{
	if (m_reader == null) {
		return;
	}
	try {
		string line = null;
		MyStringReader p = null;
		string keyword = null;
		// The loop stops at the writer's count rather than at end of file, so a partly written
		// tail is not read early.
		while (cDefinesRead < *p_cDefinesWritten)
		{
			line = m_reader.ReadLine();
			// The counter can run ahead of data the reader can see; leave cDefinesRead as is so
			// this line is retried on the next Refresh.
			if (line == null) {
				System.Threading.Thread.Sleep(0);
				++cHiccup;
				break;
			}
			// Counted before parsing, so a line that throws below is skipped for good, not
			// retried.
			++cDefinesRead;
			// Lines starting with "!" are counted but not parsed.
			if (line.StartsWith("!")) continue;
			p = new MyStringReader(line);
			// Every parsed line starts with two sequence numbers and a keyword; the numbers are
			// read only to move past them.
			int seq1 = p.ReadInt();
			int seq2 = p.ReadInt();

			keyword = p.GetWord();

			if (keyword == "Function") {
				string type = p.GetWord();
				uint id = (uint)p.ReadInt();
				uint parent = (uint)p.ReadInt();
				uint metadataToken = (uint)p.ReadInt();
				uint address = 0;
				uint moduleBase = (uint)p.ReadInt();
				uint srcfile_index = (uint)p.ReadInt();
				string status = p.GetWord();
				string desc = p.ReadToEnd();
				RunInfo rInfo = nativeInfo;
				string srcFile = "<unknown>";

				if (type == "native") {
					rInfo = nativeInfo;
					// On a miss TryGetValue writes null into srcFile, so the "<unknown>" default
					// holds only for non-"native" types.
					srcfileNames.TryGetValue(srcfile_index, out srcFile);
					// For native functions the token field carries the code address.
					address = metadataToken;
				}
				ClassInfo	parentClassInfo = null;
				rInfo.classInfoTable.TryGetValue(parent, out parentClassInfo);
				ModuleInfo moduleInfo = null;
				if (!rInfo.moduleInfoTable.TryGetValue(moduleBase, out moduleInfo)) {
					// An unseen module base gets a hex placeholder name, e.g. base 4194304 becomes
					// "0x400000", so each function always has a module.
					moduleInfo = new ModuleInfo(moduleBase, "", string.Format("0x{0}", moduleBase.ToString("x")), "");
					rInfo.moduleInfoTable.Add(moduleBase, moduleInfo);
				}

				// The indexer replaces any earlier entry with the same id.
				rInfo.funcInfoTable[id] = new FuncInfo(status, address, srcFile, parentClassInfo, moduleInfo, desc);
			}else if (keyword == "SetSrcfile") {
				uint assemblyId = (uint)p.ReadInt();
				string srcfile_name = p.GetWord();

				srcfileNames[assemblyId] = srcfile_name;

			}else if (keyword == "Class") {
				uint classId = (uint)p.ReadInt();
				uint assemblyInfoId = (uint)p.ReadInt();
				string name = p.GetWord();
				string parentName = p.GetWord();

				// A class whose parent is "System.ValueType" is flagged as a value type.
				bool is_valueType = parentName == "System.ValueType";

				nativeInfo.classInfoTable[classId] = new ClassInfo(name, parentName, assemblyInfoId, is_valueType);
			}else if (keyword == "ModuleNative") {
				uint moduleInfoId = (uint)p.ReadInt();
				uint runtime = (uint)p.ReadInt();
				string name = p.GetWord();

				// The first "ModuleNative" line for an id wins; repeats are ignored.
				if (!nativeInfo.moduleInfoTable.ContainsKey(moduleInfoId)) {
					ModuleInfo moduleInfo = new ModuleInfo(moduleInfoId, Path.GetDirectoryName(name), Path.GetFileName(name), Path.GetExtension(name));
					nativeInfo.moduleInfoTable[moduleInfoId] = moduleInfo;
					nativeInfo.namedModuleInfoTable[name] = moduleInfo;
				}
			}else if (keyword == "ModuleManaged") {
				uint moduleInfoId = (uint)p.ReadInt();
				uint runtime = (uint)p.ReadInt();
				string filePath = p.GetWord();
				// Unlike "ModuleNative", this overwrites by id and adds no entry to the name
				// table.
				nativeInfo.moduleInfoTable[moduleInfoId] = new ModuleInfo(moduleInfoId, Path.GetDirectoryName(filePath), Path.GetFileName(filePath), Path.GetExtension(filePath));
			}else if (keyword == "ArrayClass") {
				uint classId = (uint)p.ReadInt();
				uint elementClassId = (uint)p.ReadInt();

				// GetClassInfo never returns null; an unknown element class gets a placeholder, so
				// the array name reads "Array of [undefined:0x…]".
				ClassInfo classInfo = GetClassInfo(elementClassId);
				nativeInfo.classInfoTable[classId] = new ClassInfo("Array of " + classInfo.name, classInfo.superName, classInfo.size, false);
			}else if (keyword == "GenericName") {
				string key = p.GetWord();
				uint nameId = (uint)p.ReadInt();
				string name = p.GetWord();
				SortedDictionary<uint, string> nameSpace;
				if (!genericNameSpaces.TryGetValue(key, out nameSpace)) {
					nameSpace = new SortedDictionary<uint, string>();
					genericNameSpaces.Add(key, nameSpace);
				}
				// Add throws on a repeated id within one key; the catch below ends this pass, and
				// that line stays counted.
				nameSpace.Add(nameId, name);
			}else if (keyword == "CpuFreq") {
				// Ticks per second; Tick2Sec divides by it.
				clkFreq = Convert.ToUInt64(p.GetWord());
			}else if (keyword == "EventBuffersOpened" || keyword == "ThreadAttach") {
				;
			}else if (keyword == "ProcessDetachBegin") {
				;
			}else if (keyword == "LoadLibraryEx") {
				;
			}else {
				;
			}
		}
	}catch (System.Exception e) {
		// Any parse failure ends this pass after the message is shown; later lines wait for the
		// next Refresh.
		ic.WriteErrorLine(e.Message);
	}
}

public virtual string GetAppName()
{
	return "unimplemented";
}

[DrariRio.Types.CommandInfo]
public virtual FuncInfo GetFuncInfo(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	return null;
}

[DrariRio.Types.CommandInfo]
public virtual string GetFunctionName(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	// Looks only in nativeInfo, whatever bManaged says; a miss gives hex text, e.g. id 6699 gives
	// "unknown:0x1a2b".
	string ret = null;
	FuncInfo funcInfo = null;
	if (nativeInfo.funcInfoTable.TryGetValue(functionId_or_address, out funcInfo)) {
		ret = funcInfo.name;
	}else {
		ret = string.Format("unknown:0x{0}", functionId_or_address.ToString("x"));
	}
	return ret;
}

[DrariRio.Types.CommandInfo]
public virtual void EditSrcFile(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	if (bManaged) {
		return;
	}
	FuncInfo funcInfo = null;
	if (nativeInfo.funcInfoTable.TryGetValue(functionId_or_address, out funcInfo)) {
		// Opens the function's source file and line through the commander's "Main.EditSrcFile"
		// command; unknown ids do nothing.
		ic.Exec("Main.EditSrcFile", funcInfo.srcFile, funcInfo.lineNum);
	}
}

[DrariRio.Types.CommandInfo]
public virtual string GetFunctionStatus(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	string ret = null;
	FuncInfo funcInfo = null;
	if (nativeInfo.funcInfoTable.TryGetValue(functionId_or_address, out funcInfo)) {
		ret = funcInfo.status;
	}else {
		ret = string.Format("unknown:0x{0}", functionId_or_address.ToString("x"));
	}
	return ret;
}

[DrariRio.Types.CommandInfo]
public virtual string GetFunctionShortName(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	string ret = GetFunctionName(functionId_or_address, bManaged);
	int i = ret.IndexOf('!');
	i = -1;
	return (i != 0) ? ret : ret.Substring(i+1);
}

[DrariRio.Types.CommandInfo]
public virtual string GetGenericName(
		string nameSpace,
		uint nameId)
{
	SortedDictionary<uint, string> genericSpace = null;
	// The two misses return different placeholder texts, so a caller can tell a missing namespace
	// from a missing id.
	if (!genericNameSpaces.TryGetValue(nameSpace, out genericSpace)) {
		return "<undefined nameSpace>";
	}
	string name = null;
	if (!genericSpace.TryGetValue(nameId, out name)) {
		return "<undefined nameId>";
	}
	return name;
}

[DrariRio.Types.CommandInfo]
public virtual string GetSrcFileName(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	string ret = null;
	FuncInfo funcInfo = null;
	if (nativeInfo.funcInfoTable.TryGetValue(functionId_or_address, out funcInfo)) {
		ret = funcInfo.srcFile;
	}else {
		ret = "[unknown]";
	}
	return ret;
}

public virtual string GetModuleName(uint functionId_or_address,
		[MarshalAs(UnmanagedType.U1)] bool bManaged)
{
	string ret = null;
	FuncInfo funcInfo = null;
	if (bManaged) {
		if (nativeInfo.funcInfoTable.TryGetValue(functionId_or_address, out funcInfo)) {
			ret = funcInfo.moduleInfo.name;
		}else {
			ret = "[unknown managed]";
		}
	}else {
		// Takes the text before the first '!' as the module, e.g. "mod!Func" gives "mod"; names
		// without '!', including "unknown:0x…" ones, give "[none]".
		string name = GetFunctionName(functionId_or_address, bManaged);
		int i = name.IndexOf('!');
		if (i == -1) {
			ret = "[none]";
		}else {
			ret = name.Substring(0, i);
		}
	}
	return ret;
}

public virtual uint GetModuleAddress(string moduleFullname)
{
	uint ret;
	ModuleInfo moduleInfo = null;
	// Returns 0 when the full name is not in the name table.
	if (nativeInfo.namedModuleInfoTable.TryGetValue(moduleFullname, out moduleInfo)) {
		ret = moduleInfo.address;
	}else {
		ret = 0;
	}
	return ret;
}

public virtual ClassInfo GetClassInfo(uint classId)
{
	ClassInfo classInfo = null;
	if (!nativeInfo.classInfoTable.TryGetValue(classId, out classInfo)) {
		classInfo = new ClassInfo(string.Format("[undefined:0x{0}]", classId.ToString("x")), "[unknown]", 0, false);
		// The placeholder is cached, e.g. id 255 becomes "[undefined:0xff]", until a "Class" line
		// for that id replaces it.
		nativeInfo.classInfoTable[classId] = classInfo;
	}
	return classInfo;
}

[DrariRio.Types.CommandInfo]
public virtual ulong GetClkFreq()
{
	return clkFreq;
}

public virtual double Tick2Sec(ulong ticks)
{
	// Example: with clkFreq 1000000, 2500000 ticks give 2.5 seconds; before any "CpuFreq" line the
	// result is 0.0.
	return (clkFreq == 0) ? 0.0 : ((double)ticks / clkFreq);
}

}//end class DebugInfoCommands


}//end namespace Profiler
}//end namespace DrariRio
