/*
 * Wraps a tool-operation packet. The constructor chooses a ToolOpData type from the packet's
 * instruction and, for most instructions, parses the packet's additional bytes into it. On QUAVIRA
 * devices, write-value and manual-drive operations are also appended as timestamped lines to a log
 * file on the SD card. Instructions not listed in the constructor throw, so no handler exists for
 * them. GetDescription and UpdateRecord follow the same pattern as the other radio handlers.
 */
using System.Diagnostics;
using System;
using TorviTra;
using System.Data.SQLite;
using System.IO;

namespace RenteVia
{
    public sealed class Radio2ToolOpHandler : Radio2Handler
    {
        /// <summary>
        /// This holds the parsed instruction data and is set by every constructor branch that does
        /// not throw.
        /// </summary>
        private ToolOpData _toolOpData;

        internal Radio2ToolOpHandler(PacketToolOp packet) : base(packet)
        {
            // Each case creates the matching data type, so later code can cast _toolOpData by
            // instruction.
            switch(packet.Instruction)
            {
                case TorviTra.PacketToolOp.Instructions.ReplaceCartridge:
                    _toolOpData = new ToolOpReplaceCartridge();
                    // Parse reads the instruction-specific fields from the packet's additional
                    // bytes.
                    _toolOpData.Parse(packet.Additional);
                    break;

                case TorviTra.PacketToolOp.Instructions.ReadCartridgeId:
                    // ReadCartridgeId carries no extra data, so the additional bytes are not
                    // parsed.
                    _toolOpData = new ToolOpData(TorviTra.PacketToolOp.Instructions.ReadCartridgeId);
                    break;

                case TorviTra.PacketToolOp.Instructions.WriteValue:
                    _toolOpData = new ToolOpWriteValue();
                    _toolOpData.Parse(packet.Additional);
                    // On QUAVIRA devices, writes and manual drives are also appended to a log file
                    // on the SD card; an I/O failure here aborts construction.
                    if (QUAVIRAInfo.IsQUAVIRA)
                    {
                        // File.AppendText creates the file if it is missing and adds to the end
                        // otherwise.
                        using (StreamWriter sw = File.AppendText("\\SD Card\\logfile.txt"))
                        {
                            ToolOpWriteValue d = (ToolOpWriteValue)_toolOpData;
                            // Each line is a timestamp, a comma, then text such as "Tool 3: Write
                            // value 10 to address 4", using the parsed value and address.
                            sw.WriteLine(String.Format("{0},Tool {1}: Write value {2} to address {3}", DateTime.Now, packet.ToolId, d.Value, d.Address));
                        }
                    }
                    break;

                case TorviTra.PacketToolOp.Instructions.ReadValue:
                    _toolOpData = new ToolOpReadValue();
                    _toolOpData.Parse(packet.Additional);
                    break;

                case TorviTra.PacketToolOp.Instructions.ManualDrive:
                    _toolOpData = new ToolOpManualDrive();
                    _toolOpData.Parse(packet.Additional);
                    if (QUAVIRAInfo.IsQUAVIRA)
                    {
                        using (StreamWriter sw = File.AppendText("\\SD Card\\logfile.txt"))
                        {
                            ToolOpManualDrive d = (ToolOpManualDrive)_toolOpData;
                            // The manual-drive line records the parsed unit as the pocket and the
                            // parsed duration.
                            sw.WriteLine(String.Format("{0},Tool {1}: Manual drive pocket {2} for {3}", DateTime.Now, packet.ToolId, d.Unit, d.Duration));
                        }
                    }
                    break;

                case TorviTra.PacketToolOp.Instructions.CartridgeIDs:
                    _toolOpData = new ToolOpCartridgeIDs();
                    _toolOpData.Parse(packet.Additional);
                    break;
                case TorviTra.PacketToolOp.Instructions.CartridgeRecords:
                    _toolOpData = new ToolOpCartridgeRecords();
                    _toolOpData.Parse(packet.Additional);
                    break;
                case TorviTra.PacketToolOp.Instructions.ToolConfiguration:
                    _toolOpData = new ToolOpToolConfiguration();
                    _toolOpData.Parse(packet.Additional);
                    break;
                case TorviTra.PacketToolOp.Instructions.ReadCartridgeADCs:
                    _toolOpData = new ToolOpCartridgeADCs();
                    _toolOpData.Parse(packet.Additional);
                    break;
                case TorviTra.PacketToolOp.Instructions.ToolParameters:
                    _toolOpData = new ToolOpToolParameters();
                    _toolOpData.Parse(packet.Additional);
                    break;

                // These three instructions share one case and store only the instruction, with no
                // parsed body.
                case TorviTra.PacketToolOp.Instructions.CartridgeCalibration:
                case TorviTra.PacketToolOp.Instructions.WriteToolConfiguration:
                case TorviTra.PacketToolOp.Instructions.ReturnToNormalMode:
                    // These are checked when their body is built for the tool.
                    _toolOpData = new ToolOpData(packet.Instruction);
                    break;

                default:
                    // Any other instruction stops construction with an exception.
                    throw (new Exception("Tool operation not yet implemented."));
            }
        }

        [Conditional("SHOWTRACE")]
        private void Trace(string msg, string method)
        {
        }

        #region Properties

        /// <summary>
        /// The private setter does nothing; the getter always reads the stored packet.
        /// </summary>
        public PacketToolOp Data { get { return _packet as PacketToolOp; } private set { ; } }

        #endregion
        #region Methods

        internal override string GetDescription()
        {
            // The instruction enum formats by name, for example "ToolOp: Tool 3: WriteValue".
            return String.Format("ToolOp: Tool {0}: {1}", _packet.ToolId, ((PacketToolOp)_packet).Instruction);
        }

        internal override void UpdateRecord()
        {
            try
            {
                // A failed update is logged.
                using (SQLiteCommand updateCommand = _packet.GetUpdateCommand())
                    SQLiteHelper.ExecuteNonQueryTransacted(updateCommand);
            }
            catch (Exception ex)
            {
                // Database failures are logged under TRSGeneralError with the exception message as
                // the parameter.
                LogWrapper.Error<Radio2ToolOpHandler>(EventID.TRSGeneralError, ex, ex.Message);
            }
        }

        #endregion
        #region Type specific properties

        public PacketToolOp PacketToolOp() { return _packet as PacketToolOp; }

        #endregion
    }
}
