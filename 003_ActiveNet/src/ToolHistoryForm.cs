/*
 * Shows one tool's history. AddPage stores the tool and merged data, and the Load handler hands
 * both to the tab control, so AddPage must run before the form loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ActiveNet
{
    public partial class ToolHistoryForm : Form
    {
        internal List<MergedData> Merged { get; private set; }
        internal TorviTra.AETool Tool { get; private set; }


        public ToolHistoryForm()
        {
            InitializeComponent();
        }

        internal void AddPage(TorviTra.AETool tool, List<MergedData> merged)
        {
            Tool = tool;
            Merged = merged;
        }

        private void ToolHistoryForm_Load(object sender, EventArgs e)
        {
            tabControl.AddToolPage(Tool, Merged);
        }
    }
}
