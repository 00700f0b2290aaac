namespace PRIRITRO.UODOTNET
{
	/// <summary>Helpers for the packet code: unsigned shifts and byte/char conversions.</summary>
	internal static class SupportClass
	{
		/// <summary>Shifts a number right, filling with zeros (Java's &gt;&gt;&gt;).</summary>
		public static int URShift(int number, int bits)
		{
			// Casting to uint makes the shift fill with zeros, so URShift(-8, 1) is 2147483644,
			// not -4.
			return (int)((uint)number >> bits);
		}

		/// <summary>Shifts a number right, filling with zeros (Java's &gt;&gt;&gt;).</summary>
		public static long URShift(long number, int bits)
		{
			return (long)((ulong)number >> bits);
		}

		/// <summary>Each byte as one character.</summary>
		public static char[] ToCharArray(byte[] byteArray)
		{
			char[] charArray = new char[byteArray.Length];
			for (int i = 0; i < byteArray.Length; i++)
				charArray[i] = (char)byteArray[i];
			return charArray;
		}

		/// <summary>Each character as one byte.</summary>
		public static byte[] ToByteArray(string sourceString)
		{
			byte[] byteArray = new byte[sourceString.Length];
			for (int i = 0; i < sourceString.Length; i++)
				byteArray[i] = (byte)sourceString[i];
			return byteArray;
		}
	}
}
