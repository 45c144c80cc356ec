using System;
using System.Threading;
using TorviTra; 

namespace RenteVia
{
    /// <summary>
    /// Exchange that sends an operation to a tool. Progress replies carry only the result status,
    /// with no tool status to store.
    /// </summary>
    class ESBHandlerToolOp : ESBHandler
    {
        public ESBHandlerToolOp(Radio2ToolOpHandler toolOp)
        {
            Data = new ESBPacketToolOp(toolOp);
        }

        internal override string GetDescription()
        {
            var toolOp = ((ESBPacketToolOp)Data).ToolOp.PacketToolOp();
            return string.Format("ToolOp: Tool {0}: {1} {2}", toolOp.ToolId, toolOp.Instruction, toolOp.Additional);
        }

        internal override void HandleReceivedData(byte[] dataBuffer, Timer intervalTimer, Timer timeoutTimer)
        {
            var packet = ((ESBPacketToolOp) Data).ToolOp.PacketToolOp();

            // The timeout is cancelled for any buffer received, before the foreign-packet check
            // ends the exchange.
            CancelTimeout(timeoutTimer);


            if (IsForeignWakeupPacket(dataBuffer))
            {
                ESBActivity = Activity.Done;
                SetTimers(intervalTimer, timeoutTimer);
                return;
            }

            packet.Timestamp = DateTime.UtcNow.Ticks;

            if (ESBActivity == Activity.Startup)
            {
                throw new Exception("ESBActivity is Startup in HandleReceivedData.");
            }

            if (ESBActivity == Activity.Connect)
            {
                //We expect the CONNECTED response packet. If we have it then we can start the command
                //task.
                if (IsConnectAck(dataBuffer))
                {
                    ESBActivity = Activity.Command;
                }
                else
                {
                    //Fatal. No CONNECTED.
                    ESBActivity = Activity.Done;
                }

                SetTimers(intervalTimer, timeoutTimer);
            } 
            else if (ESBActivity == Activity.Command)
            {
                //Received a packet in response to the command.  Reset the progress
                //packet count, and check the packet to see if it was a CMDACK.
                _progressRetries = 0;

                // Set before the ack check. A reply that is not an ack ends the exchange without a
                // record being written in this branch.
                packet.Status = TorviTra.PacketHeader.PacketStatus.RxCmdOk;

                //The remote node sends 3 bytes as a response to a progress packet
                //The last byte is value 3, which is Activity == Progress
                //The value for Activity is saved on the ESBPacket, since the ESBParent class
                //that does the original analysis of the packet is based on 1 byte, we cannot
                //incorporate this detection there as the following byte is the LSB of packet version.

                var handleAsProgress = false;

                // A progress reply here is accepted in place of a CMDACK.
                if (IsProgressAck(dataBuffer))
                {
                    LogWrapper.Information<ToolCommandScheduler>(EventID.TRSCommandRxProgress);
                    handleAsProgress = true;
                }

                if (IsCmdAck(dataBuffer) || handleAsProgress)
                { 
                    InsertOrUpdateRecord();
                    ESBActivity = Activity.Progress;
                }
                else
                {
                    ESBActivity = Activity.Done;
                }

                SetTimers(intervalTimer, timeoutTimer);
            } 
            else if (ESBActivity == Activity.Progress)
            {
                //Received a progress packet.  Reset the progress packet count then
                //load the passed data in.
                _progressRetries = 0;

                //Check for a progress response packet. This will contain the connected tool's status.
                var dataIsProgress = IsProgressAck(dataBuffer) || Data.FromPacket(dataBuffer);
                // This base FromPacket always returns true, so the throw depends on the subclass
                // override.
                if (!dataIsProgress)
                    throw new Exception("Insufficient data received in HandleReceivedData");


                //Send packets do not include a tool status response. At most they will receive
                //an acknowlegement the the node has received the connect.

                if (Data.IncomingESBActivity == Activity.Done)
                {
                    // Incoming Done ends the progress phase. Any op code besides the two light
                    // failures counts as success.
                    if (Data.IncomingOpCode == TorviTra.Constants.OpCode.PacketToolLightDimming)
                    {
                        packet.Status = TorviTra.PacketHeader.PacketStatus.RxLightsDimmedFailed;
                    }
                    else if (Data.IncomingOpCode == TorviTra.Constants.OpCode.PacketToolLightOff)
                    {
                        packet.Status = TorviTra.PacketHeader.PacketStatus.RxLightsOffFailed;
                    }
                    else
                    {
                        packet.Status = TorviTra.PacketHeader.PacketStatus.RxProgressOk;
                    }
                    ESBActivity = Activity.Done;
                }

                // Written once after each progress reply, whether the exchange continues or has
                // just ended, so the final status is stored.
                InsertOrUpdateRecord();
                SetTimers(intervalTimer, timeoutTimer);
                
            }
            else if (ESBActivity == Activity.Done)
            {
                throw new Exception("ESBActivity is Done in HandleReceivedData.");
            }
            else
            {
                throw new Exception("Unknown activity in HandleReceivedData.");
            }
        }


        internal override RecordAction InsertOrUpdateRecord()
        {
            //We attempt to insert the adjustment into the database so that it can be
            //picked up by the command scheduler.  At this point we're confident the database
            //exists.

            try
            {
                ((ESBPacketToolOp) Data).ToolOp.UpdateRecord(); 
            }
            catch (NullReferenceException)
            {
                throw;
            }

            return RecordAction.Update;
        }

        internal override void TimeoutTimerTick(Timer intervalTimer, Timer timeoutTimer)
        {
            var handler = ((ESBPacketToolOp)Data).ToolOp;
            var packet = handler.PacketToolOp();
            packet.Timestamp = DateTime.UtcNow.Ticks;

            if (ESBActivity == Activity.Startup)
            {
                throw new Exception("ESBActivity is Startup in TimeoutTimerTick.");
            }

            // Ends the exchange at once. Retries on the stored packet build up across attempts
            // until 3 gives RxNoConnection.
            if (ESBActivity == Activity.Connect)
            {
                ESBActivity = Activity.Done;
                SetTimers(intervalTimer, timeoutTimer);
                packet.Retries++;

                if (packet.Retries >= _maxConnectRetries)
                {
                    packet.Status = TorviTra.PacketHeader.PacketStatus.RxNoConnection;
                }

                handler.UpdateRecord();
            }
            else if (ESBActivity == Activity.Command)
            {
                // One counter is used for both phases. Three timeouts in a row end the exchange,
                // and any reply resets the count.
                _progressRetries++;
                if (_progressRetries >= _maxCommandRetries)
                {
                    ESBActivity = Activity.Done;
                    packet.Status = TorviTra.PacketHeader.PacketStatus.RxNoCmdResponse;
                }
                SetTimers(intervalTimer, timeoutTimer);
                handler.UpdateRecord();
            }
            else if (ESBActivity == Activity.Progress)
            {
                _progressRetries++;
                if (_progressRetries >= _maxCommandRetries)
                {
                    ESBActivity = Activity.Done;
                    packet.Status = TorviTra.PacketHeader.PacketStatus.RxNoProgressResponse;
                }
                SetTimers(intervalTimer, timeoutTimer);
                handler.UpdateRecord();
            }
            else if (ESBActivity == Activity.Done)
            {
                throw new Exception("ESBActivity is Done in TimeoutTimerTick.");
            }
        }
    }
}
