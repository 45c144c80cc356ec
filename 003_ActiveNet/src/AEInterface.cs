using TorviTra;
using System;
using System.Data.SQLite;
using System.Net;

namespace ActiveNet
{
    /// <summary>
    /// The exception that is thrown when an AEInterface record is not found in the database
    /// </summary>
    [Serializable]
    public class QUAVIRANotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the QUAVIRANotFoundException class with a specified error message
        /// </summary>
        public QUAVIRANotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the QUAVIRANotFoundException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        public QUAVIRANotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the QUAVIRANotFoundException class
        /// </summary>
        public QUAVIRANotFoundException()
            : base()
        {
        }
    }

    /// <summary>
    /// A record of an AEInterface device
    /// </summary>
    internal sealed class AEInterface
    {
        /// <summary>
        /// Gets or sets the last update
        /// </summary>
        public DateTime LastUpdate { get; set; } = new DateTime(2010,1,1);
        /// <summary>
        /// Gets or sets the network port
        /// </summary>
        public uint NetworkPort { get; set; } = 20183;

        /// <summary>
        /// The version of the Interface board
        /// </summary>
        public int Version
        {
            get
            {
                // Serial number 847 is treated as a version 3 board even though it falls in the
                // version 1 range.
                if (this.SerialNumber == (int)ConstantSerialNumbers.VirtualQUAVIRA)
                    return 3;

                // Serial ranges map to board versions: below 2000 is 1, 2000 to 2999 is 2, 3000
                // and above is 3.
                if (SerialNumber < 2000)
                    return 1;
                if (SerialNumber < 3000)
                    return 2;
                return 3;
            }
        }

        /// <summary>
        /// Gets or sets the description of the Interface
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the database ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the IP address
        /// </summary>
        public IPAddress IP { get; set; }

        /// <summary>
        /// Gets or sets the serial number
        /// </summary>
        public int SerialNumber { get; set; }


        /// <summary>
        /// Compares this instance with a specified object and indicates whether they are the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Instances of a derived type never compare equal, even with the same ID.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            AEInterface a = (AEInterface)obj;
            // Equality rests on the ID alone, through the == operator below.
            return this == a;
        }

        /// <summary>
        /// Returns a hash code for this instance
        /// </summary>
        public override int GetHashCode()
        {
            // Equality rests on the ID alone, so the hash does too.
            return ID.GetHashCode();
        }

        /// <summary>
        /// Determines whether the two specified AEInterface objects have the same value
        /// </summary>
        public static bool operator ==(AEInterface here, AEInterface other)
        {
            // A null reference equals only another null reference
            if (((object)here == null) || ((object)other == null))
                return (object)here == (object)other;
            return (here.ID == other.ID);
        }

        /// <summary>
        /// Determines whether the two specified AEInterface objects do not have the same value
        /// </summary>
        public static bool operator !=(AEInterface here, AEInterface other)
        {
            return !(here == other);
        }

        /// <summary>
        /// Gets a string representation of the record
        /// </summary>
        public override string ToString()
        {
            string ret;
            // Description must not be null here; an empty one falls back to the "QUAVIRA00123
            // (ip:port)" style label.
            if (Description.Length != 0)
            {
                ret = Description;
            }
            else
            {
                // D5 pads the serial to five digits, e.g. serial 123 gives "QUAVIRA00123".
                ret = string.Format("QUAVIRA{0:D5} ({1}:{2})", SerialNumber, IP, NetworkPort);
            }
            return ret;
        }

        /// <summary>
        /// Update the IP address from a DNS query on AEIxxxxx
        /// </summary>
        /// <param name="changed">Is the address different from the current setting.</param>
        public bool UpdateIP(ref bool changed)
        {
            IPAddress originalAddress = IP;
            bool retVal = false;

            try
            {
                // The host name is the serial padded to five digits, e.g. serial 42 looks up
                // "QUAVIRA00042".
                IPAddress[] addresses = Dns.GetHostAddresses(string.Format("QUAVIRA{0:d5}", SerialNumber));
                // Only the first returned address is used; an empty result throws and lands in the
                // catch below.
                IP = addresses[0];
                changed = !IP.Equals(originalAddress);
                retVal = true;
            }
            catch
            {
                // On any lookup failure the previous address is kept and changed is reported as
                // false.
                IP = originalAddress; // restore original
                retVal = false;
                changed = false;
            }

            return retVal;
        }

        /// <summary>
        /// Save this QUAVIRA to the database
        /// </summary>
        /// <returns>False if something goes wrong</returns>
        internal bool SaveToDatabase()
        {
            bool retVal = true;

            try
            {
                var commandString = "INSERT INTO Interfaces (IPAddress,SerialNumber,Description,LastUpdate,NetworkPort) VALUES "
                                    + "(@IPAddress, @SerialNumber, @Description, @LastUpdate, @NetworkPort)";

                using (SQLiteCommand cmd = new SQLiteCommand(commandString, TorviTra.SQLiteCommonConnection.Connection))
                {
                    // IP must be set before saving, since ToString is called on it.
                    cmd.Parameters.AddWithValue("@IPAddress", IP.ToString());
                    cmd.Parameters.AddWithValue("@SerialNumber", SerialNumber);
                    cmd.Parameters.AddWithValue("@Description", Description);
                    cmd.Parameters.AddWithValue("@LastUpdate", LastUpdate);
                    cmd.Parameters.AddWithValue("@NetworkPort", NetworkPort);
                    // Exactly one inserted row is expected; anything else is treated as a failure.
                    if (cmd.ExecuteNonQuery() != 1)
                        throw new Exception("Error entering new interface record");
                }

                // The new row ID is read from the shared connection, so no other insert may run on
                // it between the insert and this read.
                ID = (int)TorviTra.SQLiteCommonConnection.Connection.LastInsertRowId;
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }


        /// <summary>
        /// Remove this QUAVIRA from the database
        /// </summary>
        /// <returns>False if something goes wrong</returns>
        internal bool RemoveFromDatabase()
        {
            bool retVal = true;

            try
            {
                string commandString = "DELETE FROM Interfaces WHERE ID=@ID";
                using (SQLiteCommand cmd = new SQLiteCommand(commandString, TorviTra.SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@ID", ID);
                    // A missing interface row counts as failure, and its adjustment rows are then
                    // left alone.
                    if (cmd.ExecuteNonQuery() != 1)
                    {
                        throw new Exception("Error deleting interface record");
                    }
                }

                // Adjustment rows are keyed by serial number, not by interface ID, and deleting
                // zero of them is not an error.
                commandString = "DELETE FROM Adjustment WHERE QUAVIRASerialNo=@QUAVIRASerialNo";
                using (SQLiteCommand cmd = new SQLiteCommand(commandString, TorviTra.SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@QUAVIRASerialNo", SerialNumber);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Update this QUAVIRA in the database
        /// </summary>
        /// <returns>False if something goes wrong</returns>
        internal bool UpdateInDatabase()
        {
            bool retVal = true;
            try
            {
                var commandString = "UPDATE Interfaces SET IPAddress=@IPAddress,SerialNumber=@SerialNumber," +
                                    "Description=@Description,LastUpdate=@LastUpdate,NetworkPort=@NetworkPort WHERE ID=@ID";

                using (SQLiteCommand cmd = new SQLiteCommand(commandString, TorviTra.SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@IPAddress", IP.ToString());
                    cmd.Parameters.AddWithValue("@SerialNumber", SerialNumber);
                    cmd.Parameters.AddWithValue("@Description", Description);
                    cmd.Parameters.AddWithValue("@ID", ID);
                    cmd.Parameters.AddWithValue("@LastUpdate", LastUpdate);
                    cmd.Parameters.AddWithValue("@NetworkPort", NetworkPort);
                    // Fails when no row matches ID, e.g. when the record was never saved and ID is
                    // still 0.
                    if (cmd.ExecuteNonQuery() != 1)
                        throw new Exception("Error updating interface record");
                }
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
