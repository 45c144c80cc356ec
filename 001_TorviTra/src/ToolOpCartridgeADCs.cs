using System;
using System.Text;

namespace TorviTra {
    /// <summary>
    /// Data for a get cartridge ADCs requests and responses
    /// </summary>
    public sealed class ToolOpCartridgeADCs : ToolOpData {

        /// <summary>
        /// Both this class and ToolOpReadCartAdcs use the ReadCartridgeADCs instruction.
        /// </summary>
        public ToolOpCartridgeADCs() : base(PacketToolOp.Instructions.ReadCartridgeADCs) {
        }


        /// <summary>
        /// An array of cartridge ADC values
        /// </summary>
        public ushort[] ADC { get; } = new ushort[8];

        public override string ToString() {
            StringBuilder s = new StringBuilder();
            s.Append(ADC[0]);
            for (int i = 1; i < ADC.Length; i++) {
                s.AppendFormat(",{0}", ADC[i]);
            }
            return s.ToString();
        }

        /// <summary>
        /// Parse a comma-separated list
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            try {
                if (s != "") {
                    char[] delim = { ',' };
                    string[] stringAdcs = s.Split(delim);
                    int i = 0;
                    foreach (string adc in stringAdcs) {
                        ADC[i++] = ushort.Parse(adc);
                    }
                }
            } catch {
                throw;
            }
        }
    }
}
