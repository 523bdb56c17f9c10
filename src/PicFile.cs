/*
 * Holds a list of sprites, each with X, Y, a black value, encoded image bytes and a decoded
 * Bitmap, and moves them to and from a packed file: a count, one end offset per entry, then each
 * entry's three ints and its bytes. Every stored int and byte goes through Encryption.Thicken
 * before writing and Encryption.Crack after reading. Open or Create must run first, since the save
 * methods need pic sized to count. After writing, the save methods apply Crack to the same fields,
 * the step Open uses on read. Output exports the Bitmaps as numbered PNGs.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace KGEDIT
{
	public class PicFile
	{
		public int count = 0;
		/// <summary>
		/// End offset of each entry, counted from the start of the file, as Open reads them.
		/// </summary>
		public int[] address;
		public NewPic[] pic;

		public void Save(string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);
			bw.Write(count);

			address = new int[count];

			for (int i = 0; i < count; i++)
			{
				Encryption.Thicken(ref pic[i].X);
				Encryption.Thicken(ref pic[i].Y);
				Encryption.Thicken(ref pic[i].black);
				for (int j = 0; j < pic[i].Data.Length; j++)
				{
					Encryption.Thicken(ref pic[i].Data[j]);
				}
			}

			for (int i = 0; i < count; i++)
			{
				if (i == 0)
				{
					// Entry 0 ends after the count, the count offsets, 12 bytes of X, Y and black,
					// and its data; with count 2 and data of 100 and 50 bytes the offsets are 124
					// and 186, the file length.
					address[i] = pic[i].Data.Length + (1 + count) * 4 + 12;
				}
				else
				{
					address[i] = pic[i].Data.Length + address[i - 1] + 12;
				}
			}

			for (int i = 0; i < count; i++)
			{
				Encryption.Thicken(ref address[i]);
				bw.Write(address[i]);
			}

			for (int i = 0; i < count; i++)
			{
				bw.Write(pic[i].X);
				bw.Write(pic[i].Y);
				bw.Write(pic[i].black);
				bw.Write(pic[i].Data);
			}
			bw.Close();
			fs.Close();

			for (int i = 0; i < count; i++)
			{
				Encryption.Crack(ref address[i]);
				Encryption.Crack(ref pic[i].X);
				Encryption.Crack(ref pic[i].Y);
				Encryption.Crack(ref pic[i].black);
				for (int j = 0; j < pic[i].Data.Length; j++)
				{
					Encryption.Crack(ref pic[i].Data[j]);
				}
			}
		}

		/// <summary>
		/// address must already hold count entries, from Create or Open. Data is replaced with the
		/// image re-encoded in mode, before the offsets are computed from its length.
		/// </summary>
		public void SaveWithImage(string filename, ImageFormat mode)
		{
			FileStream fs = new FileStream(filename, FileMode.Create);
			BinaryWriter bw = new BinaryWriter(fs);
			bw.Write(count);

			for (int i = 0; i < count; i++)
			{
				MemoryStream tms = new MemoryStream();
				pic[i].Pic.Save(tms, mode);
				pic[i].Data = tms.ToArray();
				if (i == 0)
				{
					address[i] = pic[i].Data.Length + (1 + count) * 4 + 12;
				}
				else
				{
					address[i] = pic[i].Data.Length + address[i - 1] + 12;
				}
			}

			for (int i = 0; i < count; i++)
			{
				Encryption.Thicken(ref address[i]);
				bw.Write(address[i]);
			}

			for (int i = 0; i < count; i++)
			{
				Encryption.Thicken(ref pic[i].X);
				Encryption.Thicken(ref pic[i].Y);
				Encryption.Thicken(ref pic[i].black);
				for (int j = 0; j < pic[i].Data.Length; j++)
				{
					Encryption.Thicken(ref pic[i].Data[j]);
				}
				bw.Write(pic[i].X);
				bw.Write(pic[i].Y);
				bw.Write(pic[i].black);
				bw.Write(pic[i].Data);
			}
			bw.Close();
			fs.Close();

			for (int i = 0; i < count; i++)
			{
				Encryption.Crack(ref address[i]);
				Encryption.Crack(ref pic[i].X);
				Encryption.Crack(ref pic[i].Y);
				Encryption.Crack(ref pic[i].black);
				for (int j = 0; j < pic[i].Data.Length; j++)
				{
					Encryption.Crack(ref pic[i].Data[j]);
				}
			}
		}

		public void Open(string filename)
		{
			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			count = br.ReadInt32();
			address = new int[count];
			pic = new NewPic[count];
			int[] size = new int[count];

			for (int i = 0; i < count; i++)
			{
				address[i] = br.ReadInt32();
				Encryption.Crack(ref address[i]);
				//中间图片地址信息
				if (i == 0)
				{
					// The first entry starts after the count and the offsets, so an offset of 124
					// with count 2 gives 112 bytes, of which the last 100, after X, Y and black,
					// are data.
					size[i] = address[i] - (count + 1) * 4;
				}
				else
				{
					size[i] = address[i] - address[i - 1];
				}
			}

			for (int i = 0; i < count; i++)
			{
				pic[i] = new NewPic();
				pic[i].X = br.ReadInt32();
				pic[i].Y = br.ReadInt32();
				pic[i].black = br.ReadInt32();
				pic[i].Data = br.ReadBytes(size[i] - 12);
				Encryption.Crack(ref pic[i].X);
				Encryption.Crack(ref pic[i].Y);
				Encryption.Crack(ref pic[i].black);
				for (int j = 0; j < pic[i].Data.Length; j++)
				{
					Encryption.Crack(ref pic[i].Data[j]);
				}
				MemoryStream ms = new MemoryStream(pic[i].Data);
				// Data must decode as an image that Bitmap can read, or the constructor throws.
				pic[i].Pic = new Bitmap(ms);
			}

			br.Close();
			fs.Close();
		}

		public void Create(int pcount)
		{
			count = pcount;
			address = new int[count];
			pic = new NewPic[count];
		}

		public void CreateFromPicFile(int pcount, PicFile pf)
		{
			int[] tempaddress;
			NewPic[] temppic;

			tempaddress = new int[pcount];
			temppic = new NewPic[pcount];

			// Copies the first min(pcount, pf.count) entries into fresh Data arrays and decodes
			// new Bitmaps from them, so no Bitmap is shared with pf; when pcount is larger, the
			// extra entries keep their default value and get no Bitmap.
			for (int i = 0; i < (pcount > pf.count ? pf.count : pcount); i++)
			{
				tempaddress[i] = pf.address[i];
				temppic[i].X = pf.pic[i].X;
				temppic[i].Y = pf.pic[i].Y;
				temppic[i].black = pf.pic[i].black;
				temppic[i].Data = new byte[pf.pic[i].Data.Length];
				pf.pic[i].Data.CopyTo(temppic[i].Data, 0);
			}

			address = tempaddress;
			pic = temppic;

			for (int i = 0; i < (pcount > pf.count ? pf.count : pcount); i++)
			{
				MemoryStream ms = new MemoryStream(pic[i].Data);
				pic[i].Pic = new Bitmap(ms);
			}

			count = pcount;
			System.GC.Collect();
		}


		/// <summary>
		/// Releases every non-null Bitmap; the entries and their Data stay in place.
		/// </summary>
		public void Dispose()
		{
			for (int i = 0; i < count; i++)
			{
				if (pic[i].Pic != null)
				{
					pic[i].Pic.Dispose();
				}
			}
			System.GC.Collect();
		}

		public void Output(string SelectedPath)
		{
			FileStream infoStream = new FileStream(Path.Combine(SelectedPath, "Info.txt"), FileMode.Create);
			StreamWriter writer = new StreamWriter(infoStream);
			infoStream.Position = 0;
			for (int i = 0; i < count; i++)
			{
				MemoryStream PngStream = new MemoryStream();

				// An image not in 32bpp ARGB is drawn onto a new ARGB bitmap and reloaded from
				// that bitmap's PNG bytes, and the old Pic is disposed and replaced.
				if (pic[i].Pic.PixelFormat != PixelFormat.Format32bppArgb)
				{
					Bitmap bmp = new Bitmap(pic[i].Pic.Width, pic[i].Pic.Height, PixelFormat.Format32bppArgb);
					Graphics g = Graphics.FromImage(bmp);
					g.DrawImage(pic[i].Pic, 0, 0);
					g.Dispose();
					pic[i].Pic.Dispose();
					bmp.Save(PngStream, ImageFormat.Png);
					bmp.Dispose();
					PngStream.Position = 0;
					// PngStream stays open, since GDI+ reads the bitmap from it for its lifetime.
					pic[i].Pic = new Bitmap(PngStream);
				}

				// Files are named by index with three digits, so entry 7 becomes 007.png, and line
				// i of Info.txt holds X,Y,black for entry i.
				pic[i].Pic.Save(Path.Combine(SelectedPath, i.ToString("000") + ".png"), ImageFormat.Png);

				writer.WriteLine(pic[i].X.ToString() + "," + pic[i].Y.ToString() + "," + pic[i].black.ToString());
			}

			writer.Close();
		}
	}
}
