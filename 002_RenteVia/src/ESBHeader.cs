/*
 * Base for the packet payload types used by ESBHandler. It fixes the byte offsets of the 11-byte
 * header and carries the PacketData struct that ToPacket fills. It also parses the common header
 * fields of a received buffer into the Incoming properties, which the handlers then read.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using TorviTra;

namespace RenteVia
{
    public abstract class ESBHeader
    { 
        /// <summary>
        /// Same numbers as ESBHandler.Activity for 0 to 5 but without Connect, so ToString prints
        /// an incoming Connect as the number 6.
        /// </summary>
        public enum ESBActivity
        {
            Unset = 0,
            Startup,
            Command,
            Progress,
            Done,
            Configure,
        };

        /// <summary>
        /// This enum and ESBPacketOffset map the same names to indices 0 to 10. ESBHandler reads
        /// the activity byte through this one, FromPacket through the other.
        /// </summary>
        public enum ESBHeaderLocations
        {
            OverallPacketLength = 0,
            ESBPacketVersion,
            ESBActivity,
            MessageId,
            SessionId,
            PipeAddress4,
            PipeAddress3,
            PipeAddress2,
            PipeAddress1,
            PipeAddress0,
            RFChannel
        }

        public enum ESBPacketOffset
        {
            PacketLength = 0,
            PacketVersion,
            Activity,
            MessageId,
            SessionId,
            PipeAddress4MSB,
            PipeAddress3,
            PipeAddress2,
            PipeAddress1,
            PipeAddress0LSB,
            RFChannel
        }

        /// <summary>
        /// Passed by ref from ESBHandler to ToPacket: ESBHandler fills activity, session, message,
        /// channel and nonce, and packetOut holds the bytes to send.
        /// </summary>
        public struct PacketData
        {
            public byte[] packetOut;
            public ESBHandler.Activity activity;
            public byte sessionId;
            public byte messageId;
            public byte rfChannel;
            public byte[] nonce;

        };

        /// <summary>
        /// 11 is the RFChannel offset (10) plus one. Together with 1 and 12, these give the 24
        /// bytes IsForeignWakeupPacket checks for.
        /// </summary>
        public static byte ESBHeaderLength { get; private set; } = 11; 
        public static byte StandardPacketHeaderLength { get; private set; } = 1;
        public static byte StandardConnectionDataLength { get; private set; } = 12;
        public byte Version { get; private set; } = 1;
 

        public ESBHeader()
        { 
        }

        public UInt16 BaseId { get; set; }


        public Constants.OpCode IncomingOpCode { get; set; }
        public byte IncomingPacketLength { get; private set; }
        public byte IncomingESBPacketVersion { get; private set; }
        /// <summary>
        /// Set from the activity byte by FromPacket; handlers compare it with Done to end the
        /// Progress phase.
        /// </summary>
        public ESBHandler.Activity IncomingESBActivity { get; private set; }
        public byte[] IncomingPipeAddress { get; private set; }
        public byte IncomingRFChannel { get; private set; }
        public byte IncomingConversationId { get; private set; }
        public byte IncomingMessageId { get; private set; }


        public abstract bool ToPacket(ref PacketData packetData);

        /// <summary>
        /// Reads fixed offsets up to index 10, so the buffer must hold at least 11 bytes. The base
        /// version always returns true, and the session id byte goes into IncomingConversationId.
        /// </summary>
        public virtual bool FromPacket(byte[] packetIn)
        {
            IncomingPacketLength = packetIn[(int)ESBPacketOffset.PacketLength];
            IncomingESBPacketVersion = packetIn[(int)ESBPacketOffset.PacketVersion];
            IncomingESBActivity = (ESBHandler.Activity)packetIn[(int)ESBPacketOffset.Activity];
            IncomingPipeAddress = packetIn.Slice((int)ESBPacketOffset.PipeAddress4MSB, (int)ESBPacketOffset.PipeAddress0LSB + 1);
            IncomingRFChannel = packetIn[(int)ESBPacketOffset.RFChannel];
            IncomingConversationId = packetIn[(int)ESBPacketOffset.SessionId];
            IncomingMessageId  = packetIn[(int)ESBPacketOffset.MessageId];

            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("ESB packet header:\r\n");
            sb.AppendFormat("    incoming packet version {0}\r\n", IncomingESBPacketVersion);
            sb.AppendFormat("    incoming packet length {0}\r\n", IncomingPacketLength);

            sb.Append("    incoming pipe address ");
            // Null until FromPacket has run; each byte prints as two hex digits followed by a
            // comma.
            if (IncomingPipeAddress != null)
                foreach (var e in IncomingPipeAddress)
                    sb.AppendFormat("{0:X2},", e);
            sb.Append("\r\n");

            sb.AppendFormat("    incoming activity {0}\r\n", (ESBActivity)IncomingESBActivity);
            sb.AppendFormat("    incoming rf channel {0}\r\n", IncomingRFChannel);
            sb.AppendFormat("    incoming conversation id {0}\r\n", IncomingConversationId);
            sb.AppendFormat("    incoming message id {0}\r\n", IncomingMessageId);

            return sb.ToString();
        }

        public virtual string Description()
        {
            return ToString();
        }
    }
}
