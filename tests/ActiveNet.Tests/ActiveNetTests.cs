/*
 * Runs xUnit tests against the ActiveNet window code. Each test seeds rows through Records.Store
 * inside a TempDatabase scope or a private data folder, then drives the real tab pages, forms,
 * settings manager and start-up code. Records stamps every row from one fixed base time plus a
 * minute offset, so each ordering assertion follows from the minutes passed in. DialogCloser runs
 * a WinForms timer on the test thread. That closes the message boxes raised by refused commands,
 * and the tests can then assert their captions.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using TorviTra;
using Xunit;
using PacketSource = TorviTra.PacketHeader.PacketSource;
using PacketStatus = TorviTra.PacketHeader.PacketStatus;

// One test at a time: under Mono the first calls into SQLite's native library from several threads
// at once can fail with DllNotFoundException, and XDG_DATA_HOME is shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ActiveNet.Tests
{
    /// <summary>
    /// Closes every modal dialog, such as a message box, that the calling thread opens while it
    /// lives, and keeps their captions. Its timer ticks inside the dialog's own message loop.
    /// </summary>
    internal sealed class DialogCloser : IDisposable
    {
        /// <summary>
        /// A WinForms timer raises Tick through the message loop of the thread that owns it. A
        /// modal dialog runs its own loop on that same thread, so ticks keep arriving while a
        /// message box blocks the test.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 50 };

        public DialogCloser()
        {
            _timer.Tick += (sender, e) =>
            {
                // ToList takes a snapshot first, because closing a form removes it from
                // Application.OpenForms and would break enumeration of the live collection. Only
                // modal forms are closed, so a form a test shows itself stays open.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                {
                    // The caption is recorded before closing, so Captions lists dialogs in the
                    // order they appeared. Tests compare it to an exact array, which also proves
                    // how many dialogs appeared.
                    Captions.Add(dialog.Text);
                    dialog.Close();
                }
            };
            _timer.Start();
        }

        /// <summary>
        /// Filled only by the tick handler on the owning thread, so tests read it after their calls
        /// return.
        /// </summary>
        public List<string> Captions { get; } = new List<string>();

        public void Dispose()
        {
            // Disposing stops the timer, and any dialog opened after this point is no longer
            // closed.
            _timer.Dispose();
        }
    }

    /// <summary>
    /// Rows stored through the calling thread's connection, as an interface's handlers store them.
    /// </summary>
    internal static class Records
    {
        /// <summary>
        /// A fixed base keeps every stored timestamp reproducible, so only the minute offsets
        /// passed to Store decide the order of rows.
        /// </summary>
        internal static readonly long BaseTicks = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc).Ticks;

        /// <summary>
        /// Sets the header fields and writes through a PacketHandler&lt;T&gt; created with an empty
        /// argument, failing the test at once if the write reports false. Timestamp is BaseTicks
        /// plus minute × TimeSpan.TicksPerMinute; for example, minute 3 adds 3 × 600,000,000 =
        /// 1,800,000,000 ticks. The same instance is returned so callers can later match merged
        /// rows by its DataHashCode.
        /// </summary>
        internal static T Store<T>(T packet, int serial, int toolId, int minute, PacketStatus status, PacketSource source)
            where T : PacketHeader, IPacket, new()
        {
            packet.QUAVIRASerialNo = serial;
            packet.ToolId = toolId;
            packet.Timestamp = BaseTicks + minute * TimeSpan.TicksPerMinute;
            packet.Status = status;
            packet.Source = source;
            Assert.True(new PacketHandler<T>("").WriteToDb(packet));
            return packet;
        }

        internal static PacketToolOp ReadValue(int serial, int toolId, int minute, PacketStatus status, PacketSource source)
        {
            // The Additional here is always "3,0,0", and the interface tab test expects that text
            // back unchanged in the row.
            return Store(new PacketToolOp { Instruction = PacketToolOp.Instructions.ReadValue, Additional = "3,0,0" }, serial, toolId, minute, status, source);
        }
    }

    /// <summary>
    /// Issue 5: an interface's records in its tab, the tool filter and the tool history.
    /// </summary>
    public class InterfaceViewTests
    {
        /// <summary>
        /// Interface records held only in memory. Rows belong to them through the serials 3001 and
        /// 3002 that the tests pass to Records.Store.
        /// </summary>
        private static readonly AEInterface First = new AEInterface { ID = 1, SerialNumber = 3001, IP = IPAddress.Parse("127.0.0.2"), Description = "" };
        private static readonly AEInterface Second = new AEInterface { ID = 2, SerialNumber = 3002, IP = IPAddress.Parse("127.0.0.3"), Description = "" };

        private static MergedData Row(HiddenData data, PacketHeader packet)
        {
            // Exactly one merged row must carry the packet's DataHashCode. Its Timestamp must
            // equal the stored ticks read as UTC, and its tool must be the packet's ToolId, so
            // every later check looks at the right row.
            MergedData row = Assert.Single(data.MergedList, merged => merged.DataHashCode == packet.DataHashCode);
            Assert.Equal(new DateTime(packet.Timestamp, DateTimeKind.Utc), row.Timestamp);
            Assert.Equal(packet.ToolId, row.Tool.SerialNumber);
            return row;
        }

        private static void AssertTexts(MergedData row, string action, string status, string source, Color colour)
        {
            // Comparing the values as arrays reports all four together when any one of them
            // differs.
            Assert.Equal(new object[] { action, status, source, colour }, new object[] { row.Action, row.Status, row.Source, row.ForeColour });
        }

        [Fact]
        public void InterfaceTabShowsEveryRowNewestFirstWithItsTextsAndColours()
        {
            using (new TempDatabase())
            {
                // Seven rows of interface 3001 at minutes 1 to 7 cover a compensation, a tool
                // check, a read value and a manual drive, each with a different status and source.
                // Adjustment0 = 10 and Adjustment1 = -20 later read back as "10,-20,0,0,0,0,0".
                var adjusted = Records.Store(new PacketAdjustment { Adjustment0 = 10, Adjustment1 = -20 }, 3001, 3101, 1, PacketStatus.Completed, PacketSource.WebUI);
                var failed = Records.Store(new PacketAdjustment { Adjustment0 = 5 }, 3001, 3102, 2, PacketStatus.Fail_CompensationFailed, PacketSource.Mobile);
                // This status row points back at the failed adjustment through AdjustmentHashCode.
                // Its battery level, unit statuses and offsets are expected on the adjustment's
                // row rather than as a row of its own.
                var failure = new PacketToolStatus { AdjustmentHashCode = failed.DataHashCode, BatteryLevel = 80 };
                failure.SetUnitStatus(0, 128);
                failure.SetUnitOffset(0, 40);
                // Unit 1 gets a status but no offset, and the row later reports -1 for that
                // offset.
                failure.SetUnitStatus(1, 132);
                // Stored later, so that only its AdjustmentHashCode links it to the adjustment.
                Records.Store(failure, 3001, 3102, 9, PacketStatus.Completed, PacketSource.Mobile);
                var checkedOk = Records.Store(new PacketToolStatus { BatteryLevel = 100 }, 3001, 3101, 3, PacketStatus.RxProgressOk, PacketSource.Mobile);
                var unreached = Records.Store(new PacketToolStatus { BatteryLevel = 100 }, 3001, 3102, 4, PacketStatus.RxNoConnection, PacketSource.CNC);
                var unconfirmed = Records.Store(new PacketToolStatus { BarStatus = 210 }, 3001, 3101, 5, PacketStatus.Completed, PacketSource.User);
                var read = Records.ReadValue(3001, 3102, 6, PacketStatus.Queued, PacketSource.ActiveNet);
                var drive = Records.Store(new PacketToolOp { Instruction = PacketToolOp.Instructions.ManualDrive, Additional = "2,-5" }, 3001, 3101, 7,
                    PacketStatus.RxNoCmdResponse, PacketSource.Unset);
                // A row for every status and source a downloaded row can hold, and one of another interface.
                var statuses = Enum.GetValues(typeof(PacketStatus)).Cast<PacketStatus>().ToList();
                foreach (PacketStatus status in statuses)
                {
                    // Minutes start at 10, so these rows are newer than the seven above. The
                    // source cycles through values 0 to 5 by status value; for example, status
                    // value 7 is stored at minute 17 with source value 1.
                    Records.ReadValue(3001, 3103, 10 + (int)status, status, (PacketSource)((int)status % 6));
                }
                // Same tool id on interface 3002, which the tab of interface 3001 must leave out.
                Records.ReadValue(3002, 3101, 8, PacketStatus.Queued, PacketSource.ActiveNet);

                var page = new InterfaceTabPage(First);
                // Filling the lists reads this interface's rows. Building with a null tool applies
                // no tool filter and binds the result to the page's grid.
                page.HiddenData.FillDataLists(First);
                page.HiddenData.BuildMergedList(null, page.MergedDataControl.GridView, First);

                MergedList rows = page.HiddenData.MergedList;
                // Seven main rows plus one per status. The linked status row at minute 9 folds
                // into the failed adjustment, and the interface 3002 row is excluded.
                Assert.Equal(7 + statuses.Count, rows.Count);
                // The timestamps must already be in descending order, newest first.
                Assert.Equal(rows.Select(row => row.Timestamp).OrderByDescending(time => time), rows.Select(row => row.Timestamp));
                DataGridView grid = page.MergedDataControl.GridView;
                Assert.Equal(rows.Count, grid.RowCount);
                // The grid's Status cell shows the same text as the merged row, checked at one
                // sample index.
                Assert.Equal(rows[3].Status, grid.Rows[3].Cells["Status"].Value);
                // Painting the whole grid formats every cell: colours, tooltips and range bars.
                page.Size = new Size(2000, 1200);
                // The control is sized like the page so the drawn area covers the whole bitmap.
                page.MergedDataControl.Size = page.Size;
                // Only the drawing matters; the bitmap is discarded afterwards.
                using (var bitmap = new Bitmap(2000, 1200))
                {
                    grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
                }
                // The tooltips are read after drawing because they are set while the cells are
                // formatted.
                Assert.Equal("The requested compensation is below the available cartridge adjustment range.",
                    grid.Rows[rows.FindIndex(merged => merged.DataHashCode == failed.DataHashCode)].Cells["C2Range"].ToolTipText);
                Assert.Equal("Ensure that the tool is within wireless range, then retry the toolcheck command.",
                    grid.Rows[rows.FindIndex(merged => merged.DataHashCode == unconfirmed.DataHashCode)].Cells["Status"].ToolTipText);

                MergedData row = Row(page.HiddenData, adjusted);
                AssertTexts(row, "Compensation", "Completed", "WebUI", Color.DarkGreen);
                Assert.Equal("10,-20,0,0,0,0,0", row.Additional);
                row = Row(page.HiddenData, failed);
                AssertTexts(row, "Compensation", "Compensation failed", "Mobile", Color.Red);
                // Expected here: battery 51 for the linked level of 80, unit 0 shown as "OK" with
                // offset 40, and unit 1 shown as "s132" with offset -1 because no offset was set.
                Assert.Equal(new object[] { 51, "OK", (short)40, "s132", (short)-1 },
                    new object[] { row.Battery, row.GetUnitStatus(0), row.GetUnitOffset(0), row.GetUnitStatus(1), row.GetUnitOffset(1) });
                row = Row(page.HiddenData, checkedOk);
                AssertTexts(row, "Tool check", "Completed", "Mobile", Color.DarkGreen);
                Assert.Equal(100, row.Battery);
                row = Row(page.HiddenData, unreached);
                AssertTexts(row, "Tool check", "No connection", "CNC", Color.Purple);
                // A tool check that never reached the tool reports battery -1, although 100 was
                // stored.
                Assert.Equal(-1, row.Battery);
                // BarStatus 210 on a completed check is shown as unconfirmed, quoting the value.
                AssertTexts(Row(page.HiddenData, unconfirmed), "Tool check", "Unconfirmed (s210)", "User", Color.SaddleBrown);
                row = Row(page.HiddenData, read);
                AssertTexts(row, "Read value", "Queued", "ActiveNet", Color.Black);
                Assert.Equal("3,0,0", row.Additional);
                // A manual drive with RxNoCmdResponse reads "Command not confirmed" in red, and
                // the Unset source is shown by its name.
                AssertTexts(Row(page.HiddenData, drive), "Manual drive", "Command not confirmed", "Unset", Color.Red);
            }
        }

        [Fact]
        public void ToolFilterNarrowsTheGridToTheToolsRows()
        {
            using (new TempDatabase())
            {
                // Five rows of interface 3001 at minutes 1 to 5: three for tool 3101 and one each
                // for tools 3102 and 3103.
                var adjusted = Records.Store(new PacketAdjustment(), 3001, 3101, 1, PacketStatus.Completed, PacketSource.CNC);
                var checkedTool = Records.Store(new PacketToolStatus(), 3001, 3101, 2, PacketStatus.Queued, PacketSource.ActiveNet);
                Records.Store(new PacketToolStatus(), 3001, 3102, 3, PacketStatus.Queued, PacketSource.ActiveNet);
                var read = Records.ReadValue(3001, 3101, 4, PacketStatus.Completed, PacketSource.ActiveNet);
                Records.ReadValue(3001, 3103, 5, PacketStatus.Completed, PacketSource.ActiveNet);
                var page = new InterfaceTabPage(First);
                DataGridView grid = page.MergedDataControl.GridView;
                page.HiddenData.FillDataLists(First);
                page.HiddenData.BuildMergedList(null, grid, First);
                // With no filter, every one of the five rows is in the grid.
                Assert.Equal(5, grid.RowCount);

                var tool = new AETool { SerialNumber = 3101 };
                // Rebuilding with the tool narrows the list to the rows of tool 3101, newest
                // first: read value (minute 4), check (minute 2), adjustment (minute 1).
                page.HiddenData.BuildMergedList(tool, grid, First);

                Assert.Equal(new[] { read.DataHashCode, checkedTool.DataHashCode, adjusted.DataHashCode },
                    page.HiddenData.MergedList.Select(row => row.DataHashCode));
                // Assert.Same requires each filtered row to hold the very AETool instance passed
                // in.
                Assert.All(page.HiddenData.MergedList, row => Assert.Same(tool, row.Tool));
                Assert.Equal(3, grid.RowCount);
            }
        }

        [Fact]
        public void ToolHistoryPageHoldsTheToolsRowsFromBothInterfaces()
        {
            using (new TempDatabase())
            {
                // Tool 3101 has a row on each interface, and the row of tool 3102 on interface
                // 3001 must be filtered out.
                var first = Records.Store(new PacketToolStatus(), 3001, 3101, 1, PacketStatus.Completed, PacketSource.ActiveNet);
                Records.ReadValue(3001, 3102, 2, PacketStatus.Completed, PacketSource.ActiveNet);
                var second = Records.ReadValue(3002, 3101, 3, PacketStatus.Queued, PacketSource.Mobile);
                var tool = new AETool { SerialNumber = 3101 };

                // As the window's tool history command gathers them.
                var merged = new List<MergedData>();
                foreach (AEInterface quavira in new[] { First, Second })
                {
                    // A separate HiddenData for each interface, built with a null grid because
                    // only the lists are gathered.
                    var data = new HiddenData { SettingsManager = new SettingsManager() };
                    data.FillDataLists(quavira);
                    data.BuildMergedList(tool, null, quavira);
                    merged.AddRange(data.MergedList);
                }
                // Sorting uses MergedData's own ordering. The assertions below expect newest
                // first, so the interface 3002 row at minute 3 comes before the 3001 row at minute
                // 1.
                merged.Sort();
                using (var form = new ToolHistoryForm())
                {
                    form.AddPage(tool, merged);
                    form.Show();

                    // The form must hold exactly one interface tab control, with exactly one page
                    // for the tool.
                    TabControl tabs = Assert.Single(form.Controls.OfType<InterfaceTabControl>());
                    var page = Assert.IsType<InterfaceTabPage>(Assert.Single(tabs.TabPages.Cast<TabPage>()));
                    Assert.True(page.IsToolTabPage);
                    Assert.Equal("Tool ID 3101", page.Text);
                    Assert.Equal(new[] { second.DataHashCode, first.DataHashCode }, page.HiddenData.MergedList.Select(row => row.DataHashCode));
                    Assert.Equal(new[] { 3002, 3001 }, page.HiddenData.MergedList.Select(row => row.QUAVIRA.SerialNumber));
                    Assert.Equal(2, page.MergedDataControl.GridView.RowCount);
                    form.Close();
                }
            }
        }
    }

    /// <summary>
    /// Issue 6: the start-up database paths, each in a fresh local application data folder.
    /// </summary>
    public class StartUpTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own unique temporary
        /// folder.
        /// </summary>
        private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "antests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the caller's value
        /// before the constructor overrides it.
        /// </summary>
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public StartUpTests()
        {
            // Every path below is derived from MainForm.DataFolder, and these tests rely on it
            // following this variable.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        }

        public void Dispose()
        {
            // The common connection is closed first so the database file is not held open when its
            // folder is deleted. The variable is then restored for later tests.
            SQLiteCommonConnection.Close();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
            Directory.Delete(_dataHome, true);
        }

        private static string DatabasePath
        {
            // This file name is what File.Exists checks and what the backup name pattern ends
            // with.
            get { return Path.Combine(MainForm.DataFolder, "ActiveNet.sqlite"); }
        }

        private static object Scalar(string sql)
        {
            // Runs on the common connection that OpenDatabase leaves open.
            using (var command = new SQLiteCommand(sql, SQLiteCommonConnection.Connection))
            {
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void NewDatabaseGetsTheVersion5TablesAndIsNotUpgradedWhenOpenedAgain()
        {
            using (var form = new MainForm())
            {
                // On an empty folder this creates the database with the current tables.
                form.OpenDatabase();

                Assert.True(File.Exists(DatabasePath));
                Assert.Equal("5.0", Scalar("SELECT String FROM Version"));
                // A new version 5 database has eight tables in sqlite_master.
                Assert.Equal(8L, Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table'"));

                // Opened again, it is current: no second version row and no backup.
                form.OpenDatabase();
                Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM Version"));
                // Only the database file itself is in the folder, so the second open made no
                // backup copy.
                Assert.Single(Directory.GetFiles(MainForm.DataFolder));
            }
        }

        [Fact]
        public void Version4DatabaseIsBackedUpAndUpgradedKeepingItsInterfaces()
        {
            // The folder must exist before SQLite can create the file in it.
            Directory.CreateDirectory(MainForm.DataFolder);
            using (var db = new SQLiteConnection("data source=" + DatabasePath))
            {
                db.Open();
                // Starts from the current schema, then strips it back to the older layout.
                SQLiteSetup.AddTables(db);
                // Version 4 had neither the drive script table nor the interface port.
                const string downgrade = "DROP TABLE ManualScripts; ALTER TABLE Interfaces DROP COLUMN NetworkPort;" +
                    "UPDATE Version SET MajorVersion=4, String='4.0';" +
                    "INSERT INTO Interfaces (IPAddress, SerialNumber, Description, LastUpdate) VALUES ('127.0.0.2', 3001, '', '2024-03-01 12:00:00');";
                // The inserted interface has no port column at all, so the upgrade has to supply a
                // port value.
                using (var command = new SQLiteCommand(downgrade, db))
                {
                    command.ExecuteNonQuery();
                }
            }

            // The seeding connection is closed by now, so OpenDatabase sees the file exactly as
            // written.
            using (var form = new MainForm())
            {
                // Finds version 4 and leaves a backup that still reads 4.0, then upgrades the file
                // in place.
                form.OpenDatabase();

                Assert.Equal("5.0", Scalar("SELECT String FROM Version"));
                // The drive script table now exists, and the interface has the default port.
                Assert.False(MainForm.ScriptUsed("3d0c1d5e"));
                AEInterface quavira = Assert.Single(new SettingsManager().GetInterfaceList());
                // The kept interface keeps its serial and address and gains port 20183.
                Assert.Equal(new object[] { 3001, "127.0.0.2", 20183u }, new object[] { quavira.SerialNumber, quavira.IP.ToString(), quavira.NetworkPort });
                // Exactly one file matches the backup pattern: a prefix followed by
                // _ActiveNet.sqlite.
                string backup = Assert.Single(Directory.GetFiles(MainForm.DataFolder, "*_ActiveNet.sqlite"));
                using (var copy = new SQLiteConnection("data source=" + backup))
                {
                    copy.Open();
                    using (var command = new SQLiteCommand("SELECT String FROM Version", copy))
                    {
                        // The backup still carries the old version string.
                        Assert.Equal("4.0", command.ExecuteScalar());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Issues 6 and 7: the refused paths of the window's interface and tool commands.
    /// </summary>
    public class RefusedCommandTests
    {
        [Fact]
        public void DuplicateInterfaceIsReportedAndNotAdded()
        {
            using (new TempDatabase())
            using (var tabs = new InterfaceTabControl())
            {
                var settings = new SettingsManager();
                // Saved straight to the database, so it appears in the interface list but has no
                // tab.
                Assert.True(new AEInterface { SerialNumber = 3001, IP = IPAddress.Parse("127.0.0.2"), Description = "" }.SaveToDatabase());

                using (var closer = new DialogCloser())
                {
                    // First the same serial on a new address, then a new serial on the used
                    // address. Each is refused with one dialog captioned "ActiveNet".
                    settings.AddInterface(new AEInterface { SerialNumber = 3001, IP = IPAddress.Parse("127.0.0.3"), Description = "" }, tabs);
                    settings.AddInterface(new AEInterface { SerialNumber = 3002, IP = IPAddress.Parse("127.0.0.2"), Description = "" }, tabs);
                    Assert.Equal(new[] { "ActiveNet", "ActiveNet" }, closer.Captions);
                }
                // Neither refused add reached the database or the tab control.
                Assert.Single(settings.GetInterfaceList());
                Assert.Empty(tabs.TabPages);

                // Called outside DialogCloser, because no dialog is expected here and none would
                // be closed. The new interface's tab becomes the selected one.
                settings.AddInterface(new AEInterface { SerialNumber = 3002, IP = IPAddress.Parse("127.0.0.3"), Description = "" }, tabs);
                Assert.Equal(2, settings.GetInterfaceList().Count);
                Assert.Equal(3002, Assert.IsType<InterfaceTabPage>(tabs.SelectedTab).QUAVIRA.SerialNumber);
            }
        }

        /// <summary>
        /// Issue 16: an interface record compared with null, as a check for a missing interface does.
        /// </summary>
        [Fact]
        public void InterfaceComparedWithNullEqualsOnlyNull()
        {
            var quavira = new AEInterface { ID = 1, SerialNumber = 3001, Description = "" };
            AEInterface none = null;

            // Both a non-null and a null left operand are tried, so the equality operators are
            // exercised from either side.
            Assert.False(quavira == null);
            Assert.True(quavira != null);
            Assert.True(none == null);
            Assert.False(none != null);
        }

        [Fact]
        public void DuplicateToolIdOrNameIsSilentlyNotAdded()
        {
            using (new TempDatabase())
            using (var box = new ComboBox())
            using (var closer = new DialogCloser())
            {
                var settings = new SettingsManager();
                // The first tool, with id 2001 and a name, fills one combo box item.
                settings.AddTool(new AETool { SerialNumber = 2001, UserName = "Boring bar" }, box, true);
                Assert.Single(box.Items);

                // A repeat of the id, then a new id with the repeated name. Neither is added and,
                // as the empty caption list shows, neither raises a dialog.
                settings.AddTool(new AETool { SerialNumber = 2001 }, box, true);
                settings.AddTool(new AETool { SerialNumber = 2002, UserName = "Boring bar" }, box, true);

                Assert.Equal(2001, Assert.Single(settings.GetToolList()).SerialNumber);
                Assert.Single(box.Items);
                Assert.Empty(closer.Captions);
            }
        }

        [Fact]
        public void EmptyOrOutOfRangeToolIdIsRefused()
        {
            using (new TempDatabase())
            {
                // A saved tool without a name, which an empty entry must not match by name.
                Assert.True(new AETool { SerialNumber = 2001 }.SaveToDatabase());
                int toolId;

                // An empty entry and 1500 are refused. 2500 passes and comes back through the out
                // parameter.
                Assert.False(UIAssistant.CheckToolId("", 3, out toolId));
                Assert.False(UIAssistant.CheckToolId("1500", 3, out toolId));
                Assert.True(UIAssistant.CheckToolId("2500", 3, out toolId));
                Assert.Equal(2500, toolId);
            }
        }

        [Fact]
        public void ToolOperationFormStaysLockedWithoutThePassword()
        {
            foreach (bool locked in new[] { true, false })
            {
                // Locked is set in the initializer, before Show, so the form's first display
                // already reflects it.
                using (var form = new AdminForm(3) { Locked = locked })
                {
                    form.Show();
                    // Processes pending window messages so the form has finished showing before
                    // its controls are inspected.
                    Application.DoEvents();
                    // Only the unlocked form shows its operations and can send one.
                    Assert.Equal(!locked, form.Controls.OfType<TabControl>().Single().Visible);
                    // The test treats a set AcceptButton as the form being able to send an
                    // operation.
                    Assert.Equal(!locked, form.AcceptButton != null);
                }
            }
        }

        /// <summary>
        /// Issue 16: the write or read address box left with no list entry selected, as a typed
        /// address leaves it, keeps the size chosen before.
        /// </summary>
        [Fact]
        public void UnselectedAddressInTheToolOperationFormKeepsTheChosenSize()
        {
            using (var form = new AdminForm(3) { Locked = false })
            {
                form.Show();
                Application.DoEvents();
                foreach (string box in new[] { "write", "read" })
                {
                    // Find with true searches nested containers, and Single requires exactly one
                    // control with that name.
                    var address = (ComboBox)form.Controls.Find(box + "AddressBox", true).Single();
                    var size = (ComboBox)form.Controls.Find(box + "SizeBox", true).Single();
                    int chosen = size.SelectedIndex;

                    // Clearing the selection matches what typing an address does to the list.
                    address.SelectedIndex = -1;

                    // The size box must keep its choice when the address box loses its selection.
                    Assert.Equal(chosen, size.SelectedIndex);
                }
            }
        }

        /// <summary>
        /// Issue 16: a cartridge library whose header date does not parse is warned about and
        /// closed, so that the file opens exclusively again.
        /// </summary>
        [Fact]
        public void CartridgeLibraryWithAnUnreadableDateIsClosedAfterTheWarning()
        {
            // A unique file for each run. Its content is one header line whose date part the
            // reader cannot parse.
            string path = Path.Combine(Path.GetTempPath(), "antests-" + Guid.NewGuid().ToString("N") + ".lib");
            File.WriteAllText(path, "SHA256  >2024-03-01 12:00:00<");
            try
            {
                using (var closer = new DialogCloser())
                {
                    // An unreadable date yields default(DateTime) and exactly one warning dialog
                    // with the library caption.
                    Assert.Equal(new DateTime(), new HandyDatabase(path).ReadCreationDate());
                    Assert.Equal(new[] { "Missing cartridge library" }, closer.Captions);
                }
                // Opening with FileShare.None throws IOException while any handle to the file is
                // still open, so getting past this line proves the reader released it.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            finally
            {
                // Runs even when an assertion above fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void DriveScriptGenerationWaitsUntilAnAdminFormComesBackUnlocked()
        {
            using (var main = new MainForm())
            {
                // Searches the drop-down items of every top-level menu for the single item with
                // this name.
                ToolStripItem generate = main.Controls.OfType<MenuStrip>().Single().Items.OfType<ToolStripMenuItem>()
                    .SelectMany(menu => menu.DropDownItems.Cast<ToolStripItem>()).Single(item => item.Name == "generateScriptMenuItem");
                // Generation stays disabled until an admin form has closed unlocked.
                Assert.False(generate.Enabled);

                // The password stands in as Locked = false, set while the form is open.
                using (var form = new AdminForm(3))
                {
                    // Shown fires once the form is displayed. Unlocking and closing there imitates
                    // a user who unlocks the form and leaves.
                    form.Shown += (sender, e) => { form.Locked = false; form.Close(); };
                    main.ShowAdminForm(form);
                }
                // The unlocked close enabled generation.
                Assert.True(generate.Enabled);

                // The next admin form opens unlocked, with its operations shown.
                bool unlocked = false;
                using (var form = new AdminForm(3))
                {
                    // A set AcceptButton at Shown means the form opened unlocked without being
                    // told to.
                    form.Shown += (sender, e) => { unlocked = form.AcceptButton != null; form.Close(); };
                    main.ShowAdminForm(form);
                }
                Assert.True(unlocked);
            }
        }

        [Fact]
        public void RefreshFromAnInterfaceThatDoesNotAnswerThrowsAndKeepsLastUpdate()
        {
            using (new TempDatabase())
            {
                // Port 20199 differs from the test listener's 20183, so this refresh is expected
                // to get no answer.
                var quavira = new AEInterface { SerialNumber = 3001, IP = IPAddress.Loopback, NetworkPort = 20199, Description = "" };
                Assert.True(quavira.SaveToDatabase());
                // Both the in-memory and the stored LastUpdate are captured so they can be
                // compared after the failure.
                DateTime lastUpdate = quavira.LastUpdate;
                DateTime saved = Assert.Single(new SettingsManager().GetInterfaceList()).LastUpdate;

                // Assert.Throws requires exactly System.Exception, not a derived type.
                Assert.Throws<Exception>(() => MainForm.RefreshInterface(quavira, new HiddenData { SettingsManager = new SettingsManager() }));

                // A failed refresh must leave LastUpdate unchanged, both in memory and in the
                // database.
                Assert.Equal(lastUpdate, quavira.LastUpdate);
                Assert.Equal(saved, Assert.Single(new SettingsManager().GetInterfaceList()).LastUpdate);
            }
        }
    }
}
