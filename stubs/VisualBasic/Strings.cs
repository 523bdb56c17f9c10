// Stand-in for the Chinese conversions of Microsoft.VisualBasic's StrConv, which Mono's assembly
// throws for. Compiled into KGEDIT on non-Windows only, as internal types; it hands the text on to
// Debian's OpenCC library (libopencc1.1). Windows keeps the framework's Microsoft.VisualBasic.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.VisualBasic
{
	internal enum VbStrConv
	{
		SimplifiedChinese = 256,
		TraditionalChinese = 512
	}

	internal static class Strings
	{
		private const string OpenCC = "libopencc.so.1.1";

		[DllImport(OpenCC)]
		private static extern IntPtr opencc_open(string configFileName);

		[DllImport(OpenCC)]
		private static extern IntPtr opencc_convert_utf8(IntPtr opencc, byte[] input, UIntPtr length);

		[DllImport(OpenCC)]
		private static extern void opencc_convert_utf8_free(IntPtr str);

		[DllImport(OpenCC)]
		private static extern int opencc_close(IntPtr opencc);

		public static string StrConv(string str, VbStrConv Conversion, int LocaleID)
		{
			IntPtr opencc = opencc_open(Conversion == VbStrConv.TraditionalChinese ? "s2t.json" : "t2s.json");
			byte[] input = Encoding.UTF8.GetBytes(str);
			IntPtr result = opencc_convert_utf8(opencc, input, (UIntPtr)input.Length);
			int length = 0;
			while (Marshal.ReadByte(result, length) != 0)
			{
				length++;
			}
			byte[] output = new byte[length];
			Marshal.Copy(result, output, 0, length);
			opencc_convert_utf8_free(result);
			opencc_close(opencc);
			return Encoding.UTF8.GetString(output);
		}
	}
}
