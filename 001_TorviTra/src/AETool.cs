using System;
using System.Data.SQLite;

namespace TorviTra
{
    /// <summary>
    /// Represents a tool within the SQLite database
    /// </summary>
    public class AETool: IEquatable<AETool>
    {
        private string _userName = "";
        /// <summary>
        /// Gets the <see cref="AETool"/>[‘SerialNumber’] optional user defined name
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private int _id = -1;
        /// <summary>
        /// Gets the local database row id of the <see cref="AETool"/>
        /// </summary>
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _serialNumber = -1;
        /// <summary>
        /// Gets the serial number of the <see cref="AETool"/>
        /// </summary>
        public int SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// Gets whether this tool is the same as the one presented
        /// </summary>
        /// <param name="other">The tool to compare</param>
        public bool Equals(AETool other) {
            // Delegates to operator ==, so two null-free tools compare by ID when both IDs are
            // set, otherwise by SerialNumber.
            return this == other;
        }

        /// <summary>
        /// Gets whether this tool is the same as the one presented
        /// </summary>
        /// <param name="obj">The tool to compare</param>
        public override bool Equals(object obj) {
            if(obj == null || this.GetType() != obj.GetType())
                return false;
            return this == (AETool)obj;
        }

        /// <summary>
        /// Gets the serial number, followed by the user name where there is one
        /// </summary>
        public override string ToString() {
            return UserName.Length > 0 ? string.Format("{0} ({1})", SerialNumber, UserName) : SerialNumber.ToString();
        }

        /// <summary>
        /// Gets an integer describing this object
        /// </summary>
        public override int GetHashCode() {
            // Equal tools may differ in ID (one not yet stored) or in SerialNumber (same ID), so no
            // value of either field can go into the hash; all tools share one.
            return 0;
        }

        /// <summary>
        /// ID -1 means not yet stored. Only when both sides have a row id is the ID compared;
        /// otherwise SerialNumber decides. For example, ID 5 and serial 12 equals ID -1 and serial
        /// 12.
        /// </summary>
        public static bool operator ==(AETool here, AETool other) {
            Boolean rc = true;

            // A null reference equals only another null reference
            if(((object)here == null) || ((object)other == null))
                return (object)here == (object)other;
            if(here.ID != -1 && other.ID != -1)
                rc &= (here.ID == other.ID);
            else
                rc &= (here.SerialNumber == other.SerialNumber);
            return rc;
        }
        public static bool operator !=(AETool here, AETool other) {
            return !(here == other);
        }

        /// <summary>
        /// Save the tool to the local configuration database
        /// </summary>
        public bool SaveToDatabase() {
            // Every database failure is turned into a false return; no exception escapes to the
            // caller.
            Boolean rc = true;

            try {
                using(SQLiteCommand insertSQL = new SQLiteCommand("INSERT INTO Tools (SerialNumber, UserName) VALUES (@SerialNumber, @UserName)", SQLiteCommonConnection.Connection)) {
                    insertSQL.Parameters.AddWithValue("@SerialNumber", _serialNumber);
                    // A null UserName is stored as an empty string.
                    insertSQL.Parameters.AddWithValue("@UserName", _userName == null ? "" : _userName);                  
                    if(insertSQL.ExecuteNonQuery() != 1) {
                        throw new Exception("Error entering new tool record");
                    }
                }
                // The new row id is written back, so later updates and deletes target this row and
                // equality switches to ID comparison.
                this.ID = (int)(SQLiteCommonConnection.Connection.LastInsertRowId);
            } catch(Exception) {
                rc = false;
            }
            return rc;
        }

        /// <summary>
        /// Deletes by ID; with ID -1 no row matches, and the method returns false.
        /// </summary>
        public bool RemoveFromDatabase() {
            Boolean rc = true;

            try {
                using(SQLiteCommand deleteSQL = new SQLiteCommand("DELETE FROM Tools WHERE ID=@ID", SQLiteCommonConnection.Connection)) {
                    deleteSQL.Parameters.AddWithValue("@ID", _id);
                    if(deleteSQL.ExecuteNonQuery() != 1) {
                        throw new Exception("Error deleting tool record");
                    }
                }
            } catch(Exception) {
                rc = false;
            }
            return rc;
        }

        /// <summary>
        /// Update the tool in the local configuration database
        /// </summary>
        public bool UpdateInDatabase() {
            Boolean rc = true;

            try {
                using(SQLiteCommand updateSQL = new SQLiteCommand("UPDATE Tools SET SerialNumber=@SerialNumber, UserName=@UserName WHERE ID=@ID", SQLiteCommonConnection.Connection)) {
                    updateSQL.Parameters.AddWithValue("@SerialNumber", _serialNumber);
                    // Unlike SaveToDatabase, a null UserName is passed on as it stands.
                    updateSQL.Parameters.AddWithValue("@UserName", _userName);
                    updateSQL.Parameters.AddWithValue("@ID", _id);
                    if(updateSQL.ExecuteNonQuery() != 1) {
                        throw new Exception("Error updating tool record");
                    }
                }
            } catch(Exception) {
                rc = false;
            }
            return rc;
        }
    }
}
