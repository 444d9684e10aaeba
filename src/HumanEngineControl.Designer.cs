namespace Shogidokoro
{
	partial class HumanEngineControl
	{
		/// <summary>
		/// 必要なデザイナ変数
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.ComboBox engineComboBox;
		private System.Windows.Forms.TextBox nameTextBox;
		private System.Windows.Forms.Label nameLabel;
		private System.Windows.Forms.RadioButton engineRadioButton;
		private System.Windows.Forms.RadioButton humanRadioButton;
		private System.Windows.Forms.Button configureButton;

		#region コンポーネント デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッド
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HumanEngineControl));
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.configureButton = new System.Windows.Forms.Button();
			this.engineComboBox = new System.Windows.Forms.ComboBox();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.nameLabel = new System.Windows.Forms.Label();
			this.engineRadioButton = new System.Windows.Forms.RadioButton();
			this.humanRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			//
			// groupBox
			//
			this.groupBox.Controls.Add(this.configureButton);
			this.groupBox.Controls.Add(this.engineComboBox);
			this.groupBox.Controls.Add(this.nameTextBox);
			this.groupBox.Controls.Add(this.nameLabel);
			this.groupBox.Controls.Add(this.engineRadioButton);
			this.groupBox.Controls.Add(this.humanRadioButton);
			resources.ApplyResources(this.groupBox, "groupBox");
			this.groupBox.Name = "groupBox";
			this.groupBox.TabStop = false;
			//
			// configureButton
			//
			resources.ApplyResources(this.configureButton, "configureButton");
			this.configureButton.Name = "configureButton";
			this.configureButton.UseVisualStyleBackColor = true;
			this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
			//
			// engineComboBox
			//
			this.engineComboBox.DropDownHeight = 600;
			this.engineComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.engineComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.engineComboBox, "engineComboBox");
			this.engineComboBox.Name = "engineComboBox";
			//
			// nameTextBox
			//
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			//
			// nameLabel
			//
			resources.ApplyResources(this.nameLabel, "nameLabel");
			this.nameLabel.Name = "nameLabel";
			//
			// engineRadioButton
			//
			resources.ApplyResources(this.engineRadioButton, "engineRadioButton");
			this.engineRadioButton.Name = "engineRadioButton";
			this.engineRadioButton.UseVisualStyleBackColor = true;
			this.engineRadioButton.CheckedChanged += new System.EventHandler(this.engineRadioButton_CheckedChanged);
			//
			// humanRadioButton
			//
			resources.ApplyResources(this.humanRadioButton, "humanRadioButton");
			this.humanRadioButton.Name = "humanRadioButton";
			this.humanRadioButton.UseVisualStyleBackColor = true;
			this.humanRadioButton.CheckedChanged += new System.EventHandler(this.humanRadioButton_CheckedChanged);
			//
			// HumanEngineControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox);
			this.Name = "HumanEngineControl";
			this.groupBox.ResumeLayout(false);
			this.groupBox.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
