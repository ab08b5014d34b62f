/*
 * Keeps the state of one profiled target process: its process object, ids, name and main module
 * path, and the window title that reflects it. LaunchSuspended first calls Close to reset the
 * previous target, then runs DebugApiLauncher on its own thread and waits for it. It then looks
 * the process up by id and subscribes to its exit. OnProcessExited clears the running id,
 * refreshes the title and issues a command through the commander. A nonzero suspendedThreadId is
 * what marks the target as held.
 */
using System;
using util;
using DrariRio.Types;
using vector = System.Collections.Generic.List<System.Diagnostics.Process>;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace DrariRio.Profiler
{
    [CommandInfo("Target")]
    public partial class TargetCommands : ITargetInfo
    {
        Process process;
        string processName;
        string mainModuleFileName;
        IntPtr mainWindowHandle;
        uint runningProcessId;
        uint suspendedThreadId;
        bool bManagedApp;
        ICommander ic;

        public TargetCommands(ICommander ic)
        {
            this.ic = ic;
            processName = "<none>";
            mainModuleFileName = "<none>";
        }

        public void Sleep(uint millisec)
        {
            Windows.Sleep(millisec);
        }

        public Process GetRunningProcess()
        {
            return process;
        }

        [CommandInfo]
        public unsafe uint LaunchNativeSuspended(string exeFilename, string args, string folder)
        {
            // A null environment block means the target gets only the inherited environment plus
            // the held flag the launcher adds.
            return this.LaunchSuspended(exeFilename, args, folder, null);
        }

        [CommandInfo]
        public void UpdateMainTitle()
        {
            string str;

            IViewerHost viewerHost = DrariRio.Types.Main.viewerHost;
            if (viewerHost != null)
            {
                str = "DrariRio: World's fastest profiler";
                // The order of checks makes an exited process read as exited even while its
                // suspended id is still set.
                if (process != null)
                {
                    if (process.HasExited)
                        str = "Profiling exited: " + processName;
                    else if (suspendedThreadId != 0)
                        str = "Profiling suspended: " + processName;
                    else
                        str = "Profiling running: " + processName;
                }
                viewerHost.SetTitle(str);
            }
        }

        public void OnProcessExited(object obj, EventArgs ea)
        {
            // Exited is raised on a thread-pool thread, so the follow-up is passed to
            // ic.ThreadSafeCommand as a command name.
            runningProcessId = 0;
            UpdateMainTitle();
            this.ic.ThreadSafeCommand("ProfilingController.LastTabPage");
        }


        [CommandInfo("", "", "Returns the running processId or 0")]
        public uint RunningProcessId()
        {
            return runningProcessId;
        }

        [CommandInfo]
        public unsafe uint LaunchSuspended(string exFilename, string args, string folder, void* pEnvBlk)
        {
            // Close resets the previous target's state first, so a failed launch does not leave
            // its ids, and its exit later does not reset the new one's.
            Close();
            this.bManagedApp = false;
            DebugApiLauncher dbg = new DebugApiLauncher(exFilename, args, folder, pEnvBlk);
            // Join blocks until Run returns, so the ids are read only after the launch finished.
            // If Run caught an error, they are still 0.
            Thread thread = new Thread(dbg.Run);
            thread.Start();
            thread.Join();
            this.suspendedThreadId = dbg.suspendedThreadId;
            this.runningProcessId = dbg.processId;

            process = Process.GetProcessById((int)this.runningProcessId);
            if(process != null)
            {
                this.processName = this.process.ProcessName;
                this.mainModuleFileName = this.process.MainModule.FileName;
                // Exited is raised only when EnableRaisingEvents is true.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(OnProcessExited);
            }
            return runningProcessId;
        }

        [CommandInfo]
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsManagedApp()
        {
            return this.bManagedApp;
        }

        [CommandInfo]
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsLaunchedSuspended()
        {
            // Nonzero from a launch until Close resets it.
            return suspendedThreadId != 0;
        }

        [CommandInfo]
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool IsAppExited()
        {
            try
            {
                // Any exception from HasExited is reported as exited. With no process, the result
                // is false.
                if (this.process != null)
                    return process.HasExited;
            }
            catch(Exception)
            {
                return true;
            }
            return false;
        }

        [CommandInfo]
        public void Close()
        {
            if (process != null)
            {
                // Removing with a fresh delegate works because delegate equality compares target
                // and method.
                process.Exited -= new EventHandler(OnProcessExited);
                process = null;
            }
            processName = "<none>";
            mainModuleFileName = "<none>";
            suspendedThreadId = 0;
            runningProcessId = 0;
        }

        [CommandInfo]
        public string GetMainModuleFileName()
        {
            return mainModuleFileName;
        }

        [CommandInfo]
        public virtual string GetName()
        {
            return processName;
        }

        public virtual Process GetProcess()
        {
            return process;
        }

        public virtual string GetStateDescription()
        {
            // Held wins over exited, so a held target that has exited still reads "Suspended".
            if (IsLaunchedSuspended())
                return "Suspended";
            if (process == null)
                return "Unknown";
            if (process.HasExited)
                return "Exited";
            return "Running";
        }

        [CommandInfo]
        public void Inject(uint processId)
        {
            // Passes Windows.GetDllName(false) as the DLL name to InjectDll for the given process.
            InjectDll(processId, Windows.GetDllName(false));
        }
    }
}
