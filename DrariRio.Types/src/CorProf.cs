using System;

namespace DrariRio.Types
{
	/// <summary>
	/// Static constants used when communicating with the host, mirroring constants
	/// in the CLR's CorProf.idl.
	/// These constants are *copied* from the file
	/// corprof.idl.  Building .NET profilers typically doesn't entail dealing with
	/// this file.  Note that while most of these constants are used by the host to communicate
	/// with the CLR, not all of them are used.
	/// </summary>
	public class CorProf
	{
		/// Index of this line corresponds to valued of COR_PRF_* bits.
		public const uint COR_PRF_MONITOR_FUNCTION_UNLOADS          = 0x00000001;		
		/// <summary>
		/// Each constant is a single bit, so flags combine with | and test with &amp;.
		/// </summary>
		public const uint COR_PRF_MONITOR_CLASS_LOADS               = 0x00000002;
		public const uint COR_PRF_MONITOR_MODULE_LOADS              = 0x00000004;
		public const uint COR_PRF_MONITOR_ASSEMBLY_LOADS            = 0x00000008;
		public const uint COR_PRF_MONITOR_APPDOMAIN_LOADS           = 0x00000010;
		public const uint COR_PRF_MONITOR_JIT_COMPILATION           = 0x00000020;
		public const uint COR_PRF_MONITOR_EXCEPTIONS                = 0x00000040;
		public const uint COR_PRF_MONITOR_GC                        = 0x00000080;
		public const uint COR_PRF_MONITOR_OBJECT_ALLOCATED          = 0x00000100;
		public const uint COR_PRF_MONITOR_THREADS                   = 0x00000200;
		public const uint COR_PRF_MONITOR_REMOTING                  = 0x00000400;
		public const uint COR_PRF_MONITOR_CODE_TRANSITIONS          = 0x00000800;
		public const uint COR_PRF_MONITOR_ENTERLEAVE                = 0x00001000;
		public const uint COR_PRF_MONITOR_CCW                       = 0x00002000;
		/// <summary>
		/// The remoting cookie and async flags include the plain remoting bit, so setting either
		/// also enables COR_PRF_MONITOR_REMOTING.
		/// </summary>
		public const uint COR_PRF_MONITOR_REMOTING_COOKIE           = (COR_PRF_MONITOR_REMOTING | 0x00004000 );
		public const uint COR_PRF_MONITOR_REMOTING_ASYNC            = (COR_PRF_MONITOR_REMOTING | 0x00008000 );
		public const uint COR_PRF_MONITOR_SUSPENDS                  = 0x00010000;
		public const uint COR_PRF_MONITOR_CACHE_SEARCHES            = 0x00020000;
		/// <summary>
		/// This bit sits above the ENABLE and DISABLE bits that follow, so those are not in numeric
		/// order.
		/// </summary>
		public const uint COR_PRF_MONITOR_CLR_EXCEPTIONS            = 0x01000000;
		/// <summary>
		/// 0x0107ffff covers the MONITOR bits 0x1 to 0x20000 plus CLR exceptions, and also the bit
		/// range 0x40000 to 0x40000 of REJIT. It does not cover the other ENABLE or DISABLE bits.
		/// </summary>
		public const uint COR_PRF_MONITOR_ALL                       = 0x0107ffff;
		public const uint COR_PRF_ENABLE_REJIT                      = 0x00040000;
		public const uint COR_PRF_ENABLE_INPROC_DEBUGGING           = 0x00080000;
		public const uint COR_PRF_ENABLE_JIT_MAPS                   = 0x00100000;
		public const uint COR_PRF_DISABLE_INLINING                  = 0x00200000;
		public const uint COR_PRF_DISABLE_OPTIMIZATIONS             = 0x00400000;
		public const uint COR_PRF_ENABLE_OBJECT_ALLOCATED           = 0x00800000;
		/// <summary>
		/// Every bit from 0x1 to 0x01000000, including all ENABLE and DISABLE flags.
		/// </summary>
		public const uint COR_PRF_ALL                               = 0x01FFFFFF;
		/// <summary>
		/// Flags grouped here are those treated as fixed once profiling starts. Adding a flag here
		/// changes which settings the host may alter later.
		/// </summary>
		public const uint COR_PRF_MONITOR_IMMUTABLE =
				COR_PRF_MONITOR_CODE_TRANSITIONS |
				COR_PRF_MONITOR_REMOTING |
				COR_PRF_MONITOR_REMOTING_COOKIE |
				COR_PRF_MONITOR_REMOTING_ASYNC |
				COR_PRF_MONITOR_GC |
				COR_PRF_ENABLE_REJIT |
				COR_PRF_ENABLE_INPROC_DEBUGGING |
				COR_PRF_ENABLE_JIT_MAPS |
				COR_PRF_DISABLE_OPTIMIZATIONS |
				COR_PRF_DISABLE_INLINING |
				COR_PRF_ENABLE_OBJECT_ALLOCATED;
	}
}
