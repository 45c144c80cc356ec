/*
 * Handles update packets without writing any record: WriteToDb simply returns the Saved flag that
 * ReadFromPacket set while decoding and storing the file.
 */
using System;

namespace TorviTra
{
    public sealed class PacketUpdateHandler : PacketHandler<PacketUpdate>
    {
        #region constructors
        public PacketUpdateHandler(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// Always throws; use the constructor that takes a connection string.
        /// </summary>
        public PacketUpdateHandler()
        {
            throw (new Exception("Do not call this constructor."));
        }
        #endregion

        #region packet handling

        /// <param name="packet"></param>
        public override bool WriteToDb(PacketUpdate packet)
        {
            return packet.Saved;
        }

        #endregion
    }
}
