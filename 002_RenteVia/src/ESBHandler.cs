/*
 * Drives one radio exchange with a remote node as a timer-driven state machine that moves through
 * Startup, Connect, Command, Progress and Done. SetTimers arms a one-shot interval timer and a
 * one-shot timeout timer for the current activity. Each IntervalTimerTick builds a packet through
 * Data.ToPacket, raises SerialTx with it, then arms the timeout. Subclasses supply Data, parse
 * replies in HandleReceivedData using the ack checks here, and handle silence in TimeoutTimerTick,
 * each ending by calling SetTimers again. SetTimers must run first, because ticks throw while the
 * activity is still Startup.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TorviTra; 

namespace RenteVia
{
    public abstract class ESBHandler
    {
        /// <summary>
        /// Reused for every send. ToPacket receives it by ref, so whatever it leaves in packetOut
        /// is what SerialTx carries; the nonce is set once, in the constructor.
        /// </summary>
        private ESBHeader.PacketData _packetData;

        /// <summary>
        /// Milliseconds between leaving Startup and the interval tick that sends the Connect
        /// packet.
        /// </summary>
        protected const int _startupTimerPause= 10; 

        //Timer settings
        protected const int _connectTimerTimeout = 20000;
        /// <summary>
        /// How long IntervalTimerTick waits for a reply to a Command packet before TimeoutTimerTick
        /// fires; Connect waits 20000 and Progress 500.
        /// </summary>
        protected const int _commandTimerTimeout = 500;
        /// <summary>
        /// Delay before each Command send, applied again after a Command timeout that still leaves
        /// retries, since the subclasses call SetTimers again.
        /// </summary>
        protected const int _commandTimerInterval = 250;
        /// <summary>
        /// With three timeouts allowed, a silent node in Progress is given up after three rounds of
        /// 2000 + 500 ms, about 7.5 s.
        /// </summary>
        protected const int _progressTimerInterval = 2000;
        protected const int _progressTimerTimeout = 500;

        //Retry limits
        protected const int _maxConnectRetries = 3;
        /// <summary>
        /// The subclasses check _maxCommandRetries for both the Command and Progress phases, so
        /// _maxProgressRetries has no effect.
        /// </summary>
        protected const int _maxCommandRetries = 3;
        protected const int _maxProgressRetries = 3;

        //Activity counters
        protected int _progressRetries;

        internal abstract string GetDescription();

        internal abstract void TimeoutTimerTick(Timer intervalTimer, Timer timeoutTimer);

        internal abstract void HandleReceivedData(byte[] dataBuffer, Timer intervalTimer, Timer timeoutTimer);

        /// <summary>
        /// Writes the current packet state to the database. The subclasses always update and
        /// never insert.
        /// </summary>
        internal abstract RecordAction InsertOrUpdateRecord();

        /// <summary>
        /// Copied into every outgoing packet; defaults to 4 unless set before the first send.
        /// </summary>
        public byte RfChannel { get; set; } = 4;

        /// <summary>
        /// Sized from StandardConnectionDataLength (12 bytes), filled once in the constructor, and
        /// handed to every ToPacket call through _packetData.
        /// </summary>
        private readonly byte[] _nonce = new byte[ESBHeader.StandardConnectionDataLength];

        public ESBHandler()
        {
            // Starting in Startup makes the first SetTimers call schedule the connect send.
            // MessageId starts at 0, so the first packet carries 1.
            ESBActivity = Activity.Startup;
            SessionId = 0;
            MessageId = 0;

            using (var csp = new RNGCryptoServiceProvider())
            {
                csp.GetBytes(_nonce);
            }
            // Only the array reference is stored; the struct keeps it for all later sends.
            _packetData.nonce = _nonce;
        }

        internal Activity ESBActivity { get; set; }
        /// <summary>
        /// Payload builder assigned by each subclass constructor. IntervalTimerTick calls its
        /// ToPacket, so it must be set before the first tick.
        /// </summary>
        internal ESBHeader Data { get; set; }

        public byte SessionId { get; set; }
        /// <summary>
        /// Pre-incremented on each send, wrapping from 255 back to 0.
        /// </summary>
        public byte MessageId { get; set; }

        /// <summary>
        /// Values 0 to 5 match ESBHeader.ESBActivity; Connect (6) exists only here. These values
        /// are compared with the activity byte of received packets.
        /// </summary>
        public enum Activity
        {
            Unset = 0,
            Startup,
            Command,
            Progress,
            Done,
            Configure,
            Connect
        }

        internal enum RecordAction
        {
            Insert,
            Update
        }

        public delegate void SerialTxHandler(object sender, SerialTxHandlerEventArgs e);
        /// <summary>
        /// Raised once per interval tick with the built packet. With no subscriber nothing is sent,
        /// but the timeout is still armed.
        /// </summary>
        public event SerialTxHandler SerialTx;

        public class SerialTxHandlerEventArgs : EventArgs
        {
            public byte[] Buffer { get; set; }
        }


        /// <summary>
        /// Every branch uses one-shot timers (period Infinite), so each send needs another
        /// SetTimers call. Example: in Command the interval fires once after 250 ms, and the
        /// timeout stays off until IntervalTimerTick arms it. Unset and Configure leave both timers
        /// unchanged.
        /// </summary>
        internal void SetTimers(Timer intervalTimer, Timer timeoutTimer)
        {
            if (ESBActivity == Activity.Startup)
            {
                ESBActivity = Activity.Connect;
                // Switches to Connect before arming, so the tick 10 ms later sends a Connect
                // packet, and the 20000 ms timeout covers the whole connect attempt.
                intervalTimer.Change(_startupTimerPause, Timeout.Infinite);                
                timeoutTimer.Change(_connectTimerTimeout, Timeout.Infinite);
                LogWrapper.Verbose<ESBHandler>(EventID.ESBIntervalTimerToStartupPause);
            }
            else if (ESBActivity == Activity.Connect)
            {
                // Connect again only re-arms the timeout; no further connect packet is scheduled.
                intervalTimer.Change(Timeout.Infinite, Timeout.Infinite);
                timeoutTimer.Change(_connectTimerTimeout, Timeout.Infinite);
            }
            else if (ESBActivity == Activity.Command)
            {
                intervalTimer.Change(_commandTimerInterval, Timeout.Infinite);
                timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            else if (ESBActivity == Activity.Progress)
            {
                intervalTimer.Change(_progressTimerInterval, Timeout.Infinite);
                timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                LogWrapper.Verbose<ESBHandler>(EventID.ESBIntervalTimerToProgressInterval);
            }
            else if (ESBActivity == Activity.Done)
            {
                intervalTimer.Change(Timeout.Infinite, Timeout.Infinite);
                timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        protected void CancelTimeout(Timer timeoutTimer)
        {
            //Cancel the timer since we've received a response.
            timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Sends one packet for the current phase, then arms the timeout whose tick reports
        /// silence.
        /// </summary>
        internal void IntervalTimerTick(Timer intervalTimer, Timer timeoutTimer)
        {
            if (ESBActivity == Activity.Startup)
            {
                throw new Exception("ESBActivity is Startup in IntervalTimerTick.");
            }

            if (ESBActivity == Activity.Connect)
            {
                _packetData.activity = Activity.Connect;
                _packetData.sessionId = SessionId;
                // Pre-increment gives each sent packet a new message id.
                _packetData.messageId = ++MessageId;
                _packetData.rfChannel = RfChannel;

                Data.ToPacket(ref _packetData);

                var args = new SerialTxHandlerEventArgs
                {
                    Buffer = _packetData.packetOut
                };

                SerialTx?.Invoke(this, args);
                timeoutTimer.Change(_connectTimerTimeout, Timeout.Infinite);
            }
            else if (ESBActivity == Activity.Command)
            {
                _packetData.activity = Activity.Command;
                _packetData.sessionId = SessionId;
                _packetData.messageId = ++MessageId;
                _packetData.rfChannel = RfChannel;

                Data.ToPacket(ref _packetData);

                var args = new SerialTxHandlerEventArgs
                {
                    Buffer = _packetData.packetOut
                };

                SerialTx?.Invoke(this, args);
                timeoutTimer.Change(_commandTimerTimeout, Timeout.Infinite);
            }
            else if (ESBActivity == Activity.Progress)
            {
                _packetData.activity = Activity.Progress;
                _packetData.sessionId = SessionId;
                _packetData.messageId = ++MessageId;
                _packetData.rfChannel = RfChannel;

                Data.ToPacket(ref _packetData);

                var args = new SerialTxHandlerEventArgs
                {
                    Buffer = _packetData.packetOut
                };

                SerialTx?.Invoke(this, args);
                timeoutTimer.Change(_progressTimerTimeout, Timeout.Infinite);
            }
            else if (ESBActivity == Activity.Done)
            {
                throw new Exception("ESBActivity is Done in IntervalTimerTick.");
            }
        }

        /// <summary>
        /// True only when the buffer begins with the 7 bytes BEL + ASCII CMDACK, with trailing
        /// bytes ignored; a shorter buffer is logged and rejected.
        /// </summary>
        internal bool IsCmdAck(byte[] dataBuffer)
        {
            var ack = Encoding.ASCII.GetBytes("\aCMDACK");
            var match = false;

            if (dataBuffer.Length >= ack.Length)
            {
                for (var i = 0; i < ack.Length; i++)
                {
                    // match starts false, so the result is true only if every compared byte is
                    // equal; the break stops at the first mismatch.
                    match = dataBuffer[i] == ack[i];
                    if (!match) break;
                }
            }
            else
            {
                LogWrapper.Debug<ESBHandler>(EventID.ESBNotCmdAck);
            }

            return match;
        }

        /// <summary>
        /// Checks only the byte at index 2 (the activity offset) against Progress (3), so the
        /// buffer needs at least three bytes; any packet with 3 there counts.
        /// </summary>
        internal bool IsProgressAck(byte[] dataBuffer)
        {
            return (dataBuffer[(int) ESBHeader.ESBHeaderLocations.ESBActivity] == (int) Activity.Progress);
        }

        /// <summary>
        /// Same prefix test as IsCmdAck, against the 10 bytes newline + CONNECTED.
        /// </summary>
        internal bool IsConnectAck(byte[] dataBuffer)
        {
            var ack = Encoding.ASCII.GetBytes("\nCONNECTED");
            var match = false;

            if (dataBuffer.Length >= ack.Length)
            {
                for (var i = 0; i < ack.Length; i++)
                {
                    match = dataBuffer[i] == ack[i];
                    if (!match) break;
                }
            }
            else
            {
                LogWrapper.Debug<ESBHandler>(EventID.ESBNotConnectAck);
            }

            return match;
        }

        /// <summary>
        /// True when the buffer is exactly 24 bytes (11 + 1 + 12) and its activity byte is Connect
        /// (6), so it has the shape of a connect packet rather than a reply. Subclasses then end
        /// the exchange with Done.
        /// </summary>
        internal bool IsForeignWakeupPacket(byte[] buffer)
        {
            var packetValid = false;

            if (buffer.Length == ESBHeader.ESBHeaderLength + ESBHeader.StandardPacketHeaderLength + ESBHeader.StandardConnectionDataLength)
            {
                if (buffer[(int) ESBHeader.ESBHeaderLocations.ESBActivity] == (byte) Activity.Connect)
                {
                    packetValid = true;
                    LogWrapper.Error<ESBHandler>(EventID.ESBForeignConnectionPacket);
                }
            }

            return packetValid;
        }
    }
}
