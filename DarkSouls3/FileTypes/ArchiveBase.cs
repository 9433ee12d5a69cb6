/*
 * Opens the nested archive formats found inside other archives and prepares disk paths for
 * extracting their entries. Each archive holds a flat Entries list. GetArchiveFromEntry turns one
 * entry of a parent archive into a child archive: it copies the entry's decompressed, decrypted
 * bytes into memory and hands them to TPF, BND or BHD, chosen by extension. It passes the parent's
 * RootArchive along, so every nested level points at the same outermost archive, and a header-type
 * entry also pulls its data sibling from the same parent. The saving helpers map an entry name to
 * a path below an output directory and refuse paths that would escape it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DarkSouls3.Extensions;


namespace DarkSouls3.FileTypes {
    public abstract class ArchiveBase {
        /// <summary>
        /// Top-level archives are their own root; nested ones keep the root passed down by
        /// GetArchiveFromEntry.
        /// </summary>
        public ArchiveBase RootArchive { get; private set; }


        public string Name { get; private set; }

        public bool IsValid { get; protected set; }

        internal abstract string DataFilePath { get; }
        internal abstract Stream GetDataStream();

        /// <summary>
        /// The field is readonly but the list is not; its contents are filled elsewhere, and its
        /// order is the order that AccessPath index steps count in.
        /// </summary>
        public readonly List<ArchiveEntryBase> Entries = new List<ArchiveEntryBase>();




        protected ArchiveBase(string name, ArchiveBase rootArchive) {
            Name = name;
            RootArchive = rootArchive ?? this;
        }

        /// <summary>
        /// Exact, case-sensitive match that returns the first entry with that name, or null when
        /// none matches. AccessPath lowercases both sides instead, so a name it finds may be missed
        /// here.
        /// </summary>
        public ArchiveEntryBase GetEntryByName(string name) {
            foreach (var entry in Entries) {
                if (entry.Name == name) {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Only a trailing ".dcx" is removed before the type is chosen, so "c1000.chrbnd.dcx" is
        /// read as "c1000.chrbnd". The unstripped name is still passed on as the new archive's
        /// name.
        /// </summary>
        public static ArchiveBase GetArchiveFromEntry(ArchiveEntryBase entry) {
            var entryName = entry.Name;
            if (Path.GetExtension(entry.Name).ToLower() == ".dcx") {
                entryName = Path.ChangeExtension(entryName, null);
            }

            // ".tpf" needs the whole extension, while the switch below only looks at the last
            // three characters. So "c1000.chrbnd" gives "bnd" and "x.tpfbhd" gives "bhd".
            if (Path.GetExtension(entryName).ToLower() == ".tpf") {
                using (var ms = new MemoryStream()) {
                    entry.WriteBytesToStream(ms);

                    // Writing leaves the position at the end; rewinding lets the reader start at
                    // byte 0.
                    ms.Position = 0;

                    // The buffer is disposed as soon as FromStream returns.
                    return TPF.FromStream(ms, entry.Name, entry.RootArchive);
                }
            }

            var lowercaseSuffix = entryName.Substring(entryName.Length - 3).ToLower();
            switch (lowercaseSuffix) {
                case "bnd": {
                        using (var ms = new MemoryStream()) {
                            entry.WriteBytesToStream(ms);

                            ms.Position = 0;

                            return BND.FromStream(ms, entry.Name, entry.RootArchive);
                        }
                    }
                case "bhd": {
                        // create bdt name from bhd
                        var bdtNameIdx = entryName.LastIndexOf(".");
                        // "x.bhd" and "x.bhd.dcx" become "x.bdt", "X.BHD" becomes "X.BDT". The
                        // data file must be a sibling in the same parent archive, or the header
                        // cannot be opened.
                        var bdtName = entryName.Substring(0, bdtNameIdx + 1);
                        {
                            var bhdExt = entryName.Substring(bdtNameIdx + 1);
                            bdtName += bhdExt.Replace("bhd", "bdt").Replace("BHD", "BDT");
                        }

                        // The sibling lookup goes through GetEntryByName, so the derived name must
                        // match the stored name's case exactly.
                        var bdtEntry = entry.ParentArchive.GetEntryByName(bdtName);
                        if (bdtEntry != null) {
                            var bdtData = new byte[] { };
                            using (var bdtFS = new MemoryStream()) {
                                bdtEntry.WriteBytesToStream(bdtFS);
                                bdtData = bdtFS.ToArray();
                            }

                            using (var ms = new MemoryStream()) {
                                entry.WriteBytesToStream(ms);

                                ms.Position = 0;

                                return BHD.FromStream(ms, entry.Name, bdtData, entry.RootArchive);
                            }
                        }
                        // A header whose data sibling is absent falls through to the
                        // NotSupportedException below, as does any other suffix.
                        break;
                    }
            }

            throw new NotSupportedException("Unsupported archive type");
        }

        /// <summary>
        /// compressed is true when the name ends in ".dcx" in any letter case.
        /// </summary>
        protected string PrepareFileSystemForSaving(ArchiveEntryBase entry, string directoryPath, out bool compressed) {
            compressed = Path.GetExtension(entry.Name).NullToEmpty().ToLower() == ".dcx";

            // remove archive specifier characters
            var n = entry.Name;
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
            // A null or empty directory means the current directory. Both paths are made absolute
            // first, so ".." segments in an entry name are resolved before the prefix test. The
            // appended separator keeps "out" from accepting "out2", and the comparison ignores
            // case.
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(filepath);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("Entry path lies outside the output directory");
            }
        }
    }
}
