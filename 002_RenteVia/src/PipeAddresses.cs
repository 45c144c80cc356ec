namespace RenteVia
{
    /// <summary>
    /// Nordic Semiconductor documentation recommends specifically choosing PIPE0 (for all addresses) in some circumstances in preference to the other pipes.
    /// In this scenario, as we will never be using more than one pipe in this manner anyway, that restriction is not important.
    /// </summary>
    public class PipeAddresses
    {
        /// <summary>
        /// Only the first four bytes are varied per tool; the fifth is always copied as is.
        /// </summary>
        static private byte[] _baseAddress = new byte[] { 0xE7, 0xD3, 0xF0, 0x35, 0x87 };

        public static byte[] AddressBytes(int toolId)
        {
            // The four bytes of toolId, from high to low, are XORed into bytes 0 to 3. For
            // example, toolId 1 changes only byte 3, from 0x35 to 0x34.
            byte[] result = new byte[_baseAddress.Length];

            uint mask = 0xff000000;
            int shift = 24;
            for (int i = 0; i < 4; i++)
            {
                // The mask is uint, so toolId is widened and the shift stays logical; a negative
                // toolId still yields clean bytes.
                result[i] = (byte)(_baseAddress[i] ^ ((toolId & mask) >> shift));
                mask >>= 8;
                shift -= 8;
            }
            result[4] = _baseAddress[4];

            return result;
        }
    }
}
