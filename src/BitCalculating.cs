namespace KGEDIT
{
	/// <summary>
	/// Rotations within the value's own width, so that RoR by n undoes RoL by n.
	/// </summary>
	public static class BitCalculating
	{
		public static uint RoL(uint value, ushort n)
		{
			return (value << n) | (value >> (32 - n));
		}

		public static uint RoR(uint value, ushort n)
		{
			return (value >> n) | (value << (32 - n));
		}

		public static ushort RoL(ushort value, ushort n)
		{
			return (ushort)((value << n) | (value >> (16 - n)));
		}

		public static ushort RoR(ushort value, ushort n)
		{
			return (ushort)((value >> n) | (value << (16 - n)));
		}

		public static byte RoL(byte value, ushort n)
		{
			return (byte)((value << n) | (value >> (8 - n)));
		}

		public static byte RoR(byte value, ushort n)
		{
			return (byte)((value >> n) | (value << (8 - n)));
		}
	}
}
