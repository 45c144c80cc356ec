using System;
using System.Threading;
using TorviTra; 

namespace RenteVia
{
    /// <summary>
    /// Exchange that pushes a tool adjustment. When the progress phase ends well, it also writes a
    /// new tool status record.
    /// </summary>
    class ESBHandlerAdjustment : ESBHandler
    {
        public ESBHandlerAdjustment(Radio2AdjustmentHandler adjustment)
        { 
            Data = new ESBPacketAdjustment(adjustment);
        }

        internal override string GetDescription()
        {
            var data = (ESBPacketAdjustment)Data;

            var adjustments = data.ToolAdjustment.PacketAdjustment().Adjustments();
            var adjustmentsString = "";
            // Each adjustment is followed by "; ", including the last one, so for example "[a; b;
            // ]".
            foreach (var adjustment in adjustments) adjustmentsString += string.Format("{0}; ", adjustment);
            return string.Format("Compensation: Tool {0}: [{1}]", data.ToolAdjustment.PacketAdjustment().ToolId,
                adjustmentsString);
        }

        internal override void HandleReceivedData(byte[] dataBuffer, Timer intervalTimer, Timer timeoutTimer)
        { 
            var packet = ((ESBPacketAdjustment) Data).ToolAdjustment.PacketAdjustment();

            // The timeout is cancelled before any state check, so any buffer received, even one
            // that ends the exchange, stops the pending retry.
            CancelTimeout(timeoutTimer);

            if (IsForeignWakeupPacket(dataBuffer))
            {
                ESBActivity = Activity.Done;
                SetTimers(intervalTimer, timeoutTimer);
                return;
            }
            
            // The timestamp is set on every reply received, and the records written later carry
            // it.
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
                    // The command is sent on the next interval tick, 250 ms after this.
                    ESBActivity = Activity.Command;
                }
                else
                {
                    //This ack wasn't relevant so reset and move on.
                    ESBActivity = Activity.Done;
                }

                SetTimers(intervalTimer, timeoutTimer);
            }
            else if (ESBActivity == Activity.Command)
            {
                //Received a packet in response to the command.  Reset the progress
                //packet count, and check the packet to see if it was a CMDACK.
                _progressRetries = 0;

                // RxCmdOk is set before the ack is checked. If the reply is neither kind of ack,
                // the exchange ends with this status but no record is written in this branch.
                packet.Status = TorviTra.PacketHeader.PacketStatus.RxCmdOk;

                //The remote node sends 3 bytes as a response to a progress packet
                //The last byte is value 3, which is Activity == Progress
                //The value for Activity is saved on the ESBPacket, since the ESBParent class
                //that does the original analysis of the packet is based on 1 byte, we cannot
                //incorporate this detection there as the following byte is the LSB of packet version.

                var handleAsProgress = false;

                // A progress reply in this phase means the command was taken even without a
                // CMDACK.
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

                //This is some indication that we've received at least one progress
                //packet and that the tool is progressing.  We'll update the DB
                //to indicate this, in case we lose comms partway through the 
                //progress phase.

                InsertOrUpdateRecord();

                // The tool sends Done as the incoming activity to end the progress phase. The op
                // code tells which kind of failure it was, and any other code counts as success.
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
                    else if (Data.IncomingOpCode == TorviTra.Constants.OpCode.PacketToolBatteryRemoved)
                    {
                        packet.Status = TorviTra.PacketHeader.PacketStatus.RxBatteryRemoved;
                    }
                    else
                    {
                        packet.Status = TorviTra.PacketHeader.PacketStatus.RxProgressOk;
                    }
                    
                    // A second write so that the final status is stored. The write just above
                    // stored the in-progress state.
                    InsertOrUpdateRecord();
                    ESBActivity = Activity.Done;

                    if (packet.Status == TorviTra.PacketHeader.PacketStatus.RxProgressOk)
                    {
                        //We also need to update the tool status table
                        var toolPacket = new PacketToolStatus();
                        var tool = new Radio2ToolStatusHandler(toolPacket);
                        var toolData = new ESBPacketToolStatus(tool);
                        // The same buffer is read again, this time as a tool status packet.
                        toolData.FromPacket(dataBuffer);

                        // The tool status is linked to the adjustment through the adjustment's
                        // hash code.
                        toolPacket.AdjustmentHashCode = packet.DataHashCode;
                        toolPacket.Status = TorviTra.PacketHeader.PacketStatus.RxProgressOk;
                        toolPacket.Timestamp = packet.Timestamp;
                        toolPacket.QUAVIRASerialNo = packet.QUAVIRASerialNo;
                        toolPacket.ToolId = packet.ToolId;

                        // A hash of zero is treated as unset, so one is made from serial, tool id
                        // and both 32-bit halves of the timestamp ticks. For example, ticks
                        // 0x0000000500000003 give 3 ^ 5.
                        if (toolPacket.DataHashCode == 0)
                        {
                            toolPacket.DataHashCode = toolPacket.QUAVIRASerialNo ^ toolPacket.ToolId ^ (int)toolPacket.Timestamp ^ (int)(toolPacket.Timestamp >> 32);
                        }

                        tool.InsertRecord();
                    }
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
            //We attempt to insert the adjustment into the database so that it can be
            //picked up by the command scheduler.  At this point we're confident the database
            //exists.

            try
            {
                ((ESBPacketAdjustment) Data).ToolAdjustment.UpdateRecord(); 
            }
            catch (NullReferenceException)
            {
                throw;
            }
 
            return RecordAction.Update;
        }

        /// <summary>
        /// The timestamp is set and the record is written on every timeout, so the database shows
        /// each retry.
        /// </summary>
        internal override void TimeoutTimerTick(Timer intervalTimer, Timer timeoutTimer)
        {
            var ah = ((ESBPacketAdjustment) Data).ToolAdjustment;
            var packet = ah.PacketAdjustment();
            packet.Timestamp = DateTime.UtcNow.Ticks;

            if (ESBActivity == Activity.Startup)
            {
                throw new Exception("ESBActivity is Startup in TimeoutTimerTick.");
            }

            if (ESBActivity == Activity.Connect)
            {
                // A connect timeout always ends this exchange. packet.Retries lives on the stored
                // packet, so it counts across exchanges, and only the third attempt gives
                // RxNoConnection.
                ESBActivity = Activity.Done;
                SetTimers(intervalTimer, timeoutTimer);
                packet.Retries++;

                if (packet.Retries >= _maxConnectRetries)
                {
                    packet.Status = TorviTra.PacketHeader.PacketStatus.RxNoConnection;
                }

                ah.UpdateRecord();
            }
            else if (ESBActivity == Activity.Command)
            {
                // One counter is shared by the Command and Progress phases. A reply resets it, so
                // the limit counts misses in a row.
                _progressRetries++;
                if (_progressRetries >= _maxCommandRetries)
                {
                    ESBActivity = Activity.Done;
                    packet.Status = TorviTra.PacketHeader.PacketStatus.RxNoCmdResponse;
                }
                // While retries remain, the activity stays the same and SetTimers arms the
                // interval timer again to resend.
                SetTimers(intervalTimer, timeoutTimer);
                ah.UpdateRecord();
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
                ah.UpdateRecord();
            }
            else if (ESBActivity == Activity.Done)
            {
                throw new Exception("ESBActivity is Done in TimeoutTimerTick.");
            }
        }
    }
}
