using System.IO;
using System.IO.Compression;
using System.Text;


namespace DarkSouls3.FileTypes {
    /// <summary>
    /// The game's compressed file wrapper in its DFLT form: a big-endian header ("DCX\0", "DCS\0"
    /// with the sizes, "DCP\0DFLT", "DCA\0") and then a zlib stream.
    /// </summary>
    public static class DCX {
        public const string Extension = ".dcx";
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("DCX\0");

        public static bool IsCompressed(byte[] data) {
            if (data.Length < Signature.Length) {
                return false;
            }
            for (int i = 0; i < Signature.Length; i++) {
                if (data[i] != Signature[i]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The header gives the data's start at 0x14, the uncompressed size at 0x1C and the
        /// compressed size at 0x20. The zlib stream's 2-byte header is skipped for DeflateStream.
        /// </summary>
        public static byte[] Decompress(byte[] data) {
            var dataStart = ReadBigEndianInt32(data, 0x14);
            var result = new byte[ReadBigEndianInt32(data, 0x1C)];
            var compressedSize = ReadBigEndianInt32(data, 0x20);
            using (var deflate = new DeflateStream(new MemoryStream(data, dataStart + 2, compressedSize - 2), CompressionMode.Decompress)) {
                var read = 0;
                int n;
                while (read < result.Length && (n = deflate.Read(result, read, result.Length - read)) > 0) {
                    read += n;
                }
            }
            return result;
        }

        private static int ReadBigEndianInt32(byte[] data, int offset) {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }
    }
}
