/*
 * Converts an acknowledgement between its fields and a fixed 12-byte packet.
 */
using System;

namespace TorviTra
{
    /// <summary>
    /// Packet layout: byte 0 is the type, bytes 1 to 3 are zero, bytes 4 to 7 hold the tool ID with
    /// its most significant byte first, byte 8 is the status, and bytes 9 to 11 are zero.
    /// </summary>
    public sealed class UserAcknowledgement
    {
        private byte _type;
        private Int32 _toolId = 0;
        private byte _status;

        public UserAcknowledgement()
        {
            
        }

        public byte Type { get { return _type; } set { _type = value; } }
        public Int32 ToolId { get { return _toolId; } set { _toolId = value; } }
        public byte Status { get { return _status; } set { _status = value; } }

        /// <summary>
        /// Any length other than 12 throws. The type byte is taken as given without a check, and
        /// the zero bytes are not read. A tool ID of 258 arrives as 0, 0, 1, 2 in bytes 4 to 7.
        /// </summary>
        public void ReadFromPacket(byte[] packet)
        {
            if (packet.Length != 12)
                throw new Exception("Incorrect User Acknowledgement packet length.");

            _type = packet[0];
            _toolId = (packet[4] << 24);
            _toolId += (packet[5] << 16);
            _toolId += (packet[6] << 8);
            _toolId += packet[7];
            _status = packet[8];
        }

        public byte[] ConvertToPacket()
        {
            // Masks and shifts pick out each byte of the tool ID, so a negative ID is written as
            // its two's-complement bytes and ReadFromPacket restores it unchanged.
            byte[] buffer = {_type, 
                             0, 
                             0, 
                             0, 
                             (byte)((_toolId & 0xFF000000) >> 24), 
                             (byte)((_toolId & 0x00FF0000) >> 16), 
                             (byte)((_toolId & 0x0000FF00) >> 8), 
                             (byte)(_toolId & 0x000000FF), 
                             _status,
                             0,
                             0,
                             0};
            return buffer;
        }
    }
}
