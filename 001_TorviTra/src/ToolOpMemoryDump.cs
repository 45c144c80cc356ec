/*
 * Holds a 120-byte block of memory that begins at BaseAddress and is moved as "address,hex".
 * Callers either fill the block one byte at a time with AddByte or load it from text with Parse.
 * PacketNumber is a plain counter that only IncrementPacket advances.
 */
using System;
using System.Globalization;

namespace TorviTra {
    /// <summary>
    /// Data for a memory dump request and response
    /// </summary>
    public sealed class ToolOpMemoryDump : ToolOpData {

        private ushort _baseAddress;
        private byte[] _data = new byte[_range];
        private int _nextAdd;
        private int _packetNumber;
        private const int _range = 120;

        public ToolOpMemoryDump() : base(PacketToolOp.Instructions.MemoryDump) {
        }

        /// <summary>
        /// Get or set the base address for this packet
        /// </summary>
        public ushort BaseAddress {
            get { return _baseAddress; }

            set { _baseAddress = value; }
        }

        public byte[] Data {
            get { return _data; }
        }

        public int PacketNumber {
            get { return _packetNumber; }
        }

        public int Range {
            get { return _range; }
        }

        /// <summary>
        /// Writes at the next free index. Nothing resets that index, so the 121st call throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void AddByte(byte b) {
            _data[_nextAdd++] = b;
        }

        public void IncrementPacket() {
            _packetNumber++;
        }

        public override void Parse(string s) {
            try {
                string[] x = s.Split(',');
                _baseAddress = ushort.Parse(x[0]);
                // Stops after 120 bytes or when no full hex pair remains. A trailing odd character
                // is ignored, and bytes past the input keep their earlier values. For example,
                // "3328,0A0B" sets the first two bytes to 10 and 11.
                for (int i = 0; i < _data.Length && i * 2 + 1 < x[1].Length; i++) {
                    _data[i] = byte.Parse(x[1].Substring(i * 2, 2), NumberStyles.HexNumber);
                }
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Writes all 120 bytes, so the output has 240 hex characters after the comma whatever the
        /// input length was.
        /// </summary>
        public override string ToString() {
            string s = string.Format("{0},", _baseAddress);
            foreach (byte b in _data) {
                s += b.ToString("X2");
            }
            return s;
        }
    }
}
