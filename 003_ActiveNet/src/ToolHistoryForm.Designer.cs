namespace ActiveNet
{
    partial class ToolHistoryForm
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
            this.tabControl = new ActiveNet.InterfaceTabControl();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.Size = new System.Drawing.Size(741, 498);
            this.tabControl.TabIndex = 0;
            this.tabControl.ToolIdFilterBox = null;
            // 
            // ToolHistoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(741, 498);
            this.Controls.Add(this.tabControl);
            this.Name = "ToolHistoryForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Tool History";
            this.Load += new System.EventHandler(this.ToolHistoryForm_Load);
            this.ResumeLayout(false);
        }

        private InterfaceTabControl tabControl;
    }
}
