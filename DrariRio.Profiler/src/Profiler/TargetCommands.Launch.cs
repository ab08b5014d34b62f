using System;
using System.Text;
using DrariRio.Types;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace DrariRio.Profiler
{
    public partial class TargetCommands
    {
        /// <summary>
        /// As LaunchNativeSuspended, with the profiler's environment (Globals.GetProfilerEnvironment)
        /// added to the target's.
        /// </summary>
        [CommandInfo]
        public unsafe uint LaunchManagedSuspended(string exeFilename, string args, string folder)
        {
            StringBuilder envBlk = new StringBuilder();
            foreach (string nameValue in Globals.GetProfilerEnvironment())
                envBlk.Append(nameValue).Append('\0');
            envBlk.Append('\0');
            IntPtr pEnvBlk = Marshal.StringToHGlobalUni(envBlk.ToString());
            try
            {
                LaunchSuspended(exeFilename, args, folder, (void*)pEnvBlk);
            }
            finally
            {
                Marshal.FreeHGlobal(pEnvBlk);
            }
            this.bManagedApp = true;
            return runningProcessId;
        }

        /// <summary>
        /// Lets a target held since its launch go on: the profiled process, reached on its pipe,
        /// is told to resume the held thread.
        /// </summary>
        [CommandInfo]
        public void ResumeLaunchSuspended()
        {
            if (suspendedThreadId != 0)
            {
                foreach (object o in ic.CommandObjects)
                    if (o is PipeCommands && ((PipeCommands)o).IsOpen())
                        ic.Exec("Pipe.Transact", "ResumeThread " + suspendedThreadId.ToString());
                suspendedThreadId = 0;
            }
        }

        /// <summary>
        /// Attaching: no DLL can be put into another process here, the profiled process serves its
        /// pipe itself, so the running process is recorded as the target.
        /// </summary>
        public void InjectDll(uint processId, string dllName)
        {
            Close();
            process = Process.GetProcessById((int)processId);
            runningProcessId = processId;
            processName = process.ProcessName;
            mainModuleFileName = process.MainModule.FileName;
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(OnProcessExited);
        }
    }
}
