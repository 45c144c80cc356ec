/*
 * Describes a read of one typed value at a 16-bit address, moved as "address,typeCode,value". The
 * value is stored as a long. ToString narrows it to the chosen type before formatting, while Parse
 * stores it unnarrowed.
 */
using System;

namespace TorviTra {
    /// <summary>
    /// Data for a read value request and response
    /// </summary>
    public sealed class ToolOpReadValue : ToolOpData {

        /// <summary>
        /// These hex constants equal 3340 and 3400, the addresses ToolMemory gives to Odometer and
        /// CartId0.
        /// </summary>
        public enum Addresses : int {
            Odometer = 0xD0C,
            CartridgeIds = 0xD48,
        }

        /// <summary>
        /// The wire type code is the declaration position, from 0 for UnsignedByte to 5 for
        /// SignedInt32; reordering these members changes the codes.
        /// </summary>
        public enum Type : byte {
            UnsignedByte,
            UnsignedInt16,
            UnsignedInt32,
            SignedByte,
            SignedInt16,
            SignedInt32,
        }

        public ToolOpReadValue() : base(PacketToolOp.Instructions.ReadValue) {
        }

        private ToolOpReadValue.Type _dataType;
        private ushort _address;
        private long _value;

        /// <summary>
        /// Data type requested or provided
        /// </summary>
        public ToolOpReadValue.Type DataType {
            get { return _dataType; }
            set { _dataType = value; }
        }

        /// <summary>
        /// Address of the data requested
        /// </summary>
        public ushort Address {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// The requested value
        /// </summary>
        public long Value {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Casting the long wraps out-of-range values: 300 as UnsignedByte prints 44, and -1 as
        /// UnsignedInt16 prints 65535. A type code outside the enum leaves v at 0. Address 3340,
        /// type 1 and value 1234 give "3340,1,1234".
        /// </summary>
        public override string ToString() {
            object v = 0;
            switch (_dataType) {
                case ToolOpReadValue.Type.UnsignedByte:
                    v = (byte)_value;
                    break;
                case ToolOpReadValue.Type.UnsignedInt16:
                    v = (ushort)_value;
                    break;
                case ToolOpReadValue.Type.UnsignedInt32:
                    v = (uint)_value;
                    break;
                case ToolOpReadValue.Type.SignedByte:
                    v = (sbyte)_value;
                    break;
                case ToolOpReadValue.Type.SignedInt16:
                    v = (short)_value;
                    break;
                case ToolOpReadValue.Type.SignedInt32:
                    v = (int)_value;
                    break;
            }

            return string.Format("{0},{1},{2}", _address, (int)_dataType, v);
        }

        /// <summary>
        /// Parse a comma-separated string
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            try {
                string[] x = s.Split(',');
                _address = ushort.Parse(x[0]);
                // The byte is cast to the enum without a range check, so codes 6 to 255 are stored
                // as given. The value is parsed as a long and is only narrowed later, by ToString.
                _dataType = (ToolOpReadValue.Type)byte.Parse(x[1]);
                _value = long.Parse(x[2]);
            } catch {
                throw;
            }
        }
    }
}
