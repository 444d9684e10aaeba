namespace Shogidokoro
{
    partial class InfoViewControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoViewControl));
            this.nameLabel = new System.Windows.Forms.Label();
            this.infoPanel = new System.Windows.Forms.Panel();
            this.hashFullLabel = new System.Windows.Forms.Label();
            this.npsLabel = new System.Windows.Forms.Label();
            this.nodesLabel = new System.Windows.Forms.Label();
            this.currMoveLabel = new System.Windows.Forms.Label();
            this.depthLabel = new System.Windows.Forms.Label();
            this.ponderLabel = new System.Windows.Forms.Label();
            this.infoListView = new System.Windows.Forms.ListView();
            this.timeHeader = new System.Windows.Forms.ColumnHeader();
            this.depthHeader = new System.Windows.Forms.ColumnHeader();
            this.nodesHeader = new System.Windows.Forms.ColumnHeader();
            this.scoreHeader = new System.Windows.Forms.ColumnHeader();
            this.boundHeader = new System.Windows.Forms.ColumnHeader();
            this.pvHeader = new System.Windows.Forms.ColumnHeader();
            this.pvContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.addPvToBranchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.infoPanel.SuspendLayout();
            this.pvContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.AutoEllipsis = true;
            resources.ApplyResources(this.nameLabel, "nameLabel");
            this.nameLabel.Name = "nameLabel";
            // 
            // infoPanel
            // 
            this.infoPanel.BackColor = System.Drawing.SystemColors.Window;
            this.infoPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.infoPanel.Controls.Add(this.hashFullLabel);
            this.infoPanel.Controls.Add(this.npsLabel);
            this.infoPanel.Controls.Add(this.nodesLabel);
            this.infoPanel.Controls.Add(this.currMoveLabel);
            this.infoPanel.Controls.Add(this.depthLabel);
            this.infoPanel.Controls.Add(this.ponderLabel);
            this.infoPanel.Controls.Add(this.nameLabel);
            resources.ApplyResources(this.infoPanel, "infoPanel");
            this.infoPanel.Name = "infoPanel";
            this.infoPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.infoPanel_Paint);
            // 
            // hashFullLabel
            // 
            resources.ApplyResources(this.hashFullLabel, "hashFullLabel");
            this.hashFullLabel.Name = "hashFullLabel";
            // 
            // npsLabel
            // 
            resources.ApplyResources(this.npsLabel, "npsLabel");
            this.npsLabel.Name = "npsLabel";
            // 
            // nodesLabel
            // 
            resources.ApplyResources(this.nodesLabel, "nodesLabel");
            this.nodesLabel.Name = "nodesLabel";
            // 
            // currMoveLabel
            // 
            resources.ApplyResources(this.currMoveLabel, "currMoveLabel");
            this.currMoveLabel.Name = "currMoveLabel";
            // 
            // depthLabel
            // 
            resources.ApplyResources(this.depthLabel, "depthLabel");
            this.depthLabel.Name = "depthLabel";
            // 
            // ponderLabel
            // 
            resources.ApplyResources(this.ponderLabel, "ponderLabel");
            this.ponderLabel.Name = "ponderLabel";
            // 
            // infoListView
            // 
            resources.ApplyResources(this.infoListView, "infoListView");
            this.infoListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.timeHeader,
            this.depthHeader,
            this.nodesHeader,
            this.scoreHeader,
            this.boundHeader,
            this.pvHeader});
            this.infoListView.FullRowSelect = true;
            this.infoListView.MultiSelect = false;
            this.infoListView.Name = "infoListView";
            this.infoListView.UseCompatibleStateImageBehavior = false;
            this.infoListView.View = System.Windows.Forms.View.Details;
            this.infoListView.SizeChanged += new System.EventHandler(this.infoListView_SizeChanged);
            this.infoListView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.infoListView_MouseDown);
            // 
            // timeHeader
            // 
            resources.ApplyResources(this.timeHeader, "timeHeader");
            // 
            // depthHeader
            // 
            resources.ApplyResources(this.depthHeader, "depthHeader");
            // 
            // nodesHeader
            // 
            resources.ApplyResources(this.nodesHeader, "nodesHeader");
            // 
            // scoreHeader
            // 
            resources.ApplyResources(this.scoreHeader, "scoreHeader");
            // 
            // boundHeader
            // 
            resources.ApplyResources(this.boundHeader, "boundHeader");
            // 
            // pvHeader
            // 
            resources.ApplyResources(this.pvHeader, "pvHeader");
            // 
            // pvContextMenuStrip
            // 
            this.pvContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyToolStripMenuItem,
            this.copyAllToolStripMenuItem,
            this.toolStripMenuItem1,
            this.addPvToBranchToolStripMenuItem});
            this.pvContextMenuStrip.Name = "pvContextMenuStrip";
            resources.ApplyResources(this.pvContextMenuStrip, "pvContextMenuStrip");
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // copyAllToolStripMenuItem
            // 
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            resources.ApplyResources(this.copyAllToolStripMenuItem, "copyAllToolStripMenuItem");
            this.copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // addPvToBranchToolStripMenuItem
            // 
            this.addPvToBranchToolStripMenuItem.Name = "addPvToBranchToolStripMenuItem";
            resources.ApplyResources(this.addPvToBranchToolStripMenuItem, "addPvToBranchToolStripMenuItem");
            this.addPvToBranchToolStripMenuItem.Click += new System.EventHandler(this.addPvToBranchToolStripMenuItem_Click);
            // 
            // InfoViewControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.infoListView);
            this.Controls.Add(this.infoPanel);
            resources.ApplyResources(this, "$this");
            this.Name = "InfoViewControl";
            this.infoPanel.ResumeLayout(false);
            this.infoPanel.PerformLayout();
            this.pvContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.Panel infoPanel;
        private System.Windows.Forms.ListView infoListView;
        private System.Windows.Forms.ColumnHeader timeHeader;
        private System.Windows.Forms.ColumnHeader depthHeader;
        private System.Windows.Forms.ColumnHeader nodesHeader;
        private System.Windows.Forms.ColumnHeader scoreHeader;
        private System.Windows.Forms.ColumnHeader pvHeader;
        private System.Windows.Forms.Label depthLabel;
        private System.Windows.Forms.Label nodesLabel;
        private System.Windows.Forms.Label currMoveLabel;
        private System.Windows.Forms.Label hashFullLabel;
        private System.Windows.Forms.Label npsLabel;
        private System.Windows.Forms.Label ponderLabel;
        private System.Windows.Forms.ContextMenuStrip pvContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem addPvToBranchToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader boundHeader;
    }
}
