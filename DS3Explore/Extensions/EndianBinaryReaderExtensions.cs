using System;
using System.Text;
using Endians;
using System.Globalization;

namespace DS3Explore.Extensions
{
    static class EndianBinaryReaderExtensions
    {
        //Index measurement is in bytes, not characters...
        //Subtle but can make a big difference in unicode! (Naturally, unicode encoding for ASCII is largely the same as ASCII, but tiny things are important!)
        //Reads a null-terminated string in the given encoding
        public static string ReadString(this EndianBinaryReader reader, Encoding encoding)
        {
            string nullTerminator = '\0'.ToString(CultureInfo.InvariantCulture);

            const int STEP_CHUNK = 128;

            // Bytes per character, measured from one ASCII character; only 1, 2 or 4 is accepted.
            // For example, UTF-16 gives 2, so the buffer starts at 256 bytes.
            int charSize = encoding.GetByteCount("e");
            if (charSize != 1 && charSize != 2 && charSize != 4)
            {
                throw new Exception("Invalid character size in encoding");
            }
            int byteIndex = 0;

            var step = STEP_CHUNK * charSize;
            byte[] buffer = new byte[step];
            for (; ; )
            {
                // Grows by another 128 characters' worth whenever the next character would not
                // fit.
                if (byteIndex + charSize > buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length + step);
                }

                int read = reader.BaseStream.Read(buffer, byteIndex, charSize);
                // A short read at the end of the stream throws instead of returning a partial
                // string.
                if (read != charSize)
                {
                    throw new Exception("Stream not correct length for encoding");
                }

                string str = encoding.GetString(buffer, byteIndex, charSize);
                // The terminator is consumed from the stream but left out of the result.
                if (str == nullTerminator)
                {
                    break;
                }

                byteIndex += charSize;
            }

            string result = "";
            if (byteIndex != 0)
            {
                result = encoding.GetString(buffer, 0, byteIndex);
            }

            return result;
        }
    }
}
