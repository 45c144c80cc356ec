/*
 * Builds, at construction, two catalogues of named device memory locations, each entry pairing a
 * 16-bit address with a .NET type that sets its width and sign. Both lists share the same entry
 * objects for 3328–3359 and 3392–3415. They describe 3360–3391 differently: DropDownList sees
 * eight 4-byte records there, while MemoryDumpList sees sixteen 2-byte halves. Only MemoryDumpList
 * goes on to cover 3416 up to 4095, so it has an entry for every byte of the map.
 */
using System;
using System.Collections.Generic;

namespace TorviTra {

    public sealed class ToolMemory {

        /// <summary>
        /// One memory location: the start address, a display name and the type whose size the
        /// constructor's address spacing follows (byte 1, short or ushort 2, uint 4). The
        /// constructor is internal, so only this assembly creates entries. Value is never set here
        /// and stays null until a caller assigns a read result.
        /// </summary>
        public class MCAddress {

            internal MCAddress(string name, ushort address, Type type) {
                Name = name;
                Address = address;
                Type = type;
            }

            public ushort Address { get; }
            public string Name { get; }
            /// <summary>
            /// Exposes the tagged ToString text as a property, so a list or grid can show it
            /// through data binding.
            /// </summary>
            public string NameType => ToString();
            public Type Type { get; }
            public object Value { get; set; }

            /// <summary>
            /// Appends a width-and-sign tag to the name, for example "ToolID" with uint gives
            /// "ToolID (4u)". Any type that none of the branches match, including int and long,
            /// gets the fallback tag set on the first line.
            /// </summary>
            public override string ToString() {
                string t = " (qq)";
                if (Type == typeof(byte)) {
                    t = " (1u)";
                } else if (Type == typeof(sbyte)) {
                    t = " (1s)";
                } else if (Type == typeof(uint)) {
                    t = " (4u)";
                } else if (Type == typeof(ushort)) {
                    t = " (2u)";
                } else if (Type == typeof(short)) {
                    t = " (2s)";
                }
                return Name + t;
            }
        }

        /// <summary>
        /// Both lists are filled only by the constructor. The entries from l and l2 are the same
        /// instances in both lists, so a Value assigned through one list is visible through the
        /// other.
        /// </summary>
        public List<MCAddress> DropDownList { get; } = new List<MCAddress>();
        public List<MCAddress> MemoryDumpList { get; } = new List<MCAddress>();

        public ToolMemory() {
            List<MCAddress> l = new List<MCAddress>();
            List<MCAddress> l2 = new List<MCAddress>();

            // Range: 3328 - 3359
            l.Add(new MCAddress("Written", 3328, typeof(byte)));
            l.Add(new MCAddress("BatMod", 3329, typeof(sbyte)));
            l.Add(new MCAddress("BatMinOn", 3330, typeof(byte)));
            l.Add(new MCAddress("BatMinAbs", 3331, typeof(byte)));
            l.Add(new MCAddress("Hardware", 3332, typeof(byte)));
            l.Add(new MCAddress("Software", 3333, typeof(byte)));
            l.Add(new MCAddress("NumUnits", 3334, typeof(byte)));
            l.Add(new MCAddress("RecIndex", 3335, typeof(byte)));
            // ToolID is four bytes wide, so the next entry starts at 3340 and not 3337. When
            // inserting entries, keep each address equal to the previous address plus the previous
            // type's size.
            l.Add(new MCAddress("ToolID", 3336, typeof(uint)));
            l.Add(new MCAddress("Odometer", 3340, typeof(ushort)));
            l.Add(new MCAddress("TWakeup", 3342, typeof(ushort)));
            l.Add(new MCAddress("TStayup", 3344, typeof(ushort)));
            l.Add(new MCAddress("TShutdown", 3346, typeof(ushort)));
            l.Add(new MCAddress("TWarmup1", 3348, typeof(ushort)));
            l.Add(new MCAddress("OvershootOD", 3350, typeof(byte)));
            l.Add(new MCAddress("ADCNoMove", 3351, typeof(byte)));
            l.Add(new MCAddress("ADCCompF1", 3352, typeof(short)));
            l.Add(new MCAddress("ADCCompF2", 3354, typeof(short)));
            l.Add(new MCAddress("ADCJump", 3356, typeof(byte)));
            // Three single-byte entries fill the block up to 3359, so the next block starts
            // exactly at 3360. Duplicate names are allowed because entries are told apart by
            // address.
            l.Add(new MCAddress("Unused", 3357, typeof(byte)));
            l.Add(new MCAddress("Unused", 3358, typeof(byte)));
            l.Add(new MCAddress("Unused", 3359, typeof(byte)));

            // Both lists receive references to the same objects, not copies.
            DropDownList.AddRange(l);
            MemoryDumpList.AddRange(l);

            // In the drop-down view, the 32 bytes from 3360 appear as eight uint records 4 bytes
            // apart, so RecordN sits at 3360 + 4·N.
            DropDownList.Add(new MCAddress("Record0", 3360, typeof(uint)));
            DropDownList.Add(new MCAddress("Record1", 3364, typeof(uint))); 
            DropDownList.Add(new MCAddress("Record2", 3368, typeof(uint))); 
            DropDownList.Add(new MCAddress("Record3", 3372, typeof(uint))); 
            DropDownList.Add(new MCAddress("Record4", 3376, typeof(uint))); 
            DropDownList.Add(new MCAddress("Record5", 3380, typeof(uint))); 
            DropDownList.Add(new MCAddress("Record6", 3384, typeof(uint))); 
            DropDownList.Add(new MCAddress("Record7", 3388, typeof(uint)));

            // The dump view splits the same 32 bytes into ushort halves: RecToolIdN at 3360 + 4·N
            // and RecMicronsN two bytes later. For example, Record2 at 3368 overlaps RecToolId2 at
            // 3368 and RecMicrons2 at 3370.
            MemoryDumpList.Add(new MCAddress("RecToolId0", 3360, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons0", 3362, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId1", 3364, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons1", 3366, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId2", 3368, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons2", 3370, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId3", 3372, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons3", 3374, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId4", 3376, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons4", 3378, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId5", 3380, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons5", 3382, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId6", 3384, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons6", 3386, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecToolId7", 3388, typeof(ushort)));
            MemoryDumpList.Add(new MCAddress("RecMicrons7", 3390, typeof(ushort)));

            // A shared block from 3392 to 3415: eight one-byte values, then eight ushort IDs 2
            // bytes apart starting at 3400.
            l2.Add(new MCAddress("NumVal0", 3392, typeof(byte)));
            l2.Add(new MCAddress("NumVal1", 3393, typeof(byte)));
            l2.Add(new MCAddress("NumVal2", 3394, typeof(byte)));
            l2.Add(new MCAddress("NumVal3", 3395, typeof(byte)));
            l2.Add(new MCAddress("NumVal4", 3396, typeof(byte)));
            l2.Add(new MCAddress("NumVal5", 3397, typeof(byte)));
            l2.Add(new MCAddress("NumVal6", 3398, typeof(byte)));
            l2.Add(new MCAddress("NumVal7", 3399, typeof(byte)));
            l2.Add(new MCAddress("CartId0", 3400, typeof(ushort)));
            l2.Add(new MCAddress("CartId1", 3402, typeof(ushort)));
            l2.Add(new MCAddress("CartId2", 3404, typeof(ushort)));
            l2.Add(new MCAddress("CartId3", 3406, typeof(ushort)));
            l2.Add(new MCAddress("CartId4", 3408, typeof(ushort)));
            l2.Add(new MCAddress("CartId5", 3410, typeof(ushort)));
            l2.Add(new MCAddress("CartId6", 3412, typeof(ushort)));
            l2.Add(new MCAddress("CartId7", 3414, typeof(ushort)));

            DropDownList.AddRange(l2);
            MemoryDumpList.AddRange(l2);

            // Adds 104 one-byte "Unused" entries, 3416 through 3519, to the dump list only, so its
            // addresses stay continuous up to the tables.
            for (ushort index = 3416; index < 3520; index++) {
                MemoryDumpList.Add(new MCAddress("Unused", index, typeof(byte)));
            }

            // Eight tables of 36 ushort entries take 8 × 36 × 2 = 576 bytes, from 3520 through
            // 4095. For example, Table1_0 is at 3520 + 36 × 2 = 3592, and the last entry,
            // Table7_35, is at 4094. nextAdd ends at 4096, which still fits in a ushort.
            ushort nextAdd = 3520;
            for (int table = 0; table <= 7; table++) {
                for (int entry = 0; entry <= 35; entry++) {
                    string name = $"Table{table}_{entry}";
                    MemoryDumpList.Add(new MCAddress(name, nextAdd, typeof(ushort)));
                    nextAdd += 2;
                }
            }
        }
    }


}
