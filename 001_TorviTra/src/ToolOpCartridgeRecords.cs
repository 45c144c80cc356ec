/*
 * Holds a tool-wide counter plus twelve cartridge records, all moved as one comma-separated
 * string. Each record travels as a hex field: record Parse turns hex pairs into bytes in a
 * MemoryStream and reads them with a big-endian EndianBinaryReader, and record ToString writes the
 * fields back with the matching writer and hex-encodes the bytes. The outer Parse splits the
 * string and hands each field to the record already held at that index. The type carries the
 * Obsolete attribute, so the compiler warns wherever it is used.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;

namespace TorviTra {
    /// <summary>
    /// Data for a get cartridge records request and response
    /// </summary>

    [Obsolete("See ToolOpToolParameters")]
    public sealed class ToolOpCartridgeRecords : ToolOpData {

        /// <summary>
        /// One cartridge record. On the wire it takes 2+1+1+2+2+4+2+2 = 16 bytes, written as 32 hex
        /// characters.
        /// </summary>
        public sealed class CartridgeRecord {

            public ushort CartridgeID { get; set; }

            public byte NumberOfCalibrations { get; set; }

            public byte Order { get; set; }

            public byte MaxCurrent { get; set; }

            public ushort NumberOfAdjustmentsPartial { get; set; }

            public ushort NumberOfAdjustmentsComplete { get; set; }

            public uint MicronsMoved { get; set; }

            public ushort DateFirstInstalled { get; set; }

            public ushort DateLastAdjustment { get; set; }

            /// <summary>
            /// Reads the fields in a fixed order and width. The order must match
            /// WriteToBinaryWriter, or a round trip will shift every later field.
            /// </summary>
            public void ReadFromBinaryReader(EndianBinaryReader reader) {
                CartridgeID = reader.ReadUInt16();
                NumberOfCalibrations = reader.ReadByte();
                Order = reader.ReadByte();
                NumberOfAdjustmentsPartial = reader.ReadUInt16();
                NumberOfAdjustmentsComplete = reader.ReadUInt16();
                MicronsMoved = reader.ReadUInt32();
                DateFirstInstalled = reader.ReadUInt16();
                DateLastAdjustment = reader.ReadUInt16();
            }

            /// <summary>
            /// Writes exactly the fields ReadFromBinaryReader reads, in the same order and width,
            /// so ToString output can be fed back into Parse.
            /// </summary>
            public void WriteToBinaryWriter(EndianBinaryWriter writer) {
                writer.Write(CartridgeID);
                writer.Write(NumberOfCalibrations);
                writer.Write(Order);
                writer.Write(NumberOfAdjustmentsPartial);
                writer.Write(NumberOfAdjustmentsComplete);
                writer.Write(MicronsMoved);
                writer.Write(DateFirstInstalled);
                writer.Write(DateLastAdjustment);
            }

            /// <summary>
            /// Consumes two hex characters per byte, so "0012" becomes the bytes 0x00 and 0x12. A
            /// string of odd length throws when Substring reaches its last character. The 16 passed
            /// to MemoryStream is only its initial capacity.
            /// </summary>
            public void Parse(string source) {
                Stream stream = new MemoryStream(16);
                for (int i = 0; i < source.Length; i = i + 2) {
                    byte b = byte.Parse(source.Substring(i, 2), NumberStyles.HexNumber);
                    stream.WriteByte(b);
                }
                stream.Flush();
                // Rewinds to the start, because writing left the position at the end and the
                // reader would otherwise begin there.
                stream.Seek(0, SeekOrigin.Begin);
                // The big-endian converter makes the first two bytes the high and low bytes of
                // CartridgeID: bytes 0x00 and 0x12 give 18.
                EndianBinaryReader reader = new EndianBinaryReader(new BigEndianBitConverter(), stream);
                ReadFromBinaryReader(reader);
            }

            /// <summary>
            /// Serializes big-endian and hex-encodes with two upper-case digits per byte, for
            /// example CartridgeID 18 starts the text with "0012".
            /// </summary>
            public override string ToString() {

                Stream stream = new MemoryStream(16);
                EndianBinaryWriter writer = new EndianBinaryWriter(new BigEndianBitConverter(), stream);
                WriteToBinaryWriter(writer);
                writer.Flush();
                // Rewinds after writing so the loop reads back every byte written, from the first.
                stream.Seek(0, SeekOrigin.Begin);
                StringBuilder s = new StringBuilder();
                for (int i = 0; i < stream.Length; i++) {
                    s.Append(stream.ReadByte().ToString("X2"));
                }
                return s.ToString();
            }

            public string Description() {
                StringBuilder s = new StringBuilder();
                s.AppendFormat("Cartridge ID: {0}\r\n", CartridgeID);
                s.AppendFormat("No. of calibrations: {0}\r\n", NumberOfCalibrations);
                s.AppendFormat("Record order: {0}\r\n", Order);
                s.AppendFormat("No. of partial adjustments: {0}\r\n", NumberOfAdjustmentsPartial);
                s.AppendFormat("No. of complete adjustments: {0}\r\n", NumberOfAdjustmentsComplete);
                s.AppendFormat("Microns moved: {0}\r\n", MicronsMoved);
                s.AppendFormat("Date first installed: {0}\r\n", DateFirstInstalled);
                s.AppendFormat("Date of last adjustment: {0}", DateLastAdjustment);
                return s.ToString();
            }
        }

        /// <summary>
        /// Fixes the record count at twelve. Parse reads exactly this many fields after the
        /// counter.
        /// </summary>
        private const byte _numRecords = 12;

        private CartridgeRecord[] _records;


        /// <summary>
        /// Creates every record up front, so Parse can call Parse on an existing record at each
        /// index without checking for null.
        /// </summary>
        public ToolOpCartridgeRecords() : base(PacketToolOp.Instructions.CartridgeRecords) {
            _records = new CartridgeRecord[_numRecords];
            for (int i = 0; i < _numRecords; i++) {
                _records[i] = new CartridgeRecord();
            }
        }

        /// <summary>
        /// Get the list of cartridge records
        /// </summary>
        public CartridgeRecord[] CartridgeRecords {
            get { return _records; }
        }

        /// <summary>
        /// The first comma-separated field, ahead of the twelve records.
        /// </summary>
        public uint NumAdjustmentProceduresStartedOnTool { get; set; }

        /// <summary>
        /// Parse a comma-separated list
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            // An empty string leaves the counter and all records as they were.
            if (s == string.Empty) {
                return;
            }

            try {
                int i;
                int first = 0;
                int last = s.IndexOf(',');

                // Because first is 0 here, passing last as the length takes everything before the
                // first comma; for "7,0012…" this gives 7. With no comma at all, last is -1 and
                // Substring throws.
                NumAdjustmentProceduresStartedOnTool = uint.Parse(s.Substring(first, last));
                first = last + 1;
                last = s.IndexOf(',', first);

                // Same comma walk as for the counter: each record field ends at the next comma,
                // the last one at the end of the string. Fields after the twelfth are ignored.
                for (i = 0; i < _records.Length; i++) {
                    string substring = s.Substring(first, last - first);
                    _records[i].Parse(substring);
                    if (i < _records.Length - 1) {
                        first = last + 1;
                        last = s.IndexOf(',', first);
                        if (last == -1) {
                            last = s.Length;
                        }
                    }
                }
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Produces the counter followed by twelve 32-character hex fields, in the shape Parse
        /// expects.
        /// </summary>
        public override string ToString() {
            StringBuilder s = new StringBuilder();
            s.AppendFormat("{0}", NumAdjustmentProceduresStartedOnTool);
            foreach (CartridgeRecord record in _records) {
                s.AppendFormat(",{0}", record.ToString());
            }
            return s.ToString();
        }

        /// <summary>
        /// Numbers the records from 0 in their array order and separates them with blank lines.
        /// </summary>
        public override string Description() {
            StringBuilder s = new StringBuilder();
            s.AppendFormat("Adjustments started on tool: {0}\r\n", NumAdjustmentProceduresStartedOnTool);
            int i = 0;
            foreach (CartridgeRecord record in _records) {
                s.AppendFormat("Record {0}\r\n", i++);
                s.Append(record.Description());
                s.Append("\r\n\r\n");
            }
            return s.ToString();
        }
    }
}
