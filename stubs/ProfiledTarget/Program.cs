// ProfiledTarget: a stand-in for a program profiled by DrariRio together with DrariRio's
// in-process profiler core, the part the CLR would load into the profiled process (COR_PROFILER).
// That core is not in this code and Mono can't host a CLR profiler, so this plain console program
// plays both: it serves DrariRioPipeServer_<its pid>, answers the Profiling Controller's lines, and
// records its own work (functions calling each other on more than one thread, objects it makes,
// native blocks it takes and gives back)
// into DrariRio's fast buffer (the layout at DrariRio.Profiler.SharedBufferHeader) and slow buffer
// (the symbol lines DebugInfoCommands.Refresh reads).
//
//   mono ProfiledTarget.exe [rounds]     rounds of work, 5 unless given, 200 ms apart
//
// Environment (Globals.GetProfilerEnvironment and the launcher): DrariRio_BufferName,
// DrariRio_TrackObjects, DrariRio_TrackFunctions (1 to record), DrariRio_Suspended (1: the work
// waits for ResumeThread). At the end it waits while DrariRio is connected until told to exit
// (ExitProcess, TerminateProcess, DetachDrariRio), else it exits by itself.
namespace ProfiledTarget
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.IO.Pipes;
	using System.Text;
	using System.Threading;

static class Program
{
	static readonly ManualResetEvent	resumed = new ManualResetEvent(false);
	static readonly object				gate = new object();
	static bool							bConnected;
	static bool							bEverConnected;
	static bool							bDetached;
	static int							waitBeforeExit;
	static bool							bHeld;
	static string						bufferName;
	/// <summary>
	/// Every line's last value by its first word, as sent (Sys.*, Native.*, Managed.*, Track.*,
	/// hook lines...); the ones that bear on what it records are also applied to Recorder.
	/// </summary>
	static readonly Dictionary<string, string>	settings = new Dictionary<string, string>();

	static int	Main(string[] args)
	{
		int rounds = (args.Length > 0) ? int.Parse(args[0]) : 5;
		bufferName = Environment.GetEnvironmentVariable("DrariRio_BufferName");
		Recorder.bTrackFunctions = Environment.GetEnvironmentVariable("DrariRio_TrackFunctions") == "1";
		Recorder.bTrackObjects = Environment.GetEnvironmentVariable("DrariRio_TrackObjects") == "1";
		bHeld = Environment.GetEnvironmentVariable("DrariRio_Suspended") == "1";

		Thread server = new Thread(Serve);
		server.IsBackground = true;
		server.Start();
		if (bHeld) {
			resumed.WaitOne();
		}
		Work.Run(rounds);
		lock (gate) {
			while (!bDetached && (bConnected || (waitBeforeExit == 1 && bEverConnected))) {
				Monitor.Wait(gate);
			}
		}
		Recorder.ProcessEnd();
		return 0;
	}

	/// <summary>
	/// One client at a time: a greeting line, then for each line its output lines and a completion
	/// line "=ok" or "=error &lt;why&gt;".
	/// </summary>
	static void	Serve()
	{
		int pid = Process.GetCurrentProcess().Id;
		while (true) {
			using (NamedPipeServerStream pipe = new NamedPipeServerStream("DrariRioPipeServer_" + pid, PipeDirection.InOut, 1, PipeTransmissionMode.Byte)) {
				pipe.WaitForConnection();
				lock (gate) {
					bConnected = bEverConnected = true;
				}
				try {
					StreamReader reader = new StreamReader(pipe);
					StreamWriter writer = new StreamWriter(pipe);
					writer.AutoFlush = true;
					writer.WriteLine(string.Format("ProfiledTarget {0} {1}, buffer {2}", pid, bHeld ? "held" : "running", bufferName));
					string line;
					while ((line = reader.ReadLine()) != null) {
						int exitCode = int.MinValue;
						List<string> output = new List<string>();
						try {
							exitCode = Transact(line, output);
							output.Add("=ok");
						}catch (Exception e) {
							output.Add("=error " + e.Message);
						}
						foreach (string s in output) {
							writer.WriteLine(s);
						}
						if (exitCode != int.MinValue) {
							Environment.Exit(exitCode);
						}
					}
				}catch (IOException) {
				}
				lock (gate) {
					bConnected = false;
					Monitor.PulseAll(gate);
				}
			}
		}
	}

	/// <summary>
	/// Does one line; gives the exit code when the process is to end after the answer, else
	/// int.MinValue. A line it can't do throws.
	/// </summary>
	static int	Transact(string line, List<string> output)
	{
		List<string> args = Split(line);
		string cmd = args[0];
		string arg = (args.Count > 1) ? args[1] : "";
		lock (settings) {
			settings[cmd] = line.Substring(cmd.Length).Trim();
		}
		switch (cmd) {
			case "OpenEventBuffers":
				output.Add(Recorder.Open((arg.Length > 0) ? arg : bufferName, args[2]));
				break;
			case "FastBuffer.Enable":
				Recorder.bEnabled = bool.Parse(arg);
				break;
			case "Managed.Track.Function_call/returns":
				Recorder.bTrackFunctions = bool.Parse(arg);
				break;
			case "Managed.Track.Object_allocations":
				Recorder.bTrackObjects = bool.Parse(arg);
				break;
			case "SetThresholdTime":
				Interlocked.Exchange(ref Recorder.thresholdTicks, long.Parse(arg));
				break;
			case "SetTriggerFunc":
				Recorder.triggerFunc = (arg.Length > 0) ? arg : null;
				break;
			case "UnhookFunc":
				Recorder.Unhook(ParseUInt(arg));
				break;
			case "WaitBeforeExit":
				lock (gate) {
					waitBeforeExit = int.Parse(arg);
				}
				break;
			case "ResumeThread":
				if (!bHeld || ParseUInt(arg) != (uint)Process.GetCurrentProcess().Id) {
					throw new ArgumentException("no held thread " + arg);
				}
				bHeld = false;
				resumed.Set();
				break;
			case "Clr.SnapshotObjects":
				output.Add(Recorder.Snapshot());
				break;
			case "DetachDrariRio":
				Recorder.Close();
				lock (gate) {
					bDetached = true;
					Monitor.PulseAll(gate);
				}
				break;
			case "ExitProcess":
				Recorder.ProcessEnd();
				return int.Parse(arg);
			case "TerminateProcess":
				return int.Parse(arg);
			case "Native.TrackKernel32Heaps":
				Recorder.bTrackHeaps = bool.Parse(arg);
				break;
			case "Native.StackWalkMode":
				Recorder.stackWalkMode = int.Parse(arg);
				break;
			case "Native.StackWalkDepth":
				Recorder.stackWalkDepth = int.Parse(arg);
				break;
			case "Native.HeapWalk":
				NativeHeap.Walk(ParseUInt(arg));
				break;
			case "Native.HeapLeaks":
				NativeHeap.Leaks(ParseUInt(arg), output);
				break;
			case "Debug.Dump":
				NativeHeap.Dump(ParseUInt(arg), ParseUInt(args[2]), output);
				break;
			case "Debug.FindPtrs":
				NativeHeap.FindPtrs(ParseUInt(arg), ParseUInt(args[2]), output);
				break;
			case "DebugBreak":
				throw new NotSupportedException(cmd + ": no debugger in this stand-in");
			default:
				if (!(cmd.StartsWith("Sys.") || cmd.StartsWith("Native.") || cmd.StartsWith("Managed.") || cmd.StartsWith("Track.")
					|| cmd == "SetDefaultHookSafety" || cmd == "LoadLibraryEx")) {
					throw new ArgumentException("unknown command " + cmd);
				}
				break;
		}
		return int.MinValue;
	}

	static uint	ParseUInt(string s)
	{
		return s.StartsWith("0x") ? Convert.ToUInt32(s.Substring(2), 16) : uint.Parse(s);
	}

	/// <summary>
	/// Words split at spaces; a word in double quotes keeps its spaces, without the quotes.
	/// </summary>
	static List<string>	Split(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = null;
		bool bQuoted = false;
		foreach (char c in line) {
			if (c == '"') {
				bQuoted = !bQuoted;
				word = word ?? new StringBuilder();
			}else if (c == ' ' && !bQuoted) {
				if (word != null) {
					words.Add(word.ToString());
				}
				word = null;
			}else {
				(word = word ?? new StringBuilder()).Append(c);
			}
		}
		if (word != null) {
			words.Add(word.ToString());
		}
		if (words.Count == 0) {
			words.Add("");
		}
		return words;
	}
}

}
