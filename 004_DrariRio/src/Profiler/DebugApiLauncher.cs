using System.Runtime.CompilerServices;

namespace DrariRio.Profiler
{
    /// <summary>
    /// Holds the launch parameters for a target started paused; after a launch, suspendedThreadId
    /// and processId are read back by the caller.
    /// </summary>
    public class DebugApiLauncher
    {
        private string progName;
        private string args;
        private string folder;
        string dllName;
        private unsafe void* pEnvBlk;
        public uint suspendedThreadId;
        public uint processId;

        public unsafe DebugApiLauncher(string progName, string args, string folder, void *pEnvBlk)
        {
            this.progName = progName;
            this.args = args;
            this.folder = folder;
            this.dllName = dllName;
            this.pEnvBlk = pEnvBlk;
        }
    }

}
