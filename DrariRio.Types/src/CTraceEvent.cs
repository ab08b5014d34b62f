/*
 * Describes one 16-byte trace entry and turns its event code into a display name. CTraceEvent
 * overlays several named fields on the same bytes, so one entry can be read as raw words, as
 * type/run fields, or as IDs and times. Only the fields that fit an event's code carry meaning.
 * TraceEvent holds the integer codes that the type byte can take. Its GetEventName looks the code
 * up in a name table indexed by code; for BigDataHeader entries the code is taken from data_1
 * instead.
 */
using System;
using System.Runtime.InteropServices;

// These are shared data structures with the CTracer library
namespace DrariRio.Types
{

/*
 * A 16-byte entry of a circular event buffer.
 * Written by native code, so layout is specified explicitly.
 */
[StructLayout( LayoutKind.Explicit )]  
public unsafe struct CTraceEvent
{
	/// low-level address of per thread event buffer member.
	[FieldOffset(0)]
	public uint dataStart;

	/// destructured representation, usually not instance-accurate
	[FieldOffset(0)]
	public byte type;
	/// <summary>
	/// Offsets 0 to 3 are shared: type is byte 0, cBlockXtra byte 1 and runId bytes 2 to 3, all
	/// stored inside the same four bytes as dataStart, so writing dataStart overwrites all three.
	/// </summary>
	[FieldOffset(1)]
	public byte cBlockXtra;
	[FieldOffset(2)]
	public ushort runId;

	/// <summary>
	/// data_0, functionId and objectId are three names for the same four bytes at offset 4; writing
	/// any one of them changes what the other two read.
	/// </summary>
	[FieldOffset(4)]
	public uint data_0;
	[FieldOffset(4)]
	public uint functionId;
	[FieldOffset(4)]
	public uint objectId;

	/// <summary>
	/// time64 is eight bytes wide and covers offsets 8 to 15, so it overlaps both the offset-8
	/// fields (time32, data_1, classId) and the offset-12 fields (data, data_2); an entry that uses
	/// time64 cannot also carry data.
	/// </summary>
	[FieldOffset(8)]
	public Int64 time64;
	[FieldOffset(8)]
	public uint time32;
	[FieldOffset(8)]
	public uint data_1;
	[FieldOffset(8)]
	public uint classId;

	/// <summary>
	/// data and data_2 share offset 12, the last four bytes of the entry; the indexer below counts
	/// from here.
	/// </summary>
	[FieldOffset(12)]
	public uint data;
	[FieldOffset(12)]
	public uint data_2;

	/// returns integer at given index in this structure
	public uint rawData( uint i )
	{
		// fixed pins the struct while a pointer to its first word is taken. pUint[i] then reads
		// the i-th four-byte word: 0 is dataStart, 1 is data_0, 2 is data_1 and 3 is data_2. i is
		// not range-checked, and only 0 to 3 lie inside the 16 bytes.
		fixed( uint *pUint = &dataStart )
		{
			return pUint[i];
		}
	}

	/// returns integer at given index counted from the data field
	public uint this[ uint i ]
	{
		get
		{
			// Indexing starts at offset 12, so this[0] equals data. Any index above 0 lies past
			// the end of this struct's 16 bytes.
			fixed( uint *pData = &data )
			{
				return pData[i];
			}
		}
	}
}	// end: struct CTraceEvent 

/// <summary>
/// Integer codes for CTraceEvent.type. Codes 0 to 78 are contiguous; the later codes come in
/// separate groups with gaps between them.
/// </summary>
public class TraceEvent
{
	public const int nop = 0;
	public const int AppDomainCreationStarted = 1;
	public const int AppDomainCreationFinished = 2;
	public const int AppDomainShutdownStarted = 3;
	public const int AppDomainShutdownFinished = 4;
	public const int AssemblyLoadStarted = 5;
	public const int AssemblyLoadFinished = 6;
	public const int AssemblyUnloadStarted = 7;
	public const int AssemblyUnloadFinished = 8;
	public const int ModuleLoadStarted = 9;
	public const int ModuleLoadFinished = 10;
	public const int ModuleUnloadStarted = 11;
	public const int ModuleUnloadFinished = 12;
	public const int ModuleAttachedToAssembly = 13;
	public const int ClassLoadStarted = 14;
	public const int ClassLoadFinished = 15;
	public const int ClassUnloadStarted = 16;
	public const int ClassUnloadFinished = 17;
	public const int FunctionUnloadStarted = 18;
	public const int JITCompilationStarted = 19;
	public const int JITCompilationFinished = 20;
	public const int JITCachedFunctionSearchStarted = 21;
	public const int JITCachedFunctionSearchFinished = 22;
	public const int JITFunctionPitched = 23;
	public const int JITInlining = 24;
	public const int ThreadCreated = 25;
	public const int ThreadDestroyed = 26;
	public const int ThreadAssignedToOSThread = 27;
	public const int RemotingClientInvocationStarted = 28;
	public const int RemotingClientSendingMessage = 29;
	public const int RemotingClientReceivingReply = 30;
	public const int RemotingClientInvocationFinished = 31;
	public const int RemotingServerReceivingMessage = 32;
	public const int RemotingServerInvocationStarted = 33;
	public const int RemotingServerInvocationReturned = 34;
	public const int RemotingServerSendingReply = 35;
	public const int UnmanagedToManagedTransition = 36;
	public const int ManagedToUnmanagedTransition = 37;
	public const int RuntimeSuspendStarted = 38;
	public const int RuntimeSuspendFinished = 39;
	public const int RuntimeSuspendAborted = 40;
	public const int RuntimeResumeStarted = 41;
	public const int RuntimeResumeFinished = 42;
	public const int RuntimeThreadSuspended = 43;
	public const int RuntimeThreadResumed = 44;
	public const int MovedReferences = 45;
	public const int ObjectAllocated = 46;
	public const int ObjectsAllocatedByClass = 47;
	public const int ObjectReferences = 48;
	public const int RootReferences = 49;
	public const int ExceptionThrown = 50;
	public const int ExceptionSearchFunctionEnter = 51;
	public const int ExceptionSearchFunctionLeave = 52;
	public const int ExceptionSearchFilterEnter = 53;
	public const int ExceptionSearchFilterLeave = 54;
	public const int ExceptionSearchCatcherFound = 55;
	public const int ExceptionCLRCatcherFound = 56;
	public const int ExceptionCLRCatcherExecute = 57;
	public const int ExceptionOSHandlerEnter = 58;
	public const int ExceptionOSHandlerLeave = 59;
	public const int ExceptionUnwindFunctionEnter = 60;
	public const int ExceptionUnwindFunctionLeave = 61;
	public const int ExceptionUnwindFinallyEnter = 62;
	public const int ExceptionUnwindFinallyLeave = 63;
	public const int ExceptionCatcherEnter = 64;
	public const int ExceptionCatcherLeave = 65;
	public const int COMClassicVTableCreated = 66;
	public const int COMClassicVTableDestroyed = 67;
	/// <summary>
	/// The name table returns "FuncManEnter", "FuncManLeave", "FuncManTail" and "FuncManUnhooked"
	/// for codes 68 to 71, not these constant names.
	/// </summary>
	public const int FunctionEnter = 68;
	public const int FunctionLeave = 69;
	public const int FunctionTail = 70;
	public const int FunctionUnhooked = 71;
	public const int GarbageCollectionStarted = 72;
	public const int GarbageCollectionFinished = 73;
	public const int SurvivingReferences = 74;
	public const int Checkpoint = 75;
	public const int Snapshot = 76;
	public const int BigDataHeader = 77;
	public const int BigDataContent = 78;
	/// <summary>
	/// Codes jump from 78 to 101. The name table keeps empty strings for 79 to 100 so that each
	/// later name still sits at its code's index.
	/// </summary>
	public const int HeapCreate = 101;
	public const int HeapDestroy = 102;
	public const int HeapAlloc = 103;
	public const int HeapReAlloc = 104;
	public const int HeapFree = 105;
	public const int HeapVerifyBegin = 106
		;
	public const int HeapVerify = 107;
	public const int HeapVerifyEnd = 108;
	public const int HeapInitAlloc = 109;
	public const int HeapLeaksBegin = 110;
	public const int HeapLeak = 111;
	public const int HeapLeaksEnd = 112;
	public const int GenericAlloc = 113;
	public const int GenericFree = 114;
	/// <summary>
	/// The name table returns "FuncNatEnter", "FuncNatExit" and "FuncNatAbnormalExit" for these
	/// codes, not these constant names.
	/// </summary>
	public const int NativeFunctionEnter = 120;
	public const int NativeFunctionExit = 121;
	public const int NativeFunctionAbnormalExit = 122;
	/// <summary>
	/// Codes 123 to 125 are unassigned, and so are 115 to 119 before the native function codes.
	/// Their table entries are empty strings.
	/// </summary>
	public const int ProcessAttach = 126;
	public const int ProcessDetach = 127;
	public const int ThreadAttach = 128;
	public const int ThreadDetach = 129;

	/// <summary>
	/// The pointer must point to a readable entry. Example: type 77 with data_1 46 gives
	/// "ObjectAllocated(BigDataHeader)"; type 46 gives "ObjectAllocated"; type 200 gives "200".
	/// </summary>
	public static unsafe string GetEventName( CTraceEvent* pTraceEvent )
	{
		uint n;
		// A BigDataHeader entry names the event stored in its data_1 word rather than itself, so
		// the lookup switches source here.
		if ( pTraceEvent->type == BigDataHeader )
		{
			n = pTraceEvent->data_1;
		}
		else
		{
			n = pTraceEvent->type;
		}
		String name;
		// n is unsigned, so the lower bound always holds and only n < names.Length (130) decides.
		// Unassigned codes inside the table, such as 80, return an empty string rather than a
		// number. Codes of 130 or more fall back to the decimal text.
		if ( 0 <= n && n < names.Length )
		{
			name = names[ n ];
		}
		else
		{
			name = n.ToString();
		}
		// The suffix is added after the lookup, so it is appended even when data_1 held an unknown
		// code and the name is just digits.
		if ( pTraceEvent->type == BigDataHeader )
		{
			return name + "(BigDataHeader)";
		}
		return name;
	}

	/// <summary>
	/// The position of each entry must equal its event code, because GetEventName indexes this
	/// array directly. Inserting or removing an entry, including the empty placeholders, shifts
	/// every later name onto the wrong code.
	/// </summary>
	private static String[] names =
		{
			"nop" ,                             // 0
			"AppDomainCreationStarted", 	    // 1
			"AppDomainCreationFinished",        // 2
			"AppDomainShutdownStarted",         // 3
			"AppDomainShutdownFinished",        // 4
			"AssemblyLoadStarted",              // 5
			"AssemblyLoadFinished",             // 6
			"AssemblyUnloadStarted",            // 7
			"AssemblyUnloadFinished",           // 8
			"ModuleLoadStarted",                // 9
			"ModuleLoadFinished",               // 10
			"ModuleUnloadStarted",              // 11
			"ModuleUnloadFinished",             // 12
			"ModuleAttachedToAssembly",         // 13
			"ClassLoadStarted",                 // 14
			"ClassLoadFinished",                // 15
			"ClassUnloadStarted",               // 16
			"ClassUnloadFinished",              // 17
			"FunctionUnloadStarted",            // 18
			"JITCompilationStarted",            // 19
			"JITCompilationFinished",           // 20
			"JITCachedFunctionSearchStarted",   // 21
			"JITCachedFunctionSearchFinished",  // 22
			"JITFunctionPitched",               // 23
			"JITInlining",                      // 24
			"ThreadCreated",                    // 25
			"ThreadDestroyed",                  // 26
			"ThreadAssignedToOSThread",         // 27
			"RemotingClientInvocationStarted",  // 28
			"RemotingClientSendingMessage",     // 29
			"RemotingClientReceivingReply",     // 30
			"RemotingClientInvocationFinished", // 31
			"RemotingServerReceivingMessage",   // 32
			"RemotingServerInvocationStarted",  // 33
			"RemotingServerInvocationReturned", // 34
			"RemotingServerSendingReply",       // 35
			"UnmanagedToManagedTransition",     // 36
			"ManagedToUnmanagedTransition",     // 37
			"RuntimeSuspendStarted",            // 38
			"RuntimeSuspendFinished",           // 39
			"RuntimeSuspendAborted",            // 40
			"RuntimeResumeStarted",             // 41
			"RuntimeResumeFinished",            // 42
			"RuntimeThreadSuspended",           // 43
			"RuntimeThreadResumed",             // 44
			"MovedReferences",                  // 45 
			"ObjectAllocated",                  // 46
			"ObjectsAllocatedByClass",          // 47
			"ObjectReferences",                 // 48
			"RootReferences",                   // 49
			"ExceptionThrown",                  // 50
			"ExceptionSearchFunctionEnter",     // 51
			"ExceptionSearchFunctionLeave",     // 52
			"ExceptionSearchFilterEnter",       // 53
			"ExceptionSearchFilterLeave",       // 54
			"ExceptionSearchCatcherFound",      // 55
			"ExceptionCLRCatcherFound",         // 56
			"ExceptionCLRCatcherExecute",       // 57
			"ExceptionOSHandlerEnter",          // 58
			"ExceptionOSHandlerLeave",          // 59
			"ExceptionUnwindFunctionEnter",     // 60
			"ExceptionUnwindFunctionLeave",     // 61
			"ExceptionUnwindFinallyEnter",      // 62
			"ExceptionUnwindFinallyLeave",      // 63
			"ExceptionCatcherEnter",            // 64
			"ExceptionCatcherLeave",            // 65
			"COMClassicVTableCreated",          // 66
			"COMClassicVTableDestroyed" ,       // 67
			"FuncManEnter",                     // 68
			"FuncManLeave",                     // 69
			"FuncManTail",                      // 70
			"FuncManUnhooked",                  // 71
			"GarbageCollectionStarted",         // 72
			"GarbageCollectionFinished",        // 73
			"SurvivingReferences",              // 74
			"Checkpoint",                       // 75
			"Snapshot",                         // 76
			"BigDataHeader",                    // 77
			"BigDataContent",                   // 78
			"",                                 // 79
			"",                                 // 80
			"",                                 // 81
			"",                                 // 82
			"",                                 // 83
			"",                                 // 84
			"",                                 // 85
			"",                                 // 86
			"",                                 // 87
			"",                                 // 88
			"",                                 // 89
			"",                                 // 90
			"",                                 // 91
			"",                                 // 92
			"",                                 // 93
			"",                                 // 94
			"",                                 // 95
			"",                                 // 96
			"",                                 // 97
			"",                                 // 98
			"",                                 // 99
			"",                                 // 100
			"HeapCreate" ,                      // 101;
			"HeapDestroy",                      // 102;
			"HeapAlloc",                        // 103;
			"HeapReAlloc",                      // 104;
			"HeapFree",                         // 105;
			"HeapVerifyBegin",            		// 106;
			"HeapVerify",                       // 107;
			"HeapVerifyEnd",                    // 108;
			"HeapInitAlloc" ,                   // 109;
			"HeapLeaksBegin",                   // 110;
			"HeapLeak",                         // 111;
			"HeapLeaksEnd",                     // 112;
			"GenericAlloc",                     // 113;
			"GenericFree",                      // 114;
			"",                                 // 115;
			"",                                 // 116;
			"",                                 // 117;
			"",                                 // 118;
			"",                                 // 119:
			"FuncNatEnter",                     // 120;
			"FuncNatExit",                      // 121;
			"FuncNatAbnormalExit",              // 122;
			"",                                 // 123;
			"",                                 // 124;
			"",                                 // 125:
			"ProcessAttach",                    // 126
			"ProcessDetach",                    // 127
			"ThreadAttach",                     // 128
			"ThreadDetach",                     // 129
		};      // end:  private static String[] names = { ... };

}	// end: class TraceEvent

}	// end:  namespace
