/*
 * Shows a small dialog with one checkbox for whether to make a branch in game-record creation. The
 * constructor loads the flag from the given MakeGamePref, and the OK button writes it back; Cancel
 * leaves the object as it was.
 */
using System;
using System.Windows.Forms;

namespace Shogidokoro
{
	/// <summary>
	/// 棋譜作成モードの設定ダイアログ
	/// </summary>
	public class MakeGameForm : Form
	{
		private MakeGamePref makeGamePref;			// 設定対象

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pref">棋譜作成の設定</param>
		public MakeGameForm(MakeGamePref pref)
		{
			InitializeComponent();
			makeGamePref = pref;
			makeBranchCheckBox.Checked = pref.MakeBranch;	// 分岐を作成する
		}

		/// <summary>
		/// OKボタン押下時処理
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			// Runs before the dialog closes, because okButton's DialogResult is OK.
			makeGamePref.MakeBranch = makeBranchCheckBox.Checked;
		}

		#region Windows フォーム デザイナで生成されたコード

		private System.Windows.Forms.CheckBox makeBranchCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private void InitializeComponent()
		{
			this.makeBranchCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// makeBranchCheckBox
			// 
			this.makeBranchCheckBox.AutoSize = true;
			this.makeBranchCheckBox.Location = new System.Drawing.Point(16, 16);
			this.makeBranchCheckBox.Name = "makeBranchCheckBox";
			this.makeBranchCheckBox.Text = "現在の局面以降に分岐を作成する";
			this.makeBranchCheckBox.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(112, 52);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 26);
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(200, 52);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 26);
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// MakeGameForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(296, 92);
			this.Controls.Add(this.makeBranchCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MakeGameForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "棋譜作成";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
