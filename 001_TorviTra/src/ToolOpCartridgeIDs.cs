/*
 * Holds eight cartridge IDs that Parse fills in place from a comma-separated string; ToString
 * joins the same array back with commas.
 */
using System;
using System.Linq;

namespace TorviTra {
    /// <summary>
    /// Data for a get cartridge IDs request and response
    /// </summary>
    public sealed class ToolOpCartridgeIDs : ToolOpData {
        private ushort[] _ids = new ushort[8];

        public ToolOpCartridgeIDs() : base(PacketToolOp.Instructions.CartridgeIDs) {
        }

        /// <summary>
        /// An array of cartridge IDs
        /// </summary>
        public ushort[] CartridgeID {
            get { return _ids; }
        }

        /// <summary>
        /// Parse a comma-separated list
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            if (s == string.Empty)
                return;
            try {
                int i;
                int first = 0;
                // Each field runs from first up to the next comma, and the final field runs to the
                // end of the string. At least eight fields are needed: a string with no comma
                // throws on the first Substring call. Fields after the eighth are ignored, so
                // "1,2,3,4,5,6,7,8,9" yields 1 through 8.
                int last = s.IndexOf(',');
                for (i = 0; i < _ids.Length; i++) {
                    _ids[i] = ushort.Parse(s.Substring(first, last - first));
                    if (i < _ids.Length - 1) {
                        first = last + 1;
                        last = s.IndexOf(',', first);
                        if (last == -1)
                            last = s.Length;
                    }
                }
            } catch {
                throw;
            }
        }

        public override string ToString() {
            return string.Join(",", (from x in _ids select x.ToString()).ToArray());
        }
    }
}
