using System.Linq;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// The interface's rows of the ToolStatus table: tool checks, and the statuses that completed
    /// adjustments left.
    /// </summary>
    class ToolStatusDict : PacketDict<PacketToolStatus>
    {
        /// <summary>
        /// The status an adjustment left, or null when there is none.
        /// </summary>
        internal PacketToolStatus FromAdjustmentHashCode(int adjustmentHashCode)
        {
            return Values.FirstOrDefault(toolStatus => toolStatus.AdjustmentHashCode == adjustmentHashCode);
        }
    }
}
