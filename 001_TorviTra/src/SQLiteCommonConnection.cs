using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Data.SQLite;
using System.IO;
using System.Threading;

namespace TorviTra
{
    public sealed class SqlHelper
    {
        public delegate void ProcessReaderDelegate(System.Data.SQLite.SQLiteDataReader reader);

        [Obsolete("Use SQLiteHelper.ExecuteNonQueryTransacted")]
        public static int ExecuteNonQuery(SQLiteCommand cmd)
        {
            return -1;
        }

        [Obsolete("Use SQLiteHelper.ExecuteNonQueryTransacted")]
        internal static int ExecuteNonQuery(SQLiteConnection conn, SQLiteCommand cmd)
        {
            return -1;
        }

        [Obsolete("Use SQLiteCommand.ExecuteScalar")]
        public static object ExecuteScalar(System.Data.SQLite.SQLiteCommand cmd)
        {
            return null;
        }

        [Obsolete("Use SQLiteCommand.ExecuteReader")]
        public static void ExecuteQuery(System.Data.SQLite.SQLiteCommand cmd, ProcessReaderDelegate processReader)
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static void Cleanup(bool updateTimestamp)
        {
            try
            {
                foreach (string table in new string[] { "Adjustment", "ToolStatus", "ToolOperation" })
                {
                    if (updateTimestamp)
                    {
                        using (SQLiteCommand command = new SQLiteCommand(string.Format("UPDATE {0} SET Status={1},Timestamp=@Timestamp WHERE Status={2}", table, (int)PacketHeader.PacketStatus.Cancelled, (int)PacketHeader.PacketStatus.Queued), SQLiteCommonConnection.Connection))
                        {
                            command.Parameters.AddWithValue("@Timestamp", DateTime.UtcNow);
                            SQLiteHelper.ExecuteNonQueryTransacted(command);
                        }

                        using (SQLiteCommand command = new SQLiteCommand(string.Format("UPDATE {0} SET Status={1},Timestamp=@Timestamp WHERE Status={2}", table, (int)PacketHeader.PacketStatus.NoStatusAck, (int)PacketHeader.PacketStatus.Active), SQLiteCommonConnection.Connection))
                        {
                            command.Parameters.AddWithValue("@Timestamp", DateTime.UtcNow);
                            SQLiteHelper.ExecuteNonQueryTransacted(command);
                        }
                    }
                    else
                    {
                        using (SQLiteCommand command = new SQLiteCommand(string.Format("UPDATE {0} SET Status={1} WHERE Status={2}", table, (int)PacketHeader.PacketStatus.Cancelled, (int)PacketHeader.PacketStatus.Queued), SQLiteCommonConnection.Connection))
                        {
                            command.ExecuteNonQuery();
                        }

                        using (SQLiteCommand command = new SQLiteCommand(string.Format("UPDATE {0} SET Status={1} WHERE Status={2}", table, (int)PacketHeader.PacketStatus.NoStatusAck, (int)PacketHeader.PacketStatus.Active), SQLiteCommonConnection.Connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // This is a cleanup function, don't bother logging.
            }
        }
    }
    public class SQLiteCommonConnection
    {
        public static bool Open(string path)
        {
            bool retVal = true;

            if (!File.Exists(path))
            {
                retVal = false;
            }
            SQLiteConnectionStringBuilder csb = new SQLiteConnectionStringBuilder() { DataSource = path };


            SQLiteConnection newConnection = new SQLiteConnection(csb.ConnectionString);
            newConnection.Open();
            // Some things benefit from this being set but  1s is too long. Shorten it down to 100ms
            // this is so that if we get a busy lock, we end up shortly returning rows busy.
            using (SQLiteCommand command = new SQLiteCommand("PRAGMA busy_timeout=100;", newConnection))
            {
                command.ExecuteNonQuery();
            }

                lock(_lockObject)
            {
                if (_instances.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                {
                    // Should never happen
                    _instances[Thread.CurrentThread.ManagedThreadId].Close();
                    _instances[Thread.CurrentThread.ManagedThreadId] = newConnection;
                }
                else
                {
                    _instances.Add(Thread.CurrentThread.ManagedThreadId, newConnection);
                }
            }

            return retVal;
        }

        ~SQLiteCommonConnection()
        {
            lock (_lockObject)
            {
                foreach (var instance in _instances)
                {
                    instance.Value.Close();
                    _instances.Remove(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        public static void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
                lock (_lockObject)
                {
                    _instances.Remove(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        public static SQLiteConnection Connection
        {
            get
            {
                SQLiteConnection instance = null;
                lock (_lockObject)
                {
                    _instances.TryGetValue(Thread.CurrentThread.ManagedThreadId, out instance);
                }
                return instance;
            }
        }

        static readonly Dictionary<int, SQLiteConnection> _instances = new Dictionary<int, SQLiteConnection>();

        // It's a runtime constant
        static readonly object _lockObject = new object();
    }

    [Obsolete]
    public class SQLiteCommonThreadConn
    {
        public static bool Open(string path)
        {
            bool retVal = true;

            if (!File.Exists(path))
            {
                retVal = false;
            }
            SQLiteConnectionStringBuilder csb = new SQLiteConnectionStringBuilder() { DataSource = path };


            SQLiteConnection newConnection = new SQLiteConnection(csb.ConnectionString);
            newConnection.Open();
            // Some things benefit from this being set but  1s is too long. Shorten it down to 100ms
            // this is so that if we get a busy lock, we end up shortly returning rows busy.
            using (SQLiteCommand command = new SQLiteCommand("PRAGMA busy_timeout=100;", newConnection))
            {
                command.ExecuteNonQuery();
            }

                lock(_lockObject)
            {
                if (_instances.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                {
                    // Should never happen
                    _instances[Thread.CurrentThread.ManagedThreadId] = newConnection;
                }
                else
                {
                    _instances.Add(Thread.CurrentThread.ManagedThreadId, newConnection);
                }
            }

            return retVal;
        }

        ~SQLiteCommonThreadConn()
        {
            lock (_lockObject)
            {
                foreach (var instance in _instances)
                {
                    instance.Value.Close();
                    _instances.Remove(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        public static void Close()
        {
            if (Connection != null)
            {
                Connection.Close();
                lock (_lockObject)
                {
                    _instances.Remove(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        public static SQLiteConnection Connection
        {
            get
            {
                SQLiteConnection instance = null;
                lock (_lockObject)
                {
                    _instances.TryGetValue(Thread.CurrentThread.ManagedThreadId, out instance);
                }
                return instance;
            }
        }

        static readonly Dictionary<int, SQLiteConnection> _instances = new Dictionary<int, SQLiteConnection>();

        // It's a runtime constant
        static readonly object _lockObject = new object();
    }

    public class SQLiteHelper
    {
        public static int ExecuteNonQueryTransacted(SQLiteCommand cmd)
        {
            int retVal = -1;
            using (SQLiteTransaction trans = cmd.Connection.BeginTransaction())
            {
                try
                {
                    retVal = cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                catch (Exception)
                {
                    trans.Rollback();
                    throw;
                }
            }
            return retVal;
        }
    }

    public class SQLiteConnectionStringBuilder
    {
        public string DataSource { get; set; }
        public string ConnectionString
        {
            get
            {
                return "data source=" + this.DataSource;
            }
        }


    }
}
