/*
 * Brings an SQLite database up to schema version 5 one step at a time. Upgrade reads MajorVersion
 * from the Version table, or 0 when it cannot, and backs the file up once if any step is due. It
 * then runs every step above the stored version in order: create the version-3 tables, rebuild
 * Tools and Version for 4.0, then add ManualScripts and the interface NetworkPort for 5.0. Each
 * step shows its errors in a message box only when the owner form is visible, and owner must be a
 * Form because each step casts it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;
using TorviTra;

namespace ActiveNet
{
    internal class DatabaseUpgrade
    {
        /// <summary>
        /// Returns true if at least one step succeeded, and false when the database is already at
        /// version 5 or later. A failed step does not stop the later ones, and the upgrade goes on
        /// whether or not the backup succeeds.
        /// </summary>
        internal static bool Upgrade(IWin32Window owner,  SQLiteConnection db)
        {
            bool retVal = false;

            int version = GetVersionRecord("MajorVersion",db);

            // backup database
            if (version < 5)
            {
                SaveCopyOfDatabase(owner, db);
            }

            // Worked example: a new file reads version 0 and runs all three steps, while a
            // version-4 file runs only the 5.0 step.
            if (version < 3)
            {
                // version 3, add new tables
                retVal |= UpgradeTo3_0(owner,db);

            }

            if (version < 4)
            {
                // version 3.0, convert to version 4.0
                retVal |= UpgradeFrom3_0To4_0(owner, db);

            }
            if (version < 5)
            {
                // version 4.0, convert to version 5.0
                retVal |= UpgradeFrom4_0To5_0(owner, db);

            }

            return retVal;
        }

        private static bool UpgradeFrom4_0To5_0(IWin32Window owner, SQLiteConnection db)
        {
            bool success;
            Form parent = (Form)owner;
            // Add the manual scripts table and the interface network port

            var queryString = "CREATE TABLE IF NOT EXISTS [ManualScripts] (\r\n" +
                              "[ID] INTEGER PRIMARY KEY,\r\n"+
                              "[GUID] TEXT NOT NULL,\r\n"+
                              "[Timestamp] NUMERIC NOT NULL);\r\n" +
                              @"ALTER TABLE Interfaces
                               ADD [NetworkPort] INTEGER DEFAULT(20183);
                              UPDATE Version
                               SET [MajorVersion]=5,[MinorVersion]=0,[String]='5.0'
                               WHERE ID = 1;";
            // Existing Interfaces rows get NetworkPort 20183 from the column default, the same
            // value as the AEInterface default. The UPDATE relies on the version row having ID 1,
            // which the 4.0 step sets up.
            try
            {
                using (SQLiteCommand upd = new SQLiteCommand(queryString, db))
                {
                    upd.ExecuteNonQuery();
                }

                success = true;
            }
            catch (SQLiteException SQLex)
            {
                if (parent.Visible)
                    MessageBox.Show(owner, SQLex.Message, "ActiveNet");
                success = false;
            }
            catch (Exception ex)
            {
                if (parent.Visible)
                    MessageBox.Show(owner, ex.Message, "ActiveNet");
                success = false;
            }
            return success;
        }

        private static bool UpgradeFrom3_0To4_0(IWin32Window owner, SQLiteConnection db)
        {
            bool success;
            Form parent = (Form)owner;
            // Drop and recreate tables, move old data across

            var queryString = @"CREATE TABLE IF NOT EXISTS [Tools40] (
                              [ID] INTEGER NOT NULL
                            , [SerialNumber] int NOT NULL
                            , [UserName] nvarchar(100) NULL
                            , CONSTRAINT [PK__Tools__000000000000009A] PRIMARY KEY ([ID])
                            ); 
                            INSERT INTO [Tools40] ([SerialNumber], [UserName])
                            SELECT [SerialNumber], [UserName]
                            FROM [Tools];
                            DROP TABLE [Tools];
                            ALTER TABLE [Tools40] RENAME TO [Tools];
                            CREATE TABLE IF NOT EXISTS [Version40] (
                            [ID] INTEGER NOT NULL 
                            , [MajorVersion] int NOT NULL
                            , [MinorVersion] int NOT NULL
                            , [String] text NULL
                            , CONSTRAINT [PK__Version__00000000000000AF] PRIMARY KEY ([ID])
                            ); 
                            INSERT INTO [Version40] ([MajorVersion], [MinorVersion], [String])
                            SELECT [MajorVersion], [MinorVersion], [String]
                            FROM [Version];
                            DROP TABLE [Version];
                            ALTER TABLE [Version40] RENAME TO [Version];
                            UPDATE Version
                            SET [MajorVersion]=4,[MinorVersion]=0,[String]='4.0'
                            WHERE ID = 1;";
            // Tools and Version are copied into new tables with an INTEGER primary key ID and
            // renamed back. Tools rows get fresh IDs as they are inserted, and the first Version
            // row copied becomes ID 1, which the final UPDATE targets.
            try
            {
                using (SQLiteCommand upd = new SQLiteCommand(queryString, db))
                {
                    upd.ExecuteNonQuery();
                }

                success = true;
            }
            catch (SQLiteException SQLex)
            {
                if (parent.Visible)
                    MessageBox.Show(owner, SQLex.Message, "ActiveNet");
                success = false;
            }
            catch (Exception ex)
            {
                if (parent.Visible)
                    MessageBox.Show(owner, ex.Message, "ActiveNet");
                success = false;
            }
            return success;
        }

        private static bool UpgradeTo3_0(IWin32Window owner, SQLiteConnection db)
        {
            bool success;

            // updates to the version 3 table
            // [LogEvent] adjusted using SQLIte 3 data types
            var queryString = "CREATE TABLE IF NOT EXISTS [Version] (\r\n" +
                              "[MajorVersion] int NOT NULL,\r\n" +
                              "[MinorVersion] int NOT NULL,\r\n" +
                              "[String] text NULL);\r\n" +
                              "CREATE TABLE IF NOT EXISTS [Tools] (\r\n" +
                              @"[ID] INTEGER NOT NULL
                            , [SerialNumber] int NOT NULL
                            , [UserName] nvarchar(100) NULL
                            );
                            CREATE TABLE IF NOT EXISTS [LogEvent] (
                              [ID] INTEGER NOT NULL
                            , [QUAVIRASerialNo] int NOT NULL
                            , [ToolId] int NOT NULL
                            , [Timestamp] datetime NOT NULL
                            , [DataHashCode] int NOT NULL
                            , [Status] smallint NOT NULL
                            , [Retries] tinyint NOT NULL
                            , [Source] tinyint NOT NULL
                            , [LogEvent] smallint NOT NULL
                            , [Additional] nvarchar(255) NOT NULL
                            , CONSTRAINT [PK__LogEvent__00000000000000A4] PRIMARY KEY ([ID])
                            );";

            // Only SQLiteException is caught here, so any other exception leaves Upgrade. The
            // Version table made here has no ID column; the 4.0 step adds one.
            try
            {
                using (SQLiteCommand upd = new SQLiteCommand(queryString, db))
                {
                    upd.ExecuteNonQuery();
                }

                // Records 3.0 so that this step is skipped next time. The 4.0 step later copies
                // this row into the rebuilt Version table.
                queryString = "INSERT INTO [Version] (MajorVersion, MinorVersion, String) VALUES ( @major, @minor, @string)";
                using (SQLiteCommand ins = new SQLiteCommand(queryString, db))
                {
                    ins.Parameters.AddWithValue("@major", 3);
                    ins.Parameters.AddWithValue("@minor", 0);
                    ins.Parameters.AddWithValue("@string", "3.0");
                    ins.ExecuteNonQuery();
                }
                success = true;
            }
            catch (SQLiteException SQLex)
            {
                if(((Form)owner).Visible)
                    MessageBox.Show(owner, SQLex.Message, "ActiveNet");
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns 0 when the table or column is missing, or when the table has no rows, because
        /// ExecuteScalar then gives null and Convert.ToInt32 turns null into 0. Such a database is
        /// treated as needing every step. fieldName is pasted into the SQL text, so it must be a
        /// column name.
        /// </summary>
        private static int GetVersionRecord(string fieldName, SQLiteConnection db)
        {
            int retVal = 0;
            try
            {
                using (SQLiteCommand query = new SQLiteCommand("SELECT " + fieldName + " FROM Version", db))
                {
                    retVal = System.Convert.ToInt32(query.ExecuteScalar());
                }
            }
            catch (SQLiteException)
            {
                // table doesn't exist
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Writes a full copy next to the database file, named with the current local time in front
        /// of the original name, e.g. "data.db" becomes "yyyy-MM-dd_H-mm-ss_data.db" with the time
        /// filled in. A file already at that path is replaced. Returns true only if the copy
        /// completes.
        /// </summary>
        private static bool SaveCopyOfDatabase(IWin32Window owner, SQLiteConnection db)
        {
            string dbpath = Path.GetDirectoryName(db.FileName);
            string dbfilename = Path.GetFileName(db.FileName);

            dbfilename = DateTime.Now.ToString("yyyy-MM-dd_H-mm-ss") + "_" + dbfilename;

            string backupPath = Path.Combine(dbpath, dbfilename);


            Form parent = (Form) owner;
            try
            {
                if (File.Exists(backupPath))
                    File.Delete(backupPath);

                TorviTra.SQLiteConnectionStringBuilder sb = new TorviTra.SQLiteConnectionStringBuilder();
                sb.DataSource = backupPath;
                using (SQLiteConnection copyDB = new SQLiteConnection(sb.ConnectionString))
                {
                    copyDB.Open();

                    // Copies the main schema of db into the main schema of the new file. A page
                    // count of -1 copies all pages in one step, and no progress callback is given.
                    db.BackupDatabase(copyDB, "main", "main", -1, null, -1);
                    copyDB.Close();
                }
                // The success note names the backup file and its folder, and is shown only while
                // the owner form is visible.
                if (parent.Visible)
                    MessageBox.Show(owner, "Your records and settings have been backed up to the file:\r\n\r\n"
                                    + dbfilename + "\r\n\r\nin the folder:\r\n\r\n" + dbpath
                                    , "ActiveNet");
                return true;
            }
            catch(Exception ex)
            {
                if (parent.Visible)
                    MessageBox.Show(owner, "Problem backing up records and settings:\r\n\r\n"
                                    + ex.Message, "ActiveNet");
            }

            return false;
        }
    }
}
