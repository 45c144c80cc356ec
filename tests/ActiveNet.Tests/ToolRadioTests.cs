using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using RenteVia;
using ToolRadio;
using TorviTra;
using Xunit;
using Status = TorviTra.PacketHeader.PacketStatus;

namespace ActiveNet.Tests
{
    /// <summary>
    /// ToolCommandScheduler's exchanges as the ToolRadio stand-in joins them: the scheduler on a
    /// fresh SQLite file, with the simulated dongle and tools behind its serial link. Each test
    /// polls once at once instead of 5 s after Start; the rest runs on the scheduler's own timers.
    /// </summary>
    public sealed class ToolRadioTests : IDisposable
    {
        private const int _presentTool = 2001;
        private const int _absentTool = 2050;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ToolRadioTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _database;
        private readonly RadioServiceHost _host;

        public ToolRadioTests()
        {
            Directory.CreateDirectory(_folder);
            _database = Path.Combine(_folder, "radio.sqlite");
            _host = new RadioServiceHost(_database, new SimulatedDongle(new[] { _presentTool }));
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void ToolCheckEndsRxProgressOkWithTheToolsBatteryAndUnits()
        {
            var check = Insert(new PacketToolStatus { ToolId = _presentTool });

            var row = RunExchange(check, Status.RxProgressOk);

            Assert.Equal(100, row.BatteryLevel);
            Assert.Equal((short)Constants.UnitStatus.UNT_OK, row.GetUnitStatus(0));
            Assert.Equal((short)Constants.UnitStatus.UNT_NO_CART, row.GetUnitStatus(7));
            Assert.Equal(50, row.GetUnitOffset(0));
        }

        /// <summary>
        /// Unit 1 moves 500 um, so the first progress poll finds the tool still working and gets
        /// the short progress ack before the Done frame.
        /// </summary>
        [Fact]
        public void AdjustmentEndsRxProgressOkAndStoresTheToolsStatusWithIt()
        {
            var adjustment = Insert(new PacketAdjustment { ToolId = _presentTool, Adjustment0 = 200, Adjustment1 = -500 });

            RunExchange(adjustment, Status.RxProgressOk);

            var status = Read(new PacketToolStatus(), "SELECT * FROM ToolStatus WHERE AdjustmentHashCode=@Hash", adjustment.DataHashCode);
            Assert.Equal(Status.RxProgressOk, status.Status);
            Assert.Equal(98, status.BatteryLevel);
            Assert.Equal(60, status.GetUnitOffset(0));
            Assert.Equal(25, status.GetUnitOffset(1));
            Assert.Equal((short)Constants.UnitStatus.UNT_ADJUSTOK, status.GetUnitStatus(1));
        }

        /// <summary>
        /// The drive takes 3 s, so it too meets the short progress ack first.
        /// </summary>
        [Fact]
        public void ToolOperationsEndRxProgressOkAndAReadValueReturnsTheValueWritten()
        {
            RunExchange(Insert(NewToolOp(PacketToolOp.Instructions.WriteValue, "16,1,513")), Status.RxProgressOk);
            var read = RunExchange(Insert(NewToolOp(PacketToolOp.Instructions.ReadValue, "16,1,0")), Status.RxProgressOk);
            RunExchange(Insert(NewToolOp(PacketToolOp.Instructions.ManualDrive, "2,-3")), Status.RxProgressOk);

            Assert.Equal("16,1,513", read.Additional);
        }

        /// <summary>
        /// Each connect timeout is TimeoutTimerTick called at once instead of 20 s after the Connect
        /// frame; the third ends the request.
        /// </summary>
        [Fact]
        public void RequestForAnAbsentToolEndsRxNoConnectionAfterThreeConnectTimeouts()
        {
            var connects = new SemaphoreSlim(0);
            _host.Scheduler.PacketForAntenna += (sender, e) => connects.Release();
            var check = Insert(new PacketToolStatus { ToolId = _absentTool });

            for (var attempt = 0; attempt < 3; attempt++)
            {
                _host.Scheduler.PendingActionCheckTimerTick(null);
                Assert.True(connects.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(WaitUntil(() => _host.LinkIdle));
                _host.Scheduler.TimeoutTimerTick(null);
            }

            var row = Read(check);
            Assert.Equal(Status.RxNoConnection, row.Status);
            Assert.Equal(3, row.Retries);
        }

        /// <summary>
        /// ReadCartridgeId has no radio-2 body, so building its command throws. The request stays
        /// queued, and the scheduler goes on polling by itself and serves the tool check.
        /// </summary>
        [Fact]
        public void UnsupportedInstructionLeavesTheSchedulerPolling()
        {
            var unsupported = Insert(NewToolOp(PacketToolOp.Instructions.ReadCartridgeId, ""));
            _host.Scheduler.PendingActionCheckTimerTick(null);
            var check = Insert(new PacketToolStatus { ToolId = _presentTool });

            Assert.True(WaitUntil(() => Read(check).Status == Status.RxProgressOk));
            Assert.Equal(Status.Queued, Read(unsupported).Status);
        }

        /// <summary>
        /// The database cannot be opened at a connect timeout, its folder being away for a moment.
        /// The scheduler drops that action and goes on polling by itself, and serves the next
        /// request.
        /// </summary>
        [Fact]
        public void TimeoutThatFailsLeavesTheSchedulerPolling()
        {
            var connects = new SemaphoreSlim(0);
            _host.Scheduler.PacketForAntenna += (sender, e) => connects.Release();
            Insert(new PacketToolOp { ToolId = _absentTool, Instruction = PacketToolOp.Instructions.ReadValue, Additional = "16,1,0" });
            _host.Scheduler.PendingActionCheckTimerTick(null);
            Assert.True(connects.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(WaitUntil(() => _host.LinkIdle));

            Directory.Move(_folder, _folder + "-away");
            try
            {
                _host.Scheduler.TimeoutTimerTick(null);
            }
            finally
            {
                Directory.Move(_folder + "-away", _folder);
            }
            var check = Insert(new PacketToolStatus { ToolId = _presentTool });

            Assert.True(WaitUntil(() => Read(check).Status == Status.RxProgressOk));
        }

        /// <summary>
        /// The start of a connect frame whose rest never came waits in the receive buffer. The
        /// reply timeout drops it, so it does not prefix the answers to the next attempt.
        /// </summary>
        [Fact]
        public void ReplyTimeoutDropsAFrameCutShort()
        {
            var connects = new SemaphoreSlim(0);
            _host.Scheduler.PacketForAntenna += (sender, e) => connects.Release();
            var check = Insert(new PacketToolStatus { ToolId = _presentTool });
            _host.Scheduler.ProcessBytesFromAntenna(new byte[] { 24, 1, (byte)ESBHandler.Activity.Connect });
            _host.Scheduler.PendingActionCheckTimerTick(null);
            Assert.True(connects.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(WaitUntil(() => _host.LinkIdle));
            _host.Scheduler.TimeoutTimerTick(null);

            RunExchange(check, Status.RxProgressOk);
        }

        #region Helpers

        private static PacketToolOp NewToolOp(PacketToolOp.Instructions instruction, string additional)
        {
            return new PacketToolOp { ToolId = _presentTool, Instruction = instruction, Additional = additional };
        }

        /// <summary>
        /// Queues the packet as a client would, through its own insert command.
        /// </summary>
        private T Insert<T>(T packet) where T : PacketHeader
        {
            packet.QUAVIRASerialNo = (int)ConstantSerialNumbers.VirtualQUAVIRA;
            packet.Status = Status.Queued;
            packet.StampTime();
            SQLiteCommonConnection.Open(_database);
            using (var insert = packet.GetInsertCommand())
            {
                SQLiteHelper.ExecuteNonQueryTransacted(insert);
            }
            SQLiteCommonConnection.Close();
            Thread.Sleep(2);
            return packet;
        }

        private T Read<T>(T packet) where T : PacketHeader, new()
        {
            return Read(new T(), "SELECT * FROM " + packet.GetTableName() + " WHERE DataHashCode=@Hash", packet.DataHashCode);
        }

        private T Read<T>(T row, string query, int hash) where T : PacketHeader
        {
            SQLiteCommonConnection.Open(_database);
            try
            {
                using (var select = new SQLiteCommand(query, SQLiteCommonConnection.Connection))
                {
                    select.Parameters.AddWithValue("@Hash", hash);
                    using (var reader = select.ExecuteReader())
                    {
                        Assert.True(reader.Read());
                        row.ReadFromDataReader(reader);
                    }
                }
            }
            finally
            {
                SQLiteCommonConnection.Close();
            }
            return row;
        }

        /// <summary>
        /// Polls now, waits until the request has the expected status and the link is quiet, and
        /// returns the row.
        /// </summary>
        private T RunExchange<T>(T packet, Status expected) where T : PacketHeader, new()
        {
            _host.Scheduler.PendingActionCheckTimerTick(null);
            WaitUntil(() => Read(packet).Status == expected && _host.LinkIdle);
            var row = Read(packet);
            Assert.Equal(expected, row.Status);
            return row;
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        #endregion  Helpers
    }
}
