/*
 * Provides commands over a named pipe handle: opening a pipe by a name built from a prefix and a
 * process id, disconnecting, setting send and receive timeouts, and exchanging text.
 * TransactResult can first drain and print pending lines. It then sends one request and prints
 * each reply line until a line starting with '=' or an empty line ends the exchange. The handle,
 * overlapped pointer, timeouts and flush flag are fields shared by the partial class's commands.
 */
using System;
using DrariRio.Types;
using System.Runtime.InteropServices;
using util;

namespace DrariRio.Profiler
{
    [CommandInfo("Pipe", "", "Pipe commands")]
    public partial class PipeCommands
    {
        ICommander ic;
        public unsafe void* hPipe;
        public unsafe _OVERLAPPED *pOverlapped;
        public uint sendTimeout;
        public uint recvTimeout;
        public bool bFlushBeforeTransact;
        /// <summary>
        /// False until RecvTimeoutPrompt sets it.
        /// </summary>
        bool bRecvTimeoutPrompt;

        [DllImport("kernel32.dll")]
        private static extern unsafe int DisconnectNamedPipe(void* hNamedPipe);

        public static unsafe void SetWindowOwner(IntPtr handle)
        {
            // The owner is set only when Windows.bVistaEtc is true, and the handle is narrowed to
            // int.
            if (Windows.bVistaEtc)
                Windows.hwndOwner = (int)handle;
        }

        public PipeCommands(ICommander ic)
        {
            this.ic = ic;
            // The defaults are 1000 for sending and 15000 for receiving, and flushing before a
            // transaction is on.
            sendTimeout = 1000;
            recvTimeout = 15000;
            bFlushBeforeTransact = true;
        }

        [CommandInfo]
        [return: MarshalAs(UnmanagedType.U1)]
        private bool FlushBeforeTransact([MarshalAs(UnmanagedType.U1)] bool bVal)
        {
            // Returns the new value, unlike RecvTimeoutPrompt, which returns the previous one.
            return this.bFlushBeforeTransact = bVal;
        }

        [CommandInfo("Open a pipe for a dllName")]
        private void OpenForDll(uint processId, string dllName)
        {
            // Example: dllName "x" and processId 1234 give "gcServer_x_1234".
            string pipename = String.Format("gcServer_{0}_{1}", dllName, processId.ToString());
            Open(pipename);
        }
        
        [CommandInfo("Open a client to a DrariRioPipeServer in another process")]
        private void OpenDrariRioClient(uint processId)
        {
            // Example: processId 1234 gives "DrariRioPipeServer_1234".
            string pipename = String.Format("DrariRioPipeServer_{0}", processId.ToString());
            Open(pipename);
        }

        [CommandInfo("Disconnect a pipe")]
        unsafe void Disconnect()
        {
            DisconnectNamedPipe(hPipe);
        }

        [CommandInfo]
        uint SendTimeout(uint timeout)
        {
            sendTimeout = timeout;
            return timeout;
        }

        [CommandInfo]
        uint RecvTimeout(uint timeout)
        {
            recvTimeout = timeout;
            return timeout;
        }

        [CommandInfo("Read from a pipe without blocking")]
        string Recv()
        {
            string str = null;
            // Returns null when RecvReady reports nothing, and that null is what ends
            // TransactResult's flush loop.
            if (RecvReady() > 0)
                str = RecvWait();
            return str;
        }

        [CommandInfo("Enable a recovery prompt if RecvWait timeout. Return previous value")]
        [return: MarshalAs(UnmanagedType.U1)]
        bool RecvTimeoutPrompt([MarshalAs(UnmanagedType.U1)] bool bEnable)
        {
            bool previous = this.bRecvTimeoutPrompt;
            this.bRecvTimeoutPrompt = bEnable;
            return previous;
        }

        [CommandInfo("Send to a pipe, then read until a completion status is received")]
        [return: MarshalAs(UnmanagedType.U1)]
        private bool Transact(string str)
        {
            string result = this.TransactResult(str);
            // True when the exchange ended with a line. False when Send failed or a read gave
            // null.
            return result != null;
        }

        [CommandInfo("Send to a pipe, then read until a completion status is received")]
        string TransactResult(string str)
        {
            string result = null;
            // Prints lines left over from earlier exchanges so they are not read as part of this
            // request's reply, and leaves result null.
            if (bFlushBeforeTransact)
                while((result = Recv()) != null)
                    Main.WriteLine(result);
            // If Send fails, result is still null from the flush loop and is returned as null.
            if (Send(str))
            {
                result = RecvWait();
                while (result != null)
                {
                    Main.WriteLine(result);
                    // A line such as "=0" is taken as the completion status: it is printed, then
                    // returned.
                    if (result.StartsWith("="))
                        break;
                    // An empty line also ends the exchange. A null from RecvWait ends it with null
                    // returned.
                    if (result.Length == 0)
                        break;
                    result = RecvWait();
                }
            }
            return result;
        }
    }
}
