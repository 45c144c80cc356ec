namespace ActiveNet
{
    partial class ToolParamsForm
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
            this.paramsBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // paramsBox
            // 
            this.paramsBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.paramsBox.Location = new System.Drawing.Point(13, 13);
            this.paramsBox.Multiline = true;
            this.paramsBox.Name = "paramsBox";
            this.paramsBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.paramsBox.Size = new System.Drawing.Size(412, 348);
            this.paramsBox.TabIndex = 0;
            // 
            // ToolParamsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(437, 373);
            this.Controls.Add(this.paramsBox);
            this.Name = "ToolParamsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Tool Parameters";
            this.Shown += new System.EventHandler(this.ToolParamsForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox paramsBox;
    }
}
