namespace TorviTra
{
    /// <summary>
    /// Converts integers to and from bytes in the byte order of the derived class.
    /// </summary>
    public abstract class EndianBitConverter
    {
        /// <summary>
        /// true if the converter is little-endian, false otherwise.
        /// </summary>
        public abstract bool IsLittleEndian();

        /// <summary>
        /// The byte order in which data is converted by this class.
        /// </summary>
        public abstract Endianness Endianness { get; }

        /// <summary>
        /// Copies the low "bytes" bytes of value into buffer, starting at index.
        /// </summary>
        protected abstract void CopyBytesImpl(long value, int bytes, byte[] buffer, int index);

        /// <summary>
        /// Builds a value from "bytesToConvert" bytes of buffer, starting at startIndex.
        /// </summary>
        protected abstract long FromBytes(byte[] buffer, int startIndex, int bytesToConvert);

        /// <summary>
        /// The bytes of value, "bytes" long, in this converter's byte order.
        /// </summary>
        public byte[] GetBytes(long value, int bytes)
        {
            byte[] buffer = new byte[bytes];
            CopyBytesImpl(value, bytes, buffer, 0);
            return buffer;
        }

        /// <summary>
        /// The value held in "bytes" bytes of buffer from startIndex, in this converter's byte order.
        /// </summary>
        public long ToInt64(byte[] buffer, int startIndex, int bytes)
        {
            return FromBytes(buffer, startIndex, bytes);
        }
    }
}
