namespace DrariRio
{
namespace Profiler {

#pragma warning disable 169		// 'field' is never used
#pragma warning disable 414		// The private field 'field' is assigned but its value is never used

//====================================================================

[DrariRio.Types.CommandInfo("dbgSym", "", "Debug symbol commands")]
public class DummyDbgSym {
	DrariRio.Types.ICommander hci;
private unsafe void* m_hProcess;
private uint m_processId;

public DummyDbgSym(DrariRio.Types.ICommander hci) {
    this.hci = hci;
}

/// <summary>
/// Placeholder symbol handler: Init always returns 0 and Uninit always 1, whatever the process id.
/// </summary>
[DrariRio.Types.CommandInfo]
public int	Init(uint processId) {
	return 0;
}

[DrariRio.Types.CommandInfo]
public int	Uninit() {
	return 1;
}

/// <summary>
/// Names a return address of a native stack trace (CallExplorer's stack trace view) by the function
/// the debug info lists under it: native functions by their address; the stand-in's stack walk
/// gives its functions' ids.
/// </summary>
[DrariRio.Types.CommandInfo]
public string	GetSymbolFromAddr(uint address) {
	return DrariRio.Types.Main.debugInfo.GetFunctionName(address, false);
}

}//end class DummyDbgSym


/// <summary>
/// Registers the profiler command objects with the commander; the trace buffer goes first.
/// </summary>
public class MyModule {
	public static void	Init(Types.ICommander ic)
	{
		ic.AddCommandObject(new TraceBufferCommands(ic));
		ic.AddCommandObject(new ManagedDebugInfo(ic));
		Module1.MyModule_Init(ic);
		ic.AddCommandObject(new DummyDbgSym(ic));
	}
}//end class MyModule

}//end namespace Profiler

}//end namespace DrariRio
