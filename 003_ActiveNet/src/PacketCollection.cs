using System.Collections.Generic;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// Packets received from an interface, keyed by DataHashCode, so a packet received again
    /// replaces the earlier one.
    /// </summary>
    internal class PacketCollection<T> : Dictionary<int, T> where T : PacketHeader
    {
        internal IEnumerable<T> Packets
        {
            get { return Values; }
        }
    }
}
