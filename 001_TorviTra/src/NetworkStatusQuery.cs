using System;
using System.Runtime.InteropServices;

namespace TorviTra
{
    /// <summary>
    /// Query asking a tool for its status; the reply is a NetworkStatusAck. The wire record is a
    /// fixed 16 bytes.
    /// </summary>
    public class NetworkStatusQuery : NetworkCommonData
    {
        /// <summary>
        /// Create a new NetworkStatusQuery
        /// </summary>
        public NetworkStatusQuery()
        {
            // PacketType has a private setter, so a query's type can change only through
            // ReadFromPacket.
            PacketType = Type.NetworkStatusQuery;
            PacketStructureVersion = 1;
            Timestamp = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// The packet type
        /// </summary>
        public Type PacketType { get { return _data.packetType; } private set { _data.packetType = value; } }

        /// <summary>
        /// Version of packet structure
        /// </summary>
        public byte PacketStructureVersion { get { return _data.packetStructureVersion; } private set { _data.packetStructureVersion = value; } }

        /// <summary>
        /// In UTC (ticks)
        /// </summary>
        public long Timestamp { get { return _data.timestamp; } set { _data.timestamp = value; } }

        /// <summary>
        /// Tool serial number for the desired tool, or zero for a broadcast
        /// message.
        /// </summary>
        public uint ToolId { get { return _data.toolId; } set { _data.toolId = value; } }

        /// <summary>
        /// The first 16 bytes share their layout with NetworkStatusAckData: type, version,
        /// reserved, toolId, timestamp.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        private struct NetworkStatusQueryData
        {
            [FieldOffset(0), MarshalAs(UnmanagedType.U1)]
            public Type packetType;
            [FieldOffset(1), MarshalAs(UnmanagedType.U1)]
            public byte packetStructureVersion;
            // 2 bytes of padding here to align the next field on a 4-byte boundary.
            [FieldOffset(2), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved;
            /// <summary>
            /// A ToolId of zero means broadcast, so zero is not a usable tool id.
            /// </summary>
            [FieldOffset(4), MarshalAs(UnmanagedType.U4)]
            public uint toolId;
            [FieldOffset(8), MarshalAs(UnmanagedType.I8)]
            public long timestamp;
        }
        private NetworkStatusQueryData _data;
        /// <summary>
        /// Extract a status query instance from a UDP packet.
        /// </summary>
        /// <param name="packet">The byte array.</param>
        public void ReadFromPacket(byte[] packet)
        {
            // Failures lose the inner exception, and _data stays unchanged when decoding fails.
            try {
                _data = (NetworkStatusQueryData)
                    ByteArrayConverter.RawDeserialize(packet, 0, typeof(NetworkStatusQueryData));
            } catch (Exception) {
                throw new Exception("Error decoding the NetworkStatusQuery packet.");
            }
        }

        /// <summary>
        /// Convert this network status query format to a format
        /// suitable for sending over the network.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ConvertToPacket()
        {
            try {
                return ByteArrayConverter.RawSerialize(_data);
            } catch (Exception) {
                throw new Exception("Error encoding the NetworkStatusQuery packet.");
            }
        }
    }
}
