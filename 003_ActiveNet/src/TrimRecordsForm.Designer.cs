namespace ActiveNet
{
    partial class TrimRecordsForm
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

        private void InitializeComponent()
        {
            this.dateLabel = new System.Windows.Forms.Label();
            this.trimDatePicker = new System.Windows.Forms.DateTimePicker();
            this.thisInterfaceButton = new System.Windows.Forms.RadioButton();
            this.allInterfacesButton = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dateLabel
            // 
            this.dateLabel.AutoSize = true;
            this.dateLabel.Location = new System.Drawing.Point(12, 15);
            this.dateLabel.Name = "dateLabel";
            this.dateLabel.Size = new System.Drawing.Size(130, 13);
            this.dateLabel.TabIndex = 0;
            this.dateLabel.Text = "Delete records older than:";
            // 
            // trimDatePicker
            // 
            this.trimDatePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.trimDatePicker.Location = new System.Drawing.Point(160, 12);
            this.trimDatePicker.Name = "trimDatePicker";
            this.trimDatePicker.Size = new System.Drawing.Size(110, 20);
            this.trimDatePicker.TabIndex = 1;
            // 
            // thisInterfaceButton
            // 
            this.thisInterfaceButton.AutoSize = true;
            this.thisInterfaceButton.Location = new System.Drawing.Point(15, 45);
            this.thisInterfaceButton.Name = "thisInterfaceButton";
            this.thisInterfaceButton.Size = new System.Drawing.Size(150, 17);
            this.thisInterfaceButton.TabIndex = 2;
            this.thisInterfaceButton.Text = "The selected interface";
            // 
            // allInterfacesButton
            // 
            this.allInterfacesButton.AutoSize = true;
            this.allInterfacesButton.Location = new System.Drawing.Point(15, 68);
            this.allInterfacesButton.Name = "allInterfacesButton";
            this.allInterfacesButton.Size = new System.Drawing.Size(150, 17);
            this.allInterfacesButton.TabIndex = 3;
            this.allInterfacesButton.Text = "All interfaces";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(114, 100);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 4;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(195, 100);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 5;
            this.cancelButton.Text = "Cancel";
            // 
            // TrimRecordsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(284, 135);
            this.Controls.Add(this.dateLabel);
            this.Controls.Add(this.trimDatePicker);
            this.Controls.Add(this.thisInterfaceButton);
            this.Controls.Add(this.allInterfacesButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TrimRecordsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Trim Records";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label dateLabel;
        private System.Windows.Forms.DateTimePicker trimDatePicker;
        private System.Windows.Forms.RadioButton thisInterfaceButton;
        private System.Windows.Forms.RadioButton allInterfacesButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
