/*
 * Finds the next pending radio action in the SQLite database and turns it into a handler.
 * ActionPending clears the three packet properties, then queries for a pending adjustment, a
 * pending tool status request and a pending tool operation. GetRadio2PacketHandler and
 * GetESBHandler each consume whichever packet is set and clear all three, so a found action is
 * handed out once. GetESBHandler also stamps each handler with a session id taken from a counter
 * that increments per call, along with the RF channel.
 */
using TorviTra;
using System;

namespace RenteVia
{
    public sealed class Radio2NextAction
    {
        public Radio2Handler GetRadio2PacketHandler()
        {
            // Adjustment is checked first, then ToolOperation, then ToolStatus.
            Radio2Handler result = null;

            if (Adjustment != null)
            {
                result = new Radio2AdjustmentHandler(Adjustment);
            }
            else if (ToolOperation != null)
            {
                result = new Radio2ToolOpHandler(ToolOperation);
            }
            else if (ToolStatus != null)
            {
                result = new Radio2ToolStatusHandler(ToolStatus);
            }
            else
                throw new Exception("Null Action packet in Radio2NextAction.GetRadio2PacketHandler().");

            // Clearing all three properties means a second call without a new ActionPending throws
            // the null-packet exception.
            Adjustment = null;
            ToolStatus = null;
            ToolOperation = null;

            return result;
        }

        public Radio2NextAction(string connectionString)
        {
            ConnectionString = connectionString;
            // The counter starts at zero, so the first handler issued gets session 1.
            SessionId = 0;
        }

        #region Properties

        public string ConnectionString { private set; get; }
        public byte SessionId { private set; get; }

        #endregion
        #region Methods

        public bool ActionPending()
        {
            Adjustment = null;
            ToolStatus = null;
            ToolOperation = null;

            // The shared connection is opened before the three queries and closed after them.
            SQLiteCommonConnection.Open(ConnectionString);

            PacketAdjustmentHandler adjustmentHandler = new PacketAdjustmentHandler(ConnectionString);
            Adjustment = adjustmentHandler.GetPendingAction();

            // A tool status is looked for only when no adjustment was found.
            if (Adjustment == null)
            {
                PacketToolStatusHandler checkToolHandler = new PacketToolStatusHandler(ConnectionString);
                ToolStatus = checkToolHandler.GetPendingAction();
            }

            // The tool operation query depends only on ToolStatus being null, so it also runs when
            // an adjustment was found.
            if (ToolStatus == null)
            {
                PacketToolOpHandler toolOperationHandler = new PacketToolOpHandler(ConnectionString);
                ToolOperation = toolOperationHandler.GetPendingAction();
            }

            SQLiteCommonConnection.Close();

            // True if any of the three queries returned a packet.
            return Adjustment != null || ToolStatus != null || ToolOperation != null;
        }

        public PacketAdjustment Adjustment { get; set; }
        public PacketToolStatus ToolStatus { get; set; }
        public PacketToolOp ToolOperation { get; set; }

        internal ESBHandler GetESBHandler(byte rfChannel)
        {
            ESBHandler result = null;

            if (Adjustment != null)
            {
                // Need to create an Adjustment specific handler
                result = new ESBHandlerAdjustment(GetRadio2PacketHandler() as Radio2AdjustmentHandler);
            }
            else if (ToolStatus != null)
            {
                // Need to create a Query Tool specific handler
                result = new ESBHandlerToolStatus(GetRadio2PacketHandler() as Radio2ToolStatusHandler);
            }
            else if (ToolOperation != null)
            {
                // Need to create a Tool Operation specific handler
                result = new ESBHandlerToolOp(GetRadio2PacketHandler() as Radio2ToolOpHandler);
            }

            Adjustment = null;
            ToolStatus = null;
            ToolOperation = null;

            // The pre-increment on a byte wraps from 255 to 0, so session ids cycle through 1..255
            // and then 0.
            result.SessionId = ++SessionId;
            result.RfChannel = rfChannel;
            return result;
        }

        #endregion
    }
}
