/*
 * Holds a list of cartridge IDs and converts it to a compact byte form: a count byte, then a
 * second byte written as zero and skipped on read, then each ID as two bytes, high byte first.
 * JSON conversion goes through the data contract.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace RenteVia
{
    [DataContract]
    public class ToolOpDataCartridgeIDs : IToolOpData
    {
        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "cartridgeIDs")]
        public ushort[] CartridgeIDs { get; set; }

        #endregion  Properties
        public ToolOpDataCartridgeIDs()
        {
            Type = "Cartridge IDs";
        }

        #region IToolOpData member functions

        /// <summary>
        /// A null list gives an empty array. For example, IDs {0x1234, 0x0005} give 02 00 12 34 00
        /// 05.
        /// </summary>
        public byte[] ToArray()
        {
            List<byte> values = new List<byte>();

            if (this.CartridgeIDs != null)
            {
                values.Add((byte)this.CartridgeIDs.Length);
                values.Add(0); // dummy (cartridge count)
                foreach(var id in this.CartridgeIDs)
                {
                    values.Add((byte)((id >> 8) & 0xff));
                    values.Add((byte)(id & 0xff));
                }
            }

            return values.ToArray();
        }

        /// <summary>
        /// Entry k is read from array[2 + 2k] as the high byte and array[3 + 2k] as the low byte.
        /// The array must hold at least 2 + 2 × count bytes, and a count of 0 gives an empty list.
        /// </summary>
        public void FromArray(byte[] array)
        {
            byte count = array[0];
            this.CartridgeIDs = new ushort[count];

            for (var index = 2; index < 2 + (count * 2); index += 2)
            {
                this.CartridgeIDs[(index - 2) / 2] = (ushort)(array[index] * 256);
                this.CartridgeIDs[(index - 2) / 2] += (array[index + 1]);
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
}//namespace
