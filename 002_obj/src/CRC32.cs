using System.Text;

namespace GenericUtilities
{
    public class CRC32
    {
        public CRC32() {}

        /// <summary>
        /// Characters outside ASCII become '?' before hashing, so such strings share codes. An
        /// empty string returns 0, and results always fit in 32 bits.
        /// </summary>
        public static long Compute(string str)
        {
            long poly = 0xEDB88320;     // Reversed CRC-32 polynomial
            long crc = 0L;

            byte[] buf = Encoding.ASCII.GetBytes(str);  // Get a byte version of the string
            byte b = 0;

            for (int size = buf.Length, i = 0; i < size; i++)
            {
                b = buf[i];
                crc = crc ^ b;
                for (int j = 0; j < 8; j++)         // for every bit of the byte
                {
                    if ((crc & 1) != 0)
                        crc = (crc >> 1) ^ poly;
                    else
                        crc = crc >> 1;
                }
            }
            return (crc);
        }
    }
}
