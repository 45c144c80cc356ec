/*
 * Turns MotorDriveParameters into an encrypted text script and back. EncodeScript serializes to
 * JSON with DataContractJsonSerializer, takes the UTF-8 text and encrypts it with StringCipher
 * under the fixed _pwd. DecodeScript decrypts with the same password and deserializes, so both
 * sides must share _pwd and the property set.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace ActiveNet
{
    /// <summary>
    /// Public read/write properties, serialized to JSON by their names with no attributes.
    /// </summary>
    public class MotorDriveParameters
    {
        public uint ToolId { get; set; }
        public ushort CartridgeId { get; set; }
        public byte Pocket { get; set; }
        public byte Seconds { get; set; }
        public sbyte Direction { get; set; }
        public string UUID { get; set; }
        public bool SingleUse { get; set; }
    }

    public static class MotorDriveScript
    {
        private const string _pwd = "YOUR_SCRIPT_PASSWORD";
        public static string EncodeScript(MotorDriveParameters parameters)
        {
            // Overwrites the caller's UUID in place. Single-use scripts get a fresh GUID each time
            // they are encoded; the others get an empty string.
            if (parameters.SingleUse)
            {
                parameters.UUID = Guid.NewGuid().ToString();
            }
            else
            {
                parameters.UUID = "";
            }
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(MotorDriveParameters));
            string json;
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, parameters);
                json = Encoding.UTF8.GetString(ms.ToArray());
            }
            return StringCipher.Encrypt(json, _pwd);
        }

        /// <summary>
        /// Returns false if decrypting or parsing throws, and then parameters keeps the value
        /// passed in. A null decrypt result is parsed as empty text, which fails to deserialize and
        /// so also gives false.
        /// </summary>
        public static bool DecodeScript(string enc, ref MotorDriveParameters parameters)
        {
            bool result;
            try
            {
                string json = StringCipher.Decrypt(enc, _pwd);
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(MotorDriveParameters));
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json ?? "")))
                {
                    parameters = (MotorDriveParameters)ser.ReadObject(ms);
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
    }
}
