namespace TorviTra
{
    /// <summary>
    /// Writes and reads integers with the most significant byte first, at the lowest index.
    /// </summary>
    public sealed class BigEndianBitConverter : EndianBitConverter {
        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        /// <remarks>
        /// Different computer architectures store data using different byte orders. "Big-endian"
        /// means the most significant byte is on the left end of a word. "Little-endian" means the 
        /// most significant byte is on the right end of a word.
        /// </remarks>
        /// <returns>true if the converter is little-endian, false otherwise.</returns>
        public sealed override bool IsLittleEndian() {
            return false;
        }

        /// <summary>
        /// Indicates the byte order ("endianness") in which data is converted using this class.
        /// </summary>
        /// <remarks>
        /// EndianBitConverter is provided as Little endian and BigEndian
        /// </remarks>
        public sealed override Endianness Endianness {
            get { return Endianness.BigEndian; }
        }

        /// <summary>
        /// Copies the specified number of bytes from value to buffer, starting at index.
        /// </summary>
        /// <param name="value">The value to copy</param>
        /// <param name="bytes">The number of bytes to copy</param>
        /// <param name="buffer">The buffer to copy the bytes into</param>
        /// <param name="index">The index to start at</param>
        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index) {
            // The lowest byte of value goes to the last position. For example, 0x1234 with bytes 2
            // at index 0 gives buffer[0]=0x12, buffer[1]=0x34.
            int endOffset = index + bytes - 1;
            for(int i = 0; i < bytes; i++) {
                buffer[endOffset - i] = (byte)(value & 0xFF);
                // Only the low "bytes" bytes are written; any higher bytes of value are dropped.
                value >>= 8;
            }
        }

        /// <summary>
        /// Returns a value built from the specified number of bytes from the given buffer,
        /// starting at index.
        /// </summary>
        /// <param name="buffer">The data in byte array format</param>
        /// <param name="startIndex">The first index to use</param>
        /// <param name="bytesToConvert">The number of bytes to use</param>
        /// <returns>The value of the bytes as a long integer format</returns>
        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert) {
            long ret = 0;
            for(int i = 0; i < bytesToConvert; i++) {
                // Each step shifts in the next byte at the low end. For example, {0x12,0x34} gives
                // 0x1234. With 8 bytes the top bit becomes the sign of the long, hence unchecked.
                ret = unchecked((ret << 8) | buffer[startIndex + i]);
            }
            return ret;
        }
    }
}
