// Device stand-in for one radio-2 robotic tool, which is not in this repository. It answers the
// frames RenteVia sends the way RenteVia's parsers read them, from state it keeps.
using System;
using System.IO;
using System.Text;
using RenteVia;
using TorviTra;

namespace ToolRadio
{
    /// <summary>
    /// One tool: memory at ToolMemory2's addresses, a battery, and eight units (pockets), each with
    /// a cartridge ID in memory, a position and a status. A command is carried out when it arrives
    /// and its result is sent as the Done frame of a later progress poll; while a unit is still
    /// moving, a poll gets the short progress ack.
    /// </summary>
    public sealed class SimulatedTool
    {
        #region Fields and constructor

        private const int _units = 8;
        /// <summary>
        /// A unit's full travel; its offset is its position as a percentage of this.
        /// </summary>
        private const int _travelMicrons = 2000;
        private const int _micronsPerSecond = 200;
        private const ushort _cartridgeIdAddress = 0x64;
        private const ushort _adjustmentsStartedAddress = 0x200;

        private readonly EndianBitConverter _converter = new BigEndianBitConverter();
        /// <summary>
        /// Every ushort address, with room for a 4-byte value at the last one.
        /// </summary>
        private readonly byte[] _memory = new byte[0x10000 + 3];
        private readonly int[] _positions = new int[_units];
        private readonly Constants.UnitStatus[] _unitStatuses = new Constants.UnitStatus[_units];
        private byte _batteryLevel = 100;
        /// <summary>
        /// Opcode and body of the Done frame for the command carried out last; null when none.
        /// </summary>
        private byte[] _result;
        private DateTime _busyUntil;

        public SimulatedTool(int toolId)
        {
            WriteMemory(0, ToolOpDataReadValue.Types.UnsignedInt32, toolId);
            _memory[0x04] = _units;
            _memory[0x0e] = 4;
            WriteMemory(0x10, ToolOpDataReadValue.Types.UnsignedInt16, 3);
            WriteMemory(0x12, ToolOpDataReadValue.Types.UnsignedInt16, 0x0105);

            // Six of the eight pockets hold a cartridge, each at mid travel.
            for (var unit = 0; unit < _units; unit++)
            {
                var cartridgeId = unit < 6 ? toolId % 1000 * 10 + unit + 1 : 0;
                WriteMemory((ushort)(_cartridgeIdAddress + 2 * unit), ToolOpDataReadValue.Types.UnsignedInt16, cartridgeId);
                _positions[unit] = _travelMicrons / 2;
                _unitStatuses[unit] = Constants.UnitStatus.UNT_OK;
            }
        }

        #endregion  Fields and constructor

        /// <summary>
        /// The answer to one frame addressed to this tool, or null when the tool stays silent.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            switch ((ESBHandler.Activity)frame[(int)ESBHeader.ESBPacketOffset.Activity])
            {
                case ESBHandler.Activity.Connect:
                    return Encoding.ASCII.GetBytes("\nCONNECTED");

                case ESBHandler.Activity.Command:
                    _result = CarryOut(frame.Slice(ESBHeader.ESBHeaderLength, frame.Length));
                    // A command the tool does not know is not acknowledged.
                    return _result == null ? null : Encoding.ASCII.GetBytes("\aCMDACK");

                case ESBHandler.Activity.Progress:
                    if (_result == null)
                    {
                        return null;
                    }
                    if (DateTime.UtcNow < _busyUntil)
                    {
                        return new byte[] { 3, 1, (byte)ESBHandler.Activity.Progress };
                    }
                    var done = DoneFrame(frame, _result);
                    _result = null;
                    return done;
            }

            return null;
        }

        #region Commands

        /// <summary>
        /// Carries out a command (opcode and body) and returns the opcode and body of its result.
        /// </summary>
        private byte[] CarryOut(byte[] command)
        {
            var reader = new EndianBinaryReader(_converter, new MemoryStream(command, 1, command.Length - 1));

            switch ((Constants.OpCode)command[0])
            {
                case Constants.OpCode.TOOL_STATUS:
                    return StatusReport();

                case Constants.OpCode.ACT_ADJUST:
                    Adjust(reader);
                    return StatusReport();

                case Constants.OpCode.READ_VALUE:
                {
                    var address = reader.ReadUInt16();
                    var type = (ToolOpDataReadValue.Types)reader.ReadByte();
                    var value = new ToolOpDataReadValue { Address = address, DataType = type, Value = ReadMemory(address, type) };
                    return Result(command[0], value.ToArray());
                }

                case Constants.OpCode.WRITE_VALUE:
                {
                    var address = reader.ReadUInt16();
                    var type = (ToolOpDataReadValue.Types)reader.ReadByte();
                    WriteMemory(address, type, reader.ReadInt32());
                    return Result(command[0], new byte[0]);
                }

                case Constants.OpCode.MANUAL_DRIVE:
                {
                    var drive = new ToolOpDataManualDrive();
                    drive.FromArray(command.Slice(1, command.Length));
                    if (drive.Pocket < _units && CartridgeId(drive.Pocket) != 0)
                    {
                        Move(drive.Pocket, drive.Direction * drive.Duration * _micronsPerSecond);
                        _unitStatuses[drive.Pocket] = Constants.UnitStatus.UNT_PARTADJ;
                        _busyUntil = DateTime.UtcNow.AddSeconds(drive.Duration);
                    }
                    return Result(command[0], new byte[0]);
                }
            }

            return null;
        }

        /// <summary>
        /// Body: flags, eight big-endian adjustments in microns, then a day stamp. Each flagged unit
        /// that holds a cartridge moves; a unit that reaches the end of its travel reports the
        /// target it could not reach.
        /// </summary>
        private void Adjust(EndianBinaryReader reader)
        {
            var flags = reader.ReadByte();
            var longest = 0;

            for (var unit = 0; unit < _units; unit++)
            {
                var adjustment = (short)reader.ReadUInt16();
                if ((flags & (1 << unit)) == 0 || CartridgeId(unit) == 0)
                {
                    continue;
                }

                var moved = Move(unit, adjustment);
                longest = Math.Max(longest, Math.Abs(moved));
                if (moved == adjustment)
                {
                    _unitStatuses[unit] = Constants.UnitStatus.UNT_ADJUSTOK;
                }
                else
                {
                    _unitStatuses[unit] = adjustment < 0 ? Constants.UnitStatus.UNT_TARGET_TOO_LOW : Constants.UnitStatus.UNT_TARGET_TOO_HIGH;
                }
            }

            WriteMemory(_adjustmentsStartedAddress, ToolOpDataReadValue.Types.UnsignedInt32, ReadMemory(_adjustmentsStartedAddress, ToolOpDataReadValue.Types.UnsignedInt32) + 1);
            _busyUntil = DateTime.UtcNow.AddMilliseconds(longest * 1000 / _micronsPerSecond);
        }

        /// <summary>
        /// Moves a unit within its travel, spending 1 % of battery, and returns the microns moved.
        /// </summary>
        private int Move(int unit, int microns)
        {
            var from = _positions[unit];
            _positions[unit] = Math.Max(0, Math.Min(_travelMicrons, from + microns));
            _batteryLevel = (byte)Math.Max(0, _batteryLevel - 1);

            return _positions[unit] - from;
        }

        /// <summary>
        /// Bar status (0: no fault), battery level, then one 16-byte record per unit: cartridge ID,
        /// pocket, offset, status, and eleven bytes this stand-in does not keep.
        /// </summary>
        private byte[] StatusReport()
        {
            var stream = new MemoryStream();
            using (var writer = new EndianBinaryWriter(_converter, stream))
            {
                writer.Write((byte)0);
                writer.Write(_batteryLevel);
                for (var unit = 0; unit < _units; unit++)
                {
                    var cartridgeId = CartridgeId(unit);
                    writer.Write(cartridgeId);
                    writer.Write((byte)unit);
                    writer.Write((byte)(_positions[unit] * 100 / _travelMicrons));
                    writer.Write((byte)(cartridgeId == 0 ? Constants.UnitStatus.UNT_NO_CART : _unitStatuses[unit]));
                    writer.Write(new byte[11]);
                }
                writer.Flush();
            }

            return stream.ToArray();
        }

        #endregion  Commands

        #region Frames and memory

        private static byte[] Result(byte opcode, byte[] body)
        {
            var result = new byte[1 + body.Length];
            result[0] = opcode;
            body.CopyTo(result, 1);
            return result;
        }

        /// <summary>
        /// The poll's header with activity Done and the length of the whole frame, then the result.
        /// </summary>
        private static byte[] DoneFrame(byte[] poll, byte[] result)
        {
            var frame = new byte[ESBHeader.ESBHeaderLength + result.Length];
            Array.Copy(poll, frame, ESBHeader.ESBHeaderLength);
            frame[(int)ESBHeader.ESBPacketOffset.PacketLength] = (byte)frame.Length;
            frame[(int)ESBHeader.ESBPacketOffset.Activity] = (byte)ESBHandler.Activity.Done;
            result.CopyTo(frame, ESBHeader.ESBHeaderLength);

            return frame;
        }

        private ushort CartridgeId(int unit)
        {
            return (ushort)ReadMemory((ushort)(_cartridgeIdAddress + 2 * unit), ToolOpDataReadValue.Types.UnsignedInt16);
        }

        /// <summary>
        /// Types 0 to 5 are 1, 2 and 4 bytes unsigned, then 1, 2 and 4 bytes signed.
        /// </summary>
        private static int Size(ToolOpDataReadValue.Types type)
        {
            return 1 << ((int)type % 3);
        }

        private int ReadMemory(ushort address, ToolOpDataReadValue.Types type)
        {
            var value = _converter.ToInt64(_memory, address, Size(type));

            switch (type)
            {
                case ToolOpDataReadValue.Types.SignedByte:
                    return (sbyte)value;
                case ToolOpDataReadValue.Types.SignedInt16:
                    return (short)value;
                default:
                    return unchecked((int)value);
            }
        }

        private void WriteMemory(ushort address, ToolOpDataReadValue.Types type, int value)
        {
            _converter.GetBytes(value, Size(type)).CopyTo(_memory, address);
        }

        #endregion  Frames and memory
    }
}
