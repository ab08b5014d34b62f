namespace DrariRio
{
	using System;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using DrariRio.Types;

namespace Profiler {

//====================================================================

public partial class TraceBufferCommands
{
	/// <summary>
	/// Where GetBigEvent gathers a payload; it holds cBigData words and is reused by the next call.
	/// </summary>
	unsafe uint*	pBigData = null;
	uint			cBigData = 0;

/// <summary>
/// Makes and registers the symbol reader, and is the program's fast buffer.
/// </summary>
public unsafe TraceBufferCommands(Types.ICommander ic)
{
	this.ic = ic;
	debugInfoCommands = new DebugInfoCommands(ic);
	ic.AddCommandObject(debugInfoCommands);
	pContexts = (std.TraceHostVector*)Marshal.AllocHGlobal(sizeof(std.TraceHostVector));
	*pContexts = new std.TraceHostVector();
	Main.fastBuffer = this;
	Main.fastBufferStatus = this;
	Main.debugInfo = debugInfoCommands;
}

/// <summary>
/// Makes the buffer's file (see SharedBufferHeader) of sizeMB megabytes and the slow buffer file,
/// whose lines are counted in the buffer's header. mode is "Recycle on full" (0) or "Stop on full"
/// (1), by text or number.
/// </summary>
[DrariRio.Types.CommandInfo("Create a shared buffer <name> <mode> <sizeMB> <slowBufferFile>")]
[return: MarshalAs(UnmanagedType.U1)]
public unsafe bool				Create(string name, string mode, uint sizeMB, string slowBufferFile)
{
	Close();
	uint stopOnFull = (mode == "1" || mode.StartsWith("Stop")) ? 1u : 0u;
	pTraceHost = CTraceHost.Create(name, stopOnFull, sizeMB * (1024 * 1024 / (uint)sizeof(CTraceEvent)));
	lastTickCount = 0;
	eventsPerSecPeak = 0;
	return debugInfoCommands.SlowBuffer_Attach(slowBufferFile, &pTraceHost->pHeader->linesWritten);
}

#region IFastBuffer

/// <summary>
/// pEvent is a BigDataHeader entry in the ring (as ReadRange gives it); its payload is gathered
/// from the BigDataContent entries after it. False when they are not all written yet.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
public virtual unsafe bool		GetBigEvent(CTraceEvent* pEvent, byte* pEventId, uint** pBuf)
{
	if (pTraceHost == null || pEvent->type != TraceEvent.BigDataHeader) {
		return false;
	}
	uint capacity = pTraceHost->pHeader->capacity;
	uint slot = (uint)(pEvent - pTraceHost->pEvents);
	uint total = pTraceHost->GetEventsTotal();
	if (slot >= capacity || slot >= total) {
		return false;
	}
	// The header's number since the start: the last entry written in its slot.
	uint idx = slot + (total - 1 - slot) / capacity * capacity;
	uint cWords = pEvent->data_0;
	if (idx + (cWords + 2) / 3 >= total) {
		return false;
	}
	if (cWords > cBigData) {
		pBigData = (uint*)((pBigData == null) ? Marshal.AllocHGlobal((int)cWords * 4) : Marshal.ReAllocHGlobal((IntPtr)pBigData, (IntPtr)(cWords * 4)));
		cBigData = cWords;
	}
	for (uint i = 0; i < cWords; ++i) {
		CTraceEvent* pContent = pTraceHost->pEvents + (slot + 1 + i / 3) % capacity;
		if (pContent->type != TraceEvent.BigDataContent) {
			return false;
		}
		pBigData[i] = ((uint*)pContent)[1 + i % 3];
	}
	*pEventId = (byte)pEvent->data_1;
	*pBuf = pBigData;
	return true;
}

/// <summary>
/// Now, in the buffer's clock.
/// </summary>
public virtual ulong			GetAdjTime()
{
	return (ulong)Stopwatch.GetTimestamp();
}

public virtual unsafe ulong		GetStartTime()
{
	return (pTraceHost != null) ? (ulong)pTraceHost->pHeader->startTime : 0;
}

#endregion

#region IFastBufferStatus

public virtual unsafe float		GetPercentUsed()
{
	return (pTraceHost != null) ? GetActiveCount() * 100f / pTraceHost->pHeader->capacity : 0f;
}

/// <summary>
/// The rate since the previous call, which also raises the peak.
/// </summary>
[DrariRio.Types.CommandInfo("")]
public virtual uint				GetEventsPerSec()
{
	uint ret = 0;
	uint tickCount = (uint)Environment.TickCount;
	uint total = GetEventsTotal();
	if (lastTickCount != 0 && tickCount != lastTickCount) {
		ret = (uint)((ulong)(total - lastTotal) * 1000 / (tickCount - lastTickCount));
	}
	lastTickCount = tickCount;
	lastTotal = total;
	if (ret > eventsPerSecPeak) {
		eventsPerSecPeak = ret;
	}
	return ret;
}

public virtual unsafe uint		GetStallsApp()
{
	return (pTraceHost != null) ? pTraceHost->pHeader->stallsApp : 0;
}

public virtual unsafe uint		GetStallsThrd()
{
	return (pTraceHost != null) ? pTraceHost->pHeader->stallsThrd : 0;
}

#endregion

}//end class TraceBufferCommands


}//end namespace Profiler
}//end namespace DrariRio
