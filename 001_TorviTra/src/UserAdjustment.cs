/*
 * Converts the two user adjustment packets between their fields and bytes. User5Adjustment uses an
 * 18-byte packet with five signed 16-bit adjustments, and UserAdjustment uses a 12-byte packet
 * with two. Both share a header of a type byte, three zero bytes and a 4-byte tool ID with the
 * most significant byte first. Each class fixes its type in its constructor, and ReadFromPacket
 * rejects a packet whose length or first byte differs.
 */
using System;

namespace TorviTra
{
    /// <summary>
    /// Adjustments sit at bytes 8 to 17, two bytes each with the high byte first, in the order
    /// Adjustment0 to Adjustment4.
    /// </summary>
    public sealed class User5Adjustment
    {
        private byte _type;
        private Int32 _toolId = 0;
        private Int16 _adjustment0;
        private Int16 _adjustment1;
        private Int16 _adjustment2;
        private Int16 _adjustment3;
        private Int16 _adjustment4;

        public User5Adjustment()
        {
            // Type has no setter, so every packet this class builds carries the User5Adjustment
            // type.
            _type = (byte)PacketHeader.PacketType.User5Adjustment;
        }

        public byte Type { get { return _type; } }
        public Int32 ToolId { get { return _toolId; } set { _toolId = value; } }
        public Int16 Adjustment0 { get { return _adjustment0; } set { _adjustment0 = value; } }
        public Int16 Adjustment1 { get { return _adjustment1; } set { _adjustment1 = value; } }
        public Int16 Adjustment2 { get { return _adjustment2; } set { _adjustment2 = value; } }
        public Int16 Adjustment3 { get { return _adjustment3; } set { _adjustment3 = value; } }
        public Int16 Adjustment4 { get { return _adjustment4; } set { _adjustment4 = value; } }

        /// <summary>
        /// Bytes 1 to 3 are not read.
        /// </summary>
        public void ReadFromPacket(byte[] packet)
        {
            if (packet.Length != 18)
                throw new Exception("Incorrect UserAdjustment packet length.");

            if (packet[0] != _type)
                throw new Exception("Incorrect Packet type - should be UserAdjustment.");

            // Bytes 4 to 7 are combined most significant first, so 0, 0, 1, 2 gives 258. A first
            // byte of 0x80 or more gives a negative ID.
            _toolId = (packet[4] << 24);
            _toolId += (packet[5] << 16);
            _toolId += (packet[6] << 8);
            _toolId += packet[7];

            // Shifting the high byte into a 16-bit value supplies the sign, and adding the low
            // byte completes it, so bytes FF FE give -256 + 254 = -2.
            _adjustment0 = (Int16)(packet[8] << 8);
            _adjustment0 += (packet[9]);

            _adjustment1 = (Int16)(packet[10] << 8);
            _adjustment1 += (packet[11]);

            _adjustment2 = (Int16)(packet[12] << 8);
            _adjustment2 += (packet[13]);

            _adjustment3 = (Int16)(packet[14] << 8);
            _adjustment3 += (packet[15]);

            _adjustment4 = (Int16)(packet[16] << 8);
            _adjustment4 += (packet[17]);
        }

        /// <summary>
        /// Masking and shifting splits each 16-bit value back into its high and low bytes, so -2 is
        /// written as FF FE, the inverse of ReadFromPacket.
        /// </summary>
        public byte[] ConvertToPacket()
        {
            byte[] buffer = {_type, 
                             0, 
                             0, 
                             0, 
                             (byte)((_toolId & 0xFF000000) >> 24), 
                             (byte)((_toolId & 0x00FF0000) >> 16), 
                             (byte)((_toolId & 0x0000FF00) >> 8), 
                             (byte)(_toolId & 0x000000FF), 
                             (byte)((_adjustment0 & 0xFF00) >> 8),
                             (byte)(_adjustment0 & 0x00FF),
                             (byte)((_adjustment1 & 0xFF00) >> 8),
                             (byte)(_adjustment1 & 0x00FF),
                             (byte)((_adjustment2 & 0xFF00) >> 8),
                             (byte)(_adjustment2 & 0x00FF),
                             (byte)((_adjustment3 & 0xFF00) >> 8),
                             (byte)(_adjustment3 & 0x00FF),
                             (byte)((_adjustment4 & 0xFF00) >> 8),
                             (byte)(_adjustment4 & 0x00FF) };
            return buffer;
        }
    }

    /// <summary>
    /// Uses the same header as User5Adjustment, with its two adjustments at bytes 8 to 11, high
    /// byte first.
    /// </summary>
    public sealed class UserAdjustment
    {
        private byte _type;
        private Int32 _toolId = 0;
        private Int16 _adjustment0;
        private Int16 _adjustment1;

        public UserAdjustment()
        {
            _type = (byte)PacketHeader.PacketType.UserAdjustment;
        }

        public byte Type { get { return _type; } }
        public Int32 ToolId { get { return _toolId; } set { _toolId = value; } }
        public Int16 Adjustment0 { get { return _adjustment0; } set { _adjustment0 = value; } }
        public Int16 Adjustment1 { get { return _adjustment1; } set { _adjustment1 = value; } }

        /// <summary>
        /// The length must be 12 and the first byte must match the type set in the constructor.
        /// </summary>
        public void ReadFromPacket(byte[] packet)
        {
            if (packet.Length != 12)
                throw new Exception("Incorrect UserAdjustment packet length.");

            if (packet[0] != _type)
                throw new Exception("Incorrect Packet type - should be UserAdjustment.");

            _toolId = (packet[4] << 24);
            _toolId += (packet[5] << 16);
            _toolId += (packet[6] << 8);
            _toolId += packet[7];

            // Decoded as in User5Adjustment, so bytes 00 05 give 5 and FF FB give -256 + 251 = -5.
            _adjustment0 = (Int16)(packet[8] << 8);
            _adjustment0 += (packet[9]);

            _adjustment1 = (Int16)(packet[10] << 8);
            _adjustment1 += (packet[11]);
        }

        /// <summary>
        /// Produces the 12-byte form that ReadFromPacket accepts, with bytes 1 to 3 left zero.
        /// </summary>
        public byte[] ConvertToPacket()
        {
            byte[] buffer = {_type, 
                             0, 
                             0, 
                             0, 
                             (byte)((_toolId & 0xFF000000) >> 24), 
                             (byte)((_toolId & 0x00FF0000) >> 16), 
                             (byte)((_toolId & 0x0000FF00) >> 8), 
                             (byte)(_toolId & 0x000000FF), 
                             (byte)((_adjustment0 & 0xFF00) >> 8),
                             (byte)(_adjustment0 & 0x00FF),
                             (byte)((_adjustment1 & 0xFF00) >> 8),
                             (byte)(_adjustment1 & 0x00FF) };
            return buffer;
        }
    }
}
