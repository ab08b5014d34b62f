namespace ProfiledTarget
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.MemoryMappedFiles;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using DrariRio.Profiler;
	using DrariRio.Types;

/// <summary>
/// The profiler core's recording side: writes the fast buffer (the layout at SharedBufferHeader,
/// CTraceEvent entries) and the slow buffer's symbol lines (as DebugInfoCommands.Refresh reads
/// them). Its own functions call Enter at their start (the Call it gives ends them), constructors
/// call Allocated. Ids are the functions' and classes' metadata tokens, objects are numbered from 1
/// as they are made; times are Stopwatch.GetTimestamp(); runId is the thread's ManagedThreadId.
/// </summary>
unsafe static class Recorder
{
	/// <summary>
	/// What it records, from the environment and the controller's lines: FastBuffer.Enable,
	/// Managed.Track.*, SetThresholdTime (ticks: a call shorter than that, with no longer call
	/// inside, is left out), SetTriggerFunc (only calls inside that function, or "&lt;always&gt;",
	/// "&lt;never&gt;"), UnhookFunc.
	/// </summary>
	public static volatile bool		bEnabled;
	public static volatile bool		bTrackFunctions;
	public static volatile bool		bTrackObjects;
	public static long				thresholdTicks;
	public static volatile string	triggerFunc;
	static readonly HashSet<uint>	unhooked = new HashSet<uint>();
	/// <summary>
	/// Native.TrackKernel32Heaps (record the native blocks taken and given back),
	/// Native.StackWalkMode (0: no stack with a block), Native.StackWalkDepth.
	/// </summary>
	public static volatile bool		bTrackHeaps;
	public static volatile int		stackWalkMode;
	public static volatile int		stackWalkDepth = 8;

	// The buffers, under bufferLock.
	static readonly object			bufferLock = new object();
	static MemoryMappedFile			map;
	static MemoryMappedViewAccessor	view;
	static SharedBufferHeader*		pHeader;
	static CTraceEvent*				pEvents;
	static StreamWriter				slow;
	static int						session;
	static uint						cSnapshots;
	static readonly HashSet<uint>	functionsWritten = new HashSet<uint>();
	static readonly HashSet<uint>	classesWritten = new HashSet<uint>();
	static readonly Dictionary<Module, uint>	modules = new Dictionary<Module, uint>();

	// The objects made, under objects.
	static readonly List<WeakReference>	objects = new List<WeakReference>();
	static readonly ConditionalWeakTable<object, object>	objectIds = new ConditionalWeakTable<object, object>();
	static uint						lastObjectId;

	internal class Frame
	{
		public uint		functionId;
		public long		time;
		public bool		bRecord, bWritten, bTrigger;
	}
	class ThreadState
	{
		public int			session = -1;
		public int			triggerDepth;
		public List<Frame>	stack = new List<Frame>();
	}
	[ThreadStatic]
	static ThreadState				threadState;

	public struct Call : IDisposable
	{
		internal Frame	frame;
		public void Dispose()
		{
			Leave(frame);
		}
	}

	#region buffers

	/// <summary>
	/// Maps the fast buffer DrariRio made and appends to its slow buffer: CpuFreq first, then
	/// this program's module.
	/// </summary>
	public static string	Open(string bufferName, string slowFile)
	{
		lock (bufferLock) {
			Close();
			FileStream stream = new FileStream(CTraceHost.GetFileName(bufferName), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
			map = MemoryMappedFile.CreateFromFile(stream, null, 0, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, false);
			view = map.CreateViewAccessor();
			byte* p = null;
			view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
			p += view.PointerOffset;
			slow = new StreamWriter(new FileStream(slowFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
			pHeader = (SharedBufferHeader*)p;
			pEvents = (CTraceEvent*)(p + sizeof(SharedBufferHeader));
			++session;
			functionsWritten.Clear();
			classesWritten.Clear();
			modules.Clear();
			WriteLine("CpuFreq " + Stopwatch.Frequency);
			WriteLine(string.Format("EventBuffersOpened \"{0}\" \"{1}\"", bufferName, slowFile));
			ModuleId(typeof(Recorder).Module);
			return string.Format("event buffers open: {0} entries, {1} on full", pHeader->capacity, (pHeader->mode == 1) ? "stop" : "recycle");
		}
	}

	/// <summary>
	/// Stops recording and lets the buffers go (DetachDrariRio).
	/// </summary>
	public static void	Close()
	{
		lock (bufferLock) {
			if (pHeader == null) {
				return;
			}
			pHeader = null;
			pEvents = null;
			view.SafeMemoryMappedViewHandle.ReleasePointer();
			view.Dispose();
			map.Dispose();
			slow.Dispose();
		}
	}

	static bool	IsRecording(bool bTrack)
	{
		return bTrack && bEnabled && pHeader != null;
	}

	/// <summary>
	/// Adds n entries as SharedBufferHeader says; a thread finding another one writing counts a
	/// stallsThrd. Entries that would wrap round the ring's end go after nops up to it, as a reader
	/// steps over an entry's cBlockXtra within one run of the ring.
	/// </summary>
	static bool	Put(CTraceEvent* p, uint n)
	{
		bool bStalled = !Monitor.TryEnter(bufferLock);
		if (bStalled) {
			Monitor.Enter(bufferLock);
		}
		try {
			if (pHeader == null) {
				return false;
			}
			if (bStalled) {
				++pHeader->stallsThrd;
			}
			uint total = pHeader->total;
			uint capacity = pHeader->capacity;
			uint room = capacity - total % capacity;
			if (n > room && pHeader->mode != 1) {
				for (uint i = 0; i < room; ++i) {
					pEvents[(total + i) % capacity] = new CTraceEvent();
				}
				total += room;
			}
			if (total + n > capacity) {
				if (pHeader->mode == 1) {
					pHeader->stallsApp += n;
					return false;
				}
				Volatile.Write(ref pHeader->expired, total + n - capacity);
			}
			for (uint i = 0; i < n; ++i) {
				pEvents[(total + i) % capacity] = p[i];
			}
			Volatile.Write(ref pHeader->total, total + n);
			return true;
		}finally {
			Monitor.Exit(bufferLock);
		}
	}

	static bool	Put(byte type, uint data_0, long time64)
	{
		CTraceEvent e = new CTraceEvent();
		e.type = type;
		e.runId = (ushort)Thread.CurrentThread.ManagedThreadId;
		e.data_0 = data_0;
		e.time64 = time64;
		return Put(&e, 1);
	}

	/// <summary>
	/// A BigDataHeader entry carrying code, then the words three to a BigDataContent entry.
	/// </summary>
	static bool	PutBig(byte code, List<uint> words)
	{
		CTraceEvent[] e = new CTraceEvent[1 + (words.Count + 2) / 3];
		for (int i = 0; i < e.Length; ++i) {
			e[i].type = (i == 0) ? (byte)TraceEvent.BigDataHeader : (byte)TraceEvent.BigDataContent;
			e[i].runId = (ushort)Thread.CurrentThread.ManagedThreadId;
		}
		e[0].data_0 = (uint)words.Count;
		e[0].data_1 = code;
		fixed (CTraceEvent* p = e) {
			for (int i = 0; i < words.Count; ++i) {
				((uint*)(p + 1 + i / 3))[1 + i % 3] = words[i];
			}
			return Put(p, (uint)e.Length);
		}
	}

	/// <summary>
	/// Appends one symbol line (under bufferLock), flushed before it is counted in linesWritten.
	/// </summary>
	static void	WriteLine(string text)
	{
		slow.Write(string.Format("{0} {1} {2}\n", pHeader->linesWritten, Thread.CurrentThread.ManagedThreadId, text));
		slow.Flush();
		Volatile.Write(ref pHeader->linesWritten, pHeader->linesWritten + 1);
	}

	#endregion

	#region symbols

	static uint	ModuleId(Module module)
	{
		uint id;
		if (!modules.TryGetValue(module, out id)) {
			modules[module] = id = (uint)modules.Count + 1;
			WriteLine(string.Format("ModuleManaged {0} 0 \"{1}\"", id, module.Assembly.Location));
		}
		return id;
	}

	static uint	ClassId(Type type)
	{
		uint id = (uint)type.MetadataToken;
		if (classesWritten.Add(id)) {
			WriteLine(string.Format("Class {0} {1} {2} {3}", id, ModuleId(type.Module), type.FullName, type.BaseType.FullName));
			Put((byte)TraceEvent.ClassLoadFinished, id, Stopwatch.GetTimestamp());
		}
		return id;
	}

	public static string	FunctionName(MethodBase method)
	{
		return method.DeclaringType.FullName + "." + method.Name;
	}

	/// <summary>
	/// The first time a thread records in this session: ThreadCreated (data_0 its OS thread id)
	/// and a ThreadAttach line.
	/// </summary>
	static void	ThreadStart(ThreadState t)
	{
		if (t.session != session) {
			t.session = session;
#pragma warning disable 618
			uint osThreadId = (uint)AppDomain.GetCurrentThreadId();
#pragma warning restore 618
			WriteLine(string.Format("ThreadAttach {0} {1}", Thread.CurrentThread.ManagedThreadId, osThreadId));
			Put((byte)TraceEvent.ThreadCreated, osThreadId, Stopwatch.GetTimestamp());
		}
	}

	#endregion

	#region functions, objects, threads

	public static Call	Enter(MethodBase method)
	{
		ThreadState t = threadState ?? (threadState = new ThreadState());
		Frame f = new Frame();
		f.time = Stopwatch.GetTimestamp();
		f.functionId = (uint)method.MetadataToken;
		string trigger = triggerFunc;
		f.bTrigger = trigger != null && trigger == FunctionName(method);
		if (f.bTrigger) {
			++t.triggerDepth;
		}
		if (IsRecording(bTrackFunctions)) {
			lock (bufferLock) {
				if (pHeader != null) {
					ThreadStart(t);
					if (functionsWritten.Add(f.functionId)) {
						WriteLine(string.Format("Function managed {0} {1} {2} {3} 0 {4} {5}", f.functionId, ClassId(method.DeclaringType), method.MetadataToken, ModuleId(method.Module), FunctionName(method), method));
					}
				}
				f.bRecord = !unhooked.Contains(f.functionId) && (trigger == null || trigger == "<always>" || (trigger != "<never>" && t.triggerDepth > 0));
			}
		}
		if (f.bRecord && Interlocked.Read(ref thresholdTicks) == 0) {
			f.bWritten = true;
			Put((byte)TraceEvent.FunctionEnter, f.functionId, f.time);
		}
		t.stack.Add(f);
		Call call = new Call();
		call.frame = f;
		return call;
	}

	/// <summary>
	/// A call left out so far by the threshold is written now when it lasted long enough, after
	/// the calls around it that were left out too.
	/// </summary>
	static void	Leave(Frame f)
	{
		long now = Stopwatch.GetTimestamp();
		ThreadState t = threadState;
		t.stack.RemoveAt(t.stack.Count - 1);
		if (f.bTrigger) {
			--t.triggerDepth;
		}
		if (!f.bRecord) {
			return;
		}
		if (!f.bWritten) {
			if (now - f.time < Interlocked.Read(ref thresholdTicks)) {
				return;
			}
			foreach (Frame g in t.stack) {
				if (g.bRecord && !g.bWritten) {
					g.bWritten = true;
					Put((byte)TraceEvent.FunctionEnter, g.functionId, g.time);
				}
			}
			Put((byte)TraceEvent.FunctionEnter, f.functionId, f.time);
		}
		Put((byte)TraceEvent.FunctionLeave, f.functionId, now);
	}

	public static void	Unhook(uint functionId)
	{
		lock (bufferLock) {
			unhooked.Add(functionId);
		}
	}

	/// <summary>
	/// Numbers a new object; ObjectAllocated carries objectId in data_0, classId in data_1.
	/// </summary>
	public static void	Allocated(object o)
	{
		uint id;
		lock (objects) {
			id = ++lastObjectId;
			objects.Add(new WeakReference(o));
			objectIds.Add(o, id);
		}
		if (IsRecording(bTrackObjects)) {
			CTraceEvent e = new CTraceEvent();
			e.type = TraceEvent.ObjectAllocated;
			e.runId = (ushort)Thread.CurrentThread.ManagedThreadId;
			e.objectId = id;
			lock (bufferLock) {
				if (pHeader == null) {
					return;
				}
				ThreadStart(threadState ?? (threadState = new ThreadState()));
				e.classId = ClassId(o.GetType());
				Put(&e, 1);
			}
		}
	}

	/// <summary>
	/// A thread that recorded ends: ThreadDetach (data_0 its OS thread id).
	/// </summary>
	public static void	ThreadEnd()
	{
		ThreadState t = threadState;
		if (t != null && t.session == session) {
#pragma warning disable 618
			Put((byte)TraceEvent.ThreadDetach, (uint)AppDomain.GetCurrentThreadId(), Stopwatch.GetTimestamp());
#pragma warning restore 618
		}
	}

	/// <summary>
	/// The process ends: ProcessDetach (data_0 its id) and a ProcessDetachBegin line.
	/// </summary>
	public static void	ProcessEnd()
	{
		lock (bufferLock) {
			if (pHeader != null) {
				WriteLine("ProcessDetachBegin");
				Put((byte)TraceEvent.ProcessDetach, (uint)Process.GetCurrentProcess().Id, Stopwatch.GetTimestamp());
			}
		}
	}

	/// <summary>
	/// A native block taken (HeapAlloc) or given back (HeapFree): data_0 the heap, data_1 the
	/// block's address, data_2 its size. What a heap walk or leak search finds (HeapInitAlloc,
	/// HeapLeaksBegin, HeapLeak, HeapLeaksEnd) goes the same way, recorded whether heaps are tracked
	/// or not. A HeapAlloc made while stackWalkMode asks for one carries the
	/// thread's stack in cBlockXtra entries after it, four return addresses each, innermost first,
	/// as CallTreeViewer reads them; here those are the function ids of the calls on the stack.
	/// </summary>
	public static void	HeapEvent(byte type, uint hHeap, uint address, uint size)
	{
		bool bAsked = type != TraceEvent.HeapAlloc && type != TraceEvent.HeapFree;
		if (!IsRecording(bTrackHeaps || bAsked)) {
			return;
		}
		ThreadState t = threadState ?? (threadState = new ThreadState());
		List<uint> stack = new List<uint>();
		if (type == TraceEvent.HeapAlloc && stackWalkMode > 0) {
			for (int i = t.stack.Count - 1; i >= 0 && stack.Count < stackWalkDepth; --i) {
				stack.Add(t.stack[i].functionId);
			}
		}
		CTraceEvent[] e = new CTraceEvent[1 + (stack.Count + 3) / 4];
		e[0].type = type;
		e[0].cBlockXtra = (byte)(e.Length - 1);
		e[0].runId = (ushort)Thread.CurrentThread.ManagedThreadId;
		e[0].data_0 = hHeap;
		e[0].data_1 = address;
		e[0].data_2 = size;
		fixed (CTraceEvent* p = e) {
			for (int i = 0; i < stack.Count; ++i) {
				((uint*)(p + 1))[i] = stack[i];
			}
			lock (bufferLock) {
				if (pHeader != null) {
					if (!bAsked) {
						ThreadStart(t);
					}
					Put(p, (uint)e.Length);
				}
			}
		}
	}

	#endregion

	#region snapshot

	/// <summary>
	/// After a full collection: Snapshot (data_0 its number from 0, time64 now as a FILETIME),
	/// then for each object made and still alive BigData ObjectReferences (objectId, classId,
	/// cObjectRefs, the ids its fields hold), then BigData RootReferences (cRoots, the ids this
	/// program's static fields hold).
	/// </summary>
	public static string	Snapshot()
	{
		if (!IsRecording(true)) {
			throw new InvalidOperationException((pHeader == null) ? "no event buffers open" : "FastBuffer is disabled");
		}
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		List<object> live = new List<object>();
		lock (objects) {
			objects.RemoveAll(delegate(WeakReference w) { return !w.IsAlive; });
			foreach (WeakReference w in objects) {
				object o = w.Target;
				if (o != null) {
					live.Add(o);
				}
			}
		}
		uint number;
		lock (bufferLock) {
			number = cSnapshots++;
			Put((byte)TraceEvent.Snapshot, number, DateTime.Now.ToFileTime());
		}
		foreach (object o in live) {
			List<uint> words = new List<uint>();
			words.Add(IdOf(o));
			lock (bufferLock) {
				words.Add(ClassId(o.GetType()));
			}
			words.Add(0);
			for (Type type = o.GetType(); type != null; type = type.BaseType) {
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					AddIds(words, field.GetValue(o));
				}
			}
			words[2] = (uint)words.Count - 3;
			PutBig((byte)TraceEvent.ObjectReferences, words);
		}
		List<uint> roots = new List<uint>();
		roots.Add(0);
		foreach (object value in StaticFieldValues()) {
			AddIds(roots, value);
		}
		roots[0] = (uint)roots.Count - 1;
		PutBig((byte)TraceEvent.RootReferences, roots);
		return string.Format("snapshot {0}: {1} objects, {2} roots", number, live.Count, roots[0]);
	}

	/// <summary>
	/// What this program's static fields hold, the data a snapshot or leak search starts from.
	/// </summary>
	public static IEnumerable<object>	StaticFieldValues()
	{
		foreach (Type type in typeof(Recorder).Assembly.GetTypes()) {
			if (!type.ContainsGenericParameters) {
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!field.IsLiteral) {
						yield return field.GetValue(null);
					}
				}
			}
		}
	}

	static uint	IdOf(object o)
	{
		object id;
		return (o != null && objectIds.TryGetValue(o, out id)) ? (uint)id : 0;
	}

	/// <summary>
	/// The ids of the objects a field holds, itself or in an array.
	/// </summary>
	static void	AddIds(List<uint> words, object value)
	{
		uint id = IdOf(value);
		if (id != 0) {
			words.Add(id);
		}else if (value is object[]) {
			foreach (object o in (object[])value) {
				if ((id = IdOf(o)) != 0) {
					words.Add(id);
				}
			}
		}
	}

	#endregion
}

}
