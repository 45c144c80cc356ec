/*
 * Serves as the common base for radio packet handlers: it holds the packet, and subclasses supply
 * its description and database update.
 */
using TorviTra;

namespace RenteVia
{
    public abstract class Radio2Handler
    {
        protected ushort _baseStationId;
        protected bool _isCancelled;
        protected PacketHeader _packet;

        internal abstract string GetDescription();
        internal Radio2Handler(PacketHeader packet)
        {
            // Subclasses read the packet through this field and cast it to their own packet type.
            _packet = packet;
        }
        internal abstract void UpdateRecord();
    }
}
