using System;
using System.IO;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// Write-through stream that counts the bytes written to the stream it wraps and reports the
    /// running total after each write. The wrapped stream is left open when this one is disposed.
    /// </summary>
    public class ByteCountingStream : Stream
    {
        private readonly Stream _inner;
        private readonly Action<long> _onBytesWritten;
        private long _total;

        public ByteCountingStream(Stream inner, Action<long> onBytesWritten)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
            _onBytesWritten = onBytesWritten;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => _total;

        public override long Position
        {
            get => _total;
            set => throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            _total += count;
            _onBytesWritten?.Invoke(_total);
        }

        public override void Flush() => _inner.Flush();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
