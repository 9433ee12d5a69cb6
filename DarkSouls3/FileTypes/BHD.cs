using System.IO;
using System.Text;
using DarkSouls3.Exceptions;


namespace DarkSouls3.FileTypes {
    /// <summary>
    /// The header half of a split archive; its entries' data lies in a BDT. Nested pairs (a
    /// .tpfbhd beside its .tpfbdt) have a BHF4 header; the game's root pairs (DataN.bhd beside
    /// DataN.bdt) have a BHD5 header, whose entries carry only the hash of their path and are named
    /// by it in 8 hex digits until a caller renames them. The BHD5 header is read as it lies on
    /// disk, unencrypted.
    /// </summary>
    public class BHD : ArchiveBase {
        public const string Extension = ".bhd";

        /// <summary>
        /// The kind of files a root archive holds, from its number: Data1 to Data5.
        /// </summary>
        public enum RootArchiveType {
            Unknown,
            FFXBND,
            PARTSBND,
            CHRBND,
            OBJBND,
            MAPBND
        }

        public RootArchiveType ArchiveType { get; private set; }

        private readonly BDT _bdt;

        private BHD(string name, BDT bdt, ArchiveBase rootArchive) : base(name, rootArchive) {
            _bdt = bdt;
        }

        internal override string DataFilePath => _bdt.FilePath;

        internal override Stream GetDataStream() => _bdt.GetDataStream();

        /// <summary>
        /// Opens a root pair: the header at bhdPath and the .bdt beside it, which is read on each
        /// request. "Data3.bhd" gives RootArchiveType.CHRBND.
        /// </summary>
        public static BHD FromFile(string bhdPath) {
            using (var stream = File.OpenRead(bhdPath)) {
                var bhd = Read(stream, bhdPath, new BDT(Path.ChangeExtension(bhdPath, BDT.Extension)), null);
                switch (Path.GetFileNameWithoutExtension(bhdPath).ToLower()) {
                    case "data1": bhd.ArchiveType = RootArchiveType.FFXBND; break;
                    case "data2": bhd.ArchiveType = RootArchiveType.PARTSBND; break;
                    case "data3": bhd.ArchiveType = RootArchiveType.CHRBND; break;
                    case "data4": bhd.ArchiveType = RootArchiveType.OBJBND; break;
                    case "data5": bhd.ArchiveType = RootArchiveType.MAPBND; break;
                }
                return bhd;
            }
        }

        /// <summary>
        /// Reads a pair nested in another archive: the header from the stream's position to its
        /// end, the data from bdtData.
        /// </summary>
        public static BHD FromStream(Stream stream, string name, byte[] bdtData, ArchiveBase rootArchive = null) {
            return Read(stream, name, new BDT(bdtData), rootArchive);
        }

        private static BHD Read(Stream stream, string name, BDT bdt, ArchiveBase rootArchive) {
            var bhd = new BHD(name, bdt, rootArchive);
            using (var ms = new MemoryStream()) {
                stream.CopyTo(ms);
                ms.Position = 0;
                using (var reader = new BinaryReader(ms)) {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) == "BHD5") {
                        ReadBHD5(reader, bhd);
                    }
                    else {
                        ms.Position = 0;
                        BND.ReadEntryHeaders(reader, "BHF4", bhd);
                    }
                }
            }
            bhd.IsValid = bdt.IsValid;
            return bhd;
        }

        /// <summary>
        /// BHD5: the bucket count at 0x10 and the buckets' offset at 0x14; each bucket gives its
        /// record count and offset. A record: path hash, padded size, offset in the BDT, SHA hash
        /// offset, AES key offset and size. An AES key block: 16 key bytes, the range count and
        /// 8-byte start and end pairs.
        /// </summary>
        private static void ReadBHD5(BinaryReader reader, BHD bhd) {
            reader.BaseStream.Position = 0x10;
            var bucketCount = reader.ReadInt32();
            var bucketsOffset = reader.ReadInt32();
            for (int b = 0; b < bucketCount; b++) {
                reader.BaseStream.Position = bucketsOffset + b * 8;
                var recordCount = reader.ReadInt32();
                reader.BaseStream.Position = reader.ReadInt32();
                for (int i = 0; i < recordCount; i++) {
                    var hash = reader.ReadUInt32();
                    var paddedSize = reader.ReadInt32();
                    var offset = reader.ReadInt64();
                    reader.ReadInt64();
                    var aesKeyOffset = reader.ReadInt64();
                    var entry = new BinderEntry(bhd, hash.ToString("X8"), offset, reader.ReadInt64()) { PaddedSize = paddedSize };
                    if (aesKeyOffset != 0) {
                        var returnPos = reader.BaseStream.Position;
                        reader.BaseStream.Position = aesKeyOffset;
                        entry.AesKey = reader.ReadBytes(16);
                        entry.AesRanges = new long[reader.ReadInt32() * 2];
                        for (int r = 0; r < entry.AesRanges.Length; r++) {
                            entry.AesRanges[r] = reader.ReadInt64();
                        }
                        reader.BaseStream.Position = returnPos;
                    }
                    bhd.Entries.Add(entry);
                }
            }
        }
    }
}
