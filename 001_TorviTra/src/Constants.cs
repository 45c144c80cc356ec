namespace TorviTra
{
    public sealed class Constants {
        /// <summary>
        /// Gets the packet size associated with an OPCode
        /// </summary>
        /// <param name="opCode">The OPCode to look up</param>
        public static int PacketSize(Constants.OpCode opCode) {
            // Codes that are not listed, such as ACT_CALTABLE or the later ERR codes, fall through
            // to size 0, the same as codes that are defined with no payload.
            int size = 0;
            switch(opCode) {
                case Constants.OpCode.ACT_NOOP:
                    size = 0;
                    break;
                case Constants.OpCode.ACT_WAKEUP:
                case Constants.OpCode.ACT_GETSTATUS:
                case Constants.OpCode.ACT_ADJUST:
                case Constants.OpCode.ACT_TOOLCHECK:
                case Constants.OpCode.ACT_SHUTDOWN:
                case Constants.OpCode.ACT_RESUME:
                case Constants.OpCode.ACT_WRITEVALUE:
                case Constants.OpCode.ACT_MEMORYDUMP:
                case Constants.OpCode.ACT_UPDVERSION:
                    size = 8;
                    break;
                case Constants.OpCode.ACT_MOREDUMP:
                    size = 24;
                    break;
                case Constants.OpCode.STA_PENDING:
                    size = 8;
                    break;
                case Constants.OpCode.STA_COMPLETE:
                    // STA_COMPLETE, ERR_UNITS and ERR_BATADJUST carry the larger 25-byte packet;
                    // the other reply codes carry 8 bytes.
                    size = 25;
                    break;
                case Constants.OpCode.ERR_UNITS:
                case Constants.OpCode.ERR_BATADJUST:
                    size = 25;
                    break;
                case Constants.OpCode.ERR_LOWBAT_OFF:
                case Constants.OpCode.ERR_CALTABLE:
                case Constants.OpCode.ERR_MEMORY:
                case Constants.OpCode.ERR_MOTORDRIVE:
                case Constants.OpCode.ERR_BATMAN:
                    size = 8;
                    break;
                case Constants.OpCode.ERR_NO_COMMAND_ACK:
                case Constants.OpCode.ERR_TOOL_NOT_FOUND:
                case Constants.OpCode.ERR_NO_STATUS_ACK:
                    size = 0;
                    break;
            }
            return size;
        }

        /// <summary>
        /// OPCode preceeds every packet sent from the PC
        /// </summary>
        public enum OpCode: byte {
            ACT_NOOP = 0x00,        // No operation,   None
            ACT_WAKEUP = 0x01,      // WakeUP Signal,  None
            ACT_GETSTATUS = 0x02,   // Get Status,     None
            ACT_ADJUST = 0x03,      // Adjust,         None
            ACT_TOOLCHECK = 0x04,   // Tool Check,     None
            ACT_SHUTDOWN = 0x05,    // Shut Down,      None
            ACT_CALTABLE = 0x06,    // Calibration Table request, Packet part 1
            ACT_MORETABLE = 0x07,   // Calibration Table request, Packet part 2
            ACT_RESUME = 0x08,      // Resume current operation, None
            ACT_WRITEVALUE = 0x09,  // Write ESB via tool,      Packet part 2
            ACT_READVALUE = 0x0A,   // Read ESB via tool,       Packet part 1
            ACT_MOTORDRIVE = 0x0B,  // WriteMotorDriveValue,    Packet part 2
            ACT_MEMORYDUMP = 0x0C,  // Memory Dump used           Packet part 1
            ACT_MOREDUMP = 0x0D,    // Memory Dump used           Packet part 2
            ACT_UPDVERSION = 0x0E,  // Update Version formation   after complete
            ACT_CARTRIDGE_IDS = 0x0F, // Read cartridge IDs
            ACT_CARTRIDGE_RECORDS = 0x10, // Read cartridge records
            ACT_TOOL_CONFIGURATION = 0x11, // Read tool configuration
            ACT_READ_ADC = 0x12, // Read ADC value
            ACT_READ_CART_ADCS = 0x13, // Read calibration ADC values
            ACT_TOOL_PARAMETERS = 0x14, // Read Tool Parameters

            /// <summary>
            /// The simulated actions run from 0x4B to 0x4F, below the status codes that start at
            /// 0x50.
            /// </summary>
            ACT_UNKNOWNCODE = 0x4A, // UNKNOWN OPTION CODE,    None
            ACT_SIMADJUST = 0x4B,   //Simulated actions
            ACT_SIMTOOLCHK = 0x4C,
            ACT_SIMLOSTCOMMS = 0x4D,
            ACT_SIMBATADJUST = 0x4E,
            ACT_SIMLOBATOFF = 0x4F,


            STA_PENDING = 0x50,     // Might be working, Packet part 1
            STA_COMPLETE = 0x51,    // Done Packet part 2,     None

            ERR_UNITS = 0xC8, // Still working 200 Indicates tool is not in DMM, Packet part 2
            ERR_BATADJUST = 0xC9, // Still working 201           Packet part 2
            ERR_LOWBAT_OFF = 0xCA, // LowBat 202                  None
            ERR_NO_COMMAND_ACK = 0xCB, // Command acknowledge error 203
            ERR_TOOL_NOT_FOUND = 0xCC, // Command acknowledge error 204
            ERR_CALTABLE = 0xCD, // Calibration table request 205 Packet part 2
            ERR_MEMORY = 0xCE, // Memory Dump or Write Value 206   Packet part 2
            ERR_MOTORDRIVE = 0xCF, // Write Motor Drive Value   207   Packet part 2
            ERR_BATMAN = 0xD0, // Battery management error  208   Packet part 2
            ERR_NO_STATUS_ACK = 0xD1, // Get Status acknowledge error 209
            /// <summary>
            /// Members without an explicit value count up from ERR_NO_STATUS_ACK, 0xD1 (209). This
            /// one is 210 and ERR_NO_SUCH_CARTRIDGE is 231, so inserting a member here shifts every
            /// later code.
            /// </summary>
            ERR_NO_CMD_ACK_TL_CHK, // 210
            ERR_NO_STAT_ACK_TL_CHK, // 211
            ERR_NO_CMD_ACK_SHUTDN, // 212
            ERR_NO_STAT_ACK_SHUTDN, // 213
            ERR_NO_CMD_ACK_CALTBL, // 214
            ERR_NO_STAT_ACK_CALTBL, // 215
            ERR_NO_CMD_ACK_ADJUST, // 216
            ERR_NO_STAT_ACK_ADJUST, // 217
            ERR_NO_TOOLID_RECORD, // 218
            ERR_QUAVIRA_GENERIC, // 219
            ERR_TOOLSTATS, // 220

            ERR_WAKEUP_BUSY, // 221
            ERR_WAKEUP_NOACK, // 222
            ERR_COMMAND_BUSY, // 223
            ERR_CANCELLED, // 224
            ERR_MOVE_CLOSER, // 225
            ERR_CARTIDS, // 226
            ERR_SD_CARD, // 227
            ERR_COMPLETING_COMMAND, // 228
            ERR_UNKNOWN_COMMAND, // 229
            ERR_UNKNOWN_ESB_VERSION, // 230
            ERR_NO_SUCH_CARTRIDGE, // 231

            /// <summary>
            /// Radio-2 protocol codes, in the free range below ACT_UNKNOWNCODE: a tool's reply code
            /// is stored as BarStatus, where 200 and above read as errors.
            /// </summary>
            NOTUSED = 0x15,
            READ_VALUE,
            WRITE_VALUE,
            CART_CALIBRATION,
            MANUAL_DRIVE,
            ACCELEROMETER,
            READ_CARTRIDGE_IDS,
            READ_CARTRIDGE_RECORDS,
            WRITE_TOOL_CONFIG,
            READ_CART_ADCS,
            CALC_EXIT,
            READ_TOOL_CONFIG,
            TOOL_STATUS,
            PacketToolLightDimming,
            PacketToolLightOff,
            PacketToolBatteryRemoved, // 0x24

            CFT_SUCCESS, // 0x25, display only
            CMD_CFT_SUCCESS,
            KEYPRESS_SUCCESS,
            CMD_KEYPRESS_SUCCESS,
            TOOL_SUCCESS,
            CMD_TOOL_SUCCESS,
            COMP_SUCCESS,
            CMD_COMP_SUCCESS, // 0x2C

            /// <summary>
            /// The status codes by number, as the user interface shows them.
            /// </summary>
            s200 = ERR_UNITS,
            s201 = ERR_BATADJUST,
            s202 = ERR_LOWBAT_OFF,
            s204 = ERR_TOOL_NOT_FOUND,
            s210 = ERR_NO_CMD_ACK_TL_CHK,
            s211 = ERR_NO_STAT_ACK_TL_CHK,
            s212 = ERR_NO_CMD_ACK_SHUTDN,
            s213 = ERR_NO_STAT_ACK_SHUTDN,
            s214 = ERR_NO_CMD_ACK_CALTBL,
            s215 = ERR_NO_STAT_ACK_CALTBL,
            s216 = ERR_NO_CMD_ACK_ADJUST,
            s217 = ERR_NO_STAT_ACK_ADJUST,
            s223 = ERR_COMMAND_BUSY,
            s229 = ERR_UNKNOWN_COMMAND,
            s230 = ERR_UNKNOWN_ESB_VERSION,
            s231 = ERR_NO_SUCH_CARTRIDGE,
        }

        /// <summary>
        /// Packet identifiers
        /// </summary>
        public enum PackID: byte {
            PID_BRIVONIA = 0x02,
            PID_SMARTBORE = 0x05,
            PID_AE_WAKEUP = 0x07,
        }

        /// <summary>
        /// UnitStatus results and error codes in UnitStatus of STA_COMPLETE
        /// </summary>
        public enum UnitStatus: byte {
            /// <summary>
            /// 0x00 means there is no cartridge. All result codes set the high bit, 0x80 and above.
            /// </summary>
            UNT_NO_CART = 0x00,     // No cartridge

            UNT_OK = 0x80,          // Pass/Fail adjust, Reading is between low and high pos

            UNT_ADJUSTOK = 0x81,    // Adjust OK, In range, Completed adjust

            // Pass/Fail adjust, Reading is above high pos
            UNT_HIGHPOS = 0x82,
            // Pass/Fail adjust, Reading is below low pos
            UNT_LOWPOS = 0x83,

            // Max Value Reached, cannot reach Low Pos
            UNT_TARGET_TOO_LOW = 0x84,
            // Pass/Fail adjust, Max Value Reached, cannot reach High Pos
            UNT_TARGET_TOO_HIGH = 0x85,

            // End: Sensor at LIMIT
            UNT_SENSORHIGH = 0x86,
            // End: Sensor at LIMIT
            UNT_SENSORLOW = 0x87,
            // End: Sensor or Motor Losing Sync
            UNT_SENORMOT = 0x88,
            // manual move
            UNT_PARTADJ = 0x89,
            // End: Combined test of high load and sensor at LIMIT
            UNT_CURRENT_HIGH = 0x8A,

            UNT_SENSOR_JUMP = 0x8B,

            // Radio-2 tool states that carry no battery or cartridge data
            AESEARCH_MAX_CURRENT = 0x8C,
            COMMS_MACERROR = 0x8D,
            SYSTEM_ASLEEP = 0x8E,
        }
    }
}
