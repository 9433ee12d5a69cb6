using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DarkSouls3.FileTypes;
using DarkSouls3.IO;

namespace DS3Explore.Models
{
    public partial class ArchiveTreeModel
    {
        /// <summary>
        /// One model per entry of the archive, reached by the parent's steps and then the entry's
        /// name. An entry that opens as an archive (tpf, *bnd, *bhd, with or without .dcx) gets a
        /// placeholder child, so that it can be expanded.
        /// </summary>
        private static IEnumerable<ArchiveModel> GenerateEntriesTree(ArchiveBase archive, AccessPath parentPath)
        {
            List<ArchiveModel> models = new List<ArchiveModel>();
            foreach (ArchiveEntryBase entry in archive.Entries)
            {
                long offset = -1, size = -1;
                if (entry is BinderEntry binderEntry) { offset = binderEntry.Offset; size = binderEntry.Size; }
                if (entry is TPFEntry tpfEntry) { offset = tpfEntry.Offset; size = tpfEntry.Size; }
                ArchiveModel model = new ArchiveModel(archive.RootArchive, entry.Name, entry.ID, offset, size, GetDataType(entry.Name, parentPath.Depth == 0));
                model.DataAccessPath.CopyPathFrom(parentPath);
                model.DataAccessPath.Add(entry.Name);
                string extension = GetExtension(entry.Name);
                if (extension == ".tpf" || extension.EndsWith("bnd") || extension.EndsWith("bhd"))
                {
                    CreatePlaceholderChild(model);
                }
                models.Add(model);
            }
            return models;
        }

        /// <summary>
        /// The data type from the extension. A root entry that is still named by its hex path
        /// hash (no name in the list) is a Key_BND4.
        /// </summary>
        private static VMDataType GetDataType(string name, bool isRootEntry)
        {
            if (isRootEntry && uint.TryParse(name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint _))
                return VMDataType.Key_BND4;

            switch (GetExtension(name))
            {
                case ".dds": return VMDataType.DDS;
                case ".tpf": return VMDataType.TPF;
                case ".flver": return VMDataType.FLVER;
                case ".chrbnd": return VMDataType.CHRBND;
                case ".objbnd": return VMDataType.OBJBND;
                case ".mapbnd": return VMDataType.MAPBND;
                case ".partsbnd": return VMDataType.PARTSBND;
                default: return VMDataType.None;
            }
        }

        /// <summary>
        /// The lower-case extension after an outer ".dcx" is dropped, e.g. ".tpf" for "a.tpf.dcx".
        /// </summary>
        private static string GetExtension(string name)
        {
            string lower = name.ToLowerInvariant();
            return Path.GetExtension(lower.EndsWith(".dcx") ? lower.Substring(0, lower.Length - 4) : lower);
        }
    }
}
