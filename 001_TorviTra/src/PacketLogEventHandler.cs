/*
 * Turns off CS0618 warnings for the Obsolete-marked types used below. The handler decodes an
 * incoming log-event packet and runs one database operation chosen by its Action: store, read one,
 * read all, delete or cancel. It then replies, mostly with the same packet re-encoded and its
 * Action switched to AckData or ReturnData. A failed operation sets the packet's Error, and any
 * other Action makes HandlePacket throw.
 */
#pragma warning disable 618
using System;

namespace TorviTra
{
    [Obsolete("Now handled by PacketToolOpHandler")]
    public sealed class PacketLogEventHandler : PacketHandler<PacketLogEvent>
    {
        public PacketLogEventHandler(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Throws unconditionally; only the constructor that takes a connection string can be used.
        /// </summary>
        public PacketLogEventHandler()
        {
            throw new Exception("Do not call this constructor.");
        }

        public override byte[] HandlePacket(byte[] bytesReceived)
        {
            PacketLogEvent receivedPacket = new PacketLogEvent();
            int offset = 0;
            receivedPacket.ReadFromPacket(bytesReceived, ref offset); 
            
            CheckTime(receivedPacket);
            
            byte[] packetData = null;

            if (receivedPacket.Action == PacketHeader.PacketAction.SendData)
            {
                // A QUAVIRA node stamps its own serial number over whatever the sender supplied.
                if (QUAVIRAInfo.IsQUAVIRA)
                {
                    receivedPacket.QUAVIRASerialNo = QUAVIRAInfo.SerialNo;
                }
                // Stamping the time before the write means that, when the hash is zero, the
                // DataHashCode generated at insert comes from the time of receipt.
                receivedPacket.StampTime();
                if (!WriteToDb(receivedPacket))
                {
                    receivedPacket.Error = PacketHeader.PacketError.ErrorStoringRecord;
                }
                receivedPacket.Action = PacketHeader.PacketAction.AckData;
                packetData = receivedPacket.ConvertToPacket();
            }
            else if (receivedPacket.Action == PacketHeader.PacketAction.RequestData)
            {
                // On success the record read from the database replaces receivedPacket through the
                // ref. On failure the original packet is returned with RecordNotFound.
                if (!ReadOneFromDb(ref receivedPacket))
                {
                    receivedPacket.Error = PacketHeader.PacketError.RecordNotFound;
                }

                receivedPacket.Action = PacketHeader.PacketAction.ReturnData;
                packetData = receivedPacket.ConvertToPacket();
            }
            else if (receivedPacket.Action == PacketHeader.PacketAction.RequestAllData)
            {
                // The reply bytes for this branch come from ReadAllFromDb, and receivedPacket is
                // not re-encoded here.
                if (!ReadAllFromDb(receivedPacket, out packetData))
                {
                    receivedPacket.Error = PacketHeader.PacketError.RecordNotFound;
                }
                receivedPacket.Action = PacketHeader.PacketAction.ReturnData;
            }
            else if (receivedPacket.Action == PacketHeader.PacketAction.DeleteData)
            {
                if (!DeleteFromDb(receivedPacket))
                {
                    receivedPacket.Error = PacketHeader.PacketError.ErrorDeletingRecord;
                }

                receivedPacket.Action = PacketHeader.PacketAction.AckData;
                packetData = receivedPacket.ConvertToPacket();
            }
            else if (receivedPacket.Action == PacketHeader.PacketAction.CancelData)
            {
                receivedPacket.StampTime();
                if (!CancelInDb(receivedPacket))
                {
                    receivedPacket.Error = PacketHeader.PacketError.ErrorStoringRecord;
                }
                receivedPacket.Action = PacketHeader.PacketAction.AckData;
                packetData = receivedPacket.ConvertToPacket();
            }

            // Actions with no branch above, such as None, AckData or RejectRequest, leave
            // packetData null and reach the throw.
            if (packetData != null)
            {
                return packetData;
            }
            throw new Exception("Incorrect incoming log event packet.");
        }

        /// <summary>
        /// Every event type is stored the same way. The only difference is that UpdVersion on a
        /// QUAVIRA node first replaces the text.
        /// </summary>
        public override bool WriteToDb(PacketLogEvent packet)
        {
            // Stored log events are marked Completed whatever status the sender set.
            packet.Status = PacketHeader.PacketStatus.Completed;

            switch (packet.LogEvent)
            {
                case PacketLogEvent.LogEvents.CalibrateInterface:
                case PacketLogEvent.LogEvents.Reboot:
                    return base.WriteToDb(packet);
                case PacketLogEvent.LogEvents.UpdVersion:
                    if (QUAVIRAInfo.IsQUAVIRA)
                    {
                        ToolOpUpdVersion version = new ToolOpUpdVersion();
                        version.GetLocalUpdVersion();
                        // On a QUAVIRA node, the text sent with an UpdVersion event is replaced by
                        // the local version string.
                        packet.Additional = version.ToString();
                    }
                    return base.WriteToDb(packet);
                default:
                    return base.WriteToDb(packet);
            }
        }
    }
}
