namespace ActiveNet
{
    partial class MainForm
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
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.interfaceMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addInterfaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editInterfaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeInterfaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanNetworkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendUpdateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recordsMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.toolCheckMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolOperationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.generateScriptMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runScriptMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cancelRequestMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolHistoryMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trimMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.addToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buildToolListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteUnusedToolsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.separator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolParametersMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buildUpdateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.toolLabel = new System.Windows.Forms.Label();
            this.toolIdActionBox = new System.Windows.Forms.ComboBox();
            this.filterLabel = new System.Windows.Forms.Label();
            this.toolIdFilterBox = new ActiveNet.ComboBoxWithTooltip();
            this.recordCountLabel = new System.Windows.Forms.Label();
            this.interfaceTabControl = new ActiveNet.InterfaceTabControl();
            this.menuStrip.SuspendLayout();
            this.toolPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.interfaceMenu,
            this.recordsMenu,
            this.toolsMenu});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1000, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // toolPanel
            // 
            this.toolPanel.AutoSize = true;
            this.toolPanel.Controls.Add(this.toolLabel);
            this.toolPanel.Controls.Add(this.toolIdActionBox);
            this.toolPanel.Controls.Add(this.filterLabel);
            this.toolPanel.Controls.Add(this.toolIdFilterBox);
            this.toolPanel.Controls.Add(this.recordCountLabel);
            this.toolPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolPanel.Location = new System.Drawing.Point(0, 24);
            this.toolPanel.Name = "toolPanel";
            this.toolPanel.Size = new System.Drawing.Size(1000, 29);
            this.toolPanel.TabIndex = 1;
            // 
            // toolLabel
            // 
            this.toolLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.toolLabel.AutoSize = true;
            this.toolLabel.Name = "toolLabel";
            this.toolLabel.TabIndex = 0;
            this.toolLabel.Text = "Tool:";
            // 
            // toolIdActionBox
            // 
            this.toolIdActionBox.FormattingEnabled = true;
            this.toolIdActionBox.Name = "toolIdActionBox";
            this.toolIdActionBox.Size = new System.Drawing.Size(150, 21);
            this.toolIdActionBox.TabIndex = 1;
            this.toolIdActionBox.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.ToolBox_Format);
            // 
            // filterLabel
            // 
            this.filterLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.filterLabel.AutoSize = true;
            this.filterLabel.Name = "filterLabel";
            this.filterLabel.TabIndex = 2;
            this.filterLabel.Text = "Show:";
            // 
            // toolIdFilterBox
            // 
            this.toolIdFilterBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolIdFilterBox.FormattingEnabled = true;
            this.toolIdFilterBox.Name = "toolIdFilterBox";
            this.toolIdFilterBox.Size = new System.Drawing.Size(150, 21);
            this.toolIdFilterBox.TabIndex = 3;
            this.toolIdFilterBox.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.ToolBox_Format);
            this.toolIdFilterBox.SelectedIndexChanged += new System.EventHandler(this.ToolIdFilterBox_SelectedIndexChanged);
            // 
            // recordCountLabel
            // 
            this.recordCountLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.recordCountLabel.AutoSize = true;
            this.recordCountLabel.Name = "recordCountLabel";
            this.recordCountLabel.TabIndex = 4;
            // 
            // interfaceTabControl
            // 
            this.interfaceTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.interfaceTabControl.Location = new System.Drawing.Point(0, 53);
            this.interfaceTabControl.Name = "interfaceTabControl";
            this.interfaceTabControl.Size = new System.Drawing.Size(1000, 547);
            this.interfaceTabControl.TabIndex = 2;
            this.interfaceTabControl.SelectedIndexChanged += new System.EventHandler(this.InterfaceTabControl_SelectedIndexChanged);

            // 
            // interfaceMenu
            // 
            this.interfaceMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addInterfaceMenuItem,
            this.editInterfaceMenuItem,
            this.removeInterfaceMenuItem,
            this.scanNetworkMenuItem,
            this.separator1,
            this.refreshMenuItem,
            this.sendUpdateMenuItem});
            this.interfaceMenu.Name = "interfaceMenu";
            this.interfaceMenu.Text = "&Interface";
            // 
            // addInterfaceMenuItem
            // 
            this.addInterfaceMenuItem.Name = "addInterfaceMenuItem";
            this.addInterfaceMenuItem.Text = "&Add...";
            this.addInterfaceMenuItem.Click += new System.EventHandler(this.AddInterfaceMenuItem_Click);
            // 
            // editInterfaceMenuItem
            // 
            this.editInterfaceMenuItem.Name = "editInterfaceMenuItem";
            this.editInterfaceMenuItem.Text = "&Edit...";
            this.editInterfaceMenuItem.Click += new System.EventHandler(this.EditInterfaceMenuItem_Click);
            // 
            // removeInterfaceMenuItem
            // 
            this.removeInterfaceMenuItem.Name = "removeInterfaceMenuItem";
            this.removeInterfaceMenuItem.Text = "&Remove";
            this.removeInterfaceMenuItem.Click += new System.EventHandler(this.RemoveInterfaceMenuItem_Click);
            // 
            // scanNetworkMenuItem
            // 
            this.scanNetworkMenuItem.Name = "scanNetworkMenuItem";
            this.scanNetworkMenuItem.Text = "&Scan network...";
            this.scanNetworkMenuItem.Click += new System.EventHandler(this.ScanNetworkMenuItem_Click);
            // 
            // refreshMenuItem
            // 
            this.refreshMenuItem.Name = "refreshMenuItem";
            this.refreshMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.refreshMenuItem.Text = "Re&fresh";
            this.refreshMenuItem.Click += new System.EventHandler(this.RefreshMenuItem_Click);
            // 
            // sendUpdateMenuItem
            // 
            this.sendUpdateMenuItem.Name = "sendUpdateMenuItem";
            this.sendUpdateMenuItem.Text = "Send &update file...";
            this.sendUpdateMenuItem.Click += new System.EventHandler(this.SendUpdateMenuItem_Click);
            // 
            // recordsMenu
            // 
            this.recordsMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolCheckMenuItem,
            this.toolOperationMenuItem,
            this.generateScriptMenuItem,
            this.runScriptMenuItem,
            this.cancelRequestMenuItem,
            this.separator2,
            this.toolHistoryMenuItem,
            this.exportMenuItem,
            this.deleteMenuItem,
            this.trimMenuItem});
            this.recordsMenu.Name = "recordsMenu";
            this.recordsMenu.Text = "&Records";
            // 
            // toolCheckMenuItem
            // 
            this.toolCheckMenuItem.Name = "toolCheckMenuItem";
            this.toolCheckMenuItem.Text = "Tool &check";
            this.toolCheckMenuItem.Click += new System.EventHandler(this.ToolCheckMenuItem_Click);
            // 
            // toolOperationMenuItem
            // 
            this.toolOperationMenuItem.Name = "toolOperationMenuItem";
            this.toolOperationMenuItem.Text = "Tool &operation...";
            this.toolOperationMenuItem.Click += new System.EventHandler(this.ToolOperationMenuItem_Click);
            // 
            // generateScriptMenuItem
            // 
            this.generateScriptMenuItem.Enabled = false;
            this.generateScriptMenuItem.Name = "generateScriptMenuItem";
            this.generateScriptMenuItem.Text = "&Generate drive script...";
            this.generateScriptMenuItem.Click += new System.EventHandler(this.GenerateScriptMenuItem_Click);
            // 
            // runScriptMenuItem
            // 
            this.runScriptMenuItem.Name = "runScriptMenuItem";
            this.runScriptMenuItem.Text = "&Run drive script...";
            this.runScriptMenuItem.Click += new System.EventHandler(this.RunScriptMenuItem_Click);
            // 
            // cancelRequestMenuItem
            // 
            this.cancelRequestMenuItem.Name = "cancelRequestMenuItem";
            this.cancelRequestMenuItem.Text = "C&ancel selected request";
            this.cancelRequestMenuItem.Click += new System.EventHandler(this.CancelRequestMenuItem_Click);
            // 
            // toolHistoryMenuItem
            // 
            this.toolHistoryMenuItem.Name = "toolHistoryMenuItem";
            this.toolHistoryMenuItem.Text = "Tool &history";
            this.toolHistoryMenuItem.Click += new System.EventHandler(this.ToolHistoryMenuItem_Click);
            // 
            // exportMenuItem
            // 
            this.exportMenuItem.Name = "exportMenuItem";
            this.exportMenuItem.Text = "&Export CSV...";
            this.exportMenuItem.Click += new System.EventHandler(this.ExportMenuItem_Click);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Name = "deleteMenuItem";
            this.deleteMenuItem.Text = "&Delete selected";
            this.deleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItem_Click);
            // 
            // trimMenuItem
            // 
            this.trimMenuItem.Name = "trimMenuItem";
            this.trimMenuItem.Text = "&Trim old records...";
            this.trimMenuItem.Click += new System.EventHandler(this.TrimMenuItem_Click);
            // 
            // toolsMenu
            // 
            this.toolsMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolMenuItem,
            this.removeToolMenuItem,
            this.buildToolListMenuItem,
            this.deleteUnusedToolsMenuItem,
            this.separator3,
            this.toolParametersMenuItem,
            this.buildUpdateMenuItem});
            this.toolsMenu.Name = "toolsMenu";
            this.toolsMenu.Text = "&Tools";
            // 
            // addToolMenuItem
            // 
            this.addToolMenuItem.Name = "addToolMenuItem";
            this.addToolMenuItem.Text = "&Add tool";
            this.addToolMenuItem.Click += new System.EventHandler(this.AddToolMenuItem_Click);
            // 
            // removeToolMenuItem
            // 
            this.removeToolMenuItem.Name = "removeToolMenuItem";
            this.removeToolMenuItem.Text = "&Remove tool";
            this.removeToolMenuItem.Click += new System.EventHandler(this.RemoveToolMenuItem_Click);
            // 
            // buildToolListMenuItem
            // 
            this.buildToolListMenuItem.Name = "buildToolListMenuItem";
            this.buildToolListMenuItem.Text = "&Build tool list from records";
            this.buildToolListMenuItem.Click += new System.EventHandler(this.BuildToolListMenuItem_Click);
            // 
            // deleteUnusedToolsMenuItem
            // 
            this.deleteUnusedToolsMenuItem.Name = "deleteUnusedToolsMenuItem";
            this.deleteUnusedToolsMenuItem.Text = "&Delete unused tools";
            this.deleteUnusedToolsMenuItem.Click += new System.EventHandler(this.DeleteUnusedToolsMenuItem_Click);
            // 
            // toolParametersMenuItem
            // 
            this.toolParametersMenuItem.Name = "toolParametersMenuItem";
            this.toolParametersMenuItem.Text = "View tool &parameters file...";
            this.toolParametersMenuItem.Click += new System.EventHandler(this.ToolParametersMenuItem_Click);
            // 
            // buildUpdateMenuItem
            // 
            this.buildUpdateMenuItem.Name = "buildUpdateMenuItem";
            this.buildUpdateMenuItem.Text = "Build &update file...";
            this.buildUpdateMenuItem.Click += new System.EventHandler(this.BuildUpdateMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.interfaceTabControl);
            this.Controls.Add(this.toolPanel);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.Text = "ActiveNet";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolPanel.ResumeLayout(false);
            this.toolPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem interfaceMenu;
        private System.Windows.Forms.ToolStripMenuItem addInterfaceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editInterfaceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeInterfaceMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scanNetworkMenuItem;
        private System.Windows.Forms.ToolStripSeparator separator1;
        private System.Windows.Forms.ToolStripMenuItem refreshMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sendUpdateMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recordsMenu;
        private System.Windows.Forms.ToolStripMenuItem toolCheckMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolOperationMenuItem;
        private System.Windows.Forms.ToolStripMenuItem generateScriptMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runScriptMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cancelRequestMenuItem;
        private System.Windows.Forms.ToolStripSeparator separator2;
        private System.Windows.Forms.ToolStripMenuItem toolHistoryMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem trimMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsMenu;
        private System.Windows.Forms.ToolStripMenuItem addToolMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeToolMenuItem;
        private System.Windows.Forms.ToolStripMenuItem buildToolListMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteUnusedToolsMenuItem;
        private System.Windows.Forms.ToolStripSeparator separator3;
        private System.Windows.Forms.ToolStripMenuItem toolParametersMenuItem;
        private System.Windows.Forms.ToolStripMenuItem buildUpdateMenuItem;
        private System.Windows.Forms.FlowLayoutPanel toolPanel;
        private System.Windows.Forms.Label toolLabel;
        private System.Windows.Forms.ComboBox toolIdActionBox;
        private System.Windows.Forms.Label filterLabel;
        private ComboBoxWithTooltip toolIdFilterBox;
        private System.Windows.Forms.Label recordCountLabel;
        private InterfaceTabControl interfaceTabControl;
    }
}
