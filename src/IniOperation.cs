/*
 * Wraps the Win32 profile API to write INI entries and to read them back as strings or integers,
 * each read filling a StringBuilder whose capacity the caller gives as size.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace KGEDIT
{
	public static class IniOperation
	{
		[DllImport("kernel32")]
		public static extern long WritePrivateProfileString(string section, //段落,表示区的名称，区域项
									   string key,//键名
									   string val,//键值
									   string filePath); //文件路径

		[DllImport("kernel32")]
		public static extern int GetPrivateProfileString(string section,
												 string key,
												 string def,
												 StringBuilder retVal,
												 int size,
												 string filePath);

		public static string ReadIniString(string section, string key, string def, int size, string filePath)
		{
			StringBuilder buffer = new StringBuilder(size);
			GetPrivateProfileString(section, key, def, buffer, size, filePath);
			return buffer.ToString();
		}


		public static int ReadIniInt(string section, string key, string def, int size, string filePath)
		{
			StringBuilder buffer = new StringBuilder(size);
			GetPrivateProfileString(section, key, def, buffer, size, filePath);
			string answer = buffer.ToString();
			// Everything from the first semicolon on is dropped, so "42;max" parses as 42; text
			// that is still not an integer makes int.Parse throw.
			answer = answer.Split(";".ToCharArray(), 2)[0];
			return int.Parse(answer);
		}
	}
}
