/*
 * Dispatches one received packet to a handler chosen by its first byte, writes the handler's reply
 * back to the stream behind a 4-byte big-endian length prefix, and tells the caller whether the
 * packet starts a transaction. ToolStatus, Adjustment, Update, BinaryData, ToolOp and LogEvent
 * packets go to handler classes built for each call from the data connection string. The user and
 * network adjustment and query types are handled here against SQLite through
 * SQLiteCommonConnection.Connection. A new adjustment is refused while the tool already has a
 * Queued or Active one; otherwise it is written through PacketAdjustmentHandler. The network
 * status query passes its intermediate results through instance fields filled by two reader
 * helpers, so those fields only hold meaning during that call.
 */
using System;
using System.Net.Sockets;
using TorviTra;
using System.Data.SQLite;
using System.Data.Common;
using static TorviTra.NetworkCommonData;

namespace ActiveNet
{
    /// <summary>
    /// Only HandleNetworkStatusQuery and its two reader helpers touch instance state; every other
    /// handler is static.
    /// </summary>
    class LocalSocketHelper
    {
        /// <summary>
        /// Status of the newest Adjustment row for the queried tool. It is set to 0xff before the
        /// query and stays 0xff when no row is read, which HandleNetworkStatusQuery treats as no
        /// record.
        /// </summary>
        byte _advancedUserAdjustmentQueryStatus;
        /// <summary>
        /// DataHashCode from that same Adjustment row, used to find the matching ToolStatus row; 0
        /// when no row was read.
        /// </summary>
        int _advancedUserAdjustmentQueryDataHashCode = 0;
        /// <summary>
        /// ToolStatus row whose hash matched, or null when none did; it is reset to null before
        /// each lookup.
        /// </summary>
        PacketToolStatus _packetToolStatus = null;

        internal LocalSocketHelper()
        {
        }

        /// <summary>
        /// Reads the packet type from byte 0 and, for ToolOp and LogEvent, the action from byte 1.
        /// It returns true in three cases: an Update that produced a reply, or a ToolOp or LogEvent
        /// RequestData that produced a reply and names one of the ids checked in HandleToolOp or
        /// HandleLogEvent. Any exception, such as from a too-short array or the stream write, is
        /// caught and logged, and gotTransaction is returned as it stood at that point.
        /// </summary>
        public bool ProcessMsg(NetworkStream stream, byte[] bytesReceived, string dataConnectionString)
        {
            bool gotTransaction = false;

            try
            {
                byte[] txBytes = null;


                // Types not listed below fall to default, leave txBytes null and get no reply.
                switch ((PacketHeader.PacketType)bytesReceived[0])
                {
                    case PacketHeader.PacketType.ToolStatus:

                        PacketToolStatusHandler tsh = new PacketToolStatusHandler(dataConnectionString);
                        txBytes = tsh.HandlePacket(bytesReceived);
                        break;

                    case PacketHeader.PacketType.Adjustment:
                        PacketAdjustmentHandler adh = new PacketAdjustmentHandler(dataConnectionString);
                        txBytes = adh.HandlePacket(bytesReceived);
                        break;

                    case PacketHeader.PacketType.Update:
                        PacketUpdateHandler updh = new PacketUpdateHandler(dataConnectionString);
                        txBytes = updh.HandlePacket(bytesReceived);
                        // An Update counts as a transaction whenever its handler produced a reply.
                        gotTransaction = txBytes != null;
                        break;

                    case PacketHeader.PacketType.BinaryData:
                        PacketBinaryDataHandler bdh = new PacketBinaryDataHandler(dataConnectionString);
                        txBytes = bdh.HandlePacket(bytesReceived);
                        break;

                    case PacketHeader.PacketType.ToolOp:
                        PacketToolOpHandler topH = new PacketToolOpHandler(dataConnectionString);
                        txBytes = topH.HandlePacket(bytesReceived);
                        // The transaction check runs only when the handler returned a reply and
                        // the action is RequestData.
                        if (txBytes != null && bytesReceived[1] == (byte)PacketHeader.PacketAction.RequestData)
                        {
                            gotTransaction = HandleToolOp(bytesReceived);
                        }
                        break;

                    case PacketHeader.PacketType.LogEvent:
                        PacketLogEventHandler logH = new PacketLogEventHandler(dataConnectionString);
                        txBytes = logH.HandlePacket(bytesReceived);
                        if (txBytes != null && bytesReceived[1] == (byte)PacketHeader.PacketAction.RequestData)
                        {
                            gotTransaction = HandleLogEvent(bytesReceived);
                        }
                        break;

                    // These handlers set txBytes by reference and leave it null on any failure, so
                    // a failed request sends nothing back.
                    case PacketHeader.PacketType.UserAdjustment:
                        HandleUserAdjustment(bytesReceived, ref txBytes, dataConnectionString);
                        break;

                    case PacketHeader.PacketType.User5Adjustment:
                        HandleUser5Adjustment(bytesReceived, ref txBytes, dataConnectionString);
                        break;

                    case PacketHeader.PacketType.UserAdjustmentQuery:
                        HandleUserAdjustmentQuery(bytesReceived, ref txBytes);
                        break;

                    case PacketHeader.PacketType.NetworkAdjustmentRequest:
                        HandleNetworkAdjustment(bytesReceived, ref txBytes, dataConnectionString);
                        break;

                    case PacketHeader.PacketType.NetworkStatusQuery:
                        HandleNetworkStatusQuery(bytesReceived, ref txBytes);
                        break;

                    default:
                        break;
                }

                // A null reply means nothing is written and the peer gets no answer.
                if (txBytes != null)
                {
                    //
                    // prepend the length of the packet
                    byte[] lenPtFirst = new byte[txBytes.Length + 4];

                    // The prefix is big-endian and counts its own 4 bytes: a 10-byte reply gives a
                    // 14-byte buffer with prefix 00 00 00 0E.
                    lenPtFirst[0] = (byte)((lenPtFirst.Length & 0xff000000) >> 24);
                    lenPtFirst[1] = (byte)((lenPtFirst.Length & 0x00ff0000) >> 16);
                    lenPtFirst[2] = (byte)((lenPtFirst.Length & 0x0000ff00) >> 8);
                    lenPtFirst[3] = (byte)((lenPtFirst.Length & 0x000000ff));

                    // The reply bytes follow the prefix, starting at offset 4.
                    Array.Copy(txBytes, 0, lenPtFirst, 4, txBytes.Length);

                    stream.Write(lenPtFirst, 0, lenPtFirst.Length);
                }
            }
            catch (Exception ex)
            {
                // Failures only go to debug output; no error reply is sent.
                System.Diagnostics.Debug.Write(string.Format("Transaction processing failed: {0}", ex.Message));
            }

            return gotTransaction;
        }

        /// <summary>
        /// Decides from the event id in bytes 32–35 whether a LogEvent request starts a
        /// transaction.
        /// </summary>
        private static bool HandleLogEvent(byte[] bytesReceived)
        {
            bool gotTransaction;

            int evId = 0;
            // Bytes 32–35 are read little-endian. The loop starts at 35, so byte 35 ends up most
            // significant: bytes 01 00 00 00 at 32–35 give 1.
            for (int i = 35; i >= 32; i--)
            {
                evId <<= 8;
                evId += bytesReceived[i];
            }


            PacketLogEvent.LogEvents id = (PacketLogEvent.LogEvents)evId;

            //
            // only start new transaction for tool calibration events
            switch (id)
            {
                case PacketLogEvent.LogEvents.AGCStrengthAdjust:
                case PacketLogEvent.LogEvents.AGCVoltageAdjust:
                    gotTransaction = true;
                    break;

                default:
                    gotTransaction = false;
                    break;
            }

            return gotTransaction;
        }

        /// <summary>
        /// Decodes the id the same way as HandleLogEvent but reads it as a ToolOp instruction; only
        /// MemoryDump and ToolCalGet return true.
        /// </summary>
        private static bool HandleToolOp(byte[] bytesReceived)
        {
            bool gotTransaction;

            int opId = 0;
            for (int i = 35; i >= 32; i--)
            {
                opId <<= 8;
                opId += bytesReceived[i];
            }

            PacketToolOp.Instructions id = (PacketToolOp.Instructions)opId;

            //
            // Tool dump or tool calibration get -- start a new transaction
            if (id == PacketToolOp.Instructions.MemoryDump ||
                id == PacketToolOp.Instructions.ToolCalGet)
            {
                gotTransaction = true;
            }
            else
            {
                gotTransaction = false;
            }
            return gotTransaction;
        }


        /// <summary>
        /// Turns a UserAdjustment packet into a PacketAdjustment with two adjustment values. It
        /// stores the adjustment unless the tool already has a pending one, and answers with a
        /// UserAcknowledgement whose Status carries the outcome. Any exception leaves txBytes null,
        /// so no acknowledgement is sent.
        /// </summary>
        private static void HandleUserAdjustment(byte[] bytesReceived, ref byte[] txBytes, string dataConnectionString)
        {
            try 
            { 
                //
                // Process the packet
                UserAdjustment ua = new UserAdjustment();
                ua.ReadFromPacket(bytesReceived);

                UserAcknowledgement userAck = new UserAcknowledgement();
                userAck.Type = ua.Type;
                userAck.ToolId = ua.ToolId;




                // The adjustment is marked as coming from the mobile source and carries this
                // unit's serial number. Only the else branch below stores it.
                PacketAdjustment adj = new PacketAdjustment { Action = PacketHeader.PacketAction.SendData,
                    Adjustment0 = ua.Adjustment0,
                    Adjustment1 = ua.Adjustment1,
                    QUAVIRASerialNo = (int)QUAVIRAInfo.SerialNo,
                    Source = PacketHeader.PacketSource.Mobile,
                };
                adj.StampTime();
                adj.ToolId = ua.ToolId;

                //
                // Check to see if there is already an Active or Queued adjust on this tool
                using SQLiteCommand adjCmd = new System.Data.SQLite.SQLiteCommand("SELECT Count(ID) FROM Adjustment WHERE ToolID=@ToolID AND (Status=@Queued OR Status=@Active)", SQLiteCommonConnection.Connection);
                adjCmd.Parameters.Add(new SQLiteParameter("@ToolID", adj.ToolId));
                adjCmd.Parameters.Add(new SQLiteParameter("@Queued", PacketHeader.PacketStatus.Queued));
                adjCmd.Parameters.Add(new SQLiteParameter("@Active", PacketHeader.PacketStatus.Active));

                int adjCnt = 0;

                // A null scalar is treated as a count of 0.
                object adjQ = adjCmd.ExecuteScalar();
                if (adjQ != null)
                {
                    adjCnt = Convert.ToInt32(adjQ);
                }


                // When an adjustment is already pending, the new one is not written and the
                // acknowledgement reports RecordExists.
                if (adjCnt > 0)
                {
                    adj.Status = PacketHeader.PacketStatus.Error;
                    adj.Error = PacketHeader.PacketError.RecordExists;

                    userAck.Status = (byte)PacketHeader.PacketError.RecordExists;
                }
                else
                {
                    //
                    // this will also send it out to any connected tools
                    PacketAdjustmentHandler adjH = new PacketAdjustmentHandler(dataConnectionString);
                    // The bool from WriteToDb chooses between OK and Error in the acknowledgement.
                    if (adjH.WriteToDb(adj))
                    {
                        userAck.Status = (byte)PacketHeader.PacketError.OK;
                    }
                    else
                    {
                        userAck.Status = (byte)PacketHeader.PacketStatus.Error;
                    }

                }
                txBytes = userAck.ConvertToPacket();
            }
            catch
            {
                txBytes = null;
            }
        }

        /// <summary>
        /// Follows the same steps as HandleUserAdjustment, but the packet carries five adjustment
        /// values, which are copied into Adjustment0–Adjustment4.
        /// </summary>
        private static void HandleUser5Adjustment(byte[] bytesReceived, ref byte[] txBytes, string dataConnectionString)
        {
            try
            { 
                //
                // Process the packet
                User5Adjustment ua = new User5Adjustment();
                ua.ReadFromPacket(bytesReceived);

                UserAcknowledgement userAck = new UserAcknowledgement();
                userAck.Type = ua.Type;
                userAck.ToolId = ua.ToolId;




                PacketAdjustment adj = new PacketAdjustment
                {
                    Action = PacketHeader.PacketAction.SendData,
                    Adjustment0 = ua.Adjustment0,
                    Adjustment1 = ua.Adjustment1,
                    Adjustment2 = ua.Adjustment2,
                    Adjustment3 = ua.Adjustment3,
                    Adjustment4 = ua.Adjustment4,
                    QUAVIRASerialNo = (int)QUAVIRAInfo.SerialNo,
                    Source = PacketHeader.PacketSource.Mobile,
                };
                adj.StampTime();
                adj.ToolId = ua.ToolId;

                //
                // Check to see if there is already an Active or Queued adjust on this tool
                using SQLiteCommand adjCmd = new System.Data.SQLite.SQLiteCommand("SELECT Count(ID) FROM Adjustment WHERE ToolID=@ToolID AND (Status=@Queued OR Status=@Active)", SQLiteCommonConnection.Connection);
                adjCmd.Parameters.Add(new SQLiteParameter("@ToolID", adj.ToolId));
                adjCmd.Parameters.Add(new SQLiteParameter("@Queued", PacketHeader.PacketStatus.Queued));
                adjCmd.Parameters.Add(new SQLiteParameter("@Active", PacketHeader.PacketStatus.Active));

                int adjCnt = 0;

                object adjQ = adjCmd.ExecuteScalar();
                if (adjQ != null)
                {
                    adjCnt = Convert.ToInt32(adjQ);
                }


                // A pending Queued or Active adjustment blocks this one, exactly as in
                // HandleUserAdjustment.
                if (adjCnt > 0)
                {
                    adj.Status = PacketHeader.PacketStatus.Error;
                    adj.Error = PacketHeader.PacketError.RecordExists;

                    userAck.Status = (byte)PacketHeader.PacketError.RecordExists;
                }
                else
                {
                    //
                    // this will also send it out to any connected tools
                    PacketAdjustmentHandler adjH = new PacketAdjustmentHandler(dataConnectionString);
                    if (adjH.WriteToDb(adj))
                    {
                        userAck.Status = (byte)PacketHeader.PacketError.OK;
                    }
                    else
                    {
                        userAck.Status = (byte)PacketHeader.PacketStatus.Error;
                    }

                }
                txBytes = userAck.ConvertToPacket();
            }
            catch
            {
                txBytes = null;
            }
        }

        /// <summary>
        /// Answers with the Status of this tool's most recent Adjustment row. ExecuteScalar returns
        /// the first column of the first row, and the DESC ordering puts the newest row first.
        /// </summary>
        private static void HandleUserAdjustmentQuery(byte[] bytesReceived, ref byte[] txBytes)
        {
            try
            { 
                //
                // Process the packet
                UserAdjustmentQuery uaq = new UserAdjustmentQuery();
                uaq.ReadFromPacket(bytesReceived);

                UserAcknowledgement userAck = new UserAcknowledgement();
                userAck.Type = uaq.Type;
                userAck.ToolId = uaq.ToolId;

                String sqlStr = "SELECT Status FROM Adjustment WHERE ToolId=@ToolId ORDER BY Timestamp DESC";

                using SQLiteCommand statusR = new SQLiteCommand(sqlStr, SQLiteCommonConnection.Connection);
                statusR.Parameters.Add(new SQLiteParameter("@ToolId", uaq.ToolId));

                // When the tool has no Adjustment row, the acknowledgement carries status 0.
                short packetStatus = 0;
                object statusOb = statusR.ExecuteScalar();
                if (statusOb != null)
                {
                    packetStatus = Convert.ToInt16(statusOb);
                }

                userAck.Status = (byte)packetStatus;


                txBytes = userAck.ConvertToPacket();
            }
            catch (Exception)
            {
                txBytes = null;
            }
        }

        /// <summary>
        /// Network form of the adjustment request. It takes seven values and replies with a
        /// NetworkGeneralAck that carries this unit's serial number and sets ActionStatus to
        /// ToolBusy, Success or Fail.
        /// </summary>
        private static void HandleNetworkAdjustment(byte[] bytesReceived, ref byte[] txBytes, string dataConnectionString)
        {
            try { 
                //
                // Process the packet
                NetworkAdjustmentRequest na = new NetworkAdjustmentRequest();
                na.ReadFromPacket(bytesReceived);

                NetworkGeneralAck networkAdjAck = new NetworkGeneralAck
                {
                    PacketType = na.PacketType,
                    ToolId = na.ToolId,
                    QuaviraSerialNumber = (uint)QUAVIRAInfo.SerialNo
                };

                // Adjustment(n) counts from 1 here: Adjustment(1) fills Adjustment0, and so on up
                // to Adjustment(7), which fills Adjustment6.
                PacketAdjustment adj = new PacketAdjustment {
                    Action = PacketHeader.PacketAction.SendData,
                    Adjustment0 = na.Adjustment(1),
                    Adjustment1 = na.Adjustment(2),
                    Adjustment2 = na.Adjustment(3), // 3cm Signal Attenuation
                    Adjustment3 = na.Adjustment(4), // 3cm Noise Attenuation
                    Adjustment4 = na.Adjustment(5), // 25cm Signal Attenuation
                    Adjustment5 = na.Adjustment(6), // 25cm Noise Attenuation
                    Adjustment6 = na.Adjustment(7), // conducted gain
                    QUAVIRASerialNo = (int)QUAVIRAInfo.SerialNo,
                    Source = PacketHeader.PacketSource.Mobile,
                };
                adj.StampTime();
                adj.ToolId = (int)na.ToolId;

                //
                // Check to see if there is already an Active or Queued adjust on this tool
                using SQLiteCommand adjCmd = new System.Data.SQLite.SQLiteCommand("SELECT Count(ID) FROM Adjustment WHERE ToolID=@ToolID AND (Status=@Queued OR Status=@Active)", SQLiteCommonConnection.Connection);
                adjCmd.Parameters.Add(new SQLiteParameter("@ToolID", adj.ToolId));
                adjCmd.Parameters.Add(new SQLiteParameter("@Queued", PacketHeader.PacketStatus.Queued));
                adjCmd.Parameters.Add(new SQLiteParameter("@Active", PacketHeader.PacketStatus.Active));

                int adjCnt = 0;

                object adjQ = adjCmd.ExecuteScalar();
                if (adjQ != null)
                {
                    adjCnt = Convert.ToInt32(adjQ);
                }


                // Busy when any Queued or Active adjustment already exists; nothing is stored in
                // that case.
                if (adjCnt > 0)
                {
                    adj.Status = PacketHeader.PacketStatus.Error;
                    adj.Error = PacketHeader.PacketError.RecordExists;

                    networkAdjAck.ActionStatus = Status.ToolBusy;
                }
                else
                {
                    //
                    // this will also send it out to any connected tools
                    PacketAdjustmentHandler adjH = new PacketAdjustmentHandler(dataConnectionString);
                    if (adjH.WriteToDb(adj))
                    {
                        networkAdjAck.ActionStatus = Status.Success;
                    }
                    else
                    {
                        networkAdjAck.ActionStatus = Status.Fail;
                    }

                }
                txBytes = networkAdjAck.ConvertToPacket();
            }
            catch
            {
                txBytes = null;
            }
        }

        /// <summary>
        /// Builds a NetworkStatusAck from two lookups. The newest Adjustment row for the tool gives
        /// ActionStatus and a hash code, and the ToolStatus row carrying that hash gives the
        /// battery and cartridge data. With no Adjustment row the method throws internally and no
        /// reply is sent. If the ToolStatus lookup fails or finds nothing, the ack is still sent,
        /// without those fields filled here.
        /// </summary>
        private void HandleNetworkStatusQuery(byte[] bytesReceived, ref byte[] txBytes)
        {
            try
            {
                //
                // Process the packet
                NetworkStatusQuery nsq = new NetworkStatusQuery();
                nsq.ReadFromPacket(bytesReceived);

                NetworkStatusAck networkAck = new NetworkStatusAck
                {
                    PacketType = nsq.PacketType,
                    ToolId = nsq.ToolId
                };

                String sqlStr = "SELECT Status,DataHashCode FROM Adjustment WHERE ToolId=@ToolId ORDER BY Timestamp DESC LIMIT 1";

                // 0xff marks that no row has been read; the reader helper overwrites it when a row
                // exists.
                _advancedUserAdjustmentQueryStatus = 0xff;
                _advancedUserAdjustmentQueryDataHashCode = 0;

                using (SQLiteCommand statusR = new SQLiteCommand(sqlStr, SQLiteCommonConnection.Connection))
                {
                    statusR.Parameters.Add(new SQLiteParameter("@ToolId", nsq.ToolId));
                    try
                    {
                        // The catch below only rethrows, so reader errors reach the outer catch
                        // and suppress the reply.
                        using (SQLiteDataReader rdr = statusR.ExecuteReader())
                        {
                            NetworkStatusQueryReader(rdr);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                // A value still at 0xff means no row was read; throwing here lands in the outer
                // catch, which leaves txBytes null.
                if(_advancedUserAdjustmentQueryStatus == 0xff)
                {
                    throw new Exception(string.Format("No record for tool {0}", nsq.ToolId));
                }

                // The stored status byte is cast straight to the ack's Status enum.
                networkAck.ActionStatus = (Status)_advancedUserAdjustmentQueryStatus;

                sqlStr = "SELECT * FROM ToolStatus WHERE AdjustmentHashCode=@AdjustmentHashCode";

                // Cleared so that a row from an earlier call is not reused.
                _packetToolStatus = null;

                using (SQLiteCommand tsrCmd = new SQLiteCommand(sqlStr, SQLiteCommonConnection.Connection))
                {
                    tsrCmd.Parameters.Add(new SQLiteParameter("@AdjustmentHashCode", _advancedUserAdjustmentQueryDataHashCode));
                    // Errors in this second lookup are swallowed, so the ack is still sent with
                    // the ActionStatus already set.
                    try
                    {
                        using (SQLiteDataReader rdr = tsrCmd.ExecuteReader())
                        {
                            NetworkStatusQueryToolStatusReader(rdr);
                        }

                        if (_packetToolStatus != null)
                        {
                            // The battery level is cubed on a 0–1 scale and scaled back to
                            // percent: 50 gives 12.5, stored as 12; 80 gives 51; 100 stays 100.
                            networkAck.BatteryPercentage = (byte)(100d * Math.Pow(_packetToolStatus.BatteryLevel / 100d, 3));

                            // Cartridges are numbered 1–7 on the ack and 0–6 on the tool status
                            // units.
                            for (int i = 0; i < 7; i++)
                            {
                                networkAck.CartridgeOffset((i + 1), (byte)_packetToolStatus.GetUnitOffset((uint)i));
                                networkAck.CartridgeStatus((i + 1), (CartridgeError)(byte)_packetToolStatus.GetUnitStatus((uint)i));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                txBytes = networkAck.ConvertToPacket();
            }
            catch (Exception)
            {
                txBytes = null;
            }
        }

        /// <summary>
        /// Copies Status and DataHashCode from the first row into the fields. With no row, the
        /// fields keep the values the caller set.
        /// </summary>
        private void NetworkStatusQueryReader(SQLiteDataReader rdr)
        {
            //
            // get the first row, there can be only one
            if (rdr.Read())
            {
                _advancedUserAdjustmentQueryStatus = (byte)rdr.GetInt16(0);
                _advancedUserAdjustmentQueryDataHashCode = rdr.GetInt32(1);
            }
        }

        /// <summary>
        /// Builds _packetToolStatus from the first matching row only; with no match it stays null.
        /// The query has no ORDER BY, so when several rows match, the one taken is whichever SQLite
        /// returns first.
        /// </summary>
        private void NetworkStatusQueryToolStatusReader(SQLiteDataReader rdr)
        {
            //
            // get the first row, there can be only one
            if (rdr.Read())
            {
                _packetToolStatus = new PacketToolStatus();
                _packetToolStatus.ReadFromDataReader(rdr);
            }
        }


        /// <summary>
        /// Shorter dispatch that replies only to ToolStatus and Adjustment packets and writes the
        /// reply without ProcessMsg's length prefix. It always returns false, because
        /// gotTransaction is never set.
        /// </summary>
        internal bool TestProc(TcpClient tcpClient, NetworkStream stream, byte[] bytesReceived, string dataConnectionString)
        {
            bool gotTransaction = false;

            try
            {
                byte[] txBytes = null;


                switch ((PacketHeader.PacketType)bytesReceived[0])
                {
                    case PacketHeader.PacketType.ToolStatus:

                        PacketToolStatusHandler tsh = new PacketToolStatusHandler(dataConnectionString);
                        txBytes = tsh.HandlePacket(bytesReceived);

                        break;

                    case PacketHeader.PacketType.Adjustment:
                        PacketAdjustmentHandler adh = new PacketAdjustmentHandler(dataConnectionString);
                        txBytes = adh.HandlePacket(bytesReceived);
                        break;

                    case PacketHeader.PacketType.ToolOp:
                        PacketToolOpHandler topH = new PacketToolOpHandler(dataConnectionString);
                        break;

                    default:
                        break;
                }


                if (txBytes != null)
                {
                    // Writes the raw reply with no 4-byte length prefix in front.
                    stream.Write(txBytes, 0, txBytes.Length);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(string.Format("Transaction processing failed: {0}", ex.Message));
            }

            return gotTransaction;
        }
    }
}
