/*
 * Checks the 8-bit sprite archive: PIC2RLE writes sprites that ReadGRP loads with their offsets
 * and palette colours, GetPicByte gives the same bytes, PIC2RLE32 writes 32-bit rows, Output and
 * SaveRLEFile write back what was loaded, and PIC.FromPng cuts a sheet into frames. Plain and
 * Mirrored are the expected bytes for the Samples sprite at X -10, Y 5 and for its mirror at X 3,
 * Y -2.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace KGEDIT.Tests
{
	public class SpriteTests
	{
		private static readonly byte[] Plain = { 4, 0, 3, 0, 246, 255, 5, 0, 4, 1, 2, 9, 18, 0, 6, 0, 1, 27, 2, 1, 36 };
		private static readonly byte[] Mirrored = { 4, 0, 3, 0, 3, 0, 254, 255, 4, 1, 2, 18, 9, 0, 6, 0, 1, 36, 2, 1, 27 };

		[Fact]
		public void Pic2RleAppendsSpritesThatReadGrpLoads()
		{
			string folder = Samples.Folder();
			ReadGRP archive = Samples.Archive(folder, out byte[][] rgb);

			Assert.Equal(Plain.Concat(Mirrored), File.ReadAllBytes(Path.Combine(folder, "a.grp")));
			// The idx holds one int per sprite, the end offset of its bytes: 21 after the first
			// sprite and 42 after the second, since each takes 21 bytes.
			Assert.Equal(new byte[] { 21, 0, 0, 0, 42, 0, 0, 0 }, File.ReadAllBytes(Path.Combine(folder, "a.idx")));
			Assert.Equal(new[] { -10, 3 }, archive.Img.Select(s => s.X));
			Assert.Equal(new[] { 5, -2 }, archive.Img.Select(s => s.Y));
			// Data keeps the sprite's raw bytes as read from the grp.
			Assert.Equal(Plain, archive.Img[0].Data);
			Assert.Equal(Samples.Colour(rgb, 9).ToArgb(), archive.Img[0].Pic.GetPixel(1, 0).ToArgb());
			Assert.Equal(Samples.Colour(rgb, 36).ToArgb(), archive.Img[0].Pic.GetPixel(3, 2).ToArgb());
			// Mirroring moves index 9 from column 1 to column 2, and index 27 from column 0 to
			// column 3.
			Assert.Equal(Samples.Colour(rgb, 9).ToArgb(), archive.Img[1].Pic.GetPixel(2, 0).ToArgb());
			Assert.Equal(Samples.Colour(rgb, 27).ToArgb(), archive.Img[1].Pic.GetPixel(3, 2).ToArgb());
			archive.Dispose();
			// After Dispose, IsData reports that nothing is loaded.
			Assert.False(archive.IsData);

			// A row may end with a skip byte, and files that another reader holds open load all the same.
			string[] files = Samples.Handmade(folder);
			ReadGRP handmade;
			// Another reader holds each file open while ReadGRP loads them.
			using (File.OpenRead(files[0])) using (File.OpenRead(files[1])) using (File.OpenRead(files[2]))
				handmade = new ReadGRP(files[0], files[1], files[2]);
			Assert.Equal(Samples.Colour(rgb, 9).ToArgb(), handmade.Img[0].Pic.GetPixel(0, 0).ToArgb());
			Assert.Equal(Samples.Colour(rgb, 18).ToArgb(), handmade.Img[0].Pic.GetPixel(1, 1).ToArgb());
			// The second handmade sprite fails to decode and is left without an image.
			Assert.Null(handmade.Img[1].Pic);
		}

		[Fact]
		public void ReadGrpReportsAMissingFileAndLoadsNothing()
		{
			string folder = Samples.Folder();
			Samples.Palette(Path.Combine(folder, "a.col"));
			bool reported = false;
			// A timer answers the dialog while the constructor is still running, so the test does
			// not stay blocked on a modal box.
			Dialogs.Answer(dialog => { reported = true; dialog.Close(); });

			ReadGRP archive = new ReadGRP(Path.Combine(folder, "none.grp"), Path.Combine(folder, "none.idx"), Path.Combine(folder, "a.col"));

			Assert.True(reported);
			// A missing grp leaves Img null, not empty.
			Assert.Null(archive.Img);
			Assert.False(archive.IsData);
		}

		[Fact]
		public void GetPicByteGivesTheBytesThatPic2RleAppends()
		{
			byte[][] rgb = Samples.Palette(Path.Combine(Samples.Folder(), "a.col"));
			Assert.Equal(Plain, RLE8PIC.GetPicByte(Samples.Sprite(rgb), 0, 0, 4, 3, -10, 5, rgb, Samples.Mask));
		}

		[Fact]
		public void Pic2Rle32StoresRowsOfUIntsAndAppendsTheEndOffset()
		{
			Bitmap pic = new Bitmap(3, 1);
			pic.SetPixel(0, 0, Color.FromArgb(0, 1, 2, 3));
			pic.SetPixel(1, 0, Color.FromArgb(255, 16, 32, 48));
			pic.SetPixel(2, 0, Color.FromArgb(128, 64, 0, 0));
			MemoryStream grp = new MemoryStream();
			MemoryStream idx = new MemoryStream();
			idx.Write(BitConverter.GetBytes(100), 0, 4);

			RLE8PIC.PIC2RLE32(pic, -1, 2, new BinaryWriter(grp), new BinaryWriter(idx));

			// Expected uints: width 3, height 1, X -1 as unsigned, Y 2, then the row. The fully
			// clear first pixel gets no ARGB entry, while the half-clear third pixel keeps its
			// alpha of 128.
			uint[] expected = { 3, 1, unchecked((uint)-1), 2, 4, 1, 2, 0xFF102030, 0x80400000 };
			Assert.Equal(expected.SelectMany(BitConverter.GetBytes), grp.ToArray());
			// The appended offset is 136, which is 100 plus the 36 bytes of nine uints, so the
			// writer builds on the offset already in the idx.
			Assert.Equal(new[] { 100, 136 }, new[] { 0, 4 }.Select(i => BitConverter.ToInt32(idx.ToArray(), i)));
		}

		[Fact]
		public void ReadGrpOutputWritesPngsAndInfoInsideTheFolder()
		{
			string folder = Samples.Folder();
			string output = Path.Combine(folder, "out");
			Directory.CreateDirectory(output);
			ReadGRP archive = Samples.Archive(folder, out byte[][] rgb);

			archive.Output(output);

			// The third number is 0 for both sprites, because nothing set black.
			Assert.Equal(new[] { "-10,5,0", "3,-2,0" }, File.ReadAllLines(Path.Combine(output, "Info.txt")));
			using (Bitmap second = new Bitmap(Path.Combine(output, "001.png")))
			{
				Assert.Equal(Samples.Colour(rgb, 18).ToArgb(), second.GetPixel(1, 0).ToArgb());
			}
			Assert.True(File.Exists(Path.Combine(output, "000.png")));
		}

		[Fact]
		public void SaveRleFileRewritesTheSameArchive()
		{
			string folder = Samples.Folder();
			ReadGRP archive = Samples.Archive(folder, out _);

			// Writing the loaded archive back must give the same grp and idx, byte for byte.
			RLE8PIC.SaveRLEFile(archive, Path.Combine(folder, "b.grp"), Path.Combine(folder, "b.idx"));

			Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "a.grp")), File.ReadAllBytes(Path.Combine(folder, "b.grp")));
			Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "a.idx")), File.ReadAllBytes(Path.Combine(folder, "b.idx")));
		}

		[Fact]
		public void FromPngCutsFramesInRowsOfTheSheet()
		{
			string folder = Samples.Folder();
			Color[] colours = { Color.Red, Color.Green, Color.Blue };
			using (Bitmap sheet = new Bitmap(5, 4))
			{
				for (int i = 0; i < 3; i++)
					sheet.SetPixel(i % 2 * 2 + 1, i / 2 * 2, colours[i]);
				sheet.Save(Path.Combine(folder, "s.png"));
			}
			// The idx is five ints: 3, matching the frame count asserted below, then X -4, Y 7 and
			// the frame size 2 x 2.
			File.WriteAllBytes(Path.Combine(folder, "s.idx"), new[] { 3, -4, 7, 2, 2 }.SelectMany(BitConverter.GetBytes).ToArray());
			PIC sheetFrames = new PIC();

			using (File.OpenRead(Path.Combine(folder, "s.idx")))
				sheetFrames.FromPng(Path.Combine(folder, "s.png"), Path.Combine(folder, "s.idx"));

			Assert.Equal(new[] { -4, 7, 2, 2 }, new[] { sheetFrames.X, sheetFrames.Y, sheetFrames.W, sheetFrames.H });
			Assert.Equal(3, sheetFrames.Img.Length);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(new Size(2, 2), sheetFrames.Img[i].Size);
				Assert.Equal(colours[i].ToArgb(), sheetFrames.Img[i].GetPixel(1, 0).ToArgb());
				// Pixels left unset on the sheet come through clear.
				Assert.Equal(0, sheetFrames.Img[i].GetPixel(0, 1).A);
			}
		}
	}
}
