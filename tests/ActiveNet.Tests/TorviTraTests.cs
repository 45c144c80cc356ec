/*
 * Tests of TorviTra's packet storage and codecs against a throwaway SQLite file. TempDatabase
 * opens the thread's shared connection and creates the tables; each test that touches storage
 * builds one first and disposes it at the end. PacketHandlerTests<T> holds the handler jobs: store
 * and acknowledge, select since a time, update in place, look up by hash, cancel and reject. Its
 * two subclasses supply the packet type, handler and sample data. TorviTraTests covers text
 * parsing, hand-built network packet layouts, tool equality, the date select and round trips under
 * other cultures.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using TorviTra;
using Xunit;
using PacketAction = TorviTra.PacketHeader.PacketAction;

namespace ActiveNet.Tests
{
    /// <summary>
    /// A fresh database file with SQLiteSetup's tables, open on the calling thread only, since
    /// SQLiteCommonConnection keeps one connection per thread.
    /// </summary>
    internal sealed class TempDatabase : IDisposable
    {
        /// <summary>
        /// A new Guid in each name keeps tests, including ones run in parallel, from sharing a
        /// file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "torvitests-" + Guid.NewGuid().ToString("N") + ".sqlite");

        public TempDatabase()
        {
            // Open must come first, because AddTables uses the Connection that Open sets up for
            // this thread.
            SQLiteCommonConnection.Open(_path);
            SQLiteSetup.AddTables(SQLiteCommonConnection.Connection);
        }

        public void Dispose()
        {
            // Closing releases the file before it is deleted.
            SQLiteCommonConnection.Close();
            File.Delete(_path);
        }
    }

    /// <summary>
    /// The handler jobs, run once through PacketToolOpHandler's own HandlePacket and once through
    /// PacketHandler's default (PacketAdjustmentHandler).
    /// </summary>
    public abstract class PacketHandlerTests<T> where T : PacketHeader, IPacket, new()
    {
        // A fraction of a second, so that every stored timestamp has the same text length.
        protected static readonly long BaseTicks = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc).Ticks + 1234567;

        /// <summary>
        /// Each helper call gets a new handler, so anything one call sees from another comes
        /// through the database.
        /// </summary>
        protected abstract PacketHandler<T> NewHandler();

        /// <summary>
        /// A storable packet whose data block depends on variant.
        /// </summary>
        protected abstract T NewPacket(int toolId, int variant);

        /// <summary>
        /// Changes a value that the table's update command rewrites.
        /// </summary>
        protected abstract void ChangeData(T packet);

        /// <summary>
        /// Gives the packet its time before writing, and asserts that WriteToDb reports success.
        /// </summary>
        protected T Stored(int toolId, int variant, long ticks)
        {
            T packet = NewPacket(toolId, variant);
            packet.Timestamp = ticks;
            Assert.True(NewHandler().WriteToDb(packet));
            return packet;
        }

        /// <summary>
        /// Sets the action on the caller's packet itself, then expects the handler's reply to be
        /// exactly one packet of the same type.
        /// </summary>
        protected T Send(T packet, PacketAction action)
        {
            packet.Action = action;
            return ReadOne(NewHandler().HandlePacket(packet.ConvertToPacket()));
        }

        protected static T ReadOne(byte[] bytes)
        {
            T packet = new T();
            int index = 0;
            packet.ReadFromPacket(bytes, ref index);
            // Ending exactly at the last byte proves the reply held one packet and nothing after
            // it.
            Assert.Equal(bytes.Length, index);
            return packet;
        }

        protected static List<T> Rows()
        {
            var rows = new List<T>();
            // Every row of T's table, oldest first by Timestamp.
            using (var command = new SQLiteCommand("SELECT * FROM " + new T().GetTableName() + " ORDER BY Timestamp", SQLiteCommonConnection.Connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    T row = new T();
                    row.ReadFromDataReader(reader);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// Packets are compared by their bytes under one common action, so a differing Action alone
        /// never fails a comparison; the packet passed in keeps the new action.
        /// </summary>
        protected static byte[] Bytes(T packet, PacketAction action)
        {
            packet.Action = action;
            return packet.ConvertToPacket();
        }

        [Fact]
        public void SentPacketIsStoredAndAcknowledgedWithItsHashCode()
        {
            using (new TempDatabase())
            {
                // Any tool ID and variant will do. The ack must come back with a nonzero hash, and
                // the only stored row must match it byte for byte.
                T ack = Send(NewPacket(2001, 3), PacketAction.SendData);

                Assert.Equal(PacketAction.AckData, ack.Action);
                Assert.Equal(PacketHeader.PacketError.OK, ack.Error);
                Assert.NotEqual(0, ack.DataHashCode);
                T row = Assert.Single(Rows());
                Assert.Equal(Bytes(ack, PacketAction.None), Bytes(row, PacketAction.None));
            }
        }

        [Fact]
        public void RequestAllDataReplyHoldsEveryRowSinceTheGivenTime()
        {
            using (new TempDatabase())
            {
                T request = new T { Timestamp = BaseTicks };
                // With no rows yet, the reply is a single zero byte.
                Assert.Equal(new byte[] { 0x00 }, NewHandler().HandlePacket(Bytes(request, PacketAction.RequestAllData)));

                for (int i = 0; i < 3; i++)
                {
                    // i = 0, 1 and 2 store tools 2001, 2002 and 2003 at one minute before, at, and
                    // one minute after BaseTicks. Only 2002 and 2003 fall at or after the
                    // requested time.
                    Stored(2001 + i, i + 1, BaseTicks + (i - 1) * TimeSpan.TicksPerMinute);
                }
                byte[] reply = NewHandler().HandlePacket(Bytes(request, PacketAction.RequestAllData));

                // Read as AEInterfaceHandler.TransferAllData does.
                var received = new List<T>();
                int index = 0;
                // The reply is packets back to back, and each ReadFromPacket advances index to the
                // start of the next one.
                while (index < reply.Length)
                {
                    T packet = new T();
                    packet.ReadFromPacket(reply, ref index);
                    received.Add(packet);
                }
                // Reply order is not asserted, so the received packets are sorted by Timestamp to
                // line up with Rows.
                Assert.Equal(
                    Rows().Where(row => row.Timestamp >= BaseTicks).Select(row => Bytes(row, PacketAction.None)),
                    received.OrderBy(packet => packet.Timestamp).Select(packet => Bytes(packet, PacketAction.None)));
                Assert.Equal(new[] { 2002, 2003 }, received.Select(packet => packet.ToolId).OrderBy(id => id));
            }
        }

        [Fact]
        public void StoringTheSamePacketTwiceKeepsOneRowWithTheLaterValues()
        {
            using (new TempDatabase())
            {
                T first = Stored(2001, 2, BaseTicks);
                // A copy made by round-tripping the bytes, so it carries every value of the stored
                // row before the changes below.
                T later = ReadOne(first.ConvertToPacket());
                later.Status = PacketHeader.PacketStatus.Completed;
                later.Retries = 2;
                later.Timestamp = BaseTicks + TimeSpan.TicksPerMinute;
                ChangeData(later);

                // The second write must replace the first row, not add one, and every changed
                // value must be in it.
                Assert.True(NewHandler().WriteToDb(later));

                T row = Assert.Single(Rows());
                Assert.Equal(Bytes(later, PacketAction.None), Bytes(row, PacketAction.None));
            }
        }

        [Fact]
        public void RequestDataAnswersTheStoredRowOrRecordNotFound()
        {
            using (new TempDatabase())
            {
                T stored = Stored(2001, 4, BaseTicks);

                T found = Send(new T { DataHashCode = stored.DataHashCode }, PacketAction.RequestData);
                // Adding one to the stored hash gives a hash with no row in this one-row table.
                T missing = Send(new T { DataHashCode = stored.DataHashCode + 1 }, PacketAction.RequestData);

                Assert.Equal(PacketHeader.PacketError.OK, found.Error);
                // Both sides are compared under ReturnData, the action the reply carries.
                Assert.Equal(Bytes(stored, PacketAction.ReturnData), Bytes(found, PacketAction.ReturnData));
                Assert.Equal(PacketAction.ReturnData, missing.Action);
                Assert.Equal(PacketHeader.PacketError.RecordNotFound, missing.Error);
            }
        }

        [Fact]
        public void CancelDataCancelsOnlyAQueuedRow()
        {
            using (new TempDatabase())
            {
                T stored = Stored(2001, 1, BaseTicks);

                // Send leaves CancelData set on stored, and this first cancel turns the row
                // Cancelled.
                T cancelled = Send(stored, PacketAction.CancelData);
                Assert.Equal(PacketAction.AckData, cancelled.Action);
                Assert.Equal(PacketHeader.PacketError.OK, cancelled.Error);
                Assert.Equal(PacketHeader.PacketStatus.Cancelled, Assert.Single(Rows()).Status);

                // Cancelling a row that is no longer queued is refused with ErrorStoringRecord
                // rather than acknowledged.
                T again = Send(stored, PacketAction.CancelData);
                Assert.Equal(PacketHeader.PacketError.ErrorStoringRecord, again.Error);
            }
        }

        [Fact]
        public void ActionTheHandlerDoesNotKnowThrows()
        {
            using (new TempDatabase())
            {
                byte[] rejected = Bytes(NewPacket(2001, 1), PacketAction.RejectRequest);
                // Assert.Throws matches the exact type, so the handler must throw Exception
                // itself, not a subclass.
                Assert.Throws<Exception>(() => NewHandler().HandlePacket(rejected));
            }
        }
    }

    public class ToolOpHandlerTests : PacketHandlerTests<PacketToolOp>
    {
        protected override PacketHandler<PacketToolOp> NewHandler()
        {
            return new PacketToolOpHandler("");
        }

        // ReadValue, because the handler does not store CalibrateInterface or Reboot.
        protected override PacketToolOp NewPacket(int toolId, int variant)
        {
            // variant sets how many 7s follow "1024,". For example, variant 3 gives "1024,777", so
            // each variant is a distinct data block.
            return new PacketToolOp { ToolId = toolId, Instruction = PacketToolOp.Instructions.ReadValue, Additional = "1024," + new string('7', variant) };
        }

        protected override void ChangeData(PacketToolOp packet)
        {
            // No NewPacket variant produces this text, so the update is visible in the stored row.
            packet.Additional = "1024,1,255";
        }
    }

    public class AdjustmentHandlerTests : PacketHandlerTests<PacketAdjustment>
    {
        protected override PacketHandler<PacketAdjustment> NewHandler()
        {
            return new PacketAdjustmentHandler("");
        }

        protected override PacketAdjustment NewPacket(int toolId, int variant)
        {
            // For example, variant 2 gives Adjustment0 = -20, while Adjustment6 stays 300 for
            // every variant.
            return new PacketAdjustment { ToolId = toolId, Adjustment0 = (short)(-10 * variant), Adjustment6 = 300 };
        }

        protected override void ChangeData(PacketAdjustment packet)
        {
            // NewPacket leaves this field at its default, so the stored row shows whether the
            // update wrote it.
            packet.StatusReadByCNC = 1;
        }

        [Fact]
        public void PendingActionIsTheOldestQueuedRowWithFewerThanThreeRetries()
        {
            using (new TempDatabase())
            {
                var handler = new PacketAdjustmentHandler("");
                // An empty table gives no pending action, returned as null.
                Assert.Null(handler.GetPendingAction());

                // Stores one row for toolId, minutesBefore minutes older than BaseTicks, with the
                // given status and retries.
                void Store(int toolId, int minutesBefore, PacketHeader.PacketStatus status, byte retries)
                {
                    PacketAdjustment packet = NewPacket(toolId, 1);
                    packet.Timestamp = BaseTicks - minutesBefore * TimeSpan.TicksPerMinute;
                    packet.Status = status;
                    packet.Retries = retries;
                    Assert.True(handler.WriteToDb(packet));
                }
                // 2001 is queued but has used 3 retries, and 2002 is Active, so neither qualifies.
                // Of the queued 2003 and 2004, 2004 is older (two minutes before against one), so
                // it is the one expected.
                Store(2001, 4, PacketHeader.PacketStatus.Queued, 3);
                Store(2002, 3, PacketHeader.PacketStatus.Active, 0);
                Store(2003, 1, PacketHeader.PacketStatus.Queued, 2);
                Store(2004, 2, PacketHeader.PacketStatus.Queued, 0);

                Assert.Equal(2004, handler.GetPendingAction().ToolId);
            }
        }
    }

    public class TorviTraTests
    {
        [Fact]
        public void ToolParametersTextWritesToBinaryAndReadsBackEqual()
        {
            var parameters = new ToolOpToolParameters();
            // The text is a hex block, a count of 3 and twelve identical hex blocks. Parse must
            // give ToolId 2000, and ToString must rebuild the text character for character.
            string text = "000007D0080A0205050A2124050A0400010002,3," + string.Join(",", Enumerable.Repeat("0102030405060708090A0B0C0D0E", 12));
            parameters.Parse(text);
            Assert.Equal(2000u, parameters.Parameters.ToolId);
            Assert.Equal(text, parameters.ToString());
        }

        // LocalSocketHelper is not built yet: these check the TorviTra side of its two network
        // replies, built as HandleNetworkAdjustment and HandleNetworkStatusQuery build them.
        private static readonly long Ticks = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc).Ticks;

        [Fact]
        public void NetworkAdjustmentRequestIsReadAndAnsweredWithAGeneralAck()
        {
            // A 32-byte request built by hand: byte 0 is 12, byte 1 is 1, the tool ID goes at
            // offset 4 and the ticks at 8, all in BitConverter's byte order, which the codec must
            // share.
            var bytes = new byte[32];
            bytes[0] = 12;
            bytes[1] = 1;
            BitConverter.GetBytes(2001u).CopyTo(bytes, 4);
            BitConverter.GetBytes(Ticks).CopyTo(bytes, 8);
            // Unit n goes at offset 14 + 2n, so units 1 to 7 fill offsets 16 to 28 with -99, -199
            // up to -699, and bytes 30 and 31 stay zero.
            for (int unit = 1; unit <= 7; unit++)
            {
                BitConverter.GetBytes((short)(1 - 100 * unit)).CopyTo(bytes, 14 + 2 * unit);
            }
            var request = new NetworkAdjustmentRequest();
            request.ReadFromPacket(bytes);

            Assert.Equal(2001u, request.ToolId);
            // Adjustment takes the unit number from 1 to 7, not a zero-based index.
            Assert.Equal(Enumerable.Range(1, 7).Select(unit => (short)(1 - 100 * unit)), Enumerable.Range(1, 7).Select(request.Adjustment));

            var ack = new NetworkGeneralAck { PacketType = request.PacketType, ToolId = request.ToolId, QuaviraSerialNumber = 847, ActionStatus = NetworkCommonData.Status.Success, Timestamp = Ticks };
            var expected = new byte[24];
            // The 24-byte ack repeats the request's first 16 bytes, since it copies their type,
            // tool ID and ticks. The serial number 847 follows at offset 16.
            Array.Copy(bytes, expected, 16);
            BitConverter.GetBytes(847u).CopyTo(expected, 16);
            // ActionStatus Success is expected to be written as the byte value of
            // PacketStatus.Completed.
            expected[20] = (byte)PacketHeader.PacketStatus.Completed;
            Assert.Equal(expected, ack.ConvertToPacket());
        }

        [Fact]
        public void NetworkStatusQueryIsAnsweredWithAStatusAck()
        {
            var query = new NetworkStatusQuery();
            // The query's own bytes are read back, so the PacketType and ToolId used below come
            // from the decoded packet.
            query.ReadFromPacket(new NetworkStatusQuery { ToolId = 2001, Timestamp = Ticks }.ConvertToPacket());

            var ack = new NetworkStatusAck { PacketType = query.PacketType, ToolId = query.ToolId, Timestamp = Ticks, BatteryPercentage = 51 };
            // The status byte is set by casting PacketStatus.Active through byte into the network
            // Status type.
            ack.ActionStatus = (NetworkCommonData.Status)(byte)PacketHeader.PacketStatus.Active;
            // The 40-byte ack has 13 and 1 at the start, the tool ID at 4, the ticks at 8, the
            // status at 20 and battery 51 at 22.
            var expected = new byte[40];
            expected[0] = 13;
            expected[1] = 1;
            BitConverter.GetBytes(2001u).CopyTo(expected, 4);
            BitConverter.GetBytes(Ticks).CopyTo(expected, 8);
            expected[20] = (byte)PacketHeader.PacketStatus.Active;
            expected[22] = 51;
            // Cartridge c writes its status at 21 + 2c and its offset at 22 + 2c, so cartridge 1
            // uses 23 and 24 and cartridge 7 uses 35 and 36. Statuses run 1 to 5, then 0 for
            // cartridge 6 and 1 for cartridge 7; offsets run 10 to 70.
            for (int cartridge = 1; cartridge <= 7; cartridge++)
            {
                ack.CartridgeStatus(cartridge, (NetworkCommonData.CartridgeError)(cartridge % 6));
                ack.CartridgeOffset(cartridge, (byte)(10 * cartridge));
                expected[21 + 2 * cartridge] = (byte)(cartridge % 6);
                expected[22 + 2 * cartridge] = (byte)(10 * cartridge);
            }
            Assert.Equal(expected, ack.ConvertToPacket());
        }

        /// <summary>
        /// A stored tool and an unsaved one of the same serial are one tool in a set; no tool
        /// equals null.
        /// </summary>
        [Fact]
        public void StoredAndUnsavedToolOfOneSerialAreOneToolAndNotNull()
        {
            var stored = new AETool { ID = 5, SerialNumber = 2001 };
            var unsaved = new AETool { SerialNumber = 2001 };

            // Distinct relies on Equals and GetHashCode, so both must treat the tool without an ID
            // as equal to the stored one with the same serial.
            Assert.Single(new[] { stored, unsaved }.Distinct());
            // Written with != so that any equality operator AETool declares is used, and it must
            // not report the tool equal to null.
            Assert.True(stored != null);
        }

        /// <summary>
        /// The select from a date holds the rows since that date, not since the packet's own time.
        /// </summary>
        [Fact]
        public void SelectFromDateHoldsTheRowsSinceThatDate()
        {
            using (new TempDatabase())
            {
                var handler = new PacketAdjustmentHandler("");
                for (int minute = 0; minute < 3; minute++)
                {
                    // Tools 2001, 2002 and 2003 at Ticks plus 0, 1 and 2 minutes.
                    Assert.True(handler.WriteToDb(new PacketAdjustment { ToolId = 2001 + minute, Timestamp = Ticks + minute * TimeSpan.TicksPerMinute }));
                }
                // The packet's own time is two minutes on, so selecting from it would give only
                // 2003.
                var packet = new PacketAdjustment { Timestamp = Ticks + 2 * TimeSpan.TicksPerMinute };

                var toolIds = new List<int>();
                // From one minute on, the rows at 1 and 2 minutes qualify, tools 2002 and 2003, so
                // the bound is inclusive.
                using (SQLiteCommand select = packet.GetSelectFromDateCommand(new DateTime(Ticks + TimeSpan.TicksPerMinute, DateTimeKind.Utc)))
                using (SQLiteDataReader reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        toolIds.Add(reader.GetInt32(reader.GetOrdinal("ToolID")));
                    }
                }
                // Sorted, since the command's row order is not asserted.
                Assert.Equal(new[] { 2002, 2003 }, toolIds.OrderBy(id => id));
            }
        }

        /// <summary>
        /// A data capture text keeps its fraction where the culture writes a decimal comma.
        /// </summary>
        [Fact]
        public void DataCaptureTextKeepsItsFractionUnderADecimalComma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // In de-DE the decimal separator is a comma, so 2.5 formatted by the culture would
                // read 2,5.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var read = new ToolOpDataCapture();
                read.Parse(new ToolOpDataCapture { UserOpCode = 3, Value = 2.5 }.ToString());
                Assert.Equal(2.5, read.Value);
            }
            finally
            {
                // CurrentCulture belongs to the running thread, so it is put back for later tests
                // on the same thread.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// An update version text reads back its installation date where the culture puts the
        /// month first, and where it has another date separator.
        /// </summary>
        [Fact]
        public void UpdVersionTextReadsBackItsDateInOtherCultures()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // en-US writes the month first and de-DE separates date parts with dots; each must
                // read back the same date.
                foreach (string name in new[] { "en-US", "de-DE" })
                {
                    CultureInfo.CurrentCulture = new CultureInfo(name);
                    var local = new ToolOpUpdVersion();
                    // Called before the date is set, so the date assigned next is the one that
                    // ends up in the text.
                    local.GetLocalUpdVersion();
                    // Day 13 cannot be a month, so a text read with day and month swapped cannot
                    // give this date.
                    local.InstallationDate = new DateTime(2024, 3, 13, 0, 0, 0, DateTimeKind.Local);
                    var read = new ToolOpUpdVersion();
                    read.Parse(local.ToString());
                    Assert.Equal(local.InstallationDate, read.InstallationDate);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// An update file written where the culture has another date separator reads back its
        /// build date, and its drive-letter paths whole.
        /// </summary>
        [Fact]
        public void UpdateFileReadsBackItsBuildDateAndDriveLetterPaths()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var written = new UpdateFileStructure();
                // The time of day includes seconds, so the text must carry the full time and not
                // only the date.
                written.UpdateFile.BuildDate = new DateTime(2024, 3, 13, 10, 20, 30);
                // Both paths hold a drive-letter colon and backslashes, which must come back
                // unchanged.
                written.Files.Add(new UpdateFileStructure.FileInfo { Filename = @"C:\Update\TorveVel.dll", Destination = @"D:\QUAVIRA\TorveVel.dll", Action = UpdateFileStructure.FileInfo.FileAction.Copy });
                var read = new UpdateFileStructure();
                read.ParseYAML(written.ToYAML());

                Assert.Equal(written.UpdateFile.BuildDate, read.UpdateFile.BuildDate);
                // Exactly one file entry must come back, with both paths whole.
                UpdateFileStructure.FileInfo file = Assert.Single(read.Files);
                Assert.Equal(@"C:\Update\TorveVel.dll", file.Filename);
                Assert.Equal(@"D:\QUAVIRA\TorveVel.dll", file.Destination);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
