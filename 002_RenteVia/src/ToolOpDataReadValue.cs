/*
 * Describes a read of one value at a 16-bit address: the address, a type code and the value. It is
 * packed big-endian or converted to JSON through the data contract.
 */
using System.Runtime.Serialization;
using System.IO;
using TorviTra;

namespace RenteVia
{
    [DataContract]
    public class ToolOpDataReadValue : IToolOpData
    {
        #region enum type

        /// <summary>
        /// ToArray writes the code as one byte and FromArray casts the byte back, so a byte with no
        /// listed member still yields a Types value.
        /// </summary>
        public enum Types : byte
        {   //as per json definition (see android code)
            UnsignedByte = 0,
            UnsignedInt16 = 1,
            UnsignedInt32 = 2,
            SignedByte = 3,
            SignedInt16 = 4,
            SignedInt32 = 5,
        }
        #endregion  enum type

        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "address")]
        public ushort Address { get; set; }

        [DataMember(Name = "valueType")]
        public Types DataType { get; set; }

        [DataMember(Name = "value")]
        public int Value { get; set; }

        #endregion  Properties
        public ToolOpDataReadValue()
        {
            Type = "Read value";
        }

        #region IToolOpData member functions

        /// <summary>
        /// Seven bytes: Address (2), type code (1) and Value (4). Value is always written as a
        /// 32-bit signed integer, whatever DataType says. For example, address 0x0012 with code 1
        /// and value 5 gives 00 12 01 00 00 00 05.
        /// </summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var bw = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                bw.Write(this.Address);
                bw.Write((byte)this.DataType);
                bw.Write(this.Value);
                bw.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the same seven-byte layout back in the same order.
        /// </summary>
        public void FromArray(byte[] array)
        {
            MemoryStream stream = new MemoryStream(array);

            using (var br = new EndianBinaryReader(new BigEndianBitConverter(), stream))
            {
                this.Address = br.ReadUInt16();
                this.DataType = (Types)br.ReadByte();
                this.Value = br.ReadInt32();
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
        #endregion  IToolOpData member functions
    }//class
}
