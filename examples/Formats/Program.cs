using System;
using System.IO;
using System.Linq;
using DarkSouls3.FileTypes;
using DarkSouls3.IO;
using DS3Explore.Extensions;

namespace Examples.Formats
{
    /// <summary>
    /// Opens an archive (a TPF, a BND4, either of them DCX-compressed, or a DataN.bhd beside its
    /// .bdt), follows the path steps after it (names, #ID or @index) with AccessPath and lists the
    /// entries of the archive reached, or with "--out DIR" extracts the entry reached. Given an
    /// .msb file, it prints the map's parts.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (Path.GetExtension(args[0]).ToLower() == MSB.Extension)
            {
                foreach (var part in MSB.FromFile(args[0]).Parts)
                {
                    Console.WriteLine($"{part.Name}\t{part.Type}\tmodel {part.ModelIndex}\tat ({part.Translation.x}, {part.Translation.y}, {part.Translation.z})");
                }
                return;
            }

            int outIdx = Array.IndexOf(args, "--out");
            var steps = args.Skip(1).Take((outIdx < 0 ? args.Length : outIdx) - 1).ToArray();
            var root = Open(args[0]);
            var path = new AccessPath(root);
            foreach (var step in steps)
            {
                if (step.StartsWith("#")) path.Add(int.Parse(step.Substring(1)));
                else if (step.StartsWith("@")) path.Add(int.Parse(step.Substring(1)), false);
                else path.Add(step);
            }
            // A root pair knows its entries only by path hash: an entry whose hash matches the
            // first step is given that step as its name.
            if (root is BHD && steps.Length > 0)
            {
                foreach (var entry in root.Entries.Where(e => e.Name == steps[0].GetHash().ToString("X8")))
                {
                    entry.Name = steps[0];
                }
            }

            Console.WriteLine(path);
            ArchiveBase archive = root;
            if (steps.Length > 0)
            {
                if (!path.GetEntry(out var target))
                {
                    Console.WriteLine("Nothing found at this path.");
                    return;
                }
                if (outIdx >= 0)
                {
                    var file = path.GetFileSystemFriendlyPath(args[outIdx + 1]);
                    File.WriteAllBytes(file, target.GetSerializedBytes());
                    Console.WriteLine($"Extracted {target.Name} to {file}");
                    return;
                }
                archive = ArchiveBase.GetArchiveFromEntry(target);
            }
            for (int i = 0; i < archive.Entries.Count; i++)
            {
                var entry = archive.Entries[i];
                Console.WriteLine($"@{i}\t#{entry.ID}\t{entry.Name}");
            }
        }

        /// <summary>
        /// DataN.bhd opens with its .bdt; other files are read whole, decompressed when DCX, and
        /// opened by their signature.
        /// </summary>
        private static ArchiveBase Open(string file)
        {
            if (Path.GetExtension(file).ToLower() == BHD.Extension)
            {
                return BHD.FromFile(file);
            }
            var bytes = File.ReadAllBytes(file);
            if (DCX.IsCompressed(bytes))
            {
                bytes = DCX.Decompress(bytes);
            }
            var stream = new MemoryStream(bytes);
            return bytes[0] == 'T' ? TPF.FromStream(stream, file) : (ArchiveBase)BND.FromStream(stream, file);
        }
    }
}
