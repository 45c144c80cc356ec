/*
 * Builds a fixed table of tool memory entries, each with a display name, a 16-bit address and the
 * CLR type that sets its width, kept in the order they are added. The constructor fills the list
 * once and exposes it through a getter-only property, so the instance stays the same while its
 * contents and each entry's Value can still be changed. MCAddress2 renders its name with a
 * size-and-sign suffix, and NameType exposes that text.
 */
using System;
using System.Collections.Generic;

namespace RenteVia
{
    public sealed class ToolMemory2
    {
        public List<MCAddress2> DropDownList { get; } = new List<MCAddress2>();

        /// <summary>
        /// Each address leaves room for the width of the entry before it. Tool ID at 0 takes four
        /// bytes, so the one-byte entries start at 0x04, and the two-byte cartridge IDs step by two
        /// from 0x64 to 0x72.
        /// </summary>
        public ToolMemory2()
        {
            DropDownList.Add(new MCAddress2("Tool ID", 0, typeof(UInt32)));
            DropDownList.Add(new MCAddress2("No. cartridges", 0x04, typeof(byte)));
            DropDownList.Add(new MCAddress2("Warmup s", 0x05, typeof(byte)));
            DropDownList.Add(new MCAddress2("Progress update Hz", 0x06, typeof(byte)));
            DropDownList.Add(new MCAddress2("Progress Rx timeout s", 0x07, typeof(byte)));
            DropDownList.Add(new MCAddress2("Polling interval s", 0x08, typeof(byte)));
            DropDownList.Add(new MCAddress2("LED flash interval s", 0x09, typeof(byte)));
            DropDownList.Add(new MCAddress2("Battery min on", 0x0a, typeof(byte)));
            DropDownList.Add(new MCAddress2("Battery min active", 0x0b, typeof(byte)));
            DropDownList.Add(new MCAddress2("Current max duration s", 0x0c, typeof(byte)));
            DropDownList.Add(new MCAddress2("Neg adjust overshoot um", 0x0d, typeof(byte)));
            DropDownList.Add(new MCAddress2("RF Channel", 0x0e, typeof(byte)));
            DropDownList.Add(new MCAddress2("Hardware version", 0x10, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Software version", 0x12, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 0 ID", 0x64, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 1 ID", 0x66, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 2 ID", 0x68, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 3 ID", 0x6a, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 4 ID", 0x6c, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 5 ID", 0x6e, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 6 ID", 0x70, typeof(ushort)));
            DropDownList.Add(new MCAddress2("Cartridge 7 ID", 0x72, typeof(ushort)));
            DropDownList.Add(new MCAddress2("No. Adjustments started", 0x0200, typeof(UInt32)));
        }

        public class MCAddress2
        {
            public ushort Address { get; private set; }

            /// <summary>
            /// Stays null until a caller stores a value, and nothing here checks it against Type.
            /// </summary>
            public object Value { get; set; }

            public string Name { get; private set; }

            /// <summary>
            /// Returns the ToString text, for example "RF Channel (1u)".
            /// </summary>
            public string NameType => ToString();

            public Type Type { get; private set; }


            /// <summary>
            /// Internal, so entries can be created only within this assembly.
            /// </summary>
            internal MCAddress2(string name, ushort address, Type type)
            {
                Name = name;
                Address = address;
                Type = type;
            }

            /// <summary>
            /// The suffix gives the byte count, then u for unsigned or s for signed. byte gives "
            /// (1u)" and UInt32 gives " (4u)", while ushort is UInt16 and gives " (2u)". Any type
            /// not listed keeps " (qq)".
            /// </summary>
            public override string ToString()
            {
                var s = " (qq)";

                if (Type == typeof(byte))
                {
                    s = " (1u)";
                }
                else if (Type == typeof(sbyte))
                {
                    s = " (1s)";
                }
                else if (Type == typeof(UInt32))
                {
                    s = " (4u)";
                }
                else if (Type == typeof(UInt16))
                {
                    s = " (2u)";
                }
                else if (Type == typeof(Int16))
                {
                    s = " (2s)";
                }

                return Name + s;
            }
        }
    }
}
