/*
 * Handles a radio adjustment packet. GetDescription renders the tool id and its five adjustment
 * values as text. UpdateRecord writes the packet back to the database through the packet's own
 * update command inside a transaction.
 */
using System.Diagnostics;
using TorviTra;
using System.Data.SQLite;
using System;

namespace RenteVia
{
    public sealed class Radio2AdjustmentHandler : Radio2Handler
    {
        internal Radio2AdjustmentHandler(PacketAdjustment packet) : base(packet)
        {
        }

        /// <summary>
        /// Conditional means calls to Trace are removed at compile time unless SHOWTRACE is
        /// defined.
        /// </summary>
        [Conditional("SHOWTRACE")]
        private void Trace(string msg, string method)
        {
        }

        internal override string GetDescription()
        {
            // A packet for tool 7 with values 1 to 5 yields "Compensation: Tool 7: [1,2,3,4,5]".
            return String.Format("Compensation: Tool {0}: [{1},{2},{3},{4},{5}]", _packet.ToolId, ((PacketAdjustment)_packet).Adjustment0, ((PacketAdjustment)_packet).Adjustment1, ((PacketAdjustment)_packet).Adjustment2, ((PacketAdjustment)_packet).Adjustment3, ((PacketAdjustment)_packet).Adjustment4);
        }

        internal override void UpdateRecord()
        {
            try
            {
                // A failure is logged, and the record stays as it was.
                using (SQLiteCommand updateCommand = _packet.GetUpdateCommand())
                    SQLiteHelper.ExecuteNonQueryTransacted(updateCommand);
            }
            catch (Exception ex)
            {
                // The exception message fills the {0} of the TRSGeneralError template and is also
                // appended by the exception overload.
                LogWrapper.Error<Radio2AdjustmentHandler>(EventID.TRSGeneralError, ex, ex.Message);
            }
        }

        #region Type specific properties

        /// <summary>
        /// The constructor only accepts a PacketAdjustment, so this cast returns the packet it was
        /// given.
        /// </summary>
        public PacketAdjustment PacketAdjustment() { return _packet as PacketAdjustment; }

        #endregion
    }
}
