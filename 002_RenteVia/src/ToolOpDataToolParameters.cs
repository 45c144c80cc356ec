using System.IO;
using System.Runtime.Serialization;
using TorviTra;

namespace RenteVia
{
  /// <summary>
  /// Tool parameter packet, carried as big-endian bytes or as JSON through the DataMember names.
  /// </summary>
  [DataContract]
  public class ToolOpDataToolParameters:
    IToolOpData
  {
    public ToolOpDataToolParameters ()
    {
      // Fixed tag identifying the packet kind. It is also written to JSON.
      Type = "Tool parameters";
    }

    /// <summary>
    /// Type of packet. Always "Tool parameters"
    /// </summary>
    [DataMember(Name = "type")]
    public string Type { get; protected set; }

    /// <summary>
    /// 4-byte unsigned. Factory-set, unique tool ID
    /// </summary>
    [DataMember(Name = "toolId")]
    public uint ToolId { get; set; }

    /// <summary>
    /// 1-byte unsigned. Maximum number of cartridges tool supports
    /// </summary>
    [DataMember(Name = "numCartridges")]
    public byte NumCartridges { get; set; }

    /// <summary>
    /// 1-byte unsigned. Seconds before applying first voltage for each cartridge
    /// </summary>
    [DataMember(Name = "warmupSeconds")]
    public byte WarmupSeconds { get; set; }

    /// <summary>
    /// 1-byte unsigned. How often to send progress updates while idle (Hz)
    /// </summary>
    [DataMember(Name = "progressUpdateFreqHz")]
    public byte ProgressUpdateFreqHz { get; set; }

    /// <summary>
    /// 1-byte unsigned. How many seconds can elapse without a command before dropping out of link state
    /// </summary>
    [DataMember(Name = "progressRxTimeoutSecs")]
    public byte ProgressRxTimeoutSecs { get; set; }

    /// <summary>
    /// 1-byte unsigned. How many seconds between polling the tool for fresh data
    /// </summary>
    [DataMember(Name = "pollingIntervalSecs")]
    public byte PollingIntervalSecs { get; set; }

    /// <summary>
    /// 1-byte unsigned. How many seconds between the "asleep" LED flashes
    /// </summary>
    [DataMember(Name = "ledFlashIntervalAsleepSecs")]
    public byte LedFlashIntervalAsleepSecs { get; set; }

    /// <summary>
    /// 1-byte unsigned. Minimum battery percentage for use on the pump
    /// </summary>
    [DataMember(Name = "batteryMinOnPc")]
    public byte BatteryMinOnPc { get; set; }

    /// <summary>
    /// 1-byte unsigned. Minimum battery percentage to power up
    /// </summary>
    [DataMember(Name = "batteryMinActivePc")]
    public byte BatteryMinActivePc { get; set; }

    /// <summary>
    /// 1-byte unsigned. Absolute maximum duration a cartridge will go for at a time
    /// </summary>
    [DataMember(Name = "currentMaxDurationSecs")]
    public byte CurrentMaxDurationSecs { get; set; }

    /// <summary>
    /// 1-byte unsigned. Negative adjustment overshoot (microns)
    /// </summary>
    [DataMember(Name = "negAdjustMicronsOvershoot")]
    public byte NegAdjustMicronsOvershoot { get; set; }

    /// <summary>
    /// 1-byte unsigned. RF channel
    /// </summary>
    [DataMember(Name = "rfChannel")]
    public byte RFChannel { get; set; }

    /// <summary>
    /// 2-byte unsigned. Tool hardware version
    /// </summary>
    [DataMember(Name = "hardwareVersion")]
    public ushort HardwareVersion { get; set; }

    /// <summary>
    /// 2-byte unsigned. Tool firmware version
    /// </summary>
    [DataMember(Name = "softwareVersion")]
    public ushort SoftwareVersion { get; set; }

    /// <summary>
    /// 4-byte unsigned. How many times the cartridge has had its voltage adjusted
    /// </summary>
    [DataMember(Name = "adjustmentsStarted")]
    public uint AdjustmentsStarted { get; set; }

    /// <summary>
    /// Array of cartridge records. Length is the "Number of cartridge records" byte
    /// </summary>
    [DataMember(Name = "cartridgeRecords")]
    public CartridgeRecord[] CartridgeRecords { get; set; }

    /// <summary>
    /// Take the current data and serialise it into a byte array
    /// </summary>
    /// <returns></returns>
    public byte[] ToArray ()
    {
      byte[] outByteArray;

      using (MemoryStream outMemoryStream = new MemoryStream())
      {
        using (
          EndianBinaryWriter outWriter = new EndianBinaryWriter(new BigEndianBitConverter(), outMemoryStream))
        {
          // Field order and widths here define the wire layout, and FromArray reads in the same
          // order. The fixed part is 25 bytes: 4 for ToolId, 11 single bytes, 2 for
          // HardwareVersion, 2 for SoftwareVersion, 1 reserved, 4 for AdjustmentsStarted and 1 for
          // the record count.
          outWriter.Write(ToolId);
          outWriter.Write(NumCartridges);
          outWriter.Write(WarmupSeconds);
          outWriter.Write(ProgressUpdateFreqHz);
          outWriter.Write(ProgressRxTimeoutSecs);
          outWriter.Write(PollingIntervalSecs);
          outWriter.Write(LedFlashIntervalAsleepSecs);
          outWriter.Write(BatteryMinOnPc);
          outWriter.Write(BatteryMinActivePc);
          outWriter.Write(CurrentMaxDurationSecs);
          outWriter.Write(NegAdjustMicronsOvershoot);
          outWriter.Write(RFChannel);
          outWriter.Write(HardwareVersion);
          outWriter.Write(SoftwareVersion);
          // This byte must stay in place so that AdjustmentsStarted lands at the offset FromArray
          // expects.
          outWriter.Write((byte)0); //reserved for future extensions
          outWriter.Write(AdjustmentsStarted);
          // A null array is sent as a zero record count, so it reads back as an empty array, not
          // null.
          if (CartridgeRecords == null)
          {
            outWriter.Write((byte)0);
          }
          else
          {
            // The count travels as one byte, so the array length must stay at or below 255 to
            // survive a round trip. It is taken from the array itself, not from NumCartridges.
            outWriter.Write((byte) CartridgeRecords.Length);
            foreach (CartridgeRecord record in CartridgeRecords)
            {
              // Each record is 14 bytes: 2+1+1+2+4+2+2. Two records give 25 + 28 = 53 bytes in
              // all.
              outWriter.Write(record.CartridgeId);
              outWriter.Write(record.MaxCurrent);
              outWriter.Write(record.Order);
              outWriter.Write(record.NumAdjustmentsComplete);
              outWriter.Write(record.TotalMicrons);
              outWriter.Write(record.DateFirstInstalled);
              outWriter.Write(record.DateLastAdjusted);
            }
          }

          outWriter.Flush();
          // ToArray copies the whole buffer regardless of position, so this seek does not change
          // the result.
          outMemoryStream.Seek(0, SeekOrigin.Begin);

          outByteArray = outMemoryStream.ToArray();
        }
      }

      return outByteArray;
    }

    /// <summary>
    /// Populate object from a raw array
    /// </summary>
    /// <param name="array"></param>
    public void FromArray (byte[] array)
    {
      // The input must follow the layout ToArray writes, field for field in the same order.
      MemoryStream myMemoryStream = new MemoryStream(array);

      using (EndianBinaryReader myMemoryStreamReader = new EndianBinaryReader(new BigEndianBitConverter(), myMemoryStream))
      {
        ToolId = myMemoryStreamReader.ReadUInt32();
        NumCartridges = myMemoryStreamReader.ReadByte();
        WarmupSeconds = myMemoryStreamReader.ReadByte();
        ProgressUpdateFreqHz = myMemoryStreamReader.ReadByte();
        ProgressRxTimeoutSecs = myMemoryStreamReader.ReadByte();
        PollingIntervalSecs = myMemoryStreamReader.ReadByte();
        LedFlashIntervalAsleepSecs = myMemoryStreamReader.ReadByte();
        BatteryMinOnPc = myMemoryStreamReader.ReadByte();
        BatteryMinActivePc = myMemoryStreamReader.ReadByte();
        CurrentMaxDurationSecs = myMemoryStreamReader.ReadByte();
        NegAdjustMicronsOvershoot = myMemoryStreamReader.ReadByte();
        RFChannel = myMemoryStreamReader.ReadByte();
        HardwareVersion = myMemoryStreamReader.ReadUInt16();
        SoftwareVersion = myMemoryStreamReader.ReadUInt16();
        // Skips the reserved byte to stay aligned with the writer.
        myMemoryStreamReader.ReadByte(); //read the unused byte
        AdjustmentsStarted = myMemoryStreamReader.ReadUInt32();

        // The record count comes from its own byte after AdjustmentsStarted. It is independent of
        // NumCartridges read above.
        byte numCartridges = myMemoryStreamReader.ReadByte();
        CartridgeRecords = new CartridgeRecord[numCartridges];
        for (int i = 0; i < numCartridges; i++)
        {
          // Object initialisers run in textual order, so the reads happen in the same order
          // ToArray writes each record.
          CartridgeRecord record = new CartridgeRecord
          {
            CartridgeId = myMemoryStreamReader.ReadUInt16(),
            MaxCurrent = myMemoryStreamReader.ReadByte(),
            Order = myMemoryStreamReader.ReadByte(),
            NumAdjustmentsComplete = myMemoryStreamReader.ReadUInt16(),
            TotalMicrons = myMemoryStreamReader.ReadUInt32(),
            DateFirstInstalled = myMemoryStreamReader.ReadUInt16(),
            DateLastAdjusted = myMemoryStreamReader.ReadUInt16()
          };
          CartridgeRecords[i] = record;
        }
      }
    }

    /// <summary>
    /// Serialise this data to json, returning the json string
    /// </summary>
    /// <returns></returns>
    public string ToJSON ()
    {
      return ExtensionsJson.Serialise(this);
    }

    /// <summary>
    /// Populate the fields of this instance from the json given
    /// </summary>
    /// <param name="json"></param>
    public void FromJSON (string json)
    {
      ExtensionsJson.Deserialise(this, json);
    }
  }

  [DataContract]
  public class CartridgeRecord
  {
    /// <summary>
    /// 2-byte unsigned. Unique cartridge ID
    /// </summary>
    [DataMember(Name = "cartridgeId")]
    public ushort CartridgeId { get; set; }

    /// <summary>
    /// 1-byte unsigned. Current limit in amps
    /// </summary>
    [DataMember(Name = "maxCurrent")]
    public byte MaxCurrent { get; set; }

    /// <summary>
    /// 1-byte unsigned. Order of cartridge. 0 = compressed, 1 = uncompressed
    /// </summary>
    [DataMember(Name = "order")]
    public byte Order { get; set; }

    /// <summary>
    /// 2-byte unsigned. How many adjustments this cartridge has been through
    /// </summary>
    [DataMember(Name = "numAdjustmentsComplete")]
    public ushort NumAdjustmentsComplete { get; set; }

    /// <summary>
    /// 4-byte unsigned. Written between NumAdjustmentsComplete and DateFirstInstalled in each
    /// record.
    /// </summary>
    [DataMember(Name = "totalMicrons")]
    public uint TotalMicrons { get; set; }

    /// <summary>
    /// 2-byte unsigned. Date in format YDDD.
    /// </summary>
    [DataMember(Name = "dateFirstInstalled")]
    public ushort DateFirstInstalled { get; set; }

    /// <summary>
    /// 2-byte unsigned. Date in format YDDD.
    /// </summary>
    [DataMember(Name = "dateLastAdjusted")]
    public ushort DateLastAdjusted { get; set; }
  }
}
