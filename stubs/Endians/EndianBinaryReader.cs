// Stands in for Endians.EndianBinaryReader, an outside library that no package registry serves.
// Only what DS3Explore calls is here: a reader over a stream, and its BaseStream.
using System.IO;

namespace Endians
{
    /// <summary>
    /// A binary reader over a stream; DS3Explore's ReadString extension reads its BaseStream directly.
    /// </summary>
    public class EndianBinaryReader : BinaryReader
    {
        public EndianBinaryReader(Stream stream) : base(stream)
        {
        }
    }
}
