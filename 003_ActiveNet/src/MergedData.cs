/*
 * Holds one record of timestamp, tool, action, status, battery and eight per-unit status and
 * offset slots, plus display details such as source row and colour. Comparison puts newer
 * timestamps first when sorting.
 */
using System;
using System.Drawing;

using TorviTra;

namespace ActiveNet
{
class MergedData : IComparable
	{

   internal MergedData()
   {

      // Battery starts at -1 instead of the int default of 0.
      Battery = -1;

   }

         public AEInterface     QUAVIRA { get; set; }

         public DateTime        Timestamp { get; set; }
         public AETool          Tool { get; set; }
         public string          Action { get; set; }
         public string          Status { get; set; }
         public string          Additional { get; set; }
         public int             Battery { get; set; }
         /// <summary>
         /// Eight slots, for unit indexes 0 to 7, each starting empty. An index of 8 or more throws
         /// IndexOutOfRangeException.
         /// </summary>
         private readonly string []      _unitStatus = new[] {"", "", "", "", "", "", "", ""};
         public string GetUnitStatus(uint unit)
         {
            return _unitStatus[unit];
         }
         public void SetUnitStatus(uint unit, string value)
         {
            _unitStatus[unit] = value;
         }
         /// <summary>
         /// Offsets use the same 0 to 7 indexes and start at -1.
         /// </summary>
         private readonly short  []    _unitOffset = new[] {(short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1, (short)-1};
         public short GetUnitOffset(uint unit)
         {
            return _unitOffset[unit];
         }
         public void SetUnitOffset(uint unit, short value)
         {
            _unitOffset[unit] = value;
         }
         public string          Source { get; set; }
         public int DataHashCode { get; set; }
         public int OriginalRow { get; set; }
         public Color ForeColour { get; set; }

		int IComparable.CompareTo(object obj)
		{
			// The negation reverses the order: a 10:00 record compared with a 09:00 one returns a
			// negative value, so it sorts first.
			return -Timestamp.CompareTo(((MergedData)obj).Timestamp);
		}

	}
}
