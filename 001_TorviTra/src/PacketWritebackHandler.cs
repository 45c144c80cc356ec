/*
 * Binds writeback packets to the generic handler, adding only a connection-string constructor.
 */
namespace TorviTra
{
    public sealed class PacketWritebackHandler : PacketHandler<PacketWriteback>
    {
        #region constructors
        public PacketWritebackHandler(string connectionString)
            : base(connectionString)
        {

        }
        #endregion
    }
}
