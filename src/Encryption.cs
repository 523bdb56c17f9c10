using System.Drawing;
using System.Windows.Forms;

namespace KGEDIT
{
    /// <summary>
    /// Paired Crack and Thicken overloads for each element type: a pointer with an element count,
    /// or one value by ref. Every body is empty, so data passes through unchanged.
    /// </summary>
    public class Encryption
    {
        public static unsafe void Crack(ushort* a, int length)
        {

        }
        public static void Crack(ref ushort a)
        {

        }
        public static unsafe void Thicken(ushort* a, int length)
        {

        }
        public static void Thicken(ref ushort a)
        {

        }
        public static unsafe void Crack(byte* a, int length)
        {

        }
        public static void Crack(ref byte a)
        {

        }
        public static unsafe void Thicken(byte* a, int length)
        {

        }
        public static void Thicken(ref byte a)
        {

        }
        public static unsafe void Crack(uint* a, int length)
        {

        }
        public static void Crack(ref uint a)
        {

        }
        public static unsafe void Thicken(uint* a, int length)
        {

        }
        public static void Thicken(ref uint a)
        {

        }
        public static unsafe void Crack(int* a, int length)
        {

        }
        public static void Crack(ref int a)
        {

        }
        public static unsafe void Thicken(int* a, int length)
        {

        }
        public static void Thicken(ref int a)
        {

        }
    }



    /// <summary>
    /// A sprite with its X and Y offsets, held as a bitmap, as encoded bytes in Data, or both.
    /// </summary>
    public struct NewPic
    {
        public int X;
        public int Y;

        public int black;
        public byte[] Data;
        public Bitmap  Pic;
    }

    
}
