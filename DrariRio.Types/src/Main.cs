using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace DrariRio.Types
{
	/// <summary>
	/// Holds some global mutables. Some of these should not be here.
	/// </summary>
	public class Main
	{
		/// <summary>
		/// Process-wide statics set by the host at startup. Everything here is null until assigned.
		/// </summary>
		public static Refresh refreshList;
		public static ICommander commander;
		public static ISlowBuffer slowBuffer;
		public static IFastBuffer fastBuffer;
		public static IFastBufferStatus fastBufferStatus;
		public static IDebugInfo debugInfo;
		public static ITargetInfo targetInfo;
		public static IViewerHost viewerHost;
		public static List<ITraceViewerFactory> viewerFactoryList;
		public static ISynchronizeInvoke synchronizeInvoke;

		/// <summary>
		/// Forwards to commander, so calling it before commander is set throws
		/// NullReferenceException.
		/// </summary>
		public static void WriteLine( String s )
		{
			commander.WriteLine( s );
		}
		public static void WriteErrorLine( String s )
		{
			commander.WriteErrorLine( s );
		}
		/// <summary>
		/// Routed to WriteLastError, the method name here differs from the one called.
		/// </summary>
		public static void ShowLastError( String s )
		{
			commander.WriteLastError( s );
		}
		public static void WriteException( Exception ex )
		{
			commander.WriteException( ex );
		}
	}

	public delegate void Refresh();

	/// <summary>
	/// Every Trace Viewer exposes this interface.
	/// </summary>
	public interface ITraceViewer
	{
		/// <summary>
		/// Lets the host find the factory that made this viewer.
		/// </summary>
		ITraceViewerFactory GetFactory();

		bool CanFileSelf();
		void SaveSelf( String filename );
		void OpenSelf( String filename );
		void Clear();

		String SearchTooltip();
		void Search( String s );
		/// <summary>
		/// UpdateBegin, any number of UpdateDo calls, then UpdateEnd frame one refresh pass.
		/// </summary>
		void UpdateBegin();
		/// <summary>
		/// pFirst and pLast bound a run of entries in native memory. They are only valid during the
		/// call.
		/// </summary>
		unsafe void UpdateDo( CTraceEvent *pFirst,  CTraceEvent *pLast );
		void UpdateEnd();
	}	// end: interface ITraceViewer

	/// <summary>
	/// A type ecology for trace viewers.  Every trace viewer provides a
	/// ITraceViewerFactory in addition to a ITraceViewer.
	/// 
	/// For example, a linear file format might use the file extension
	/// as the menu name, which would appear as (e.g.) "Files with .txt extension."
	/// </summary>
	public interface ITraceViewerFactory
	{
		// menu description: "Simple ASCII in .txt extension"
		String GetMenuName();
		// tooltip: "Writes results file that can be viewed with Notepad"
		String GetMenuDescription();
		// true if this viewer should appears in file types - can file newly captured data.
		bool CanFile();
		// extension: ".txt" - returns no '*' or '.'
		String GetFileExtension();
		// true if this is a singleton e.g. Map viewer (one instance among all views)
		bool IsSingleton();
		// true if application should auto create this at program start
		bool IsAutoCreate();
		// this is why we need a factory - make an instance
		object CreateObject( IViewerHost host, ICommander commander );

	}	// end; interface ITraceViewerFactory


	/// <summary>
	/// The global application shell, which is various called gui or host.
	/// </summary>
	public interface IViewerHost
	{
		/// <summary>
		/// Hook to centralize creation and removal of the an object type
		/// that is associated with a viewer.  Compared to the garbage collector,
		/// the viewer will hold onto (persist) references after the application is done with
		/// the object. This allows services like 'flash this view when view of object is requested'.
		/// </summary>
		void OnObjectDying( object o );

		/// <summary>
		/// Render ticks in a trace viewer's time window.
		/// </summary> 
		String GetTimeStr( ulong ticks, ulong clkFreq );
		/// <summary>
		/// Formatting is centralised in the host so that all viewers render numbers alike.
		/// </summary>
		String GetPercentStr( double percent );
		System.Globalization.NumberFormatInfo GetNumberFormatInfo();

		/// <summary>
		/// Where Main Window status bar is set.
		/// </summary>
		void SetTitle( String s );
		/// <summary>
		/// Gives viewers the main form, for example as a dialog owner.
		/// </summary>
		System.Windows.Forms.Form GetForm();
	}

	/// <summary>
	/// Name and description of a command.
	/// </summary>
	public interface ICommandInfo
	{
		/// <summary>
		/// Read-only view of a command's name and description.
		/// </summary>
		string name { get; }
		string description { get; }
	}

	/// <summary>
	/// A place to type and run commands.
	/// </summary>
	public interface ICommander
	{

		/// <summary>
		/// The ThreadSafe variants exist for callers off the UI thread. The other members assume
		/// the console's own thread.
		/// </summary>
		String ThreadSafeCommand( String s );
		void ThreadSafeWrite( String s );

		/// <summary>
		/// Execute takes a full command line with arguments. Exec takes the command name and
		/// arguments separately.
		/// </summary>
		object Execute(String commandNameArgs );
		object Exec( String commandName );
		object Exec( String commandName, object arg );
		object Exec( String commandName, object arg0, object arg1 );
		void AddCommandObject( Object commandObject );
		void RemoveCommandObject( Object commandObject );
		ArrayList CommandObjects { get; }

		void WriteLine(String s);
		void WriteErrorLine(String s);
		void WriteLastError(String s);
		void WriteException(Exception ex);

		bool VarExists( String name );
		object GetVar( String name );
		String[] GetVarNames( String name );
		String GetVarStr( String name );
		object SetVar( String name, object val );

		/// <summary>
		/// Extra consumers receive console output. Each handler added should be removed again to
		/// stop it receiving output.
		/// </summary>
		void AddOutput( StringConsumer handler );
		void RemoveOutput( StringConsumer handler );
		void AddErrorOutput( StringConsumer handler );
		void RemoveErrorOutput( StringConsumer handler );

		object GetObjectInterface( Type name );
		/// <summary>
		/// Indexer form of GetObjectInterface.
		/// </summary>
		object this[ Type name ] { get; }

	}	// end 'interface ICommander'

	public delegate void StringConsumer(String str);

	/// <summary>
	/// Entry point where read-only trace buffer is exposed - could also
	/// be a client data structure wrapping the trace event structure.
	/// </summary>
	public interface IFastBuffer
	{
		/// <summary>
		/// Fills *p with entry idx. The bool reports whether the index could be read.
		/// </summary>
		unsafe bool ReadAt(uint idx, CTraceEvent*p );
		/// <summary>
		/// For a BigDataHeader entry, returns the carried event code and a pointer to the gathered
		/// payload through the out pointers.
		/// </summary>
		unsafe bool GetBigEvent( CTraceEvent *pEvent, byte *pEventId, uint* *pBuf );
		/// <summary>
		/// Lock(true) holds the buffer steady while reading. Each Lock(true) needs a matching
		/// Lock(false).
		/// </summary>
		void Lock( bool bEnable );
		uint GetActiveCount();
		uint GetTotalCount();
		/// <summary>
		/// Expired entries are those overwritten in the circular buffer. Total minus expired gives
		/// the oldest readable position.
		/// </summary>
		uint GetExpiredCount();
		UInt64 GetAdjTime();
		UInt64 GetStartTime();
	}

	public interface IFastBufferRange
	{
		/// <summary>
		/// ReadRangeBegin, repeated ReadRange calls, then ReadRangeEnd. Returned pointers are valid
		/// only before ReadRangeEnd.
		/// </summary>
		bool ReadRangeBegin( bool bAll );
		unsafe bool ReadRange( CTraceEvent* *ppLow, CTraceEvent* *ppHigh );
		void ReadRangeEnd();
	}
	/// <summary>
	/// Status of ReadAt() buffer.
	/// </summary>
	public interface IFastBufferStatus
	{
		/// <summary>
		/// Status queries for the live buffer, polled by the host for display.
		/// </summary>
		bool IsOpen();
		String GetDescription();
		/// <summary>
		/// Number of buffers used relative to allowed nummber.
		/// </summary>
		float	GetPercentUsed();
		/// <summary>
		/// Events per second including events over buffered limit.
		/// </summary>
		uint	GetEventsPerSec();
		uint	GetEventsPerSecPeak();
		uint	GetEventsTotal();
		uint	GetStallsApp();
		uint	GetStallsThrd();
	}

 	/// <summary>
	/// Read-only access to constant DLL and code structure.
 	///  Breaks readability and rule-of-big-number (layering) but is faster.
	/// </summary>
	public interface IDebugInfo
	{
		string GetAppName();
		/// <summary>
		/// Each lookup takes a CLR functionId when bManaged is true, or a native code address when
		/// it is false.
		/// </summary>
		void EditSrcFile( uint functionId_or_address, bool bManaged );
		String GetFunctionName( uint functionID_or_address, bool bManaged );
		String GetFunctionShortName( uint functionID_or_address, bool bManaged );
		String GetFunctionStatus( uint functionID_or_address, bool bManaged );
		String GetSrcFileName( uint functionID_or_address, bool bManaged );
		String GetModuleName( uint functionID_or_address, bool bManaged );
		uint GetModuleAddress( string moduleFullname );
		/// <summary>
		/// Resolves a numeric id within a namespace to a display name.
		/// </summary>
		String GetGenericName( string nameSpace, uint nameId );
		FuncInfo GetFuncInfo( uint functionID_or_address, bool bManaged );
		ClassInfo GetClassInfo( uint classID );
		UInt64 GetClkFreq();
		/// <summary>
		/// Converts trace ticks to seconds using GetClkFreq. For example, 3,000,000 ticks at
		/// 1,000,000 Hz is 3.0 seconds.
		/// </summary>
		double	Tick2Sec( UInt64 ticks );
	}

/// <summary>
/// Internal to this assembly, so it cannot be implemented from outside.
/// </summary>
interface IFuncInfo
{
	string Name{ get; }
}

	/// <summary>
	/// Copy of private class in IStorageHost.
	/// </summary>
	public interface IPersist
	{
		bool WriteToFile();
		bool ReadFromFile();
		object Get( string key );
		/// <summary>
		/// Returns the stored value for key, storing val first when the key is absent.
		/// </summary>
		object GetInit( string key, object val );
		void Set( string key, object val );
	}

	/// <summary>
	/// Dumb refresh button, others may be automatic schedule based for multiview
	/// visual consistency.
	/// </summary>
	public interface ISlowBuffer
	{
		/// <summary>
		/// Ensure all views are up-to-date.
		/// </summary>
		void Refresh();
	}

	/// <summary>
	/// Read / kill / debug access to observed process.
	/// </summary>
	public interface ITargetInfo
	{
		/// <summary>
		/// Queries about the profiled process. GetProcess returns the live
		/// System.Diagnostics.Process.
		/// </summary>
		bool IsAppExited();
		Process GetProcess();
		String GetName();
		String GetStateDescription();
	}

}	// end: namespace DrariRio.Types
