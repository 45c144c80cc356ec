/*
 * Supplies little-endian byte order to EndianBitConverter by overriding its byte copy and byte
 * read steps.
 */
using TorviTra;

namespace RenteVia
{
    /// <summary>
    /// A little-endian implementation of <see cref="EndianBitConverter"/>.
    /// </summary>
    public sealed class LittleEndianBitConverter : EndianBitConverter
    {
        #region implemented abstract members of EndianBitConverter

        public sealed override bool IsLittleEndian()
        {
            return true;
        }

        public sealed override TorviTra.Endianness Endianness
        {
            get { return TorviTra.Endianness.LittleEndian; }
        }

        #endregion

        protected override void CopyBytesImpl(long value, int bytes, byte[] buffer, int index)
        {
            // Writes the least significant byte first: 0x1234 in two bytes becomes 0x34, then
            // 0x12.
            for (int i = 0; i < bytes; i++)
            {
                buffer[i + index] = unchecked((byte)(value & 0xff));
                value >>= 8;
            }
        }

        protected override long FromBytes(byte[] buffer, int startIndex, int bytesToConvert)
        {
            long ret = 0;
            // Reads from the last byte back to the first, so {0x34, 0x12} gives 0x1234. There is
            // no sign extension: {0xFF, 0xFF} gives 65535.
            for (int i = 0; i < bytesToConvert; i++)
            {
                ret = unchecked((ret << 8) | buffer[startIndex + bytesToConvert - 1 - i]);
            }
            return ret;
        }
    }
    
}
