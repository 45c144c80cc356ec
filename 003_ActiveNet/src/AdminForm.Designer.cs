namespace ActiveNet
{
    partial class AdminForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.passwordBox = new System.Windows.Forms.GroupBox();
            this.cancelPwdButton = new System.Windows.Forms.Button();
            this.enterPwdButton = new System.Windows.Forms.Button();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.writeSizeBox = new System.Windows.Forms.ComboBox();
            this.writeValueBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.closeButton = new System.Windows.Forms.Button();
            this.directionBox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.pocketBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.durationBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.sendButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.writeTab = new System.Windows.Forms.TabPage();
            this.writeAddressBox = new System.Windows.Forms.ComboBox();
            this.readTab = new System.Windows.Forms.TabPage();
            this.readAddressBox = new System.Windows.Forms.ComboBox();
            this.readSizeBox = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.manualTab = new System.Windows.Forms.TabPage();
            this.label9 = new System.Windows.Forms.Label();
            this.dumpTab = new System.Windows.Forms.TabPage();
            this.dumpBaseBox = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.passwordBox.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.writeTab.SuspendLayout();
            this.readTab.SuspendLayout();
            this.manualTab.SuspendLayout();
            this.dumpTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // passwordBox
            // 
            this.passwordBox.Controls.Add(this.cancelPwdButton);
            this.passwordBox.Controls.Add(this.enterPwdButton);
            this.passwordBox.Controls.Add(this.passwordTextBox);
            this.passwordBox.Location = new System.Drawing.Point(12, 12);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.Size = new System.Drawing.Size(200, 81);
            this.passwordBox.TabIndex = 0;
            this.passwordBox.TabStop = false;
            this.passwordBox.Text = "Enter password:";
            // 
            // cancelPwdButton
            // 
            this.cancelPwdButton.Location = new System.Drawing.Point(15, 48);
            this.cancelPwdButton.Name = "cancelPwdButton";
            this.cancelPwdButton.Size = new System.Drawing.Size(75, 23);
            this.cancelPwdButton.TabIndex = 2;
            this.cancelPwdButton.Text = "Cancel";
            this.cancelPwdButton.UseVisualStyleBackColor = true;
            this.cancelPwdButton.Click += new System.EventHandler(this.CancelPwdButton_Click);
            // 
            // enterPwdButton
            // 
            this.enterPwdButton.Location = new System.Drawing.Point(110, 48);
            this.enterPwdButton.Name = "enterPwdButton";
            this.enterPwdButton.Size = new System.Drawing.Size(75, 23);
            this.enterPwdButton.TabIndex = 1;
            this.enterPwdButton.Text = "Enter";
            this.enterPwdButton.UseVisualStyleBackColor = true;
            this.enterPwdButton.Click += new System.EventHandler(this.enterPwdButton_Click);
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(15, 20);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(170, 20);
            this.passwordTextBox.TabIndex = 0;
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PasswordBox_KeyUp);
            // 
            // writeSizeBox
            // 
            this.writeSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.writeSizeBox.FormattingEnabled = true;
            this.writeSizeBox.Items.AddRange(new object[] {
            "Unsigned byte (1u)",
            "Unsigned word (2u)",
            "Unsigned long (4u)",
            "Signed byte (1s)",
            "Signed word (2s)",
            "Signed long (4s)"});
            this.writeSizeBox.Location = new System.Drawing.Point(80, 50);
            this.writeSizeBox.Name = "writeSizeBox";
            this.writeSizeBox.Size = new System.Drawing.Size(145, 21);
            this.writeSizeBox.TabIndex = 3;
            // 
            // writeValueBox
            // 
            this.writeValueBox.Location = new System.Drawing.Point(80, 76);
            this.writeValueBox.Name = "writeValueBox";
            this.writeValueBox.Size = new System.Drawing.Size(145, 20);
            this.writeValueBox.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 53);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(30, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Size:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 79);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(37, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Value:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Address:";
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Enabled = false;
            this.closeButton.Location = new System.Drawing.Point(154, 171);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 13;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Visible = false;
            // 
            // directionBox
            // 
            this.directionBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.directionBox.FormattingEnabled = true;
            this.directionBox.Items.AddRange(new object[] {
            "Up",
            "Down"});
            this.directionBox.Location = new System.Drawing.Point(81, 76);
            this.directionBox.Name = "directionBox";
            this.directionBox.Size = new System.Drawing.Size(145, 21);
            this.directionBox.TabIndex = 9;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(14, 79);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(52, 13);
            this.label7.TabIndex = 0;
            this.label7.Text = "Direction:";
            // 
            // pocketBox
            // 
            this.pocketBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pocketBox.FormattingEnabled = true;
            this.pocketBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7"});
            this.pocketBox.Location = new System.Drawing.Point(81, 24);
            this.pocketBox.Name = "pocketBox";
            this.pocketBox.Size = new System.Drawing.Size(145, 21);
            this.pocketBox.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 27);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Pocket no.:";
            // 
            // durationBox
            // 
            this.durationBox.Location = new System.Drawing.Point(81, 50);
            this.durationBox.Name = "durationBox";
            this.durationBox.Size = new System.Drawing.Size(145, 20);
            this.durationBox.TabIndex = 8;
            this.durationBox.Text = "1";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(14, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "Duration:";
            // 
            // sendButton
            // 
            this.sendButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.sendButton.Enabled = false;
            this.sendButton.Location = new System.Drawing.Point(246, 171);
            this.sendButton.Name = "sendButton";
            this.sendButton.Size = new System.Drawing.Size(75, 23);
            this.sendButton.TabIndex = 12;
            this.sendButton.Text = "Send";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Visible = false;
            this.sendButton.Click += new System.EventHandler(this.SendButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.writeTab);
            this.tabControl1.Controls.Add(this.readTab);
            this.tabControl1.Controls.Add(this.manualTab);
            this.tabControl1.Controls.Add(this.dumpTab);
            this.tabControl1.Enabled = false;
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(309, 149);
            this.tabControl1.TabIndex = 14;
            this.tabControl1.Visible = false;
            // 
            // writeTab
            // 
            this.writeTab.BackColor = System.Drawing.Color.Transparent;
            this.writeTab.Controls.Add(this.writeAddressBox);
            this.writeTab.Controls.Add(this.writeSizeBox);
            this.writeTab.Controls.Add(this.label1);
            this.writeTab.Controls.Add(this.writeValueBox);
            this.writeTab.Controls.Add(this.label3);
            this.writeTab.Controls.Add(this.label2);
            this.writeTab.Location = new System.Drawing.Point(4, 22);
            this.writeTab.Name = "writeTab";
            this.writeTab.Padding = new System.Windows.Forms.Padding(3);
            this.writeTab.Size = new System.Drawing.Size(301, 123);
            this.writeTab.TabIndex = 0;
            this.writeTab.Text = "Write memory";
            this.writeTab.UseVisualStyleBackColor = true;
            // 
            // writeAddressBox
            // 
            this.writeAddressBox.FormattingEnabled = true;
            this.writeAddressBox.Location = new System.Drawing.Point(80, 24);
            this.writeAddressBox.Name = "writeAddressBox";
            this.writeAddressBox.Size = new System.Drawing.Size(145, 21);
            this.writeAddressBox.TabIndex = 4;
            this.writeAddressBox.SelectedIndexChanged += new System.EventHandler(this.WriteAddressBox_SelectedIndexChanged);
            // 
            // readTab
            // 
            this.readTab.BackColor = System.Drawing.Color.Transparent;
            this.readTab.Controls.Add(this.readAddressBox);
            this.readTab.Controls.Add(this.readSizeBox);
            this.readTab.Controls.Add(this.label10);
            this.readTab.Controls.Add(this.label8);
            this.readTab.Location = new System.Drawing.Point(4, 22);
            this.readTab.Name = "readTab";
            this.readTab.Padding = new System.Windows.Forms.Padding(3);
            this.readTab.Size = new System.Drawing.Size(301, 123);
            this.readTab.TabIndex = 1;
            this.readTab.Text = "Read memory";
            this.readTab.UseVisualStyleBackColor = true;
            // 
            // readAddressBox
            // 
            this.readAddressBox.FormattingEnabled = true;
            this.readAddressBox.Location = new System.Drawing.Point(80, 24);
            this.readAddressBox.Name = "readAddressBox";
            this.readAddressBox.Size = new System.Drawing.Size(145, 21);
            this.readAddressBox.TabIndex = 6;
            this.readAddressBox.SelectedIndexChanged += new System.EventHandler(this.ReadAddressBox_SelectedIndexChanged);
            // 
            // readSizeBox
            // 
            this.readSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.readSizeBox.FormattingEnabled = true;
            this.readSizeBox.Items.AddRange(new object[] {
            "Unsigned byte (1u)",
            "Unsigned word (2u)",
            "Unsigned long (4u)",
            "Signed byte (1s)",
            "Signed word (2s)",
            "Signed long (4s)"});
            this.readSizeBox.Location = new System.Drawing.Point(80, 50);
            this.readSizeBox.Name = "readSizeBox";
            this.readSizeBox.Size = new System.Drawing.Size(145, 21);
            this.readSizeBox.TabIndex = 5;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(14, 27);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(48, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "Address:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(14, 53);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(30, 13);
            this.label8.TabIndex = 0;
            this.label8.Text = "Size:";
            // 
            // manualTab
            // 
            this.manualTab.BackColor = System.Drawing.Color.Transparent;
            this.manualTab.Controls.Add(this.label4);
            this.manualTab.Controls.Add(this.label9);
            this.manualTab.Controls.Add(this.label5);
            this.manualTab.Controls.Add(this.directionBox);
            this.manualTab.Controls.Add(this.durationBox);
            this.manualTab.Controls.Add(this.label7);
            this.manualTab.Controls.Add(this.pocketBox);
            this.manualTab.Location = new System.Drawing.Point(4, 22);
            this.manualTab.Name = "manualTab";
            this.manualTab.Size = new System.Drawing.Size(301, 123);
            this.manualTab.TabIndex = 3;
            this.manualTab.Text = "Manual drive";
            this.manualTab.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(232, 54);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(45, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "(1-127s)";
            // 
            // dumpTab
            // 
            this.dumpTab.Controls.Add(this.dumpBaseBox);
            this.dumpTab.Controls.Add(this.label11);
            this.dumpTab.Controls.Add(this.label6);
            this.dumpTab.Location = new System.Drawing.Point(4, 22);
            this.dumpTab.Name = "dumpTab";
            this.dumpTab.Padding = new System.Windows.Forms.Padding(3);
            this.dumpTab.Size = new System.Drawing.Size(301, 123);
            this.dumpTab.TabIndex = 4;
            this.dumpTab.Text = "Memory dump";
            this.dumpTab.UseVisualStyleBackColor = true;
            // 
            // dumpBaseBox
            // 
            this.dumpBaseBox.Location = new System.Drawing.Point(90, 24);
            this.dumpBaseBox.Name = "dumpBaseBox";
            this.dumpBaseBox.Size = new System.Drawing.Size(138, 20);
            this.dumpBaseBox.TabIndex = 9;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(234, 27);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(64, 13);
            this.label11.TabIndex = 10;
            this.label11.Text = "(3328-3975)";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(14, 27);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(74, 13);
            this.label6.TabIndex = 7;
            this.label6.Text = "Base address:";
            // 
            // AdminForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(333, 208);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.sendButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.passwordBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AdminForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AdminForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdminForm_FormClosing);
            this.Shown += new System.EventHandler(this.AdminForm_Shown);
            this.passwordBox.ResumeLayout(false);
            this.passwordBox.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.writeTab.ResumeLayout(false);
            this.writeTab.PerformLayout();
            this.readTab.ResumeLayout(false);
            this.readTab.PerformLayout();
            this.manualTab.ResumeLayout(false);
            this.manualTab.PerformLayout();
            this.dumpTab.ResumeLayout(false);
            this.dumpTab.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox passwordBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Button cancelPwdButton;
        private System.Windows.Forms.Button enterPwdButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox writeSizeBox;
        private System.Windows.Forms.TextBox writeValueBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox directionBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox pocketBox;
        private System.Windows.Forms.TextBox durationBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button sendButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage writeTab;
        private System.Windows.Forms.TabPage readTab;
        private System.Windows.Forms.ComboBox readSizeBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TabPage manualTab;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox writeAddressBox;
        private System.Windows.Forms.ComboBox readAddressBox;
        private System.Windows.Forms.TabPage dumpTab;
        private System.Windows.Forms.TextBox dumpBaseBox;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label6;
    }
}
