/*
 * Builds outgoing radio frames for a tool adjustment and reads the reply opcode back. ToPacket
 * writes a big-endian frame into packetData.packetOut. The frame holds a length field chosen by
 * activity, then the common fields: version, activity, message and session ids, the tool's pipe
 * address and the RF channel. Connect frames add connection data, Command frames add an adjust
 * command, and other activities send the common fields alone. FromPacket runs the base header
 * parse before it reads a version 1 body.
 */
using TorviTra;
using System;
using System.IO;

namespace RenteVia
{
    /// <summary>
    /// Class for ESB packet 'Adjustment'
    /// </summary>
    public class ESBPacketAdjustment : ESBHeader
    {
        public ESBPacketAdjustment(Radio2AdjustmentHandler adjustment)
        {
            this.ToolAdjustment = adjustment;
            // An empty value means ToString builds the description itself; any other value is
            // returned in its place.
            this.ToolStatusString = "";
        }

        #region Properties

        /// <summary>
        /// The incorporated QUAVIRA radio2 adjustment packet
        /// </summary>
        public Radio2AdjustmentHandler ToolAdjustment { get; protected set; }
            
        #endregion
        #region Impementation ESBPacketAdjustment : ESBHeader

        public override bool ToPacket(ref PacketData packetData)
        {
            var stream = new MemoryStream();
            using(var writer = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                if (packetData.activity == ESBHandler.Activity.Connect)
                {
                    // The byte cast keeps only the low eight bits of the summed length.
                    writer.Write((byte)(ESBHeaderLength + StandardPacketHeaderLength + StandardConnectionDataLength));
                }
                else if(packetData.activity == ESBHandler.Activity.Command)
                {
                    writer.Write((byte)(ESBHeaderLength + StandardPacketHeaderLength + 19));
                }
                else
                {
                    writer.Write(ESBHeaderLength);
                }

                writer.Write(Version);
                writer.Write((byte)packetData.activity);
                writer.Write(packetData.messageId);
                writer.Write(packetData.sessionId);

                var id = PipeAddresses.AddressBytes(ToolAdjustment.PacketAdjustment().ToolId);
                writer.Write(id);
                writer.Write(packetData.rfChannel);

                if (packetData.activity == ESBHandler.Activity.Connect)
                {
                    // The Connect payload is a byte of 1, then the first
                    // StandardConnectionDataLength nonce bytes; a shorter nonce throws, and
                    // ToPacket does not catch it.
                    writer.Write((byte)1);

                    for(var i = 0; i < StandardConnectionDataLength; i++)
                    {
                        writer.Write(packetData.nonce[i]);
                    }
                }
                else if (packetData.activity == ESBHandler.Activity.Command)
                {
                    writer.Write((byte)Constants.OpCode.ACT_ADJUST);
                    // Bit n is set when the nth adjustment is non-zero, so {0, 5, 0, -3} gives
                    // 0b1010 = 0x0A. From n = 8 on, the shifted bit falls outside the byte and is
                    // lost.
                    byte flags = 0;
                    int n = 0;

                    foreach (var adj in ToolAdjustment.PacketAdjustment().Adjustments())
                    {
                        if (adj != 0)
                        {
                            flags |= (byte)(1 << n);
                        }
                        n++;
                    }
                    writer.Write(flags);
                    // Every value follows, zeros included, in flag-bit order, so Adjustments()
                    // must yield the same sequence on both passes.
                    foreach (var adj in ToolAdjustment.PacketAdjustment().Adjustments())
                    {
                        writer.Write(adj);
                    }

                    var timestamp = Timestamp2.UtcNow();
                    writer.Write(timestamp);
                }

                // Flush moves any buffered bytes into the stream before ToArray copies it out.
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                packetData.packetOut = stream.ToArray();
            }

            return true;
        }

        public override bool FromPacket(byte[] packetIn)
        {
            try
            {
                // Its return value is ignored, so only an exception makes this method return
                // false.
                base.FromPacket(packetIn);

                if (IncomingESBPacketVersion == 1)
                {
                    // A frame shorter than the header gives Slice a negative array length, which
                    // throws and is caught below as false.
                    var stream = new MemoryStream(packetIn.Slice(ESBHeaderLength, packetIn.Length));

                    using(var reader = new EndianBinaryReader(new BigEndianBitConverter(), stream))
                    {
                        IncomingOpCode = (Constants.OpCode)reader.ReadByte();
                        ToolAdjustment.PacketAdjustment().OpCode = (byte)IncomingOpCode;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public string ToolStatusString { get; set; }

        /// <summary>
        /// For presenting the packet in text form
        /// </summary>
        /// <returns>Representation of the content and structure of the packet</returns>
        public override string ToString()
        {
            if (ToolStatusString != "")
            {
                return ToolStatusString;
            }
            else
            {
                var result = new System.Text.StringBuilder();
                result.Append(base.ToString());
                result.Append("Adjustment packet:\r\n");
                result.AppendFormat("    incoming opcode {0}\r\n", IncomingOpCode);

                return result.ToString();
            }
        }

        #endregion
    }
}
