/*
 * Marked Obsolete. It carries the tool's count of adjustments started and one record per
 * cartridge, converting them to and from a big-endian byte layout, and to JSON through the data
 * contract. The layout has no tags, so ToArray and FromArray must keep the same field order and
 * widths.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using System.IO;
using TorviTra;

namespace RenteVia
{
    [Obsolete]
    [DataContract]
    public class ToolOpDataCartridgeRecords : IToolOpData
    {
        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "adjustmentsStarted")]
        public uint AdjustmentsStarted { get; set; }

        [DataMember(Name = "cartridgeRecords")]
        public CartridgeRecord[] CartridgeRecords { get; set; }

        #endregion  Properties
        public ToolOpDataCartridgeRecords()
        {
            Type = "Cartridge Records";
        }

        #region IToolOpData member functions

        /// <summary>
        /// Layout: AdjustmentsStarted (4 bytes), record count (1), then 16 bytes per record: ID 2,
        /// MaxCurrent 1, Order 1, partial 2, complete 2, TotalMicrons 4 and two dates of 2 each.
        /// Three records give 5 + 48 = 53 bytes. With no record array nothing is written, not even
        /// AdjustmentsStarted.
        /// </summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var bw = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {

                if (this.CartridgeRecords != null)
                {
                    bw.Write(this.AdjustmentsStarted);
                    bw.Write((byte)this.CartridgeRecords.Length);
                    foreach (var cr in this.CartridgeRecords)
                    {
                        bw.Write(cr.CartridgeId);
                        bw.Write(cr.MaxCurrent);
                        bw.Write(cr.Order);
                        bw.Write(cr.NumAdjustmentsPartial);
                        bw.Write(cr.NumAdjustmentsComplete);
                        bw.Write(cr.TotalMicrons);
                        bw.Write(cr.DateFirstInstalled);
                        bw.Write(cr.DateLastAdjusted);                        
                    }
                }
                bw.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Expects the layout ToArray writes. The count byte sizes the array, so it holds up to 255
        /// records, and each record is read field by field into a new CartridgeRecord.
        /// </summary>
        public void FromArray(byte[] array)
        {
            MemoryStream stream = new MemoryStream(array);

            using (var br = new EndianBinaryReader(new BigEndianBitConverter(), stream))
            {                
                this.AdjustmentsStarted = br.ReadUInt32();
                var amount = br.ReadByte();

                this.CartridgeRecords = new CartridgeRecord[amount];
                for (int i = 0; i < amount; i++)
                {
                    CartridgeRecord cr = new CartridgeRecord();
                    cr.CartridgeId = br.ReadUInt16();
                    cr.MaxCurrent = br.ReadByte();
                    cr.Order = br.ReadByte();
                    cr.NumAdjustmentsPartial = br.ReadUInt16();
                    cr.NumAdjustmentsComplete = br.ReadUInt16();
                    cr.TotalMicrons = br.ReadUInt32();
                    cr.DateFirstInstalled = br.ReadUInt16();
                    cr.DateLastAdjusted = br.ReadUInt16();
                    this.CartridgeRecords[i] = cr;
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
        #endregion  IToolOpData member functions


        /// <summary>
        /// Data holder for one cartridge. Its JSON names come from its DataMember attributes and
        /// its binary order from the parent's ToArray and FromArray.
        /// </summary>
        [DataContract]
        public class CartridgeRecord
        {
            [DataMember(Name = "cartridgeId")]
            public ushort CartridgeId { get; set; }

            [DataMember(Name = "maxCurrent")]
            public byte MaxCurrent { get; set; }

            [DataMember(Name = "order")]
            public byte Order { get; set; }

            [DataMember(Name = "numAdjustmentsPartial")]
            public ushort NumAdjustmentsPartial { get; set; }

            [DataMember(Name = "numAdjustmentsComplete")]
            public ushort NumAdjustmentsComplete { get; set; }

            [DataMember(Name = "totalMicrons")]
            public uint TotalMicrons { get; set; }

            [DataMember(Name = "dateFirstInstalled")]
            public ushort DateFirstInstalled { get; set; }

            [DataMember(Name = "dateLastAdjusted")]
            public ushort DateLastAdjusted { get; set; }
        }

    }//class
}//namespace
