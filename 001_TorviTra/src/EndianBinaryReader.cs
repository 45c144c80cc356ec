using System;
using System.IO;

namespace TorviTra
{
    /// <summary>
    /// Reads integers from a stream in the byte order of its EndianBitConverter.
    /// </summary>
    public class EndianBinaryReader : IDisposable
    {
        private readonly EndianBitConverter _bitConverter;
        private readonly Stream _stream;

        public EndianBinaryReader(EndianBitConverter bitConverter, Stream stream)
        {
            _bitConverter = bitConverter;
            _stream = stream;
        }

        /// <summary>
        /// Throws EndOfStreamException when the stream holds fewer than "bytes" more bytes.
        /// </summary>
        private long ReadValue(int bytes)
        {
            // Stream.Read may return fewer bytes than asked, so the loop repeats until the buffer
            // is full. A count of 0 means the stream has ended.
            byte[] buffer = new byte[bytes];
            int read = 0;
            while (read < bytes)
            {
                int count = _stream.Read(buffer, read, bytes - read);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
                read += count;
            }
            // The value comes back as a long and each caller casts it down, keeping the low bytes.
            return _bitConverter.ToInt64(buffer, 0, bytes);
        }

        public byte ReadByte()
        {
            return (byte)ReadValue(1);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadValue(2);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadValue(4);
        }

        public int ReadInt32()
        {
            return (int)ReadValue(4);
        }

        public void Dispose()
        {
        }
    }
}
