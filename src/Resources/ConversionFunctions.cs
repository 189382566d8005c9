/*
 * Conversion helpers for temperature, hex strings and checksums. Two of them turn a byte array
 * into spaced uppercase hex text and back again, and a third computes a two-byte running checksum
 * over the first count bytes of a buffer.
 */
using System;
using System.Linq;
using System.Text;

namespace Magnetic_Encoder_Programmer.Resources
{
    public class AuxiliaryFunctions
    {
        public static double ConvertCelsiusToFahrenheit(double c)
        {
            return (1.8 * c + 32);
        }
        // hex bytes to a string
        public string ByteArrayToHexString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 3);
            foreach (byte b in data) { 
                // Each byte becomes two hex digits and a space, e.g. {0x0A, 0xFF} gives "0a ff "
                // and then "0A FF ", with a trailing space.
                sb.Append(Convert.ToString(b, 16).PadLeft(2, '0').PadRight(3, ' '));
            }
            return sb.ToString().ToUpper();
        }

        // hex string to byte array
        public byte[] HexStringToByteArray(string s)
        {
            // Removing the spaces lets ByteArrayToHexString output be read back, e.g. "0A FF "
            // gives {0x0A, 0xFF}.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16); 
            return buffer;
        }

        /// <summary>
        /// Fletcher-16 style: sum1 adds each byte and sum2 adds each new sum1, both mod 255; e.g.
        /// {1, 2} gives sum1 1→3 and sum2 1→4.
        /// </summary>
        public ushort GetChecksum(byte[] data, int count)
        {
            ushort sum1 = 0;
            ushort sum2 = 0;
            for (int i = 0; i < count; ++i)
            {
                sum1 = Convert.ToUInt16((sum1 + data[i]) % 255);
                sum2 = Convert.ToUInt16((sum2 + sum1) % 255);
            }

            // sum2 goes in the high byte and sum1 in the low byte, so {1, 2} gives 0x0403.
            return Convert.ToUInt16((sum2 << 8) | sum1);
        }
    }
}
