using System;

namespace DrariRio.Types
{
	/// <summary>
	/// Information about run-time key values
	/// </summary>
	[Serializable]
	public class RunInfo
	{
		/// <summary>
		/// Profiling API identifiers, kept apart from the Win32 identifiers below.
		/// </summary>
		public uint appId;					// Profiling API identifier for the application (pProcess)
		public uint threadId;				// Profiling API identifier for the application's main thread (pThread)
		public string Win32ProcessName;			// Win32 process file name
		public string Win32ProcessShortName;	// Win32 process name without path or extension
		public uint Win32ProcessId;		// Win32 API process identifier
		public uint Win32ThreadId;		// Win32 thread id of active process thread
		/// <summary>
		/// Start and end times are stored as 32-bit sample values, not full 64-bit ticks.
		/// </summary>
		public uint Win32StartTime;		// sample_t of process start time
		public uint Win32EndTime;			// sample_t of process end time
		/// <summary>
		/// May be empty or null at start, since the CLR name can arrive later.
		/// </summary>
		public string ClrAppName;				// CLR friendly app name (if any - may not be known at start time)
		public uint ClrAppId;				// CLR AppDomain id (if any)
		public uint ClrThreadId ;			// CLR thread id (if any)
	}
}
