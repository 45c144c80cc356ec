/*
 * Translates a tool operation's Additional text to and from the binary payload carried in radio
 * frames. AdditionalToArray parses the text with the text-side class for the instruction, copies
 * its fields into the matching ToolOpData class and serialises that. AdditionalFromArray runs the
 * reverse: it deserialises reply bytes into a ToolOpData object, copies the fields into a
 * text-side object and returns its ToString. Both methods switch on toolOp.Instruction, so the
 * instruction must be set before the call. Neither method writes to toolOp.
 */
using TorviTra;
using System;

namespace RenteVia
{
    public static class ExtensionsToolOp
    {
        public static byte[] AdditionalToArray(this PacketToolOp toolOp)
        {
            byte[] result = null;
        
            switch(toolOp.Instruction)
            {
                case PacketToolOp.Instructions.ManualDrive:
                    // The text form keeps direction in the sign of Duration, while the wire form
                    // splits it into a sign byte and a magnitude. Duration -30 gives Direction -1
                    // and Duration 30, and 0 gives Direction 0. The byte cast keeps the magnitude
                    // whole only up to 255.
                    var mandrive = new ToolOpManualDrive();
                    mandrive.Parse(toolOp.Additional);

                    var mda = new ToolOpDataManualDrive();
                    mda.Direction = (sbyte)Math.Sign(mandrive.Duration);
                    mda.Duration = (byte)Math.Abs(mandrive.Duration);
                    mda.Pocket = mandrive.Unit;
                    result = mda.ToArray();

                    break;
            
                case PacketToolOp.Instructions.ReadValue:
                    var readValue = new ToolOpReadValue();
                    // ToolOpReadValue parses the request text; only its address, type and value
                    // reach the wire.
                    readValue.Parse(toolOp.Additional);
     
                    var rv = new ToolOpDataReadValue();
                    rv.Address = readValue.Address;
                    // Enum values are converted by number, so the type enums of ToolOpReadValue
                    // and ToolOpDataReadValue must keep the same numeric codes.
                    rv.DataType = (ToolOpDataReadValue.Types)readValue.DataType;
                    rv.Value = (int)readValue.Value;
                    result = rv.ToArray();

                    break;
                
                case PacketToolOp.Instructions.WriteValue:
                    var writeValue = new ToolOpWriteValue();
                    writeValue.Parse(toolOp.Additional);
                
                    var wv = new ToolOpDataWriteValue();
                    wv.Address = writeValue.Address;
                    wv.Value = (int)writeValue.Value;
                    // The enum is mapped by number, as in the ReadValue case, but here it goes
                    // into ValueType.
                    wv.ValueType = (ToolOpDataWriteValue.Types)writeValue.DataType;
                    result = wv.ToArray();

                    break;
            
                case PacketToolOp.Instructions.CartridgeCalibration:
                    // Calibration text is parsed straight into the wire-side class, with no
                    // text-side object in between.
                    var dataCartCal = new ToolOpDataCartridgeCalibration();
                    dataCartCal.Parse(toolOp.Additional);
                    result = dataCartCal.ToArray();

                    break;
                
                case PacketToolOp.Instructions.CartridgeIDs:
                    var readCartIDs = new ToolOpCartridgeIDs();
                    readCartIDs.Parse(toolOp.Additional);
                
                    var rcids = new ToolOpDataCartridgeIDs();
                    // The ids go into a new array of the same length, so the payload does not
                    // share the parsed object's array.
                    rcids.CartridgeIDs = new ushort[readCartIDs.CartridgeID.Length];
                    Array.Copy(readCartIDs.CartridgeID, rcids.CartridgeIDs, rcids.CartridgeIDs.Length);
                    result = rcids.ToArray();
            
                    break;
                
                case PacketToolOp.Instructions.CartridgeRecords:
                    var readCartRecords = new ToolOpCartridgeRecords();
                    readCartRecords.Parse(toolOp.Additional);

                    var rcrecords = new ToolOpDataCartridgeRecords();
                    rcrecords.AdjustmentsStarted = readCartRecords.NumAdjustmentProceduresStartedOnTool;
                    // One wire record is built per parsed record and filled field by field. Some
                    // fields are renamed: DateLastAdjustment becomes DateLastAdjusted,
                    // NumberOfAdjustmentsComplete becomes NumAdjustmentsComplete, and MicronsMoved
                    // becomes TotalMicrons.
                    rcrecords.CartridgeRecords = new ToolOpDataCartridgeRecords.CartridgeRecord[readCartRecords.CartridgeRecords.Length];

                    for (int i = 0; i < rcrecords.CartridgeRecords.Length; i++)
                    {
                        var tmp = new ToolOpDataCartridgeRecords.CartridgeRecord();
                        tmp.CartridgeId = readCartRecords.CartridgeRecords[i].CartridgeID;
                        tmp.DateFirstInstalled = readCartRecords.CartridgeRecords[i].DateFirstInstalled;
                        tmp.DateLastAdjusted = readCartRecords.CartridgeRecords[i].DateLastAdjustment;
                        tmp.MaxCurrent = readCartRecords.CartridgeRecords[i].MaxCurrent;
                        tmp.NumAdjustmentsComplete = readCartRecords.CartridgeRecords[i].NumberOfAdjustmentsComplete;
                        tmp.NumAdjustmentsPartial = readCartRecords.CartridgeRecords[i].NumberOfAdjustmentsPartial;
                        tmp.Order = readCartRecords.CartridgeRecords[i].Order;
                        tmp.TotalMicrons = readCartRecords.CartridgeRecords[i].MicronsMoved;
                        rcrecords.CartridgeRecords[i] = tmp;
                    }
                    result = rcrecords.ToArray();
            
                    break;
                
                case PacketToolOp.Instructions.WriteToolConfiguration:
                {
                    var writeToolConfig = new ToolOpToolConfiguration();
                    writeToolConfig.Parse(toolOp.Additional);

                    var wtc = new ToolOpDataToolConfig();
                    // Every field set here is read back in the WriteToolConfiguration case of
                    // AdditionalFromArray; the names differ only by the Pc, Secs and Seconds
                    // suffixes.
                    wtc.BatteryMinActivePc = writeToolConfig.Configuration.BatteryMinActive;
                    wtc.BatteryMinOnPc = writeToolConfig.Configuration.BatteryMinOn;
                    wtc.HardwareVersion = writeToolConfig.Configuration.HardwareVersion;
                    wtc.LedFlashIntervalAsleepSecs = writeToolConfig.Configuration.LedFlashIntervalAsleepSeconds;
                    wtc.NegAdjustMicronsOvershoot = writeToolConfig.Configuration.NegAdjustMicronsOvershoot;
                    wtc.RFChannel = writeToolConfig.Configuration.RFChannel;
                    wtc.NumCartridges = writeToolConfig.Configuration.NumCartridges;
                    wtc.PollingIntervalSecs = writeToolConfig.Configuration.PollingIntervalSeconds;
                    wtc.ProgressRxTimeoutSecs = writeToolConfig.Configuration.ProgressRxTimeoutSeconds;
                    wtc.ProgressUpdateFreqHz = writeToolConfig.Configuration.ProgressUpdateFreqHz;
                    wtc.SoftwareVersion = writeToolConfig.Configuration.SoftwareVersion;
                    wtc.ToolId = writeToolConfig.Configuration.ToolId;
                    wtc.WarmupSeconds = writeToolConfig.Configuration.WarmupSeconds;
                    result = wtc.ToArray();
                }
                break;
                
                case PacketToolOp.Instructions.ReadCartridgeADCs:
                {
                    var readCartADCs = new ToolOpCartridgeADCs();
                    readCartADCs.Parse(toolOp.Additional);
                    var rcadcs = new ToolOpDataReadCartridgeADCs();
                    // Exactly eight ADC values are copied. Array.Copy throws if either array holds
                    // fewer than eight.
                    Array.Copy(readCartADCs.ADC, rcadcs.ADC, 8);
                    result = rcadcs.ToArray();
                }
                break;
                
                case PacketToolOp.Instructions.ReturnToNormalMode:
                    // Return to normal mode carries no payload, so the frame ends at the opcode.
                    result = new byte[0];
                    break;
                
                case PacketToolOp.Instructions.ToolParameters:
                {
                    var readToolConfig = new ToolOpToolParameters();
                    readToolConfig.Parse(toolOp.Additional);

                    var tc = new ToolOpDataToolParameters();
                    // This is the configuration copy from the WriteToolConfiguration case, plus
                    // CurrentMaxDurationSecs, the adjustment count and the cartridge records.
                    tc.BatteryMinActivePc = readToolConfig.Parameters.BatteryMinActive;
                    tc.BatteryMinOnPc = readToolConfig.Parameters.BatteryMinOn;
                    tc.CurrentMaxDurationSecs = readToolConfig.Parameters.CurrentMaxDurationSeconds;
                    tc.HardwareVersion = readToolConfig.Parameters.HardwareVersion;
                    tc.LedFlashIntervalAsleepSecs = readToolConfig.Parameters.LedFlashIntervalAsleepSeconds;
                    tc.NegAdjustMicronsOvershoot = readToolConfig.Parameters.NegAdjustMicronsOvershoot;
                    tc.RFChannel = readToolConfig.Parameters.RFChannel;
                    tc.NumCartridges = readToolConfig.Parameters.NumCartridges;
                    tc.PollingIntervalSecs = readToolConfig.Parameters.PollingIntervalSeconds;
                    tc.ProgressRxTimeoutSecs = readToolConfig.Parameters.ProgressRxTimeoutSeconds;
                    tc.ProgressUpdateFreqHz = readToolConfig.Parameters.ProgressUpdateFreqHz;
                    tc.SoftwareVersion = readToolConfig.Parameters.SoftwareVersion;
                    tc.ToolId = readToolConfig.Parameters.ToolId;
                    tc.WarmupSeconds = readToolConfig.Parameters.WarmupSeconds;
                    tc.AdjustmentsStarted = readToolConfig.NumAdjustmentProceduresStartedOnTool;
                    tc.CartridgeRecords = new CartridgeRecord[readToolConfig.CartridgeRecords.Length];
                    // Records are copied into the standalone CartridgeRecord type, one per parsed
                    // record, in the same order.
                    for (int i = 0; i < tc.CartridgeRecords.Length; i++)
                    {
                        var tmp = new CartridgeRecord();
                        tmp.CartridgeId = readToolConfig.CartridgeRecords[i].CartridgeID;
                        tmp.DateFirstInstalled = readToolConfig.CartridgeRecords[i].DateFirstInstalled;
                        tmp.DateLastAdjusted = readToolConfig.CartridgeRecords[i].DateLastAdjustment;
                        // The parameter record's MeanCurrent travels in the wire record's
                        // MaxCurrent field; AdditionalFromArray maps it back to MeanCurrent.
                        tmp.MaxCurrent = readToolConfig.CartridgeRecords[i].MeanCurrent;
                        tmp.NumAdjustmentsComplete = readToolConfig.CartridgeRecords[i].NumberOfAdjustmentsComplete;
                        tmp.Order = readToolConfig.CartridgeRecords[i].Order;
                        tmp.TotalMicrons = readToolConfig.CartridgeRecords[i].MicronsMoved;
                        tc.CartridgeRecords[i] = tmp;
                    }

                    result = tc.ToArray();
                }
                break;
                
                // An instruction with no payload encoding throws instead of returning a result.
                default:
                    result = new byte[0];
                    throw new NotImplementedException();
            }
            
            return result;
        }
        
        public static string AdditionalFromArray(this PacketToolOp toolOp, byte[] array)
        {
            // Instructions whose replies carry no data return this empty string.
            string result = "";
            
            switch(toolOp.Instruction)
            {
                case PacketToolOp.Instructions.ReadValue:
                {
                    var rva = new ToolOpDataReadValue();
                    // FromArray decodes the reply bytes, and the type enum is then converted by
                    // its number.
                    rva.FromArray(array);
                    
                    var readValue = new ToolOpReadValue();
                    readValue.Address = rva.Address;
                    readValue.DataType = (ToolOpReadValue.Type)rva.DataType;
                    readValue.Value = rva.Value;
                    result = readValue.ToString();
                }
                break;
                
                case PacketToolOp.Instructions.CartridgeIDs:
                {
                    var rcida = new ToolOpDataCartridgeIDs();
                    rcida.FromArray(array);
                    
                    // The ids are copied into the array the new ToolOpCartridgeIDs already
                    // exposes, so they must fit in it. Otherwise Array.Copy throws, and
                    // ESBPacketToolOp.FromPacket reports false.
                    var readCartIDs = new ToolOpCartridgeIDs();
                    // The reply carries its own count of ids.
                    Array.Copy(rcida.CartridgeIDs, readCartIDs.CartridgeID, rcida.CartridgeIDs.Length);
                    result = readCartIDs.ToString();
                }
                break;
                
                case PacketToolOp.Instructions.CartridgeRecords:
                {
                    var rcra = new ToolOpDataCartridgeRecords();
                    rcra.FromArray(array);
                    var readCartRecords = new ToolOpCartridgeRecords();
                    readCartRecords.NumAdjustmentProceduresStartedOnTool = rcra.AdjustmentsStarted;

                    // The loop runs over the records the reply carries.
                    for (int i = 0; i < rcra.CartridgeRecords.Length; i++)
                    {
                        // Records are written into the slots readCartRecords already holds,
                        // indexed by position, so a reply with more records than slots throws.
                        readCartRecords.CartridgeRecords[i].CartridgeID = rcra.CartridgeRecords[i].CartridgeId;
                        readCartRecords.CartridgeRecords[i].DateFirstInstalled = rcra.CartridgeRecords[i].DateFirstInstalled;
                        readCartRecords.CartridgeRecords[i].DateLastAdjustment = rcra.CartridgeRecords[i].DateLastAdjusted;
                        readCartRecords.CartridgeRecords[i].MaxCurrent = rcra.CartridgeRecords[i].MaxCurrent;
                        readCartRecords.CartridgeRecords[i].MicronsMoved = rcra.CartridgeRecords[i].TotalMicrons;
                        readCartRecords.CartridgeRecords[i].NumberOfAdjustmentsComplete = rcra.CartridgeRecords[i].NumAdjustmentsComplete;
                        readCartRecords.CartridgeRecords[i].NumberOfAdjustmentsPartial = rcra.CartridgeRecords[i].NumAdjustmentsPartial;
                        // No decoded field feeds the calibration count, so it is set to 0.
                        readCartRecords.CartridgeRecords[i].NumberOfCalibrations = 0;
                        readCartRecords.CartridgeRecords[i].Order = rcra.CartridgeRecords[i].Order;
                    }
                    result = readCartRecords.ToString();
                }
                break;
                
                case PacketToolOp.Instructions.WriteToolConfiguration:
                {
                    var wtca = new ToolOpDataToolConfig();
                    wtca.FromArray(array);
                    
                    var writeToolConfig = new ToolOpToolConfiguration();
                    // Mirrors the configuration copy in AdditionalToArray field for field, back
                    // onto the text-side configuration.
                    writeToolConfig.Configuration.BatteryMinActive = wtca.BatteryMinActivePc;
                    writeToolConfig.Configuration.BatteryMinOn = wtca.BatteryMinOnPc;
                    writeToolConfig.Configuration.HardwareVersion = wtca.HardwareVersion;
                    writeToolConfig.Configuration.LedFlashIntervalAsleepSeconds = wtca.LedFlashIntervalAsleepSecs;
                    writeToolConfig.Configuration.NegAdjustMicronsOvershoot = wtca.NegAdjustMicronsOvershoot;
                    writeToolConfig.Configuration.RFChannel = wtca.RFChannel;
                    writeToolConfig.Configuration.NumCartridges = wtca.NumCartridges;
                    writeToolConfig.Configuration.PollingIntervalSeconds = wtca.PollingIntervalSecs;
                    writeToolConfig.Configuration.ProgressRxTimeoutSeconds = wtca.ProgressRxTimeoutSecs;
                    writeToolConfig.Configuration.ProgressUpdateFreqHz = wtca.ProgressUpdateFreqHz;
                    writeToolConfig.Configuration.SoftwareVersion = wtca.SoftwareVersion;
                    writeToolConfig.Configuration.ToolId = wtca.ToolId;
                    writeToolConfig.Configuration.WarmupSeconds = wtca.WarmupSeconds;
                    
                    result = writeToolConfig.ToString();
                }
                break;
                
                case PacketToolOp.Instructions.ReadCartridgeADCs:
                {
                    var rcadca = new ToolOpDataReadCartridgeADCs();
                    rcadca.FromArray(array);
                    
                    var readCartADCs = new ToolOpCartridgeADCs();
                    // Uses the same fixed count of eight as the encoding side.
                    Array.Copy(rcadca.ADC, readCartADCs.ADC, 8);
                    result = readCartADCs.ToString();
                }
                break;
                
                case PacketToolOp.Instructions.ToolParameters:
                {
                    var tca = new ToolOpDataToolParameters();
                    tca.FromArray(array);
                    
                    // This is the WriteToolConfiguration copy, plus CurrentMaxDurationSeconds and
                    // the adjustment count; records follow by index after it.
                    var readToolConfig = new ToolOpToolParameters();
                    readToolConfig.Parameters.BatteryMinActive = tca.BatteryMinActivePc;
                    readToolConfig.Parameters.BatteryMinOn = tca.BatteryMinOnPc;
                    readToolConfig.Parameters.CurrentMaxDurationSeconds = tca.CurrentMaxDurationSecs;
                    readToolConfig.Parameters.HardwareVersion = tca.HardwareVersion;
                    readToolConfig.Parameters.LedFlashIntervalAsleepSeconds = tca.LedFlashIntervalAsleepSecs;
                    readToolConfig.Parameters.NegAdjustMicronsOvershoot = tca.NegAdjustMicronsOvershoot;
                    readToolConfig.Parameters.RFChannel = tca.RFChannel;
                    readToolConfig.Parameters.NumCartridges = tca.NumCartridges;
                    readToolConfig.Parameters.PollingIntervalSeconds = tca.PollingIntervalSecs;
                    readToolConfig.Parameters.ProgressRxTimeoutSeconds = tca.ProgressRxTimeoutSecs;
                    readToolConfig.Parameters.ProgressUpdateFreqHz = tca.ProgressUpdateFreqHz;
                    readToolConfig.Parameters.SoftwareVersion = tca.SoftwareVersion;
                    readToolConfig.Parameters.ToolId = tca.ToolId;
                    readToolConfig.Parameters.WarmupSeconds = tca.WarmupSeconds;
                    readToolConfig.NumAdjustmentProceduresStartedOnTool = tca.AdjustmentsStarted;

                    // As with cartridge records, the loop runs over the records the reply carries.
                    for (int i = 0; i < tca.CartridgeRecords.Length; i++)
                    {
                        readToolConfig.CartridgeRecords[i].CartridgeID = tca.CartridgeRecords[i].CartridgeId;
                        readToolConfig.CartridgeRecords[i].DateFirstInstalled = tca.CartridgeRecords[i].DateFirstInstalled;
                        readToolConfig.CartridgeRecords[i].DateLastAdjustment = tca.CartridgeRecords[i].DateLastAdjusted;
                        // MaxCurrent from the wire goes back to MeanCurrent, undoing the mapping
                        // in AdditionalToArray.
                        readToolConfig.CartridgeRecords[i].MeanCurrent = tca.CartridgeRecords[i].MaxCurrent;
                        readToolConfig.CartridgeRecords[i].MicronsMoved = tca.CartridgeRecords[i].TotalMicrons;
                        readToolConfig.CartridgeRecords[i].NumberOfAdjustmentsComplete = tca.CartridgeRecords[i].NumAdjustmentsComplete;
                        readToolConfig.CartridgeRecords[i].Order = tca.CartridgeRecords[i].Order;
                    }
                    result = readToolConfig.ToString();
                }
                break;
                
                // Replies to these instructions are not decoded. The empty result still overwrites
                // Additional in ESBPacketToolOp.FromPacket.
                case PacketToolOp.Instructions.ReturnToNormalMode:
                case PacketToolOp.Instructions.WriteValue:
                case PacketToolOp.Instructions.CartridgeCalibration:
                case PacketToolOp.Instructions.ManualDrive:
                    break;
                
                default:
                    // An instruction with no case throws; ESBPacketToolOp.FromPacket catches it
                    // and returns false.
                    throw new NotImplementedException();
            }
            
            return result;
        }
        
    }
}
