using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using DrariRio.Types;

namespace DrariRio.Util
{
	/// <summary>
	/// Named values kept in a file. With a file name given at construction, the values are read
	/// from it on first use and written back on every Set; otherwise ReadFromFile and WriteToFile
	/// name the file.
	/// </summary>
	public class Persist : IPersist
	{
		public Persist()
		{
		}

		public Persist(string filename)
		{
			this.filename = filename;
		}

		public bool WriteToFile()
		{
			return filename != null && WriteToFile(filename);
		}

		public bool ReadFromFile()
		{
			return filename != null && ReadFromFile(filename);
		}

		public bool WriteToFile(string file)
		{
			lock (this)
			{
				try
				{
					string dir = Path.GetDirectoryName(Path.GetFullPath(file));
					Directory.CreateDirectory(dir);
					using (Stream stream = File.Create(file))
					{
						new SoapFormatter().Serialize(stream, Table);
					}
					return true;
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(e);
					return false;
				}
			}
		}

		/// <summary>
		/// Replaces every value with those of the file; with no readable file, none are left.
		/// </summary>
		public bool ReadFromFile(string file)
		{
			lock (this)
			{
				storage = new Hashtable();
				try
				{
					using (Stream stream = File.OpenRead(file))
					{
						storage = (Hashtable) new SoapFormatter().Deserialize(stream);
					}
					return true;
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(e);
					return false;
				}
			}
		}

		public object Get(string key)
		{
			lock (this)
			{
				return Table[key];
			}
		}

		public object GetInit(string key, object val)
		{
			lock (this)
			{
				if (!Table.ContainsKey(key))
				{
					Table[key] = val;
				}
				return Table[key];
			}
		}

		public void Set(string key, object val)
		{
			lock (this)
			{
				Table[key] = val;
				WriteToFile();
			}
		}

		Hashtable Table
		{
			get
			{
				if (storage == null)
				{
					ReadFromFile();
					if (storage == null)
					{
						storage = new Hashtable();
					}
				}
				return storage;
			}
		}

		string filename;
		Hashtable storage;
	}

	/// <summary>
	/// Main: the user's own settings, kept in a file of the user's. Project: the settings of the
	/// open project, read and written by name in the project folder.
	/// </summary>
	public class Settings
	{
		public static Persist Main = new Persist(Globals.BuildAppDataFullname(@"\DrariRio\settings.xml"));
		public static Persist Project = new Persist();
	}
}
