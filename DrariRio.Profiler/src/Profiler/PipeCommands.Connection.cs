using System;
using System.IO;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DrariRio.Types;

namespace DrariRio.Profiler
{
    /// <summary>
    /// Only named by PipeCommands.pOverlapped; the pipe runs over System.IO.Pipes.
    /// </summary>
    public struct _OVERLAPPED
    {
    }

    public partial class PipeCommands
    {
        /// <summary>
        /// The lines read from one connection and not yet taken; bEnded once the other side closed it.
        /// </summary>
        class Received : Queue<string>
        {
            public bool bEnded;
        }

        NamedPipeClientStream pipe;
        StreamWriter writer;
        Received received;

        /// <summary>
        /// Connects to the pipe server of that name on this machine, waiting up to recvTimeout for
        /// it; a reader thread then collects the lines it sends.
        /// </summary>
        [CommandInfo("Open a client to a named pipe")]
        public unsafe void Open(string pipename)
        {
            Close();
            NamedPipeClientStream stream = new NamedPipeClientStream(".", pipename, PipeDirection.InOut, PipeOptions.Asynchronous);
            stream.Connect((int)recvTimeout);
            pipe = stream;
            hPipe = (void*)stream.SafePipeHandle.DangerousGetHandle();
            writer = new StreamWriter(stream);
            Received lines = received = new Received();
            StreamReader reader = new StreamReader(stream);
            Thread thread = new Thread(delegate() { ReadLines(reader, lines); });
            thread.IsBackground = true;
            thread.Start();
        }

        void ReadLines(StreamReader reader, Received lines)
        {
            string line;
            try
            {
                while ((line = reader.ReadLine()) != null)
                    lock (lines)
                    {
                        lines.Enqueue(line);
                        Monitor.PulseAll(lines);
                    }
            }
            catch (Exception)
            {
                // Closed on this side.
            }
            lock (lines)
            {
                lines.bEnded = true;
                Monitor.PulseAll(lines);
            }
        }

        [CommandInfo("Close the pipe")]
        public unsafe void Close()
        {
            if (pipe != null)
            {
                pipe.Dispose();
                pipe = null;
                writer = null;
                hPipe = null;
            }
        }

        public bool IsOpen()
        {
            return pipe != null;
        }

        /// <summary>
        /// The number of lines received and not yet read.
        /// </summary>
        public int RecvReady()
        {
            Received lines = received;
            if (lines == null)
                return 0;
            lock (lines)
                return lines.Count;
        }

        /// <summary>
        /// The next line, waiting up to recvTimeout for it (and, with RecvTimeoutPrompt on, as long
        /// again each time the user chooses to); null on a timeout or when the pipe has ended.
        /// </summary>
        [CommandInfo("Read a line from a pipe, waiting for it")]
        public string RecvWait()
        {
            Received lines = received;
            if (lines == null)
                return null;
            lock (lines)
            {
                while (lines.Count == 0 && !lines.bEnded)
                {
                    if (!Monitor.Wait(lines, (int)recvTimeout))
                    {
                        ic.WriteErrorLine(string.Format("Pipe: no reply in {0} ms", recvTimeout));
                        if (!bRecvTimeoutPrompt || MessageBox.Show("The profiled process has not replied. Keep waiting?", "DrariRio: Pipe", MessageBoxButtons.YesNo) != DialogResult.Yes)
                            return null;
                    }
                }
                return (lines.Count > 0) ? lines.Dequeue() : null;
            }
        }

        /// <summary>
        /// Sends one line, waiting up to sendTimeout for it to be taken.
        /// </summary>
        public bool Send(string str)
        {
            StreamWriter w = writer;
            if (w == null)
                return false;
            try
            {
                Task task = Task.Run(delegate() { w.WriteLine(str); w.Flush(); });
                if (task.Wait((int)sendTimeout))
                    return true;
                ic.WriteErrorLine(string.Format("Pipe: send not taken in {0} ms", sendTimeout));
            }
            catch (AggregateException e)
            {
                ic.WriteErrorLine("Pipe: " + e.InnerException.Message);
            }
            return false;
        }
    }
}
