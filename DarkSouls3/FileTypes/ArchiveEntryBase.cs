/*
 * Base type for one entry inside an archive. It records the archive the entry sits in and the
 * outermost archive, and leaves producing the entry's bytes to subclasses through
 * WriteBytesToStream. GetSerializedBytes and the saving helper build on that method and on the
 * entry's Name.
 */
using System;
using System.IO;
using System.Linq;
using DarkSouls3.Extensions;
using DarkSouls3.IO;


namespace DarkSouls3.FileTypes {
    public abstract class ArchiveEntryBase {
        public string SourceFilePath { get; private set; }

        public string Name { get; set; }

        public ArchiveBase RootArchive { get; private set; }
        /// <summary>
        /// ParentArchive is where GetArchiveFromEntry looks for a header's data sibling;
        /// RootArchive is passed on to archives opened from this entry.
        /// </summary>
        public ArchiveBase ParentArchive { get; private set; }


        public int ID { get; set; }
        public string Filename { get; set; }



        protected ArchiveEntryBase(ArchiveBase rootArchive, ArchiveBase parentArchive, string sourceFilePath, string name) {
            // ID starts at -1 until it is set elsewhere; AccessPath ID steps compare against this
            // value.
            ID = -1;

            RootArchive = rootArchive;
            ParentArchive = parentArchive;
            SourceFilePath = sourceFilePath;
            Name = name;
        }

        /// <summary>
        /// Both flags default to true, which is what GetArchiveFromEntry relies on when it calls
        /// this with only a stream.
        /// </summary>
        public abstract void WriteBytesToStream(Stream outStream, bool decompress = true, bool decrypt = true);

        /// <summary>
        /// Buffers the whole entry in memory, decompressed and decrypted.
        /// </summary>
        public byte[] GetSerializedBytes() {
            using (var ms = new MemoryStream()) {
                WriteBytesToStream(ms, true, true);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Same steps as ArchiveBase.PrepareFileSystemForSaving, but for this entry's own Name and
        /// without reporting the compressed flag. Throws IOException if the name resolves outside
        /// directoryPath.
        /// </summary>
        protected string PrepareFileSystemForSaving(string directoryPath) {
            bool compressed = Path.GetExtension(Name).NullToEmpty().ToLower() == ".dcx";

            // remove archive specifier characters
            var n = Name;
            var nameInArchive = (n.StartsWith("N:") ? new string(n.Skip(2).ToArray()) : n);

            // remove .dcx from name if we are able to decompress it
            var filename = (compressed ? Path.ChangeExtension(nameInArchive, "") : nameInArchive).TrimStart('\\', '/');

            var filepath = Path.Combine(directoryPath, filename);
            EnsureInsideDirectory(directoryPath, filepath);
            var filedir = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(filedir)) {
                Directory.CreateDirectory(filedir);
            }

            return filepath;
        }

        private static void EnsureInsideDirectory(string directoryPath, string filepath) {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filepath);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("Entry path lies outside the output directory");
            }
        }



    }
}
