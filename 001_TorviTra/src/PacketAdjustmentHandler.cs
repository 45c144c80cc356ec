namespace TorviTra
{
    /// <summary>
    /// All behaviour comes from PacketHandler; this class only fixes T to PacketAdjustment.
    /// </summary>
    public sealed class PacketAdjustmentHandler : PacketHandler<PacketAdjustment>
    {
        #region constructors
        public PacketAdjustmentHandler(string connectionString)
            : base(connectionString)
        {

        }
        #endregion
    }
}
