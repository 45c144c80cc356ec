/*
 * Collects motor-drive parameters for one cartridge: tool ID, cartridge ID, pocket, run time in
 * seconds, direction and a single-use flag. The designer leaves every field locked. The
 * parameterless constructor unlocks them for generating a script, which the button click
 * validates, encodes with MotorDriveScript and offers to save. The other constructor only displays
 * the parameters it is given, and the click validates the same fields and closes with OK without
 * writing anything. _generator, fixed at construction, chooses between the two paths.
 */
using TorviTra;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ActiveNet
{
    public class ManualDriveForm : Form
    {
            /// <summary>
            /// True only when built by the parameterless constructor; decides whether the click
            /// saves a script.
            /// </summary>
            private readonly bool _generator = false;  // Generate a script     (normal operation)
            //            !_generator Execute a script (file import facility)

        public ManualDriveForm()
        {
            InitializeComponent();
            // Index 0 selects pocket "1" and direction "Up" as defaults.
            pocketBox.SelectedIndex = 0;
            directionBox.SelectedIndex = 0;
            _generator = true;
            toolIdBox.ReadOnly = false;
            cartridgeIdBox.ReadOnly = false;
            secondsBox.ReadOnly = false;
            pocketBox.Enabled = true;
            directionBox.Enabled = true;
            singleUseBox.Enabled = true;
            warningBox.BackColor = SystemColors.Control;
            warningBox.ForeColor = SystemColors.Control;
            generateButton.Text = @"Generate...";
        }

        /// <summary>
        /// Fields stay read-only and disabled as the designer left them, so the values shown cannot
        /// be edited.
        /// </summary>
        internal ManualDriveForm(MotorDriveParameters parameters)
        {
            InitializeComponent();
            pocketBox.SelectedIndex = 0;
            directionBox.SelectedIndex = 0;
            _generator = false;
            toolIdBox.Text = parameters.ToolId.ToString();
            cartridgeIdBox.Text = parameters.CartridgeId.ToString();
            secondsBox.Text = parameters.Seconds.ToString();
            // Pocket is a zero-based index, so 0 shows "1" and 6 shows "7"; a value above 6 makes
            // the SelectedIndex setter throw ArgumentOutOfRangeException.
            pocketBox.SelectedIndex = parameters.Pocket;
            // Direction -1 selects "Down"; any other value selects "Up".
            directionBox.SelectedIndex = parameters.Direction == -1 ? 1 : 0;
            singleUseBox.Checked = parameters.SingleUse;
        }

        /// <summary>
        /// Returns true only when the user picks a file and DecodeScript accepts its text;
        /// cancelling the dialog returns false without calling DecodeScript.
        /// </summary>
        internal static bool SetupFromFile(ref MotorDriveParameters parameters)
        {
            bool success = false;
            using (OpenFileDialog openFileDialog = new OpenFileDialog
                                                    {
                                                        AddExtension = true,
                                                        AutoUpgradeEnabled = true,
                                                        CheckFileExists = true,
                                                        CheckPathExists = true,
                                                        DefaultExt = ".mmd",
                                                        FileName = "DriveScript.mmd",
                                                        Filter = "BrivoNia MMD files (*.mmd)|*.mmd",
                                                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                                                        RestoreDirectory = false,
                                                        Title = @"Read Script",
                                                    })
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    string script;
                    using (var streamReader = new StreamReader(openFileDialog.FileName))
                    {
                        script = streamReader.ReadToEnd();
                    }
                    if(MotorDriveScript.DecodeScript(script, ref parameters))
                    {
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Fields are checked in order: tool ID, cartridge ID, then seconds. The first failure
        /// shows a message and returns, leaving the dialog open with nothing saved.
        /// </summary>
        private void GenerateButton_Click(object sender, EventArgs e)
        {
            var parameters = new MotorDriveParameters();
                uint toolId;
                // Must parse as UInt32, so negative numbers, text and values above 4294967295
                // fail.
                if (UInt32.TryParse(toolIdBox.Text, out toolId))
                {
                    parameters.ToolId = toolId;
                }
                else
                {
                    MessageBox.Show(this, @"Tool ID in incorrect format.");
                    return;
                }
                ushort cartridgeId;
                // Accepts 0 to 65535.
                if (UInt16.TryParse(cartridgeIdBox.Text, out cartridgeId))
                {
                    parameters.CartridgeId = cartridgeId;
                }
                else
                {
                    MessageBox.Show(this, @"Cartridge ID in incorrect format.");
                    return;
                }
                // The combo index is stored as is, the inverse of the mapping in the display
                // constructor.
                parameters.Pocket = (byte)pocketBox.SelectedIndex;

                byte seconds;
                // Byte parsing accepts 0 to 255 and the check below narrows it to 0 to 127, e.g.
                // "200" parses but is rejected.
                if (Byte.TryParse(secondsBox.Text, out seconds))
                {
                    parameters.Seconds = seconds;
                }
                else
                {
                    MessageBox.Show(this, @"Number of seconds in incorrect format.");
                    return;
                }
                if(parameters.Seconds > 127)
                {
                    MessageBox.Show(this, @"Number of seconds must be less than 128.");
                    return;
                }

                // Index 0 (Up) gives +1 and index 1 (Down) gives -1, matching the display
                // constructor.
                parameters.Direction = (directionBox.SelectedIndex == 0) ? (sbyte)1 : (sbyte)-1;
                parameters.SingleUse = singleUseBox.Checked;

                if (_generator)
                {
                    string script = MotorDriveScript.EncodeScript(parameters);
                    using (SaveFileDialog saveFileDialog = new SaveFileDialog
                                                           {
                                                               AddExtension = true,
                                                               AutoUpgradeEnabled = true,
                                                               CheckPathExists = true,
                                                               DefaultExt = ".mmd",
                                                               FileName = "DriveScript.mmd",
                                                               InitialDirectory = Environment.GetFolderPath(Environment
                                                                                                               .SpecialFolder
                                                                                                               .DesktopDirectory),
                                                               OverwritePrompt = true,
                                                               RestoreDirectory = false,
                                                               Title = @"Save Script"
                                                           })
                    {
                        // Cancelling the save dialog writes no file, yet the form still closes
                        // with OK below.
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            using (var sw = new StreamWriter(saveFileDialog.FileName))
                            {
                                sw.Write(script);
                            }
                        }
                    }
                }

                // Once validation passes, the form closes with OK in both modes.
                generateButton.DialogResult = DialogResult.OK;
                DialogResult = DialogResult.OK;
            Close();
        }

        #region Windows designer
        private IContainer components;
        private Label label1;
        private TextBox toolIdBox;
        private Label label2;
        private TextBox cartridgeIdBox;
        private Label label3;
        private TextBox secondsBox;
        private Label label5;
        private ComboBox directionBox;
        private Button generateButton;
        private Button cancelButton;
        private Label label4;
        private ComboBox pocketBox;
        private CheckBox singleUseBox;
        private TextBox warningBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// In the designer layout the three text boxes start read-only, and the two combo boxes and
        /// the check box start disabled; the generator constructor reverses this.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.toolIdBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cartridgeIdBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.secondsBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.directionBox = new System.Windows.Forms.ComboBox();
            this.generateButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.pocketBox = new System.Windows.Forms.ComboBox();
            this.singleUseBox = new System.Windows.Forms.CheckBox();
            this.warningBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Tool ID";
            // 
            // toolIdBox
            // 
            this.toolIdBox.Location = new System.Drawing.Point(84, 64);
            this.toolIdBox.Name = "toolIdBox";
            this.toolIdBox.ReadOnly = true;
            this.toolIdBox.Size = new System.Drawing.Size(100, 20);
            this.toolIdBox.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 106);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Cartridge ID";
            // 
            // cartridgeIdBox
            // 
            this.cartridgeIdBox.Location = new System.Drawing.Point(84, 103);
            this.cartridgeIdBox.Name = "cartridgeIdBox";
            this.cartridgeIdBox.ReadOnly = true;
            this.cartridgeIdBox.Size = new System.Drawing.Size(100, 20);
            this.cartridgeIdBox.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 146);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Seconds";
            // 
            // secondsBox
            // 
            this.secondsBox.Location = new System.Drawing.Point(84, 142);
            this.secondsBox.Name = "secondsBox";
            this.secondsBox.ReadOnly = true;
            this.secondsBox.Size = new System.Drawing.Size(100, 20);
            this.secondsBox.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(216, 146);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(49, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Direction";
            // 
            // directionBox
            // 
            this.directionBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.directionBox.Enabled = false;
            this.directionBox.FormattingEnabled = true;
            this.directionBox.Items.AddRange(new object[] {
            "Up",
            "Down"});
            this.directionBox.Location = new System.Drawing.Point(275, 143);
            this.directionBox.Name = "directionBox";
            this.directionBox.Size = new System.Drawing.Size(100, 21);
            this.directionBox.TabIndex = 5;
            // 
            // generateButton
            // 
            this.generateButton.Location = new System.Drawing.Point(275, 187);
            this.generateButton.Name = "generateButton";
            this.generateButton.Size = new System.Drawing.Size(100, 23);
            this.generateButton.TabIndex = 6;
            this.generateButton.Text = "Send";
            this.generateButton.UseVisualStyleBackColor = true;
            this.generateButton.Click += new System.EventHandler(this.GenerateButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(182, 187);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(216, 106);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Pocket";
            // 
            // pocketBox
            // 
            this.pocketBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pocketBox.Enabled = false;
            this.pocketBox.FormattingEnabled = true;
            this.pocketBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7"});
            this.pocketBox.Location = new System.Drawing.Point(275, 103);
            this.pocketBox.Name = "pocketBox";
            this.pocketBox.Size = new System.Drawing.Size(100, 21);
            this.pocketBox.TabIndex = 3;
            // 
            // singleUseBox
            // 
            this.singleUseBox.AutoSize = true;
            this.singleUseBox.Enabled = false;
            this.singleUseBox.Location = new System.Drawing.Point(219, 66);
            this.singleUseBox.Name = "singleUseBox";
            this.singleUseBox.Size = new System.Drawing.Size(97, 17);
            this.singleUseBox.TabIndex = 1;
            this.singleUseBox.Text = "Single use only";
            this.singleUseBox.UseVisualStyleBackColor = true;
            // 
            // warningBox
            // 
            this.warningBox.BackColor = System.Drawing.SystemColors.Info;
            this.warningBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.warningBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.warningBox.ForeColor = System.Drawing.Color.Red;
            this.warningBox.Location = new System.Drawing.Point(24, 13);
            this.warningBox.Multiline = true;
            this.warningBox.Name = "warningBox";
            this.warningBox.ReadOnly = true;
            this.warningBox.Size = new System.Drawing.Size(351, 36);
            this.warningBox.TabIndex = 8;
            this.warningBox.Text = "Ensure you can successfully connect to the tool by running a Tool Status Check be" +
    "fore clicking on Send";
            this.warningBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // ManualDriveForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(396, 232);
            this.Controls.Add(this.warningBox);
            this.Controls.Add(this.singleUseBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.generateButton);
            this.Controls.Add(this.pocketBox);
            this.Controls.Add(this.directionBox);
            this.Controls.Add(this.cartridgeIdBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.secondsBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.toolIdBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManualDriveForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manual Cartridge Drive";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
