/*
 * Marked Obsolete. It carries the tool's configuration settings and converts them to and from a
 * fixed big-endian layout, or to JSON through the data contract. ToArray and FromArray list the
 * fields in the same order with the same widths, so a field added to one must be added to the
 * other at the same place.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using TorviTra;

namespace RenteVia
{
    [Obsolete]
    [DataContract]
    public class ToolOpDataToolConfig : IToolOpData
    {
        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "toolId")]
        public uint ToolId { get; set; }

        [DataMember(Name = "numCartridges")]
        public byte NumCartridges { get; set; }

        [DataMember(Name = "warmupSeconds")]
        public byte WarmupSeconds { get; set; }

        [DataMember(Name = "progressUpdateFreqHz")]
        public byte ProgressUpdateFreqHz { get; set; }

        [DataMember(Name = "progressRxTimeoutSecs")]
        public byte ProgressRxTimeoutSecs { get; set; }

        [DataMember(Name = "pollingIntervalSecs")]
        public byte PollingIntervalSecs { get; set; }

        [DataMember(Name = "ledFlashIntervalAsleepSecs")]
        public byte LedFlashIntervalAsleepSecs { get; set; }

        [DataMember(Name = "batteryMinOnPc")]
        public ushort BatteryMinOnPc { get; set; }

        [DataMember(Name = "batteryMinActivePc")]
        public ushort BatteryMinActivePc { get; set; }

        [DataMember(Name = "negAdjustMicronsOvershoot")]
        public byte NegAdjustMicronsOvershoot { get; set; }

        [DataMember(Name = "rfChannel")]
        public byte RFChannel { get; set; }

        [DataMember(Name = "hardwareVersion")]
        public ushort HardwareVersion { get; set; }

        [DataMember(Name = "softwareVersion")]
        public ushort SoftwareVersion { get; set; }

        #endregion  Properties


        public ToolOpDataToolConfig()
        {
            Type = "Tool configuration";
        }

        #region IToolOpData member functions

        /// <summary>
        /// Layout: ToolId (4 bytes), six one-byte settings from NumCartridges to
        /// LedFlashIntervalAsleepSecs, the two battery percentages (2 each),
        /// NegAdjustMicronsOvershoot and RFChannel (1 each), then HardwareVersion and
        /// SoftwareVersion (2 each). That gives 4 + 6 + 4 + 2 + 4 = 20 bytes.
        /// </summary>
        public byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var bw = new EndianBinaryWriter(new BigEndianBitConverter(), stream))
            {
                bw.Write(this.ToolId);
                bw.Write(this.NumCartridges);
                bw.Write(this.WarmupSeconds);
                bw.Write(this.ProgressUpdateFreqHz);
                bw.Write(this.ProgressRxTimeoutSecs);
                bw.Write(this.PollingIntervalSecs);
                bw.Write(this.LedFlashIntervalAsleepSecs);
                bw.Write(this.BatteryMinOnPc);
                bw.Write(this.BatteryMinActivePc);
                bw.Write(this.NegAdjustMicronsOvershoot);
                bw.Write(this.RFChannel);
                bw.Write(this.HardwareVersion);
                bw.Write(this.SoftwareVersion);
                bw.Flush();
                stream.Seek(0, SeekOrigin.Begin);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the 20-byte layout in ToArray's order. The widths come from the typed Read calls,
        /// so the array must be at least 20 bytes long.
        /// </summary>
        public void FromArray(byte[] array)
        {
            MemoryStream stream = new MemoryStream(array);

            using (var br = new EndianBinaryReader(new BigEndianBitConverter(), stream))
            {
                this.ToolId = br.ReadUInt32();
                this.NumCartridges = br.ReadByte();
                this.WarmupSeconds = br.ReadByte();
                this.ProgressUpdateFreqHz = br.ReadByte();
                this.ProgressRxTimeoutSecs = br.ReadByte();
                this.PollingIntervalSecs = br.ReadByte();
                this.LedFlashIntervalAsleepSecs = br.ReadByte();
                this.BatteryMinOnPc = br.ReadUInt16();
                this.BatteryMinActivePc = br.ReadUInt16();
                this.NegAdjustMicronsOvershoot = br.ReadByte();
                this.RFChannel = br.ReadByte();
                this.HardwareVersion = br.ReadUInt16();
                this.SoftwareVersion = br.ReadUInt16();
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
