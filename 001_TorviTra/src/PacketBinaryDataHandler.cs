namespace TorviTra
{
    /// <summary>
    /// BinaryData packets have no packet layout and no table, so a received one is neither
    /// stored nor answered.
    /// </summary>
    public sealed class PacketBinaryDataHandler
    {
        #region constructors
        public PacketBinaryDataHandler(string connectionString)
        {

        }
        #endregion

        #region packet handling

        /// <summary>
        /// Returns null: no reply is sent.
        /// </summary>
        public byte[] HandlePacket(byte[] bytesReceived)
        {
            return null;
        }

        #endregion
    }
}
