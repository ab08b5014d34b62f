/*
 * Runs the command interpreter through its text commands and checks what it returns, prints and
 * reports. Each test gets a new CommandInterpreter, because xUnit builds the class once per test
 * method, and the interpreter's normal and error output is collected into two StringBuilders. The
 * tests cover variables, quoted splitting, macros replayed by name, Repeat and Time, brace
 * subexpressions, errors reported as null results, scripts and logging, objects reached by their
 * type name, and the shell.
 */
using System;
using System.IO;
using System.Text;
using DrariRio.Commander;
using DrariRio.Types;
using Xunit;

namespace DrariRio.Tests
{
	// A command object without the attribute: the Commander names it by its type.
	class CommandCounter
	{
		/// <summary>
		/// The total is kept across calls: Add 3 and then Add 2 returns 5.
		/// </summary>
		int count;
		public int Add(int n) { return count += n; }
	}

	public class CommanderTests
	{
		StringBuilder output = new StringBuilder();
		StringBuilder errors = new StringBuilder();
		CommandInterpreter ci = new CommandInterpreter();

		public CommanderTests()
		{
			// Both sinks are attached before any command runs, so every line the tests look for is
			// captured.
			ci.AddOutput(new StringConsumer(s => output.Append(s)));
			ci.AddErrorOutput(new StringConsumer(s => errors.Append(s)));
		}

		[Fact]
		public void VariablesQuotedStringsAndNumbers()
		{
			// Assigning a value gives that value back as an unsigned integer, and so does naming
			// the variable on its own. Hex literals are parsed as well: 0x10 gives 16.
			Assert.Equal(5u, ci.Execute("@x = 5"));
			Assert.Equal(5u, ci.Execute("@x"));
			Assert.Equal(0x10u, ci.Execute("@h = 0x10"));
			// The quotes keep the space, so the variable holds "a b" as one string.
			ci.Execute("@s = SetString \"a b\"");
			Assert.Equal("a b", ci.GetVarStr("@s"));
			ci.Execute("ShowVars");
			Assert.Contains("@x=5, a System.UInt32", output.ToString());
			Assert.Equal(new[] { "print", "two words", "x" }, CommandInterpreter.quotedSplit("print \"two words\" x"));

			// The last output as an object argument (the command unechoed), and before any output.
			ci.Execute("Echo 0");
			// At echo level 0 the command line itself is not written, so lastOut holds only that
			// command's result, and @lastresult passes it on as an object.
			string last = ci.lastOut;
			ci.Execute("@o = SetVariable @lastresult");
			Assert.Equal(last, ci.GetVarStr("@o"));
			Assert.Equal("", new CommandInterpreter().Execute("SetVariable @lastresult"));
		}

		[Fact]
		public void MacrosRepeatTimeAndBraces()
		{
			// Nested commands print only up to the echo level.
			ci.Execute("Echo 9");
			ci.Execute("MacroBegin greet");
			ci.Execute("print hello");
			ci.Execute("MacroEnd");
			ci.Execute("greet");
			// A macro named in a definition is recorded by its name, not run then.
			ci.Execute("MacroBegin twice");
			ci.Execute("greet");
			ci.Execute("greet");
			ci.Execute("MacroEnd");
			ci.Execute("MacroBegin greet");
			ci.Execute("print hi");
			ci.Execute("MacroEnd");
			ci.Execute("twice");
			Assert.Equal(2, Array.FindAll(output.ToString().Split('\n'), l => l.Trim() == "hi").Length);
			// Repeat runs the rest of the line the given number of times. Matching whole lines
			// keeps these three from being confused with the earlier output.
			ci.Execute("Repeat 3 print again");
			Assert.Contains("hello", output.ToString());
			Assert.Equal(3, Array.FindAll(output.ToString().Split('\n'), l => l.Trim() == "again").Length);

			// Time runs its command and returns the elapsed time as text. The test only requires
			// that text to parse as a non-negative number.
			string t = (string)ci.Execute("Time print timed");
			Assert.True(float.Parse(t) >= 0);

			// Braces are run as a nested command only once subexpressions are enabled. The inner
			// result becomes the outer command's argument.
			ci.SubexpressionEnable(true);
			ci.Execute("@r = SetString {SetString inner}");
			Assert.Equal("inner", ci.GetVarStr("@r"));
		}

		[Fact]
		public void ErrorsAreReportedNotThrown()
		{
			// An unknown command returns null and writes the full command line to the error
			// output. Exec with a dotted name does the same, and an undefined variable also gives
			// null.
			Assert.Null(ci.Execute("NoSuchCommand 1 2"));
			Assert.Contains("Command not found: NoSuchCommand 1 2", errors.ToString());
			Assert.Null(ci.Exec("NoSuch.Command"));
			Assert.Contains("Command not found: NoSuch.Command", errors.ToString());
			Assert.Null(ci.Execute("@unknown"));
		}

		[Fact]
		public void PrintRunIfExistsAndLog()
		{
			string dir = Path.Combine(Path.GetTempPath(), "DrariRioTest_" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			string script = Path.Combine(dir, "init.txt");
			// The sub folder does not exist yet. Reading the log back later requires LogStart to
			// create it.
			string log = Path.Combine(dir, "sub", "log.txt");
			File.WriteAllLines(script, new[] { "% a comment", "@fromFile = 7", "print from the file" });

			ci.Execute("Echo 9");
			ci.Exec("LogStart", log);
			// RunIfExists returns true after running an existing script and false when the file is
			// missing.
			Assert.Equal(true, ci.Exec("RunIfExists", script));
			Assert.Equal(false, ci.Exec("RunIfExists", Path.Combine(dir, "missing.txt")));
			ci.Exec("print", "printed");
			// The error from the unknown command must also reach the log. The print after LogStop
			// must not.
			ci.Execute("NoSuchCommand");
			ci.Exec("LogStop");
			ci.Exec("print", "after stop");

			Assert.Equal(7u, ci.GetVar("@fromFile"));
			string logged = File.ReadAllText(log);
			Assert.Contains("from the file", logged);
			Assert.Contains("printed", logged);
			Assert.Contains("Command not found", logged);
			Assert.DoesNotContain("after stop", logged);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ExecFindsAnObjectByItsTypeName()
		{
			// This object has no CommandInfo attribute, so its method is reached as the type name
			// plus the method name. Exec passes 3 as an int, Execute parses the text 2, and the
			// count goes on to 5.
			ci.AddCommandObject(new CommandCounter());
			Assert.Equal(3, ci.Exec("CommandCounter.Add", 3));
			Assert.Equal(5, ci.Execute("CommandCounter.Add 2"));
		}

		[Fact]
		public void DosRunsThroughTheShell()
		{
			// dos returns the shell's exit code, 0 here, and copies what the shell printed to the
			// normal output.
			Assert.Equal(0, ci.Exec("dos", "echo shell says hi"));
			Assert.Contains("shell says hi", output.ToString());
		}
	}
}
