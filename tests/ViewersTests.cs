using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using DrariRio.Commander;
using DrariRio.Types;
using DrariRio.Util;
using DrariRio.Viewers;
using Xunit;

namespace DrariRio.Tests
{
	[CollectionDefinition("Viewers", DisableParallelization = true)]
	public class ViewersCollection
	{
	}

	/// <summary>
	/// The viewers made by their factories as MainForm makes them, fed records through ITraceViewer
	/// as ViewerList feeds them. They read Main's statics, so they run apart from other tests.
	/// </summary>
	[Collection("Viewers")]
	public unsafe class ViewersTests : IDisposable
	{
		[Serializable]
		class FakeDebugInfo : IDebugInfo
		{
			public string GetAppName() { return "target"; }
			public void EditSrcFile(uint id, bool bManaged) { }
			public string GetFunctionName(uint id, bool bManaged) { return "Func" + id.ToString("x"); }
			public string GetFunctionShortName(uint id, bool bManaged) { return GetFunctionName(id, bManaged); }
			public string GetFunctionStatus(uint id, bool bManaged) { return ""; }
			public string GetSrcFileName(uint id, bool bManaged) { return "target.cs"; }
			public string GetModuleName(uint id, bool bManaged) { return "target.exe"; }
			public uint GetModuleAddress(string name) { return 0; }
			public string GetGenericName(string nameSpace, uint id) { return ""; }
			public FuncInfo GetFuncInfo(uint id, bool bManaged) { return null; }
			public ClassInfo GetClassInfo(uint id) { return new ClassInfo("Class" + id, "System.Object", 12, id == 9); }
			public ulong GetClkFreq() { return 1000; }
			public double Tick2Sec(ulong ticks) { return ticks / 1000.0; }
		}

		/// <summary>
		/// Records in one array; a BigDataHeader's payload is the cBlockXtra entries after it.
		/// </summary>
		class FakeBuffer : IFastBuffer, ITargetInfo
		{
			public CTraceEvent[] events;
			public bool ReadAt(uint idx, CTraceEvent* p)
			{
				if (idx >= events.Length) return false;
				*p = events[idx];
				return true;
			}
			public bool GetBigEvent(CTraceEvent* pEvent, byte* pEventId, uint** pBuf)
			{
				*pEventId = (byte)pEvent->data_1;
				*pBuf = (uint*)(pEvent + 1);
				return pEvent->type == TraceEvent.BigDataHeader;
			}
			public void Lock(bool bEnable) { }
			public uint GetActiveCount() { return (uint)events.Length; }
			public uint GetTotalCount() { return (uint)events.Length; }
			public uint GetExpiredCount() { return 0; }
			public ulong GetAdjTime() { return 5000; }
			public ulong GetStartTime() { return 0; }
			public bool IsAppExited() { return true; }
			public System.Diagnostics.Process GetProcess() { return null; }
			public string GetName() { return "target.exe"; }
			public string GetStateDescription() { return "exited"; }
		}

		class FakeHost : IViewerHost
		{
			public void OnObjectDying(object o) { }
			public string GetTimeStr(ulong ticks, ulong clkFreq) { return ((double)(long)ticks / clkFreq).ToString("N3", CultureInfo.InvariantCulture); }
			public string GetPercentStr(double percent) { return percent.ToString("P", CultureInfo.InvariantCulture); }
			public NumberFormatInfo GetNumberFormatInfo() { return NumberFormatInfo.InvariantInfo; }
			public void SetTitle(string s) { }
			public Form GetForm() { return null; }
		}

		FakeBuffer buffer = new FakeBuffer();
		CommandInterpreter ci = new CommandInterpreter();
		string dir = Path.Combine(Path.GetTempPath(), "DrariRioViewers_" + Guid.NewGuid());

		public ViewersTests()
		{
			Directory.CreateDirectory(dir);
			Main.commander = ci;
			Main.fastBuffer = buffer;
			Main.debugInfo = new FakeDebugInfo();
			Main.viewerHost = new FakeHost();
			ci.AddCommandObject(buffer);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		static CTraceEvent Ev(int type, ushort runId, uint data0, long time)
		{
			CTraceEvent e = new CTraceEvent();
			e.type = (byte)type;
			e.runId = runId;
			e.data_0 = data0;
			e.time64 = time;
			return e;
		}

		/// <summary>
		/// A BigDataHeader carrying code, then the words as BigDataContent entries, four a piece.
		/// </summary>
		static CTraceEvent[] Big(int code, params uint[] words)
		{
			CTraceEvent[] big = new CTraceEvent[1 + (words.Length + 3) / 4];
			big[0].type = TraceEvent.BigDataHeader;
			big[0].cBlockXtra = (byte)(big.Length - 1);
			big[0].data_1 = (uint)code;
			Array.Resize(ref words, 4 * (big.Length - 1));
			for (int i = 1; i < big.Length; i++)
			{
				big[i].dataStart = words[4 * i - 4];
				big[i].data_0 = words[4 * i - 3];
				big[i].data_1 = words[4 * i - 2];
				big[i].data_2 = words[4 * i - 1];
			}
			return big;
		}

		/// <summary>
		/// One refresh pass as ViewerList.Refresh does it: pFirst to pLast, both included.
		/// </summary>
		void Feed(ITraceViewer viewer, IEnumerable<CTraceEvent> events)
		{
			buffer.events = events.ToArray();
			viewer.UpdateBegin();
			fixed (CTraceEvent* p = buffer.events)
				viewer.UpdateDo(p, p + buffer.events.Length - 1);
			viewer.UpdateEnd();
		}

		/// <summary>
		/// As MainForm.LoadPlugIns finds the factories in the plug-in and LoadViewer uses one.
		/// </summary>
		static ITraceViewer Create(string menuName)
		{
			foreach (Type t in typeof(TraceBufferViewer).Assembly.GetTypes())
			{
				if (t.GetInterface("ITraceViewerFactory") == null) continue;
				ITraceViewerFactory factory = (ITraceViewerFactory)Activator.CreateInstance(t);
				if (factory.GetMenuName() == menuName)
					return (ITraceViewer)factory.CreateObject(null, Main.commander);
			}
			return null;
		}

		[Fact]
		public void TraceBufferListsEventsWithTimesAndNames()
		{
			TraceBufferViewer viewer = (TraceBufferViewer)Create("TraceBuffer");
			CTraceEvent alloc = Ev(TraceEvent.ObjectAllocated, 1, 0x500, 0);
			alloc.classId = 7;
			Feed(viewer, new[] { Ev(TraceEvent.FunctionEnter, 1, 0x10, 1500), Ev(TraceEvent.FunctionLeave, 1, 0x10, 2250),
				Ev(TraceEvent.Snapshot, 1, 0, 2300), alloc }.Concat(Big(TraceEvent.RootReferences, 1, 0x500)));

			Assert.Equal("0", viewer.GetText(0, 0));
			Assert.Equal("1.500", viewer.GetText(0, 1));
			Assert.Equal("0.750", viewer.GetText(1, 2));
			Assert.Equal("FuncManEnter", viewer.GetText(0, 3));
			Assert.Equal("Func10", viewer.GetText(0, 8));
			Assert.Equal("Func10", viewer.GetText(1, 8));
			// Each name stands at its own code: Snapshot 76, BigDataHeader 77.
			Assert.Equal("Snapshot", viewer.GetText(2, 3));
			Assert.Equal("Class7", viewer.GetText(3, 9));
			Assert.Equal("RootReferences(BigDataHeader)", viewer.GetText(4, 3));
			Assert.Equal("pTraceEvent == null", viewer.GetText(9, 3));
			viewer.Dispose();
		}

		IEnumerable<CTraceEvent> Calls()
		{
			// Thread 1: A calls B twice; thread 2: A once, making an object of a reference type.
			return new[] {
				Ev(TraceEvent.FunctionEnter, 1, 0xA, 100), Ev(TraceEvent.FunctionEnter, 2, 0xA, 150),
				new CTraceEvent { type = TraceEvent.ObjectAllocated, runId = 2, objectId = 0x500, classId = 7 },
				Ev(TraceEvent.FunctionEnter, 1, 0xB, 200), Ev(TraceEvent.FunctionLeave, 1, 0xB, 500),
				Ev(TraceEvent.FunctionLeave, 2, 0xA, 450), Ev(TraceEvent.FunctionEnter, 1, 0xB, 600),
				Ev(TraceEvent.FunctionLeave, 1, 0xB, 700), Ev(TraceEvent.FunctionLeave, 1, 0xA, 1000) };
		}

		static void Has(string[] lines, string start)
		{
			Assert.Contains(lines, l => l.StartsWith(start));
		}

		[Fact]
		public void CallExplorerBuildsTreeExportsAndReopens()
		{
			ITraceViewer viewer = Create("CallExplorer");
			Feed(viewer, Calls());
			string csv = Path.Combine(dir, "tree.csv");
			ci.Execute("Viewer.CallTree.Export CallTree \"" + csv + "\" 0 true true");

			// Name, visits, % thread time, time (s at 1000 ticks/s), % parent time, average time.
			string[] lines = File.ReadAllLines(csv).Select(l => l.Trim()).ToArray();
			Assert.StartsWith("Name,Visits,% ThreadTime,Time,", lines[0]);
			Assert.StartsWith("target.exe,", lines[1]);
			Has(lines, "\"thread 1, 2 call nodes\",0,100.0%,0.900,");
			Has(lines, "\"thread 2, 1 call nodes\",0,100.0%,0.300,");
			Has(lines, "Funca,1,100.00 %,0.900,");
			// ... native blocks net, gross, leaked, managed objects, boxes.
			Has(lines, "Funca,1,100.00 %,0.300,100.00 %,0.300,0,0,0,1,0,");
			Has(lines, "[self],1,55.56 %,0.500,");
			Has(lines, "Funcb,2,44.44 %,0.400,44.44 %,0.200,");

			// Saved and opened from the file in a new viewer, as Viewers > Open viewer from file does.
			string file = Path.Combine(dir, "run.callExplorer");
			viewer.SaveSelf(file);
			ITraceViewer reopened = Create("CallExplorer");
			reopened.OpenSelf(file);
			string csv2 = Path.Combine(dir, "tree2.csv");
			((CallTreeViewer)reopened).Export("CallTree", csv2, 0, true, true);
			Assert.Equal(File.ReadAllText(csv), File.ReadAllText(csv2));
			((Form)viewer).Dispose();
			((Form)reopened).Dispose();
		}

		[Fact]
		public void CallExplorerFileHoldsTheProgramsSymbolReader()
		{
			// As SharedBuffer.Create leaves it: attached to the slow buffer and its line count.
			Profiler.DebugInfoCommands symbols = new Profiler.DebugInfoCommands(ci);
			uint lines = 0;
			symbols.SlowBuffer_Attach(Path.Combine(dir, "slow"), &lines);
			Main.debugInfo = symbols;
			ITraceViewer viewer = Create("CallExplorer");
			Feed(viewer, Calls());
			string file = Path.Combine(dir, "run.callExplorer");
			try
			{
				viewer.SaveSelf(file);
			}
			finally
			{
				symbols.SlowBuffer_Detach();
			}
			ITraceViewer reopened = Create("CallExplorer");
			// A file of another type is refused: no object of it is made.
			using (Stream s = File.Create(file + ".other"))
				new BinaryFormatter().Serialize(s, new ControllerTests.Made());
			reopened.OpenSelf(file + ".other");
			Assert.Equal(0, ControllerTests.Made.count);
			reopened.OpenSelf(file);
			((CallTreeViewer)viewer).Export("CallTree", file + "1.csv", 0, true, true);
			((CallTreeViewer)reopened).Export("CallTree", file + "2.csv", 0, true, true);
			Assert.Equal(File.ReadAllText(file + "1.csv"), File.ReadAllText(file + "2.csv"));
			((Form)viewer).Dispose();
			((Form)reopened).Dispose();
		}

		/// <summary>
		/// A HeapAlloc (heap, address, size) with the stack after it, four return addresses an entry.
		/// </summary>
		static CTraceEvent[] Block(uint address, uint size, params uint[] stack)
		{
			CTraceEvent[] e = Big(0, stack);
			e[0] = new CTraceEvent { type = TraceEvent.HeapAlloc, cBlockXtra = e[0].cBlockXtra, runId = 1, data_0 = 0x10000, data_1 = address, data_2 = size };
			return e;
		}

		[Fact]
		public void CallExplorerCountsNativeBlocksByCallStackAndCheckpoint()
		{
			CallTreeViewer viewer = (CallTreeViewer)Create("CallExplorer");
			CTraceEvent free = new CTraceEvent { type = TraceEvent.HeapFree, runId = 1, data_0 = 0x10000, data_1 = 0x1000 };
			Feed(viewer, new[] { Ev(TraceEvent.FunctionEnter, 1, 0xA, 100), Ev(TraceEvent.FunctionEnter, 1, 0xB, 200) }
				.Concat(Block(0x1000, 16, 0xB, 0xA)).Concat(new[] { Ev(TraceEvent.FunctionLeave, 1, 0xB, 300) }));
			ci.Execute("Viewer.CallTree.InsertCheckpoint");
			// After the checkpoint: a block taken in A with the same stack, and the first one given
			// back, which is found under the checkpoint before.
			Feed(viewer, Block(0x2000, 24, 0xB, 0xA).Concat(new[] { free, Ev(TraceEvent.FunctionLeave, 1, 0xA, 400) }));
			// Leaks, then the search button: the line goes to the profiled program, whose events
			// (done twice here) mark the block leaked once.
			var sent = new List<string>();
			ci.AddCommandObject(new ControllerTests.PipeRecorder { sent = sent });
			viewer.myToolStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Leaks").PerformClick();
			((Button)viewer.OwnedForms.OfType<LeaksForm>().Single().Controls[0]).PerformClick();
			Assert.Equal(new[] { "Native.HeapLeaks 0" }, sent);
			CTraceEvent[] search = { Ev(TraceEvent.HeapLeaksBegin, 0, 0, 0), Ev(TraceEvent.HeapLeaksBegin, 0, 0x10000, 0),
				new CTraceEvent { type = TraceEvent.HeapLeak, data_0 = 0x10000, data_1 = 0x2000 }, Ev(TraceEvent.HeapLeaksEnd, 0, 0, 0) };
			Feed(viewer, search.Concat(search));
			string csv = Path.Combine(dir, "native.csv");
			viewer.Export("CallTreeNativeMemory", csv, 0, true, true);
			string[] lines = File.ReadAllLines(csv).Select(l => l.Trim()).ToArray();
			// Cur blocks, cur bytes, alloc blocks, alloc bytes, free blocks, free bytes, function.
			// Then status and leaks.
			Has(lines, "Checkpoint 0,0,0,1,16,1,16,,,,0");
			Has(lines, "Checkpoint 1,1,24,1,24,0,0,,,,1");
			Has(lines, "Heap:0x00010000,1,24,1,24,0,0,,,,1");
			Has(lines, "0x00002000,1,24,1,24,0,0,Funca,Active,0,Leaked!,000001");
			viewer.Export("CallTreeNativeStackTrace", csv, 0, true, true);
			Assert.Equal("000001,1,24,2,40,1,16,1", File.ReadAllLines(csv)[1].Trim());
			// Blocks net, gross, leaked under the calls that took them.
			viewer.Export("CallTree", csv, 0, true, true);
			lines = File.ReadAllLines(csv).Select(l => l.Trim()).ToArray();
			Has(lines, "Funcb,1,");
			Assert.EndsWith(",0,1,0,0,0,0,0,target.cs", lines.First(l => l.StartsWith("Funcb,")));
			Assert.EndsWith(",1,1,1,0,0,0,0,target.cs", lines.First(l => l.StartsWith("Funca,")));

			// A shown block given back, then a null pointer given back on its heap: one block freed.
			FastTreeView heaps = All(viewer).OfType<FastTreeView>().Single(v => v.viewName == "CallTreeNativeMemory");
			for (int i = heaps.displayList.Count - 1; i >= 0; i--)
				heaps.displayList[i].ExpandAll(heaps);
			Feed(viewer, new[] { new CTraceEvent { type = TraceEvent.HeapFree, runId = 1, data_0 = 0x10000, data_1 = 0x2000 },
				new CTraceEvent { type = TraceEvent.HeapFree, runId = 1, data_0 = 0x10000, data_1 = 0 } });
			viewer.Export("CallTreeNativeMemory", csv, 0, true, true);
			Has(File.ReadAllLines(csv).Select(l => l.Trim()).ToArray(), "Checkpoint 1,0,0,1,24,1,24,");

			// Cleared, the same stack is counted afresh.
			viewer.Clear();
			Feed(viewer, Block(0x3000, 8, 0xB, 0xA));
			viewer.Export("CallTreeNativeStackTrace", csv, 0, true, true);
			Assert.Equal("000001,1,8,1,8,0,0,0", File.ReadAllLines(csv)[1].Trim());
			viewer.Dispose();
		}

		internal static IEnumerable<Control> All(Control control)
		{
			return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
		}

		static DisplayNode Child(DisplayNode node, string text)
		{
			foreach (DisplayNode n in node)
				if (n.GetColumnText(0, null).Contains(text))
					return n;
			return null;
		}

		static DisplayNode ReadSnapshot(string file)
		{
			using (Stream s = File.OpenRead(file))
				return (DisplayNode)new BinaryFormatter().Deserialize(s);
		}

		[Fact]
		public void ClrObjSnapshotTakesObjectsAndRootsAndReopens()
		{
			ITraceViewer viewer = Create("ClrObjSnapshot");
			long fileTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc).ToFileTimeUtc();
			// An object record before any snapshot has no snapshot to go to and is not counted.
			Feed(viewer, Big(TraceEvent.ObjectReferences, 0x900, 7, 0)
				.Concat(new[] { Ev(TraceEvent.Snapshot, 1, 0, fileTime) })
				.Concat(Big(TraceEvent.ObjectReferences, 0x100, 7, 1, 0x200))
				.Concat(Big(TraceEvent.ObjectReferences, 0x200, 8, 0))
				.Concat(Big(TraceEvent.ObjectReferences, 0x300, 7, 2, 0x200, 0x100))
				.Concat(Big(TraceEvent.ObjectReferences, 0x400, 9, 0))
				.Concat(Big(TraceEvent.RootReferences, 1, 0x100)));
			string file = Path.Combine(dir, "one.snapShot");
			viewer.SaveSelf(file);

			DisplayNode snap = ReadSnapshot(file);
			Assert.Matches("^Snapshot-1 at .*2024", snap.GetColumnText(0, null));   // time64 a FILETIME
			Assert.Equal(4, snap.GetValue(1));      // objects
			Assert.Equal(3, snap.GetValue(3));      // types
			Assert.Equal(1, snap.GetValue(5));      // roots
			Assert.Equal(3, snap.GetValue(6));      // references
			DisplayNode refTypes = Child(snap, "reference types");
			DisplayNode class7 = Child(refTypes, "type Class7");
			Assert.Equal(2, class7.GetValue(1));
			Assert.Equal(1, class7.GetValue(5));    // one of them a root
			Assert.Equal(new[] { "0x100", "0x300" }, class7.Cast<DisplayNode>().Select(o => o.GetColumnText(7, null)).OrderBy(t => t));
			Assert.NotNull(Child(Child(snap, "boxed values types"), "type Class9"));

			// A second snapshot counts against the first; it is saved with it and opens again.
			Feed(viewer, new[] { Ev(TraceEvent.Snapshot, 1, 1, fileTime) }.Concat(Big(TraceEvent.ObjectReferences, 0x200, 8, 0)));
			string file2 = Path.Combine(dir, "two.snapShot");
			viewer.SaveSelf(file2);
			ITraceViewer reopened = Create("ClrObjSnapshot");
			reopened.OpenSelf(file2);
			string file3 = Path.Combine(dir, "three.snapShot");
			reopened.SaveSelf(file3);
			snap = ReadSnapshot(file3);
			Assert.StartsWith("Snapshot-2 at ", snap.GetColumnText(0, null));
			Assert.Equal(1, snap.GetValue(1));
			Assert.Equal(-3, snap.GetValue(2));     // ± objects
			Assert.Equal(-2, snap.GetValue(4));     // ± types

			// A file of another type is refused: no object of it is made.
			using (Stream s = File.Create(file + ".other"))
				new BinaryFormatter().Serialize(s, new ControllerTests.Made());
			reopened.OpenSelf(file + ".other");
			Assert.Equal(0, ControllerTests.Made.count);
			((Form)viewer).Dispose();
			((Form)reopened).Dispose();
		}

		[Fact]
		public void IntegerHashtableKeepsDuplicatesAndGrows()
		{
			IntegerHashtable table = new IntegerHashtable();
			for (uint i = 0; i < 500; i++)
				table[i * 7] = i;
			table.Add(14, "second");
			Assert.Equal(501u, table.Count);
			Assert.Equal(2u, table[14]);              // lookups find the earliest
			Assert.Equal("second", table.RemoveR(14)); // RemoveR takes the latest
			Assert.Equal(2u, table.Remove(14));
			Assert.Null(table[14]);
			object v;
			Assert.True(table.TryGetValue(499 * 7, out v));
			Assert.Equal(499u, v);
			// Set through the indexer, a key's value is replaced.
			table[7] = "one";
			Assert.Equal("one", table[7]);
			Assert.Equal(499u, table.Count);
			Assert.Equal(499, table.Values.Cast<object>().Count());
			Assert.IsType<ArrayList>(new IntegerHashtable(typeof(ArrayList))[3]);
		}
	}
}
