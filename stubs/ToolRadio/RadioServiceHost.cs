// Stand-in for the host service of the tool radio, which is not in this repository: only the
// host's part. It opens the database, runs RenteVia's ToolCommandScheduler on it, and links the
// scheduler to the radio dongle the way the host's serial port would.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using RenteVia;
using TorviTra;

namespace ToolRadio
{
    /// <summary>
    /// Joins ToolCommandScheduler, an SQLite file and a dongle. Frames for the antenna go to the
    /// dongle, and its answers come back through ProcessBytesFromAntenna on a receive thread of
    /// their own, as a serial port's would.
    /// </summary>
    public sealed class RadioServiceHost : IDisposable
    {
        #region Fields and constructor

        private readonly ToolCommandScheduler _scheduler;
        private readonly SimulatedDongle _dongle;
        private readonly BlockingCollection<byte[]> _toDongle = new BlockingCollection<byte[]>();
        private readonly Thread _serialThread;
        /// <summary>
        /// Frames sent and not yet answered or dropped by the link.
        /// </summary>
        private int _inFlight;

        public RadioServiceHost(string databasePath, SimulatedDongle dongle)
        {
            OpenDatabase(databasePath);

            _dongle = dongle;
            _scheduler = new ToolCommandScheduler(databasePath);
            _scheduler.PacketForAntenna += OnPacketForAntenna;

            _serialThread = new Thread(SerialLink) { IsBackground = true, Name = "Serial link" };
            _serialThread.Start();
        }

        #endregion  Fields and constructor

        public ToolCommandScheduler Scheduler => _scheduler;

        /// <summary>
        /// True when every frame sent so far has been answered (or met no tool).
        /// </summary>
        public bool LinkIdle => Volatile.Read(ref _inFlight) == 0;

        /// <summary>
        /// Creates the folder and tables when the file is new. SQLiteCommonConnection.Open reports
        /// false when the file did not exist before it was opened.
        /// </summary>
        public static void OpenDatabase(string databasePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath)));
            if (!SQLiteCommonConnection.Open(databasePath))
            {
                SQLiteSetup.AddTables(SQLiteCommonConnection.Connection);
            }
            SQLiteCommonConnection.Close();
        }

        public void Start()
        {
            _scheduler.Start();
        }

        private void OnPacketForAntenna(object sender, ESBHandler.SerialTxHandlerEventArgs e)
        {
            Interlocked.Increment(ref _inFlight);
            _toDongle.Add(e.Buffer);
        }

        /// <summary>
        /// The serial port: each frame is written to the dongle, and what the dongle hears back is
        /// received on this thread.
        /// </summary>
        private void SerialLink()
        {
            foreach (var frame in _toDongle.GetConsumingEnumerable())
            {
                try
                {
                    var answer = _dongle.Transmit(frame);
                    if (answer != null)
                    {
                        _scheduler.ProcessBytesFromAntenna(answer);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Serial link: " + ex.Message);
                }
                finally
                {
                    Interlocked.Decrement(ref _inFlight);
                }
            }
        }

        public void Dispose()
        {
            _scheduler.Stop();
            _scheduler.Dispose();
            _toDongle.CompleteAdding();
            _serialThread.Join();
        }
    }
}
