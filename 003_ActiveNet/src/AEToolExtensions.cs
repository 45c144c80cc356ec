/*
 * Picks the label shown for a tool. The user name is used when it contains "Virtual QUAVIRA", or
 * when it is non-empty and the ShowUserToolNames setting is on; otherwise the serial number is
 * shown as text.
 */
using TorviTra;
using System;
using System.Windows.Forms;

namespace ActiveNet
{
    public static class AEToolExtensions
    {
        public static string ToUserString(this AETool tool)
        {
            // Names containing "Virtual QUAVIRA" are always shown, whatever the ShowUserToolNames
            // setting says.
            if (tool.UserName.Contains("Virtual QUAVIRA"))
            {
                return tool.UserName;
            }
            if (tool.UserName.Length > 0 && Properties.Settings.Default.ShowUserToolNames)
            {
                return tool.UserName;
            }
            return string.Format("{0}", tool.SerialNumber);
        }
    }
}
