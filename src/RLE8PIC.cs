/*
 * Encodes bitmap regions as row-by-row run-length images and appends them to a pair of streams.
 * grp receives each image's header and rows, and idx receives one Int32 per image holding the
 * running end offset in grp. MatchColor maps pixels to a 256-entry palette for the 8-bit format,
 * with -1 marking transparent pixels, and MatchColor32 packs ARGB for the 32-bit format. Each
 * writer reads the last idx entry and adds the new image's size, so both streams must start empty
 * and grow together. PIC slices a sprite sheet into equal frames using sizes from a small binary
 * header.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


namespace KGEDIT
{
    public class RLE8PIC
    {
        /// <summary>
        /// Header written before each 8-bit image: four Int16 values, 8 bytes in all, stored
        /// little-endian by BinaryWriter.
        /// </summary>
        public struct RLEPic
        {
            public Int16 Width;
            public Int16 Height;
            public Int16 X;
            public Int16 Y;

        }

        /// <summary>
        /// Header for the 32-bit format, with the same four fields as Int32 values for 16 bytes.
        /// </summary>
        public struct RLE32Pic
        {
            public Int32 Width;
            public Int32 Height;
            public Int32 X; //12字节
            public Int32 Y; //16字节
        }

        /// <summary>
        /// Returns palette indices column-major, as result[column][row], for the WW by HH region at
        /// (x, y); the region must lie inside the bitmap or GetPixel throws. A pixel becomes -1
        /// when it equals MASKCOLOR or is not fully opaque. mcolor_RGB needs 256 entries, each
        /// holding R, G and B at indices 0 to 2.
        /// </summary>
        private static short[][] MatchColor(Bitmap pic, int x, int y, int WW, int HH, byte[][] mcolor_RGB, Color MASKCOLOR)
        {
            int col, row, k, red, green, blue;
            double lum, cb, cr;
            short[][] result = new short[WW][];
            double[] palLum = new double[256];
            double[] palCb = new double[256];
            double[] palCr = new double[256];
            int[] palR = new int[256];
            int[] palG = new int[256];
            int[] palB = new int[256];
            int best = 0;
            // Palette colours are converted once to luma and two chroma values with the same
            // coefficients used for pixels below, so each pixel only runs the distance loop.
            for (col = 0; col < 256; col++)
            {
                palR[col] = mcolor_RGB[col][0];
                palG[col] = mcolor_RGB[col][1];
                palB[col] = mcolor_RGB[col][2];
                palLum[col] = 0.299 * palR[col] + 0.587 * palG[col] + 0.114 * palB[col];
                palCb[col] = -0.1687 * palR[col] - 0.3313 * palG[col] + 0.5 * palB[col] + 128;
                palCr[col] = 0.5 * palR[col] - 0.4187 * palG[col] - 0.0813 * palB[col] + 128;
            }
            for (col = 0; col < WW; col++)
            {
                result[col] = new short[HH];
                for (row = 0; row < HH; row++)
                {
                    if (pic.GetPixel(x + col, y + row) != MASKCOLOR)
                    {
                        double minDist = 100000, dist;
                        Color pixel = pic.GetPixel(x + col, y + row);
                        if (pixel.A == 255)
                        {
                            red = pixel.R;
                            green = pixel.G; blue = pixel.B;
                            // Example: pure white (255, 255, 255) gives lum 255 and cb = cr = 128,
                            // because each chroma row of coefficients sums to zero.
                            lum = 0.299 * red + 0.587 * green + 0.114 * blue;
                            cb = -0.1687 * red - 0.3313 * green + 0.5 * blue + 128;
                            cr = 0.5 * red - 0.4187 * green - 0.0813 * blue + 128;
                            for (k = 0; k < 256; k++)
                            {
                                // Luma differences weigh twice as much as chroma differences.
                                // Because the test is strictly less than, a tie keeps the earlier
                                // palette index.
                                dist = 2 * (lum - palLum[k]) * (lum - palLum[k]) + (cb - palCb[k]) * (cb - palCb[k]) + (cr - palCr[k]) * (cr - palCr[k]);
                                if (dist < minDist) { minDist = dist; best = k; }

                            }
                            result[col][row] = (short)best;
                        }
                        else result[col][row] = -1;
                    }
                    else result[col][row] = -1;
                }
            }
            return result;
        }

        /// <summary>
        /// Encodes one region, appends it to grp and then appends a new cumulative offset to idx.
        /// Each row is stored as a length byte followed by segments, each made of a skip count, a
        /// run count and that many palette indices.
        /// </summary>
        public static void PIC2RLE(Bitmap pic, int x, int y, int WW, int HH, int x1, int y1, byte[][] mcolor_RGB, Color MASKCOLOR, BinaryWriter grp, BinaryWriter idx)
        {
            int blank = 0;
            int count = 0;
            int len = 0;
            short[][] Data = MatchColor(pic, x, y, WW, HH, mcolor_RGB, MASKCOLOR);
            byte[] b, d;
            byte[][] id = new byte[HH][];
            int tmpsize = 0;
            RLEPic l;
            l.Width = (short)WW;
            l.Height = (short)HH;
            l.X = (short)x1;
            l.Y = (short)y1;
            for (int n = 0; n < HH; n++)
            {
                b = new byte[WW * 2];
                d = new byte[WW];
                len = 0;
                // Example with WW = 6 and a row of mask, mask, 5, 7, mask, mask: the first segment
                // is skip 2, run 2, then indices 5 and 7. The two trailing masked pixels reach the
                // end and emit nothing, so the row is stored as 4, 2, 2, 5, 7. A fully masked row
                // becomes the single byte 0.
                for (int m = 0; m < WW;)
                {
                    blank = 0; count = 0;
                    while (Data[m][n] == -1)
                    {
                        blank++; m++;
                        if (m == WW) break;
                    }
                    // Transparent pixels at the end of a row are dropped instead of becoming a
                    // final segment.
                    if (m == WW) break;
                    b[len++] = (byte)blank;
                    while (Data[m][n] != -1)
                    {
                        d[count++] = (byte)Data[m++][n];
                        if (m == WW) break;
                    }
                    b[len++] = (byte)count;
                    for (int j = 0; j < count; j++)
                    {
                        b[len++] = d[j];
                    }
                }
                id[n] = new byte[len + 1];
                id[n][0] = (byte)len;
                for (int j = 0; j < len; j++) id[n][j + 1] = b[j];
                tmpsize += len + 1;
            }
            // Seeking to the end of grp means each image is appended and earlier ones stay in
            // place.
            int lenG = (int)grp.BaseStream.Length;
            int lenI = (int)idx.BaseStream.Length;
            // This reader shares idx's stream, so disposing it would close that stream as well.
            BinaryReader reader = new BinaryReader(idx.BaseStream);
            grp.BaseStream.Seek(lenG, SeekOrigin.Begin);

            grp.Write(l.Width);
            grp.Write(l.Height);
            grp.Write(l.X);
            grp.Write(l.Y);
            for (int m = 0; m < HH; m++)
            {
                grp.Write(id[m], 0, id[m].Length);
            }
            int totalsize = 0;
            if (lenI > 0)
            {
                // Reading the last Int32 leaves the position at the end of idx, so the Write below
                // appends instead of overwriting. With an empty idx the running total starts at 0.
                idx.BaseStream.Seek(lenI - 4, SeekOrigin.Begin);
                totalsize = reader.ReadInt32();
            }
            // The added size is the row bytes, each row counting its length byte, plus the 8-byte
            // header. The result is the offset in grp just past this image, provided grp and idx
            // were filled together.
            totalsize += tmpsize + 8;
            idx.Write(totalsize);


        }

        /// <summary>
        /// With converse set, each row is read from the rightmost column back to the leftmost,
        /// which mirrors the image horizontally; the header still stores x1 and y1 unchanged.
        /// Without it, the call defers to the overload above.
        /// </summary>
        public static void PIC2RLE(Bitmap pic, int x, int y, int WW, int HH, int x1, int y1, byte[][] mcolor_RGB, Color MASKCOLOR, BinaryWriter grp, BinaryWriter idx, bool converse)
        {

            if (!converse)
            {
                PIC2RLE(pic, x, y, WW, HH, x1, y1, mcolor_RGB, MASKCOLOR, grp, idx);
                return;
            }
            int blank = 0;
            int count = 0;
            int len = 0;
            short[][] Data = MatchColor(pic, x, y, WW, HH, mcolor_RGB, MASKCOLOR);
            byte[] b, d;
            byte[][] id = new byte[HH][];
            int tmpsize = 0;
            RLEPic l;
            l.Width = (short)WW;
            l.Height = (short)HH;
            l.X = (short)x1;
            l.Y = (short)y1;
            for (int n = 0; n < HH; n++)
            {
                b = new byte[WW * 2];
                d = new byte[WW];
                len = 0;
                for (int m = 0; m < WW;)
                {
                    blank = 0; count = 0;
                    // m counts the pixels consumed, and WW - m - 1 turns that count into a column,
                    // so m = 0 reads the last column.
                    while (Data[WW - m - 1][n] == -1)
                    {
                        blank++; m++;
                        if (m == WW) break;
                    }
                    if (m == WW) break;
                    b[len++] = (byte)blank;
                    while (Data[WW - m - 1][n] != -1)
                    {
                        d[count++] = (byte)Data[WW - 1 - m++][n];
                        if (m == WW) break;
                    }
                    b[len++] = (byte)count;
                    for (int j = 0; j < count; j++)
                    {
                        b[len++] = d[j];
                    }
                }
                id[n] = new byte[len + 1];
                id[n][0] = (byte)len;
                for (int j = 0; j < len; j++) id[n][j + 1] = b[j];
                tmpsize += len + 1;
            }
            int lenG = (int)grp.BaseStream.Length;
            int lenI = (int)idx.BaseStream.Length;
            BinaryReader reader = new BinaryReader(idx.BaseStream);
            grp.BaseStream.Seek(lenG, SeekOrigin.Begin);

            grp.Write(l.Width);
            grp.Write(l.Height);
            grp.Write(l.X);
            grp.Write(l.Y);
            for (int m = 0; m < HH; m++)
            {
                grp.Write(id[m], 0, id[m].Length);
            }
            int totalsize = 0;
            if (lenI > 0)
            {
                idx.BaseStream.Seek(lenI - 4, SeekOrigin.Begin);
                totalsize = reader.ReadInt32();
            }
            totalsize += tmpsize + 8;
            idx.Write(totalsize);
        }

        /// <summary>
        /// Builds the same 8-bit encoding as PIC2RLE but returns it as one array instead of writing
        /// to streams. The array holds an 8-byte header, with each Int16 split low byte first,
        /// followed by the rows in order. Its length is 8 plus, for every row, that row's length
        /// plus one.
        /// </summary>
        public static Byte[] GetPicByte(Bitmap pic, int x, int y, int WW, int HH, int x1, int y1, byte[][] mcolor_RGB, Color MASKCOLOR)
        {
            Byte[] data;
            int blank = 0;
            int count = 0;
            int len = 0;
            short[][] Data = MatchColor(pic, x, y, WW, HH, mcolor_RGB, MASKCOLOR);
            byte[] b, d;
            byte[][] id = new byte[HH][];
            int tmpsize = 0;
            RLEPic l;
            l.Width = (short)WW;
            l.Height = (short)HH;
            l.X = (short)x1;
            l.Y = (short)y1;
            for (int n = 0; n < HH; n++)
            {
                b = new byte[WW * 2];
                d = new byte[WW];
                len = 0;
                for (int m = 0; m < WW;)
                {
                    blank = 0; count = 0;
                    while (Data[m][n] == -1)
                    {
                        blank++; m++;
                        if (m == WW) break;
                    }
                    if (m == WW) break;
                    b[len++] = (byte)blank;
                    while (Data[m][n] != -1)
                    {
                        d[count++] = (byte)Data[m++][n];
                        if (m == WW) break;
                    }
                    b[len++] = (byte)count;
                    for (int j = 0; j < count; j++)
                    {
                        b[len++] = d[j];
                    }
                }
                id[n] = new byte[len + 1];
                id[n][0] = (byte)len;
                for (int j = 0; j < len; j++) id[n][j + 1] = b[j];
                tmpsize += len + 1;
            }
            int size = 0;
            for (int i = 0; i < HH; i++) size += id[i].Length;
            data = new byte[size + 8];
            data[0] = (byte)(l.Width & 0xff);
            data[1] = (byte)((l.Width >> 8) & 0xff);
            data[2] = (byte)(l.Height & 0xff);
            data[3] = (byte)((l.Height >> 8) & 0xff);

            data[4] = (byte)(l.X & 0xff);
            data[5] = (byte)((l.X >> 8) & 0xff);
            data[6] = (byte)(l.Y & 0xff);
            data[7] = (byte)((l.Y >> 8) & 0xff);

            size = 0;
            for (int n = 0; n < HH; n++)
            {
                id[n].CopyTo(data, size + 8);
                size += id[n].Length;
            }
            return data;
        }


        /// <summary>
        /// Packs each pixel of the region as 0xAARRGGBB into a column-major array, with no palette
        /// or mask; transparency is decided later from the alpha byte.
        /// </summary>
        private static uint[][] MatchColor32(Bitmap pic, int x, int y, int WW, int HH)
        {
            int col, row, alpha, red, green, blue;
            uint[][] tempresult = new uint[WW][];

            for (col = 0; col < WW; col++)
            {
                tempresult[col] = new uint[HH];
                for (row = 0; row < HH; row++)
                {

                    alpha = pic.GetPixel(x + col, y + row).A;
                    red = pic.GetPixel(x + col, y + row).R;
                    green = pic.GetPixel(x + col, y + row).G;
                    blue = pic.GetPixel(x + col, y + row).B;
                    tempresult[col][row] = (uint)((alpha << 24) | (red << 16) | (green << 8) | blue);



                }
            }
            return tempresult;
        }

        /// <summary>
        /// Encodes the whole bitmap in the 32-bit format and appends it to grp: an Int32 header,
        /// then for each row a uint count followed by segments of skip count, run count and ARGB
        /// values, all stored as uints. A pixel is skipped only when its alpha is 0, so partly
        /// transparent pixels are kept, unlike in the 8-bit path. A null bitmap writes nothing to
        /// grp but still appends an idx entry equal to the previous total.
        /// </summary>
        public static void PIC2RLE32(Bitmap pic, int x1, int y1, BinaryWriter grp, BinaryWriter idx)
        {
            int startX = 0;
            int startY = 0;
            int totalLen = 0;
            if (pic != null)
            {
                int WW = pic.Width;
                int HH = pic.Height;
                uint blank;
                uint count;
                int tempsize;

                tempsize = 0;
                uint[][] Data = MatchColor32(pic, startX, startY, WW, HH);
                uint[][] resultpic = new uint[HH][];
                uint[] b, d;


                RLE32Pic l;
                l.Width = WW;
                l.Height = HH;
                l.X = x1;
                l.Y = y1;
                for (int n = 0; n < HH; n++)
                {
                    // A segment costs two uints plus one per opaque pixel, so a row never needs
                    // more than three uints per pixel; a lone opaque pixel costs exactly three.
                    b = new uint[WW * 3];
                    d = new uint[WW];
                    tempsize = 0;
                    for (int m = 0; m < WW;)
                    {
                        blank = 0;
                        count = 0;


                        while ((Data[m][n] & 0xFF000000) == 0)
                        {
                            blank++;
                            m++;
                            if (m == WW) break;
                        }
                        if (m == WW) break;
                        b[tempsize++] = blank;
                        while ((Data[m][n] & 0xFF000000) != 0)
                        {
                            d[count++] = Data[m++][n];
                            if (m == WW) break;
                        }

                        b[tempsize++] = count;

                        for (int j = 0; j < count; j++)
                        {
                            b[tempsize++] = d[j];
                        }
                    }
                    resultpic[n] = new uint[tempsize + 1];
                    resultpic[n][0] = (uint)tempsize;
                    for (int j = 0; j < tempsize; j++) resultpic[n][j + 1] = b[j];
                    // Example: a 2 by 1 bitmap with both pixels opaque stores its row as 4, 0, 2,
                    // c1, c2, so totalLen grows by 5 and idx grows by 5 * 4 + 16 = 36 bytes.
                    totalLen = totalLen + tempsize + 1;
                }
                int lenG = (int)grp.BaseStream.Length;
                grp.BaseStream.Seek(lenG, SeekOrigin.Begin);

                grp.Write(l.Width);
                grp.Write(l.Height);
                grp.Write(l.X);
                grp.Write(l.Y);
                for (int m = 0; m < HH; m++)
                {
                    for (int j = 0; j < resultpic[m].Length; j++)
                        grp.Write(resultpic[m][j]);
                }
            }
            int totalsize = 0;
            int lenI = (int)idx.BaseStream.Length;
            BinaryReader reader = new BinaryReader(idx.BaseStream);
            if (lenI > 0)
            {
                idx.BaseStream.Seek(lenI - 4, SeekOrigin.Begin);
                totalsize = reader.ReadInt32();
            }
            // totalLen counts uints, hence * 4. The 16 is the Int32 header, written only for a bitmap.
            totalsize += totalLen * 4 + (pic != null ? 16 : 0);
            idx.Write(totalsize);
        }

        /// <summary>
        /// Writes frames that are already encoded. grp gets each frame's Data back to back, and
        /// after every frame idx gets grp's current length, so idx entry i is the end offset of
        /// frame i. A frame with null Data adds no bytes and repeats the previous offset.
        /// FileMode.Create truncates both files first.
        /// </summary>
        public static void SaveRLEFile(ReadGRP pic, string grpname, string idxname)
        {
            FileStream grp = new FileStream(grpname, FileMode.Create);
            FileStream idx = new FileStream(idxname, FileMode.Create);
            BinaryWriter writer_grp = new BinaryWriter(grp);
            BinaryWriter writer_idx = new BinaryWriter(idx);
            grp.Position = 0;
            idx.Position = 0;
            for (int i = 0; i < pic.Img.Length; i++)
            {
                if (pic.Img[i].Data != null) writer_grp.Write(pic.Img[i].Data);
                writer_idx.Write((Int32)grp.Length);
            }
            // Closing each writer also closes its underlying stream, so the Dispose calls that
            // follow find the streams already closed.
            writer_grp.Close();
            writer_idx.Close();
            idx.Dispose();
            grp.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Re-encodes every frame with PIC2RLE32 into freshly truncated files. Because idx starts
        /// empty, the cumulative offsets count from 0.
        /// </summary>
        public static void SavePicToRLE32(PicFile pic, string grpname, string idxname)
        {
            FileStream grp = new FileStream(grpname, FileMode.Create);
            FileStream idx = new FileStream(idxname, FileMode.Create);
            BinaryWriter writer_grp = new BinaryWriter(grp);
            BinaryWriter writer_idx = new BinaryWriter(idx);
            grp.Position = 0;
            idx.Position = 0;
            for (int i = 0; i < pic.pic.Length; i++)
            {
                PIC2RLE32(pic.pic[i].Pic, pic.pic[i].X, pic.pic[i].Y, writer_grp, writer_idx);
            }
            writer_grp.Close();
            writer_idx.Close();
            idx.Dispose();
            grp.Dispose();
            GC.Collect();
        }



    }

    public class PIC
    {
        public Bitmap[] Img;
        public Int32 X, Y, H, W;

        /// <summary>
        /// Reads a sprite sheet and a binary header of five Int32 values: frame count, X, Y, frame
        /// width W and frame height H. Each frame is copied into its own W by H bitmap.
        /// </summary>
        public void FromPng(string png, string idx)
        {

            Bitmap pngpic = new Bitmap(png);
            FileStream fs = new FileStream(idx, FileMode.Open, FileAccess.Read);
            BinaryReader rd = new BinaryReader(fs);
            fs.Seek(0, SeekOrigin.Begin);
            Img = new Bitmap[rd.ReadInt32()];
            X = rd.ReadInt32();
            Y = rd.ReadInt32();
            W = rd.ReadInt32();
            H = rd.ReadInt32();
            // W and H must be nonzero, and the sheet at least W wide, or the divisions and i %
            // columns below throw.
            int columns = pngpic.Width / W;
            int rows = pngpic.Height / H;
            rd.Close();
            fs.Close();
            Graphics g;
            fs.Dispose();
            for (int i = 0; i < Img.Length; i++)
            {
                Img[i] = new Bitmap(W, H);
                g = Graphics.FromImage(Img[i]);
                // Frames run left to right, then top to bottom. For example, with a 320-wide sheet
                // and W = 64, columns is 5 and frame 7 comes from (128, H).
                g.DrawImage(pngpic, new Rectangle(0, 0, W, H), new Rectangle(i % columns * W, i / columns * H, W, H), GraphicsUnit.Pixel);
                g.Dispose();

            }
            pngpic.Dispose();
        }
    }
}
