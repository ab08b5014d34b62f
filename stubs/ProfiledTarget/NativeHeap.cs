namespace ProfiledTarget
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Text;
	using DrariRio.Types;

/// <summary>
/// The program's native memory: blocks from Marshal.AllocHGlobal, each one taken and given back
/// told to the Recorder; and the profiler core's work on the live blocks (Native.HeapWalk,
/// Native.HeapLeaks, Debug.Dump, Debug.FindPtrs). A block goes by the low 32 bits of its address,
/// as the event words carry it and DrariRio sends it back.
/// </summary>
static class NativeHeap
{
	/// <summary>
	/// The one heap's handle in the events; the viewer takes a number under 256 for a class id.
	/// </summary>
	public const uint	handle = 0x10000;

	class Block
	{
		public IntPtr	p;
		public int		size;
	}
	static readonly Dictionary<uint, Block>	blocks = new Dictionary<uint, Block>();

	public static IntPtr	Alloc(int size)
	{
		Block block = new Block();
		block.p = Marshal.AllocHGlobal(size);
		block.size = size;
		lock (blocks) {
			blocks[(uint)block.p.ToInt64()] = block;
			Recorder.HeapEvent(TraceEvent.HeapAlloc, handle, (uint)block.p.ToInt64(), (uint)size);
		}
		return block.p;
	}

	public static void	Free(IntPtr p)
	{
		lock (blocks) {
			blocks.Remove((uint)p.ToInt64());
			Recorder.HeapEvent(TraceEvent.HeapFree, handle, (uint)p.ToInt64(), 0);
		}
		Marshal.FreeHGlobal(p);
	}

	/// <summary>
	/// Native.HeapWalk &lt;heap, 0 for every heap&gt; (the Profiling Controller adds 1): each
	/// live block as HeapInitAlloc, so that the blocks taken before tracking began are known.
	/// </summary>
	public static void	Walk(uint hHeap)
	{
		if (hHeap != 0 && hHeap != handle) {
			return;
		}
		lock (blocks) {
			foreach (KeyValuePair<uint, Block> b in blocks) {
				Recorder.HeapEvent(TraceEvent.HeapInitAlloc, handle, b.Key, (uint)b.Value.size);
			}
		}
	}

	/// <summary>
	/// Native.HeapLeaks &lt;heap, 0 for every heap&gt;: a block is leaked when no pointer-sized
	/// word points into it, neither in the program's own data (its static IntPtr fields, standing
	/// for the data the core would scan) nor in any other live block. Records HeapLeaksBegin for
	/// heap 0 and for the heap, HeapLeak (heap, address) for each leaked block, then HeapLeaksEnd;
	/// replies with their count.
	/// </summary>
	public static void	Leaks(uint hHeap, List<string> output)
	{
		if (hHeap != 0 && hHeap != handle) {
			return;
		}
		List<long> words = new List<long>();
		foreach (object value in Recorder.StaticFieldValues()) {
			if (value is IntPtr) {
				words.Add(((IntPtr)value).ToInt64());
			}else if (value is IntPtr[]) {
				foreach (IntPtr p in (IntPtr[])value) {
					words.Add(p.ToInt64());
				}
			}
		}
		lock (blocks) {
			Recorder.HeapEvent(TraceEvent.HeapLeaksBegin, 0, 0, 0);
			Recorder.HeapEvent(TraceEvent.HeapLeaksBegin, handle, 0, 0);
			int cLeaks = 0;
			foreach (KeyValuePair<uint, Block> b in blocks) {
				long low = b.Value.p.ToInt64();
				bool bFound = words.Exists(delegate(long w) { return w >= low && w < low + b.Value.size; });
				foreach (KeyValuePair<uint, int> word in PointersInto(low, (uint)b.Value.size)) {
					bFound |= word.Key != b.Key;
				}
				if (!bFound) {
					Recorder.HeapEvent(TraceEvent.HeapLeak, handle, b.Key, 0);
					++cLeaks;
				}
			}
			Recorder.HeapEvent(TraceEvent.HeapLeaksEnd, 0, 0, 0);
			output.Add(string.Format("{0} leaked block(s)", cLeaks));
		}
	}

	/// <summary>
	/// Debug.Dump &lt;address&gt; &lt;size&gt;: the bytes from address on, within its live block,
	/// 16 to a line: address, hex, characters.
	/// </summary>
	public static void	Dump(uint address, uint size, List<string> output)
	{
		lock (blocks) {
			uint offset;
			Block block = Find(address, out offset);
			byte[] bytes = new byte[Math.Min(size, (uint)block.size - offset)];
			Marshal.Copy(new IntPtr(block.p.ToInt64() + offset), bytes, 0, bytes.Length);
			for (int i = 0; i < bytes.Length; i += 16) {
				StringBuilder hex = new StringBuilder();
				StringBuilder text = new StringBuilder();
				for (int j = i; j < i + 16 && j < bytes.Length; ++j) {
					hex.AppendFormat("{0:x2} ", bytes[j]);
					text.Append((bytes[j] >= 32 && bytes[j] < 127) ? (char)bytes[j] : '.');
				}
				output.Add(string.Format("0x{0:x8}  {1,-48} {2}", address + i, hex, text));
			}
		}
	}

	/// <summary>
	/// Debug.FindPtrs &lt;address&gt; &lt;size&gt; (the viewer adds 1 16, not read here): every
	/// pointer-sized word of a live block that points into address .. address + size, then their
	/// count.
	/// </summary>
	public static void	FindPtrs(uint address, uint size, List<string> output)
	{
		lock (blocks) {
			uint offset;
			long low = Find(address, out offset).p.ToInt64() + offset;
			int cFound = 0;
			foreach (KeyValuePair<uint, int> word in PointersInto(low, size)) {
				long value = Marshal.ReadIntPtr(blocks[word.Key].p, word.Value).ToInt64();
				output.Add(string.Format("0x{0:x8} (block 0x{1:x8} + {2}) points to 0x{3:x8}", word.Key + (uint)word.Value, word.Key, word.Value, (uint)value));
				++cFound;
			}
			output.Add(string.Format("{0} pointer(s) to 0x{1:x8}", cFound, address));
		}
	}

	/// <summary>
	/// Every pointer-sized word of a live block that points into low .. low + size: its block
	/// and offset. Called under the blocks lock.
	/// </summary>
	static IEnumerable<KeyValuePair<uint, int>>	PointersInto(long low, uint size)
	{
		foreach (KeyValuePair<uint, Block> b in blocks) {
			for (int i = 0; i + IntPtr.Size <= b.Value.size; i += IntPtr.Size) {
				long value = Marshal.ReadIntPtr(b.Value.p, i).ToInt64();
				if (value >= low && value < low + size) {
					yield return new KeyValuePair<uint, int>(b.Key, i);
				}
			}
		}
	}

	static Block	Find(uint address, out uint offset)
	{
		foreach (KeyValuePair<uint, Block> b in blocks) {
			offset = address - b.Key;
			if (offset < (uint)b.Value.size) {
				return b.Value;
			}
		}
		throw new ArgumentException(string.Format("0x{0:x8} is in no live block", address));
	}
}

}
