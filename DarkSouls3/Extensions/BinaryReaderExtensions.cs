using System.Collections.Generic;
using System.IO;
using System.Text;


namespace DarkSouls3.Extensions {
    /// <summary>
    /// Reads the zero-terminated strings of the game's files: UTF-16 or Shift-JIS.
    /// </summary>
    public static class BinaryReaderExtensions {
        private static Encoding _shiftJIS;

        /// <summary>
        /// Code page 932; on .NET Core it comes from the code pages provider.
        /// </summary>
        internal static Encoding ShiftJIS {
            get {
                if (_shiftJIS == null) {
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    _shiftJIS = Encoding.GetEncoding(932);
                }
                return _shiftJIS;
            }
        }

        /// <summary>
        /// Reads the UTF-16 string at the current position and leaves the reader after its
        /// terminator.
        /// </summary>
        public static string ReadWStrFromHere(this BinaryReader reader) {
            return reader.ReadStrFromHere(true);
        }

        /// <summary>
        /// Reads a 4-byte offset, returns the UTF-16 string at baseAddress + offset, and leaves the
        /// reader just after the offset.
        /// </summary>
        public static string ReadWStrFromAddress(this BinaryReader reader, long baseAddress) {
            var offset = reader.ReadInt32();
            return reader.ReadStrAt(baseAddress + offset, true);
        }

        /// <summary>
        /// Reads a zero-terminated string at the current position: UTF-16 when unicode is set,
        /// else Shift-JIS.
        /// </summary>
        internal static string ReadStrFromHere(this BinaryReader reader, bool unicode) {
            var bytes = new List<byte>();
            var charSize = unicode ? 2 : 1;
            while (true) {
                var ch = reader.ReadBytes(charSize);
                if (ch.Length < charSize || ch[0] == 0 && ch[charSize - 1] == 0) {
                    break;
                }
                bytes.AddRange(ch);
            }
            return (unicode ? Encoding.Unicode : ShiftJIS).GetString(bytes.ToArray());
        }

        /// <summary>
        /// Reads the string at the given absolute position and returns the reader to where it was.
        /// </summary>
        internal static string ReadStrAt(this BinaryReader reader, long position, bool unicode) {
            var returnPos = reader.BaseStream.Position;
            reader.BaseStream.Position = position;
            var str = reader.ReadStrFromHere(unicode);
            reader.BaseStream.Position = returnPos;
            return str;
        }
    }
}
