using System;
using System.IO;

namespace TorviTra
{
    /// <summary>
    /// Writes integers to a stream in the byte order of its EndianBitConverter. Each overload
    /// writes exactly the size of its argument type.
    /// </summary>
    public class EndianBinaryWriter : IDisposable
    {
        private readonly EndianBitConverter _bitConverter;
        private readonly Stream _stream;

        public EndianBinaryWriter(EndianBitConverter bitConverter, Stream stream)
        {
            _bitConverter = bitConverter;
            _stream = stream;
        }

        private void WriteValue(long value, int bytes)
        {
            // The value is widened to long; GetBytes keeps only the low "bytes" bytes, so a short
            // of -1 still writes just two bytes.
            Write(_bitConverter.GetBytes(value, bytes));
        }

        public void Write(byte value)
        {
            // One byte has no byte order, so it bypasses the converter.
            _stream.WriteByte(value);
        }

        public void Write(byte[] value)
        {
            _stream.Write(value, 0, value.Length);
        }

        public void Write(short value)
        {
            WriteValue(value, 2);
        }

        public void Write(ushort value)
        {
            WriteValue(value, 2);
        }

        public void Write(int value)
        {
            WriteValue(value, 4);
        }

        public void Write(uint value)
        {
            WriteValue(value, 4);
        }

        public void Flush()
        {
            _stream.Flush();
        }

        /// <summary>
        /// Dispose only flushes; the stream stays open and stays with the caller.
        /// </summary>
        public void Dispose()
        {
            Flush();
        }
    }
}
