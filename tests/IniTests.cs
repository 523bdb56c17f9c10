/*
 * Checks the ini helpers against files in a fresh temporary folder: written values read back,
 * section and key names match whatever their case, rewriting a key keeps the other lines where
 * they were, and an absent key or file gives the default.
 */
using System.IO;
using Xunit;

namespace KGEDIT.Tests
{
	public class IniTests
	{
		[Fact]
		public void ValuesWrittenAreReadBack()
		{
			string ini = Path.Combine(Samples.Folder(), "x.ini");

			IniOperation.WritePrivateProfileString("Main", "Name", "sprites", ini);
			IniOperation.WritePrivateProfileString("Size", "Count", "42;note", ini);

			// The section and key are looked up in a different case from the one they were written
			// in, and still match.
			Assert.Equal("sprites", IniOperation.ReadIniString("main", "NAME", "def", 100, ini));
			Assert.Equal("42;note", IniOperation.ReadIniString("Size", "Count", "def", 100, ini));
			// The int read takes the leading 42 and stops at the semicolon, while the string read
			// keeps the whole value.
			Assert.Equal(42, IniOperation.ReadIniInt("Size", "Count", "0", 100, ini));
			// With a size of 4, only three characters come back.
			Assert.Equal("spr", IniOperation.ReadIniString("Main", "Name", "def", 4, ini));
		}

		[Fact]
		public void OverwritingAKeyKeepsTheOtherLines()
		{
			string ini = Path.Combine(Samples.Folder(), "x.ini");
			File.WriteAllText(ini, "; settings\n[Main]\nName = old \nWidth=3\n\n[Size]\nCount=1");

			IniOperation.WritePrivateProfileString("MAIN", "name", "new", ini);
			IniOperation.WritePrivateProfileString("Size", "Height", "2", ini);

			// The rewritten key takes the case it was written with and loses its spaces, a new key
			// goes at the end of its section, and a final newline is added.
			Assert.Equal("; settings\n[Main]\nname=new\nWidth=3\n\n[Size]\nCount=1\nHeight=2\n", File.ReadAllText(ini));
		}

		[Fact]
		public void MissingKeyOrFileGivesTheDefault()
		{
			string folder = Samples.Folder();
			string ini = Path.Combine(folder, "x.ini");
			IniOperation.WritePrivateProfileString("Main", "Name", "sprites", ini);

			Assert.Equal("def", IniOperation.ReadIniString("Main", "Other", "def", 100, ini));
			Assert.Equal("def", IniOperation.ReadIniString("Other", "Name", "def", 100, ini));
			// The default is passed as a string and parsed, even when the file does not exist.
			Assert.Equal(7, IniOperation.ReadIniInt("Main", "Name", "7", 100, Path.Combine(folder, "none.ini")));
		}
	}
}
