/*
 * A background thread serves one client at a time on a named pipe, answering each line with
 * ThreadSafeCommand's result followed by a line "=", which marks where a reply of several lines
 * ends. Open stops any current server and starts a new thread; Close sets bClosing and disposes
 * the stream, so the blocked wait or read throws and the loop ends.
 */
namespace DrariRio
{
	using System;
	using System.IO;
	using System.IO.Pipes;
	using System.Threading;
	using DrariRio.Types;

	/// <summary>
	/// A command server on a named pipe: each line a client writes runs through
	/// ThreadSafeCommand, and its reply goes back, followed by a line "=".
	/// </summary>
	[CommandInfo("NamedPipeCommander", "", "Commands from other programs through a named pipe")]
	public class NamedPipeCommander
	{
		ICommander				ic;
		NamedPipeServerStream	server;
		Thread					thread;
		bool					bClosing;

		public NamedPipeCommander(ICommander ic)
		{
			this.ic		=	ic;
		}

		[CommandInfo("", "<pipe name>", "Serve commands on a named pipe")]
		public void Open(string pipeName)
		{
			// Disposes any stream a previous thread is serving before a new one starts.
			Close();
			bClosing			=	false;
			thread				=	new Thread(new ParameterizedThreadStart(Serve));
			// A background thread does not keep the process alive after the main window closes.
			thread.IsBackground	=	true;
			thread.Name			=	"NamedPipeCommander";
			thread.Start(pipeName);
		}

		[CommandInfo("", "", "Stop serving commands")]
		public void Close()
		{
			bClosing	=	true;
			if (server != null) {
				server.Dispose();
				server	=	null;
			}
		}

		void Serve(object pipeName)
		{
			while (!bClosing) {
				try {
					// With one instance allowed, a second client waits; when a client disconnects,
					// ReadLine returns null, the stream is disposed and the loop makes a new one.
					using (server = new NamedPipeServerStream((string)pipeName, PipeDirection.InOut, 1)) {
						server.WaitForConnection();
						StreamReader	reader	=	new StreamReader(server);
						StreamWriter	writer	=	new StreamWriter(server);
						// Without AutoFlush the reply would stay buffered and the client would
						// wait for it.
						writer.AutoFlush		=	true;
						string	line;
						while ((line = reader.ReadLine()) != null) {
							writer.WriteLine(ic.ThreadSafeCommand(line));
							writer.WriteLine("=");
						}
					}
				}
				catch (Exception x) {
					// After Close the exception is expected and the loop exits quietly; otherwise
					// it is traced, and the 100 ms pause keeps a lasting failure from spinning.
					if (!bClosing) {
						System.Diagnostics.Trace.WriteLine(x);
						Thread.Sleep(100);
					}
				}
			}
		}
	}
}
