namespace DrariRio
{
	using System;
	using System.IO;
	using System.IO.MemoryMappedFiles;
	using System.Runtime.InteropServices;
	using DrariRio.Types;

namespace Profiler {

//====================================================================

/// <summary>
/// The module-level functions of this part: the rest of MyModule.Init, and freeing a trace host.
/// </summary>
public class Module1 {
	/// <summary>
	/// Registers the pipe and target commands; the target is the program's ITargetInfo.
	/// </summary>
	public static void	MyModule_Init(ICommander ic)
	{
		TargetCommands targetCommands = new TargetCommands(ic);

		ic.AddCommandObject(new PipeCommands(ic));
		ic.AddCommandObject(targetCommands);
		Main.targetInfo = targetCommands;
	}

	/// <summary>
	/// Unmaps the buffer, deletes its file (the profiled process keeps its own mapping) and frees
	/// the host.
	/// </summary>
	public static unsafe void	DeleteTraceHost(CTraceHost* p)
	{
		GCHandle hView = GCHandle.FromIntPtr(p->hView);
		GCHandle hMap = GCHandle.FromIntPtr(p->hMap);
		GCHandle hStream = GCHandle.FromIntPtr(p->hStream);
		MemoryMappedViewAccessor view = (MemoryMappedViewAccessor)hView.Target;
		FileStream stream = (FileStream)hStream.Target;

		view.SafeMemoryMappedViewHandle.ReleasePointer();
		view.Dispose();
		((MemoryMappedFile)hMap.Target).Dispose();
		stream.Dispose();
		File.Delete(stream.Name);
		hView.Free();
		hMap.Free();
		hStream.Free();
		Marshal.FreeHGlobal((IntPtr)p);
	}
}//end class Module1

}//end namespace Profiler
}//end namespace DrariRio
