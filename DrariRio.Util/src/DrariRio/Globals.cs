/*
 * Holds process-wide state as statics: the per-process trace buffer and metadata names, the
 * profiler environment handed to launched programs, the projects folder and the most-recently-used
 * lists. Open names the buffer and reads the lists from userpref.xml in the current directory.
 * Close writes the lists back in the same order, so Open has to run before Close and before the
 * profiler environment is built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Soap;

namespace DrariRio
{
	/// <summary>
	/// Pairs a display string with any object, and ToString returns the string so lists can show it
	/// while the object is carried along.
	/// </summary>
	public class StringObject
	{
		public string s;
		public Object o;

		public StringObject(string s, Object o)
		{
			this.s = s; 
			this.o = o;
		}
		
		public override string ToString()
		{
			return s;
		}
	}

	public class Globals
	{
		public static Types.IViewerHost viewerHost;
		public static string ProjectName;
		public static string traceBufferName;
		public static string metaDataFileName;

		public static string RegistryRoot = @"Software\DrariRio";
		
		static string filename;

		public static bool bFileRead = false;
		public static string fileSettingsVersion = "1.000";

			/// <summary>
			/// Most-recently-used list capped at 16 names. Add moves a name to the front, so adding
			/// "b" to [a, b, c] gives [b, a, c], and the oldest entry drops off once the cap is
			/// passed.
			/// </summary>
			[Serializable]
		public class RecentNamesList
		{
			public IEnumerator GetEnumerator()
				{
					return ((IEnumerable) storage).GetEnumerator();
				}

			public void Add(string name)
				{
					storage.Remove(name);
					storage.Insert(0, name);
					while (storage.Count > limit)
						storage.RemoveAt(storage.Count-1);
				}

			public int Count
				{
					get
					{
						return storage.Count;
					}
				}

			/// <summary>
			/// Indexes at or past the end give an empty string instead of throwing.
			/// </summary>
			public string this[int index]
				{
					get
					{
						if (index < storage.Count)
							return storage[index];
						else
							return "";
					}
				}

			StringCollection storage = new StringCollection();
			int limit = 16;
		}

			[Serializable]
		public class AmbientValues
		{
			public RecentNamesList recentTraceFiles = new RecentNamesList();
			public RecentNamesList recentLaunches = new RecentNamesList();
			public StringCollection autoCreatedViewers = new StringCollection();
		}

		public static AmbientValues ambientValues = new AmbientValues();

		public static Hashtable ambientSettings = new Hashtable();
		public static Hashtable projectSettings = new Hashtable();

		public static bool trace = false;

		public static bool bTrackObjects = false;
		public static bool bTrackFunctions = false;

		////////////////////////////////////////////////////////////
		// Api
		////////////////////////////////////////////////////////////

	// Registry Read/Write

		public static RegistryKey GetAppRegistryKey()
		{
			// CreateSubKey opens the key under the current user, or creates it if it is absent;
			// the caller owns the returned key.
			return Registry.CurrentUser.CreateSubKey(RegistryRoot);
		}

	// Files

		public static string BuildAppDataFullname(string filename)
			{
				// The argument is appended with no separator, so it has to begin with one to land
				// inside the folder.
				return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + filename;
			}
		
	// Paths
	
		public static bool ProjectsPathForm()
			{
				// Opens the picker at the current directory, and returns false on cancel or when
				// the chosen path cannot be used.
				FolderBrowserDialog fbd = new FolderBrowserDialog();
				fbd.Description = "Set the parent directory for DrariRio projects";
				fbd.SelectedPath = Directory.GetCurrentDirectory();
				// try the user supplied value
				if (fbd.ShowDialog() == DialogResult.OK && SetProjectsPath(fbd.SelectedPath))
					return true;
				return false;
			}
		
		/// <summary>
		/// Creates the folder if needed, makes it the current directory and stores it. On failure,
		/// Retry reopens the picker, while Cancel falls back once to the default path; if the
		/// default itself fails, the result is false.
		/// </summary>
		public static bool SetProjectsPath(string path)
			{
				try
				{
					// try the user supplied value
					if (!Directory.Exists(path))
						Directory.CreateDirectory(path);
					Directory.SetCurrentDirectory(path);
					ProjectsPath = path;
					return true;
				}
				catch (Exception e)
				{
					if (MessageBox.Show(e.Message, "DrariRio Error: Set Projects Path",
						MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
						return ProjectsPathForm();
					else
					if (path != DefaultProjectsPath)
						return SetProjectsPath(DefaultProjectsPath);
					return false;
				}
			}

		public static bool SetProjectsPath()
			{
				return SetProjectsPath(ProjectsPath);
			}

		public static string	ProjectsPath
			{
				get
				{
					// Each access builds a SavedString over the Main settings under the same key,
					// falling back to the default when nothing is stored.
					Util.SavedString savedString = new Util.SavedString(Util.Settings.Main, "ProjectsPath", DefaultProjectsPath);
					return savedString.curValue;
				}
				set
				{
					Util.SavedString savedString = new Util.SavedString(Util.Settings.Main, "ProjectsPath", DefaultProjectsPath);
					savedString.curValue = value;
				}
			}
			
		public static string	DefaultProjectsPath
			{
				get
				{
					return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\DrariRio\Projects";
				}
			}

		public static string	InstallationPath
			{
				get
				{
					return Path.GetDirectoryName(Application.ExecutablePath);
				}
			}

		public static StringDictionary GetProfilerEnvironmentDictionary()
			{
				// Turns each NAME=value entry from GetProfilerEnvironment into a dictionary key
				// and value.
				StringDictionary dictionary = new StringDictionary();
				string[] envArray = GetProfilerEnvironment();
				foreach (string kv in envArray)
				{
					string[] nameParts = kv.Split(new Char[] {'='});
					dictionary[nameParts[0]] = nameParts[1];
				}
				return dictionary;
			}

		public static string GetSymbolFilename()
			{
				// Temp folder plus a name carrying this process id, so instances running at the
				// same time use separate files.
				return string.Format(@"{0}gcSymbols_{1}.out", Path.GetTempPath(), Process.GetCurrentProcess().Id);
			}
		
		public static string[] GetProfilerEnvironment()
			{
				// The first two entries are the standard CLR variables that enable a profiler and
				// name it. The rest pass the buffer name set by Open and the tracking flags as 1
				// or 0.
				StringCollection env = new StringCollection();
				env.Add("Cor_Enable_Profiling=0x1");
				env.Add("COR_PROFILER=DrariRio.CLR Profiler");
				env.Add("DrariRio_BufferName=" + traceBufferName);
				if (bTrackObjects)
					env.Add("DrariRio_TrackObjects=1");
				else
					env.Add("DrariRio_TrackObjects=0");
				if (bTrackFunctions)
					env.Add("DrariRio_TrackFunctions=1");
				else
					env.Add("DrariRio_TrackFunctions=0");
				env.Add("DrariRioNET_prompt=1");
				string[] envArray = new string[env.Count];
				env.CopyTo(envArray, 0);
				return envArray;
			}

		/// <summary>
		/// Packs a launch as three tab-separated fields, the form ParseRecentLaunch reads back.
		/// </summary>
		public static string BuildRecentLaunch(string filename, string args, string folder)
			{
				return filename + '\t' + args + '\t' + folder;
			}

		/// <summary>
		/// Missing fields get defaults: with no second field, args is empty, and with no third
		/// field, folder is the file's directory, so "bin\app.exe" alone yields folder "bin".
		/// </summary>
		public static void ParseRecentLaunch(string s, 
			out string filename, out string args, out string folder)
			{
				string[] nameParts;
				nameParts = s.Split(new Char[] {'\t'});
				filename = nameParts[0];
				if (nameParts.Length > 1)
					args = nameParts[1];
				else
					args = "";
				if (nameParts.Length > 2)
					folder = nameParts[2];
				else
					folder = Path.GetDirectoryName(filename);
			}
		
		////////////////////////////////////////////////////////////
		// File
		////////////////////////////////////////////////////////////

		public static void Open()
			{
				Process currentProcess = Process.GetCurrentProcess();
				traceBufferName = "gcSharedMemory";
				// Both names include the process id, so two running instances never share a buffer
				// or a metadata file.
				traceBufferName = string.Format("gcSharedMemory_{0}", currentProcess.Id);
				metaDataFileName = string.Format(@"{0}\gcMetaData_{1}",
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					currentProcess.Id);

				Stream stream = null;
				try
				{
					// The name is relative, so reading here and writing in Close both use whatever
					// directory is current at that call.
					filename = "userpref.xml";
					SoapFormatter formatter = new SoapFormatter();
					formatter.Binder = new Util.SavedTypesBinder(typeof(Globals).Assembly);
					stream = File.OpenRead(filename);
							
					// The version string comes first; on a mismatch the rest is left unread and
					// the defaults stay.
					string fileVersion = (string) formatter.Deserialize(stream);
					if (fileVersion == fileSettingsVersion)
					{
						ambientValues.autoCreatedViewers = (StringCollection) formatter.Deserialize(stream);
						ambientValues.recentLaunches = (RecentNamesList) formatter.Deserialize(stream);
						ambientValues.recentTraceFiles = (RecentNamesList) formatter.Deserialize(stream);
						bFileRead = true;
					}
				}
				catch (Exception e)
				{
					// A missing or unreadable file is only traced, so the defaults remain and
					// bFileRead stays false.
					System.Diagnostics.Trace.WriteLine(e);
				}
				finally
				{
					if (stream != null)
						stream.Close();
				}
			}

		public static void Close()
			{
				// Writes the version and the three collections in the order Open reads them;
				// changing one order without the other breaks loading.
				Stream stream = File.Create(filename);
				SoapFormatter formatter = new SoapFormatter();
				formatter.Serialize(stream, fileSettingsVersion);
				formatter.Serialize(stream, ambientValues.autoCreatedViewers);
				formatter.Serialize(stream, ambientValues.recentLaunches);
				formatter.Serialize(stream, ambientValues.recentTraceFiles);
				stream.Close();
			}
	}
}
