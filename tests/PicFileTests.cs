/*
 * Checks PicFile, the .pic package, built from the two-sprite archive in Samples: it is saved,
 * reopened, saved again, re-encoded with images, copied into larger and smaller packages and
 * written as a 32-bit archive. Expected coordinates and colours come from the sample sprite and
 * palette, so each assertion can be traced back to Samples. The last test checks that
 * Encryption.Crack undoes Thicken for each overload.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace KGEDIT.Tests
{
	public class PicFileTests
	{
		/// <summary>
		/// Builds the package most tests use. The second sprite gets black 7 before saving so that
		/// the field's round trip shows, and another reader holds the .pic open while Open reads
		/// it.
		/// </summary>
		private static PicFile Package(string folder, out byte[][] rgb)
		{
			ReadGRP archive = Samples.Archive(folder, out rgb);
			archive.Img[1].black = 7;
			archive.SaveToPic(Path.Combine(folder, "t.pic"));
			PicFile package = new PicFile();
			using (File.OpenRead(Path.Combine(folder, "t.pic")))
				package.Open(Path.Combine(folder, "t.pic"));
			return package;
		}

		[Fact]
		public void OpenReadsWhatSaveToPicWroteAndSaveWritesItAgain()
		{
			string folder = Samples.Folder();
			PicFile package = Package(folder, out byte[][] rgb);

			Assert.Equal(2, package.count);
			Assert.Equal(new[] { -10, 3 }, package.pic.Select(p => p.X));
			Assert.Equal(new[] { 5, -2 }, package.pic.Select(p => p.Y));
			Assert.Equal(new[] { 0, 7 }, package.pic.Select(p => p.black));
			Assert.Equal(Samples.Colour(rgb, 9).ToArgb(), package.pic[0].Pic.GetPixel(1, 0).ToArgb());
			Assert.Equal(Samples.Colour(rgb, 36).ToArgb(), package.pic[1].Pic.GetPixel(0, 2).ToArgb());
			// The int at offset 12 of the package is -10, the first X, passed through Thicken, the
			// same value asserted in CrackUndoesThickenForEveryOverload.
			Assert.Equal(-1513773683, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(folder, "t.pic")), 12));

			package.Save(Path.Combine(folder, "u.pic"));

			// Saving an opened package without changes gives back the same bytes.
			Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "t.pic")), File.ReadAllBytes(Path.Combine(folder, "u.pic")));
			Assert.Equal(-10, package.pic[0].X);

			// A sprite that failed to decode keeps its grp bytes, and none go into the package.
			string[] files = Samples.Handmade(folder);
			ReadGRP handmade = new ReadGRP(files[0], files[1], files[2]);
			handmade.SaveToPic(Path.Combine(folder, "h.pic"));
			// Cracking the int at offset 8 gives the package's total length.
			int end = BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(folder, "h.pic")), 8);
			Encryption.Crack(ref end);
			Assert.Equal(end, new FileInfo(Path.Combine(folder, "h.pic")).Length);
			// Skip(17) drops the first sprite's 17 bytes, the first offset in the handmade idx,
			// which leaves the second sprite's raw grp bytes.
			Assert.Equal(File.ReadAllBytes(files[0]).Skip(17), handmade.Img[1].Data);
		}

		[Fact]
		public void SaveWithImageReencodesSoThatOpenReadsItBack()
		{
			string folder = Samples.Folder();
			PicFile package = Package(folder, out byte[][] rgb);
			PicFile created = new PicFile();
			created.Create(1);
			// A created slot has no image until one is set; this 2 x 1 bitmap has one blue pixel
			// and one left clear.
			created.pic[0].Pic = new Bitmap(2, 1);
			created.pic[0].Pic.SetPixel(1, 0, Color.Blue);
			PicFile reopened = new PicFile();

			package.SaveWithImage(Path.Combine(folder, "b.pic"), ImageFormat.Bmp);
			// With the images stored as BMP, Open still decodes them and keeps X and the palette
			// colours.
			reopened.Open(Path.Combine(folder, "b.pic"));
			Assert.Equal(new[] { -10, 3 }, reopened.pic.Select(p => p.X));
			// In the 4 x 3 sample sprite, pixel (2, 0) is palette index 18.
			Assert.Equal(Samples.Colour(rgb, 18).ToArgb(), reopened.pic[0].Pic.GetPixel(2, 0).ToArgb());

			created.SaveWithImage(Path.Combine(folder, "c.pic"), ImageFormat.Png);
			// Opening into the same PicFile replaces its earlier entries, as count drops from 2 to
			// 1.
			reopened.Open(Path.Combine(folder, "c.pic"));
			Assert.Equal(1, reopened.count);
			Assert.Equal(Color.Blue.ToArgb(), reopened.pic[0].Pic.GetPixel(1, 0).ToArgb());
		}

		[Fact]
		public void CreateFromPicFileCopiesEntriesAndLeavesExtraSlotsEmpty()
		{
			PicFile package = Package(Samples.Folder(), out _);
			PicFile larger = new PicFile();
			PicFile smaller = new PicFile();

			// The larger copy pads with an empty slot at X 0 that has no image, and the smaller
			// copy keeps only the first entry.
			larger.CreateFromPicFile(3, package);
			smaller.CreateFromPicFile(1, package);

			Assert.Equal(3, larger.count);
			Assert.Equal(new[] { -10, 3, 0 }, larger.pic.Select(p => p.X));
			Assert.Equal(package.pic[1].Data, larger.pic[1].Data);
			// Data must be a copy and not the same array.
			Assert.NotSame(package.pic[1].Data, larger.pic[1].Data);
			Assert.Equal(package.pic[1].Pic.GetPixel(2, 0), larger.pic[1].Pic.GetPixel(2, 0));
			Assert.Null(larger.pic[2].Pic);
			Assert.Equal(1, smaller.count);
			Assert.Single(smaller.pic);
			// Disposing the copy must leave the source bitmap alive; reading Width from a disposed
			// Bitmap would throw.
			larger.Dispose();
			Assert.Equal(4, package.pic[1].Pic.Width);
		}

		[Fact]
		public void SavePicToRle32WritesWhatPic2Rle32Writes()
		{
			string folder = Samples.Folder();
			PicFile package = Package(folder, out _);
			PicFile larger = new PicFile();
			larger.CreateFromPicFile(3, package);
			MemoryStream grp = new MemoryStream();
			MemoryStream idx = new MemoryStream();
			// The expected output is each entry run through PIC2RLE32 by hand, appending to shared
			// streams.
			foreach (NewPic p in package.pic)
				RLE8PIC.PIC2RLE32(p.Pic, p.X, p.Y, new BinaryWriter(grp), new BinaryWriter(idx));

			RLE8PIC.SavePicToRLE32(larger, Path.Combine(folder, "s.grp"), Path.Combine(folder, "s.idx"));

			// The empty third slot writes nothing, so its end offset repeats the second.
			Assert.Equal(grp.ToArray(), File.ReadAllBytes(Path.Combine(folder, "s.grp")));
			// The expected 12 bytes are both end offsets followed by the second one again.
			Assert.Equal(idx.ToArray().Concat(idx.ToArray().Skip(4)), File.ReadAllBytes(Path.Combine(folder, "s.idx")));
		}

		[Fact]
		public void PicFileOutputWritesPngsAndInfoInsideTheFolder()
		{
			string folder = Samples.Folder();
			PicFile package = Package(folder, out byte[][] rgb);
			string output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;

			package.Output(output);

			// Info.txt has one line per sprite giving X, Y and black, and frames are named by a
			// three-digit index.
			Assert.Equal(new[] { "-10,5,0", "3,-2,7" }, File.ReadAllLines(Path.Combine(output, "Info.txt")));
			using (Bitmap first = new Bitmap(Path.Combine(output, "000.png")))
			{
				// Pixel (0, 2) of the sample sprite is palette index 27.
				Assert.Equal(Samples.Colour(rgb, 27).ToArgb(), first.GetPixel(0, 2).ToArgb());
			}
		}

		[Fact]
		public unsafe void CrackUndoesThickenForEveryOverload()
		{
			// Each array holds a small value, zero and the type's maximum, so the round trip
			// covers both ends of the range.
			int[] ints = { -10, 0, int.MaxValue };
			uint[] uints = { 10, 0, uint.MaxValue };
			ushort[] ushorts = { 10, 0, ushort.MaxValue };
			byte[] bytes = { 10, 0, byte.MaxValue };
			int single = -10;
			Encryption.Thicken(ref single);
			Assert.Equal(-1513773683, single);

			fixed (int* i = ints) fixed (uint* u = uints) fixed (ushort* s = ushorts) fixed (byte* b = bytes)
			{
				// The pointer overloads work in place on the pinned arrays, and 3 is the element
				// count.
				Encryption.Thicken(i, 3);
				Encryption.Thicken(u, 3);
				Encryption.Thicken(s, 3);
				Encryption.Thicken(b, 3);
				Assert.Equal(single, ints[0]);
				// For bytes, the expected value is an XOR with 75 followed by a left rotation by
				// 3, worked out here with BitCalculating.
				Assert.Equal(new[] { 10, 0, 255 }.Select(v => (int)BitCalculating.RoL((byte)(v ^ 75), 3)), bytes.Select(v => (int)v));
				// The zero elements pin the exact outputs of the ushort and uint transforms.
				Assert.Equal(0x5A3A, ushorts[1]);
				Assert.Equal(1513773626u, uints[1]);
				Encryption.Crack(i, 3);
				Encryption.Crack(u, 3);
				Encryption.Crack(s, 3);
				Encryption.Crack(b, 3);
			}
			// After Crack, every array holds its original values again.
			Assert.Equal(new[] { -10, 0, int.MaxValue }, ints);
			Assert.Equal(new uint[] { 10, 0, uint.MaxValue }, uints);
			Assert.Equal(new ushort[] { 10, 0, ushort.MaxValue }, ushorts);
			Assert.Equal(new byte[] { 10, 0, byte.MaxValue }, bytes);
		}
	}
}
