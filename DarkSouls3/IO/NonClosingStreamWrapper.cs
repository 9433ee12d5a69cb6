using System.IO;


namespace DarkSouls3.IO {
    /// <summary>
    /// Passes every call to the wrapped stream but leaves it open when disposed, so a reader can
    /// be disposed without closing a stream that its caller owns.
    /// </summary>
    public class NonClosingStreamWrapper : Stream {
        private readonly Stream _stream;

        public NonClosingStreamWrapper(Stream stream) {
            _stream = stream;
        }

        public override bool CanRead => _stream.CanRead;
        public override bool CanSeek => _stream.CanSeek;
        public override bool CanWrite => _stream.CanWrite;
        public override long Length => _stream.Length;

        public override long Position {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public override void Flush() => _stream.Flush();
        public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);
        public override void SetLength(long value) => _stream.SetLength(value);
        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        /// <summary>
        /// Flushes, but does not close, the wrapped stream.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && _stream.CanWrite) {
                _stream.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
