/*
 * Reversibly scrambles 8-, 16- and 32-bit buffers in place, and declares a plain record for one
 * picture frame. Each Thicken XORs the value with a key sized to its element and then calls RoL.
 * Each Crack applies the same two steps in the opposite order: RoR first, then the XOR. The
 * pointer overloads loop over the ref overloads one element at a time.
 */
using System.Drawing;
using System.Windows.Forms;

namespace KGEDIT
{
    /// <summary>
    /// Paired Crack and Thicken overloads for each element type: a pointer with an element count,
    /// or one value by ref. Thicken XORs with the key and rotates left by 3, as ReadGRP.SaveToPic
    /// writes the .pic format; Crack rotates right and XORs back.
    /// </summary>
    public class Encryption
    {
        internal const uint Key = 1262963527;
        /// <summary>
        /// The 16-bit key is the upper half of Key, while ByteKey is a separate constant rather
        /// than a slice of Key.
        /// </summary>
        private const ushort ShortKey = (ushort)(Key >> 16);
        internal const byte ByteKey = 75;
        internal const ushort ShiftNum = 3;

        /// <summary>
        /// Works in place on length elements starting at a, so the caller must own that many; a
        /// length of zero or less changes nothing.
        /// </summary>
        public static unsafe void Crack(ushort* a, int length)
        {
            for (int i = 0; i < length; i++) Crack(ref a[i]);
        }
        public static void Crack(ref ushort a)
        {
            a = (ushort)(BitCalculating.RoR(a, ShiftNum) ^ ShortKey);
        }
        public static unsafe void Thicken(ushort* a, int length)
        {
            for (int i = 0; i < length; i++) Thicken(ref a[i]);
        }
        public static void Thicken(ref ushort a)
        {
            a = BitCalculating.RoL((ushort)(a ^ ShortKey), ShiftNum);
        }
        public static unsafe void Crack(byte* a, int length)
        {
            for (int i = 0; i < length; i++) Crack(ref a[i]);
        }
        public static void Crack(ref byte a)
        {
            a = (byte)(BitCalculating.RoR(a, ShiftNum) ^ ByteKey);
        }
        public static unsafe void Thicken(byte* a, int length)
        {
            for (int i = 0; i < length; i++) Thicken(ref a[i]);
        }
        public static void Thicken(ref byte a)
        {
            a = BitCalculating.RoL((byte)(a ^ ByteKey), ShiftNum);
        }
        public static unsafe void Crack(uint* a, int length)
        {
            for (int i = 0; i < length; i++) Crack(ref a[i]);
        }
        public static void Crack(ref uint a)
        {
            a = BitCalculating.RoR(a, ShiftNum) ^ Key;
        }
        public static unsafe void Thicken(uint* a, int length)
        {
            for (int i = 0; i < length; i++) Thicken(ref a[i]);
        }
        public static void Thicken(ref uint a)
        {
            a = BitCalculating.RoL(a ^ Key, ShiftNum);
        }
        public static unsafe void Crack(int* a, int length)
        {
            for (int i = 0; i < length; i++) Crack(ref a[i]);
        }
        public static void Crack(ref int a)
        {
            // The int is reinterpreted as uint so the sign bit is rotated like any other bit, and
            // the cast back keeps the same 32 bits.
            a = (int)(BitCalculating.RoR((uint)a, ShiftNum) ^ Key);
        }
        public static unsafe void Thicken(int* a, int length)
        {
            for (int i = 0; i < length; i++) Thicken(ref a[i]);
        }
        public static void Thicken(ref int a)
        {
            a = (int)BitCalculating.RoL((uint)a ^ Key, ShiftNum);
        }
    }



    public struct NewPic
    {
        public int X;
        public int Y;

        public int black;
        public byte[] Data;
        public Bitmap  Pic;
    }

    
}
