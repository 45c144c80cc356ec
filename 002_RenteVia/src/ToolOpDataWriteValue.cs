using System.IO;
using System.Runtime.Serialization;
using TorviTra;

namespace RenteVia
{
  /// <summary>
  /// Packet asking the tool to write one value to a local parameter address.
  /// </summary>
  [DataContract]
  public class ToolOpDataWriteValue:
    IToolOpData
  {
    public ToolOpDataWriteValue ()
    {
      Type = "Write value";
    }

    /// <summary>
    /// Type of this packet. Value is always "Write value"
    /// </summary>
    [DataMember(Name = "type")]
    public string Type { get; protected set; }

    /// <summary>
    /// 2-byte unsigned. Local parameter address to be written
    /// </summary>
    [DataMember(Name = "address")]
    public ushort Address { get; set; }

    /// <summary>
    /// Type of the value being written
    /// </summary>
    public enum Types : byte
    {
      /// <summary>
      /// These numbers go on the wire as the type byte, so they must not be renumbered.
      /// </summary>
      UnsignedByte = 0,
      UnsignedInt16 = 1,
      UnsignedInt32 = 2,
      SignedByte = 3,
      SignedInt16 = 4,
      SignedInt32 = 5
    }

    /// <summary>
    /// Type of the value being written
    /// </summary>
    [DataMember(Name = "valueType")]
    public Types ValueType { get; set; }

    /// <summary>
    /// 4-byte Signed. Value to be written to local parameter
    /// </summary>
    [DataMember(Name = "value")]
    public int Value { get; set; }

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
          // The layout is 7 bytes: a 2-byte address, a 1-byte type, then a 4-byte value.
          outWriter.Write(Address);
          outWriter.Write((byte) ValueType);
          // The value always takes 4 bytes whatever ValueType says, so the receiver uses the type
          // byte to interpret it.
          outWriter.Write(Value);
          outWriter.Flush();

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
      MemoryStream myMemoryStream = new MemoryStream(array);

      using (EndianBinaryReader myMemoryStreamReader = new EndianBinaryReader(new BigEndianBitConverter(), myMemoryStream))
      {
        Address = myMemoryStreamReader.ReadUInt16();
        // The byte is cast without a range check, so numbers outside 0–5 are kept as unnamed enum
        // values.
        ValueType = (Types)myMemoryStreamReader.ReadByte();
        Value = myMemoryStreamReader.ReadInt32();
      }
    }

    /// <summary>
    /// Serialise the current state of this data to json
    /// </summary>
    /// <returns></returns>
    public string ToJSON ()
    {
      return ExtensionsJson.Serialise(this);
    }

    /// <summary>
    /// Deserialise json into this data
    /// </summary>
    /// <param name="json"></param>
    public void FromJSON (string json)
    {
      ExtensionsJson.Deserialise(this, json);
    }
  }
}
