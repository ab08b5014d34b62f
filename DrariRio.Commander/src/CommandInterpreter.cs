/*
 * Parses text command lines and runs them by reflection as methods on a list of registered command
 * objects, converting space-separated, optionally quoted tokens to each method's parameter types.
 * Text goes through Execute, ExecuteParse and ParseAndDispatch, which handle comments, {…}
 * subexpressions, @variable assignments, aliases and macros before ExecuteDispatch finds and
 * invokes a matching method. Exec and ExecArgs take ready-made argument objects and dispatch them
 * through ExecArgsDispatch. The methods share the variables dictionary, the command-object list, a
 * nesting level that limits echoing, and a repeat count that the next dispatch consumes. Output
 * goes to the pNormalOut and pErrorOut delegates, and WriteLine and the ThreadSafe methods forward
 * calls to the main thread through Main.synchronizeInvoke.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text;
using DrariRio.Misc;
using DrariRio.Util;
using DrariRio.Types;
namespace DrariRio.Commander {
  [CommandInfo("", "", "The command interpreter")]
  public partial class CommandInterpreter : ICommander, IDisposable {
    /// <summary>
    /// Each constructor call sets this, so it refers to the most recently created interpreter.
    /// </summary>
    public static CommandInterpreter TheCI;
    public StringConsumer pNormalOut;
    public StringConsumer pErrorOut;

    /// <summary>
    /// A macro: a name and the raw command lines recorded between macrobegin and macroend, which
    /// ParseAndDispatch replays in order.
    /// </summary>
    public class StoredProcedure {
      public string name;
      public string description;
      public StringCollection action = new StringCollection();
    }
    // Store macros by name
    public readonly Dictionary<string,StoredProcedure> macros = new Dictionary<string,StoredProcedure>();
    /// <summary>
    /// Non-null while a macro is being recorded; ParseAndDispatch then stores lines instead of
    /// running them and skips @-assignments and macro expansion.
    /// </summary>
    public StoredProcedure macroBeingDefined = null;

    public object lastReturn;
    public string lastOut;
    public ArrayList commandObjects;
    /// <summary>
    /// Each entry is a copy of the list, so later changes to commandObjects leave the saved entry
    /// unchanged.
    /// </summary>
    public readonly Stack<ArrayList> savedCommands = new Stack<ArrayList>();
    public readonly Stack<Dictionary<string,object>> savedVars = new Stack<Dictionary<string,object>>();
    public Dictionary<string ,object> variables;
    public readonly System.Collections.Specialized.StringDictionary aliases = new System.Collections.Specialized.StringDictionary();
    public bool bShowCommandTime;
    /// <summary>
    /// Number of times the next dispatched method is invoked; both dispatchers reset it to 1 before
    /// invoking, so nested commands run once.
    /// </summary>
    public uint commandRepeat;
    public bool bSilent;
    public bool silentSave = false;
    /// <summary>
    /// Nesting depth, raised by Execute and ExecArgs; with echoLevel 1, only top-level commands are
    /// echoed and have their results written.
    /// </summary>
    public int level = 0;
    public int echoLevel;
    public bool bExtendedCommands = false;
    /// <summary>
    /// When true, ParseAndDispatch reduces {…} subexpressions before echoing and dispatching.
    /// </summary>
    [CommandInfo]	public bool bReduceLR;
    public bool bShowStackTrace;
    public bool bSingleStep;
    public bool bShowLevel;

    /// <summary>
    /// Trim strips every leading and trailing quote, so "\"\"a\"\"" becomes a, and a lone quote
    /// becomes an empty string.
    /// </summary>
    static public string trimQuotes(string s)
    {
      if (s.StartsWith("\"") && s.EndsWith("\"")) {
	string quotes = "\"";
	s = s.Trim(quotes.ToCharArray());
      }
      return s;
    }

    static public string[] quotedSplit(string input)
    {
      // A split pattern with a capture group puts each capture into the result, and every token is
      // a separator, so captures sit at odd indices: a "b c" splits to "", a, "", b c, "" and
      // gives the pair a and b c, with quotes removed.
      string pattern = @"\s*\x22(?<1>[^\x22]*)\x22\s*|\s*(?<1>\S+)\s*";
      string[] result, input2 = Regex.Split(input, pattern);
      result = new string[input2.Length / 2];
      for (int ii = 0; ii < input2.Length / 2; ++ii)
	result[ii] = input2[ii*2+1];
      return result;
    }

    [CommandInfo("", "", "Save the variable context")]
    public void VarsPush()
    {
      // Pushes a copy, so later changes to variables do not alter the saved context.
      savedVars.Push(new Dictionary<string,object>(variables));
    }

    [CommandInfo("", "", "Restore the variable context")]
    public void VarsPop()
    {
      // Replaces the whole dictionary; popping an empty stack throws InvalidOperationException.
      variables = savedVars.Pop();
    }

    [CommandInfo("", "", "Don't show command return value")]
    public bool Silent(bool b)
    {
      // Returns the previous setting so the caller can restore it.
      bool r = bSilent;
      bSilent = b;
      return r;
    }

    [CommandInfo("", "", "Toggle the Silent state")]
      public bool SilentT()
    {
      bSilent = bSilent ? false : true;
      return bSilent;
    }

    [CommandInfo("", "", "Show variable names and values")]
    public void ShowVars()
    {
      ArrayList names = new ArrayList(variables.Keys);
      names.Sort();
      // Names are sorted, and each line shows the value and its runtime type.
      foreach (string name in names)
	{
	  object value = variables[name];
	  WriteLine( string.Format("{0}={1}, a {2}", name, value.ToString(), value.GetType().ToString()));
	}
    }

    [CommandInfo("", "", "Will pass s ignoring spaces and quotes")]
    public string SetString(string s)
    {
      // ExecuteDispatch gives a method's only string parameter the rest of the line, so spacing
      // and quotes inside it are kept.
      return s;
    }

    [CommandInfo("", "<object>", "Set a variable using @varname = SetVariable object")]
    public object SetVariable(object o)
    {
      // An object parameter receives the resolved variable value when the token names a variable,
      // otherwise the raw token, as in @x = SetVariable @y.
      return o;
    }

    // Methods for parsing
    public virtual object SetVar(string name, object o)
    {
      variables[name] = o;
      return o;
    }
    public virtual bool VarExists(string name)
    {
      return variables.ContainsKey(name);
    }
    /// <summary>
    /// Returns null both when the name is missing and when the stored value is null.
    /// </summary>
    public virtual object GetVar(string name)
    {
      object o = null;
      if (variables.TryGetValue(name, out o))
	return o;
      else 
	return null;
    }
    /// <summary>
    /// Returns null when the name is missing or the value is not a string.
    /// </summary>
    public virtual string GetVarStr(string name)
    {
      object o = null;
      if (variables.TryGetValue(name, out o))
	return o as string;
      else 
	return null;
    }

    [CommandInfo]	public virtual string[] GetVarNames(string regExpr)
    {
      StringCollection r = new StringCollection();
      foreach (string name in variables.Keys) {
	// Case-insensitive and unanchored, so "a" matches every name containing an a.
	if (Regex.IsMatch(name, regExpr, RegexOptions.IgnoreCase))
	  r.Add(name);
      }
      string[] rs = new string[r.Count];
      r.CopyTo(rs, 0);
      return rs;
    }

    [CommandInfo("", "<count> <command string>", "Execute <command string> <count> times")]
    public void Repeat(int count, string commandString)
    {
      // The saved count is restored afterwards, so an outer Repeat still applies to its own
      // command.
      uint saveRepeat = commandRepeat;
      commandRepeat = (uint)count;
      Execute(commandString);
      commandRepeat = saveRepeat;
    }

    [CommandInfo("", "Enable Echo", "<level>")]
      public int Echo(int newEchoLevel)
    {
      // A higher level also echoes nested commands; for example, at level 2 the commands run from
      // a macro are echoed.
      echoLevel = newEchoLevel;
      return echoLevel;
    }

    [CommandInfo("", "<true|false>", "Enable the timing stopwatch")]
    public bool Stopwatch(bool bOn)
    {
      bShowCommandTime = bOn;
      return bShowCommandTime;
    }

    [CommandInfo("", "", "Toggle timing stopwatch")]
      public bool StopwatchT()
    {
      bShowCommandTime = bShowCommandTime ? false : true;
      return bShowCommandTime;
    }

    [CommandInfo("", "<true|false>", "Show extended commands (may be dangerous)")]
    public bool ExtendedCommands(bool bVal)
    {
      return bExtendedCommands = bVal;
    }


    /// <summary>
    /// Registering itself makes the interpreter's own methods commands; its class attribute has an
    /// empty name, so they are called without a prefix.
    /// </summary>
    public CommandInterpreter() {
      variables = new Dictionary<string,object>();
      commandObjects = new ArrayList();
      commandRepeat = 1;
      echoLevel = 1;
      bReduceLR = false;
      AddCommandObject(this);
      TheCI = this;
    }
    /// <summary>
    /// Called only from Dispose(true); it writes a trace line.
    /// </summary>
    private void hi() {
      Trace.WriteLine("Destructing");
    }

    public string ExecReplace(Match m) {
      object o = null;
      string str = m.Groups[1].Captures[0].ToString();
      o = ExecuteParse(str);
      if (o == null) return "";
      if (o.GetType() == typeof(string)) return o.ToString();
      // Save the last return value in a temporary variable
      variables["@tempObject"] = o;
      return "@tempObject";
    }

    [CommandInfo("", "<object>", "Assign an object to a variable")]
    public object Assign(object o)
    {
      return o;
    }

    public bool SubexpressionEnable(bool bEnable)
      {
	bReduceLR = bEnable;
	return bEnable;
      }

    [CommandInfo("", "<command string>", "Execute nested commands delimited by <command string> using LR scan")]
    public string ReduceLR(string str) {
      string ret = null;
      // Matches only innermost braces; the loop repeats until nothing changes, so "Cmd {A {B}}"
      // first runs B, then runs A with B's result, then dispatches Cmd.
      string patternInner = @"{([^{}]*)}";
      ret = str;
      do {
	str = ret;
	ret = System.Text.RegularExpressions.Regex.Replace(str, patternInner, new MatchEvaluator(ExecReplace));
      } while (str != ret);
      return ret;
    }

    [CommandInfo("", "<command string>", "Execute nested commands delimited by (command string) using recursive descent")]
    public string ReduceRecursive(string str) {
      string ret = null;
      // Only a string wholly wrapped in parentheses is run: "(Foo 1)" becomes Foo's result, and
      // anything else is returned unchanged.
      string patternInner = @"^\s*\((.*)\)\s*$";
      ret = System.Text.RegularExpressions.Regex.Replace(str, patternInner, new MatchEvaluator(ExecReplace));
      return ret;
    }

    [CommandInfo("", "<command string>", "Time the execution of a command")]
    public string Time(string str) {
      // Errors from Execute are reported, not thrown, so a failing command still returns a time,
      // formatted to six decimals.
      CPU_time cpu_time = new CPU_time();
      Execute(str);
      return cpu_time.elapsedTime().ToString("f6");
    }

    [CommandInfo("", "", "Toggle showing of stack trace when exception occurs")]
    public bool ToggleStackTrace() {
      return bShowStackTrace = bShowStackTrace ? false : true;
    }

    [CommandInfo]
      public bool SingleStep(bool bTrue) {
      return bSingleStep = bTrue;
    }

    [CommandInfo()] 
      public bool SingleStepT() {
      return SingleStep(!bSingleStep);
    }

    public delegate void DelegateStr(string s);

    // Do an Invoke on s if it isnt ok on the calling thread.
    public delegate string Delegate_ThreadSafeCommand(string s);
    public virtual string ThreadSafeCommand(string s)
    {
      // Serialize the execution and collect the return value errors and return value
      if (Main.synchronizeInvoke.InvokeRequired)
	{
	  Object[] a = new Object[1];
	  a[0] = s;
	  Object r = Main.synchronizeInvoke.Invoke(new Delegate_ThreadSafeCommand(ThreadSafeCommand), a);
	  return r.ToString();
	}
      // Synchronized on the main thread
      MyErrorBuffer errorBuffer = new MyErrorBuffer();
      StringConsumer errorExecOutput = new StringConsumer(errorBuffer.Append);
      // The temporary error consumer captures only errors raised during this Execute and is
      // removed straight after it.
      AddErrorOutput(errorExecOutput);
      object o = Execute(s);
      RemoveErrorOutput(errorExecOutput);
      // The reply holds the command, any captured errors, then the value and its type.
      StringBuilder sbOut = new StringBuilder(string.Format(">{0}\n", s));
      if (errorBuffer.Str().Length > 0)
	sbOut.Append(string.Format("{0}\n", errorBuffer.Str()));
      if (o != null)
	sbOut.Append(string.Format("{0}, a {1}", o.ToString(), o.GetType().ToString()));
      return sbOut.ToString();
    }

    public delegate void Delegate_ThreadSafeWrite(string s);
    public virtual void ThreadSafeWrite(string s)
    {
      // Same forwarding as ThreadSafeCommand, but nothing is returned.
      if (Main.synchronizeInvoke.InvokeRequired)
	{
	  Object[] a = new Object[1];
	  a[0] = s;
	  Main.synchronizeInvoke.Invoke(new Delegate_ThreadSafeWrite(ThreadSafeWrite), a);
	}
      else {
	// Synchronized on the main thread
	Write(s);
      }
    }

    public virtual object Execute(string str)
    {
      // An empty string returns null without changing level.
      if (str.Length == 0) return null;
      object o = null;
      level++;
      try 
	{
	o = ExecuteParse(str);
	}
      catch (Exception ex)
	{
	  // When inner exceptions exist, only their messages are written, so the outer wrapper from a
	  // reflected call is not shown.
	  Exception inner = ex.InnerException;
	  if (inner == null)
	    WriteErrorLine(ex.Message);
	  else
	    while (inner != null) {
	      WriteErrorLine(inner.Message);
	      inner = inner.InnerException;
	    }
	  if (bShowStackTrace)
	    WriteErrorLine(ex.StackTrace);
	}
      // Every exception is caught above, so level is decremented on both paths and returns to its
      // value before the call.
      level--;
      return o;
    }

    public object ExecuteParse(string str) {
      object o = null;
      // Errors are left to propagate here; Execute and ReduceLR's callers report them.
      o = ParseAndDispatch(str);
      WriteResult(o);
      return o;
    }
    public void WriteCommand(string str)
    {
      // One '>' per nesting level, so a command run from a macro called at top level echoes as
      // >>cmd.
      if (echoLevel >= level) {
	StringBuilder sb = new StringBuilder();
	for (int ii = 0; ii < level; ++ii)
	  sb.Append(">");
	sb.Append(str);
	WriteLine(sb.ToString());
      }
    }
    public void WriteResult(object o)
    {
      if (echoLevel >= level && !bSilent && o != null)
	WriteLine( string.Format("{0}, a {1}", o.ToString(), o.GetType().ToString()));
    }
    public object ParseAndDispatch(string str) {
      str = str.Trim();
      if (str.Length == 0) return null;
      // Comment if the first letter is a '%'
      if (str[0] == '%')
	return null;
      // Reduce nested commands to LR before echoing
      if (bReduceLR)
	str = ReduceLR(str);
      // Echo comes after reduction, so the echoed text shows substituted results.
      WriteCommand(str);
      if (bSingleStep) {
	// Choosing No turns single-stepping off; Yes and Cancel both let the command run.
	DialogResult dialogResult = MessageBox.Show(str, "Single-stepping:", MessageBoxButtons.YesNoCancel);
	if (dialogResult == DialogResult.No) bSingleStep = false;
      }
      string varName = null;
      // Peel off the calling assignment "@var" = obj
      if (str[0] == '@' && macroBeingDefined == null) {
	// For "@v = …", the name is taken from before '='; a quoted value or one starting with a digit
	// is stored directly and returned without running a command.
	int index = str.IndexOf('=');
	if (index >= 0) {
	  varName = str.Substring(0, index).Trim();
	  str = str.Remove(0, index+1).Trim();
	  if (str[0]== '"') {
	    // Special, handle string
	    str = str.Substring(1, str.Length-1);
	    variables[varName] = str;
	    return str;
	  } else if (Char.IsDigit(str[0])) {
	    // Unsigned number
	    uint u = DrariRio.Util.Misc.ToUInt32(str);
	    variables[varName] = u;
	    return u;
	  }
	} else {
	  // With no '=', the line is a variable lookup; a missing name throws KeyNotFoundException.
	  return variables[str.Trim()];
	}
      }
 
      // Preprocess any level of macros (but not while being defined)
      StoredProcedure sp = null;
      // Macro names are stored in lowercase, and the whole line must equal a name, so a macro call
      // cannot take arguments; each stored line runs through Execute one level deeper.
      if (macroBeingDefined == null && macros.TryGetValue(str.ToLower(), out sp)) {
	foreach (string command in sp.action) {
	  // Execute the command
	  Execute(command);
	}
	return null;
      }
      // Split on spaces to get the command name
      char[] spaceDelimiters = new char[1];
      spaceDelimiters[0] = ' ';
      // Allow aliasing of the command name
      string[] strs = str.Split(spaceDelimiters);
      // StringDictionary keys are case-insensitive; only the first word is replaced, and the rest
      // of the line is kept.
      if (aliases.ContainsKey(strs[0])) {
	str = str.Remove(0, strs[0].Length);
	str = aliases[strs[0]] + str;
      }
      string[] strSaves = quotedSplit(str);
      char[] trimQuote = new char[1];
      trimQuote[0] = '"';
      // Lowercasing is harmless, because dispatch binds methods with IgnoreCase.
      string commandName = strSaves[0].ToLower().Trim(trimQuote);
      // Determine if its a macro command
      if (commandName == "macrobegin") {
	macroBeingDefined = new StoredProcedure();
	macroBeingDefined.name = strSaves[1];
	return null;
      } else if (commandName == "macroend") {
	// Redefining a name replaces the earlier macro.
	macros[macroBeingDefined.name.ToLower()] = macroBeingDefined;
	macroBeingDefined = null;
	return null;
      } else if (macroBeingDefined != null) {
	// Add command to macro definition
	macroBeingDefined.action.Add(str);
	return null;
      // Execute the command
      } else {
	// Arguments are the tokens after the command name.
	string[] strArgs = new string[strSaves.Length-1];
	Array.Copy(strSaves, 1, strArgs, 0, strArgs.Length);
	object returnVal = ExecuteDispatch(str, commandName, strArgs);
	// Assign the return to the target variable
	if (varName != null) variables[varName] = returnVal;
	return returnVal;
      }
    }
    [CommandInfo("", "<commandObject> <methodName>", "Execute a method on a commandObject")]
    public object ExecObject(object commandObject, string methodName)
    {
      MethodInfo methodInfo = null;
      object returnValue = null;
      System.Type[] paramTypes = new Type[0];
      // GetMethod here finds only public methods with no parameters, using a case-sensitive name,
      // before the case-insensitive invoke.
      methodInfo = commandObject.GetType().GetMethod(methodName, paramTypes);

      if (methodInfo != null) {
	returnValue = commandObject.GetType().InvokeMember(methodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod, Type.DefaultBinder, commandObject, null);
      } else {
	throw new System.Exception("Command not found: " + methodName);
      }
      return returnValue;
    }
    public object ExecuteDispatch(string strAll, string commandName, string[] strArgs)
    {
      // Keep the original command name
      string commandOrig = commandName;
      // Objects are tried in registration order, and the first with a matching method wins.
      foreach (object o in commandObjects) {
	BindingFlags bindingFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;

	// An object's prefix comes from its CommandInfo attribute, then from ICommandInfo.name, then
	// from its trimmed type name.
	CommandInfo commandInfo = System.Attribute.GetCustomAttribute(o.GetType(), typeof(CommandInfo), false) as CommandInfo;
	bool shouldComp = false;
	// If there is no command info, use empty commandName or type name.
	if (null == commandInfo) {
	  ICommandInfo commandInfoOrig = o as ICommandInfo;
	  if (null != commandInfoOrig)
	    commandInfo = new CommandInfo(commandInfoOrig.name);
	  else
	    commandInfo = new CommandInfo(DrariRio.Util.Misc.TrimTypeName(o.GetType().ToString()));
	}
	// An undotted command matches only objects with an empty name; "Scope.run" matches an object
	// named Scope, case-insensitively.
	if (!commandName.Contains(".")) {
	  if (commandInfo.name.Length == 0)
	    shouldComp = true;
	} else if (commandName.ToLower().StartsWith(commandInfo.name.ToLower() + ".")) {
	  shouldComp = true;
	}
	// Executing based upon name of the object.
	if (shouldComp) {
	  string commandChange = commandName;
	  // Strip off class name and dot
	  if (commandName.Length > commandInfo.name.Length ) {
	    if (commandInfo.name.Length > 0) {
	      commandChange = commandName.Remove(0, commandInfo.name.Length+1);
	    }
	  }
	  /* Execute according to the command */
	  MethodInfo methodInfo = o.GetType().GetMethod(commandChange, bindingFlags);

	  // If this object lacks the method, the search goes on to the next object.
	  if (methodInfo != null) {
	    // Set up argument objects
	    // Find the number of parameters.
	    ParameterInfo[] parameterInfo = methodInfo.GetParameters();
	    bool bReplaceVariables = false;

	    // Convert into argument objects
	    int argCount;
	    // The array is at least as long as the parameter list, so parameters with no token read
	    // null.
	    if (parameterInfo.Length > strArgs.Length)
	      argCount = parameterInfo.Length;
	    else
	      argCount = strArgs.Length;
	    object[] strArgsResolved = new object[argCount];
	    for (int ii = 0; ii < strArgs.Length; ++ii ) {
	      strArgsResolved[ii] = strArgs[ii];
	      // "@lastresult" gives the last written text, a known variable gives its value (and its
	      // ToString in strArgs), and an unknown name stays as the literal token.
	      if ( strArgs[ii].StartsWith("@")) {
		bReplaceVariables = true;
		// Special variables matching commands in CommandInterpreter class
		if (strArgs[ii].ToLower() == "@lastresult") {
		  strArgsResolved[ii] = strArgs[ii] = lastOut ?? "";
		} else if (variables.TryGetValue(strArgs[ii], out strArgsResolved[ii])) {
		  strArgs[ii] = strArgsResolved[ii].ToString();
		} else {
		  strArgsResolved[ii] = strArgs[ii];
		}
	      }
	    }
	    // Combine arguments into object pointers
	    // Match the actual parameters with the expected parameters
	    object[] paramArray = new object[parameterInfo.Length];

	    for (int ii = 0; ii < parameterInfo.Length; ii++ ) {
	      string paramStr;
	      ParameterInfo p = parameterInfo[ii];
	      string paramType = p.ParameterType.ToString();
	      if (paramType == "System.String") {
		// A single string parameter with several tokens and no @ tokens gets the raw rest of the
		// line, so "SetString a  b" passes "a  b".
		if (parameterInfo.Length == 1 && !bReplaceVariables && strArgs.Length > 1) {
		  paramArray[0] = ReduceRecursive(strAll.Remove(0, commandOrig.Length).Trim());
		} else if (ii == parameterInfo.Length - 1) {
		  /* Handle the last param */
		  StringBuilder sb = new StringBuilder();
		  // The last string parameter takes all remaining tokens joined by single spaces: for (int
		  // n, string s) and "3 hello world", s is "hello world".
		  for (int jj = ii; jj < strArgs.Length; ++jj) {
		    if (jj > ii) sb.Append(" ");
		    sb.Append(strArgs[jj]);
		  }
		  paramArray[ii] = sb.ToString();
		} else if (ii < strArgs.Length) {
		  paramArray[ii] = ReduceRecursive(strArgs[ii]);
		} else {
		  paramArray[ii] = "";
		}
	      }
	      else {
		if (ii < strArgs.Length) {
		  paramStr = ReduceRecursive(strArgs[ii]);
		} else {
		  paramStr = "";
		}
		paramArray[ii] = paramStr;
		// A Size is built from the next two tokens, with 0 for any that are missing: at index 0
		// with tokens a 640 480, it is Size(640, 480).
		if (paramType == "System.Drawing.Size") {
		  int height = 0;
		  int width = 0;
		  if (ii+1 < strArgs.Length) {
		    height = Convert.ToInt32(strArgs[ii+1]);
		  }
		  if (ii+2 < strArgs.Length) {
		    width = Convert.ToInt32(strArgs[ii+2]);
		  }
		  Size size = new Size(height, width);
		  paramArray[ii] = size;
		} else if (paramType == "System.Object") {
		  paramArray[ii] = strArgsResolved[ii];
		} else if (paramType == "System.UInt32" && strArgsResolved[ii].GetType().ToString() == "System.String") {
		  // Unsigned parameters given as text go through Misc.ToUInt32 instead of Convert.
		  paramArray[ii] = DrariRio.Util.Misc.ToUInt32((string)strArgsResolved[ii]);
		} else if (strArgsResolved[ii] == null) {
		  paramArray[ii] = null;
		} else {
		  // Other types use Convert.ChangeType, so "12" becomes 12 for an int parameter and a
		  // malformed token throws.
		  paramArray[ii] = System.Convert.ChangeType(strArgsResolved[ii], p.ParameterType);
		}
	      }
	    }
	    // The count is consumed before invoking, so commands the method itself runs are not
	    // repeated.
	    int repeat = (int)commandRepeat;
	    commandRepeat = 1;
	    // Disposed in the finally block even when the invocation throws.
	    CElapsedTime cpuTime = new CElapsedTime(bShowCommandTime, new StringConsumer(Write));
	    try {
	      object returnValue = null;
	      for (int ii = 0; ii < repeat; ++ii) {
		returnValue = o.GetType().InvokeMember(commandChange, bindingFlags, Type.DefaultBinder, o, paramArray);
		// lastReturn is updated on each repetition and ends up holding the final value.
		lastReturn = returnValue;
	      }
	      return returnValue;
	    }
	    finally {cpuTime.Dispose();}
	  }
	}
      }
      // Reached when no object both matches the name and has the method; Execute reports the
      // message.
      throw new System.Exception("Command not found: " + strAll);
    }
    public object ExecArgsDispatch(string commandName, object[] args)
    {
      object returnValue = null;
      foreach (object o in commandObjects)
	{
	  BindingFlags bindingFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;

	  CommandInfo commandInfo = System.Attribute.GetCustomAttribute(o.GetType(), typeof(CommandInfo), false) as CommandInfo;
	  bool bShouldComp = false;
	  // An object without the attribute is named as in ExecuteDispatch, by its ICommandInfo or its
	  // type. An object with an empty name serves undotted commands.
	  if (null == commandInfo) {
	    ICommandInfo commandInfoOrig = o as ICommandInfo;
	    // Named the same way as in ExecuteDispatch.
	    commandInfo = new CommandInfo(null != commandInfoOrig ? commandInfoOrig.name : DrariRio.Util.Misc.TrimTypeName(o.GetType().ToString()));
	  }
	  if (commandInfo.name.Length == 0) {
	    if (!commandName.Contains(".")) {
	      bShouldComp = true;
	    }
	  } else if (commandName.ToLower().StartsWith(commandInfo.name.ToLower() + ".")) {
	    bShouldComp = true;
	  }
	  // Executing based upon name of the object.
	  if (bShouldComp) {
	    string commandChange = commandName;
	    // Strip off class name and dot
	    if (commandName.Length > commandInfo.name.Length) {
	      if (commandInfo.name.Length > 0) {
		commandChange = commandName.Remove(0, commandInfo.name.Length+1);
	      }
	    }
	    /* Execute according to the command */
	    MethodInfo methodInfo = o.GetType().GetMethod(commandChange, bindingFlags);

	    if (methodInfo != null) {
	      ParameterInfo[] parameterInfo = methodInfo.GetParameters();

	      // Parameter count must equal args.Length, otherwise the search continues; args are
	      // passed as given, without the text conversion.
	      if(args.Length == parameterInfo.Length) {
		int repeat = (int)commandRepeat;
		commandRepeat = 1;
		for (int ii = 0; ii < repeat; ++ii) {
		  returnValue = o.GetType().InvokeMember(commandChange, bindingFlags, Type.DefaultBinder, o, args);
		  lastReturn = returnValue;
		}
		return returnValue;
	      }
	    }
	  }
	}
      throw new System.Exception("Command not found: " + commandName);
    }
    public virtual object ExecArgs(string commandName, object[] args)
    {
      object returnValue = null;
      level++;
      try {
	// Look up variables
	for (int ii = 0; ii < args.Length; ++ii) {
	  string s = args[ii] as string;
	  // Look up as a variable
	  if (s != null)
	    {
	      object o = null;
	      if (variables.TryGetValue(s, out o))
		args[ii] = o;
	    }
	}
	// Echo the command
	{
	  StringBuilder sb = new StringBuilder(commandName);
	  foreach (object arg in args)
	    sb.AppendFormat(" {0}", arg);
	  WriteCommand(sb.ToString());
	}
	// On an exception returnValue stays null, and the error report always includes the stack
	// trace.
	returnValue = ExecArgsDispatch(commandName, args);
	WriteResult(returnValue);
      }
      catch (System.Exception ex)
      {
	StringBuilder sb = new StringBuilder();
	foreach (object arg in args)
	  sb.AppendFormat(" {0}", arg);
	WriteErrorLine(string.Format("{0} {1}", commandName, sb.ToString()));
	System.Exception inner = ex.InnerException;
	if (inner == null)
	  WriteErrorLine(ex.Message);
	else
	  while (inner != null) {
	    WriteErrorLine(inner.Message);
	    inner = inner.InnerException;
	  }
	WriteErrorLine(ex.StackTrace);
      }
      level--;
      return returnValue;
    }
    // Overloaded and parameterized call InvokeMember
    public virtual object Exec(string commandName)
    {
      object[] props = new object[0];
      return ExecArgs(commandName, props);
    }

    public virtual object Exec(string commandName, object arg0)
    {
      // Each Exec overload packs its arguments into an array for ExecArgs.
      object[] props = new object[1];
      props[0] = arg0;
      return ExecArgs(commandName, props);
    }

    public virtual object Exec(string commandName, object arg0, object arg1)
    {
      object[] props = new object[2];
      props[0] = arg0;
      props[1] = arg1;
      return ExecArgs(commandName, props);
    }

    [CommandInfo("", "", "Show the last result")]
    public void ShowLastResult()
    {
      // Reports the value from the most recent dispatched invocation, not from the last Execute
      // call.
      if (lastReturn == null)
	WriteLine("null");
      else
	WriteLine( string.Format("{0}, a {1}", lastReturn.ToString(), lastReturn.GetType()));
    }
    public void WriteError(string str)
    {
      // Writes no newline, and does nothing when no error consumer is attached.
      if (pErrorOut != null) pErrorOut(str);
    }
    public virtual void WriteErrorLine(string str)
    {
      if (pErrorOut != null) pErrorOut(str + "\r\n");
    }
    public virtual void WriteException(Exception ex)
    {
      // Unlike Execute, reports the outer message as well as every inner one.
      while (ex != null) {
	WriteErrorLine(ex.Message);
	ex = ex.InnerException;
      }
    }
    public void Write(string str)
    {
      // Records the text for @lastresult; unlike WriteLine, it ignores echoLevel and does not
      // forward to the main thread.
      lastOut = str;
      if (pNormalOut != null) pNormalOut(str);
    }
    // Call Display invoker to write a line
    public virtual void WriteLine(string str)
    {
      // Output deeper than echoLevel is dropped before any forwarding to the main thread.
      if (echoLevel < level) return;
      if (DrariRio.Types.Main.synchronizeInvoke != null && DrariRio.Types.Main.synchronizeInvoke.InvokeRequired) {

	string[] arg0 = new string[1];
	arg0[0] = str;
	// Invoke blocks until the main thread has written the line.
	DrariRio.Types.Main.synchronizeInvoke.Invoke(new DelegateStr(this.WriteLine), arg0);
      } else if (pNormalOut != null) {
	StringBuilder sb = new StringBuilder();
	if (bShowLevel)
	  for (int ii = 0; ii < level; ++ii)
	    sb.Append(">");
	sb.Append(str);
	sb.Append("\r\n");
	// lastOut holds the text without the level prefix or line ending.
	lastOut = str;
	pNormalOut(sb.ToString());
      }
    }

    [CommandInfo("", "", "Add a command object")]
    public virtual void AddCommandObject(object @object)
    {
      // Later objects have lower dispatch priority, and duplicates are allowed.
      commandObjects.Add(@object);
    }
    [CommandInfo("", "", "Remove a command object")]
    public virtual void RemoveCommandObject(object @object)
    {
      // ArrayList.Remove removes only the first occurrence.
      commandObjects.Remove(@object);
    }
    [CommandInfo("", "", "Push the command list")]
    public virtual void CommandsPush()
    {
      // Save this list of commands
      savedCommands.Push(new ArrayList(commandObjects));
    }
    [CommandInfo("", "", "Pop the command list")]
    public virtual void CommandsPop()
    {
      // Popping an empty stack throws InvalidOperationException.
      commandObjects = savedCommands.Pop();
    }
    [CommandInfo("", "", "Clear the command list")]
    public virtual void CommandsClear()
    {
      commandObjects.Clear();
      // Re-adding the interpreter keeps its own commands, including CommandsPop, callable.
      commandObjects.Add(this);
    }
    [CommandInfo("", "", "Get an object of a type")]
      public object GetObjectType(String name)
    {
      foreach (object o in commandObjects) {
	// Compares the full type name exactly, for example Ns.Type.
	if (o.GetType().ToString() == name) {
	  return o;
	}
      }
      return null;
    }
    public virtual object GetObjectInterface(System.Type type)
    {
      // Passes the short type name, whereas the indexer below passes the full name; GetInterface
      // accepts either form.
      return GetObjectInterface(type.Name);
    }
    [CommandInfo("", "", "Get an object of with an interface")]
    public object GetObjectInterface(String name)
    {
      foreach (object o in commandObjects) {
	Type type = o.GetType();
	if (type.GetInterface(name) != null) {
	  return o;
	}
      }
      return null;
    }
    [CommandInfo("", "", "Get an object of with an interface")]
      public void ShowCommandObjects()
    {
      foreach (object obj in commandObjects)
	{
	  WriteLine(obj.GetType().ToString());
	  Type type = obj.GetType();
	  Type[] interfaces = type.GetInterfaces();
	  for (int ii = 0; ii < interfaces.Length; ++ii) {
	    Type i = interfaces[ii];
	    WriteLine(string.Format("  {0}", i.FullName));
	  }
	}
    }

    [CommandInfo("", "", "Show the fields in an object")]
    public void ShowFields(object o)
    {
      System.Reflection.FieldInfo[] myFieldInfo;

      Type myType = o.GetType();
      // Get the public and private fields.
      myFieldInfo = myType.GetFields(BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Public);
      for (int ii = 0; ii < myFieldInfo.Length; ++ii) {
      WriteLine(string.Format("\nName            : {0}", myFieldInfo[ii].Name));
      WriteLine(string.Format("Declaring Type  : {0}", myFieldInfo[ii].DeclaringType));
      WriteLine(string.Format("IsPublic        : {0}", myFieldInfo[ii].IsPublic));
      WriteLine(string.Format("MemberType      : {0}", myFieldInfo[ii].MemberType));
      WriteLine(string.Format("FieldType       : {0}", myFieldInfo[ii].FieldType));
      WriteLine(string.Format("IsFamily        : {0}", myFieldInfo[ii].IsFamily));
      }
    }
    public virtual void WriteLastError(string topic)
    {
      // Passes the value from Module1.GetLastError to the two-argument overload.
      WriteLastError(topic, Module1.GetLastError());
    }
    public virtual void AddOutput(StringConsumer output)
    {
      // Delegates combine, so every attached consumer receives every write.
      pNormalOut += output;
    }
    public virtual void RemoveOutput(StringConsumer output)
    {
      pNormalOut -= output;
    }
    public virtual void AddErrorOutput(StringConsumer output)
    {
      pErrorOut += output;
    }
    public virtual void RemoveErrorOutput(StringConsumer output)
    {
      pErrorOut -= output;
    }
    public virtual Object this[System.Type type]
    {
      get {
	return GetObjectInterface(type.ToString());
      }
    }
    public virtual ArrayList CommandObjects
    {
      get{return commandObjects;}
    }
    /// <summary>
    /// Only the disposing path does any work, and that is the trace line from hi.
    /// </summary>
    protected virtual void Dispose(bool disposing)  {if (disposing) hi();}
    public void Dispose() {Dispose(true); GC.SuppressFinalize(this);}
  }
}
