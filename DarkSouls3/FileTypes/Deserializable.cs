using System.IO;
using DarkSouls3.IO;

namespace DarkSouls3.FileTypes
{
    /// <summary>
    /// Base of the file types that are read whole by one Deserialize call. A T is read from a file,
    /// a buffer or a stream, starting at the stream's current position.
    /// </summary>
    public abstract class Deserializable<T> where T : Deserializable<T>, new()
    {
        protected abstract void Deserialize(BinaryReader reader);

        public static T FromFile(string path)
        {
            using (var file = File.OpenRead(path))
            {
                return FromStream(file);
            }
        }

        public static T FromBuffer(byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            {
                return FromStream(stream);
            }
        }

        /// <summary>
        /// The caller's stream is left open.
        /// </summary>
        public static T FromStream(Stream stream)
        {
            var result = new T();
            using (var wrapper = new NonClosingStreamWrapper(stream))
            using (var reader = new BinaryReader(wrapper))
            {
                result.Deserialize(reader);
            }
            return result;
        }
    }
}
