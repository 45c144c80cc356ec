/*
 * Maps EventID values to message templates for log output. The static constructor fills the
 * dictionary once, before the first lookup, and ToString returns the template for a given id. The
 * templates use {0} and {1} placeholders that LogWrapper fills from its two optional parameters.
 * Entries are grouped by prefix: TRS, NCS, CCS, ESB, TIM and GUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenteVia
{
    // Logging Event IDs used by TRS2 and NCS2
    public static class LogEvent
    {
        // Avoid creating an instance of the enum value list until it is needed (at first call).
        private static readonly Dictionary<EventID, string> _map;
        /// <summary>
        /// The runtime runs this once, before the class is first used, so every later lookup sees
        /// the complete map.
        /// </summary>
        static LogEvent()
        {
            // Entries are added through the indexer, so a repeated key would overwrite the earlier
            // text rather than throw.
            _map = new Dictionary<EventID, string>();
            _map[EventID.TRSStartingUp] = "TRS starting";
            _map[EventID.TRSRunning] = "TRS running";
            _map[EventID.TRSShuttingDown] = "TRS stopping";
            // Templates with a single {0} expect one parameter, often an exception message or an
            // error detail.
            _map[EventID.TRSGeneralError] = "TRS error: {0}";
            _map[EventID.TRSComPortError] = "TRS Com Port error: {0}";
            _map[EventID.TRSComPortOpening] = "TRS Com Port opening: {0}";
            // Two-placeholder templates take a byte count as {0} and the bytes themselves as {1};
            // for example, 5 and a hex string give "TRS full packet Rx from antenna 5 bytes: ...".
            _map[EventID.TRSFullCommandRx] = "TRS full packet Rx from antenna {0} bytes: {1}";
            _map[EventID.TRSFullCommandTx] = "TRS packet Tx to antenna {0} bytes: {1}";
            _map[EventID.TRSDataRx] = "TRS data Rx from antenna {0} bytes: {1}";
            _map[EventID.TRSDataRxError] = "TRS data Rx error: {0}";
            // Templates with no placeholders ignore whatever parameters are passed.
            _map[EventID.TRSActionComplete] = "TRS ESB action complete";
            _map[EventID.TRSPendingActionTimerToPolling] = "TRS pending action timer to polling";
            _map[EventID.TRSPendingActionTimerToSameToolPolling] = "TRS pending action timer to same tool polling";
            _map[EventID.TRSPendingActionCheckTimerTick] = "TRS pending action check timer tick";
            // The TimelineID of the pending record fills {0}.
            _map[EventID.TRSPendingAction] = "TRS pending action found with TimelineID: {0}";
            _map[EventID.TRSStartHandlingPendingAction] = "TRS start handling pending action at {0}";
            _map[EventID.TRSLiveAction] = "TRS live action: {0}";
            _map[EventID.TRSNoPendingAction] = "TRS no pending action";
            _map[EventID.TRSActionDoneTimerReset] = "TRS action done, resetting timer";
            _map[EventID.TRSIntervalTimerTick] = "TRS interval timer tick";
            _map[EventID.TRSIntervalTimerTickError] = "TRS interval timer tick error: {0}";
            _map[EventID.TRSTimeoutTimerTick] = "TRS timeout timer tick";
            _map[EventID.TRSTimeoutTimerTickError] = "TRS timeout timer tick error: {0}";
            _map[EventID.TRSCommandRxProgress] = "TRS Tx Command, Rx Progress not CmdAck";
            _map[EventID.NCSStartingUp] = "NCS starting";
            _map[EventID.NCSRunning] = "NCS running";
            _map[EventID.NCSShuttingDown] = "NCS stopping";
            _map[EventID.NCSGeneralError] = "NCS error: {0}";
            // The IP address the socket listens on fills {0}.
            _map[EventID.NCSSocketListening] = "NCS socket listening on IP address: {0}";
            _map[EventID.NCSSocketWaitingForConnection] = "NCS socket waiting for connection";
            _map[EventID.NCSSocketClosed] = "NCS socket closed";
            _map[EventID.NCSSocketError] = "NCS socket error: {0}";
            _map[EventID.NCSSocketAcceptCallbackError] = "NCS socket accept callback error: {0}";
            _map[EventID.NCSSocketReadCallbackError] = "NCS socket read callback error: {0}";
            _map[EventID.NCSSocketReadCallbackRx] = "NCS socket read callback Rx {0} bytes: {1}";
            _map[EventID.NCSSocketReadCallbackTx] = "NCS socket read callback Tx {0} bytes: {1}";
            _map[EventID.NCSSocketTxError] = "NCS socket Tx error: {0}";
            _map[EventID.NCSSocketPacketSent] = "NCS socket sent {0} bytes to client";
            _map[EventID.NCSSocketSendCallbackError] = "NCS socket send callback error: {0}";
            _map[EventID.NCSAdjustmentRequestAck] = "NCS socket adjustment request ack: {0}";
            _map[EventID.NCSStatusQueryAck] = "NCS socket status query ack: {0}";
            _map[EventID.CCSStartingUp] = "CCS starting";
            _map[EventID.CCSRunning] = "CCS running";
            _map[EventID.CCSShuttingDown] = "CCS stopping";
            _map[EventID.CCSGeneralError] = "CCS error: {0}";
            _map[EventID.CCSComPortError] = "CCS Com Port error: {0}";
            _map[EventID.CCSMonitorDataReceived] = "CCS data received from NC: {0}";
            _map[EventID.CCSMonitorFullPacketReceived] = "CCS full packet received from NC: {0}";
            // Here {0} is a count of values rather than bytes, and {1} is the values themselves.
            _map[EventID.CCSPacketTxToNC] = "CCS Tx packet of {0} values to NC: {1}";
            _map[EventID.CCSDataRxFromNC] = "CCS Rx block of {0} bytes from NC: {1}";
            _map[EventID.CCSDataRxBuffer] = "CCS Rx buffer of {0} bytes from NC: {1}";
            // The port name fills {0}, giving for example "CCS Com Port COM1 is open".
            _map[EventID.CCSComPortNowOpen] = "CCS Com Port {0} is open";
            _map[EventID.ESBIntervalTimerToStartupPause] = "ESB Interval timer to Startup Pause";
            _map[EventID.ESBIntervalTimerToProgressInterval] = "ESB Interval timer to Progress Interval";
            // This text is emitted under ESBInsertingNewRecord with the TimelineID as {0}.
            _map[EventID.ESBInsertingNewRecord] = "ESB No Timeline record for TimelineID = {0}; NOT inserting new record";
            _map[EventID.ESBUpdatingExistingRecord] = "ESB Existing Timeline record for TimelineID = {0}; updating record";
            _map[EventID.ESBNotCmdAck] = "ESB Command Ack packet is not CMDACK - ignoring";
            _map[EventID.ESBNotConnectAck] = "ESB Connect Ack packet is not CONNECTED - ignoring";
            _map[EventID.ESBForeignConnectionPacket] = "ESB Foreign connection packet detected - ignoring";
            // Two parameters are expected: the monitored folder as {0} and the file filter as {1}.
            _map[EventID.TIMSynchronisingSetup] = "TIM Time synchronisation will monitor folder {0} filter {1}";
            _map[EventID.TIMSyncMonitorRunning] = "TIM Time synchronisation monitor running";
            _map[EventID.TIMSyncMonitorStopped] = "TIM Time synchronisation monitor stopped";
            _map[EventID.TIMSynchronisingStart] = "TIM Starting time synchronisation";
            _map[EventID.TIMSynchronisingError] = "TIM Time synchronisation error: {0}";
            // The {0} parameter carries the result or detail of the synchronisation.
            _map[EventID.TIMSynchronisingDone] = "TIM Completed time synchronisation: {0}";
            _map[EventID.TIMSystemTime] = "TIM The system time is: {0}";
            // The GUI entry takes an update id as {0} and its contents as {1}.
            _map[EventID.GUIUpdate] = "GUI Update id: {0}; contents: {1}";
        }

        // Get the description for this event id.
        public static string ToString(EventID id)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that has no entry in
            // the map.
            return _map[id];
        }
    }
}
