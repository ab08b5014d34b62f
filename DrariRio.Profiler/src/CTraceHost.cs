namespace DrariRio
{
	using System;
	using System.IO;
	using System.IO.MemoryMappedFiles;
	using System.Diagnostics;
	using System.Threading;
	using System.Runtime.InteropServices;
	using DrariRio.Types;

namespace Profiler {

//====================================================================

/// <summary>
/// The fast buffer shared by DrariRio (the reader) and the profiled process (the writer): one
/// file, CTraceHost.GetFileName(bufferName), mapped whole by both. It holds this 64-byte header,
/// then a ring of capacity 16-byte CTraceEvent entries: entry number n (counted from 0 since the
/// buffer was made) is at byte 64 + 16 * (n % capacity). SharedBuffer.Create makes the file and
/// fills capacity, mode, startTime and clkFreq; the writer opens the file (FileShare.ReadWrite |
/// FileShare.Delete: Close deletes it) and maps it.
/// Counts are of 16-byte entries and only grow. To add n entries a writer
///   1. in mode 1 ("Stop on full"), when total + n > capacity, adds nothing and counts stallsApp;
///   2. in mode 0 ("Recycle on full"), when total + n > capacity, first sets
///      expired = total + n - capacity;
///   3. writes the entries from slot total % capacity on;
///   4. then sets total += n (a volatile write).
/// The reader takes entries expired .. total-1. An entry with extra blocks (cBlockXtra) does not run
/// past the ring's end: the writer first fills the slots left before the end with nop entries.
/// Times (CTraceEvent.time64, startTime) are System.Diagnostics.Stopwatch.GetTimestamp() ticks, one
/// clock for all processes of the machine, clkFreq of them a second.
/// A BigDataHeader entry (data_0 = payload length in 32-bit words, data_1 = the event code carried)
/// is followed by (data_0 + 2) / 3 BigDataContent entries, each carrying the next three payload
/// words in data_0, data_1, data_2; these may run past the ring's end.
/// linesWritten counts the lines the writer has appended to the slow buffer file and flushed;
/// DebugInfoCommands reads that many lines. stallsApp counts the entries the application could not
/// record, stallsThrd the times a writing thread waited for another thread writing the buffer.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct SharedBufferHeader
{
	[FieldOffset(0)]	public uint		capacity;
	[FieldOffset(4)]	public uint		mode;
	[FieldOffset(8)]	public uint		total;
	[FieldOffset(12)]	public uint		expired;
	[FieldOffset(16)]	public uint		linesWritten;
	[FieldOffset(20)]	public uint		stallsApp;
	[FieldOffset(24)]	public uint		stallsThrd;
	[FieldOffset(32)]	public long		startTime;
	[FieldOffset(40)]	public long		clkFreq;
}

/// <summary>
/// DrariRio's side of one fast buffer, in unmanaged memory: made by Create, freed by
/// Module1.DeleteTraceHost. The map and view stay alive through the GCHandles it holds.
/// </summary>
public unsafe struct CTraceHost
{
	public SharedBufferHeader*	pHeader;
	public CTraceEvent*			pEvents;
	internal IntPtr				hStream;
	internal IntPtr				hMap;
	internal IntPtr				hView;
	/// <summary>
	/// ReadRange hands out entries readNext .. readEnd-1; readMark is where the last
	/// ReadRangeBegin(false) ended, so the next one starts there.
	/// </summary>
	uint						readNext;
	uint						readEnd;
	uint						readMark;

	/// <summary>
	/// The one place the file of a buffer name is found, for both sides, e.g. "FastBuffer_12" gives
	/// "/tmp/FastBuffer_12.fastbuffer".
	/// </summary>
	public static string		GetFileName(string bufferName)
	{
		return Path.Combine(Path.GetTempPath(), bufferName + ".fastbuffer");
	}

	public static CTraceHost*	Create(string bufferName, uint mode, uint capacity)
	{
		long size = sizeof(SharedBufferHeader) + (long)capacity * sizeof(CTraceEvent);
		FileStream stream = new FileStream(GetFileName(bufferName), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
		stream.SetLength(size);
		MemoryMappedFile map = MemoryMappedFile.CreateFromFile(stream, null, size, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true);
		MemoryMappedViewAccessor view = map.CreateViewAccessor(0, size);
		byte* p = null;
		view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
		p += view.PointerOffset;

		CTraceHost* pHost = (CTraceHost*)Marshal.AllocHGlobal(sizeof(CTraceHost));
		*pHost = new CTraceHost();
		pHost->hStream = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
		pHost->hMap = GCHandle.ToIntPtr(GCHandle.Alloc(map));
		pHost->hView = GCHandle.ToIntPtr(GCHandle.Alloc(view));
		pHost->pHeader = (SharedBufferHeader*)p;
		pHost->pEvents = (CTraceEvent*)(p + sizeof(SharedBufferHeader));
		pHost->pHeader->capacity = capacity;
		pHost->pHeader->mode = mode;
		pHost->pHeader->clkFreq = Stopwatch.Frequency;
		pHost->pHeader->startTime = Stopwatch.GetTimestamp();
		return pHost;
	}

	public uint					GetEventsTotal()
	{
		return Volatile.Read(ref pHeader->total);
	}
	public uint					GetEventsExpired()
	{
		return Volatile.Read(ref pHeader->expired);
	}
	public uint					GetActiveCount()
	{
		uint total = GetEventsTotal();
		return total - GetEventsExpired();
	}

	/// <summary>
	/// idx counts from the buffer's start, so the oldest entry held is GetEventsExpired(). Gives 0
	/// when the entry is not written yet, or was overwritten before or while it was copied.
	/// </summary>
	public int					ReadAt(uint idx, CTraceEvent* p)
	{
		if (idx >= GetEventsTotal() || idx < GetEventsExpired()) {
			return 0;
		}
		*p = pEvents[idx % pHeader->capacity];
		return (idx < GetEventsExpired()) ? 0 : 1;
	}

	/// <summary>
	/// bAll takes every entry held up to where the reading stands, for a reader joining late;
	/// otherwise the entries written since the last ReadRangeBegin(false).
	/// </summary>
	public int					ReadRangeBegin(bool bAll)
	{
		if (bAll) {
			readNext = 0;
			readEnd = readMark;
		}else {
			readNext = readMark;
			readEnd = readMark = GetEventsTotal();
		}
		uint expired = GetEventsExpired();
		if (readNext < expired) {
			readNext = expired;
		}
		return 1;
	}

	/// <summary>
	/// Gives the next run of entries lying side by side in the ring, first and last included: one
	/// run, or two when the entries wrap round the ring's end.
	/// </summary>
	public int					ReadRange(CTraceEvent** ppLow, CTraceEvent** ppHigh)
	{
		if (readNext >= readEnd) {
			return 0;
		}
		uint capacity = pHeader->capacity;
		uint slot = readNext % capacity;
		uint count = readEnd - readNext;
		if (count > capacity - slot) {
			count = capacity - slot;
		}
		*ppLow = pEvents + slot;
		*ppHigh = pEvents + slot + count - 1;
		readNext += count;
		return 1;
	}

	public void					ReadRangeEnd()
	{
		readNext = readEnd;
	}
}

namespace std {

/// <summary>
/// A growable array of CTraceHost pointers in unmanaged memory; an index past the end reads null.
/// </summary>
public unsafe struct TraceHostVector
{
	CTraceHost**	pItems;
	uint			count;

	public CTraceHost* this[uint i]
	{
		get {
			return (i < count) ? pItems[i] : null;
		}
		set {
			if (i >= count) {
				IntPtr size = (IntPtr)((i + 1) * sizeof(CTraceHost*));
				pItems = (CTraceHost**)((pItems == null) ? Marshal.AllocHGlobal(size) : Marshal.ReAllocHGlobal((IntPtr)pItems, size));
				for (; count <= i; ++count) {
					pItems[count] = null;
				}
			}
			pItems[i] = value;
		}
	}
}

}//end namespace std

}//end namespace Profiler
}//end namespace DrariRio
