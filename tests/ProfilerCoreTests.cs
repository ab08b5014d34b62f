/*
 * Tests that drive the profiler module through a CommandInterpreter, with the test itself acting
 * as the profiled process. The constructor points Main's statics at a fresh interpreter and a Host
 * before MyModule.Init runs, so each test sees only its own state. The tests cover several things:
 * events put straight into the mapped buffer file and read back, a launched shell script held
 * suspended until resumed over a named pipe, pipe transactions and timeouts, and assembly listing.
 * Dispose closes the shared buffer and the pipe whether or not a test opened them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using DrariRio.Commander;
using DrariRio.Profiler;
using DrariRio.Types;
using Xunit;

namespace DrariRio.Tests
{
	// The profiler core (004) driven as the program joins it: MyModule.Init on a CommandInterpreter,
	// commands by name, the buffer read through IFastBuffer/IFastBufferRange as the viewers do. The
	// profiled side is played by the test, through the layout documented at SharedBufferHeader.
	[CollectionDefinition("ProfilerCore", DisableParallelization = true)]
	public class ProfilerCoreCollection
	{
	}

	[Collection("ProfilerCore")]
	public unsafe class ProfilerCoreTests : IDisposable
	{
		/// <summary>
		/// Collected from the interpreter's normal and error outputs; tests search these texts for
		/// expected lines and assert that errors stays empty.
		/// </summary>
		StringBuilder output = new StringBuilder();
		StringBuilder errors = new StringBuilder();
		CommandInterpreter ci = new CommandInterpreter();
		/// <summary>
		/// A unique directory for each test instance, holding the slow buffer, scripts and their
		/// output files.
		/// </summary>
		string dir = Path.Combine(Path.GetTempPath(), "coretest_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Set by Host.SetTitle; the launch test waits for it to start with "Profiling exited".
		/// </summary>
		string title = "";

		// Runs ThreadSafeCommand inline and keeps the title, for the exit notice.
		class Host : DirectInvoke, IViewerHost
		{
			/// <summary>
			/// The test whose title SetTitle writes; the other members are stubs returning empty
			/// strings or null.
			/// </summary>
			public ProfilerCoreTests t;
			public void SetTitle(string s) { t.title = s; }
			public void OnObjectDying(object o) { }
			public string GetTimeStr(ulong ticks, ulong clkFreq) { return ""; }
			public string GetPercentStr(double percent) { return ""; }
			public System.Globalization.NumberFormatInfo GetNumberFormatInfo() { return null; }
			public System.Windows.Forms.Form GetForm() { return null; }
		}

		public ProfilerCoreTests()
		{
			Directory.CreateDirectory(dir);
			// The appends are locked so that lines written from different threads do not
			// interleave inside a StringBuilder.
			ci.AddOutput(s => { lock (output) output.Append(s); });
			ci.AddErrorOutput(s => { lock (errors) errors.Append(s); });
			Main.commander = ci;
			Host host = new Host { t = this };
			Main.synchronizeInvoke = host;
			Main.viewerHost = host;
			MyModule.Init(ci);
		}

		/// <summary>
		/// Issued unconditionally, so a test that fails midway still leaves no buffer or pipe open
		/// for the next test in the collection.
		/// </summary>
		public void Dispose()
		{
			ci.Execute("SharedBuffer.Close");
			ci.Execute("Pipe.Close");
		}

		/// <summary>
		/// Appends one event as the profiled side would. The slot is total modulo capacity, and
		/// once total+1 exceeds capacity, expired becomes total+1-capacity. For example, with
		/// capacity 65536 and total 65540, the entry goes to slot 4 and expired becomes 5. The
		/// total is published last with Volatile.Write, so a reader never counts an entry whose
		/// fields are not yet written.
		/// </summary>
		static void Put(SharedBufferHeader* h, CTraceEvent* ring, byte type, uint d0, uint d1, uint d2)
		{
			if (h->total + 1 > h->capacity)
				h->expired = h->total + 1 - h->capacity;
			CTraceEvent* e = ring + h->total % h->capacity;
			e->dataStart = type;
			e->data_0 = d0;
			e->data_1 = d1;
			e->data_2 = d2;
			Volatile.Write(ref h->total, h->total + 1);
		}

		/// <summary>
		/// Polls f up to 100 times, 50 ms apart (about five seconds), and returns one final
		/// evaluation, so a timeout yields false.
		/// </summary>
		static bool Until(Func<bool> f)
		{
			for (int i = 0; i < 100 && !f(); i++)
				Thread.Sleep(50);
			return f();
		}

		[Fact]
		public void SharedBuffer_EventsWrapBigDataSymbolsAndStatus()
		{
			string name = "CoreTest_" + Process.GetCurrentProcess().Id;
			string slow = Path.Combine(dir, "SlowBuffer");
			// The size argument 1 yields the capacity asserted below: 1024*1024/16 = 65536
			// entries.
			Assert.Equal(true, ci.Execute(string.Format("SharedBuffer.Create {0} \"Recycle on full\" 1 {1}", name, slow)));
			IFastBuffer fb = Main.fastBuffer;
			IFastBufferRange range = (IFastBufferRange)ci[typeof(IFastBufferRange)];
			IFastBufferStatus status = Main.fastBufferStatus;
			Assert.True(status.IsOpen());

			// The profiled side: the same file, mapped by itself.
			using (FileStream fs = new FileStream(CTraceHost.GetFileName(name), FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete))
			using (MemoryMappedFile map = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true))
			using (MemoryMappedViewAccessor view = map.CreateViewAccessor())
			{
				// The header sits at the start of the mapping, and the ring of events follows it
				// directly.
				byte* p = null;
				view.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
				SharedBufferHeader* h = (SharedBufferHeader*)p;
				CTraceEvent* ring = (CTraceEvent*)(p + sizeof(SharedBufferHeader));
				uint cap = h->capacity;
				Assert.Equal(1024u * 1024 / 16, cap);
				Assert.Equal((ulong)h->startTime, fb.GetStartTime());
				Assert.True(fb.GetAdjTime() >= fb.GetStartTime());
				// No events have been put yet, so the rate is 0.
				Assert.Equal(0u, status.GetEventsPerSec());

				Put(h, ring, TraceEvent.FunctionEnter, 100, 0, 0);
				Put(h, ring, TraceEvent.ObjectAllocated, 1, 7, 0);
				// The header's data_0 of 5 matches the five payload words read back below, and
				// data_1 carries the id that GetBigEvent returns.
				Put(h, ring, TraceEvent.BigDataHeader, 5, TraceEvent.ObjectReferences, 0);
				Put(h, ring, TraceEvent.BigDataContent, 11, 12, 13);

				// Read back in order; the BigData payload is incomplete until its last entry is in.
				CTraceEvent ev;
				Assert.True(fb.ReadAt(1, &ev));
				Assert.Equal(TraceEvent.ObjectAllocated, ev.type);
				Assert.Equal(7u, ev.classId);
				// Only indexes 0 to 3 have been written.
				Assert.False(fb.ReadAt(4, &ev));
				Assert.True(range.ReadRangeBegin(false));
				CTraceEvent* low, high;
				Assert.True(range.ReadRange(&low, &high));
				// Both ends are included, so a difference of 3 means four entries.
				Assert.Equal(3, (int)(high - low));
				Assert.Equal(TraceEvent.FunctionEnter, low->type);
				byte id;
				uint* buf;
				// Only three of the header's five words are in, so the big event is not yet
				// complete.
				Assert.False(fb.GetBigEvent(low + 2, &id, &buf));
				Put(h, ring, TraceEvent.BigDataContent, 14, 15, 0);
				Assert.True(fb.GetBigEvent(low + 2, &id, &buf));
				Assert.Equal(TraceEvent.ObjectReferences, id);
				Assert.Equal(new uint[] { 11, 12, 13, 14, 15 }, new[] { buf[0], buf[1], buf[2], buf[3], buf[4] });
				// Once the pass has returned its run, the next call yields nothing, even though a
				// fifth entry has been put since.
				Assert.False(range.ReadRange(&low, &high));
				range.ReadRangeEnd();

				// A full ring more: the oldest five expire, the next run splits at the ring's end.
				for (uint i = 0; i < cap; i++)
					Put(h, ring, TraceEvent.FunctionLeave, i, 0, 0);
				// After 5 + cap puts, the count is expired = 5 + cap - cap = 5, and the live
				// indexes are 5 through cap+4.
				Assert.Equal(5u, fb.GetExpiredCount());
				Assert.Equal(cap, fb.GetActiveCount());
				Assert.False(fb.ReadAt(4, &ev));
				// Index 5 is the first FunctionLeave put, carrying data_0 0.
				Assert.True(fb.ReadAt(5, &ev) && ev.type == TraceEvent.FunctionLeave && ev.data_0 == 0);
				range.ReadRangeBegin(false);
				uint next = 0;
				int runs = 0;
				// The live entries occupy slots 5..cap-1 and then 0..4, so one pass yields two
				// runs; the leave events must come out in order 0..cap-1.
				for (; range.ReadRange(&low, &high); runs++)
					for (CTraceEvent* e = low; e <= high; e++)
						if (e->type == TraceEvent.FunctionLeave)
							Assert.Equal(next++, e->data_0);
				range.ReadRangeEnd();
				Assert.Equal(2, runs);
				Assert.Equal(cap, next);

				// Status figures, as the status bar shows them.
				h->stallsApp = 2;
				h->stallsThrd = 3;
				// The pause gives the rate an elapsed time to be computed over; the earlier
				// reading was 0, so this rate is also the peak asserted next.
				Thread.Sleep(20);
				uint rate = status.GetEventsPerSec();
				Assert.True(rate > 0);
				Assert.Equal(rate, status.GetEventsPerSecPeak());
				Assert.Equal(cap + 5, status.GetEventsTotal());
				// The active count equals the capacity, so the ring is full.
				Assert.Equal(100f, status.GetPercentUsed());
				Assert.Equal(2u, status.GetStallsApp());
				Assert.Equal(3u, status.GetStallsThrd());

				// Symbol lines: read only as far as the header counts them.
				using (StreamWriter w = new StreamWriter(new FileStream(slow, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
					w.Write("0 0 CpuFreq 10000000\n1 0 Class 7 1 MyNs.Widget System.Object\n2 0 Function managed 100 0 7 0 0 MyNs.Widget.Run ok\n");
				// Only the first two lines count. Function 100 is declared on the third line, so
				// it is still unknown, shown as 0x64, which is 100 in hex.
				h->linesWritten = 2;
				// Makes the module read the slow buffer again, up to the new linesWritten count.
				Main.refreshList();
				Assert.Equal("unknown:0x64", ci.Execute("DebugInfo.GetFunctionName 100 true"));
				h->linesWritten = 3;
				Main.refreshList();
				Assert.Equal("MyNs.Widget.Run", ci.Execute("DebugInfo.GetFunctionName 100 true"));
				Assert.Equal("MyNs.Widget", Main.debugInfo.GetClassInfo(7).name);
				Assert.Equal(10000000ul, Main.debugInfo.GetClkFreq());
				// The pointer is released before the view and map are disposed.
				view.SafeMemoryMappedViewHandle.ReleasePointer();
			}
			Assert.Equal(true, ci.Execute("SharedBuffer.Close"));
			Assert.False(status.IsOpen());
			// Closing removes the buffer file.
			Assert.False(File.Exists(CTraceHost.GetFileName(name)));
			Assert.Equal("", errors.ToString());
		}

		[Fact]
		public void Launch_HeldUntilResumedOverPipe_ExitNoticed()
		{
			string script = Path.Combine(dir, "target.sh");
			// The script echoes the suspended flag, the buffer name, two arguments and its working
			// directory into out.txt. It then sleeps, so the process is still alive while the pipe
			// exchange runs.
			File.WriteAllText(script, "#!/bin/sh\necho \"$DrariRio_Suspended $DrariRio_BufferName $1 $2 $(pwd)\" > out.txt\nsleep 1\n");
			// This test relies on a Unix shell and chmod.
			Process.Start("chmod", "+x " + script).WaitForExit();
			Globals.traceBufferName = "Buf1";
			Assert.Equal("<none>", ci.Execute("Target.GetName"));
			// The "@processId =" prefix stores the returned id in an interpreter variable, which
			// Pipe.OpenDrariRioClient uses below.
			object pid = ci.Execute(string.Format("@processId = Target.LaunchManagedSuspended {0} \"one two\" {1}", script, dir));
			Assert.True((uint)pid > 0);
			Assert.Equal(true, ci.Execute("Target.IsLaunchedSuspended"));
			Assert.Equal("Suspended", Main.targetInfo.GetStateDescription());
			string outFile = Path.Combine(dir, "out.txt");
			Assert.True(Until(() => File.Exists(outFile) && File.ReadAllText(outFile).Length > 0));
			// The expected text shows the quoted "one two" arriving as two arguments, the
			// directory argument becoming the working directory, and DrariRio_Suspended set to 1.
			Assert.Equal("1 Buf1 one two " + dir, File.ReadAllText(outFile).Trim());

			// The profiled process's pipe server, played here: resuming sends ResumeThread on it.
			using (NamedPipeServerStream server = new NamedPipeServerStream("DrariRioPipeServer_" + pid, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
			{
				string got = null;
				// Greets the client, reads one command line, and answers with a line starting with
				// "=".
				Thread t = new Thread(() => {
					server.WaitForConnection();
					StreamReader r = new StreamReader(server);
					StreamWriter w = new StreamWriter(server) { AutoFlush = true };
					w.WriteLine("hello");
					got = r.ReadLine();
					w.WriteLine("=ok");
				});
				t.Start();
				ci.Execute("Pipe.OpenDrariRioClient @processId");
				Assert.Equal("hello", ci.Execute("Pipe.RecvWait"));
				ci.Execute("Target.ResumeLaunchSuspended");
				Assert.True(t.Join(5000));
				Assert.Equal("ResumeThread " + pid, got);
			}
			Assert.Equal(false, ci.Execute("Target.IsLaunchedSuspended"));
			// Waits for the exit to be noticed both in the target state and in the window title.
			Assert.True(Until(() => Main.targetInfo.IsAppExited() && title.StartsWith("Profiling exited")));
			Assert.Equal(0u, ci.Execute("Target.RunningProcessId"));

			// Launched again without Close: the earlier target's exit leaves the new one's id alone.
			File.WriteAllText(script, "#!/bin/sh\nsleep ${1}\ntouch done$1\n");
			ci.Execute(string.Format("Target.LaunchManagedSuspended {0} 1 {1}", script, dir));
			object second = ci.Execute(string.Format("Target.LaunchManagedSuspended {0} 3 {1}", script, dir));
			Assert.True(Until(() => File.Exists(Path.Combine(dir, "done1"))));
			Thread.Sleep(500);
			// The 1-second run has exited by now while the 3-second run is still going; its exit
			// must not clear the second run's id.
			Assert.Equal(second, ci.Execute("Target.RunningProcessId"));
			ci.Execute("Target.Close");
		}

		[Fact]
		public void Pipe_TransactEndsAtCompletionLine_RecvTimesOut()
		{
			// The number in the pipe name is the id passed to Pipe.OpenDrariRioClient below.
			using (NamedPipeServerStream server = new NamedPipeServerStream("DrariRioPipeServer_77001", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
			{
				string got = null;
				Thread t = new Thread(() => {
					server.WaitForConnection();
					StreamReader r = new StreamReader(server);
					StreamWriter w = new StreamWriter(server) { AutoFlush = true };
					got = r.ReadLine();
					w.WriteLine("line 1");
					w.WriteLine("=ok done");
					w.WriteLine("later");
				});
				t.Start();
				ci.Execute("Pipe.OpenDrariRioClient 77001");
				ci.Execute("Pipe.FlushBeforeTransact false");
				Assert.Equal("=ok done", ci.Execute("Pipe.TransactResult Track.Objects true"));
				Assert.True(t.Join(5000));
				Assert.Equal("Track.Objects true", got);
				Assert.Contains("line 1", output.ToString());
				Assert.Equal("later", ci.Execute("Pipe.RecvWait"));
				ci.Execute("Pipe.RecvTimeout 100");
				// Nothing more is sent, so after 100 ms RecvWait gives null and reports "no reply"
				// on the error output.
				Assert.Null(ci.Execute("Pipe.RecvWait"));
				Assert.Contains("no reply", errors.ToString());
			}
		}

		[Fact]
		public void OpenAssembly_ListsMethods()
		{
			// The listing should include the fields of the assembly's types, such as
			// CTraceEvent.rawData.
			ci.Execute("OpenAssembly " + typeof(CTraceEvent).Assembly.Location);
			Assert.Contains("CTraceEvent.rawData", output.ToString());
		}
	}
}
