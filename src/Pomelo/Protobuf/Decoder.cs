/*
 * Reads base-128 varints, in which each byte adds its low seven bits, lowest group first, and a
 * byte below 128 ends the number; decodeSInt32 then undoes the zigzag mapping of signed values.
 */
using System;
using System.Text;

namespace Pomelo.Protobuf
{
	public class Decoder
	{
		public Decoder()
		{
		}

        public static uint decodeUInt32(int offset, byte[] bytes, out int length)
        {
            uint value = 0;
            length = 0;
            for (int i = offset; i < bytes.Length; ++i)
            {
                length = length + 1;
                uint b = Convert.ToUInt32(bytes[i]);
                value = value + Convert.ToUInt32((b & 0x7f) * Math.Pow(2, 7*(i-offset)));
                if (b < 128)
                    break;
            }

            return value;
        }

        public static uint decodeUInt32(byte[] bytes)
		{
            int length;
            return decodeUInt32(0, bytes, out length);
		}

		public static int decodeSInt32(byte[] bytes)
		{
            uint n = decodeUInt32(bytes);
            int sign = (n % 2 == 1) ? -1 : 1;
            
            // Odd n gives -(n+1)/2 and even n gives n/2; for example, 3 becomes -2 and 4 becomes
            // 2.
            return Convert.ToInt32(((n%2 + n)/2)*sign);
		}
	}
}
