using System;

namespace TorviTra {
    /// <summary>
    /// Data for a get cartridge ADCs requests and responses
    /// </summary>
    public sealed class ToolOpReadCartAdcs : ToolOpData {

        /// <summary>
        /// An array of cartridge ADC values
        /// </summary>
        public ushort[] ADC { get; } = new ushort[8];

        public ToolOpReadCartAdcs() : base(PacketToolOp.Instructions.ReadCartridgeADCs) {
        }


        public override string ToString() {
            return string.Join(",", ADC);
        }

        /// <summary>
        /// Parse a comma-separated list
        /// </summary>
        /// <param name="s"></param>
        public override void Parse(string s) {
            try {
                // Split stops at 8 pieces, so any surplus ends up in the 8th field and makes its
                // parse fail rather than running past the array.
                string[] adcStrings = s.Split(new[] { ',' }, 8);
                int i = 0;
                foreach (string adc in adcStrings) {
                    ADC[i++] = ushort.Parse(adc);
                }
            } catch {
                throw;
            }
        }
    }
}
