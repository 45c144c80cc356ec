namespace ActiveNet
{
    partial class MergedDataControl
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
            this.gridView = new System.Windows.Forms.DataGridView();
            this.columnTimestamp = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnToolID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnAction = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnAdditional = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnBattery = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC1Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC1Range = new DataGridViewProgressColumn();
            this.columnC2Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC2Range = new DataGridViewProgressColumn();
            this.columnC3Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC3Range = new DataGridViewProgressColumn();
            this.columnC4Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC4Range = new DataGridViewProgressColumn();
            this.columnC5Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC5Range = new DataGridViewProgressColumn();
            this.columnC6Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC6Range = new DataGridViewProgressColumn();
            this.columnC7Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnC7Range = new DataGridViewProgressColumn();
            this.columnSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDataHash = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnOriginalRow = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            this.SuspendLayout();
            // 
            // gridView
            // 
            this.gridView.AllowUserToAddRows = false;
            this.gridView.AllowUserToDeleteRows = false;
            this.gridView.AllowUserToResizeRows = false;
            this.gridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnTimestamp,
            this.columnToolID,
            this.columnAction,
            this.columnStatus,
            this.columnAdditional,
            this.columnBattery,
            this.columnC1Status,
            this.columnC1Range,
            this.columnC2Status,
            this.columnC2Range,
            this.columnC3Status,
            this.columnC3Range,
            this.columnC4Status,
            this.columnC4Range,
            this.columnC5Status,
            this.columnC5Range,
            this.columnC6Status,
            this.columnC6Range,
            this.columnC7Status,
            this.columnC7Range,
            this.columnSource,
            this.columnDataHash,
            this.columnOriginalRow});
            this.gridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridView.Location = new System.Drawing.Point(0, 0);
            this.gridView.Name = "gridView";
            this.gridView.ReadOnly = true;
            this.gridView.RowHeadersVisible = false;
            this.gridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridView.Size = new System.Drawing.Size(800, 400);
            this.gridView.TabIndex = 0;
            this.gridView.VirtualMode = true;
            // 
            // columnTimestamp
            // 
            this.columnTimestamp.HeaderText = "Time";
            this.columnTimestamp.Name = "Timestamp";
            this.columnTimestamp.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnTimestamp.Width = 130;
            // 
            // columnToolID
            // 
            this.columnToolID.HeaderText = "Tool ID";
            this.columnToolID.Name = "ToolID";
            this.columnToolID.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnToolID.Width = 80;
            // 
            // columnAction
            // 
            this.columnAction.HeaderText = "Action";
            this.columnAction.Name = "Action";
            this.columnAction.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnAction.Width = 110;
            // 
            // columnStatus
            // 
            this.columnStatus.HeaderText = "Status";
            this.columnStatus.Name = "Status";
            this.columnStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnStatus.Width = 130;
            // 
            // columnAdditional
            // 
            this.columnAdditional.HeaderText = "Additional";
            this.columnAdditional.Name = "Additional";
            this.columnAdditional.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnAdditional.Width = 150;
            // 
            // columnBattery
            // 
            this.columnBattery.HeaderText = "Battery %";
            this.columnBattery.Name = "Battery";
            this.columnBattery.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnBattery.Width = 60;
            this.columnBattery.DefaultCellStyle.Format = "0;''";
            // 
            // columnC1Status
            // 
            this.columnC1Status.HeaderText = "Status 1";
            this.columnC1Status.Name = "C1Status";
            this.columnC1Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC1Status.Width = 55;
            // 
            // columnC1Range
            // 
            this.columnC1Range.HeaderText = "Range 1";
            this.columnC1Range.Name = "C1Range";
            this.columnC1Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC1Range.Width = 60;
            // 
            // columnC2Status
            // 
            this.columnC2Status.HeaderText = "Status 2";
            this.columnC2Status.Name = "C2Status";
            this.columnC2Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC2Status.Width = 55;
            // 
            // columnC2Range
            // 
            this.columnC2Range.HeaderText = "Range 2";
            this.columnC2Range.Name = "C2Range";
            this.columnC2Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC2Range.Width = 60;
            // 
            // columnC3Status
            // 
            this.columnC3Status.HeaderText = "Status 3";
            this.columnC3Status.Name = "C3Status";
            this.columnC3Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC3Status.Width = 55;
            // 
            // columnC3Range
            // 
            this.columnC3Range.HeaderText = "Range 3";
            this.columnC3Range.Name = "C3Range";
            this.columnC3Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC3Range.Width = 60;
            // 
            // columnC4Status
            // 
            this.columnC4Status.HeaderText = "Status 4";
            this.columnC4Status.Name = "C4Status";
            this.columnC4Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC4Status.Width = 55;
            // 
            // columnC4Range
            // 
            this.columnC4Range.HeaderText = "Range 4";
            this.columnC4Range.Name = "C4Range";
            this.columnC4Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC4Range.Width = 60;
            // 
            // columnC5Status
            // 
            this.columnC5Status.HeaderText = "Status 5";
            this.columnC5Status.Name = "C5Status";
            this.columnC5Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC5Status.Width = 55;
            // 
            // columnC5Range
            // 
            this.columnC5Range.HeaderText = "Range 5";
            this.columnC5Range.Name = "C5Range";
            this.columnC5Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC5Range.Width = 60;
            // 
            // columnC6Status
            // 
            this.columnC6Status.HeaderText = "Status 6";
            this.columnC6Status.Name = "C6Status";
            this.columnC6Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC6Status.Width = 55;
            // 
            // columnC6Range
            // 
            this.columnC6Range.HeaderText = "Range 6";
            this.columnC6Range.Name = "C6Range";
            this.columnC6Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC6Range.Width = 60;
            // 
            // columnC7Status
            // 
            this.columnC7Status.HeaderText = "Status 7";
            this.columnC7Status.Name = "C7Status";
            this.columnC7Status.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC7Status.Width = 55;
            // 
            // columnC7Range
            // 
            this.columnC7Range.HeaderText = "Range 7";
            this.columnC7Range.Name = "C7Range";
            this.columnC7Range.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnC7Range.Width = 60;
            // 
            // columnSource
            // 
            this.columnSource.HeaderText = "Source";
            this.columnSource.Name = "Source";
            this.columnSource.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnSource.Width = 70;
            // 
            // columnDataHash
            // 
            this.columnDataHash.HeaderText = "Data hash";
            this.columnDataHash.Name = "DataHash";
            this.columnDataHash.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnDataHash.Width = 80;
            this.columnDataHash.Visible = false;
            // 
            // columnOriginalRow
            // 
            this.columnOriginalRow.HeaderText = "Original row";
            this.columnOriginalRow.Name = "OriginalRow";
            this.columnOriginalRow.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.columnOriginalRow.Width = 60;
            this.columnOriginalRow.Visible = false;
            // 
            // MergedDataControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridView);
            this.Name = "MergedDataControl";
            this.Size = new System.Drawing.Size(800, 400);
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView gridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTimestamp;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnToolID;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnAction;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnAdditional;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnBattery;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC1Status;
        private DataGridViewProgressColumn columnC1Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC2Status;
        private DataGridViewProgressColumn columnC2Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC3Status;
        private DataGridViewProgressColumn columnC3Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC4Status;
        private DataGridViewProgressColumn columnC4Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC5Status;
        private DataGridViewProgressColumn columnC5Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC6Status;
        private DataGridViewProgressColumn columnC6Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnC7Status;
        private DataGridViewProgressColumn columnC7Range;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDataHash;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnOriginalRow;
    }
}
