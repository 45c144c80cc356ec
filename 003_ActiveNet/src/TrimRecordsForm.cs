using System;
using System.Windows.Forms;

namespace ActiveNet
{
    /// <summary>
    /// Asks for the date before which records are deleted, and whether from the selected
    /// interface or from all of them.
    /// </summary>
    internal partial class TrimRecordsForm : Form
    {
        public TrimRecordsForm()
        {
            InitializeComponent();
            TrimDate = DateTime.Today;
        }

        internal DateTime TrimDate
        {
            get { return trimDatePicker.Value; }
            set { trimDatePicker.Value = value; }
        }

        /// <summary>
        /// True to trim the records of every interface.
        /// </summary>
        internal bool AllAEIs
        {
            get { return allInterfacesButton.Checked; }
        }

        /// <summary>
        /// Offers the selected interface alone when there is one; otherwise only all interfaces.
        /// </summary>
        internal void SelectQUAVIRA(bool enable)
        {
            thisInterfaceButton.Enabled = enable;
            thisInterfaceButton.Checked = enable;
            allInterfacesButton.Checked = !enable;
        }
    }
}
