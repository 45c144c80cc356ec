/*
 * Describes a manual drive request for one pocket with a duration and a signed direction. It is
 * packed as three bytes in that order, or converted to JSON through the data contract.
 */
using System.Runtime.Serialization;
using System;

namespace RenteVia
{
    [DataContract]
    public class ToolOpDataManualDrive : IToolOpData
    {
        #region Properties

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "pocket")]
        public byte Pocket { get; set; }

        [DataMember(Name = "duration")]
        public byte Duration { get; set; }

        [DataMember(Name = "direction")]
        public sbyte Direction { get; set; }

        #endregion  Properties
        public ToolOpDataManualDrive()
        {
            Type = "Manual drive";
        }

        #region IToolOpData member functions

        public byte[] ToArray()
        {
            var ret = new byte[3];
            ret[0] = this.Pocket;
            ret[1] = this.Duration;
            // The signed direction is stored as its two's-complement byte, so -1 becomes 0xFF, and
            // FromArray's sbyte cast turns 0xFF back into -1.
            ret[2] = (byte)this.Direction;
                        
            return ret;
        }

        /// <summary>
        /// Needs at least three bytes, and any extra bytes are ignored.
        /// </summary>
        public void FromArray(byte[] array)
        {
            this.Pocket = array[0];
            this.Duration = array[1];
            this.Direction = (sbyte)array[2];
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
