namespace TorviTra
{
    /// <summary>
    /// Base of the network packets: the codes their fixed byte records share.
    /// </summary>
    public abstract class NetworkCommonData
    {
        /// <summary>
        /// Byte 0 of every network packet; the values are those of PacketHeader.PacketType, on
        /// which received packets are dispatched.
        /// </summary>
        public enum Type : byte
        {
            NetworkAdjustmentRequest = PacketHeader.PacketType.NetworkAdjustmentRequest,
            NetworkStatusQuery = PacketHeader.PacketType.NetworkStatusQuery,
            NetworkGeneralAck = PacketHeader.PacketType.NetworkGeneralAck,
            NetworkStatusAcknowledgement = PacketHeader.PacketType.NetworkStatusAck
        }

        /// <summary>
        /// Outcome of a requested action. The values are those of PacketHeader.PacketStatus,
        /// because a status ack carries the stored adjustment's status.
        /// </summary>
        public enum Status : byte
        {
            Queued = (byte)PacketHeader.PacketStatus.Queued,
            Active = (byte)PacketHeader.PacketStatus.Active,
            Success = (byte)PacketHeader.PacketStatus.Completed,
            Fail = (byte)PacketHeader.PacketStatus.Error,
            ToolBusy = (byte)PacketHeader.PacketStatus.ExistingRecord
        }

        public enum BarError : byte
        {
            NoError,
            HardwareFault
        }

        public enum CartridgeError : byte
        {
            NoError,
            NotInserted,
            ReadError,
            WriteError,
            CommunicationError,
            Busy
        }
    }
}
