/*
 * Asks a tool for its status and unpacks the reply into per-cartridge offsets and statuses.
 * ToPacket sends the common frame fields and, for Command, only the TOOL_STATUS opcode. FromPacket
 * takes the first body byte of a version 1 reply as the bar status. Unless that status is one of
 * three listed unit statuses, it then reads a battery level and eight fixed-size unit records from
 * after the standard packet header. ToString lists battery and cartridges only for replies whose
 * activity is Done.
 */
using TorviTra;
using System;
using System.IO;

namespace RenteVia
{
    /// <summary>
    /// Class for ESB packet 'ToolStatus'
    /// </summary>
    public class ESBPacketToolStatus : ESBHeader
    {
        public ESBPacketToolStatus(Radio2ToolStatusHandler toolStatus)
        {
            this.ToolStatus = toolStatus;
        }
        #region Properties

        /// <summary>
        /// The incorporated QUAVIRA radio2 tool status packet
        /// </summary>
        public Radio2ToolStatusHandler ToolStatus { get; internal set; }

        #endregion
        #region Implementation ESBPacketToolStatus : ESBHeader


        public override bool ToPacket(ref PacketData packetData)
        {
            var stream = new MemoryStream();
            using(var writer = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                if (packetData.activity == ESBHandler.Activity.Connect)
                {
                    writer.Write((byte)(ESBHeaderLength + StandardPacketHeaderLength + StandardConnectionDataLength));
                }
                else if (packetData.activity == ESBHandler.Activity.Command)
                {
                    // A status request has no payload beyond the opcode, so the length counts only
                    // the two headers.
                    writer.Write((byte)(ESBHeaderLength + StandardPacketHeaderLength));
                }
                else
                {
                    writer.Write(ESBHeaderLength);
                }

                writer.Write(Version);
                writer.Write((byte)packetData.activity);
                writer.Write(packetData.messageId);
                writer.Write(packetData.sessionId);

                var id = PipeAddresses.AddressBytes(ToolStatus.PacketToolStatus().ToolId);
                writer.Write(id);
                writer.Write(packetData.rfChannel);

                if (packetData.activity == ESBHandler.Activity.Connect)
                {
                    writer.Write((byte)1);

                    for (var i = 0; i < StandardConnectionDataLength; i++)
                    {
                        writer.Write(packetData.nonce[i]);
                    }
                }
                else if (packetData.activity == ESBHandler.Activity.Command)
                {
                    writer.Write((byte)Constants.OpCode.TOOL_STATUS);
                }

                writer.Flush();
                stream.Seek(0, System.IO.SeekOrigin.Begin);

                packetData.packetOut = stream.ToArray();
            }

            return true;
        }

        public override bool FromPacket(byte[] packetIn)
        {
            try
            {
                base.FromPacket(packetIn);
                byte[] remainder;
            
                if(IncomingESBPacketVersion == 1)
                {
                    remainder = packetIn.Slice(ESBHeaderLength, packetIn.Length);
                    // An empty body is rejected before any read, so a frame holding only the
                    // header returns false without relying on an exception.
                    if(remainder.Length == 0)
                    {
                        return false;
                    }
                    var stream = new MemoryStream(remainder);

                    using(var reader = new EndianBinaryReader(new BigEndianBitConverter(), stream))
                    {
                        IncomingOpCode = (Constants.OpCode)reader.ReadByte();
                    }

                    // The reply opcode doubles as the bar status, stored as a short, and it
                    // decides below whether a status body follows.
                    ToolStatus.PacketToolStatus().BarStatus = (short)IncomingOpCode;
                }
            
                // This check runs for every version; when the version is not 1, BarStatus still
                // holds whatever the handler held before this call.
                var status = ToolStatus.PacketToolStatus().BarStatus;
                if(status != (short)Constants.UnitStatus.AESEARCH_MAX_CURRENT &&
                    status != (short)Constants.UnitStatus.COMMS_MACERROR &&
                    status != (short)Constants.UnitStatus.SYSTEM_ASLEEP)
                {
                    // The status body starts after both headers. It needs 1 battery byte plus 8
                    // records of 16 bytes each (2+1+1+1+1+4+2+2+2), 129 bytes in all.
                    remainder = packetIn.Slice(ESBHeaderLength + StandardPacketHeaderLength, packetIn.Length);
                    var stream = new MemoryStream(remainder);

                    using(var reader = new EndianBinaryReader(new BigEndianBitConverter(), stream))
                    {
                        ToolStatus.PacketToolStatus().BatteryLevel = reader.ReadByte();

                        for(var u = 0u; u < 8u; u++)
                        {
                            reader.ReadUInt16();
                            reader.ReadByte();
                            // Only the fourth byte (offset) and the fifth byte (status) of each
                            // record are kept; the other reads just advance the stream.
                            var offset = reader.ReadByte();
                            var unitStatus = (Constants.UnitStatus)reader.ReadByte();
                            reader.ReadByte();
                            reader.ReadUInt32();
                            reader.ReadUInt16();
                            reader.ReadUInt16();
                            reader.ReadUInt16();

                            ToolStatus.PacketToolStatus().SetUnitOffset(u, offset);
                            ToolStatus.PacketToolStatus().SetUnitStatus(u, (short)unitStatus);
                        }
                    }
                }
            }
            catch
            {
                // A body too short for all eight records lands here as false, but units read
                // before the failure keep their new offsets and statuses.
                return false;
            }

            return true;
        }

        /// <summary>
        /// For presenting the packet in text form
        /// </summary>
        /// <returns>Representation of the content and structure of the packet</returns>
        public override string ToString()
        {
            var result = new System.Text.StringBuilder();
            result.Append(base.ToString());
            result.Append("Tool status packet:\r\n");
            result.AppendFormat("    incoming opcode {0}\r\n", IncomingOpCode);
            // Battery and cartridge lines appear only when the incoming activity is Done; other
            // frames show just the opcode.
            if (IncomingESBActivity == ESBHandler.Activity.Done)
            {
                result.AppendFormat("    battery level {0}%\r\n", ToolStatus.PacketToolStatus().BatteryLevel);
                uint n = 0;
                using (var offsets = ToolStatus.PacketToolStatus().CartridgeOffsets().GetEnumerator())
                using (var statuses = ToolStatus.PacketToolStatus().CartridgeStatuses().GetEnumerator())
                {
                    // Offsets and statuses are paired by position, and the listing stops as soon
                    // as either sequence runs out; n counts from 0.
                    while (offsets.MoveNext() && statuses.MoveNext())
                    {
                        result.AppendFormat("    cartridge {0} status {1} offset {2}%\r\n", n, statuses.Current, offsets.Current);
                        n++;
                    }
                }
            }
            return result.ToString();
        }

        #endregion
    }
}
