/*
 * Turns an incoming tool-op packet into a reply packet. It decodes the bytes, checks the time, and
 * picks a database operation by the packet's Action. On failure it sets an error code, then
 * changes Action to AckData or ReturnData and serialises the same object back. The other branches
 * also run through the inherited database helpers, and SendData reaches the overridden WriteToDb.
 * That override lets calibrate and reboot instructions report success without storing anything,
 * and fills version details into UpdVersion records on the device first.
 */
using System;
using System.Data.SQLite;

namespace TorviTra
{
    public sealed class PacketToolOpHandler : PacketHandler<PacketToolOp>
    {

        #region constructors
        public PacketToolOpHandler(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// Always throws, so a handler can only be built through the constructor that takes a
        /// connection string.
        /// </summary>
        public PacketToolOpHandler()
        {
            throw (new Exception("Do not call this constructor."));
        }
        #endregion

        #region packet handling

        public override byte[] HandlePacket(byte[] bytesReceived)
        {
            PacketToolOp packetReceived = new PacketToolOp();

            // convert into packet ToolOp object
            int offset = 0;
            // Decoding starts at the first byte of the buffer, and ReadFromPacket moves offset
            // past everything it consumes.
            packetReceived.ReadFromPacket(bytesReceived, ref offset);
            CheckTime(packetReceived);

            // prepare ack/nack
            byte[] replyPacket = null;

            // The reply to SendData echoes the sender's own packet with Action AckData, carrying
            // ErrorStoringRecord if the write returned false.
            if (packetReceived.Action == PacketHeader.PacketAction.SendData)
            {
                if (QUAVIRAInfo.IsQUAVIRA)
                {
                    // On the device, its own serial number replaces whatever serial the sender
                    // supplied, before the record is stamped and stored.
                    packetReceived.QUAVIRASerialNo = QUAVIRAInfo.SerialNo;
                }
                packetReceived.StampTime();
                if (WriteToDb(packetReceived) == false)
                {
                    packetReceived.Error = PacketHeader.PacketError.ErrorStoringRecord;
                }
                packetReceived.Action = PacketHeader.PacketAction.AckData;
                replyPacket = packetReceived.ConvertToPacket();
            }
            else if (packetReceived.Action == PacketHeader.PacketAction.RequestData)
            {
                // Passed by ref, so the read can replace packetReceived with the stored record;
                // the reply is built from whichever object is held afterwards.
                if (ReadOneFromDb(ref packetReceived) == false)
                {
                    packetReceived.Error = PacketHeader.PacketError.RecordNotFound;
                }
                packetReceived.Action = PacketHeader.PacketAction.ReturnData;
                replyPacket = packetReceived.ConvertToPacket();
            }
            else if (packetReceived.Action == PacketHeader.PacketAction.RequestAllData)
            {
                // here we might return more than one record...
                if (ReadAllFromDb(packetReceived, out replyPacket) == false)
                {
                    // The reply bytes in this branch come only from ReadAllFromDb's out parameter;
                    // unlike the other branches, ConvertToPacket is not called after Error and
                    // Action are set.
                    packetReceived.Error = PacketHeader.PacketError.RecordNotFound;
                }
                packetReceived.Action = PacketHeader.PacketAction.ReturnData;
            }
            else if (packetReceived.Action == PacketHeader.PacketAction.DeleteData)
            {
                // A failed delete is reported as ErrorDeletingRecord, but the reply is still an
                // AckData echo of the request.
                if (DeleteFromDb(packetReceived) == false)
                {
                    packetReceived.Error = PacketHeader.PacketError.ErrorDeletingRecord;
                }
                packetReceived.Action = PacketHeader.PacketAction.AckData;
                replyPacket = packetReceived.ConvertToPacket();
            }
            else if (packetReceived.Action == PacketHeader.PacketAction.CancelData)
            {
                // write as new record with the same hashcode, cancel 
                // flag will be set appropriately
                packetReceived.StampTime();             // a new timestamp
                // A failed cancel write is reported with the same ErrorStoringRecord code that
                // SendData uses.
                if (CancelInDb(packetReceived) == false)
                {
                    packetReceived.Error = PacketHeader.PacketError.ErrorStoringRecord;
                }
                packetReceived.Action = PacketHeader.PacketAction.AckData;
                replyPacket = packetReceived.ConvertToPacket();
            }
            // Any Action not matched above leaves replyPacket null, so an unknown request ends in
            // an exception rather than an empty reply.
            if (replyPacket != null)
            {
                return replyPacket;
            }
            throw new Exception("Incorrect incoming tool op packet.");
        }


        /// <summary>
        /// Decides per instruction whether the packet is stored; the SendData branch of
        /// HandlePacket reports the result back to the sender.
        /// </summary>
        public override bool WriteToDb(PacketToolOp packet)
        {
            bool returnValue;

            switch (packet.Instruction)
            {
                case PacketToolOp.Instructions.UpdVersion:
                    // On the device, Additional is overwritten with the local update version text
                    // and the record is marked Completed before storing; off the device the packet
                    // is stored as received.
                    if (QUAVIRAInfo.IsQUAVIRA == true)
                    {
                        ToolOpUpdVersion info = new ToolOpUpdVersion();
                        info.GetLocalUpdVersion();
                        packet.Additional = info.ToString();
                        packet.Status = PacketHeader.PacketStatus.Completed;
                    }
                    returnValue = base.WriteToDb(packet);
                    break;

                // CalibrateInterface and Reboot write nothing to the database and always count as
                // a successful write.
                case PacketToolOp.Instructions.CalibrateInterface:
                    returnValue = true;
                    break;

                case PacketToolOp.Instructions.Reboot:
                    returnValue = true;
                    break;

                // All other instructions are stored unchanged by the generic handler.
                default:
                    returnValue =  base.WriteToDb(packet);
                    break;
            }
            
            return returnValue;
        }

        #endregion
    }
}
