/*
 * Carries a unit number and a signed duration for a manual drive instruction, written as
 * "unit,duration"; for example Unit 2 and Duration -5 give "2,-5", and Parse reads that text back.
 */
using System;

namespace TorviTra {
    /// <summary>
    /// Data for a manual drive request and response
    /// </summary>
    public sealed class ToolOpManualDrive : ToolOpData {

        public enum Type : byte {
            UnsignedByte,
            UnsignedInt16,
            UnsignedInt32,
            SignedByte,
            SignedInt16,
            SignedInt32,
        }

        public ToolOpManualDrive() : base(PacketToolOp.Instructions.ManualDrive) {
        }

        private byte _unit;
        private sbyte _duration;

        public byte Unit {
            get { return _unit; }
            set { _unit = value; }
        }

        public sbyte Duration {
            get { return _duration; }
            set { _duration = value; }
        }

        public override string ToString() {
            return string.Format("{0},{1}", _unit, _duration);
        }

        /// <summary>
        /// Needs at least two fields: a missing second field throws IndexOutOfRangeException. A
        /// value outside the byte range (0–255) or sbyte range (-128–127) throws OverflowException.
        /// Either exception is rethrown unchanged.
        /// </summary>
        public override void Parse(string s) {
            try {
                string[] x = s.Split(',');
                _unit = byte.Parse(x[0]);
                _duration = sbyte.Parse(x[1]);
            } catch {
                throw;
            }
        }
    }
}
