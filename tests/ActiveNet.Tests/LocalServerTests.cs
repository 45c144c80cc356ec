/*
 * Runs the program's own listener on a background thread against a seeded SQLite file, and talks
 * to it over TCP on loopback. Requests go both through the window's path,
 * AEInterfaceHandler.ProcessPacket, and as raw mobile packets built by message classes or by hand.
 * ListenerFixture seeds rows for serial 847 through the common connection, closes it, starts the
 * listener and waits until a query is answered. xUnit creates the fixture once and shares it with
 * every test in LocalServerTests. The tests read the listener's database back through separate
 * connections, while the refresh and script tests also keep a local temporary database on the test
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TorviTra;
using Xunit;
using PacketAction = TorviTra.PacketHeader.PacketAction;
using PacketSource = TorviTra.PacketHeader.PacketSource;
using PacketStatus = TorviTra.PacketHeader.PacketStatus;

namespace ActiveNet.Tests
{
    /// <summary>
    /// The program's own listener at 127.0.0.1:20183 on a LocalInterface-style database holding
    /// rows of the virtual interface, started once for all the tests that talk to it.
    /// </summary>
    public sealed class ListenerFixture : IDisposable
    {
        /// <summary>
        /// The serial of the seeded rows and of every request Send stamps, so refreshing an
        /// interface with this serial finds them.
        /// </summary>
        internal const int Serial = 847;

        private readonly Thread _thread;

        public ListenerFixture()
        {
            // Records.Store writes through the common connection, so that connection points at the
            // listener's file while seeding.
            SQLiteCommonConnection.Open(DatabasePath);
            try
            {
                SQLiteSetup.AddTables(SQLiteCommonConnection.Connection);
                // Seeded rows: an adjustment for tool 3001 with a status row linked by
                // AdjustmentHashCode at the same minute, then a tool check and a read value for
                // tool 3002 at minutes 2 and 3. The refresh and query tests read these back.
                Adjusted = Records.Store(new PacketAdjustment { Adjustment0 = 12 }, Serial, 3001, 1, PacketStatus.Completed, PacketSource.CNC);
                AdjustedStatus = new PacketToolStatus { AdjustmentHashCode = Adjusted.DataHashCode, BatteryLevel = 80 };
                AdjustedStatus.SetUnitStatus(0, 128);
                AdjustedStatus.SetUnitOffset(0, 40);
                Records.Store(AdjustedStatus, Serial, 3001, 1, PacketStatus.Completed, PacketSource.CNC);
                Checked = Records.Store(new PacketToolStatus { BatteryLevel = 100 }, Serial, 3002, 2, PacketStatus.Completed, PacketSource.ActiveNet);
                Read = Records.ReadValue(Serial, 3002, 3, PacketStatus.Completed, PacketSource.ActiveNet);
            }
            finally
            {
                // Closed in finally, so no seeding connection is left open when the listener
                // starts, even if seeding fails.
                SQLiteCommonConnection.Close();
            }

            // Quit is static and Dispose sets it true, so it is cleared before the listener
            // starts.
            LocalServer.Quit = false;
            // Runs as a background thread, so a listener that does not stop within Dispose's join
            // cannot keep the test process alive.
            _thread = new Thread(() => LocalServer.CreateTraydio2Listener(DatabasePath)) { IsBackground = true };
            _thread.Start();
            // Ready once it answers a query.
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                try
                {
                    SocketClient.SendReceive(IPAddress.Loopback, 20183, new UserAdjustmentQuery { ToolId = 1 }.ConvertToPacket());
                    break;
                }
                catch (Exception) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Initialized before the constructor body runs, so the constructor can already use it.
        /// Each fixture gets a fresh file name.
        /// </summary>
        internal string DatabasePath { get; } = Path.Combine(Path.GetTempPath(), "antests-listener-" + Guid.NewGuid().ToString("N") + ".sqlite");

        internal PacketAdjustment Adjusted { get; }
        internal PacketToolStatus AdjustedStatus { get; }
        internal PacketToolStatus Checked { get; }
        internal PacketToolOp Read { get; }

        /// <summary>
        /// The tool's rows in the listener's database, read through a connection of their own.
        /// </summary>
        internal List<T> Rows<T>(int toolId) where T : PacketHeader, IPacket, new()
        {
            // The table name comes from a fresh T's GetTableName, the tool id is bound as a
            // parameter, and ReadFromDataReader fills each row. A connection of its own keeps
            // these reads independent of whatever connection the calling thread has open.
            var rows = new List<T>();
            using (var db = new SQLiteConnection("data source=" + DatabasePath))
            {
                db.Open();
                using (var command = new SQLiteCommand("SELECT * FROM " + new T().GetTableName() + " WHERE ToolId=@ToolId", db))
                {
                    command.Parameters.AddWithValue("@ToolId", toolId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            T row = new T();
                            row.ReadFromDataReader(reader);
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        public void Dispose()
        {
            // Quit asks the listener loop to stop. Join waits up to 5 s before the file is
            // deleted.
            LocalServer.Quit = true;
            _thread.Join(5000);
            File.Delete(DatabasePath);
        }
    }

    /// <summary>
    /// Issues 6 and 7 against the listener: the refresh, each command through ProcessPacket as the
    /// window sends it, and the mobile packets sent raw; issue 16: a client that stops mid-message.
    /// Each test uses tools of its own.
    /// </summary>
    public class LocalServerTests : IClassFixture<ListenerFixture>
    {
        private readonly ListenerFixture _listener;

        public LocalServerTests(ListenerFixture listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// As MainForm.SendRequest sends a request to the virtual interface; packet becomes the answer.
        /// </summary>
        private static bool Send<PT, PTH>(ref PT packet, PTH packetHandler)
            where PT : PacketHeader, IPacket, new()
            where PTH : PacketHandler<PT>
        {
            // Every request carries the fixture's serial and the ActiveNet source, stamped with
            // the current time.
            packet.QUAVIRASerialNo = ListenerFixture.Serial;
            packet.Source = PacketSource.ActiveNet;
            packet.StampTime();
            // Points at loopback port 20183, where the fixture's listener runs.
            var handler = new AEInterfaceHandler(IPAddress.Loopback, 20183) { Description = "" };
            // ProcessPacket takes both arguments by ref. Its result tells whether the exchange
            // succeeded.
            return handler.ProcessPacket(ref packet, ref packetHandler);
        }

        private static byte[] Exchange(byte[] request)
        {
            // Raw bytes go in and the raw reply comes out, for the mobile-style messages.
            return SocketClient.SendReceive(IPAddress.Loopback, 20183, request);
        }

        private static bool StoredLocally(PacketHeader packet)
        {
            // Counts rows in the test thread's common connection, not in the listener's file.
            // Requiring exactly 1 also fails on a duplicated copy.
            using (var command = new SQLiteCommand("SELECT COUNT(*) FROM " + ((IPacket)packet).GetTableName() + " WHERE DataHashCode=@DataHashCode",
                SQLiteCommonConnection.Connection))
            {
                command.Parameters.AddWithValue("@DataHashCode", packet.DataHashCode);
                return Convert.ToInt64(command.ExecuteScalar()) == 1;
            }
        }

        [Fact]
        public void RefreshStoresTheInterfacesRowsAndAdvancesLastUpdate()
        {
            using (new TempDatabase())
            {
                // Saved locally so the refresh can update the stored LastUpdate.
                var quavira = new AEInterface { SerialNumber = ListenerFixture.Serial, IP = IPAddress.Loopback, Description = "" };
                Assert.True(quavira.SaveToDatabase());
                var hiddenData = new HiddenData { SettingsManager = new SettingsManager() };
                DateTime started = DateTime.UtcNow;

                // Pulls the interface's rows from the listener into the local database.
                MainForm.RefreshInterface(quavira, hiddenData);

                var seeded = new PacketHeader[] { _listener.Adjusted, _listener.AdjustedStatus, _listener.Checked, _listener.Read };
                // All four seeded rows must be stored, the linked status row included.
                Assert.All(seeded, packet => Assert.True(StoredLocally(packet)));
                hiddenData.BuildMergedList(null, null, quavira);
                List<int> shown = hiddenData.MergedList.Select(row => row.DataHashCode).ToList();
                // Only the three stand-alone rows are looked for in the merged list; the linked
                // status row was checked through StoredLocally above.
                Assert.Contains(_listener.Adjusted.DataHashCode, shown);
                Assert.Contains(_listener.Checked.DataHashCode, shown);
                Assert.Contains(_listener.Read.DataHashCode, shown);
                // LastUpdate lies between the start of the test and now, and the same value is
                // saved in the database.
                Assert.InRange(quavira.LastUpdate, started, DateTime.UtcNow);
                Assert.Equal(quavira.LastUpdate, Assert.Single(new SettingsManager().GetInterfaceList()).LastUpdate);

                // The next refresh asks only for what changed since then.
                var next = new HiddenData { SettingsManager = new SettingsManager() };
                MainForm.RefreshInterface(quavira, next);
                next.BuildMergedList(null, null, quavira);
                // Other tests in this class add rows on the listener in no fixed order. So only
                // the absence of the seeded rows is asserted, not an empty list.
                Assert.DoesNotContain(next.MergedList, row => seeded.Any(packet => packet.DataHashCode == row.DataHashCode));
            }
        }

        [Fact]
        public void ToolCheckIsStoredOnTheInterface()
        {
            var check = new PacketToolStatus { ToolId = 3201, Action = PacketAction.SendData };

            // The check goes through the request path as a SendData action.
            Assert.True(Send(ref check, new PacketToolStatusHandler("")));

            PacketToolStatus row = Assert.Single(_listener.Rows<PacketToolStatus>(3201));
            // The listener stores it Queued, with the fixture's serial, the ActiveNet source and
            // no linked adjustment. Its hash matches the one written back into check.
            Assert.Equal(new object[] { check.DataHashCode, ListenerFixture.Serial, PacketStatus.Queued, PacketSource.ActiveNet, 0 },
                new object[] { row.DataHashCode, row.QUAVIRASerialNo, row.Status, row.Source, row.AdjustmentHashCode });
        }

        [Fact]
        public void ToolOperationIsStoredWithItsInstructionAndAdditional()
        {
            var read = new PacketToolOp { ToolId = 3202, Instruction = PacketToolOp.Instructions.ReadValue, Additional = "3,0,0", Action = PacketAction.SendData };

            Assert.True(Send(ref read, new PacketToolOpHandler("")));

            PacketToolOp row = Assert.Single(_listener.Rows<PacketToolOp>(3202));
            Assert.Equal(new object[] { read.DataHashCode, PacketToolOp.Instructions.ReadValue, "3,0,0", PacketStatus.Queued },
                new object[] { row.DataHashCode, row.Instruction, row.Additional, row.Status });
        }

        [Fact]
        public void SingleUseDriveScriptIsSentOnceAndThenRefused()
        {
            using (new TempDatabase())
            {
                var script = new MotorDriveParameters { ToolId = 3203, Pocket = 2, Seconds = 5, Direction = -1, SingleUse = true };
                var parameters = new MotorDriveParameters();
                // A round trip through the encoded form yields the UUID that marks the script as
                // used.
                Assert.True(MotorDriveScript.DecodeScript(MotorDriveScript.EncodeScript(script), ref parameters));
                Assert.False(MainForm.ScriptUsed(parameters.UUID));

                // As RunScriptMenuItem_Click sends it and then keeps its UUID.
                var drive = new ToolOpManualDrive { Unit = parameters.Pocket, Duration = (sbyte)(parameters.Seconds * parameters.Direction) };
                var packet = new PacketToolOp { ToolId = (int)parameters.ToolId, Instruction = PacketToolOp.Instructions.ManualDrive,
                    Additional = drive.ToString(), Action = PacketAction.SendData };
                Assert.True(Send(ref packet, new PacketToolOpHandler("")));
                // Records the UUID in the local ManualScripts table, the step that makes
                // ScriptUsed report the script as used afterwards.
                using (var cmd = new SQLiteCommand("INSERT INTO ManualScripts (GUID,Timestamp) VALUES (@GUID,@Timestamp)", SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@GUID", parameters.UUID);
                    cmd.Parameters.AddWithValue("@Timestamp", DateTime.UtcNow);
                    cmd.ExecuteNonQuery();
                }

                Assert.True(MainForm.ScriptUsed(parameters.UUID));
                // An unknown UUID still reads as unused.
                Assert.False(MainForm.ScriptUsed(Guid.NewGuid().ToString()));
                PacketToolOp row = Assert.Single(_listener.Rows<PacketToolOp>(3203));
                Assert.Equal(new object[] { PacketToolOp.Instructions.ManualDrive, "2,-5" }, new object[] { row.Instruction, row.Additional });
            }
        }

        [Fact]
        public void CancelMarksAQueuedRequestCancelledAndASecondCancelIsReported()
        {
            var check = new PacketToolStatus { ToolId = 3204, Action = PacketAction.SendData };
            Assert.True(Send(ref check, new PacketToolStatusHandler("")));

            // A cancel names its target by DataHashCode.
            var cancel = new PacketToolStatus { ToolId = 3204, DataHashCode = check.DataHashCode, Action = PacketAction.CancelData };
            Assert.True(Send(ref cancel, new PacketToolStatusHandler("")));
            // Cancelling changes the status of the existing row, which stays a single row.
            Assert.Equal(PacketStatus.Cancelled, Assert.Single(_listener.Rows<PacketToolStatus>(3204)).Status);

            using (var closer = new DialogCloser())
            {
                var again = new PacketToolStatus { ToolId = 3204, DataHashCode = check.DataHashCode, Action = PacketAction.CancelData };
                // Cancelling again fails and shows exactly one dialog, with the communications
                // caption.
                Assert.False(Send(ref again, new PacketToolStatusHandler("")));
                Assert.Equal(new[] { "QUAVIRA communications" }, closer.Captions);
            }
            // The refused cancel left the row as it was.
            Assert.Equal(PacketStatus.Cancelled, Assert.Single(_listener.Rows<PacketToolStatus>(3204)).Status);
        }

        [Fact]
        public void UpdateFileIsAccepted()
        {
            string file = Path.GetTempFileName();
            try
            {
                // 1000 bytes counting from 0 to 255 and wrapping, since the byte cast keeps only
                // the low eight bits.
                File.WriteAllBytes(file, Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray());
                var update = new PacketUpdate { InputFilename = file, Action = PacketAction.SendData };

                // Only the acknowledged send is checked.
                Assert.True(Send(ref update, new PacketUpdateHandler("")));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UserAdjustmentsAreStoredAndASecondForABusyToolIsAnsweredBusy()
        {
            var ack = new UserAcknowledgement();
            // Each acknowledgement echoes the tool id with status OK. The test expects type 7 for
            // the two-value message and 11 for the five-value one.
            ack.ReadFromPacket(Exchange(new UserAdjustment { ToolId = 3301, Adjustment0 = -25, Adjustment1 = 40 }.ConvertToPacket()));
            Assert.Equal(new object[] { (byte)7, 3301, (byte)PacketHeader.PacketError.OK }, new object[] { ack.Type, ack.ToolId, ack.Status });
            ack.ReadFromPacket(Exchange(new User5Adjustment { ToolId = 3302, Adjustment0 = 1, Adjustment2 = -3, Adjustment4 = 5 }.ConvertToPacket()));
            Assert.Equal(new object[] { (byte)11, 3302, (byte)PacketHeader.PacketError.OK }, new object[] { ack.Type, ack.ToolId, ack.Status });

            // Both are still queued, so each tool is busy for either kind.
            ack.ReadFromPacket(Exchange(new User5Adjustment { ToolId = 3301 }.ConvertToPacket()));
            Assert.Equal((byte)PacketHeader.PacketError.RecordExists, ack.Status);
            ack.ReadFromPacket(Exchange(new UserAdjustment { ToolId = 3302 }.ConvertToPacket()));
            Assert.Equal((byte)PacketHeader.PacketError.RecordExists, ack.Status);

            PacketAdjustment two = Assert.Single(_listener.Rows<PacketAdjustment>(3301));
            // Stored with the Mobile source and the program's own QUAVIRAInfo.SerialNo, not the
            // fixture's serial.
            Assert.Equal(new object[] { (short)-25, (short)40, PacketSource.Mobile, (int)QUAVIRAInfo.SerialNo, PacketStatus.Queued },
                new object[] { two.Adjustment0, two.Adjustment1, two.Source, two.QUAVIRASerialNo, two.Status });
            PacketAdjustment five = Assert.Single(_listener.Rows<PacketAdjustment>(3302));
            // Units that were not sent are stored as 0.
            Assert.Equal(new short[] { 1, 0, -3, 0, 5 }, new[] { five.Adjustment0, five.Adjustment1, five.Adjustment2, five.Adjustment3, five.Adjustment4 });
        }

        [Fact]
        public void NetworkAdjustmentIsStoredAndASecondIsAnsweredToolBusy()
        {
            // A 32-byte request: the type at byte 0, 1 at byte 1, tool 3303 at bytes 4 to 7 and
            // the ticks at bytes 8 to 15, all in the machine's byte order.
            var request = new byte[32];
            request[0] = (byte)PacketHeader.PacketType.NetworkAdjustmentRequest;
            request[1] = 1;
            BitConverter.GetBytes(3303u).CopyTo(request, 4);
            BitConverter.GetBytes(DateTime.UtcNow.Ticks).CopyTo(request, 8);
            // Unit n goes at byte 14 + 2n, so units 1 to 7 fill bytes 16 to 29 with 10n - 35: -25,
            // -15, ... up to 35.
            for (int unit = 1; unit <= 7; unit++)
            {
                BitConverter.GetBytes((short)(10 * unit - 35)).CopyTo(request, 14 + 2 * unit);
            }

            byte[] ack = Exchange(request);
            // The 24-byte answer echoes the first eight request bytes and holds the program's
            // serial at byte 16 and the status at byte 20.
            Assert.Equal(24, ack.Length);
            Assert.Equal(request.Take(8), ack.Take(8));
            Assert.Equal((uint)QUAVIRAInfo.SerialNo, BitConverter.ToUInt32(ack, 16));
            Assert.Equal((byte)NetworkCommonData.Status.Success, ack[20]);

            // Sending the same request again finds the tool busy, and only one row is stored.
            Assert.Equal((byte)NetworkCommonData.Status.ToolBusy, Exchange(request)[20]);
            PacketAdjustment row = Assert.Single(_listener.Rows<PacketAdjustment>(3303));
            Assert.Equal(new short[] { -25, -15, -5, 5, 15, 25, 35 },
                new[] { row.Adjustment0, row.Adjustment1, row.Adjustment2, row.Adjustment3, row.Adjustment4, row.Adjustment5, row.Adjustment6 });
            Assert.Equal(PacketSource.Mobile, row.Source);
        }

        [Fact]
        public void QueriesAnswerTheNewestAdjustmentsStatusAndItsToolData()
        {
            var ack = new UserAcknowledgement();
            ack.ReadFromPacket(Exchange(new UserAdjustmentQuery { ToolId = 3001 }.ConvertToPacket()));
            // The adjustment query answers with the newest adjustment's status, Completed, for
            // tool 3001.
            Assert.Equal(new object[] { (byte)8, 3001, (byte)PacketStatus.Completed }, new object[] { ack.Type, ack.ToolId, ack.Status });

            var status = new NetworkStatusAck();
            status.ReadFromPacket(Exchange(new NetworkStatusQuery { ToolId = 3001 }.ConvertToPacket()));
            // The status query reports battery 51 for the stored level of 80 and, for cartridge 1,
            // the offset 40 that was set on unit 0.
            Assert.Equal(new object[] { 3001u, NetworkCommonData.Status.Success, (byte)51, (byte)40 },
                new object[] { status.ToolId, status.ActionStatus, status.BatteryPercentage, status.CartridgeOffset(1) });
        }

        /// <summary>
        /// A client that stops partway through a message's header is dropped at the listener's
        /// two-second deadline, and the next client is answered.
        /// </summary>
        [Fact]
        public void ClientThatStopsMidMessageIsDroppedAtTheDeadline()
        {
            using (var stalled = new TcpClient())
            {
                stalled.Connect(IPAddress.Loopback, 20183);
                // Two bytes, only part of a header, and then nothing more.
                stalled.GetStream().Write(new byte[] { 0, 0 }, 0, 2);
                // Longer than the listener's two-second deadline, so if the listener did not close
                // the connection this read would throw instead of returning.
                stalled.ReceiveTimeout = 5000;
                // Closed by the listener, the read ends with no data instead of timing out.
                Assert.Equal(0, stalled.GetStream().Read(new byte[1], 0, 1));
            }

            var ack = new UserAcknowledgement();
            // The listener still answers a complete query afterwards.
            ack.ReadFromPacket(Exchange(new UserAdjustmentQuery { ToolId = 3001 }.ConvertToPacket()));
            Assert.Equal(3001, ack.ToolId);
        }
    }
}
