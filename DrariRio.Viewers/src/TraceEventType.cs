using DrariRio.Types;

namespace DrariRio.Viewers
{
	/// <summary>
	/// Event kinds the TraceBuffer viewer names the data_0 of, as the CTraceEvent.type codes of
	/// TraceEvent. Not System.Diagnostics.TraceEventType. Enter/leave pair up as the call tree reads
	/// them (68/120 enter, 69/121 leave, 61/122 unwind); the generic ones carry a GenericMethodId
	/// (method load) or a GenericClassId (type load) in the high 16 bits of data_0.
	/// </summary>
	enum TraceEventType
	{
		FunctionEnter = TraceEvent.FunctionEnter,
		FunctionEnter2 = TraceEvent.NativeFunctionEnter,
		FunctionEnter3 = TraceEvent.ExceptionUnwindFunctionEnter,
		FunctionEnter4 = TraceEvent.ExceptionSearchFunctionEnter,
		FunctionLeave = TraceEvent.FunctionLeave,
		FunctionLeave2 = TraceEvent.NativeFunctionExit,
		ExtraFunction = TraceEvent.ExceptionUnwindFunctionLeave,
		ExtraFunction2 = TraceEvent.NativeFunctionAbnormalExit,
		WithTick = TraceEvent.FunctionTail,
		AppDomainCreate = TraceEvent.AppDomainCreationFinished,
		AppDomainShutdown = TraceEvent.AppDomainShutdownStarted,
		AssemblyLoad = TraceEvent.AssemblyLoadFinished,
		GenericMethodLoad = TraceEvent.GenericAlloc,
		GenericTypeLoad = TraceEvent.GenericFree,
		ClassLoad = TraceEvent.ClassLoadFinished,
		ClassUnload = TraceEvent.ClassUnloadStarted,
	}
}
