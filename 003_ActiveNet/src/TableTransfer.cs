using System;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// Requests records from one interface, one table at a time, through the given handler.
    /// </summary>
    internal sealed class TableTransfer
    {
        internal enum Tables
        {
            All,
            Adjustment,
            ToolStatus,
            ToolOperation,
            LogEvent
        }

        private readonly AEInterfaceHandler _quaviraHandler;

        /// <summary>
        /// Constructor.  
        /// </summary>
        internal TableTransfer(AEInterfaceHandler quaviraHandler)
        {
            _quaviraHandler = quaviraHandler;
        }

        /// <summary>
        /// Transfers new or updated records from the interface. 
        /// This function doesn't save the new records to database.
        /// To do this, use the Update methods that specifiy a parent collection to receive the new items.
        /// Or, call the SaveToDatabase functions mannually after using this function.
        /// </summary>
        internal bool Update(Tables table, DateTime lastUpdate)
        {
            var result = false;
            switch (table)
            {
                case Tables.Adjustment:
                    var adjustmentPacket = new PacketAdjustment();
                    // The request starts one minute before lastUpdate, so records stamped just
                    // before the last transfer are fetched again rather than missed.
                    adjustmentPacket.Timestamp = (lastUpdate - new TimeSpan(0, 1, 0)).Ticks;
                    var adjustmentHandler = new PacketAdjustmentHandler("");
                    result = UpdateTable(adjustmentPacket, adjustmentHandler);
                    break;
                case Tables.ToolStatus:
                    var toolStatusPacket = new PacketToolStatus();
                    toolStatusPacket.Timestamp = (lastUpdate - new TimeSpan(0, 1, 0)).Ticks;
                    var toolStatusHandler = new PacketToolStatusHandler("");
                    result = UpdateTable(toolStatusPacket, toolStatusHandler);
                    break;
                case Tables.ToolOperation:
                    var toolOpPacket = new PacketToolOp();
                    toolOpPacket.Timestamp = (lastUpdate - new TimeSpan(0,1,0)).Ticks;
                    var toolOpHandler = new PacketToolOpHandler("");
                    result = UpdateTable(toolOpPacket, toolOpHandler);
                    break;
                case Tables.LogEvent:
                    var logEventPacket = new PacketLogEvent();
                    logEventPacket.Timestamp = (lastUpdate - new TimeSpan(0, 1, 0)).Ticks;
                    var logEventHandler = new PacketLogEventHandler("");
                    result = UpdateTable(logEventPacket, logEventHandler);
                    break;
                // All covers the three tool tables only; LogEvent must be requested on its own.
                // The result is true if any of the three transfers succeeded.
                case Tables.All:
                    result = Update(Tables.Adjustment, lastUpdate);
                    result |= Update(Tables.ToolStatus, lastUpdate);
                    result |= Update(Tables.ToolOperation, lastUpdate);
                    break;
            }
            return result;
        }

        private bool UpdateTable<PT, PTH>(PT packet, PTH packetHandler)
            where PT : PacketHeader, IPacket, new()
            where PTH : PacketHandler<PT>
        {
            // Every request is marked as a read from ActiveNet before being handed to the handler.
            packet.Action = PacketHeader.PacketAction.RequestAllData;
            packet.Source = PacketHeader.PacketSource.ActiveNet;
            return _quaviraHandler.TransferAllData(packet, ref packetHandler);
        }

        /// <summary>
        /// Calls the Update function and moves the handler's packets to the given collection.
        /// </summary>
        internal bool Update(Tables table, DateTime dateTime, PacketCollection<PacketAdjustment> adjustmentRecords)
        {
            var result = Update(table, dateTime);
            // check if we have records
            foreach (PacketAdjustment packet in _quaviraHandler.Packets)
            {
                // Packets are keyed by DataHashCode, so a record received again replaces the
                // earlier entry instead of adding a second one.
                adjustmentRecords[packet.DataHashCode] = packet;
            }
            return result;
        }

        /// <summary>
        /// Calls the Update function and moves the handler's packets to the given collection.
        /// </summary>
        internal bool Update(Tables table, DateTime dateTime, PacketCollection<PacketToolStatus> toolStatusRecords)
        {
            var result = Update(table, dateTime);
            // check if we have records
            foreach (PacketToolStatus packet in _quaviraHandler.Packets)
            {
                toolStatusRecords[packet.DataHashCode] = packet;
            }
            return result;
        }

        /// <summary>
        /// Calls the Update function and moves the handler's packets to the given collection.
        /// </summary>
        internal bool Update(Tables table, DateTime dateTime, PacketCollection<PacketToolOp> toolOpRecords)
        {
            var result = Update(table, dateTime);
            // check if we have records
            foreach (PacketToolOp packet in _quaviraHandler.Packets)
            {
                toolOpRecords[packet.DataHashCode] = packet;
            }
            return result;
        }
    }
}
