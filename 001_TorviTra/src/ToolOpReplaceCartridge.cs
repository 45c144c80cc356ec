/*
 * Holds a replacement table of up to 40 ushort values for one cartridge and sends it in packets of
 * eight. Parse loads the table and sets the packet count. IncrementPacketNumber then steps a
 * zero-based cursor, and GetPacketValues returns the slice under that cursor.
 */
using System;

namespace TorviTra {
    /// <summary>
    /// Data for a replace cartridge request and response
    /// </summary>
    public sealed class ToolOpReplaceCartridge : ToolOpData {

        private ushort _cartridgeId;

        private byte _numValues;

        private byte _packetNumber;

        private byte _numberOfPackets;

        /// <summary>
        /// 255 is the starting value until a caller or Parse sets a position.
        /// </summary>
        private byte _position = 255;

        private ushort[] _values = new ushort[40];

        public ToolOpReplaceCartridge() : base(PacketToolOp.Instructions.ReplaceCartridge) {
        }

        /// <summary>
        /// Position of the adjuster
        /// </summary>
        public byte Position {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// The cartridge ID for the cartridge that we're replacing the table with
        /// </summary>
        public ushort CartridgeId {
            get { return _cartridgeId; }
            set { _cartridgeId = value; }
        }

        /// <summary>
        /// How many values in the entire table
        /// </summary>
        public byte NumValues {
            get { return _numValues; }
            set { _numValues = value; }
        }

        /// <summary>
        /// Get the array of values 
        /// 
        /// Should be 40 entries max
        /// </summary>
        public ushort[] Value {
            get { return _values; }
        }

        public override string ToString() {
            // Writes only the first NumValues entries after position, ID and count, so the output
            // length follows NumValues rather than the 40-slot array.
            string s = string.Format("{0},{1},{2}", _position, _cartridgeId, _numValues);
            for (int i = 0; i < _numValues; i++) {
                s += string.Format(",{0}", _values[i]);
            }
            return s;
        }

        public override string Description() {
            string s = string.Format("{0}, {1}, {2}", _position, _cartridgeId, _numValues);
            for (int i = 0; i < _numValues; i++) {
                s += string.Format(", {0}", _values[i]);
            }
            return s;
        }

        public override void Parse(string s) {
            try {
                string[] x = s.Split(',');
                _position = byte.Parse(x[0]);
                _cartridgeId = ushort.Parse(x[1]);
                _numValues = byte.Parse(x[2]);
                // Reads NumValues entries starting at the fourth field. A count above 40, or fewer
                // fields than the count, throws IndexOutOfRangeException.
                for (int i = 0; i < _numValues; i++) {
                    _values[i] = ushort.Parse(x[3 + i]);
                }

                // Adding 7 before dividing rounds up: 20 values give floor(27 / 8) = 3 packets,
                // and 16 give 2. Only Parse sets this, so changing NumValues or Value directly
                // leaves the packet count unchanged.
                _numberOfPackets = (byte)Math.Floor(((float)_numValues + 7) / 8);
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Reports the cursor as one-based, so the first packet reads as 1.
        /// </summary>
        public byte PacketNumber {
            get { return (byte)(_packetNumber + 1); }
        }

        public byte NumberOfPackets {
            get { return _numberOfPackets; }
        }

        /// <summary>
        /// Moves to the next packet and returns true, or returns false once the cursor is on the
        /// last packet.
        /// </summary>
        public bool IncrementPacketNumber() {
            if (_packetNumber < _numberOfPackets - 1) {
                _packetNumber++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a fresh eight-element array. For every packet but the last it copies eight
        /// values starting at 8 × cursor. For the last packet it copies only the rest: with 20
        /// values, packet index 2 copies 20 − 16 = 4 values and leaves four zeros.
        /// </summary>
        public ushort[] GetPacketValues() {

            ushort[] packetValues;
            int count = 8;
            packetValues = new ushort[count];
            int index = 8 * _packetNumber;
            if (_packetNumber == _numberOfPackets - 1) {
                count = _numValues - index;
            } else {
                count = 8;
            }
            Array.Copy(_values, index, packetValues, 0, count);
            return packetValues;
        }
    }
}
