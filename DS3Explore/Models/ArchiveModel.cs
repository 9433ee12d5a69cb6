using System.Collections.ObjectModel;
using DarkSouls3.FileTypes;
using DarkSouls3.IO;

namespace DS3Explore.Models
{
    /// <summary>
    /// One node of the archive tree: a root archive or an entry, with the path that reaches its
    /// data from the root archive. ID, Offset and Size are -1 where absent.
    /// </summary>
    public class ArchiveModel
    {
        public ArchiveModel(string name, int id, long offset, long size)
            : this(null, name, id, offset, size, VMDataType.None)
        {
        }

        public ArchiveModel(ArchiveBase rootArchive, string name, int id, long offset, long size, VMDataType dataType)
        {
            Name = name;
            ID = id;
            Offset = offset;
            Size = size;
            DataType = dataType;
            DataAccessPath = new AccessPath(rootArchive);
        }

        public string Name { get; private set; }
        public int ID { get; private set; }
        public long Offset { get; private set; }
        public long Size { get; private set; }
        public VMDataType DataType { get; private set; }
        public ObservableCollection<ArchiveModel> Children { get; } = new ObservableCollection<ArchiveModel>();
        public bool IsPlaceholderEntry { get; set; }

        /// <summary>
        /// Starts empty on the root archive; the tree adds the parent's steps and then this entry's name.
        /// </summary>
        public AccessPath DataAccessPath { get; private set; }
    }
}
