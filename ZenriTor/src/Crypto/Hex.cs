using System;
using System.IO;
using Org.BouncyCastle.Utilities;

namespace ZenriTor.Crypto
{
	/// <summary>Convert binary data to and from Hex encoding.</summary>
	public sealed class Hex
	{
		/// <summary>
		/// Static members only; no instances.
		/// </summary>
		private Hex()
		{
		}

        /// <summary>Encode the input data producing a Hex encoded string.</summary>
        /// <returns>A string containing Hex encoded data.</returns>
        public static string ToHexString(
            byte[] data)
        {
            // data must not be null, because its Length is read before encoding.
            byte[] encoded = Encode(data, 0, data.Length);
            return Strings.FromAsciiByteArray(encoded);
        }

        /// <summary>Encode the input data producing a Hex encoded string.</summary>
        /// <returns>A string containing Hex encoded data.</returns>
        public static string ToHexString(
            byte[]	data,
            int		off,
            int		length)
        {
            byte[] encoded = Encode(data, off, length);
            return Strings.FromAsciiByteArray(encoded);
        }
        
		/// <summary>Encode the input data producing a Hex encoded byte array.</summary>
		public static byte[] Encode(
			byte[] data)
		{
			return Encode(data, 0, data.Length);
		}

		/// <summary>Encode the input data producing a Hex encoded byte array.</summary>
		public static byte[] Encode(
            byte[]	data,
			int off,
            int	length)
		{
			// Each input byte becomes two hex characters, so 16 bytes need a 32-byte buffer.
			MemoryStream bOut = new MemoryStream(length * 2);

			encoder.Encode(data, off, length, bOut);

			return bOut.ToArray();
		}

		/// <summary>Hex encode the byte data writing it to the given output stream.</summary>
		/// <returns>The number of bytes produced.</returns>
		public static int Encode(
			byte[]	data,
			Stream	outStream)
		{
			return encoder.Encode(data, 0, data.Length, outStream);
		}

		/// <summary>Hex encode the byte data writing it to the given output stream.</summary>
		/// <returns>The number of bytes produced.</returns>
		public static int Encode(
			byte[]	data,
			int		off,
			int		length,
			Stream	outStream)
		{
			return encoder.Encode(data, off, length, outStream);
		}

		/// <summary>Hex decode the given byte data.</summary>
		public static byte[] Decode(
			byte[] data)
		{
			// Two characters decode to one byte, and odd lengths round up, e.g. 5 characters
			// reserve 3 bytes. This is only the initial capacity.
			MemoryStream bOut = new MemoryStream((data.Length + 1) / 2);

			encoder.Decode(data, 0, data.Length, bOut);

			return bOut.ToArray();
		}

		/// <summary>Hex decode the given data.</summary>
		public static byte[] Decode(
			string data)
		{
			// Same capacity rule as the byte-array overload.
			MemoryStream bOut = new MemoryStream((data.Length + 1) / 2);

			encoder.DecodeString(data, bOut);

			return bOut.ToArray();
		}

		/// <summary>Decode the Hex encoded string data writing it to the given output stream.</summary>
		/// <returns>The number of bytes produced.</returns>
		public static int Decode(
			string	data,
			Stream	outStream)
		{
			return encoder.DecodeString(data, outStream);
		}

		/// <summary>
		/// One shared encoder serves every static method.
		/// </summary>
		private static readonly IEncoder encoder = new HexEncoder();
	}
}
