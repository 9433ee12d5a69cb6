/*
 * Loads an archive whose header lists its entries. Loading checks the signature and the
 * name-encoding flags, deserializes one TPFEntry per listed file and keeps the archive's raw bytes
 * in memory. FromFile and FromBuffer open a stream and delegate to FromStream, which leaves the
 * stream where entry reading stopped. GetDataStream then serves data from the kept bytes, so the
 * archive stays usable after the source stream is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DarkSouls3.Exceptions;
using DarkSouls3.IO;

namespace DarkSouls3.FileTypes
{
    public class TPF : ArchiveBase
    {
        public const string Extension = ".tpf";
        internal static readonly byte[] Signature = new ASCIIEncoding().GetBytes("TPF\0");
        /// <summary>
        /// The flags word exactly as read from offset 12 of the archive.
        /// </summary>
        internal int OrigFlags;
        /// <summary>
        /// The archive's bytes from its start through the header plus the stated size; set once, by
        /// FromStream.
        /// </summary>
        private byte[] _bytes;

        /// <summary>
        /// Uses an as-cast, so an entry that is not a TPFEntry comes back as null rather than
        /// throwing.
        /// </summary>
        public TPFEntry this[int idx] => this.Entries[idx] as TPFEntry;


        public static TPF FromFile(string path)
        {
            using (var file = File.OpenRead(path))
            {
                return FromStream(file);
            }
        }

        public static TPF FromBuffer(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            {
                return FromStream(stream);
            }
        }

        /// <summary>
        /// name is passed to the base and used in error messages. When rootArchive is given, it
        /// becomes the root of every entry instead of this archive.
        /// </summary>
        public static TPF FromStream(Stream stream, string name = "", ArchiveBase rootArchive = null)
        {
            var tpf = new TPF(name, rootArchive);

            // Entry offsets and the kept byte range are measured from this position, so the
            // archive may start mid-stream.
            var rootOffset = stream.Position;

            using (var wrapper = new NonClosingStreamWrapper(stream))
            using (var reader = new BinaryReader(wrapper))
            {
                // 0
                byte[] sigActual = reader.ReadBytes(Signature.Length);
                for (int i = 0; i < sigActual.Length; i++)
                {
                    if (sigActual[i] != Signature[i])
                    {
                        throw new IOException("Invalid Signature for TPF File");
                    }
                }

                // 4
                int sizeWOSig = reader.ReadInt32();

                // 8
                int fileCount = reader.ReadInt32();

                // 12
                tpf.OrigFlags = reader.ReadInt32();
                // Example: flags 0x10004 mean Unicode names and headerless entries. Exactly one of
                // the two name bits must be set, or the read throws below.
                bool useUnicodeName = FlagValues.Check(tpf.OrigFlags, FlagValues.UnicodeName);
                bool useAsciiName = FlagValues.Check(tpf.OrigFlags, FlagValues.AsciiName);
                bool isHeaderless = FlagValues.Check(tpf.OrigFlags, FlagValues.Headerless);

                if (useUnicodeName && useAsciiName)
                {
                    throw new FileFormatException($"TPF {name} flagged as both Unicode and ASCII names!");
                }
                if (!useUnicodeName && !useAsciiName)
                {
                    throw new FileFormatException($"TPF {name} flagged as neither Unicode nor ASCII names!");
                }

                // The smallest entry data offset marks where the header and entry table end; with
                // no entries the header ends here.
                int firstFileOffset = fileCount > 0 ? int.MaxValue : (int)(reader.BaseStream.Position - rootOffset);
                var entries = new List<ArchiveEntryBase>();
                for (int i = 0; i < fileCount; i++)
                {
                    // Standalone archives make themselves the root of their entries; nested ones
                    // pass the outer root through.
                    var entry = new TPFEntry(rootArchive ?? tpf, tpf, String.Empty, String.Empty);
                    entry.Deserialize(reader, rootOffset, useUnicodeName, isHeaderless);
                    entries.Add(entry);
                    if (entry.Offset < firstFileOffset)
                    {
                        firstFileOffset = entry.Offset;
                    }
                }

                // Data
                long currentPosition = reader.BaseStream.Position;
                reader.BaseStream.Position = rootOffset;
                // Reads the header plus the size stated after the signature from the archive
                // start. Example: a first file at offset 0x80 with a stated size of 0x1000 reads
                // 0x1080 bytes.
                byte[] tpfBytes = reader.ReadBytes(firstFileOffset + sizeWOSig);
                // Restores the position so the caller's stream is left where entry reading ended,
                // not after the data bytes.
                reader.BaseStream.Position = currentPosition;
                tpf._bytes = tpfBytes;

                // Entries are attached only after the byte read succeeds; if anything above
                // throws, no archive is returned at all.
                tpf.Entries.AddRange(entries);
            }

            return tpf;
        }

        private TPF(string name, ArchiveBase rootArchive) : base(name, rootArchive)
        {

        }

        /// <summary>
        /// No file path is reported, because data is served from the kept bytes.
        /// </summary>
        internal override string DataFilePath => String.Empty;

        /// <summary>
        /// Each call wraps the same kept buffer in a new stream that has its own position.
        /// </summary>
        internal override Stream GetDataStream() => new MemoryStream(this._bytes);

        internal static class FlagValues
        {
            internal const int Headerless = 4;
            internal const int UnicodeName = 65536;
            internal const int AsciiName = 131072;

            /// <summary>
            /// True when any bit of checkAgainst is set in flags. For the single-bit constants
            /// here, that means the named flag is on; for example, 65540 &amp; 4 is nonzero, so
            /// Headerless is set.
            /// </summary>
            internal static bool Check(int flags, int checkAgainst)
            {
                return (flags & checkAgainst) != 0;
            }
        }
    }
}
