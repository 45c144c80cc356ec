using System;
using System.Globalization;

namespace TorviTra {
    /// <summary>
    /// Data for a data capture request and response
    /// </summary>
    public sealed class ToolOpDataCapture : ToolOpData {

        public ToolOpDataCapture() : base(PacketToolOp.Instructions.DataCapture) {
        }

        private int _userOpCode;
        private double _value;


        /// <summary>
        /// User opcode
        /// </summary>
        public int UserOpCode {
            get { return _userOpCode; }
            set { _userOpCode = value; }
        }

        /// <summary>
        /// The requested value
        /// </summary>
        public double Value {
            get { return _value; }
            set { _value = value; }
        }

        public override string ToString() {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", _userOpCode, _value);
        }

        /// <summary>
        /// Parse a comma-separated string
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            try {
                string[] x = s.Split(',');
                _userOpCode = int.Parse(x[0]);
                _value = double.Parse(x[1], CultureInfo.InvariantCulture);
            } catch {
                throw;
            }
        }
    }
}
