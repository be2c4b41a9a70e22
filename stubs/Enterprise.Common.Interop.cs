// Replacement of outside code that can't be had: the product's common library.
using System.IO;

namespace Enterprise.Common.Interop
{
    public sealed class CopyOnWriteStreamAdapter : Stream
    {
        private readonly Stream _original;
        private readonly Stream _copy;
        private Stream _current;

        public CopyOnWriteStreamAdapter(Stream original, Stream copy)
        {
            _original = original;
            _copy = copy;
            _current = original;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        public override long Length => _current.Length;

        public override long Position
        {
            get => _current.Position;
            set => _current.Position = value;
        }

        public override void Flush()
        {
            _current.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _current.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _current.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            CopyOriginalOnFirstWrite();
            _copy.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            CopyOriginalOnFirstWrite();
            _copy.Write(buffer, offset, count);
        }

        private void CopyOriginalOnFirstWrite()
        {
            if (_current == _copy)
            {
                return;
            }

            var position = _original.Position;
            _original.Position = 0;
            _copy.SetLength(0);
            _original.CarryAll(_copy);
            _copy.Position = position;
            _current = _copy;
        }
    }
}
