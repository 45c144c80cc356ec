using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;

namespace TorviTra
{
    public class DataSynchronisation
    {
        /// <summary>
        /// The SQLite Database is populates with data synchronised with other QUAVIRA systems
        /// Synchronisation consists of 2 functions, firstly any reference to data (actions and tools)
        /// where the associated QUAVIRA is not in the database is removed. Secondly indivual tools are 
        /// synchronised with respect to equipement serial numbers used when actions are performed
        /// </summary>
        /// <returns>Boolean true if any database changes required</returns>
        public static Boolean SynchroniseData(Boolean store) {
            // Delete the orphan actions first
            Tuple<Int32, Int32> orphanedActions = DeleteOrphanedActions("Adjustment", store);
            Tuple<Int32, Int32> orphanedStatuses = DeleteOrphanedActions("ToolStatus", store);
            Tuple<Int32, Int32> ops = DeleteOrphanedActions("ToolOperation", store);

            // Firstly find all tools referenced by actions that aren't in the tool list
            Int32 unusedTools = DeleteUnusedTools(store);
            // Find unknown tools specified on actions and add them to the tools list
            Int32 newTools = AddNewTools(store);

            // The OR is non-zero when any count is non-zero. Item1 is the number of distinct
            // orphan interface serials, so this still reports changes when store is false.
            return 0 != (orphanedActions.Item1 | orphanedStatuses.Item1 | ops.Item1 | unusedTools | newTools);
        }

        /// <summary>
        /// Delete any AETools unreferenced by an action
        /// </summary>
        /// <returns>The number of deleted tool configuration reocrds</returns>
        internal static Int32 DeleteUnusedTools(Boolean store) {
            List<int> listAdj, listCfg;
            int deletedTools;

            // First load the serial numbers of all tools referenced by any action
            try {
                // UNION removes duplicates across the three action tables.
                using (SQLiteCommand adjSQL = new SQLiteCommand("SELECT ToolId FROM Adjustment UNION SELECT ToolId FROM ToolStatus UNION SELECT ToolId FROM ToolOperation", SQLiteCommonConnection.Connection)) {
                    using (SQLiteDataReader reader = adjSQL.ExecuteReader())	// run the query
					{
                        listAdj = DataSynchronisation.SingleIntDataReader(reader);
                        // ToolId 0 is treated as no tool, so it never keeps a tool row alive.
                        listAdj.RemoveAll((int x) => x == 0);
                    }
                }
            } catch (Exception) {
                throw;
            }

            // Secondly load the serial numbers of tools currently configured
            try {
                using (SQLiteCommand adjSQL = new SQLiteCommand("SELECT SerialNumber FROM Tools ORDER BY SerialNumber", SQLiteCommonConnection.Connection)) {
                    using (SQLiteDataReader reader = adjSQL.ExecuteReader())	// run the query
					{
                        listCfg = DataSynchronisation.SingleIntDataReader(reader);
                        listCfg.RemoveAll((int x) => x == 0);
                    }
                }
            } catch (Exception) {
                throw;
            }
            deletedTools = 0;
            foreach(int serialNo in listCfg) {
                // Contains does a linear scan, which costs listCfg × listAdj comparisons.
                if(!listAdj.Contains(serialNo)) {
                    // Delete these tools
                    if(store) {
                        try {
                            using (SQLiteCommand deleteSQL = new SQLiteCommand("DELETE FROM Tools WHERE SerialNumber=@SerialNumber", SQLiteCommonConnection.Connection)) {
                                deleteSQL.Parameters.AddWithValue("@SerialNumber", serialNo);
                                // Duplicate SerialNumber rows make the delete affect more than one
                                // row, and this throws.
                                if (deleteSQL.ExecuteNonQuery() != 1) {
                                    throw new Exception("Error deleting tool record");
                                }
                            }
                        } catch (Exception) {
                            throw;
                        }
                    }
                    deletedTools++;
                }
            }
            return deletedTools;
        }

        internal static Int32 AddNewTools(Boolean store) {
            List<int> list;

            // First load the serial numbers of all tools referenced by any action
            try {
                // The correlated NOT IN gives the action ToolIds that have no matching
                // Tools.SerialNumber.
                using (SQLiteCommand sqlCmd = new SQLiteCommand(
                    "SELECT * FROM (SELECT ToolId FROM Adjustment UNION SELECT ToolId FROM ToolStatus UNION SELECT ToolId FROM ToolOperation) AS Combined " +
                    " WHERE Combined.ToolId NOT IN (SELECT SerialNumber FROM Tools WHERE Tools.SerialNumber == Combined.ToolId) ORDER BY ToolId", SQLiteCommonConnection.Connection)) {
                    using (SQLiteDataReader reader = sqlCmd.ExecuteReader())	// run the query
					{
                        list = DataSynchronisation.SingleIntDataReader(reader);
                        list.RemoveAll((int x) => x == 0);
                    }
                }
            } catch (Exception) {
                throw;
            }
            if(store) {
                foreach(int serialNo in list) {
                    AETool tool = new AETool() { SerialNumber = serialNo };
                    // The return value of SaveToDatabase is ignored, so a failed insert is still
                    // counted.
                    tool.SaveToDatabase();
                }
            }
            return list.Count;
        }

        private static Tuple<Int32, Int32> DeleteOrphanedActions(String table, Boolean store) {
            List<int> list;

            // First load the serial numbers of all AEIs
            try {
                // The table name is joined into the SQL text, so only the fixed internal names may
                // be passed. The query groups by serial, giving one row for each unknown
                // interface.
                using (SQLiteCommand rdrSQL = new SQLiteCommand("SELECT QUAVIRASerialNo FROM " + table + " WHERE " +
        table + ".QUAVIRASerialNo NOT IN (SELECT Interfaces.SerialNumber FROM Interfaces WHERE Interfaces.SerialNumber == " + table + ".QUAVIRASerialNo) group by QUAVIRASerialNo order by QUAVIRASerialNo", SQLiteCommonConnection.Connection)) {
                    using (SQLiteDataReader reader = rdrSQL.ExecuteReader())	// run the query
					{
                        list = DataSynchronisation.SingleIntDataReader(reader);
                    }
                }
            } catch (Exception) {
                throw;
            }

            // Then delete any actions referencing an unknown QUAVIRA
            Int32 deletedCount = 0;
            if(store)
            foreach(int serialNo in list) {
                try {
                    using (SQLiteCommand deleteSQL = new SQLiteCommand("DELETE FROM " + table + " WHERE QUAVIRASerialNo=@QUAVIRASerialNo", SQLiteCommonConnection.Connection)) {
                        deleteSQL.Parameters.AddWithValue("@QUAVIRASerialNo", serialNo);
                        deletedCount += deleteSQL.ExecuteNonQuery();
                    }
                } catch (Exception) {
                    throw;
                }
            }
            // Item1 is the number of distinct unknown interface serials; Item2 is the number of
            // rows deleted, which stays 0 when store is false.
            return Tuple<Int32, Int32>.Create(list.Count, deletedCount);
        }

        private static List<int> SingleIntDataReader(SQLiteDataReader rdr) {
            List<int> list = new List<int>();
            while (rdr.Read()) {
                // GetInt32 requires integer column values; a NULL ToolId or serial throws.
                list.Add(rdr.GetInt32(0));
            }
            return list;
        }
    }
}
