using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using DrariRio.Types;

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
        private unsafe void* pEnvBlk;
        public uint suspendedThreadId;
        public uint processId;

        public unsafe DebugApiLauncher(string progName, string args, string folder, void *pEnvBlk)
        {
            this.progName = progName;
            this.args = args;
            this.folder = folder;
            this.pEnvBlk = pEnvBlk;
        }

        /// <summary>
        /// Starts the program in its folder (its own folder when none is given) with its arguments;
        /// on Unix a managed .exe runs under mono. pEnvBlk, when not null, holds "name=value"
        /// strings (UTF-16), each ended by a '\0', the block by an empty one: they are added to the
        /// environment the target inherits. The target is told it starts held
        /// (DrariRio_Suspended=1): its main thread waits until let go, and on Linux the main
        /// thread's id is the process id.
        /// </summary>
        public unsafe void Run()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(progName, args);
                psi.UseShellExecute = false;
                psi.WorkingDirectory = string.IsNullOrEmpty(folder) ? Path.GetDirectoryName(progName) : folder;
                if (Environment.OSVersion.Platform == PlatformID.Unix && progName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && IsManaged(progName))
                {
                    psi.FileName = "mono";
                    psi.Arguments = "\"" + progName + "\" " + args;
                }
                for (char* p = (char*)pEnvBlk; p != null && *p != 0; )
                {
                    string s = new string(p);
                    p += s.Length + 1;
                    int i = s.IndexOf('=');
                    psi.EnvironmentVariables[s.Substring(0, i)] = s.Substring(i + 1);
                }
                psi.EnvironmentVariables["DrariRio_Suspended"] = "1";
                Process process = Process.Start(psi);
                processId = (uint)process.Id;
                suspendedThreadId = processId;
            }
            catch (Exception e)
            {
                Main.WriteErrorLine(progName + ": " + e.Message);
            }
        }

        static bool IsManaged(string fileName)
        {
            try
            {
                AssemblyName.GetAssemblyName(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
