/*
 * Decodes sprites from a data file and an index file of 4-byte end offsets, colours them with a
 * palette file, and exports them either as numbered PNGs with an Info.txt or as a packed sprite
 * file in the layout PicFile.Open reads. ReadFromFile loads the palette first, since GetBit needs
 * ColorByte while ReadFromFiles walks the index. Each entry keeps its raw bytes in Data and a
 * Bitmap in Pic, which GetBit builds from run-length rows through CreateBitmap. IsData becomes
 * true only after a full read and false again after Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace KGEDIT
{
	public class ReadGRP
	{
		public NewPic[] Img;
		public bool IsData = false;
		private string paletteName;
		private int[] IndexData;
		private byte[] ImageDatas;
		private byte[] ColorByte;
		private long Length;

		public ReadGRP(string grpname, string idxname, string col)
		{
			ReadFromFile(grpname, idxname, col);
		}

		public ReadGRP()
		{
		}

		public void ReadFromFile(string grpname, string idxname, string col)
		{
			//col更换为Pal
			paletteName = col;
			ColorByte = getPalette();
			// Length is the entry count, or 0 when either file fails to open.
			Length = ReadFromFiles(grpname, idxname);
		}

		private long ReadFromFiles(string grp, string idx)
		{
			FileStream fs;
			BinaryReader reader;

			try
			{
				fs = new FileStream(grp, FileMode.Open, FileAccess.Read);
				reader = new BinaryReader(fs);
			}
			catch
			{
				MessageBox.Show("打开文件" + grp + "失败");
				return 0;
			}

			FileStream fsidx;
			BinaryReader readerIDX;
			try
			{
				fsidx = new FileStream(idx, FileMode.Open, FileAccess.Read);
				readerIDX = new BinaryReader(fsidx);
			}
			catch
			{
				reader.Close();
				MessageBox.Show("打开文件" + idx + "失败");
				return 0;
			}

			// One entry for every 4 bytes of the index; up to 3 trailing bytes are ignored.
			Img = new NewPic[(fsidx.Length / 4)];

			long length = fsidx.Length / 4;

			ImageDatas = new byte[fs.Length];
			fs.Seek(0, SeekOrigin.Begin);
			reader.Read(ImageDatas, 0, (int)fs.Length);

			IndexData = new int[fsidx.Length / 4];

			for (int i = 0; i < fsidx.Length / 4; i++)
			{
				fsidx.Seek(i*4, SeekOrigin.Begin);
				IndexData[i] = readerIDX.ReadInt32();
				// GetBit(i) starts reading at IndexData[i - 1], which was filled on the previous
				// pass, so entries must be decoded in index order.
				GetBit(i);

				int offset = i == 0 ? 0 : IndexData[i - 1];
				// Offsets mark where entries end: with IndexData 40, 40, 90, entry 0 takes bytes 0
				// to 39, entry 1 is empty and gets null Data, and entry 2 takes 50 bytes.
				int size = IndexData[i] - offset;

				if (size > 0)
				{
					Img[i].Data = new byte[size];
					for (int j = 0; j < size; j++)
					{
						Img[i].Data[j] = ImageDatas[j + offset];
					}
				}
				else
				{
					Img[i].Data = null;
				}
			}

			fsidx.Close();
			readerIDX.Close();
			reader.Close();
			fs.Close();

			IsData = true;
			return length;
		}


		public void Dispose()
		{
			for (int i = 0; i < Img.Length; i++)
			{
				if (Img[i].Pic != null)
				{
					Img[i].Pic.Dispose();
				}
			}

			IsData = false;
			GC.Collect();
		}

		private byte[] getPalette()
		{
			byte[] colorByte;
			FileStream fsmap = new FileStream(paletteName, FileMode.Open, FileAccess.Read);

			colorByte = new byte[1024];
			fsmap.Seek(0, SeekOrigin.Begin);

			// Reads 255 three-byte colours; each byte is multiplied by 4 and cut to a byte (63
			// gives 252, 64 gives 0), and they are stored as B, G, R, 0, reversing the file's
			// order.
			for (int i = 0; i < 255; i++)
			{
				byte[] temp = new byte[3];
				fsmap.Read(temp, 0, 3);
				colorByte[i * 4 + 0] = (byte)(temp[2] * 4);
				colorByte[i * 4 + 1] = (byte)(temp[1] * 4);
				colorByte[i * 4 + 2] = (byte)(temp[0] * 4);
				colorByte[i * 4 + 3] = 0;
			}

			// Entry 255 becomes 121, 121, 121; every other entry is a multiple of 4, so no other
			// colour can equal it, and MakeTransparent in GetBit clears only pixels using that
			// entry.
			colorByte[1023] = 0;
			colorByte[1022] = 121;
			colorByte[1021] = 121;
			colorByte[1020] = 121;

			fsmap.Close();
			return colorByte;
		}

		private void GetBit(int Num)
		{
			try
			{
				int Offset = Num != 0 ? IndexData[Num - 1] : 0;
				byte rowLength;
				int highX = 0;
				int highY = 0;
				// The header holds width and height as 16-bit little-endian values, then X and Y
				// as signed 16-bit values: bytes 0xFE, 0xFF give 65534, and because the high byte
				// is over 127 the result becomes -2.
				int bigcol = ImageDatas[Offset++] + ImageDatas[Offset++] * 256;
				int bigrow = ImageDatas[Offset++] + ImageDatas[Offset++] * 256;

				Img[Num].X = ImageDatas[Offset++];
				highX = ImageDatas[Offset++];
				if (highX > 127)
				{
					Img[Num].X = (short)(-(65536 - (Img[Num].X + highX * 256)));
				}
				else
				{
					Img[Num].X = (short)(Img[Num].X + highX * 256);
				}


				Img[Num].Y = ImageDatas[Offset++];
				highY = ImageDatas[Offset++];
				if (highY > 127)
				{
					Img[Num].Y = (short)(-(65536 - (Img[Num].Y + highY * 256)));
				}
				else
				{
					Img[Num].Y = (short)(Img[Num].Y + highY * 256);
				}

				byte[] Data = new byte[bigrow * bigcol];
				for (int i = 0; i < bigrow * bigcol; i++)
				{
					// Every pixel starts at index 255, the transparent entry; drawn pixels with
					// index 255 are moved to 239 so that they stay visible.
					Data[i] = 255;
				}

				for (int row = 0; row < bigrow; row++)
				{
					// Each row begins with the number of bytes that follow it; 0 means an empty
					// row.
					rowLength = ImageDatas[Offset++];
					// 判断行位置
					if (rowLength != 0)
					{
						byte col = 0;
						byte first = 0;
						byte count = 0;
						col = 0;
						// 循环行上所有块
						while (col < rowLength)
						{
							// The bytes alternate between a skip count added to the x position and
							// a run length followed by that many indices; for rowLength 5, the
							// bytes 2, 2, a, b, 0 put a and b at x 2 and 3, and the final skip
							// ends the row.
							byte skip = ImageDatas[Offset++];
							first += skip;
							col = (byte)(col + 1);
							if (col != rowLength)
							{
								count = ImageDatas[Offset++];
								col = (byte)(col + 1);
								for (int i = 0; i < count; i++)
								{
									byte index = ImageDatas[Offset++];
									if (index == 255)
									{
										index = 239;
									}
									Data[first + row * bigcol] = index;
									first++;
									col = (byte)(col + 1);
								}
							}
						}
					}
				}


				Bitmap tb = CreateBitmap(ColorByte, Data, bigcol, bigrow);
				tb.MakeTransparent(Color.FromArgb(121, 121, 121));
				Img[Num].Pic = tb;
			}
			catch
			{

				// Any failure, such as reading past the data, leaves the entry with no Bitmap and
				// with X and Y at 0.
				Img[Num].Pic = null;
				Img[Num].X = 0;
				Img[Num].Y = 0;
			}
		}

		private static Bitmap CreateBitmap(byte[] col, byte[] originalImageData, int originalWidth, int originalHeight)
		{
			// A blank 8bpp bitmap is saved as BMP to get a valid header and palette, which are
			// then overwritten in the stream before the image is decoded again.
			Bitmap resultBitmap = new Bitmap(originalWidth, originalHeight, PixelFormat.Format8bppIndexed);
			MemoryStream resultStream = new MemoryStream();

			resultBitmap.Save(resultStream, ImageFormat.Bmp);
			resultBitmap.Dispose();
			resultStream.Flush();

			// Each row is padded to a multiple of 4 bytes: width 10 gives a stride of 12 and a
			// lineOffset of 2.
			int lineOffset = ((originalWidth * 8 + 31) / 32 * 4 - originalWidth); //每行偏移
			int dataSize = ((originalWidth * 8 + 31) / 32 * 4) * originalHeight; //数据大小


			// Bytes 10 to 13 of a BMP hold the pixel data offset; the palette follows the 14-byte
			// file header and the 40-byte info header, and with 256 entries it ends at 1078,
			// taking all 1024 bytes of col.
			int pixelDataOffset = ReadData(resultStream, 10, 4);
			int paletteBegin = 14 + 40;
			for (int i = paletteBegin; i < pixelDataOffset; i = i + 4)
			{
				byte[] temp2 = new byte[4];
				temp2[0] = col[i - paletteBegin];
				temp2[1] = col[i - paletteBegin + 1];
				temp2[2] = col[i - paletteBegin + 2];
				temp2[3] = col[i - paletteBegin + 3];

				resultStream.Position = i;
				resultStream.Write(temp2, 0, 4);
			}
			byte[] newImageData = new byte[dataSize];
			int newWidth = originalWidth + lineOffset;
			// BMP stores rows bottom-up, so source row heightPos goes to row height - 1 -
			// heightPos.
			for (int heightPos = originalHeight - 1; heightPos >= 0; heightPos--)
			{
				int newHeightPos = originalHeight - heightPos - 1;
				for (int widthPos = 0; widthPos < originalWidth; widthPos++)
				{
					newImageData[newHeightPos * newWidth + widthPos] = originalImageData[heightPos * originalWidth + widthPos];
				}
			}

			resultStream.Position = pixelDataOffset;
			resultStream.Write(newImageData, 0, dataSize);
			resultStream.Flush();
			resultBitmap = new Bitmap(resultStream);
			return resultBitmap;
		}

		/// <summary>
		/// Needs length of at least 4, since BitConverter.ToInt32 reads four bytes from tempData.
		/// </summary>
		private static int ReadData(MemoryStream curStream, int startPosition, int length)
		{
			int result = -1;
			byte[] tempData = new byte[length];

			curStream.Position = startPosition;
			curStream.Read(tempData, 0, length);

			result = BitConverter.ToInt32(tempData, 0);

			return result;
		}

		/// <summary>
		/// Writes the first length bytes of value in BitConverter's byte order.
		/// </summary>
		private static void WriteData(MemoryStream curStream, int startPosition, int length, int value)
		{
			curStream.Position = startPosition;
			curStream.Write(BitConverter.GetBytes(value), 0, length);
		}

		public void Output(string SelectedPath)
		{
			FileStream infoStream = new FileStream(Path.Combine(SelectedPath, "Info.txt"), FileMode.Create);
			StreamWriter writer = new StreamWriter(infoStream);
			infoStream.Position = 0;
			for (int i = 0; i < Img.Length; i++)
			{
				MemoryStream PngStream = new MemoryStream();

				// A missing Bitmap becomes a 1x1 image, so every index still gets a PNG and a line
				// in Info.txt.
				if (Img[i].Pic == null)
				{
					Img[i].Pic = new Bitmap(1, 1);
				}

				if (Img[i].Pic.PixelFormat != PixelFormat.Format32bppArgb)
				{
					Bitmap bmp = new Bitmap(Img[i].Pic.Width, Img[i].Pic.Height, PixelFormat.Format32bppArgb);
					Graphics g = Graphics.FromImage(bmp);
					g.DrawImage(Img[i].Pic, 0, 0);
					g.Dispose();
					Img[i].Pic.Dispose();
					bmp.Save(PngStream, ImageFormat.Png);
					bmp.Dispose();
					PngStream.Position = 0;
					// PngStream stays open, since GDI+ reads the bitmap from it for its lifetime.
					Img[i].Pic = new Bitmap(PngStream);
				}

				Img[i].Pic.Save(Path.Combine(SelectedPath, i.ToString("000") + ".png"), ImageFormat.Png);

				writer.WriteLine(Img[i].X.ToString() + "," + Img[i].Y.ToString() + "," + Img[i].black.ToString());
			}

			writer.Close();
		}

		/// <summary>
		/// The layout is count, then count end offsets, then X, Y, black and PNG bytes for each
		/// entry, none for a sprite that failed to decode. Ints are XORed with xorStatic and rotated
		/// left by 3. Bytes are XORed with 75 and rotated left by 3.
		/// </summary>
		public void SaveToPic(string filename)
		{
			int l = Img.Length;
			int[] add = new int[l];

			const ushort shiftNum = Encryption.ShiftNum;

			const uint xorStatic = Encryption.Key;

			FileStream f = new FileStream(filename, FileMode.Create);
			BinaryWriter b = new BinaryWriter(f);
			b.Write(l);

			for (int i = 0; i < l; i++)
			{
				Img[i].X = (int)(Img[i].X ^ xorStatic);
				Img[i].X = (int)BitCalculating.RoL((uint)Img[i].X, shiftNum);
				Img[i].Y = (int)(Img[i].Y ^ xorStatic);
				Img[i].Y = (int)BitCalculating.RoL((uint)Img[i].Y, shiftNum);
				Img[i].black = (int)(Img[i].black ^ xorStatic);
				Img[i].black = (int)BitCalculating.RoL((uint)Img[i].black, shiftNum);
				if (Img[i].Pic != null)
				{
					MemoryStream tms = new MemoryStream();
					Img[i].Pic.Save(tms, ImageFormat.Png);
					Img[i].Data = tms.ToArray();
					tms.Close();
					for (int j = 0; j < Img[i].Data.Length; j++)
					{
						Img[i].Data[j] = (byte)(Img[i].Data[j] ^ Encryption.ByteKey);
						Img[i].Data[j] = BitCalculating.RoL(Img[i].Data[j], shiftNum);
					}
				}
			}

			for (int i = 0; i < l; i++)
			{
				// An entry without a Bitmap takes only its 12 header bytes: for 3 entries with
				// PNGs of 100 bytes, none and 50 bytes, the offsets are 128, 140 and 202.
				if (i == 0)
				{
					if (Img[i].Pic != null)
					{
						add[i] = Img[i].Data.Length + (1 + l) * 4 + 12;
					}
					else
					{
						add[i] = (1 + l) * 4 + 12;
					}
				}
				else
				{
					if (Img[i].Pic != null)
					{
						add[i] = Img[i].Data.Length + add[i - 1] + 12;
					}
					else
					{
						add[i] = add[i - 1] + 12;
					}
				}
			}

			for (int i = 0; i < l; i++)
			{
				add[i] = (int)(add[i] ^ xorStatic);
				add[i] = (int)BitCalculating.RoL((uint)add[i], shiftNum);
				b.Write(add[i]);
			}

			for (int i = 0; i < l; i++)
			{
				b.Write(Img[i].X);
				b.Write(Img[i].Y);
				b.Write(Img[i].black);
				if (Img[i].Pic != null)
				{
					b.Write(Img[i].Data);
				}
			}
			b.Close();
			f.Close();

			// The encoding is undone in reverse order, rotating right and then XORing, so X, Y,
			// black and Data hold their plain values again; Data now holds PNG bytes rather than
			// the raw bytes read from the file.
			for (int i = 0; i < l; i++)
			{
				add[i] = (int)BitCalculating.RoR((uint)add[i], shiftNum);
				add[i] = (int)(add[i] ^ xorStatic);
				Img[i].X = (int)BitCalculating.RoR((uint)Img[i].X, shiftNum);
				Img[i].X = (int)(Img[i].X ^ xorStatic);
				Img[i].Y = (int)BitCalculating.RoR((uint)Img[i].Y, shiftNum);
				Img[i].Y = (int)(Img[i].Y ^ xorStatic);
				Img[i].black = (int)BitCalculating.RoR((uint)Img[i].black, shiftNum);
				Img[i].black = (int)(Img[i].black ^ xorStatic);
				if (Img[i].Pic != null)
				{
					for (int j = 0; j < Img[i].Data.Length; j++)
					{
						Img[i].Data[j] = BitCalculating.RoR(Img[i].Data[j], shiftNum);
						Img[i].Data[j] = (byte)(Img[i].Data[j] ^ Encryption.ByteKey);
					}
				}
			}
		}
	}
}
