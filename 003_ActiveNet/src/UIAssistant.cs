/*
 * Turns numeric status, source and operation codes into display text and colours, and fills a tool
 * filter combo box from the polled packet list. ForeColour and StatusString index two parallel
 * 27-entry tables, so one status value gives both a label and its colour. CollateToolIDs pulls the
 * distinct tools out of a MergedList, sorts them, and rebuilds the combo box under a lock.
 * ToolIdFromString and CheckToolId turn typed text back into a tool ID, checking it against
 * version-dependent ranges or a unique user name.
 */
using TorviTra;
using static TorviTra.Constants;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ActiveNet
{
    internal class UIAssistant
    {
        /// <summary>
        /// Holds 27 entries, in step with _statuses: the colour at index n goes with the label at
        /// index n.
        /// </summary>
        protected static Color[] _foreColours =
            {
                Color.Black,
                Color.MidnightBlue,
                Color.DarkGreen,

                Color.Red,
                Color.Red,
                Color.Purple,
                Color.Gray,
                Color.SaddleBrown,
                Color.Red,

                Color.Red,
                Color.Blue,
                Color.Red,

                Color.Red,
                Color.Red,
                Color.Red,

                Color.DarkGreen,
                Color.DarkGreen,
                Color.Red,
                Color.Red,

                Color.MidnightBlue,
                Color.DarkGreen,
                Color.Red,
                Color.Red,
                Color.Red,
                Color.Purple,
                Color.Red,
                Color.SaddleBrown
            };

        /// <summary>
        /// Valid indices run 0 to 26; StatusString does no bounds check, so any other index throws.
        /// </summary>
        protected static string[] _statuses =
            {
                "Queued", "Active", "Completed", "Command not confirmed", "Failed", "Tool not found", "Cancelled", "Status not confirmed", "Existing record", "Error storing record", "No record for tool ID", "Unknown command", "Unknown version", "No such cartridge", "Check cartridge (s404)",
                "Completed (client)", "Completed (server)", "Compensation failed", "Zero compensation too big",
                "Command confirmed", "Completed", "Failed (lights dimmed)", "Failed (lights off)", "Battery removed", "No connection", "Command not confirmed", "Status not confirmed"
            };

        /// <summary>
        /// Indexed directly by SourceString, so only 0 to 5 are valid.
        /// </summary>
        protected static string[] _sources =
            {
                "Unset", "ActiveNet", "CNC", "User", "WebUI", "Mobile"
            };

        protected static object _locked = new object();

        /// <summary>
        /// Codes 27 to 199, and negative codes, fall outside the table and throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static Color ForeColour(int i)
        {
            // Codes of 200 and above come from OpCode and are coloured by code; anything lower
            // indexes _foreColours directly, which holds a colour for every PacketStatus.
            if (i >= 200)
            {
                // Only s210 to s213 and s217 get SaddleBrown; every other code of 200 or more,
                // listed or not, ends up Red.
                switch ((OpCode)i)
                {
                    case OpCode.s201:
                    case OpCode.s202:

                    case OpCode.s214:
                    case OpCode.s215:
                    case OpCode.s216:

                        return Color.Red;
                    case OpCode.s210:
                    case OpCode.s211:
                    case OpCode.s212:
                    case OpCode.s213:
                    case OpCode.s217:

                        return Color.SaddleBrown;
                    default:

                        return Color.Red;
                }
            }
            else
            {
                return _foreColours[i];
            }
        }

        internal static string StatusString(int i)
        {
            return _statuses[i];
        }

        internal static string SourceString(int i)
        {
            return _sources[i];
        }

        /// <summary>
        /// Makes concurrent calls to CollateToolIDs run one at a time, so two rebuilds of the combo
        /// box can't interleave.
        /// </summary>
        private readonly static object _lockCollateToolIds = new object();

        /// <summary>
        /// When preserveSelection is false, the selection always resets to the first entry.
        /// </summary>
        internal static void CollateToolIDs(MergedList mergedList, ComboBox toolIdFilterBox, bool preserveSelection)
        {
            lock (_lockCollateToolIds)
            {
                // okay, let's get hold of a list of tool IDs
                List<AETool> toolList = new List<AETool>();
                List<AETool> tools = new List<AETool>();

                using (new UsingTimer("Creating dictionary"))
                {
                    // Distinct uses AETool's own equality, so a tool seen in many packets is
                    // listed once.
                    var polledTools = mergedList.Where(m => m.Tool != null).Select(m => m.Tool).Distinct();
                    toolList.AddRange(polledTools);

                    // With user names shown, named tools come first in name order, followed by the
                    // unnamed ones in serial order.
                    if (Properties.Settings.Default.ShowUserToolNames)
                    {
                        var namedTools = toolList.Where(t => t.UserName.Length > 0).OrderBy(t => t.UserName);
                        tools.AddRange(namedTools);

                        var nameLessTools = toolList.Where(t => t.UserName.Length == 0).OrderBy(t => t.SerialNumber);
                        tools.AddRange(nameLessTools);
                    }
                    else
                    {
                        var serialSortedTools = toolList.OrderBy(t => t.SerialNumber);
                        tools.AddRange(serialSortedTools);
                    }
                }

                // and do an INTERFACE UPDATE FOR ANY NEW TOOLS
                if (!toolIdFilterBox.DroppedDown)
                {
                    using (new UsingTimer("FillingToolBox"))
                    {
                        // Captured before the items are removed, because removing them can change
                        // SelectedItem.
                        AETool preSelected = toolIdFilterBox.SelectedItem as AETool;

                        // BeginUpdate and EndUpdate stop the box from redrawing after each removal
                        // and addition.
                        toolIdFilterBox.BeginUpdate();

                        // clear out the tool ID box
                        while (toolIdFilterBox.Items.Count > 1)
                        {
                            // Index 0 is never removed, so a fixed first entry survives each
                            // rebuild.
                            toolIdFilterBox.Items.RemoveAt(1);
                        }

                        // then add the new IDs to it and keep them as a pole
                        toolIdFilterBox.Items.AddRange(tools.ToArray());

                        if (preserveSelection)
                        {
                            // Contains uses AETool equality, so the old selection comes back only
                            // if an equal tool is still in the new list.
                            if (preSelected != null && toolIdFilterBox.Items.Contains(preSelected))
                            {
                                toolIdFilterBox.SelectedItem = preSelected;
                            }
                            else
                            {
                                toolIdFilterBox.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            toolIdFilterBox.SelectedIndex = 0;
                        }

                        toolIdFilterBox.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 for "All" and for any text that isn't an integer; for example, "1234" gives
        /// 1234.
        /// </summary>
        internal static int ToolIdFromString(string selectedTool)
        {
            if (selectedTool == "All")
            {
                return -1;
            }
            int parsedId;
            if (int.TryParse(selectedTool, out parsedId))
            {
                return parsedId;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Accepts the text either as an ID in the range for the given version or as a user name;
        /// on success, toolId holds the ID to use.
        /// </summary>
        internal static bool CheckToolId(string text, int quaviraVersion, out int toolId)
        {
            bool isValidToolId = int.TryParse(text, out toolId);

            if (isValidToolId)
            {
                // && binds tighter than ||. For example, version 2 with "1500" is valid, but
                // version 3 with "1500" is not, because version 3 and above needs 2000 or more.
                if (quaviraVersion < 3 && toolId >= 300 && toolId < 2000 || quaviraVersion >= 3 && toolId >= 2000)
                {
                    isValidToolId = true;
                }
                else
                {
                    isValidToolId = false;
                }
            }

            // The name check runs even when the text already parsed as a valid ID. A match then
            // replaces toolId.
            bool isValidUserName = false;

            SettingsManager sm = new SettingsManager();
            // A new SettingsManager is made on each call, so the check sees the tool list as
            // GetToolList returns it now.
            var userMatches = sm.GetToolList().Where(t => t.UserName.Length > 0 && t.UserName == text).ToList();

            // A name is accepted only if exactly one tool has it; if two tools share the name, it
            // is rejected.
            if (userMatches.Count == 1)
            {
                isValidUserName = true;
                // If neither check succeeds, toolId still holds the parsed number, or 0 when
                // parsing failed, so callers must test the return value first.
                toolId = userMatches[0].SerialNumber;
            }

            return (isValidToolId || isValidUserName);
        }

        /// <summary>
        /// Gives the label shown for a handful of OpCode values; the code in brackets in a label is
        /// part of its text and can differ from the enum name.
        /// </summary>
        internal static string OpCodeString(OpCode opCode)
        {
            string response = "";

            switch (opCode)
            {
                case OpCode.s200:
                    response = "Check cartridge (s404)";
                    break;
                case OpCode.s201:
                    response = "Comp incomplete (s404)";
                    break;
                case OpCode.s202:
                    response = "Replace battery (s404)";
                    break;
                case OpCode.s204:
                    response = "Tool not found";
                    break;
                case OpCode.s216:
                    response = "Failed (s401)";
                    break;
                case OpCode.s214:
                    response = "Failed (s214)";
                    break;
                case OpCode.s212:
                    response = "Unconfirmed (s212)";
                    break;
                case OpCode.s210:
                    response = "Unconfirmed (s210)";
                    break;
                case OpCode.s217:
                    response = "Unconfirmed (s402)";
                    break;
                case OpCode.s215:
                    response = "Failed (s215)";
                    break;
                case OpCode.s213:
                    response = "Unconfirmed (s213)";
                    break;
                case OpCode.s211:
                    response = "Unconfirmed (s211)";
                    break;

                case OpCode.s223:
                    response = "Wireless blocked (s223)";
                    break;

                case OpCode.s229:
                    response = "Unknown command";
                    break;
                case OpCode.s230:
                    response = "Unknown version";
                    break;
                case OpCode.s231:
                    response = "No such cartridge";
                    break;
                // Any code not listed above gives an empty string, not a generic label.
                default:
                    break;
            }

            return response;
        }
    }
}
