// Stand-in for the SharedMemory package's CircularBuffer, which no package registry here serves.
// Only the members that CyroRix.IPC calls are here. The buffer is a file-backed memory map (under
// /dev/shm where there is one) so that two processes share it; a lock file beside it, held by the
// creator, tells whether the buffer is live.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace SharedMemory
{
    /// <summary>
    /// A ring of fixed-size nodes in shared memory for one writer and one reader. Header: node count,
    /// node size, nodes written, nodes read; then each node as a 4-byte length and its bytes.
    /// </summary>
    public class CircularBuffer : IDisposable
    {
        private const int HeaderSize = 24;
        private const int WrittenOffset = 8;
        private const int ReadOffset = 16;

        private readonly string _path;
        private readonly FileStream _lock;
        private readonly FileStream _file;
        private readonly MemoryMappedFile _map;
        private readonly MemoryMappedViewAccessor _view;
        private readonly int _nodeCount;
        private readonly int _nodeBufferSize;

        /// <summary>
        /// Creates the buffer; throws InvalidOperationException when a live buffer holds the name.
        /// </summary>
        public CircularBuffer(string name, int nodeCount, int nodeBufferSize)
        {
            _path = PathOf(name);
            try
            {
                _lock = new FileStream(_path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException e)
            {
                throw new InvalidOperationException("Shared memory '" + name + "' already exists.", e);
            }
            _nodeCount = nodeCount;
            _nodeBufferSize = nodeBufferSize;
            // Made under another name and moved into place whole, so an opener never sees it half made.
            _file = new FileStream(_path + ".new", FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            _file.SetLength(HeaderSize + (long)nodeCount * (4 + nodeBufferSize));
            _map = MemoryMappedFile.CreateFromFile(_file, null, 0, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, true);
            _view = _map.CreateViewAccessor();
            _view.Write(0, nodeCount);
            _view.Write(4, nodeBufferSize);
            File.Delete(_path);
            File.Move(_path + ".new", _path);
        }

        /// <summary>
        /// Opens a buffer that another instance created; throws FileNotFoundException when none is live.
        /// </summary>
        public CircularBuffer(string name)
        {
            _path = PathOf(name);
            _file = new FileStream(_path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            bool live = false;
            try
            {
                // Taking the creator's lock means no creator is alive any more.
                new FileStream(_path + ".lock", FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
            }
            catch (FileNotFoundException) { }
            catch (IOException) { live = true; }
            if (!live)
            {
                _file.Dispose();
                throw new FileNotFoundException("Shared memory '" + name + "' has no live creator.", _path);
            }
            _map = MemoryMappedFile.CreateFromFile(_file, null, 0, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, true);
            _view = _map.CreateViewAccessor();
            _nodeCount = _view.ReadInt32(0);
            _nodeBufferSize = _view.ReadInt32(4);
        }

        private static string PathOf(string name)
        {
            return Path.Combine(Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath(), name);
        }

        /// <summary>
        /// Stores up to one node of bytes from data[startIndex..]; returns the count written, or 0 when
        /// no node frees up within timeout milliseconds.
        /// </summary>
        public int Write(byte[] data, int startIndex = 0, int timeout = 1000)
        {
            long written = _view.ReadInt64(WrittenOffset);
            if (!WaitFor(() => written - _view.ReadInt64(ReadOffset) < _nodeCount, timeout))
                return 0;
            int count = Math.Min(data.Length - startIndex, _nodeBufferSize);
            long node = NodeOffset(written);
            _view.Write(node, count);
            _view.WriteArray(node + 4, data, startIndex, count);
            Thread.MemoryBarrier();
            _view.Write(WrittenOffset, written + 1);
            return count;
        }

        /// <summary>
        /// Copies the next node's bytes into buffer[startIndex..]; returns the count read, or 0 when no
        /// node comes within timeout milliseconds.
        /// </summary>
        public int Read(byte[] buffer, int startIndex = 0, int timeout = 1000)
        {
            long read = _view.ReadInt64(ReadOffset);
            if (!WaitFor(() => _view.ReadInt64(WrittenOffset) > read, timeout))
                return 0;
            Thread.MemoryBarrier();
            long node = NodeOffset(read);
            int count = Math.Min(_view.ReadInt32(node), buffer.Length - startIndex);
            _view.ReadArray(node + 4, buffer, startIndex, count);
            Thread.MemoryBarrier();
            _view.Write(ReadOffset, read + 1);
            return count;
        }

        private long NodeOffset(long index)
        {
            return HeaderSize + index % _nodeCount * (4L + _nodeBufferSize);
        }

        private static bool WaitFor(Func<bool> ready, int timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!ready())
            {
                if (watch.ElapsedMilliseconds >= timeout)
                    return false;
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Unmaps the buffer; the creator also removes its file and lock, freeing the name.
        /// </summary>
        public void Dispose()
        {
            _view.Dispose();
            _map.Dispose();
            _file.Dispose();
            if (_lock != null)
            {
                File.Delete(_path);
                File.Delete(_path + ".lock");
                _lock.Dispose();
            }
        }
    }
}
