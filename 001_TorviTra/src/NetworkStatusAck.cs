/*
 * Holds a status acknowledgement packet as a fixed 40-byte structure whose fields map one-to-one
 * to the bytes sent on the network. Every public property and every per-cartridge accessor pair
 * reads or writes the one private struct, so the object is the packet. To send, set values and
 * then call ConvertToPacket to get the bytes; to receive, call ReadFromPacket to overwrite all
 * fields at once from the received bytes. ToDebugString renders the same struct as text, one field
 * per line, for logging.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace TorviTra
{
    public class NetworkStatusAck : NetworkCommonData
    {
        /// <summary>
        /// Create a new NetworkStatusAck
        /// </summary>
        public NetworkStatusAck()
        {
            // Stamps a new acknowledgement with its type, structure version 1 and the current UTC
            // time as DateTime ticks (100-nanosecond units since year 1); every other field starts
            // at zero until it is set.
            PacketType = Type.NetworkStatusAcknowledgement;
            PacketStructureVersion = 1;
            Timestamp = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// The packet type
        /// </summary>
        public Type PacketType { get { return _data.packetType; } set { _data.packetType = value; } }

        /// <summary>
        /// Version of packet structure
        /// </summary>
        public byte PacketStructureVersion { get { return _data.packetStructureVersion; } private set { _data.packetStructureVersion = value; } }

        /// <summary>
        /// In Universal Coordinated Time
        /// </summary>
        public long Timestamp { get { return _data.timestamp; } set { _data.timestamp = value; } }

        /// <summary>
        /// Id number for tool having acknowledgement status
        /// </summary>
        public uint ToolId { get { return _data.toolId; } set { _data.toolId = value; } }

        /// <summary>
        /// Action requested by the query msg (alive, identify)
        /// </summary>
        public Status ActionStatus { get { return _data.actionStatus; } set { _data.actionStatus = value; } }

        /// <summary>
        /// Serial number of the QUAVIRA connected to the tool
        /// (last 5 digits of the number printed on unit)
        /// </summary>
        public uint QuaviraSerialNumber { get { return _data.quaviraSerialNumber; } set { _data.quaviraSerialNumber = value; } }

        /// <summary>
        /// Error status for AEIbar (NoError, HardwareFault)
        /// </summary>
        public BarError BarStatus { get { return _data.barStatus; } set { _data.barStatus = value; } }

        /// <summary>
        /// State of battery charge (0-100%)
        /// </summary>
        public byte BatteryPercentage { get { return _data.batteryPercentage; } set { _data.batteryPercentage = value; } }

        /// <summary>
        /// Error status for a particular cartridge (NoError, NotInserted, ReadError, WriteError,
        /// CommunicationError, Busy)
        /// </summary>
        public CartridgeError CartridgeStatus(int cartridge)
        {
            // Cartridges are numbered 1 to 7, not from zero, and each number selects its own named
            // struct field; 0, 8 or any other value falls out of the switch and throws.
            switch (cartridge) {
                case 1:
                    return _data.cartridgeStatus1;
                case 2:
                    return _data.cartridgeStatus2;
                case 3:
                    return _data.cartridgeStatus3;
                case 4:
                    return _data.cartridgeStatus4;
                case 5:
                    return _data.cartridgeStatus5;
                case 6:
                    return _data.cartridgeStatus6;
                case 7:
                    return _data.cartridgeStatus7;
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Setter counterpart of CartridgeStatus(int) with the same 1-to-7 numbering; an
        /// out-of-range number throws before anything is written, so the struct is left unchanged.
        /// </summary>
        public void CartridgeStatus(int cartridge, CartridgeError value)
        {
            switch (cartridge) {
                case 1:
                    _data.cartridgeStatus1 = value;
                    break;
                case 2:
                    _data.cartridgeStatus2 = value;
                    break;
                case 3:
                    _data.cartridgeStatus3 = value;
                    break;
                case 4:
                    _data.cartridgeStatus4 = value;
                    break;
                case 5:
                    _data.cartridgeStatus5 = value;
                    break;
                case 6:
                    _data.cartridgeStatus6 = value;
                    break;
                case 7:
                    _data.cartridgeStatus7 = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// The cutting tool length offset
        /// Percentage chip remaining
        /// </summary>
        public byte CartridgeOffset(int cartridge)
        {
            // Returns the raw offset byte for cartridge 1 to 7 without clamping or scaling, so a
            // received byte of 250 comes back as 250 even though the debug text prints it with a
            // percent sign.
            switch (cartridge) {
                case 1:
                    return _data.cartridgeOffset1;
                case 2:
                    return _data.cartridgeOffset2;
                case 3:
                    return _data.cartridgeOffset3;
                case 4:
                    return _data.cartridgeOffset4;
                case 5:
                    return _data.cartridgeOffset5;
                case 6:
                    return _data.cartridgeOffset6;
                case 7:
                    return _data.cartridgeOffset7;
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Writes the offset byte for cartridge 1 to 7; any other number throws and leaves the
        /// struct unchanged.
        /// </summary>
        public void CartridgeOffset(int cartridge, byte value)
        {
            switch (cartridge) {
                case 1:
                    _data.cartridgeOffset1 = value;
                    break;
                case 2:
                    _data.cartridgeOffset2 = value;
                    break;
                case 3:
                    _data.cartridgeOffset3 = value;
                    break;
                case 4:
                    _data.cartridgeOffset4 = value;
                    break;
                case 5:
                    _data.cartridgeOffset5 = value;
                    break;
                case 6:
                    _data.cartridgeOffset6 = value;
                    break;
                case 7:
                    _data.cartridgeOffset7 = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Explicit offsets pin every field to a fixed byte position, so the marshalled struct is
        /// exactly 40 bytes. The layout is a 4-byte header, the tool id at 4, the tick timestamp at
        /// 8 and the serial number at 16. Three status bytes follow at 20 to 22, then status and
        /// offset bytes alternate for each cartridge from 23 to 36, with 37 to 39 reserved. Moving
        /// or resizing a field changes the wire format.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 40)]
        private struct NetworkStatusAckData
        {
            [FieldOffset(0), MarshalAs(UnmanagedType.U1)]
            public Type packetType;
            [FieldOffset(1), MarshalAs(UnmanagedType.U1)]
            public byte packetStructureVersion;
            // 2 bytes of padding here to align the next field on a 4-byte boundary.
            [FieldOffset(2), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved2;
            [FieldOffset(4), MarshalAs(UnmanagedType.U4)]
            public uint toolId;
            /// <summary>
            /// The long at offset 8 is naturally aligned; its value is DateTime ticks, not Unix
            /// seconds.
            /// </summary>
            [FieldOffset(8), MarshalAs(UnmanagedType.I8)]
            public long timestamp;
            [FieldOffset(16), MarshalAs(UnmanagedType.U4)]
            public uint quaviraSerialNumber;
            [FieldOffset(20), MarshalAs(UnmanagedType.U1)]
            public Status actionStatus;
            [FieldOffset(21), MarshalAs(UnmanagedType.U1)] 
            public BarError barStatus;
            [FieldOffset(22), MarshalAs(UnmanagedType.U1)] 
            public byte batteryPercentage;
            /// <summary>
            /// Each cartridge's status and offset are adjacent, so cartridge n's status sits at 21
            /// + 2n and its offset at 22 + 2n; for n = 1 that is 23 and 24, and for n = 7 it is 35
            /// and 36.
            /// </summary>
            [FieldOffset(23), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus1;
            [FieldOffset(24), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset1;
            [FieldOffset(25), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus2;
            [FieldOffset(26), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset2;
            [FieldOffset(27), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus3;
            [FieldOffset(28), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset3;
            [FieldOffset(29), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus4;
            [FieldOffset(30), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset4;
            [FieldOffset(31), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus5;
            [FieldOffset(32), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset5;
            [FieldOffset(33), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus6;
            [FieldOffset(34), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset6;
            [FieldOffset(35), MarshalAs(UnmanagedType.U1)]
            public CartridgeError cartridgeStatus7;
            [FieldOffset(36), MarshalAs(UnmanagedType.U1)]
            public byte cartridgeOffset7;
            [FieldOffset(37), MarshalAs(UnmanagedType.U1)]
            public byte reserved37;
            [FieldOffset(38), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved38;
        }
        /// <summary>
        /// Single backing store for the whole packet; because it is a value-type field,
        /// ReadFromPacket replaces every field at once, including the reserved ones.
        /// </summary>
        private NetworkStatusAckData _data;

        /// <summary>
        /// Extract a status ack instance from a byte array.
        /// </summary>
        /// <param name="packet">The byte array.</param>
        public void ReadFromPacket(byte[] packet)
        {
            // Any failure in the conversion is replaced by a plain Exception with a fixed message
            // and no inner exception, so callers cannot see the cause. _data is assigned only
            // after the conversion returns, so a failed read leaves the previous values in place.
            try {
                _data = (NetworkStatusAckData)
                    ByteArrayConverter.RawDeserialize(packet, 0, typeof(NetworkStatusAckData));
            } catch (Exception) {
                throw new Exception("Error decoding NetworkStatusAck packet.");
            }
        }

        /// <summary>
        /// Convert this network status acknowledgement format to a format
        /// suitable for sending over the network.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ConvertToPacket()
        {
            // Serializes the current struct as it stands, including whatever the constructor or
            // setters left in it; failures surface as a plain Exception with a fixed message.
            try {
                return ByteArrayConverter.RawSerialize(_data);
            } catch (Exception) {
                throw new Exception("Error encoding NetworkStatusAck packet.");
            }
        }

        /// <summary>
        /// Return a debug string representation
        /// </summary>
        /// <returns></returns>
        public string ToDebugString()
        {
            var output = new StringBuilder();

            output.AppendFormat(CultureInfo.CurrentCulture, "PacketType: {0}\r\n", _data.packetType);
            output.AppendFormat(CultureInfo.CurrentCulture, "PacketStructureVersion: {0}\r\n", _data.packetStructureVersion);
            output.AppendFormat(CultureInfo.CurrentCulture, "ToolId: {0}\r\n", _data.toolId);
            // new DateTime(ticks) throws if a received timestamp is negative or beyond
            // DateTime.MaxValue, so a corrupt packet can make this method fail; the local line
            // converts the same instant, treating the unspecified-kind value as UTC.
            output.AppendFormat(CultureInfo.CurrentCulture, "Timestamp (UTC): {0}\r\n", new DateTime(_data.timestamp));
            output.AppendFormat(CultureInfo.CurrentCulture, "Timestamp (local): {0}\r\n", new DateTime(_data.timestamp).ToLocalTime());
            // D5 pads the serial to five digits, matching the "last 5 digits" form; for example,
            // 42 prints as QUAVIRA00042.
            output.AppendFormat(CultureInfo.CurrentCulture, "Interface: QUAVIRA{0:D5}\r\n", _data.quaviraSerialNumber);
            output.AppendFormat(CultureInfo.CurrentCulture, "ActionStatusCode: {0}\r\n", _data.actionStatus);
            output.AppendFormat(CultureInfo.CurrentCulture, "BarStatusCode: {0}\r\n", _data.barStatus);
            output.AppendFormat(CultureInfo.CurrentCulture, "BatteryPercentage: {0}%\r\n", _data.batteryPercentage);
            // Goes through the public accessors with numbers 1 to 7, so every cartridge pair is
            // printed in order without reaching their out-of-range throw.
            for (int i = 1; i <= 7; ++i) {
                output.AppendFormat(CultureInfo.CurrentCulture, "Cartridge {0} Status: {1}\r\n", i, CartridgeStatus(i));
                output.AppendFormat(CultureInfo.CurrentCulture, "Cartridge {0} Offset: {1}%\r\n", i, CartridgeOffset(i));
            }

            return output.ToString();
        }
    }
}
