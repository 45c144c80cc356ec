using System.Windows.Forms;

namespace ActiveNet
{
    /// <summary>
    /// The grid of an interface's records, or of one tool's history. The grid runs in virtual
    /// mode: MergedList gives the values of its 23 columns by index and by name.
    /// </summary>
    internal partial class MergedDataControl : UserControl
    {
        internal MergedDataControl(AEInterface quavira)
        {
            InitializeComponent();
        }

        internal DataGridView GridView
        {
            get { return gridView; }
        }

        /// <summary>
        /// Set when the rows come from several interfaces, for one tool.
        /// </summary>
        internal bool IsToolHistory { get; set; }
    }
}
