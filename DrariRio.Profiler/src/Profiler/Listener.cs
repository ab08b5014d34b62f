/*
 * Wraps a native pipe handle that is released through kernel32's CloseHandle. Only the disposing
 * path closes it, and the public Dispose also suppresses finalization.
 */
using System;
using DrariRio.Types;
using List = System.Collections.Generic.List<string>;
using System.Runtime.InteropServices;

namespace DrariRio.Profiler
{
    public class Listener:IDisposable
    {
        unsafe void *hPipe;

        [DllImport("kernel32.dll")]
        private static extern unsafe int CloseHandle(void* hObject);

        unsafe private void Cleanup()
        {
            CloseHandle(hPipe);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            // The handle is closed only when called with true, as Dispose() does.
            if (bDisposing)
                Cleanup();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
