/*
 * Turns a ToolOperation row's instruction and Additional text into display strings, adding two
 * stateless static helpers to the rows PacketDict reads. InstructionString is a fixed lookup.
 * AdditionalString hands the text to a ToolOpData subclass chosen by the instruction and falls
 * back to the raw text whenever that is not possible.
 */
using System;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// The interface's rows of the ToolOperation table, and their texts for the grid.
    /// </summary>
    class ToolOpDict : PacketDict<PacketToolOp>
    {
        /// <summary>
        /// Each named instruction maps to a fixed label. Any other value shows as enum ToString
        /// gives it: its name, or its number when the value is undefined.
        /// </summary>
        internal static string InstructionString(PacketToolOp.Instructions instruction)
        {
            switch (instruction)
            {
                case PacketToolOp.Instructions.CalibrateInterface:
                    return "Calibrate interface";
                case PacketToolOp.Instructions.WriteValue:
                    return "Write value";
                case PacketToolOp.Instructions.ReadValue:
                    return "Read value";
                case PacketToolOp.Instructions.ReplaceCartridge:
                    return "Replace cartridge";
                case PacketToolOp.Instructions.ManualDrive:
                    return "Manual drive";
                case PacketToolOp.Instructions.MemoryDump:
                    return "Memory dump";
                case PacketToolOp.Instructions.DataCapture:
                    return "Data capture";
                case PacketToolOp.Instructions.UpdVersion:
                    return "Update version";
                case PacketToolOp.Instructions.CartridgeIDs:
                    return "Get cartridge IDs";
                case PacketToolOp.Instructions.CartridgeRecords:
                    return "Get cartridge records";
                case PacketToolOp.Instructions.ToolConfiguration:
                    return "Get tool configuration";
                case PacketToolOp.Instructions.ReadCartridgeADCs:
                    return "Get cartridge ADCs";
                case PacketToolOp.Instructions.ToolParameters:
                    return "Get tool parameters";
                default:
                    return instruction.ToString();
            }
        }

        /// <summary>
        /// The Additional text as the instruction's own class describes it; the text itself where
        /// it is empty, no class reads that instruction or the text does not parse.
        /// </summary>
        internal static string AdditionalString(string additional, PacketToolOp.Instructions instruction)
        {
            ToolOpData data;
            // additional must not be null, because Length is read outside the try and a null
            // throws to the caller. An empty text returns before any parser object is made.
            if (additional.Length == 0)
            {
                return additional;
            }
            // Only these four instructions have a class that parses their text. Every other
            // instruction, ReadValue for example, gets its text back unchanged.
            switch (instruction)
            {
                case PacketToolOp.Instructions.ReplaceCartridge:
                    data = new ToolOpReplaceCartridge();
                    break;
                case PacketToolOp.Instructions.CartridgeRecords:
                    data = new ToolOpCartridgeRecords();
                    break;
                case PacketToolOp.Instructions.ToolConfiguration:
                    data = new ToolOpToolConfiguration();
                    break;
                case PacketToolOp.Instructions.ToolParameters:
                    data = new ToolOpToolParameters();
                    break;
                default:
                    return additional;
            }
            // Any exception from Parse or Description is caught and the stored text returned, so a
            // text that does not parse still shows as it is stored.
            try
            {
                data.Parse(additional);
                return data.Description();
            }
            catch (Exception)
            {
                return additional;
            }
        }
    }
}
