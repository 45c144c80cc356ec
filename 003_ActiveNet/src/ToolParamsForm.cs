/*
 * Asks for a tool parameter file as soon as the form is shown, parses it with ToolOpToolParameters
 * and puts the parsed description in the text box.
 */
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
        /// Cancelling the dialog leaves the box empty and the form open. If reading or parsing
        /// fails, the form shows the message and closes.
        /// </summary>
        private void ToolParamsForm_Shown(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.AddExtension = true;
                openFileDialog.AutoUpgradeEnabled = true;
                // The dialog only accepts names of files that exist, so File.ReadAllText is given
                // an existing path.
                openFileDialog.CheckFileExists = true;
                openFileDialog.DefaultExt = "txt";
                openFileDialog.FileName = "Tool parameters.txt";
                openFileDialog.Multiselect = false;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.Title = "Open Tool Parameter file";

                if(openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    //
                    // load in the file and parse it
                    try
                    {
                        // The whole file is read as text and handed to Parse in one piece.
                        string txt = File.ReadAllText(openFileDialog.FileName);

                        ToolOpToolParameters toolParameters = new ToolOpToolParameters();
                        toolParameters.Parse(txt);

                        paramsBox.Text = toolParameters.Description();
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
