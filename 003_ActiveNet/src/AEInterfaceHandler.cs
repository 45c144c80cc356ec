/*
 * Talks to one interface device at IP and Port. ProcessPacket sends a single request through
 * SocketClient.SendReceive, reads the reply back into the same packet and reports the outcome in
 * message boxes. A RequestAllData packet is handed instead to TransferAllData, which decodes a
 * stream of packets, stores each one through the packet handler and keeps them in Packets.
 * Description labels the device in error messages, and the IP address is used when it is empty.
 * Both methods return true only when the whole exchange succeeds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using TorviTra;

namespace ActiveNet
{
     internal sealed class AEInterfaceHandler
     {
        /// <summary>
        /// Filled only by TransferAllData, which clears it first. It holds the packets of the
        /// latest bulk transfer, including any read before a failure part way through.
        /// </summary>
        public List<PacketHeader> Packets { get; } = new List<PacketHeader>();

        /// <summary>
        /// Non-null and empty by default. ProcessPacket compares it with "" to choose between it
        /// and the IP address in its error messages.
        /// </summary>
        public string Description { get; set; } = "";

        public DateTime Timestamp { get; set; } = new DateTime(2010, 1, 1);

        /// <summary>
        /// The default matches the NetworkPort default of AEInterface records.
        /// </summary>
        public uint Port { get; set; } = 20183;

        internal AEInterfaceHandler(IPAddress ip, uint port)
        {
            IP = ip;
            Port = port;
        }

        internal AEInterfaceHandler()
        {
            IP = new IPAddress(0);
        }

        public IPAddress IP { get; set; }

        internal void SaveTable(AEInterface AEInterface)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Returns true only when the device replies with the expected reply action and
        /// PacketError.OK. The packet is passed by ref and overwritten with the reply, so
        /// afterwards the caller sees the returned fields, e.g. the ReturnData contents after a
        /// RequestData.
        /// </summary>
        internal bool ProcessPacket<PT, PTH>(ref PT packet, ref PTH packetHandler)
            where PT : PacketHeader, IPacket, new()
            where PTH : PacketHandler<PT>
        {
            bool retVal = false;
            PacketHeader.PacketAction replyAction;
            string successMessage = "";

            if (packet.Action == PacketHeader.PacketAction.RequestAllData)
            {
                return TransferAllData(packet, ref packetHandler);
            }
            else
            {
                // Each request action fixes the action the reply must carry: RequestData expects
                // ReturnData, and the other three expect AckData. Any other action is refused
                // before anything is sent.
                switch (packet.Action)
                {
                    case PacketHeader.PacketAction.SendData:
                        replyAction = PacketHeader.PacketAction.AckData;
                        successMessage = "Request queued.";
                        break;
                    case PacketHeader.PacketAction.CancelData:
                        replyAction = PacketHeader.PacketAction.AckData;
                        successMessage = "Cancel requested.";
                        break;
                    case PacketHeader.PacketAction.RequestData:
                        replyAction = PacketHeader.PacketAction.ReturnData;
                        successMessage = "Data retrieved.";
                        break;
                    case PacketHeader.PacketAction.DeleteData:
                        replyAction = PacketHeader.PacketAction.AckData;
                        successMessage = "Data deleted.";
                        break;
                    default:
                        MessageBox.Show("Incorrect action '" + packet.Action.ToString() + "' sent.", "AEInterface Handler Error");
                        return retVal;
                }

                try
                {
                    byte[] sendBytes = packet.ConvertToPacket();
                        byte[] returnBytes;

                        try
                        {
                            // Any send failure or null reply is rethrown as one connection error,
                            // which the outer catch shows before the method returns false.
                            returnBytes = SocketClient.SendReceive(this.IP, this.Port, sendBytes);
                            if (null == returnBytes)
                            {
                                throw new Exception("No data");
                            }
                        }
                        catch (Exception)
                        {
                            throw new Exception("Problem connecting to Interface.");
                        }

                        // The reply is decoded from its first byte into the same packet object,
                        // replacing the request's fields.
                        int index = 0;
                        packet.ReadFromPacket(returnBytes, ref index);

                        // A reply with a different action is reported and leaves the result false,
                        // whatever its error code.
                        if (packet.Action == replyAction)
                        {
                            string message = "";
                            switch (packet.Error)
                            {
                                case PacketHeader.PacketError.RecordNotFound:
                                    message = string.Format("Data not found on AE Interface: {0}",
                                        this.Description != "" ? this.Description : this.IP.ToString());
                                    break;
                                case PacketHeader.PacketError.ErrorDeletingRecord:
                                    message = string.Format("Error deleting data from AE Interface: {0}",
                                        this.Description != "" ? this.Description : this.IP.ToString());
                                    break;
                                case PacketHeader.PacketError.ErrorStoringRecord:
                                    message = string.Format("Error storing data on AE Interface: {0}",
                                        this.Description != "" ? this.Description : this.IP.ToString());
                                    break;
                                case PacketHeader.PacketError.InvalidAction:
                                    message = packet.StatusDescription;
                                    break;
                                case PacketHeader.PacketError.OK:
                                    message = successMessage;
                                    retVal = true;
                                    break;
                            }

                            // Success is silent. Every other error code is shown with the message
                            // chosen above.
                            if (packet.Error != PacketHeader.PacketError.OK)
                            {
                                MessageBox.Show(message, "QUAVIRA communications",
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Incorrect action '" + packet.Action + "' returned from AE Interface.", "AEInterface Handler Error");
                        }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "AEInterface Handler Error");
                }

            }
            return retVal;
        }

        /// <summary>
        /// Transfer All Data from QUAVIRA
        /// </summary>
        /// <returns>True on success</returns>
        internal bool TransferAllData<PT, PTH>(PT packet, ref PTH packetHandler)
            where PT : PacketHeader, IPacket, new()
            where PTH : PacketHandler<PT>
        {
            bool ret = false;

            // Clear the previously received packets.
            Packets.Clear();

            try
            {
                // Send the initialized packet of type PT to the QUAVIRA with TransferAll as the PacketAction.
                byte[] sendBytes = packet.ConvertToPacket();
                byte[] returnBytes = SocketClient.SendReceive(this.IP, this.Port, sendBytes);

                if (null == returnBytes)
                {
                    return false;
                }
                // A one-byte reply of 0x00 is treated as no data: false is returned and Packets
                // stays empty.
                if (returnBytes.Length == 1 && returnBytes[0] == 0x00)
                {
                    return false;
                }
                // Read each packet from the incoming data, advancing the index.
                int index = 0;

                // ReadFromPacket must advance index past each packet it decodes, or this loop
                // would not end. A new PT is created each time, so every stored packet is a
                // separate object.
                while (index < returnBytes.Length)
                {
                    packet = new PT();
                    packet.ReadFromPacket (returnBytes, ref index);

                    // Each packet is written to the database before it is kept, so records already
                    // written stay there if a later packet fails to decode.
                    packetHandler.WriteToDb(packet);
                    Packets.Add(packet);
                }
                ret = true;
            }

            catch (SocketException)
            {
                ret = false;
            }
            catch (Exception )
            {
                throw;
            }

            return ret;
        }        
    }   
}
