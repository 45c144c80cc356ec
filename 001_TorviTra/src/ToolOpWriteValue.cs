/*
 * Carries one request to write a typed value to an address, in the text form address,type,value.
 */
using System;

namespace TorviTra
{
    public sealed class ToolOpWriteValue : ToolOpData
    {
        /// <summary>
        /// Members are numbered from 0 in the order listed, and that number goes in the text form,
        /// so SignedInt16 is 4.
        /// </summary>
        public enum Type : byte
        {
            UnsignedByte,
            UnsignedInt16,
            UnsignedInt32,
            SignedByte,
            SignedInt16,
            SignedInt32
        }

        private Type _dataType;
        private ushort _address;
        private long _value;

        public ToolOpWriteValue()
            : base(PacketToolOp.Instructions.WriteValue)
        {

        }

        public Type DataType { get { return _dataType; } set { _dataType = value; } }
        public ushort Address { get { return _address; } set { _address = value; } }
        public Int64 Value { get { return _value; } set { _value = value; } }

        /// <summary>
        /// Address 256, SignedInt16 and value -5 give the text 256,4,-5.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2}", _address, (byte)(_dataType), _value);
        }

        public override void Parse(string s)
        {
            try
            {
                string[] strings = s.Split(new char[] { ',' });
                _address = UInt16.Parse(strings[0]);
                // Any byte value is accepted and cast, with no check that it names a defined
                // member.
                _dataType = (Type)byte.Parse(strings[1]);
                _value = Int64.Parse(strings[2]);
            }
            catch
            {
                throw;
            }
        }
    }
}
