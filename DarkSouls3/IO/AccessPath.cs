/*
 * Records where an entry sits inside nested archives as a root archive plus a list of steps, each
 * a name, an ID or an index into Entries, and resolves that list into an entry. Steps are added
 * with Add and read back with the Get*At methods. GetEntry walks the steps from the root, opening
 * each intermediate match as a sub-archive through ArchiveBase.GetArchiveFromEntry and returning
 * the match of the last step. Duplicate and CopyPathFrom copy the steps as new objects, so later
 * Adds do not touch the source. GetFileSystemFriendlyPath and the FileSystem helper turn the last
 * step into a file path inside an output directory, and ToString gives a readable form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DarkSouls3.FileTypes;
using DarkSouls3.Extensions;


namespace DarkSouls3.IO {
    public class AccessPath {
        public delegate void ActionDelegate(ArchiveEntryBase targetEntry);


        private enum PathTokenType {
            Name,
            ID,
            Index,
        }

        /// <summary>
        /// May be null; Clear sets it back to null, and GetEntry then returns false.
        /// </summary>
        private ArchiveBase _rootArchive;
        public ArchiveBase RootArchive {
            get { return _rootArchive; }
        }

        /// <summary>
        /// Order matters: element 0 is looked up in the root archive, and each later one in the
        /// archive opened from the match before it.
        /// </summary>
        private readonly List<AccessPathDatum> _accessPathDatums = new List<AccessPathDatum>();




        public AccessPath(ArchiveBase rootArchive = null) {
            _rootArchive = rootArchive;
        }



        public int Depth {
            get { return _accessPathDatums.Count; }
        }

        /// <summary>
        /// Throws FormatException if the step is not a name step, and ArgumentOutOfRangeException
        /// from the list if index is not below Depth. GetIdAt and GetIndexAt follow the same rules
        /// for their types.
        /// </summary>
        public string GetNameAt(int index) {
            var datum = _accessPathDatums[index];
            if (datum.Type != PathTokenType.Name) {
                throw new FormatException("AccessPathDatum not of type Name");
            }
            return datum.Name;
        }

        public int GetIdAt(int index) {
            if (_accessPathDatums[index].Type != PathTokenType.ID) {
                throw new FormatException("AccessPathDatum not of type ID");
            }
            return _accessPathDatums[index].ID;
        }

        public int GetIndexAt(int index) {
            if (_accessPathDatums[index].Type != PathTokenType.Index) {
                throw new FormatException("AccessPathDatum not of type Index");
            }
            return _accessPathDatums[index].Index;
        }

        /// <summary>
        /// Clears the root as well as the steps, unlike CopyPathFrom, which keeps the root.
        /// </summary>
        public void Clear() {
            _rootArchive = null;
            _accessPathDatums.Clear();
        }

        /// <summary>
        /// Replaces this path's steps with copies of other's; this path's root archive stays as it
        /// was.
        /// </summary>
        public void CopyPathFrom(AccessPath other) {
            _accessPathDatums.Clear();
            foreach (var datum in other._accessPathDatums) {
                AccessPathDatum newDatum;
                switch (datum.Type) {
                    case PathTokenType.Name:
                        newDatum = new AccessPathDatum(datum.Name);
                        break;
                    case PathTokenType.ID:
                        newDatum = new AccessPathDatum(datum.ID);
                        break;
                    case PathTokenType.Index:
                        newDatum = new AccessPathDatum(datum.Index, false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("AccessPathDatum.Type", "Unsupported AccessPathDatum Type");
                }
                _accessPathDatums.Add(newDatum);
            }
       }

        /// <summary>
        /// Unlike CopyPathFrom, the copy also takes over the root archive.
        /// </summary>
        public AccessPath Duplicate() {
            var duplicate = new AccessPath(_rootArchive);
            foreach (var datum in _accessPathDatums) {
                AccessPathDatum newDatum;
                switch (datum.Type) {
                    case PathTokenType.Name:
                        newDatum = new AccessPathDatum(datum.Name);
                        break;
                    case PathTokenType.ID:
                        newDatum = new AccessPathDatum(datum.ID);
                        break;
                    case PathTokenType.Index:
                        newDatum = new AccessPathDatum(datum.Index, false);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("AccessPathDatum.Type", "Unsupported AccessPathDatum Type");
                }
                duplicate._accessPathDatums.Add(newDatum);
            }

            return duplicate;
        }

        public void SetRoot(ArchiveBase rootArchive) {
            _rootArchive = rootArchive;
        }

        public void Add(string path) {
            _accessPathDatums.Add(new AccessPathDatum(path));
        }

        /// <summary>
        /// Passing false for isID makes an index step: Add(3, false) matches the fourth entry of
        /// its archive.
        /// </summary>
        public void Add(int value, bool isID = true) {
            _accessPathDatums.Add(new AccessPathDatum(value, isID));
        }


        /// <summary>
        /// Returns true with the entry when every step matches. Any exception on the way is caught
        /// and reported as false with a null entry, for example a null root, no steps at all, or an
        /// archive type that GetArchiveFromEntry rejects.
        /// </summary>
        public bool GetEntry(out ArchiveEntryBase outEntry) {
            try {
                var success = true;
                var entry = GetEntryAtDepth(0, _rootArchive);
                if (entry == null) {
                    success = false;
                }
                outEntry = entry;
                return success;
            }
            catch {
                outEntry = null;
                return false;
            }
        }

        /// <summary>
        /// Recursive walk. For the path [name "a.bnd", ID 42], depth 0 is not the last step, so the
        /// first root entry named "a.bnd" in any case is opened as an archive. Depth 1 is the last
        /// step, so the first entry there with ID 42 is returned. Null comes back if no entry
        /// matches at some depth.
        /// </summary>
        private ArchiveEntryBase GetEntryAtDepth(int pathDepth, ArchiveBase archive) {
            if (pathDepth + 1 == _accessPathDatums.Count) {
                var pathNode = _accessPathDatums[pathDepth];
                // Lowercasing both sides makes name steps case-insensitive. For ID and index steps
                // Name is null, and this value goes unused because the Type check comes first.
                var targetNodeName = (pathNode.Name == null) ? string.Empty : pathNode.Name.ToLower();

                for (var i = 0; i < archive.Entries.Count; ++i) {
                    var entry = archive.Entries[i];
                    if ((pathNode.Type == PathTokenType.Name && targetNodeName == entry.Name.ToLower())
                        || (pathNode.Type == PathTokenType.ID && pathNode.ID == entry.ID)
                        || (pathNode.Type == PathTokenType.Index && pathNode.Index == i)) {
                        return entry;
                    }
                }
            }
            else {
                var pathNode = _accessPathDatums[pathDepth];
                var targetNodeName = (pathNode.Name == null) ? string.Empty : pathNode.Name.ToLower();

                ArchiveBase subArchive = null;
                for (var i = 0; i < archive.Entries.Count; ++i) {
                    var entry = archive.Entries[i];
                    if ((pathNode.Type == PathTokenType.Name && targetNodeName == entry.Name.ToLower())
                        || (pathNode.Type == PathTokenType.ID && pathNode.ID == entry.ID)
                        || (pathNode.Type == PathTokenType.Index && pathNode.Index == i)) {
                        // The matched entry is read fully into memory here. An entry of no
                        // supported archive type throws, which GetEntry turns into false.
                        subArchive = ArchiveBase.GetArchiveFromEntry(entry);
                        // Only the first match is opened; later entries with the same name or ID
                        // are never tried.
                        break;
                    }
                }

                if (subArchive != null) {
                    return GetEntryAtDepth(pathDepth + 1, subArchive);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a file path under dirPath named after the last step. For example, ID 42 gives
        /// "42", index 3 gives "Index3" and "/chr/c1000.chrbnd.dcx" gives "chr/c1000.chrbnd", as
        /// the entry is written decompressed. Missing folders are created. Throws if there are no
        /// steps.
        /// </summary>
        public string GetFileSystemFriendlyPath(string dirPath) {
            var pathNode = _accessPathDatums[_accessPathDatums.Count - 1];

            var filename = String.Empty;
            switch (pathNode.Type) {
                case PathTokenType.Name:
                    filename = DSPath.GetFileSystemFriendlyPartialPath(pathNode.Name, true);
                    // remove .dcx from name as the entry is saved decompressed
                    if (Path.GetExtension(filename).ToLower() == DCX.Extension) {
                        filename = Path.ChangeExtension(filename, null);
                    }
                    break;
                case PathTokenType.ID:
                    filename = pathNode.ID.ToString();
                    break;
                case PathTokenType.Index:
                    filename = string.Format("Index{0}", pathNode.Index);
                    break;
            }

            // Throws IOException if the resulting path would lie outside dirPath.
            return FileSystem.PrepareFileSystemForFilePath(dirPath, filename);
        }





        public override string ToString() {
            var resultStr = new StringBuilder();
            resultStr.AppendFormat("[{0}]", (RootArchive != null) ? Path.GetFileName(RootArchive.Name) : "<none>");

            foreach (var datum in _accessPathDatums) {
                switch (datum.Type) {
                    case PathTokenType.Name:
                        // Names containing a colon, such as "N:/chr/c1000.chrbnd", are cut to
                        // their file name, here "c1000.chrbnd".
                        if (datum.Name.Contains(":")) {
                            resultStr.AppendFormat(" | {0}", Path.GetFileName(datum.Name));
                        }
                        else {
                            resultStr.AppendFormat(" | {0}", datum.Name);
                        }
                        break;
                    case PathTokenType.ID:
                        resultStr.AppendFormat(" | [ID]{0}", datum.ID);
                        break;
                    case PathTokenType.Index:
                        resultStr.AppendFormat(" | [Index]{0}", datum.Index);
                        break;
                    default:
                        resultStr.Append("<error>");
                        break;
                }
            }

            return resultStr.ToString();
        }




        /// <summary>
        /// One step. Only the field matching Type carries a value; the others stay null or 0.
        /// </summary>
        private class AccessPathDatum {
            internal PathTokenType Type;

            internal string Name;
            internal int ID;
            internal int Index;





            private AccessPathDatum() {
            }

            public AccessPathDatum(string name) {
                Type = PathTokenType.Name;
                Name = name;
            }

            public AccessPathDatum(int value, bool isID = true) {
                if (isID) {
                    Type = PathTokenType.ID;
                    ID = value;
                }
                else {
                    Type = PathTokenType.Index;
                    Index = value;
                }
            }
        }
    }



    /// <summary>
    /// Used by AccessPath to turn a partial path into a full file path under an output directory,
    /// creating the parent folder.
    /// </summary>
    internal static class FileSystem {
        internal static string PrepareFileSystemForFilePath(string dirPath, string dsPath) {
            var fsFriendlyPath = DSPath.GetFileSystemFriendlyPartialPath(dsPath, true);

            // Path.Combine returns fsFriendlyPath as is when it is rooted, so the containment
            // check right after is what keeps the result under dirPath.
            var filepath = Path.Combine(dirPath, fsFriendlyPath);
            EnsureInsideDirectory(dirPath, filepath);
            var filedir = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(filedir)) {
                Directory.CreateDirectory(filedir);
            }

            return filepath;
        }

        /// <summary>
        /// Same check as ArchiveBase.EnsureInsideDirectory: both paths are made absolute, and the
        /// base gets one trailing separator before a case-insensitive prefix test.
        /// </summary>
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
