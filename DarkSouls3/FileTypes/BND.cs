using System.IO;
using System.Text;
using DarkSouls3.Exceptions;
using DarkSouls3.Extensions;


namespace DarkSouls3.FileTypes {
    /// <summary>
    /// A BND4 binder: a header, one record per entry (ID, name, offset and size) and the entries'
    /// data, all in one buffer.
    /// </summary>
    public class BND : ArchiveBase {
        private byte[] _bytes;

        private BND(string name, ArchiveBase rootArchive) : base(name, rootArchive) {
        }

        internal override string DataFilePath => string.Empty;

        internal override Stream GetDataStream() => new MemoryStream(_bytes);

        /// <summary>
        /// Reads the binder from the stream's position to its end; the caller's stream stays open.
        /// </summary>
        public static BND FromStream(Stream stream, string name = "", ArchiveBase rootArchive = null) {
            var bnd = new BND(name, rootArchive);
            using (var ms = new MemoryStream()) {
                stream.CopyTo(ms);
                bnd._bytes = ms.ToArray();
            }
            using (var reader = new BinaryReader(new MemoryStream(bnd._bytes))) {
                ReadEntryHeaders(reader, "BND4", bnd);
            }
            bnd.IsValid = true;
            return bnd;
        }

        /// <summary>
        /// Reads the header and the entry records shared by BND4 and BHF4, from position 0: the
        /// count at 0x0C, the record size at 0x20, the unicode flag and the format at 0x30. Format
        /// bits: 0x02 IDs, 0x0C names, 0x10 8-byte offsets, 0x20 uncompressed sizes. The format byte
        /// is stored bit-reversed unless its lowest bit is set and its highest clear.
        /// </summary>
        internal static void ReadEntryHeaders(BinaryReader reader, string signature, ArchiveBase archive) {
            if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != signature) {
                throw new FileFormatException($"Invalid Signature for {signature} File");
            }
            reader.BaseStream.Position = 0x0C;
            var count = reader.ReadInt32();
            reader.BaseStream.Position = 0x20;
            var recordSize = reader.ReadInt64();
            reader.BaseStream.Position = 0x30;
            var unicode = reader.ReadBoolean();
            int format = reader.ReadByte();
            if ((format & 1) == 0 || (format & 0x80) != 0) {
                var reversed = 0;
                for (int i = 0; i < 8; i++) {
                    reversed |= ((format >> i) & 1) << (7 - i);
                }
                format = reversed;
            }

            for (int i = 0; i < count; i++) {
                // Flags, three zero bytes and -1 come first.
                reader.BaseStream.Position = 0x40 + i * recordSize + 8;
                var size = reader.ReadInt64();
                if ((format & 0x20) != 0) {
                    reader.ReadInt64();
                }
                var offset = (format & 0x10) != 0 ? reader.ReadInt64() : reader.ReadUInt32();
                var id = (format & 0x02) != 0 ? reader.ReadInt32() : -1;
                var name = (format & 0x0C) != 0 ? reader.ReadStrAt(reader.ReadUInt32(), unicode) : string.Empty;
                archive.Entries.Add(new BinderEntry(archive, name, offset, size) { ID = id });
            }
        }
    }
}
