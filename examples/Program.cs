using System;
using System.Drawing;
using System.IO;

namespace KGEDIT.Example
{
	/// <summary>
	/// Cuts a PNG sheet into frames, encodes them as a sprite archive, loads it back, exports its
	/// PNGs with Info.txt, saves and opens a .pic package, and writes that as a 32-bit archive.
	/// Arguments: sheet.png sheet.idx palette.col output-folder
	/// </summary>
	internal static class Program
	{
		private static void Main(string[] args)
		{
			string output = args[3];
			string png = Directory.CreateDirectory(Path.Combine(output, "png")).FullName;

			PIC frames = new PIC();
			frames.FromPng(args[0], args[1]);
			Console.WriteLine(frames.Img.Length + " frames");

			// The palette holds 6-bit levels, scaled by 4 to 8-bit RGB.
			byte[] levels = File.ReadAllBytes(args[2]);
			byte[][] palette = new byte[256][];
			for (int i = 0; i < 256; i++)
			{
				palette[i] = new[] { (byte)(levels[i * 3] * 4), (byte)(levels[i * 3 + 1] * 4), (byte)(levels[i * 3 + 2] * 4) };
			}

			string grp = Path.Combine(output, "sprites.grp");
			string idx = Path.Combine(output, "sprites.idx");
			using (BinaryWriter grpWriter = new BinaryWriter(File.Create(grp)))
			using (BinaryWriter idxWriter = new BinaryWriter(File.Create(idx)))
			{
				foreach (Bitmap frame in frames.Img)
				{
					RLE8PIC.PIC2RLE(frame, 0, 0, frames.W, frames.H, frames.X, frames.Y, palette, Color.FromArgb(255, 0, 255), grpWriter, idxWriter);
				}
			}
			Console.WriteLine(grp);
			Console.WriteLine(idx);

			ReadGRP archive = new ReadGRP(grp, idx, args[2]);
			archive.Output(png);
			foreach (string file in Directory.GetFiles(png))
			{
				Console.WriteLine(file);
			}

			string pic = Path.Combine(output, "sprites.pic");
			archive.SaveToPic(pic);
			Console.WriteLine(pic);

			PicFile package = new PicFile();
			package.Open(pic);
			string grp32 = Path.Combine(output, "sprites32.grp");
			string idx32 = Path.Combine(output, "sprites32.idx");
			RLE8PIC.SavePicToRLE32(package, grp32, idx32);
			Console.WriteLine(grp32);
			Console.WriteLine(idx32);

			package.Dispose();
			archive.Dispose();
		}
	}
}
