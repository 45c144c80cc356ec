/*
 * Holds a tool id query and converts it to and from a fixed eight-byte packet. Byte 0 is the
 * packet type, bytes 1 to 3 are zero, and bytes 4 to 7 hold the tool id, most significant byte
 * first.
 */
using System;
using System.Data.SQLite;


namespace TorviTra
{
	public sealed class UserAdjustmentQuery
	{
		byte _type;

		int _toolId;

		public UserAdjustmentQuery()
		{
			_type = (byte)PacketHeader.PacketType.UserAdjustmentQuery;
		}

		public byte Type
		{
			get
			{
				return _type;
			}
		}

		public int ToolId
		{
			get
			{
				return _toolId;
			}
			set
			{
				_toolId = value;
			}
		}

		public void ReadFromPacket(byte[] packet)
		{
			// The length is checked before the type byte, so a short array never reaches the
			// indexing below.
			if (packet.Length != 8)
			{
				throw new Exception("Incorrect UserAdjustmentQuery packet length.");
			}

			if (packet[0] != _type)
			{
				throw new Exception("Incorrect Packet type - should be UserAdjustmentQuery.");
			}

			// The bytes combine most significant first, so 00 00 01 2C gives 300.
			_toolId = (packet[4] << 24);
			_toolId += (packet[5] << 16);
			_toolId += (packet[6] << 8);
			_toolId += (packet[7]);
		}

		public byte[] ConvertToPacket()
		{
			// The cast to UInt32 lets a negative id be split by masks and shifts, and
			// ReadFromPacket rebuilds the same bits.
			byte[] returnValue = {
				 _type,          // Byte[0]
				 0,              // Byte[1]
				 0,              // Byte[2]
				 0,              // Byte[3]
				 (byte)((((UInt32)(_toolId)) & (0xFF000000U)) >> 24), // Byte[4]
				 (byte)((((UInt32)(_toolId)) & (0x00FF0000U)) >> 16), // Byte[5]
				 (byte)((((UInt32)(_toolId)) &   (0x0000FF00U)) >> 8), // Byte[6]
				 (byte)((((UInt32)(_toolId)) &   (0x000000FFU))) // Byte[7]
			};
			return returnValue;
		}
	}
}
