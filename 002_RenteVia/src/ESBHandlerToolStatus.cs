using System;
using System.Threading;
using TorviTra; 

namespace RenteVia
{
    /// <summary>
    /// Exchange that checks a tool's state. Its progress replies update the same tool status
    /// record.
    /// </summary>
    class ESBHandlerToolStatus : ESBHandler
    {
        public ESBHandlerToolStatus(Radio2ToolStatusHandler toolStatus)
        {
            Data = new ESBPacketToolStatus(toolStatus);
        }

        internal override string GetDescription()
        {
            return string.Format("Tool check: Tool {0}", ((ESBPacketToolStatus)Data).ToolStatus.PacketToolStatus().ToolId);
        }

        internal override void HandleReceivedData(byte[] dataBuffer, Timer intervalTimer, Timer timeoutTimer)
        {
            var packet = ((ESBPacketToolStatus) Data).ToolStatus.PacketToolStatus();

            // Cancelled first, so even a foreign packet clears the pending timeout.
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


                var dataIsProgress = IsProgressAck(dataBuffer) || Data.FromPacket(dataBuffer);
                // This base FromPacket always returns true, so the throw depends on the subclass
                // override.
                if(!dataIsProgress)
                    throw new Exception("Incorrect data received in HandleReceivedData");

                //This is some indication that we've received at least one progress
                //packet and that the tool is progressing.  We'll update the DB
                //to indicate this, in case we lose comms partway through the 
                //progress phase.
                InsertOrUpdateRecord();

                // The tool signals the end with activity Done. Any op code other than the light
                // failures counts as success.
                if (Data.IncomingESBActivity == Activity.Done)
                {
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
                    // Written again so the final status is stored on top of the in-progress write
                    // above.
                    InsertOrUpdateRecord();
                    ESBActivity = Activity.Done;
                }
                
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
            //We attempt to update the adjustment in the database so that it can be
            //picked up by the command scheduler.  At this point we're confident the database
            //exists.

            try
            {
                ((ESBPacketToolStatus) Data).ToolStatus.UpdateRecord(); 
            }
            catch (NullReferenceException)
            {
                throw;
            }

            return RecordAction.Update;
        }

        internal override void TimeoutTimerTick(Timer intervalTimer, Timer timeoutTimer)
        {
            var handler = ((ESBPacketToolStatus)Data).ToolStatus;
            var packet = handler.PacketToolStatus();
            packet.Timestamp = DateTime.UtcNow.Ticks;

            if (ESBActivity == Activity.Startup)
            {
                throw new Exception("ESBActivity is Startup in TimeoutTimerTick.");
            }

            // Ends the exchange. Retries kept on the packet across attempts reach 3 before
            // RxNoConnection is set.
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
                // Shared by Command and Progress. Three timeouts in a row end the exchange with a
                // phase-specific status.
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
