/*
 * Carries one cartridge's calibration: pocket, cartridge ID, a list of ADC values and five tuning
 * figures. Parse fills it from a comma-separated line, and ToArray and FromArray convert it to and
 * from a big-endian byte layout. ToJSON and FromJSON go through the data contract, where only
 * Type, Pocket, CartridgeId, Values and Timestamp carry DataMember names.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using TorviTra;

namespace RenteVia
{
    [DataContract]
    public class ToolOpDataCartridgeCalibration : IToolOpData
    {
        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "pocket")]
        public byte Pocket { get; set; }

        [DataMember(Name = "cartridgeId")]
        public ushort CartridgeId { get; set; }

        [DataMember(Name = "values")]
        public ushort[] Values { get; set; }

        [DataMember(Name = "timestamp")]
        public ushort Timestamp { get; set; }

        /// <summary>
        /// Set only by FromArray and Parse, because the setters of the five tuning figures are
        /// private.
        /// </summary>
        public ushort MinAdcPerSec { get; private set; }

        public ushort MaxAdcPerSec { get; private set; }

        public byte CurrentCal { get; private set; }

        public byte SlowApproachUm { get; private set; }

        public byte SlowApproachPercent { get; private set; }
        #endregion  Properties

        public ToolOpDataCartridgeCalibration()
        {
            Type = "Cartridge calibration";
        }

        #region IToolOpData member functions

        /// <summary>
        /// Layout: CartridgeId (2 bytes), timestamp (2), Pocket (1), value count (1), MinAdcPerSec
        /// (2), MaxAdcPerSec (2), then CurrentCal, SlowApproachUm and SlowApproachPercent (1 each),
        /// then 2 per value. With 32 values that is 13 + 64 = 77 bytes.
        /// </summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var bw = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                bw.Write(this.CartridgeId);
                // The stamp written is the current time from Timestamp2, not the Timestamp
                // property, so FromArray on the result reads back the time of writing.
                ushort now = Timestamp2.UtcNow();
                bw.Write(now);
                bw.Write(this.Pocket);
                // The count takes one byte, so FromArray can read back at most 255 values.
                bw.Write((byte)this.Values.Length);
                bw.Write(this.MinAdcPerSec);
                bw.Write(this.MaxAdcPerSec);
                bw.Write(this.CurrentCal);
                bw.Write(this.SlowApproachUm);
                bw.Write(this.SlowApproachPercent);
                foreach(var v in this.Values)
                {
                    bw.Write(v);
                }
                bw.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return stream.ToArray();
            }//using bw
        }//ToArray

        /// <summary>
        /// Reads fields in the order ToArray writes them. The values array is sized from the count
        /// byte before the five fixed fields are read, and the values themselves come last.
        /// </summary>
        public void FromArray(byte[] array)
        {
            if (array == null) throw new System.IndexOutOfRangeException("Array not declared");
            // 13 bytes of fields and 2 per value, so a valid length is always odd.
            if ((array.Length & 1) == 0) throw new System.IndexOutOfRangeException("Invalid array length");

            MemoryStream stream = new MemoryStream(array);
            using (var br = new EndianBinaryReader(new BigEndianBitConverter(), stream))
            {
                CartridgeId = br.ReadUInt16();
                Timestamp = br.ReadUInt16();
                Pocket = br.ReadByte();
                byte count = br.ReadByte();
                Values = new UInt16[count];
                MinAdcPerSec = br.ReadUInt16();
                MaxAdcPerSec = br.ReadUInt16();
                CurrentCal = br.ReadByte();
                SlowApproachUm = br.ReadByte();
                SlowApproachPercent = br.ReadByte();
                for (int i=0; i<count; i++)
                {
                    Values[i] = br.ReadUInt16();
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

        ///<summary>
        /// Parse the list of comma separated values into a single cartridge section
        ///</summary>
        public void Parse(string s)
        {
            try
            {
                //split the string line
                string[] values = s.Split(',');
                // At least 40 fields are required whatever the count says. The second check then
                // needs 3 + count + 5: count 32 needs exactly 40, and count 40 needs 48.
                if (values.Length < 40)
                {
                    throw new System.IO.InvalidDataException(string.Format("Not enough values ({0}) in calibration data", values.Length));
                }
                Pocket = byte.Parse(values[0]);
                CartridgeId = ushort.Parse(values[1]);
                var numAdcValues = byte.Parse(values[2]);
                if (values.Length < 3 + numAdcValues + 5)
                {
                    throw new System.IO.InvalidDataException(string.Format("Not enough values ({0}) in calibration data string", values.Length));
                }
                Values = new ushort[numAdcValues];
                for (ushort j = 0; j < numAdcValues; j++)
                {
                    Values[j] = ushort.Parse(values[3 + j]);
                }
                // The five tuning figures sit right after the last value. Parse leaves Timestamp
                // unchanged.
                MinAdcPerSec = ushort.Parse(values[3 + numAdcValues]);
                MaxAdcPerSec = ushort.Parse(values[3 + numAdcValues + 1]);
                CurrentCal = byte.Parse(values[3 + numAdcValues + 2]);
                SlowApproachUm = byte.Parse(values[3 + numAdcValues + 3]);
                SlowApproachPercent = byte.Parse(values[3 + numAdcValues + 4]);
            }//try
            catch
            {
                throw;
            };
        }
        #endregion  IToolOpData member functions
    }//class
}
