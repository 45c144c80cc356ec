/*
 * Holds eight 16-bit ADC readings in a fixed-length array and converts them to 16 big-endian
 * bytes, or to JSON through the data contract.
 */
using System.Runtime.Serialization;
using System.IO;
using TorviTra;

namespace RenteVia
{
    [DataContract]
    public class ToolOpDataReadCartridgeADCs : IToolOpData
    {
        [DataMember(Name = "adc")]
        public ushort[] ADC { get; } = new ushort[8];

        public ToolOpDataReadCartridgeADCs()
        {
            Type = "Cartridge ADCs";
        }

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var bw = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                foreach(var adcValue in this.ADC)
                {
                    bw.Write(adcValue);
                }
                bw.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return stream.ToArray();
            }
        }
                
        /// <summary>
        /// Reads exactly eight values, and any bytes after the first 16 are ignored.
        /// </summary>
        public void FromArray(byte[] array)
        {
            MemoryStream stream = new MemoryStream(array);

            using (var br = new EndianBinaryReader(new BigEndianBitConverter(), stream))
            {
                for (var index =0; index < 8; index++)
                {
                    this.ADC[index] = br.ReadUInt16();
                }
            }
        }

        public string ToJSON()
        {
            return ExtensionsJson.Serialise(this);
        }

        public void FromJSON(string json)
        {
            ExtensionsJson.Deserialise(this, json);
        }
    }//class
}
