namespace Shogidokoro
{
    partial class ServerMatchForm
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

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerMatchForm));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.hostNameTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.loginNameTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.playerPanel = new System.Windows.Forms.Panel();
            this.autoSavePanel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.timeGroupBox = new System.Windows.Forms.GroupBox();
            this.byoIncComboBox = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.byoIncUpDown = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.minuteUpDown = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.hourUpDown = new System.Windows.Forms.NumericUpDown();
            this.optionalTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.normalTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.logoutCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.timeGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.byoIncUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minuteUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.hourUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // hostNameTextBox
            // 
            resources.ApplyResources(this.hostNameTextBox, "hostNameTextBox");
            this.hostNameTextBox.Name = "hostNameTextBox";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // loginNameTextBox
            // 
            resources.ApplyResources(this.loginNameTextBox, "loginNameTextBox");
            this.loginNameTextBox.Name = "loginNameTextBox";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            // 
            // playerPanel
            // 
            resources.ApplyResources(this.playerPanel, "playerPanel");
            this.playerPanel.Name = "playerPanel";
            // 
            // autoSavePanel
            // 
            resources.ApplyResources(this.autoSavePanel, "autoSavePanel");
            this.autoSavePanel.Name = "autoSavePanel";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.savePasswordCheckBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.hostNameTextBox);
            this.groupBox1.Controls.Add(this.loginNameTextBox);
            this.groupBox1.Controls.Add(this.passwordTextBox);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // savePasswordCheckBox
            // 
            resources.ApplyResources(this.savePasswordCheckBox, "savePasswordCheckBox");
            this.savePasswordCheckBox.Name = "savePasswordCheckBox";
            this.savePasswordCheckBox.UseVisualStyleBackColor = true;
            // 
            // timeGroupBox
            // 
            this.timeGroupBox.Controls.Add(this.byoIncComboBox);
            this.timeGroupBox.Controls.Add(this.label8);
            this.timeGroupBox.Controls.Add(this.byoIncUpDown);
            this.timeGroupBox.Controls.Add(this.label6);
            this.timeGroupBox.Controls.Add(this.minuteUpDown);
            this.timeGroupBox.Controls.Add(this.label5);
            this.timeGroupBox.Controls.Add(this.hourUpDown);
            this.timeGroupBox.Controls.Add(this.optionalTimeRadioButton);
            this.timeGroupBox.Controls.Add(this.normalTimeRadioButton);
            this.timeGroupBox.Controls.Add(this.label4);
            resources.ApplyResources(this.timeGroupBox, "timeGroupBox");
            this.timeGroupBox.Name = "timeGroupBox";
            this.timeGroupBox.TabStop = false;
            // 
            // byoIncComboBox
            // 
            this.byoIncComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.byoIncComboBox.FormattingEnabled = true;
            this.byoIncComboBox.Items.AddRange(new object[] {
            resources.GetString("byoIncComboBox.Items"),
            resources.GetString("byoIncComboBox.Items1")});
            resources.ApplyResources(this.byoIncComboBox, "byoIncComboBox");
            this.byoIncComboBox.Name = "byoIncComboBox";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // byoIncUpDown
            // 
            resources.ApplyResources(this.byoIncUpDown, "byoIncUpDown");
            this.byoIncUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.byoIncUpDown.Name = "byoIncUpDown";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // minuteUpDown
            // 
            resources.ApplyResources(this.minuteUpDown, "minuteUpDown");
            this.minuteUpDown.Maximum = new decimal(new int[] {
            59,
            0,
            0,
            0});
            this.minuteUpDown.Name = "minuteUpDown";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // hourUpDown
            // 
            resources.ApplyResources(this.hourUpDown, "hourUpDown");
            this.hourUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.hourUpDown.Name = "hourUpDown";
            // 
            // optionalTimeRadioButton
            // 
            resources.ApplyResources(this.optionalTimeRadioButton, "optionalTimeRadioButton");
            this.optionalTimeRadioButton.Name = "optionalTimeRadioButton";
            this.optionalTimeRadioButton.UseVisualStyleBackColor = true;
            this.optionalTimeRadioButton.CheckedChanged += new System.EventHandler(this.optionalTimeRadioButton_CheckedChanged);
            // 
            // normalTimeRadioButton
            // 
            resources.ApplyResources(this.normalTimeRadioButton, "normalTimeRadioButton");
            this.normalTimeRadioButton.Name = "normalTimeRadioButton";
            this.normalTimeRadioButton.UseVisualStyleBackColor = true;
            this.normalTimeRadioButton.CheckedChanged += new System.EventHandler(this.normalTimeRadioButton_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // logoutCheckBox
            // 
            resources.ApplyResources(this.logoutCheckBox, "logoutCheckBox");
            this.logoutCheckBox.Name = "logoutCheckBox";
            this.logoutCheckBox.UseVisualStyleBackColor = true;
            // 
            // ServerMatchForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.logoutCheckBox);
            this.Controls.Add(this.timeGroupBox);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.autoSavePanel);
            this.Controls.Add(this.playerPanel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServerMatchForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ServerMatchForm_FormClosed);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.timeGroupBox.ResumeLayout(false);
            this.timeGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.byoIncUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minuteUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.hourUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox hostNameTextBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox loginNameTextBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Panel playerPanel;
        private System.Windows.Forms.Panel autoSavePanel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox savePasswordCheckBox;
        private System.Windows.Forms.GroupBox timeGroupBox;
        private System.Windows.Forms.RadioButton optionalTimeRadioButton;
        private System.Windows.Forms.RadioButton normalTimeRadioButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown minuteUpDown;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown hourUpDown;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown byoIncUpDown;
        private System.Windows.Forms.ComboBox byoIncComboBox;
        private System.Windows.Forms.CheckBox logoutCheckBox;
    }
}
