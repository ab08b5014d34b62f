/*
 * Wraps a native trace host pointer and exposes its event counts and event reads through the
 * fast-buffer interfaces. Every accessor checks pTraceHost first and returns false, 0 or nothing
 * when no host is set. Range reads go through ReadRangeBegin, ReadRange and ReadRangeEnd on the
 * host. Close deletes the host and detaches the debug-info slow buffer. Dispose calls Close and
 * then removes debugInfoCommands from the commander.
 */
namespace DrariRio
{
	using System.Runtime.InteropServices;
	using DrariRio.Types;

namespace Profiler {

#pragma warning disable 169		// 'field' is never used
#pragma warning disable 414		// The private field 'field' is assigned but its value is never used

//====================================================================

[DrariRio.Types.CommandInfo("SharedBuffer", "", "Shared buffer between DrariRio and target application")]
public partial class TraceBufferCommands : IFastBuffer, IFastBufferRange, IFastBufferStatus, System.IDisposable
{

	/// <summary>
	/// Saved trace hosts; RestoreContext addresses them with 1-based context names.
	/// </summary>
	unsafe std.TraceHostVector*		pContexts;
	Types.ICommander				ic;
	public readonly DebugInfoCommands	debugInfoCommands;

/// <summary>
/// Owned by this object: Close frees it through Module1.DeleteTraceHost.
/// </summary>
unsafe public CTraceHost*		pTraceHost = null;

public uint						lastTickCount = 0;
public uint						lastTotal = 0;
public uint						eventsPerSecPeak = 0;

private void					ReleaseMembers()
{
	ic.RemoveCommandObject(debugInfoCommands);
}

#region foundation

[DrariRio.Types.CommandInfo("Closed a shared buffer")]
[return: MarshalAs(UnmanagedType.U1)]
unsafe public bool				Close()
{
	// Returns true only when a host existed; the slow buffer is detached either way.
	bool ret = false;
	if (this.pTraceHost != null) {
		Module1.DeleteTraceHost(pTraceHost);
		pTraceHost = null;
		ret = true;
	}
	debugInfoCommands.SlowBuffer_Detach();
	return ret;
}

#endregion

public IFastBuffer		GetIFastBuffer()
{
	return this;
}
public IFastBufferRange		GetIFastBufferRange()
{
	return this;
}

#region IFastBuffer

[DrariRio.Types.CommandInfo("Is buffer open?")]
[return: MarshalAs(UnmanagedType.U1)]
public virtual unsafe bool		IsOpen()
{
	return (pTraceHost != null);
}
public virtual string		GetDescription()
{
	return "FastBuffer";
}
[DrariRio.Types.CommandInfo("")]
public virtual uint		GetEventsPerSecPeak()
{
	return eventsPerSecPeak;
}
[DrariRio.Types.CommandInfo("")]
public virtual unsafe uint		GetEventsTotal()
{
	uint ret;
	if (pTraceHost != null) {
		ret = pTraceHost->GetEventsTotal();
	}else {
		ret = 0;
	}
	return ret;
}

#endregion

#region IFastBufferRange

[return: MarshalAs(UnmanagedType.U1)]
public virtual unsafe bool		ReadAt(uint idx, CTraceEvent* p)
{
	bool ret;
	if (pTraceHost != null) {
		ret = pTraceHost->ReadAt(idx, p) != 0;
	}else {
		ret = false;
	}
	return ret;
}
[return: MarshalAs(UnmanagedType.U1)]
public virtual unsafe bool		ReadRangeBegin(
		[MarshalAs(UnmanagedType.U1)] bool bAll)
{
	bool ret;
	if (pTraceHost != null) {
		ret = pTraceHost->ReadRangeBegin(bAll) != 0;
	}else {
		ret = false;
	}
	return ret;
}
[return: MarshalAs(UnmanagedType.U1)]
public virtual unsafe bool		ReadRange(CTraceEvent** ppLow, CTraceEvent** ppHigh)
{
	bool ret;
	if (pTraceHost != null) {
		ret = pTraceHost->ReadRange(ppLow, ppHigh) != 0;
	}else {
		ret = false;
	}
	return ret;
}
public virtual unsafe void		ReadRangeEnd()
{
	if (pTraceHost != null) {
		pTraceHost->ReadRangeEnd();
	}
}

#endregion

#region IFastBufferStatus

public virtual void		Lock([MarshalAs(UnmanagedType.U1)] bool bEnable)
{
	;
}
public virtual unsafe uint		GetActiveCount()
{
	uint ret;
	if (pTraceHost != null) {
		ret = pTraceHost->GetActiveCount();
	}else {
		ret = 0;
	}
	return ret;
}
/// <summary>
/// Uses the same host count as GetEventsTotal.
/// </summary>
public virtual unsafe uint		GetTotalCount()
{
	uint ret;
	if (pTraceHost != null) {
		ret = pTraceHost->GetEventsTotal();
	}else {
		ret = 0;
	}
	return ret;
}
public virtual unsafe uint		GetExpiredCount()
{
	uint ret;
	if (pTraceHost != null) {
		ret = pTraceHost->GetEventsExpired();
	}else {
		ret = 0;
	}
	return ret;
}

#endregion

public unsafe void			RestoreContext(string name)
{
	// The name must parse as an integer; e.g. "3" takes slot 2, and clearing that slot moves
	// ownership of the host to pTraceHost.
	uint contextId = (uint)System.Convert.ToInt32(name);
	pTraceHost = (*pContexts)[contextId - 1];
	(*pContexts)[contextId - 1] = null;
}

#region IDisposable members

protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
{
	// Close runs before ReleaseMembers, so the slow buffer is detached before its command object
	// is removed; with disposing false nothing happens.
	if (disposing) {
		Close();
		ReleaseMembers();
	}
}
public void Dispose()
{
	Dispose(true);
	System.GC.SuppressFinalize(this);
}

#endregion

}//end class TraceBufferCommands


}//end namespace Profiler
}//end namespace DrariRio
