/*
 * Wraps a tool operation in a radio frame and decodes the tool's reply. ToPacket writes the same
 * common fields as the other packet types. For Command it then writes the opcode that
 * GetOpCodeFromInstruction maps from the instruction, followed by the instruction's binary
 * payload. FromPacket reads the reply opcode and gathers every remaining byte. It has those bytes
 * turned back into text, which replaces the packet's Additional string. ToString and Description
 * return the same text.
 */
using TorviTra;
using System;
using System.Globalization;
using System.IO;

namespace RenteVia
{
    /// <summary>
    /// Class for ESB packet 'ToolOp'
    /// </summary>
    public class ESBPacketToolOp : ESBHeader
    {
        public ESBPacketToolOp(Radio2ToolOpHandler toolOp)
        {
            this.ToolOp = toolOp;
        }

        #region Properties

        /// <summary>
        /// The incorporated QUAVIRA radio2 tool operation packet
        /// </summary>
        public Radio2ToolOpHandler ToolOp { get; protected set; }

        #endregion

        #region Implementation ESBHeader
        public override bool ToPacket(ref PacketData packetData)
        {
            var stream = new MemoryStream();
            using (var writer = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                if (packetData.activity == ESBHandler.Activity.Connect)
                {
                    writer.Write((byte)(ESBHeaderLength + StandardPacketHeaderLength + StandardConnectionDataLength));
                }
                else if (packetData.activity == ESBHandler.Activity.Command)
                {
                    // The payload size comes from a full encode of the instruction's Additional
                    // text. An instruction that AdditionalToArray has no case for throws
                    // NotImplementedException here, and ToPacket does not catch it.
                    writer.Write((byte)(ESBHeaderLength + StandardPacketHeaderLength + ExtensionsToolOp.AdditionalToArray(ToolOp.PacketToolOp()).Length));
                }
                else
                {
                    writer.Write(ESBHeaderLength);
                }

                writer.Write(Version);
                writer.Write((byte)packetData.activity);
                writer.Write(packetData.messageId);
                writer.Write(packetData.sessionId);
            
                var id = PipeAddresses.AddressBytes(ToolOp.PacketToolOp().ToolId);
                writer.Write(id);
                writer.Write(packetData.rfChannel);

                if (packetData.activity == ESBHandler.Activity.Connect)
                {
                    // This is the same Connect payload as the other packet types: a byte of 1,
                    // then StandardConnectionDataLength nonce bytes.
                    writer.Write((byte)1);

                    for (int i = 0; i < StandardConnectionDataLength; i++)
                    {
                        writer.Write(packetData.nonce[i]);
                    }
                }
                else if (packetData.activity == ESBHandler.Activity.Command)
                {
                    // An instruction with no mapping is written as the byte value of NOTUSED.
                    writer.Write((byte)GetOpCodeFromInstruction(ToolOp.PacketToolOp().Instruction));
                    writer.Write(ToolOp.Data.AdditionalToArray());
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

                // Only version 1 frames are parsed; other versions leave IncomingOpCode and
                // Additional untouched and still return true.
                if (IncomingESBPacketVersion == 1)
                {
                    var stream = new MemoryStream(packetIn.Slice(ESBHeaderLength, packetIn.Length));

                    using (var reader = new EndianBinaryReader(new BigEndianBitConverter(), stream))
                    {
                        // The first body byte is the opcode; every byte after it belongs to the
                        // instruction's reply data.
                        IncomingOpCode = (Constants.OpCode)reader.ReadByte();

                        var additionals = new System.Collections.Generic.List<byte>();

                        try
                        {
                            // The loop ends only when the reader signals end of stream. Any other
                            // exception escapes to the outer catch, and the method returns false.
                            while (true)
                            {
                                additionals.Add(reader.ReadByte());
                            }
                        }
                        catch (EndOfStreamException)
                        {
                        }

                        // The decoded text replaces Additional. For write, calibration, manual
                        // drive and return-to-normal instructions the decoder yields an empty
                        // string. An instruction it has no case for throws, which is caught here
                        // as false.
                        ToolOp.PacketToolOp().Additional = ToolOp.Data.AdditionalFromArray(additionals.ToArray());
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the <see cref="Constants.OpCode"/> equivalent of a 
        /// tool communication protocol instruction, if any - otherwise none, the protocol doesn't use one
        /// </summary>
        /// <param name="instruction">The instruction</param>
        /// <returns>The equivalent opcode, or NOTUSED if none</returns>
        public static Constants.OpCode GetOpCodeFromInstruction(PacketToolOp.Instructions instruction)
        {
            // Instructions without a case keep NOTUSED. Some targets are not named after their
            // instruction: ReturnToNormalMode maps to CALC_EXIT, and ToolParameters maps to
            // READ_TOOL_CONFIG.
            var opcode = Constants.OpCode.NOTUSED;

            switch (instruction)
            {
                case  PacketToolOp.Instructions.ReadValue:
                    opcode = Constants.OpCode.READ_VALUE;
                    break;
                case PacketToolOp.Instructions.WriteValue:
                    opcode = Constants.OpCode.WRITE_VALUE;
                    break;
                case PacketToolOp.Instructions.CartridgeCalibration:
                    opcode = Constants.OpCode.CART_CALIBRATION;
                    break;
                case  PacketToolOp.Instructions.ManualDrive:
                    opcode = Constants.OpCode.MANUAL_DRIVE;
                    break;
                case PacketToolOp.Instructions.Accelerometer:
                    opcode = Constants.OpCode.ACCELEROMETER;
                    break;
                case PacketToolOp.Instructions.CartridgeIDs:
                    opcode = Constants.OpCode.READ_CARTRIDGE_IDS;
                    break;
                case PacketToolOp.Instructions.CartridgeRecords:
                    opcode = Constants.OpCode.READ_CARTRIDGE_RECORDS;
                    break;
                case PacketToolOp.Instructions.WriteToolConfiguration:
                    opcode = Constants.OpCode.WRITE_TOOL_CONFIG;
                    break;
                case PacketToolOp.Instructions.ReadCartridgeADCs:
                    opcode = Constants.OpCode.READ_CART_ADCS;
                    break;
                case PacketToolOp.Instructions.ReturnToNormalMode:
                    opcode = Constants.OpCode.CALC_EXIT;
                    break;
                case PacketToolOp.Instructions.ToolParameters:
                    opcode = Constants.OpCode.READ_TOOL_CONFIG;
                    break;
            }

            return opcode;
        }

        /// <summary>
        /// For presenting the packet in text form
        /// </summary>
        /// <returns>Representation of the content and structure of the packet</returns>
        public override string ToString()
        {
            // Additional is printed as it stands, so after a successful FromPacket it shows the
            // decoded reply, not the request text.
            return base.ToString() + string.Format(CultureInfo.InvariantCulture, "ToolOp: Tool {0}: {1}\r\n{2}\r\n",
                ToolOp.PacketToolOp().ToolId, ToolOp.PacketToolOp().Instruction, ToolOp.PacketToolOp().Additional);
        }

        /// <summary>
        /// Returns a string with a description of the packet
        /// </summary>
        /// <returns>Description of the packet</returns>
        public override string Description()
        {
            return ToString();
        }

        #endregion
    }
}
