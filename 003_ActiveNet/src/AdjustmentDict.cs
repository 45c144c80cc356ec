using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// The interface's rows of the Adjustment table.
    /// </summary>
    class AdjustmentDict : PacketDict<PacketAdjustment>
    {
    }
}
