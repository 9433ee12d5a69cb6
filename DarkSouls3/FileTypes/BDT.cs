/*
 * Supplies the data half of a header/data pair as a stream, read either from a file on disk or
 * from a byte array held in memory.
 */
using System.IO;


namespace DarkSouls3.FileTypes {
    public class BDT {
        public const string Extension = ".bdt";

        public bool IsValid { get; private set; }

        public string FilePath {
            get { return _filePath; }
        }

        readonly string _filePath = string.Empty;

        private bool _hasOwnData;
        byte[] _data;




        /// <summary>
        /// Only the stream's Name is used; nothing is read from the stream itself.
        /// </summary>
        public static BDT FromStream(FileStream stream) {
            return new BDT(stream.Name);
        }

        public BDT(string filePath) {
            _filePath = filePath;

            _hasOwnData = false;

            // Checked once here; the file can still vanish before GetDataStream opens it.
            IsValid = File.Exists(filePath);
        }

        public BDT(byte[] data) {
            _data = data;

            _hasOwnData = true;
            IsValid = true;
        }

        /// <summary>
        /// Each call returns a new stream that the caller must dispose.
        /// </summary>
        public Stream GetDataStream() {
            return _hasOwnData
                ? new MemoryStream(_data) as Stream
                : new FileStream(_filePath, FileMode.Open, FileAccess.Read);
        }
    }
}
