using System.Drawing;
using System.IO;

namespace KGEDIT.Tests
{
	/// <summary>
	/// Small input made in code: a temporary folder, a palette of distinct colours and a sprite.
	/// </summary>
	internal static class Samples
	{
		public static readonly Color Mask = Color.FromArgb(255, 0, 255);

		public static string Folder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// 256 distinct colours of 6-bit levels, written as a .col file; returned as 8-bit RGB.
		/// </summary>
		public static byte[][] Palette(string col)
		{
			byte[][] rgb = new byte[256][];
			byte[] file = new byte[768];
			for (int i = 0; i < 256; i++)
			{
				byte[] levels = { (byte)((i & 7) * 8), (byte)((i >> 3 & 7) * 8), (byte)((i >> 6) * 16) };
				levels.CopyTo(file, i * 3);
				rgb[i] = new byte[] { (byte)(levels[0] * 4), (byte)(levels[1] * 4), (byte)(levels[2] * 4) };
			}
			File.WriteAllBytes(col, file);
			return rgb;
		}

		public static Color Colour(byte[][] rgb, int index)
		{
			return Color.FromArgb(rgb[index][0], rgb[index][1], rgb[index][2]);
		}

		/// <summary>
		/// 4 x 3: row 0 is mask, 9, 18, mask; row 1 is mask but for a half-clear pixel; row 2 is
		/// 27, mask, mask, 36.
		/// </summary>
		public static Bitmap Sprite(byte[][] rgb)
		{
			Bitmap sprite = new Bitmap(4, 3);
			for (int x = 0; x < 4; x++)
				for (int y = 0; y < 3; y++)
					sprite.SetPixel(x, y, Mask);
			sprite.SetPixel(1, 0, Colour(rgb, 9));
			sprite.SetPixel(2, 0, Colour(rgb, 18));
			sprite.SetPixel(1, 1, Color.FromArgb(100, 0, 0, 0));
			sprite.SetPixel(0, 2, Colour(rgb, 27));
			sprite.SetPixel(3, 2, Colour(rgb, 36));
			return sprite;
		}

		/// <summary>
		/// Writes c.grp and c.idx byte by byte: a 3 x 2 sprite whose first row ends with a skip byte,
		/// then a 1 x 1 sprite with two pixels in its row, which fails to decode. a.col must exist.
		/// </summary>
		public static string[] Handmade(string folder)
		{
			string[] files = { Path.Combine(folder, "c.grp"), Path.Combine(folder, "c.idx"), Path.Combine(folder, "a.col") };
			File.WriteAllBytes(files[0], new byte[] { 3, 0, 2, 0, 0, 0, 0, 0, 4, 0, 1, 9, 2, 3, 1, 1, 18, 1, 0, 1, 0, 1, 0, 1, 0, 4, 0, 2, 5, 6 });
			File.WriteAllBytes(files[1], new byte[] { 17, 0, 0, 0, 30, 0, 0, 0 });
			return files;
		}

		/// <summary>
		/// Writes a.grp and a.idx with the sprite at X -10, Y 5, then mirrored at X 3, Y -2, and
		/// loads them with the palette a.col.
		/// </summary>
		public static ReadGRP Archive(string folder, out byte[][] rgb)
		{
			rgb = Palette(Path.Combine(folder, "a.col"));
			using (Bitmap sprite = Sprite(rgb))
			using (BinaryWriter grp = new BinaryWriter(File.Create(Path.Combine(folder, "a.grp"))))
			using (BinaryWriter idx = new BinaryWriter(File.Create(Path.Combine(folder, "a.idx"))))
			{
				RLE8PIC.PIC2RLE(sprite, 0, 0, 4, 3, -10, 5, rgb, Mask, grp, idx);
				RLE8PIC.PIC2RLE(sprite, 0, 0, 4, 3, 3, -2, rgb, Mask, grp, idx, true);
			}
			return new ReadGRP(Path.Combine(folder, "a.grp"), Path.Combine(folder, "a.idx"), Path.Combine(folder, "a.col"));
		}
	}
}
