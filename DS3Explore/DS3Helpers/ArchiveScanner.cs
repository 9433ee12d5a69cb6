using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DarkSouls3.FileTypes;
using DS3Explore.Extensions;

namespace DS3Explore.DS3Helpers
{
    /// <summary>
    /// Finds the game's root pairs Data0 to Data5 (.bhd beside .bdt), opens them and names their
    /// entries from a plain list of archive paths, one a line, matched by path hash.
    /// </summary>
    internal static class ArchiveScanner
    {
        /// <summary>
        /// Returns six archives indexed by their number, null where a pair is missing. An entry
        /// that the list does not name keeps its hex hash as its name.
        /// </summary>
        internal static ArchiveBase[] ScanRootArchives(string gameFolder, string nameListPath)
        {
            Dictionary<uint, string> names = new Dictionary<uint, string>();
            foreach (string line in File.ReadAllLines(nameListPath))
            {
                names[line.GetHash()] = line;
            }

            ArchiveBase[] archives = new ArchiveBase[6];
            for (int i = 0; i < archives.Length; i++)
            {
                string bhdPath = Path.Combine(gameFolder, $"Data{i}{BHD.Extension}");
                if (!File.Exists(bhdPath) || !File.Exists(Path.ChangeExtension(bhdPath, BDT.Extension)))
                    continue;

                archives[i] = BHD.FromFile(bhdPath);
                foreach (ArchiveEntryBase entry in archives[i].Entries)
                {
                    if (uint.TryParse(entry.Name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint hash) && names.TryGetValue(hash, out string name))
                        entry.Name = name;
                }
            }
            return archives;
        }
    }
}
