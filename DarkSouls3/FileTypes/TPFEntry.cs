using System.IO;
using DarkSouls3.Extensions;

namespace DarkSouls3.FileTypes
{
    /// <summary>
    /// One texture of a TPF. Its DDS bytes lie at Offset in the TPF's buffer.
    /// </summary>
    public class TPFEntry : ArchiveEntryBase
    {
        /// <summary>
        /// Where the texture's bytes start, from the start of the TPF.
        /// </summary>
        public int Offset { get; private set; }

        public int Size { get; private set; }

        public TPFEntry(ArchiveBase rootArchive, ArchiveBase parentArchive, string sourceFilePath, string name)
            : base(rootArchive, parentArchive, sourceFilePath, name)
        {
        }

        /// <summary>
        /// Reads one entry record: data offset, data size, four format bytes, name offset and a
        /// flags field. Headerless (console) records carry a 12-byte texture header after the
        /// format bytes and a 4-byte format after the flags. The name offset is from rootOffset;
        /// the reader is left after the record.
        /// </summary>
        internal void Deserialize(BinaryReader reader, long rootOffset, bool unicodeNames, bool headerless)
        {
            Offset = reader.ReadInt32();
            Size = reader.ReadInt32();
            reader.BaseStream.Seek(headerless ? 16 : 4, SeekOrigin.Current);
            int nameOffset = reader.ReadInt32();
            reader.BaseStream.Seek(headerless ? 8 : 4, SeekOrigin.Current);
            Name = reader.ReadStrAt(rootOffset + nameOffset, unicodeNames);
        }

        /// <summary>
        /// Writes the texture's bytes as they are stored; a TPF holds nothing to decompress or
        /// decrypt.
        /// </summary>
        public override void WriteBytesToStream(Stream outStream, bool decompress = true, bool decrypt = true)
        {
            using (var stream = ParentArchive.GetDataStream())
            {
                stream.Position = Offset;
                var data = new BinaryReader(stream).ReadBytes(Size);
                outStream.Write(data, 0, data.Length);
            }
        }
    }
}
