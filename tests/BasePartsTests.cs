using System;
using System.Collections;
using System.Drawing;
using System.IO;
using DrariRio.Misc;
using DrariRio.Util;
using Xunit;

namespace DrariRio.Tests
{
	public class BasePartsTests
	{
		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "DrariRioTest_" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void SettingsSurviveWritingAndReadingBack()
		{
			string file = Path.Combine(NewDir(), "localSettings.xml");
			Persist project = new Persist();
			new SavedInt(project, 3, "Count").curValue = 42;
			new SavedString(project, "Name", "x").curValue = "saved";
			new SavedRectangle(project, Rectangle.Empty, "Rect").curValue = new Rectangle(1, 2, 3, 4);
			SavedIntMap map = new SavedIntMap(project, "Widths");
			map[2] = 80;
			Assert.True(project.WriteToFile(file));

			Persist other = new Persist();
			Assert.True(other.ReadFromFile(file));
			Assert.Equal(42, new SavedInt(other, 3, "Count").curValue);
			Assert.Equal("saved", new SavedString(other, "Name", "x").curValue);
			Assert.Equal(new Rectangle(1, 2, 3, 4), new SavedRectangle(other, Rectangle.Empty, "Rect").curValue);
			Assert.Equal(80, new SavedIntMap(other, "Widths")[2]);

			// A file of its own is written on every Set and read by a new Persist on the same file.
			string mainFile = Path.Combine(NewDir(), "settings.xml");
			new SavedInt(new Persist(mainFile), 500, "ViewerRefreshRate").curValue = 250;
			Assert.Equal(250, new SavedInt(new Persist(mainFile), 500, "ViewerRefreshRate").curValue);

			// Reading a missing file leaves no old values behind.
			Assert.False(other.ReadFromFile(file + ".missing"));
			Assert.Equal(3, new SavedInt(other, 3, "Count").curValue);
		}

		[Fact]
		public void WildcardMatching()
		{
			Assert.True(DrariRio.Misc.Misc.wildcmp("a*bc", "axxbc"));
			Assert.True(DrariRio.Misc.Misc.wildcmp("*", null));
			Assert.True(DrariRio.Misc.Misc.wildcmp("f?o*", "foobar"));
			Assert.False(DrariRio.Misc.Misc.wildcmp("a*bc", "axxbd"));
			// A later * takes several characters; the text around a * does not overlap.
			Assert.True(DrariRio.Misc.Misc.wildcmp("a*b*c", "axxbyyc"));
			Assert.True(DrariRio.Misc.Misc.wildcmp("*a*", "a"));
			Assert.False(DrariRio.Misc.Misc.wildcmp("ab*ba", "aba"));
			Assert.False(DrariRio.Misc.Misc.wildcmp("ABC", "abc"));
			Assert.True(DrariRio.Misc.Misc.wildicmp("ABC", "abc"));
			Assert.True(DrariRio.Misc.Misc.wildicmp("System.*.Form*", "system.windows.forms.form1"));
		}

		[Fact]
		public void StringReaderWordsAndNumbers()
		{
			MyStringReader r = new MyStringReader("\"two words\"next,rest -42;0x1F,-0x10,07 x");
			Assert.Equal("two words", r.GetWord());
			Assert.Equal("next", r.GetWord(','));
			Assert.Equal("rest", r.GetWord());
			Assert.Equal(-42, r.ReadInt());
			Assert.Equal(31, r.ReadInt());
			Assert.Equal(-16, r.ReadInt());
			Assert.Equal(7, r.ReadInt());
			Assert.Equal(Int32.MinValue, r.ReadInt());
			Assert.Equal("", r.GetWord());
		}

		[Fact]
		public void DisplayNodesKeepTheirParentsAndExportEveryColumn()
		{
			// A child added last knows its parent, as one added first does, and the parent is redrawn.
			TextDisplayNode root = new TextDisplayNode("root"), last = new TextDisplayNode("last");
			root.AddChild(new TextDisplayNode("first"));
			root.bDirty = false;
			root.AddLastChild(last);
			Assert.Same(root, last.GetParent());
			Assert.Equal(1, last.GetDepth());
			Assert.True(root.bDirty);

			// A text node's column past its texts goes out as an empty cell.
			MemoryStream stream = new MemoryStream();
			StreamWriter sw = new StreamWriter(stream);
			new TextNode("a", "b,c").ExportCsv(new CsvWriter(sw, ","), true, new bool[] { true, true, true },
				new string[] { "x", "y", "z" }, null, DisplayNode.ExportType.csv);
			sw.Flush();
			Assert.Equal("a,\"b,c\",\r\n".Replace("\r\n", sw.NewLine), System.Text.Encoding.UTF8.GetString(stream.ToArray()));
		}

		[Fact]
		public void FloatingLicenseCountsUsers()
		{
			string folder = NewDir();
			File.WriteAllText(Path.Combine(folder, "other_pc1.user"), "");
			string text = "NetworkLicenseFolder=" + folder + "\r\nConcurrentUsers=2\r\nHeartbeat=60\r\n";

			// One other user holds a licence: this user takes the second one, and again on a repeat.
			Assert.True(UserLicense.BeginFloatingLicense(text));
			Assert.True(UserLicense.BeginFloatingLicense(text));
			Assert.Equal(2, Directory.GetFiles(folder, "*.user").Length);

			// A third user is refused while both are held.
			CFloatLicense third = new CFloatLicense();
			third.Init(2, 0, folder, 60000);
			third.m_userName = "third";
			Assert.False(third.CheckOutX());

			// Checking in frees a place for the third user.
			UserLicense.EndFloatingLicense();
			Assert.Single(Directory.GetFiles(folder, "*.user"));
			Assert.True(third.CheckOutX());
			third.Dispose();
			Assert.Single(Directory.GetFiles(folder, "*.user"));

			// A user file not touched for two heartbeats is of a user gone.
			File.SetLastWriteTime(Path.Combine(folder, "other_pc1.user"), DateTime.Now.AddMinutes(-5));
			CFloatLicense single = new CFloatLicense();
			single.Init(1, 0, folder, 60000);
			Assert.True(single.CheckOutX());
			single.CheckIn();
		}

		[Fact]
		public void SignedTextIsNeverValid()
		{
			Assert.False(UserLicense.ValidateSignedText("Name=Someone\r\nValidation=0123456789ABCDEF\r\n"));
			Assert.False(UserLicense.ValidateSignedText(""));
		}

		[Fact]
		public void CpuTimeExpiresAfterItsInterval()
		{
			CPU_time t = new CPU_time();
			Assert.False(t.expiredTime(10f));
			System.Threading.Thread.Sleep(60);
			Assert.True(t.elapsedTime() >= 0.05f);
			Assert.True(t.expiredTime(0.05f));
			Assert.False(t.expiredTime(0.05f));
		}
	}
}
