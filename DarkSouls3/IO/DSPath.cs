using System.IO;
using System.Linq;


namespace DarkSouls3.IO {
    /// <summary>
    /// Turns the paths that name entries inside the game's archives into paths for the file system.
    /// </summary>
    public static class DSPath {
        /// <summary>
        /// Makes "N:\FDP\data\x.tpf" or "/chr/c1000.chrbnd.dcx" usable below a folder: both kinds of
        /// slash become the system's separator and characters no path may hold become '_'. With
        /// removeRoot, the archive root specifier (everything up to the last ':') and leading
        /// separators are dropped, so the result is relative. Applying it to its own result changes
        /// nothing.
        /// </summary>
        public static string GetFileSystemFriendlyPartialPath(string dsPath, bool removeRoot) {
            var path = dsPath;
            if (removeRoot) {
                path = path.Substring(path.LastIndexOf(':') + 1);
            }

            var invalid = Path.GetInvalidPathChars();
            path = new string(path.Select(c => (c == '\\' || c == '/') ? Path.DirectorySeparatorChar
                : invalid.Contains(c) ? '_' : c).ToArray());

            return removeRoot ? path.TrimStart(Path.DirectorySeparatorChar) : path;
        }
    }
}
