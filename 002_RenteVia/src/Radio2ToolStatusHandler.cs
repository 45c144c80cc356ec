/*
 * Handles a tool status packet by writing it to the database. UpdateRecord runs the packet's
 * update command and InsertRecord its insert command; each runs inside a transaction and logs any
 * exception under TRSGeneralError.
 */
using TorviTra;
using System.Data.SQLite;
using System;

namespace RenteVia
{
    public sealed class Radio2ToolStatusHandler : Radio2Handler
    {
        internal Radio2ToolStatusHandler(PacketToolStatus packet) : base(packet)
        {
        }

        #region Properties

        /// <summary>
        /// The setter is empty, so Data always returns the packet given to the constructor.
        /// </summary>
        public PacketToolStatus Data { get { return _packet as PacketToolStatus; } private set { ; } }

        #endregion
        #region Methods

        internal override string GetDescription()
        {
            // A status packet for tool 12 is described as "Tool check: Tool 12".
            return String.Format("Tool check: Tool {0}", _packet.ToolId);
        }

        internal override void UpdateRecord()
        {
            try
            {
                // Any database failure is logged.
                using (SQLiteCommand updateCommand = _packet.GetUpdateCommand())
                    SQLiteHelper.ExecuteNonQueryTransacted(updateCommand);
            }
            catch (Exception ex)
            {
                LogWrapper.Error<Radio2ToolStatusHandler>(EventID.TRSGeneralError, ex, ex.Message);
            }
        }

        /// <summary>
        /// Insert failures are also logged.
        /// </summary>
        internal void InsertRecord()
        {
            try
            {
                // This is the same pattern as UpdateRecord, but it uses the packet's insert
                // command, so it adds a row rather than changing one.
                using (SQLiteCommand insertCommand = _packet.GetInsertCommand())
                    SQLiteHelper.ExecuteNonQueryTransacted(insertCommand);
            }
            catch (Exception ex)
            {
                LogWrapper.Error<Radio2ToolStatusHandler>(EventID.TRSGeneralError, ex, ex.Message);
            }
        }

        #endregion
        #region Type specific properties

        /// <summary>
        /// The constructor only takes a PacketToolStatus, so this cast matches the stored packet.
        /// </summary>
        public PacketToolStatus PacketToolStatus() { return _packet as PacketToolStatus; }

        #endregion
    }
}
