/*
 * Adds console commands to the interpreter: printing a line, running each line of a file through
 * Execute, copying console output and error text to a log file, and running a command line through
 * the system shell. The log works by registering LogWrite as both an output and an error consumer.
 * LogStop removes LogWrite from both and closes the writer, and LogStart calls it first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using DrariRio.Types;
namespace DrariRio.Commander {
  // Collects the error text of one command, for ThreadSafeCommand's reply.
  public class MyErrorBuffer {
    StringBuilder sb = new StringBuilder();
    public void Append(string s)
    {
      sb.Append(s);
    }
    public string Str()
    {
      return sb.ToString();
    }
  }

  public partial class CommandInterpreter {
    StreamWriter logWriter;

    public virtual void WriteLastError(string topic, int error)
    {
      WriteErrorLine(string.Format("{0}: {1}", topic, new System.ComponentModel.Win32Exception(error).Message));
    }

    [CommandInfo("", "<text>", "Write a line to the console")]
    public void print(string s)
    {
      WriteLine(s);
    }

    [CommandInfo("", "<file>", "Run the commands of a file, a line each, when the file exists")]
    public bool RunIfExists(string file)
    {
      // Quotes are trimmed first, so a quoted path is checked as a bare path; a missing file
      // returns false and runs nothing.
      file = trimQuotes(file);
      if (!File.Exists(file))
	return false;
      foreach (string line in File.ReadAllLines(file))
	Execute(line);
      return true;
    }

    [CommandInfo("", "<file>", "Copy the console output and errors to a file")]
    public void LogStart(string file)
    {
      LogStop();
      file = trimQuotes(file);
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
      // True appends to an existing log instead of overwriting it, and AutoFlush puts each piece
      // of text into the file as it is written.
      logWriter = new StreamWriter(file, true);
      logWriter.AutoFlush = true;
      AddOutput(new StringConsumer(LogWrite));
      AddErrorOutput(new StringConsumer(LogWrite));
    }

    [CommandInfo("", "", "Stop copying the console to a file")]
    public void LogStop()
    {
      if (logWriter == null)
	return;
      RemoveOutput(new StringConsumer(LogWrite));
      RemoveErrorOutput(new StringConsumer(LogWrite));
      logWriter.Close();
      logWriter = null;
    }

    void LogWrite(string s)
    {
      // The lock serializes text coming through the output and the error consumers; the null check
      // drops text that arrives after the writer is gone.
      lock (this) {
	if (logWriter != null)
	  logWriter.Write(s);
      }
    }

    [CommandInfo("", "<command line>", "Run a command line through the system's shell")]
    public int dos(string commandLine)
    {
      ProcessStartInfo psi;
      // For sh -c the whole line is put in double quotes after escaping backslashes and quotes,
      // e.g. echo "a" becomes -c "echo \"a\""; cmd.exe gets the line unchanged after /c.
      if (Environment.OSVersion.Platform == PlatformID.Unix)
	psi = new ProcessStartInfo("/bin/sh", "-c \"" + commandLine.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
      else
	psi = new ProcessStartInfo("cmd.exe", "/c " + commandLine);
      psi.UseShellExecute = false;
      psi.CreateNoWindow = true;
      psi.RedirectStandardOutput = true;
      psi.RedirectStandardError = true;
      using (Process p = Process.Start(psi)) {
	// Standard output is read to its end, then standard error, so the console shows all output
	// before any error text.
	string output = p.StandardOutput.ReadToEnd();
	string errors = p.StandardError.ReadToEnd();
	p.WaitForExit();
	if (output.Length > 0)
	  WriteLine(output.TrimEnd());
	if (errors.Length > 0)
	  WriteErrorLine(errors.TrimEnd());
	// The shell's exit code is the command's result.
	return p.ExitCode;
      }
    }
  }
}
