/*
 * Holds one tool configuration record that moves as a single hex string. The nested record decodes
 * hex pairs into a MemoryStream and reads them with a big-endian EndianBinaryReader, and it
 * encodes back the same way. The outer type only forwards Parse, ToString and Description to the
 * single record it owns. It carries the Obsolete attribute, so the compiler warns wherever it is
 * used.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;

namespace TorviTra {

    /// <summary>
    /// Data for a read tool parameters request and response
    /// </summary>
    [Obsolete]
    public sealed class ToolOpToolConfiguration : ToolOpData {

        /// <summary>
        /// Tool configuration
        /// </summary>
        public sealed class ToolConfiguration {

            /// <summary>
            /// Together these fields take 4 + 6 × 1 + 2 + 2 + 1 + 1 + 2 + 2 = 20 bytes, written as
            /// 40 hex characters.
            /// </summary>
            public uint ToolId { get; set; }

            public byte NumCartridges { get; set; }

            public byte WarmupSeconds { get; set; }

            public byte ProgressUpdateFreqHz { get; set; }

            public byte ProgressRxTimeoutSeconds { get; set; }

            public byte PollingIntervalSeconds { get; set; }

            public byte LedFlashIntervalAsleepSeconds { get; set; }

            public ushort BatteryMinOn { get; set; }

            public ushort BatteryMinActive { get; set; }

            public byte NegAdjustMicronsOvershoot { get; set; }

            public byte RFChannel { get; set; }

            public ushort HardwareVersion { get; set; }

            public ushort SoftwareVersion { get; set; }

            /// <summary>
            /// Reads at fixed byte offsets: ToolId 0–3, the six one-byte fields 4–9, BatteryMinOn
            /// 10–11, BatteryMinActive 12–13, NegAdjustMicronsOvershoot 14, RFChannel 15,
            /// HardwareVersion 16–17 and SoftwareVersion 18–19. WriteToBinaryWriter must keep this
            /// order.
            /// </summary>
            public void ReadFromBinaryReader(EndianBinaryReader reader) {
                ToolId = reader.ReadUInt32();
                NumCartridges = reader.ReadByte();
                WarmupSeconds = reader.ReadByte();
                ProgressUpdateFreqHz = reader.ReadByte();
                ProgressRxTimeoutSeconds = reader.ReadByte();
                PollingIntervalSeconds = reader.ReadByte();
                LedFlashIntervalAsleepSeconds = reader.ReadByte();
                BatteryMinOn = reader.ReadUInt16();
                BatteryMinActive = reader.ReadUInt16();
                NegAdjustMicronsOvershoot = reader.ReadByte();
                RFChannel = reader.ReadByte();
                HardwareVersion = reader.ReadUInt16();
                SoftwareVersion = reader.ReadUInt16();
            }

            /// <summary>
            /// Mirrors the read order field for field, so ToString output can be fed back into
            /// Parse.
            /// </summary>
            public void WriteToBinaryWriter(EndianBinaryWriter writer) {
                writer.Write(ToolId);
                writer.Write(NumCartridges);
                writer.Write(WarmupSeconds);
                writer.Write(ProgressUpdateFreqHz);
                writer.Write(ProgressRxTimeoutSeconds);
                writer.Write(PollingIntervalSeconds);
                writer.Write(LedFlashIntervalAsleepSeconds);
                writer.Write(BatteryMinOn);
                writer.Write(BatteryMinActive);
                writer.Write(NegAdjustMicronsOvershoot);
                writer.Write(RFChannel);
                writer.Write(HardwareVersion);
                writer.Write(SoftwareVersion);
            }


            /// <summary>
            /// Each pair of hex characters becomes one byte, so text beginning "0000007B" gives
            /// ToolId 123 under big-endian reading. A string of odd length throws on its last
            /// Substring call. The capacity of 16 grows as needed to hold the 20 bytes.
            /// </summary>
            public void Parse(string source) {
                Stream stream = new MemoryStream(16);
                for (int i = 0; i < source.Length; i = i + 2) {
                    byte b = byte.Parse(source.Substring(i, 2), NumberStyles.HexNumber);
                    stream.WriteByte(b);
                }
                stream.Flush();
                // Rewinds so the reader starts at the first decoded byte rather than at the end of
                // the stream.
                stream.Seek(0, SeekOrigin.Begin);
                EndianBinaryReader reader = new EndianBinaryReader(new BigEndianBitConverter(), stream);
                ReadFromBinaryReader(reader);
            }

            /// <summary>
            /// Encodes all 20 bytes as upper-case hex, giving 40 characters in the form Parse
            /// accepts.
            /// </summary>
            public override string ToString() {

                Stream stream = new MemoryStream(16);
                EndianBinaryWriter writer = new EndianBinaryWriter(new BigEndianBitConverter(), stream);
                WriteToBinaryWriter(writer);
                writer.Flush();
                // Rewinds after writing so the loop reads back every byte from the start.
                stream.Seek(0, SeekOrigin.Begin);
                StringBuilder s = new StringBuilder();
                for (int i = 0; i < stream.Length; i++) {
                    s.Append(stream.ReadByte().ToString("X2"));
                }
                return s.ToString();
            }

            /// <summary>
            /// Adds display units to each value. The battery fields print as a percentage and the
            /// overshoot in micrometres.
            /// </summary>
            public string Description() {
                StringBuilder s = new StringBuilder();
                s.AppendFormat("Tool ID: {0}\r\n", ToolId);
                s.AppendFormat("Num cartridges: {0}\r\n", NumCartridges);
                s.AppendFormat("Warmup: {0} s\r\n", WarmupSeconds);
                s.AppendFormat("Progress update freq: {0} Hz\r\n", ProgressUpdateFreqHz);
                s.AppendFormat("Progress Rx timeout: {0} s\r\n", ProgressRxTimeoutSeconds);
                s.AppendFormat("Polling interval: {0} s\r\n", PollingIntervalSeconds);
                s.AppendFormat("LED flash interval asleep: {0} s\r\n", LedFlashIntervalAsleepSeconds);
                s.AppendFormat("Battery min on: {0}%\r\n", BatteryMinOn);
                s.AppendFormat("Battery min active: {0}%\r\n", BatteryMinActive);
                s.AppendFormat("Neg adjust overshoot: {0} um\r\n", NegAdjustMicronsOvershoot);
                s.AppendFormat("RF Channel: {0}\r\n", RFChannel);
                s.AppendFormat("Hardware version: {0}\r\n", HardwareVersion);
                s.AppendFormat("Software version: {0}\r\n", SoftwareVersion);
                return s.ToString();
            }
        }

        public ToolOpToolConfiguration() : base(PacketToolOp.Instructions.ToolConfiguration) {
        }

        /// <summary>
        /// The single record this wrapper owns. Parse updates it in place, and the Configuration
        /// getter hands out that same instance.
        /// </summary>
        private ToolConfiguration _configuration = new ToolConfiguration();

        /// <summary>
        /// Get the tool configuration prameters
        /// </summary>
        public ToolConfiguration Configuration {
            get { return _configuration; }
        }


        /// <summary>
        /// Parse a comma-separated list
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            // An empty string returns at once and keeps the previously held values.
            if (s == string.Empty) {
                return;
            }

            try {
                _configuration.Parse(s);
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Returns the record's 40-character hex form, so this output round-trips through Parse.
        /// </summary>
        public override string ToString() {
            return _configuration.ToString();
        }

        public override string Description() {
            return _configuration.Description();
        }

    }
}
