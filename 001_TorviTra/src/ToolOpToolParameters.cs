/*
 * Converts a tool's configuration block and its twelve cartridge records between field values, a
 * compact text form and a readable report. Each nested type turns its fields into a fixed sequence
 * of bytes through an EndianBinaryReader or EndianBinaryWriter built on a BigEndianBitConverter.
 * Parse and ToString move those bytes to and from upper-case hex pairs. The outer class joins the
 * parameter hex, a decimal count of started adjustment procedures and the twelve record hex
 * strings with commas, and its Parse and ToString share that layout, so ToString output can be fed
 * back to Parse. Parse fills the existing objects in place rather than creating new ones.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace TorviTra
{
    public sealed class ToolOpToolParameters : ToolOpData
    {
        /// <summary>
        /// Holds a 19-byte configuration block: a 4-byte ToolId, eleven single-byte settings and
        /// two 2-byte version numbers, written and read in the order the properties are declared.
        /// </summary>
        public sealed class ToolParameters
        {
            public UInt32 ToolId { get; set; }
            public byte NumCartridges { get; set; }
            public byte WarmupSeconds { get; set; }
            public byte ProgressUpdateFreqHz { get; set; }
            public byte ProgressRxTimeoutSeconds { get; set; }
            public byte PollingIntervalSeconds { get; set; }
            public byte LedFlashIntervalAsleepSeconds { get; set; }
            public byte BatteryMinOn { get; set; } // tenths of a volt
            public byte BatteryMinActive { get; set; } // tenths of a volt
            public byte CurrentMaxDurationSeconds { get; set; }
            public byte NegAdjustMicronsOvershoot { get; set; }
            public byte RFChannel { get; set; }
            public UInt16 HardwareVersion { get; set; }
            public UInt16 SoftwareVersion { get; set; }

            /// <summary>
            /// Reads the fields in exactly the order WriteToBinaryWriter writes them. Changing the
            /// order, adding a field or changing a property's type in one method but not the other
            /// shifts every later field in the byte layout.
            /// </summary>
            public void ReadFromBinaryReader(EndianBinaryReader reader)
            {
                ToolId = reader.ReadUInt32();
                NumCartridges = reader.ReadByte();
                WarmupSeconds = reader.ReadByte();
                ProgressUpdateFreqHz = reader.ReadByte();
                ProgressRxTimeoutSeconds = reader.ReadByte();
                PollingIntervalSeconds = reader.ReadByte();
                LedFlashIntervalAsleepSeconds = reader.ReadByte();
                BatteryMinOn = reader.ReadByte();
                BatteryMinActive = reader.ReadByte();
                CurrentMaxDurationSeconds = reader.ReadByte();
                NegAdjustMicronsOvershoot = reader.ReadByte();
                RFChannel = reader.ReadByte();
                HardwareVersion = reader.ReadUInt16();
                SoftwareVersion = reader.ReadUInt16();
            }

            public void WriteToBinaryWriter(EndianBinaryWriter writer)
            {
                writer.Write(ToolId);
                writer.Write(NumCartridges);
                writer.Write(WarmupSeconds);
                writer.Write(ProgressUpdateFreqHz);
                writer.Write(ProgressRxTimeoutSeconds);
                writer.Write(PollingIntervalSeconds);
                writer.Write(LedFlashIntervalAsleepSeconds);
                writer.Write(BatteryMinOn);
                writer.Write(BatteryMinActive);
                writer.Write(CurrentMaxDurationSeconds);
                writer.Write(NegAdjustMicronsOvershoot);
                writer.Write(RFChannel);
                writer.Write(HardwareVersion);
                writer.Write(SoftwareVersion);
            }

            /// <summary>
            /// Turns a string of hex pairs into bytes and reads them as the fields, so 38 hex
            /// digits fill the whole block. An odd-length string makes the last Substring call
            /// throw, and a non-hex pair makes Byte.Parse throw. Bytes after the first 19 are never
            /// read.
            /// </summary>
            public void Parse(string source)
            {
                Stream s = new MemoryStream(32);

                for (int i = 0; i < source.Length; i += 2)
                {
                    byte b = Byte.Parse(source.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    s.WriteByte(b);
                }

                s.Flush();
                // Rewinds to the start, because writing left the position at the end and the
                // reader would otherwise find nothing to read.
                s.Seek(0, SeekOrigin.Begin);

                EndianBinaryReader reader = new EndianBinaryReader(new BigEndianBitConverter(), s);

                ReadFromBinaryReader(reader);
            }

            /// <summary>
            /// Produces 38 upper-case hex digits, two per byte, in the layout Parse accepts, so
            /// Parse(ToString()) restores every field.
            /// </summary>
            public override string ToString()
            {
                Stream s = new MemoryStream(16);

                EndianBinaryWriter writer = new EndianBinaryWriter(new BigEndianBitConverter(), s);

                WriteToBinaryWriter(writer);

                writer.Flush();
                s.Seek(0, SeekOrigin.Begin);

                StringBuilder sb = new StringBuilder();
                // Length is the 19 bytes written, and each ReadByte advances from the position set
                // back to zero above.
                for (int i = 0; i < s.Length; i++)
                {
                    // X2 gives two upper-case digits per byte, zero-padded, so a byte of 10 is
                    // written as 0A.
                    sb.Append(s.ReadByte().ToString("X2"));
                }

                return sb.ToString();
            }

            public string Description()
            {
                StringBuilder s = new StringBuilder();
                s.AppendFormat("Tool ID: {0}\r\n", ToolId);
                s.AppendFormat("Num cartridges: {0}\r\n", NumCartridges);
                s.AppendFormat("Warmup: {0} s\r\n", WarmupSeconds);
                s.AppendFormat("Progress update freq: {0} Hz\r\n", ProgressUpdateFreqHz);
                s.AppendFormat("Progress Rx timeout: {0} s\r\n", ProgressRxTimeoutSeconds);
                s.AppendFormat("Polling interval: {0} s\r\n", PollingIntervalSeconds);
                s.AppendFormat("LED flash interval asleep: {0} s\r\n", LedFlashIntervalAsleepSeconds);
                // The battery fields are tenths of a volt, so a stored 36 is shown as 36 (=3.6V).
                s.AppendFormat("Battery min on: {0} (={1:0.0}V)\r\n", BatteryMinOn, BatteryMinOn / 10.0);
                s.AppendFormat("Battery min active: {0} (={1:0.0}V)\r\n", BatteryMinActive, BatteryMinActive / 10.0);
                s.AppendFormat("Max current duration: {0} s\r\n", CurrentMaxDurationSeconds);
                s.AppendFormat("Neg adjust overshoot: {0} um\r\n", NegAdjustMicronsOvershoot);
                s.AppendFormat("RF Channel: {0}\r\n", RFChannel);
                s.AppendFormat("Hardware version: {0}\r\n", HardwareVersion);
                s.AppendFormat("Software version: {0}\r\n", SoftwareVersion);
                
                return s.ToString();
            }
        }

        /// <summary>
        /// Holds one 14-byte cartridge record: a 2-byte ID, two single bytes, a 2-byte adjustment
        /// count, a 4-byte micron total and two 2-byte day counts.
        /// </summary>
        public sealed class CartridgeRecord
        {
            public UInt16 CartridgeID { get; set; }
            public byte MeanCurrent { get; set; }
            public byte Order { get; set; }
            public UInt16 NumberOfAdjustmentsComplete { get; set; }
            public UInt32 MicronsMoved { get; set; }
            public UInt16 DateFirstInstalled { get; set; }
            public UInt16 DateLastAdjustment { get; set; }

            public void ReadFromBinaryReader(EndianBinaryReader reader)
            {
                CartridgeID = reader.ReadUInt16();
                MeanCurrent = reader.ReadByte();
                Order = reader.ReadByte();
                NumberOfAdjustmentsComplete = reader.ReadUInt16();
                MicronsMoved = reader.ReadUInt32();
                DateFirstInstalled = reader.ReadUInt16();
                DateLastAdjustment = reader.ReadUInt16();
            }
            public void WriteToBinaryWriter(EndianBinaryWriter writer)
            {
                writer.Write(CartridgeID);
                writer.Write(MeanCurrent);
                writer.Write(Order);
                writer.Write(NumberOfAdjustmentsComplete);
                writer.Write(MicronsMoved);
                writer.Write(DateFirstInstalled);
                writer.Write(DateLastAdjustment);
            }

            /// <summary>
            /// Works like ToolParameters.Parse, here with 28 hex digits for the 14 bytes of a
            /// record.
            /// </summary>
            public void Parse(string source)
            {
                Stream s = new MemoryStream(16);

                for (int i = 0; i < source.Length; i += 2)
                {
                    byte b = Byte.Parse(source.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    s.WriteByte(b);
                }

                s.Flush();
                s.Seek(0, SeekOrigin.Begin);

                EndianBinaryReader reader = new EndianBinaryReader(new BigEndianBitConverter(), s);

                ReadFromBinaryReader(reader);
            }

            /// <summary>
            /// Gives 28 upper-case hex digits in the layout Parse reads back.
            /// </summary>
            public override string ToString()
            {
                Stream s = new MemoryStream(16);

                EndianBinaryWriter writer = new EndianBinaryWriter(new BigEndianBitConverter(), s);

                WriteToBinaryWriter(writer);

                writer.Flush();
                s.Seek(0, SeekOrigin.Begin);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < s.Length; i++)
                {
                    sb.Append(s.ReadByte().ToString("X2"));
                }

                return sb.ToString();
            }

            public string Description()
            {
                StringBuilder s = new StringBuilder();

                s.AppendFormat("Cartridge ID: {0}\r\n", CartridgeID);
                s.AppendFormat("Mean current: {0}\r\n", MeanCurrent);
                s.AppendFormat("Record order: {0}\r\n", Order);
                s.AppendFormat("No. of complete adjustments: {0}\r\n", NumberOfAdjustmentsComplete);
                s.AppendFormat("Microns moved: {0}\r\n", MicronsMoved);
                // Both date fields are counts of whole days added to the base date fixed in this
                // code, so a stored 31 shows the day 31 days after that base. ToShortDateString
                // formats it in the current culture.
                s.AppendFormat("Date first installed: {0}\r\n", (new DateTime(2020, 1, 1) + new TimeSpan(DateFirstInstalled, 0, 0, 0)).ToShortDateString());
                // This last line has no trailing line break, because the outer Description adds
                // its own separator after each record.
                s.AppendFormat("Date of last adjustment: {0}",(new DateTime(2020, 1, 1) + new TimeSpan(DateLastAdjustment, 0, 0, 0)).ToShortDateString());

                return s.ToString();
            }
        }

        /// <summary>
        /// Fixed record count: the constructor, Parse, ToString and Description all work on exactly
        /// this many records.
        /// </summary>
        private const byte _numRecords = 12;
        private CartridgeRecord[] _records;
        private ToolParameters _parameters = new ToolParameters();

        /// <summary>
        /// Creates every record up front, so Parse can fill each slot in place and ToString never
        /// meets a null entry.
        /// </summary>
        public ToolOpToolParameters() : base(PacketToolOp.Instructions.ToolParameters)
        {
            _records = new CartridgeRecord[_numRecords];
            for (int i = 0; i < _numRecords; i++)
            {
                _records[i] = new CartridgeRecord();
            }
        }

        public ToolParameters Parameters { get { return _parameters; } }

        /// <summary>
        /// Expects the text form made by ToString: parameter hex, the decimal adjustment count,
        /// then twelve record hex strings, all separated by commas. An empty string leaves every
        /// field unchanged. Fields are filled as they are reached, so if a later part fails, the
        /// earlier ones keep their new values.
        /// </summary>
        public override void Parse(string s)
        {
            if (s == string.Empty)
                return;

            try
            {
                int start = 0;
                // With no comma at all, IndexOf returns -1 and the Substring below throws.
                int commaPos = s.IndexOf(',');

                //parse in the tool parameters
                string str = s.Substring(start, commaPos);
                // The first part goes to ToolParameters.Parse, so it must be the 38 hex digits of
                // that block.
                _parameters.Parse(str);

                start = commaPos + 1;
                commaPos = s.IndexOf(',', start);

                str = s.Substring(start, commaPos - start);
                // The second part must be a decimal number that fits a UInt32, or UInt32.Parse
                // throws.
                NumAdjustmentProceduresStartedOnTool = UInt32.Parse(str);

                start = commaPos + 1;
                commaPos = s.IndexOf(',', start);

                // When no further comma is found, the string's length stands in for it, which lets
                // the final record run to the end. With fewer than twelve records the next search
                // starts past the end and throws. Text after a comma that follows the twelfth
                // record is left unread.
                for (int i = 0; i < _records.Length; i++)
                {
                    str = s.Substring(start, commaPos - start);
                    _records[i].Parse(str);

                    if (i < (_records.Length - 1))
                    {
                        start = commaPos + 1;
                        commaPos = s.IndexOf(',', start);
                        if (commaPos == -1)
                            commaPos = s.Length;
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the comma-separated layout Parse reads. Each record is prefixed with a comma, so
        /// no trailing comma is produced.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.AppendFormat("{0},", _parameters.ToString());
            s.AppendFormat("{0}", NumAdjustmentProceduresStartedOnTool);
            foreach(var record in _records)
            {
                s.AppendFormat(",{0}", record.ToString());
            }

            return s.ToString();
        }

        /// <summary>
        /// Reports the parameters, then the adjustment count, then each record numbered from 0,
        /// with a blank line after each record.
        /// </summary>
        public override string Description()
        {
            StringBuilder s = new StringBuilder();
            
            s.Append(_parameters.Description());
            s.AppendLine();
            s.AppendFormat("Adjustments started on tool: {0}\r\n\r\n", NumAdjustmentProceduresStartedOnTool);
            int i = 0;

            foreach(var record in _records)
            {
                s.AppendFormat("Record {0}\r\n", i++);
                s.Append(record.Description());
                s.Append("\r\n\r\n");
            }

            return s.ToString();
        }

        /// <summary>
        /// Returns the internal array itself, so changes made through it show up in ToString and
        /// Description.
        /// </summary>
        public CartridgeRecord[] CartridgeRecords { get { return _records; } }
        public UInt32 NumAdjustmentProceduresStartedOnTool { get; set; }
    }
}
