/*
 * Launches the ProfiledTarget program suspended, with a shared trace buffer, and drives it over
 * the pipe commands. The events read back from the buffer are then checked against the program's
 * known work. The constructor routes output into a StringBuilder under a lock, installs the
 * interpreter and a DirectInvoke as globals, and initializes the module commands. Dispose kills a
 * target that is still running, clears the global tracking flags, and closes the buffer and the
 * pipe. ReadNew drains the entries written since its previous call, and the single test walks one
 * run from a held launch through to exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DrariRio.Commander;
using DrariRio.Profiler;
using DrariRio.Types;
using Xunit;

namespace DrariRio.Tests
{
	// The stand-in for the profiled program (stubs/ProfiledTarget) driven through the commands the
	// Running and Stop pages send, its events and symbols read back as the viewers read them.
	[Collection("ProfilerCore")]
	public unsafe class ProfiledTargetTests : IDisposable
	{
		StringBuilder output = new StringBuilder();
		CommandInterpreter ci = new CommandInterpreter();
		string dir = Path.Combine(Path.GetTempPath(), "targettest_" + Guid.NewGuid().ToString("N"));

		public ProfiledTargetTests()
		{
			Directory.CreateDirectory(dir);
			ci.AddOutput(s => { lock (output) output.Append(s); });
			Main.commander = ci;
			Main.synchronizeInvoke = new DirectInvoke();
			Main.viewerHost = null;
			MyModule.Init(ci);
		}

		public void Dispose()
		{
			// A target still running after a failed assertion is killed here. The tracking flags
			// are globals, so they are reset for the next test.
			Process target = Main.targetInfo.GetProcess();
			if (target != null && !target.HasExited)
				target.Kill();
			Globals.bTrackFunctions = Globals.bTrackObjects = false;
			ci.Execute("SharedBuffer.Close");
			ci.Execute("Pipe.Close");
		}

		static bool Until(Func<bool> f)
		{
			// Polls up to 200 times at 50 ms, about 10 seconds. The final call of f is returned,
			// so a condition met right at the deadline still passes.
			for (int i = 0; i < 200 && !f(); i++)
				Thread.Sleep(50);
			return f();
		}

		// Every entry written since the last call, as the viewers step over them (BigData payloads
		// gathered, and the cBlockXtra entries after one).
		List<KeyValuePair<CTraceEvent, uint[]>> ReadNew()
		{
			var events = new List<KeyValuePair<CTraceEvent, uint[]>>();
			// The interpreter's indexer, given a type, returns the object registered for it.
			IFastBufferRange range = (IFastBufferRange)ci[typeof(IFastBufferRange)];
			CTraceEvent* low, high;
			range.ReadRangeBegin(false);
			// Each ReadRange gives a span from low to high inclusive, and ReadRangeEnd closes the
			// read begun above. Stepping by 1 + cBlockXtra skips an entry's extra blocks, so e
			// always lands on an entry.
			while (range.ReadRange(&low, &high))
				for (CTraceEvent* e = low; e <= high; e += 1 + e->cBlockXtra)
				{
					byte id;
					uint* buf;
					uint[] words = null;
					// A BigData entry's payload is reached through GetBigEvent. data_0 is its
					// length in words, which sets the size of the copy.
					if (e->type == TraceEvent.BigDataHeader && Main.fastBuffer.GetBigEvent(e, &id, &buf))
					{
						words = new uint[e->data_0];
						for (int i = 0; i < words.Length; i++)
							words[i] = buf[i];
					}
					else if (e->cBlockXtra > 0)
						words = Enumerable.Range(4, 4 * e->cBlockXtra).Select(i => e->rawData((uint)i)).ToArray();
					// The entry is copied by value, so the list does not depend on the pointer
					// after the read.
					events.Add(new KeyValuePair<CTraceEvent, uint[]>(*e, words));
				}
			range.ReadRangeEnd();
			return events;
		}

		[Fact]
		public void ProfiledTarget_HeldResumedRecordsItsWorkAndBlocksSnapshotsAndExits()
		{
			// The executable is found four folders above the test's base directory.
			string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../bin/ProfiledTarget/ProfiledTarget.exe"));
			// Adding this process's id gives each test process its own buffer name.
			string name = "TargetTest_" + Process.GetCurrentProcess().Id;
			string slow = Path.Combine(dir, "SlowBuffer");
			Globals.traceBufferName = name;
			Globals.bTrackFunctions = true;
			Globals.bTrackObjects = true;
			// The buffer is created before the launch, and its name is sent to the target later
			// with OpenEventBuffers.
			Assert.Equal(true, ci.Execute(string.Format("SharedBuffer.Create {0} \"Recycle on full\" 1 {1}", name, slow)));
			object pid = ci.Execute(string.Format("@processId = Target.LaunchManagedSuspended {0} 2 {1}", exe, dir));
			Assert.Equal(true, ci.Execute("Target.IsLaunchedSuspended"));

			// The Running page: greeting, buffers, recording on; nothing runs until resumed.
			ci.Execute("Pipe.OpenDrariRioClient @processId");
			Assert.Equal(string.Format("ProfiledTarget {0} held, buffer {1}", pid, name), ci.Execute("Pipe.RecvWait"));
			Assert.Equal("=ok", ci.Execute(string.Format("Pipe.TransactResult OpenEventBuffers \"{0}\" \"{1}\"", name, slow)));
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult FastBuffer.Enable True"));
			Assert.StartsWith("=error unknown command", (string)ci.Execute("Pipe.TransactResult Bogus.Line 1"));
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult Native.StackWalkMode 1"));
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult Native.TrackKernel32Heaps true"));
			Thread.Sleep(300);
			// After a pause with the target held, the buffer is still empty even though recording
			// is on.
			Assert.Equal(0u, Main.fastBuffer.GetTotalCount());
			ci.Execute("Target.ResumeLaunchSuspended");
			Assert.Equal(false, ci.Execute("Target.IsLaunchedSuspended"));

			// Its work, read back: named functions, enter/leave paired per thread in time order,
			// an allocation for each constructor call, thread starts and ends.
			var events = new List<KeyValuePair<CTraceEvent, uint[]>>();
			// Each poll adds the new events and calls Main.refreshList before any name lookup.
			// Polling stops once a leave of ProfiledTarget.Work.Run has been seen.
			Assert.True(Until(() => {
				events.AddRange(ReadNew());
				Main.refreshList();
				return events.Any(e => e.Key.type == TraceEvent.FunctionLeave && Main.debugInfo.GetFunctionName(e.Key.functionId, true) == "ProfiledTarget.Work.Run");
			}));
			// The clock frequency reported must equal Stopwatch.Frequency, the unit of the time64
			// values compared below.
			Assert.Equal((ulong)Stopwatch.Frequency, Main.debugInfo.GetClkFreq());
			var symbols = ((System.Collections.Specialized.StringCollection)ci.Execute("DebugInfo.GetSymbols")).Cast<string>().ToList();
			Assert.Contains("ProfiledTarget.Basket.Sum", symbols);
			Assert.Contains("ProfiledTarget.Item..ctor", symbols);
			var calls = new Dictionary<string, int>();
			var stacks = new Dictionary<ushort, Stack<CTraceEvent>>();
			// Enters and leaves are paired with one stack per runId. Each leave pops the latest
			// enter, which must be the same function and no later in time.
			foreach (CTraceEvent e in events.Select(p => p.Key))
			{
				if (!stacks.ContainsKey(e.runId))
					stacks[e.runId] = new Stack<CTraceEvent>();
				if (e.type == TraceEvent.FunctionEnter)
				{
					string fn = Main.debugInfo.GetFunctionName(e.functionId, true);
					calls[fn] = (calls.ContainsKey(fn) ? calls[fn] : 0) + 1;
					Assert.True((ulong)e.time64 >= Main.fastBuffer.GetStartTime());
					stacks[e.runId].Push(e);
				}
				else if (e.type == TraceEvent.FunctionLeave)
				{
					CTraceEvent enter = stacks[e.runId].Pop();
					Assert.Equal(enter.functionId, e.functionId);
					Assert.True(e.time64 >= enter.time64);
				}
				else if (e.type == TraceEvent.ObjectAllocated)
				{
					// Allocations are counted by class name in the same dictionary as calls, so
					// the two kinds can be compared below.
					string cls = Main.debugInfo.GetClassInfo(e.classId).name;
					calls[cls] = (calls.ContainsKey(cls) ? calls[cls] : 0) + 1;
				}
			}
			// Empty stacks mean every enter had a matching leave.
			Assert.All(stacks.Values, s => Assert.Empty(s));
			Assert.Equal(3, events.Count(e => e.Key.type == TraceEvent.ThreadCreated));
			Assert.Equal(2, events.Count(e => e.Key.type == TraceEvent.ThreadDetach));
			Assert.Equal(2, calls["ProfiledTarget.Work.Shop"]);
			Assert.True(calls["ProfiledTarget.Basket.Sum"] > calls["ProfiledTarget.Basket.Total"]);
			Assert.Equal(calls["ProfiledTarget.Item..ctor"], calls["ProfiledTarget.Item"]);
			Assert.Equal(calls["ProfiledTarget.Work.Fill"], calls["ProfiledTarget.Basket"]);

			// Native blocks: each taken in its function, with the stack named as the stack trace
			// view names it; each shopper's first receipt given back, three blocks left, which a heap
			// walk finds and Dump block and Find pointers read; one more, lost by Report, which a
			// leak search finds.
			var blockStacks = new List<string>();
			var taken = new List<uint>();
			var live = new Dictionary<uint, uint>();
			foreach (var e in events)
			{
				if (e.Key.type == TraceEvent.HeapAlloc)
				{
					// Each allocation carries four words: two code addresses, then two zeros. The
					// addresses are named through DbgSym and joined with " < ". data_1 is the
					// block address and data_2 its size.
					Assert.Equal(new uint[] { 0, 0 }, e.Value.Skip(2));
					blockStacks.Add(ci.Exec("DbgSym.GetSymbolFromAddr", e.Value[0]) + " < " + ci.Exec("DbgSym.GetSymbolFromAddr", e.Value[1]));
					live.Add(e.Key.data_1, e.Key.data_2);
					taken.Add(e.Key.data_1);
				}
				else if (e.Key.type == TraceEvent.HeapFree)
					Assert.True(live.Remove(e.Key.data_1));
			}
			Assert.Equal(4, blockStacks.Count(n => n == "ProfiledTarget.Basket.Receipt < ProfiledTarget.Work.Shop"));
			Assert.Equal("ProfiledTarget.Work.Report < ProfiledTarget.Work.Run", blockStacks.Last());
			// The live sizes must be 16, 16, 16 and 20 bytes.
			Assert.Equal(new uint[] { 16, 16, 16, 20 }, live.Values.OrderBy(v => v));
			// The heap walk reports each live block as a HeapInitAlloc, and their addresses must
			// equal the live set.
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult Native.HeapWalk 0 1"));
			Assert.Equal(live.Keys.OrderBy(a => a), ReadNew().Where(e => e.Key.type == TraceEvent.HeapInitAlloc).Select(e => e.Key.data_1).OrderBy(a => a));
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult Native.HeapLeaks 0"));
			var leaks = ReadNew().Select(e => e.Key).ToList();
			Assert.Equal(new[] { TraceEvent.HeapLeaksBegin, TraceEvent.HeapLeaksBegin, TraceEvent.HeapLeak, TraceEvent.HeapLeaksEnd }, leaks.Select(e => (int)e.type));
			Assert.Equal(new uint[] { 0, 0x10000, 0x10000, 0 }, leaks.Select(e => e.data_0));
			// The block found as a leak is the second to last one taken, just before Report's.
			Assert.Equal(taken[taken.Count - 2], leaks[2].data_1);
			// The only 20-byte block is the one dumped. The expected line is the address in 8 hex
			// digits, then the bytes in hex and as characters.
			uint receipt = live.Single(b => b.Value == 20).Key;
			ci.Execute(string.Format("Pipe.Transact Debug.Dump 0x{0:x} 20", receipt));
			Assert.Contains(string.Format("0x{0:x8}  32 00 00 00 28 00 00 00 1e 00 00 00 14 00 00 00  2...(...........", receipt), output.ToString());
			ci.Execute(string.Format("Pipe.Transact Debug.FindPtrs 0x{0:x} 20 1 16", receipt));
			Assert.Contains(string.Format("1 pointer(s) to 0x{0:x8}", receipt), output.ToString());
			// An address that cannot be read gives an =error reply.
			Assert.StartsWith("=error", (string)ci.Execute("Pipe.TransactResult Debug.Dump 0x1 4"));

			// A snapshot: the two kept baskets are its roots and hold their items.
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult Clr.SnapshotObjects"));
			events = ReadNew();
			Assert.Equal(TraceEvent.Snapshot, events[0].Key.type);
			Assert.Equal(0u, events[0].Key.data_0);
			// The last BigData block holds the root references: word 0 is the count, 2, and
			// roots[1] is matched to the first payload whose word 0 equals it.
			uint[] roots = events.Last(e => e.Key.type == TraceEvent.BigDataHeader).Value;
			Assert.Equal(TraceEvent.RootReferences, (int)events.Last(e => e.Key.type == TraceEvent.BigDataHeader).Key.data_1);
			Assert.Equal(2u, roots[0]);
			uint[] basket = events.First(e => e.Value != null && e.Value[0] == roots[1]).Value;
			Assert.Equal("ProfiledTarget.Basket", Main.debugInfo.GetClassInfo(basket[1]).name);
			Assert.Equal(1u, basket[2]);
			Assert.Contains("snapshot 0: ", output.ToString());

			// The Stop page's ExitProcess ends it.
			Assert.Equal("=ok", ci.Execute("Pipe.TransactResult ExitProcess 0"));
			// After ExitProcess, polling waits for the process to end, and the buffer must then
			// contain a ProcessDetach entry.
			Assert.True(Until(() => Main.targetInfo.IsAppExited()));
			Assert.Contains(ReadNew(), e => e.Key.type == TraceEvent.ProcessDetach);
		}
	}
}
