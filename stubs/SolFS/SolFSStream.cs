// Stand-in for the SolFS file stream (the commercial SolFS product is not available here): one file
// inside a SolFSStorage. The contents are held in memory while the stream is open and are stored
// on Dispose when the stream was opened for writing.
using System.IO.Compression;

namespace SolFS
{
    public class SolFSStream : Stream
    {
        private readonly SolFSStorage _storage;
        private readonly string _path;
        private readonly bool _write;
        private readonly CompressionLevel _level;
        private readonly MemoryStream _data;

        // create: true creates or overwrites the file for writing, false opens an existing file for
        // reading. The other flags, the password, the encryption and the trailing ints are accepted
        // and ignored (the stand-in encrypts nothing).
        public SolFSStream(SolFSStorage storage, string path, bool create, bool flag2, bool flag3, bool flag4, bool flag5,
            string password, SolFSEncryption encryption, int option)
            : this(storage, path, create, CompressionLevel.Optimal)
        {
        }

        // cmNone stores the file uncompressed.
        public SolFSStream(SolFSStorage storage, string path, bool create, bool flag2, bool flag3, bool flag4, bool flag5,
            string password, SolFSEncryption encryption, int option, SolFSCompression compression, int option2, int option3)
            : this(storage, path, create, CompressionLevel.NoCompression)
        {
        }

        private SolFSStream(SolFSStorage storage, string path, bool create, CompressionLevel level)
        {
            _storage = storage;
            _path = path;
            _write = create;
            _level = level;
            _data = create ? new MemoryStream() : new MemoryStream(storage.ReadFile(path), false);
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => _write;
        public override long Length => _data.Length;
        public override long Position { get => _data.Position; set => _data.Position = value; }

        public override int Read(byte[] buffer, int offset, int count) => _data.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => _data.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _data.Seek(offset, origin);
        public override void SetLength(long value) => _data.SetLength(value);
        public override void Flush() { }

        protected override void Dispose(bool disposing)
        {
            // _data is still open only on the first Dispose (a StreamWriter over this stream disposes it too).
            if (disposing && _write && _data.CanRead)
                _storage.WriteFile(_path, _data.ToArray(), _level);
            _data.Dispose();
            base.Dispose(disposing);
        }
    }
}
