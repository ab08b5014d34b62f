using System;
using System.IO;
using System.Threading;

namespace util
{
    /// <summary>
    /// The system facts and helpers the profiler commands use.
    /// </summary>
    public class Windows
    {
        /// <summary>
        /// True on Windows Vista or later, where pipe prompts are owned by hwndOwner.
        /// </summary>
        public static bool bVistaEtc = Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        public static int hwndOwner;

        public static void Sleep(uint millisec)
        {
            Thread.Sleep((int)millisec);
        }

        /// <summary>
        /// The in-process profiler core's DLL, by name or by its path in the installation folder.
        /// </summary>
        public static string GetDllName(bool bFullPath)
        {
            string name = "gcNet.dll";
            return bFullPath ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name) : name;
        }
    }
}
