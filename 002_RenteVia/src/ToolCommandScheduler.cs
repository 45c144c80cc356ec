/*
 * Runs radio actions one after another on timer threads. A check timer polls Radio2NextAction, and
 * when an action is pending it builds an ESBHandler for the current RF channel. It forwards that
 * handler's outgoing packets through PacketForAntenna and lends it the interval and timeout timers
 * to pace its steps. Bytes from the antenna are gathered into length-prefixed frames, and each
 * complete frame goes to the handler with the SQLite connection open. When the handler reports
 * Done, throws or ends on a timeout, its timers stop and polling resumes. Start must be called to
 * begin polling, and _esbHandler and _incomingBuffer are shared between the receive path and the
 * timer callbacks.
 */
using System;
using System.Threading;
using TorviTra;
using System.Collections.Generic;
using System.Linq;

namespace RenteVia
{
    public class ToolCommandScheduler : IDisposable
    {
        #region Fields and constructor

        /// <summary>
        /// Armed by the live handler through SetTimers, HandleReceivedData and TimeoutTimerTick.
        /// When it fires, TimeoutTimerTick drops any partial frame and lets the handler decide
        /// whether the action goes on.
        /// </summary>
        private readonly Timer _timeoutTimer;
        private readonly Timer _intervalTimer;
        /// <summary>
        /// Drives polling for pending actions. Start and an empty check arm it one-shot at 5000 ms.
        /// After an action completes or Reset runs it is armed periodically, but each tick stops it
        /// on entry before doing anything else.
        /// </summary>
        private readonly Timer _pendingActionCheckTimer;
        /// <summary>
        /// Polling delay in ms while idle: after Start, after an empty check and after Reset.
        /// </summary>
        private const int _pendingActionCheckPeriod = 5000;
        /// <summary>
        /// Delay in ms used after a completed action when the next action is taken to be for the
        /// same tool.
        /// </summary>
        private const int _sameToolPendingActionCheckPeriod = 8000;

        /// <summary>
        /// Any pending action we are executing
        /// </summary>
        private ESBHandler _esbHandler;
        /// <summary>
        /// Source of pending actions. It builds the handler for the next action and is created with
        /// the same connection string as the scheduler.
        /// </summary>
        private readonly Radio2NextAction _nextAction;

        /// <summary>
        /// radio hardware channel
        /// </summary>
        private volatile byte _rfChannel = 4;
        private readonly string _connectionString;
        private bool disposedValue;

        /// <summary>
        /// Incoming buffer of received data
        /// </summary>
        private List<byte> _incomingBuffer = new List<byte>();
        /// <summary>
        /// All three timers are created stopped, so nothing runs until Start arms the check timer.
        /// </summary>
        public ToolCommandScheduler(string connectionString)
        {
            _connectionString = connectionString;

            _pendingActionCheckTimer = new Timer(PendingActionCheckTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            _intervalTimer = new Timer(IntervalTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            _timeoutTimer = new Timer(TimeoutTimerTick, null, Timeout.Infinite, Timeout.Infinite);

            _nextAction = new Radio2NextAction(connectionString);
        }

        #endregion  Fields and constructor

        #region EventHandler

        public delegate void ToolCommandEventHandler(object sender, ESBHandler.SerialTxHandlerEventArgs e);

        /// <summary>
        /// Raised with each packet the live handler wants sent. The sender is the handler itself,
        /// passed through by OnPacketForAntenna.
        /// </summary>
        public event ToolCommandEventHandler PacketForAntenna;

        protected virtual void OnPacketForAntenna(object sender, ESBHandler.SerialTxHandlerEventArgs e)
        {
            PacketForAntenna?.Invoke(sender, e);
        }

        #endregion  EventHandler

        #region RF Channel

        public byte RFChannel
        {
            get => _rfChannel;
            set => _rfChannel = value;
        }

        # endregion  RF Channel

        /// <summary>
        /// Accepts the byte stream split in any way, because frame state persists across calls in
        /// _incomingBuffer. A zero byte is skipped while no frame is started, and every other byte
        /// is appended.
        /// </summary>
        public void ProcessBytesFromAntenna(byte[] buffer)
        {
            LogWrapper.Verbose<ToolCommandScheduler>(EventID.TRSDataRx);

            for (int i = 0; i < buffer.Length; i++)
            {
                if (_incomingBuffer.Count != 0 || buffer[i] != 0)
                {
                    _incomingBuffer.Add(buffer[i]);
                }

                // A frame is complete when its first byte equals the byte count. For example, 03
                // 41 42 completes on its third byte, and 00 03 41 42 skips the leading zero first.
                if (_incomingBuffer.Count > 0 && _incomingBuffer[0] == _incomingBuffer.Count)
                {
                    LogWrapper.Debug<ToolCommandScheduler>(EventID.TRSFullCommandRx, _incomingBuffer.Count, ExtensionsString.Join(", ", _incomingBuffer));

                    // Read once, because a timer thread's Reset can clear the field meanwhile.
                    var esbHandler = _esbHandler;

                    try
                    {
                        // The handler may use the database while it processes the frame, so the
                        // shared connection is opened around the call and closed again on both the
                        // success and the exception path.
                        SQLiteCommonConnection.Open(_connectionString);

                        esbHandler?.HandleReceivedData(_incomingBuffer.ToArray(), _intervalTimer, _timeoutTimer);

                        SQLiteCommonConnection.Close();

                        // If no action is live, the frame and the rest of the buffer are discarded
                        // rather than framed.
                        if (esbHandler == null)
                        {
                            _incomingBuffer.Clear();
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWrapper.Error<ToolCommandScheduler>(EventID.TRSDataRxError, ex.Message);
                        SQLiteCommonConnection.Close();
                        if (esbHandler != null)
                        {
                            // A frame that throws ends the action: marking it Done sends it
                            // through the completion path below, which stops the timers and
                            // resumes polling.
                            esbHandler.ESBActivity = ESBHandler.Activity.Done;
                        }
                    }

                    if (esbHandler?.ESBActivity == ESBHandler.Activity.Done)
                    {
                        // The byte at the activity header position should also report Done. A
                        // mismatch is only logged, and completion goes ahead.
                        if (_incomingBuffer.Count > (int)ESBHeader.ESBHeaderLocations.ESBActivity && _incomingBuffer[(int)ESBHeader.ESBHeaderLocations.ESBActivity] != (byte)ESBHandler.Activity.Done)
                        {
                            LogWrapper.Error<ToolCommandScheduler>(EventID.TRSDataRxError, "Activity==done but incoming status!=done");
                        }
                    }

                    // Cleared before the completion checks, so the next byte of this chunk starts
                    // a new frame.
                    _incomingBuffer.Clear();

                    if (esbHandler?.ESBActivity == ESBHandler.Activity.Done)
                    {
                        LogWrapper.Information<ToolCommandScheduler>(EventID.TRSActionComplete);

                        // Stops the handler's timers so they do not fire for a finished action.
                        // The handler field stays set until the next check tick replaces it.
                        _intervalTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

                        // The check always returns true, so the same-tool period of 8000 ms
                        // applies.
                        if (NextActionIsForCurrentTool() == true)
                        {
                            _pendingActionCheckTimer.Change(_sameToolPendingActionCheckPeriod, _sameToolPendingActionCheckPeriod);
                            LogWrapper.Verbose<ToolCommandScheduler>(EventID.TRSPendingActionTimerToSameToolPolling);
                        }
                        else
                        {
                            _pendingActionCheckTimer.Change(_pendingActionCheckPeriod, _pendingActionCheckPeriod);
                            LogWrapper.Verbose<ToolCommandScheduler>(EventID.TRSPendingActionTimerToPolling);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses which polling delay follows a completed action.
        /// </summary>
        private bool NextActionIsForCurrentTool()
        {
            return true;
        }

        private void TimeoutTick(object state)
        {
            _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            _incomingBuffer.Clear();
        }

        /// <summary>
        /// Begins polling with a single check after 5000 ms and always returns true.
        /// </summary>
        public bool Start()
        {
            _pendingActionCheckTimer.Change(_pendingActionCheckPeriod, Timeout.Infinite);

            return true;
        }

        /// <summary>
        /// Stops only further checks: a live action's interval and timeout timers keep running.
        /// Always returns true.
        /// </summary>
        public bool Stop()
        {
            _pendingActionCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);

            return true;
        }

        /// <summary>
        /// Stops itself first so that checks do not overlap. With an action pending, it builds the
        /// handler, routes its SerialTx to PacketForAntenna and sets its timers, and polling stays
        /// off until completion or Reset restarts it. With nothing pending it re-arms one-shot at
        /// 5000 ms.
        /// </summary>
        public void PendingActionCheckTimerTick(object stateInfo)
        {
            LogWrapper.Information<ToolCommandScheduler>(EventID.TRSPendingActionCheckTimerTick);
            _pendingActionCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);

            if (_nextAction.ActionPending() == true)
            {
                LogWrapper.Information<ToolCommandScheduler>(EventID.TRSStartHandlingPendingAction, DateTime.Now.ToLongTimeString());

                try
                {
                    _esbHandler = _nextAction.GetESBHandler(_rfChannel);
                    var desc = _esbHandler.GetDescription() ?? "";
                    LogWrapper.Information<ToolCommandScheduler>(EventID.TRSLiveAction, desc);
                    _esbHandler.SerialTx += OnPacketForAntenna;
                    _esbHandler.SetTimers(_intervalTimer, _timeoutTimer);
                }
                catch (Exception ex)
                {
                    LogWrapper.Error<ToolCommandScheduler>(EventID.TRSGeneralError, ex, ex.Message);
                    // Clears the partly set-up handler and resumes periodic polling.
                    Reset();
                }
            }
            else
            {
                _pendingActionCheckTimer.Change(_pendingActionCheckPeriod, Timeout.Infinite);
                LogWrapper.Information<ToolCommandScheduler>(EventID.TRSNoPendingAction);
            }
        }

        /// <summary>
        /// Returns to idle. It stops the action's timers and restarts periodic checks at 5000 ms.
        /// The finally block clears the handler even if a Change call throws, for example after the
        /// timers have been disposed.
        /// </summary>
        private void Reset()
        {
            LogWrapper.Information<ToolCommandScheduler>(EventID.TRSActionDoneTimerReset);
            try
            {
                _intervalTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _pendingActionCheckTimer.Change(_pendingActionCheckPeriod, _pendingActionCheckPeriod);
            }
            finally
            {
                _esbHandler = null;
            }
        }

        /// <summary>
        /// Stops itself, then hands both timers to the handler, which may re-arm them for its next
        /// step. Any exception, including one from a null handler, is logged and ends the action
        /// through Reset.
        /// </summary>
        public void IntervalTimerTick(object stateInfo)
        {
            LogWrapper.Information<ToolCommandScheduler>(EventID.TRSIntervalTimerTick);

            try
            {
                _intervalTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _esbHandler.IntervalTimerTick(_intervalTimer, _timeoutTimer);
            }
            catch (Exception ex)
            {
                LogWrapper.Error<ToolCommandScheduler>(EventID.TRSIntervalTimerTickError, ex, ex.Message);
                Reset();
            }
        }

        public void TimeoutTimerTick(object stateInfo)
        {
            LogWrapper.Information<ToolCommandScheduler>(EventID.TRSTimeoutTimerTick);

            try
            {
                // Stops the timer and drops any partly received frame.
                TimeoutTick(stateInfo);

                // The connection is opened around the handler's timeout handling, and the catch
                // closes it again if the handler throws.
                SQLiteCommonConnection.Open(_connectionString);
                _esbHandler.TimeoutTimerTick(_intervalTimer, _timeoutTimer);
                SQLiteCommonConnection.Close();

                // Unset, Command and Progress mean the action is still under way, so the handler
                // re-arms its timers. Any other activity ends the action through Reset.
                if (_esbHandler.ESBActivity == ESBHandler.Activity.Unset || _esbHandler.ESBActivity == ESBHandler.Activity.Command || _esbHandler.ESBActivity == ESBHandler.Activity.Progress)
                {
                    _esbHandler.SetTimers(_intervalTimer, _timeoutTimer);
                }
                else
                {
                    Reset();
                }
            }
            catch (Exception ex)
            {
                LogWrapper.Error<ToolCommandScheduler>(EventID.TRSTimeoutTimerTickError, ex, ex.Message);
                SQLiteCommonConnection.Close();
                Reset();
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }

        /// <summary>
        /// disposedValue makes repeat calls do nothing. Dispose() passes true, so the three timers
        /// are released on the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _timeoutTimer?.Dispose();
                    _intervalTimer?.Dispose();
                    _pendingActionCheckTimer?.Dispose();
                }
                disposedValue = true;
            }
        }
    }
}
