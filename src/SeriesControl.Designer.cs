namespace Shogidokoro
{
    partial class SeriesControl
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SeriesControl));
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.alternateCheckBox = new System.Windows.Forms.CheckBox();
            this.seriesUpDown = new System.Windows.Forms.NumericUpDown();
            this.label = new System.Windows.Forms.Label();
            this.seriesCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.seriesUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            resources.ApplyResources(this.groupBox, "groupBox");
            this.groupBox.Controls.Add(this.alternateCheckBox);
            this.groupBox.Controls.Add(this.seriesUpDown);
            this.groupBox.Controls.Add(this.label);
            this.groupBox.Controls.Add(this.seriesCheckBox);
            this.groupBox.Name = "groupBox";
            this.groupBox.TabStop = false;
            // 
            // alternateCheckBox
            // 
            resources.ApplyResources(this.alternateCheckBox, "alternateCheckBox");
            this.alternateCheckBox.Name = "alternateCheckBox";
            this.alternateCheckBox.UseVisualStyleBackColor = true;
            // 
            // seriesUpDown
            // 
            resources.ApplyResources(this.seriesUpDown, "seriesUpDown");
            this.seriesUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.seriesUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.seriesUpDown.Name = "seriesUpDown";
            this.seriesUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.Name = "label";
            // 
            // seriesCheckBox
            // 
            resources.ApplyResources(this.seriesCheckBox, "seriesCheckBox");
            this.seriesCheckBox.Name = "seriesCheckBox";
            this.seriesCheckBox.UseVisualStyleBackColor = true;
            this.seriesCheckBox.CheckedChanged += new System.EventHandler(this.seriesCheckBox_CheckedChanged);
            // 
            // SeriesControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox);
            this.Name = "SeriesControl";
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.seriesUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox;
        private System.Windows.Forms.NumericUpDown seriesUpDown;
        private System.Windows.Forms.Label label;
        private System.Windows.Forms.CheckBox seriesCheckBox;
        private System.Windows.Forms.CheckBox alternateCheckBox;
    }
}
