using System;
using System.IO;
using System.Windows.Forms;
using TorviTra;

namespace ActiveNet
{
    public partial class ToolParamsForm : Form
    {
        public ToolParamsForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks for the file once the form is visible, so the dialog is owned by it. Cancelling
        /// leaves the form open and empty. A read or parse failure shows the message and closes the
        /// form.
        /// </summary>
        private void ToolParamsForm_Shown(object sender, EventArgs e)
        {
            using (OpenFileDialog tpDD = new OpenFileDialog())
            {
                tpDD.AddExtension = true;
                tpDD.AutoUpgradeEnabled = true;
                tpDD.CheckFileExists = true;
                tpDD.DefaultExt = "txt";
                tpDD.FileName = "Tool parameters.txt";
                tpDD.Multiselect = false;
                tpDD.RestoreDirectory = true;
                tpDD.Title = "Open Tool Parameter file";

                if(tpDD.ShowDialog(this) == DialogResult.OK)
                {
                    //
                    // load in the file and parse it
                    try
                    {
                        string txt = File.ReadAllText(tpDD.FileName);

                        ToolOpToolParameters tpars = new ToolOpToolParameters();
                        tpars.Parse(txt);

                        paramsBox.Text = tpars.Description();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, "Problem loading tool parameters file: " + ex.Message);
                        Close();
                    }

                }
            }

            //
            // De-select any selected text
            paramsBox.Select(0, 0);
        }
    }
}
