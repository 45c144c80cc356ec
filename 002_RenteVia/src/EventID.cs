/*
 * Assigns fixed numeric codes to events, grouped into blocks of a thousand by name prefix, and
 * separately names two byte orders. Each value is written out, so inserting or reordering members
 * leaves existing codes unchanged.
 */
namespace RenteVia
{
  public enum EventID
  {
    /// <summary>
    /// TRS codes run without gaps from 1000 to 1023, so 1024 is the next unused value in this
    /// block.
    /// </summary>
    TRSStartingUp = 1000,
    TRSRunning = 1001,
    TRSShuttingDown = 1002,
    TRSGeneralError = 1003,
    TRSComPortError = 1004,
    TRSComPortOpening = 1005,

    TRSFullCommandRx = 1006,
    TRSFullCommandTx = 1007,
    TRSDataRx = 1008,
    TRSDataRxError = 1009,
    TRSActionComplete = 1010,

    TRSPendingActionTimerToPolling = 1011,
    TRSPendingActionTimerToSameToolPolling = 1012,
    TRSPendingActionCheckTimerTick = 1013,
    TRSPendingAction = 1014,
    TRSStartHandlingPendingAction = 1015,
    TRSLiveAction = 1016,
    TRSNoPendingAction = 1017,
    TRSActionDoneTimerReset = 1018,
    TRSIntervalTimerTick = 1019,
    TRSIntervalTimerTickError = 1020,
    TRSTimeoutTimerTick = 1021,
    TRSTimeoutTimerTickError = 1022,
    TRSCommandRxProgress = 1023,

    /// <summary>
    /// NCS codes occupy 2000 to 2016.
    /// </summary>
    NCSStartingUp = 2000,
    NCSRunning = 2001,
    NCSShuttingDown = 2002,
    NCSGeneralError = 2003,
    NCSSocketListening = 2004,
    NCSSocketWaitingForConnection = 2005,
    NCSSocketClosed = 2006,
    NCSSocketError = 2007,
    NCSSocketAcceptCallbackError = 2008,
    NCSSocketReadCallbackError = 2009,
    NCSSocketReadCallbackRx = 2010,
    NCSSocketReadCallbackTx = 2011,
    NCSSocketTxError = 2012,
    NCSSocketPacketSent = 2013,
    NCSSocketSendCallbackError = 2014,
    NCSAdjustmentRequestAck = 2015,
    NCSStatusQueryAck = 2016,

    /// <summary>
    /// CCS codes occupy 3000 to 3011.
    /// </summary>
    CCSStartingUp = 3000,
    CCSRunning = 3001,
    CCSShuttingDown = 3002,
    CCSGeneralError = 3003,
    CCSComPortError = 3004,
    CCSMonitorDataReceived = 3005,
    CCSMonitorFullPacketReceived = 3006,
    CCSPacketTxToNC = 3007,
    CCSDataRxFromNC = 3008,
    CCSDataRxBuffer = 3009,
    CCSComPortNotOpenError = 3010,
    CCSComPortNowOpen = 3011,

    /// <summary>
    /// 4000 is the only code in its block.
    /// </summary>
    DBUpgrade = 4000,

    /// <summary>
    /// ESB codes occupy 5000 to 5006.
    /// </summary>
    ESBIntervalTimerToStartupPause = 5000,
    ESBIntervalTimerToProgressInterval = 5001,
    ESBInsertingNewRecord = 5002,
    ESBUpdatingExistingRecord = 5003,
    ESBNotCmdAck = 5004,
    ESBNotConnectAck = 5005,
    ESBForeignConnectionPacket = 5006,

    /// <summary>
    /// TIM codes occupy 6000 to 6006.
    /// </summary>
    TIMSynchronisingSetup = 6000,
    TIMSynchronisingStart = 6001,
    TIMSynchronisingError = 6002,
    TIMSynchronisingDone = 6003,
    TIMSyncMonitorRunning = 6004,
    TIMSyncMonitorStopped = 6005,
    TIMSystemTime = 6006,

    GUIUpdate = 7000
  }

  /// <summary>
  /// LittleEndian is 0, so an unassigned field of this type holds it by default.
  /// </summary>
  public enum Endianness
  {
    LittleEndian = 0,
    BigEndian = 1
  }
}
