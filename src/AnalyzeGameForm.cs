/*
 * Edits an AnalyzeGamePref for one of two modes: analysing the shown game, or analysing every game
 * file in a folder, chosen by whether the caller passes a path list. The constructor copies the
 * preference into the controls and places only the group boxes of the chosen mode. Both action
 * buttons run IsValid and then Adopt, which writes the controls back into the preference. In
 * folder mode Adopt also fills the caller's list with the files to analyse. The caller learns the
 * outcome from DialogResult (OK, Ignore or Cancel) and from IsAdopted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
	/// <summary>
	/// 棋譜解析・棋譜連続解析の設定ダイアログ
	/// </summary>
	public class AnalyzeGameForm : Form
	{
		private AnalyzeGamePref analyzeGamePref;	// 設定対象
		private List<Engine> engineList;			// エンジンリスト
		/// <summary>
		/// Owned by the caller; Adopt appends to it in place rather than replacing it.
		/// </summary>
		private List<string> filePathList;			// 連続解析の対象ファイル（連続解析でなければnull）
		private bool isConsecutive;					// 連続解析かどうか
		/// <summary>
		/// Also set by EngineDeleted, so after an engine reset the caller sees true even if the
		/// dialog is cancelled, and keeps the cleared engine.
		/// </summary>
		private bool isAdopted;						// 設定を採用したかどうか

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pref">設定対象</param>
		/// <param name="list">エンジンリスト</param>
		/// <param name="pathList">連続解析の対象ファイルを入れるリスト（連続解析でなければnull）</param>
		public AnalyzeGameForm(AnalyzeGamePref pref, List<Engine> list, List<string> pathList)
		{
			InitializeComponent();
			analyzeGamePref = pref;
			engineList = list;
			filePathList = pathList;
			// A non-null list is the only switch between the two modes for the whole dialog.
			isConsecutive = (pathList != null);

			// エンジン
			if (engineList.Count > 0)
			{
				ComboBoxUtil.SetupEngineComboBox(engineComboBox, engineList, analyzeGamePref.Engine.Path);
			}
			else
			{
				engineComboBox.Enabled = false;
				// With no engines at all, both action buttons are disabled and only Cancel can
				// close the dialog.
				EngineDeleted(true);
			}

			if (isConsecutive)
			{
				// 棋譜を一括解析のとき
				this.Text = Resources.ConsecutiveAnalyze;
				pathTextBox.Text = analyzeGamePref.SearchPath;
				subfolderCheckBox.Checked = analyzeGamePref.SearchSubfolders;
				csaCheckBox.Checked = analyzeGamePref.IsCSA;
				kifCheckBox.Checked = analyzeGamePref.IsKIF;
				ki2CheckBox.Checked = analyzeGamePref.IsKI2;
				psnCheckBox.Checked = analyzeGamePref.IsPSN;
				dontOverwriteCheckBox.Checked = analyzeGamePref.DontOverwrite;
				// Folder mode has no settings-only action, so OK takes the hidden button's place
				// next to Cancel.
				settingButton.Hide();
				okButton.Text = "OK";
				okButton.Left = settingButton.Left;
				// The designer adds only the three buttons to the form, so group boxes not passed
				// here never appear. The stored time is clamped to 1–999 below because the up-down
				// control's range is 1–999.
				LayoutRows(engineGroupBox, timeGroupBox, locationGroupBox, fileTypeGroupBox, dontOverwriteCheckBox);
			}
			else
			{
				if (analyzeGamePref.FromStartingPosition)
				{
					startRadioButton.Checked = true;
				}
				else
				{
					currentRadioButton.Checked = true;
				}
				LayoutRows(engineGroupBox, timeGroupBox, scopeGroupBox);
			}
			// 思考時間
			timeUpDown.Value = Math.Max(1, Math.Min(999, analyzeGamePref.TimePerMove));
		}

		/// <summary>
		/// 表示する行を上から並べ、ボタンを最下段に置く
		/// </summary>
		private void LayoutRows(params Control[] rows)
		{
			// Rows are stacked from y=12 with an 8-pixel gap. Single mode: engine 56, time 56,
			// scope 80 gives tops 12, 76, 140, and y ends at 228. Buttons go at 232, and the
			// client height becomes 270.
			int y = 12;
			foreach (Control row in rows)
			{
				row.Location = new System.Drawing.Point(12, y);
				this.Controls.Add(row);
				y += row.Height + 8;
			}
			// The chained assignment puts all three buttons on one line. The hidden settings
			// button is moved too, which is harmless.
			okButton.Top = settingButton.Top = cancelButton.Top = y + 4;
			this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, y + 42);
		}

		/// <summary>
		/// エンジンがなくなったときの処理
		/// </summary>
		private void EngineDeleted(bool dimOKButton)
		{
			// False when other engines remain after a removal, so the buttons stay usable for the
			// new selection.
			if (dimOKButton)
			{
				okButton.Enabled = false;
				settingButton.Enabled = false;
			}
			// 値も初期化しておく
			analyzeGamePref.Engine = new Engine();
			isAdopted = true;
		}

		/// <summary>
		/// 選択中のエンジンが存在するかどうか（存在しなければリストから削除する）
		/// </summary>
		private bool IsEngineValid()
		{
			// The combo box items and engineList are kept index-aligned. Every removal below is
			// done on both to preserve that.
			int index = engineComboBox.SelectedIndex;
			Engine engine = engineList[index];
			if (File.Exists(engine.Path))
			{
				return true;
			}
			MessageBox.Show(string.Format(Resources.EngineNotExist, engine.NameWithSuffix),
				Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
			engineComboBox.Items.RemoveAt(index);
			// engineList is the caller's list, so the removed engine disappears for the caller as
			// well.
			engineList.RemoveAt(index);
			bool dimOKButton = false;
			if (engineComboBox.Items.Count > 0)
			{
				// Selecting another engine does not proceed with it: false is still returned, so
				// the user must press the button again to confirm the new choice.
				engineComboBox.SelectedIndex = 0;
			}
			else
			{
				engineComboBox.Enabled = false;
				dimOKButton = true;
			}
			EngineDeleted(dimOKButton);
			return false;
		}

		/// <summary>
		/// 入力内容が正しいかどうか
		/// </summary>
		private bool IsValid()
		{
			// エンジンの有無をチェックする
			if (!IsEngineValid())
			{
				return false;
			}
			// 棋譜一括解析の場合
			if (isConsecutive)
			{
				// フォルダが存在するかどうか
				if (!Directory.Exists(pathTextBox.Text))
				{
					// The search folder must exist at the moment of pressing, not only when it was
					// typed or browsed.
					MessageBox.Show(Resources.NoSearchLocation, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				// ファイル形式が一つ以上チェックされているかどうか
				if (!csaCheckBox.Checked && !kifCheckBox.Checked && !ki2CheckBox.Checked && !psnCheckBox.Checked)
				{
					// At least one file type is needed, otherwise no file could match.
					MessageBox.Show(Resources.ChooseTargetType, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 設定を採用する
		/// </summary>
		private void Adopt()
		{
			// Valid because IsValid has just confirmed the selected index refers to an existing
			// engine.
			analyzeGamePref.Engine = engineList[engineComboBox.SelectedIndex];
			// 思考時間
			analyzeGamePref.TimePerMove = (int)timeUpDown.Value;
			if (isConsecutive)
			{
				analyzeGamePref.SearchPath = pathTextBox.Text;
				analyzeGamePref.SearchSubfolders = subfolderCheckBox.Checked;
				analyzeGamePref.IsCSA = csaCheckBox.Checked;
				analyzeGamePref.IsKIF = kifCheckBox.Checked;
				analyzeGamePref.IsKI2 = ki2CheckBox.Checked;
				analyzeGamePref.IsPSN = psnCheckBox.Checked;
				analyzeGamePref.DontOverwrite = dontOverwriteCheckBox.Checked;

				// ファイル一覧取得
				SearchOption searchOption = analyzeGamePref.SearchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
				// Case-insensitive, so "GAME.KIF" matches ".kif". Path.GetExtension includes the
				// leading dot, which is why the entries have one.
				var extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				if (analyzeGamePref.IsCSA) extensions.Add(".csa");
				if (analyzeGamePref.IsKIF) extensions.Add(".kif");
				if (analyzeGamePref.IsKI2) extensions.Add(".ki2");
				if (analyzeGamePref.IsPSN) extensions.Add(".psn");
				// Sorting by directory and then full path puts files of one folder together. For
				// example, a.csa comes just before a.kif, which the loop below relies on.
				filePathList.AddRange(PathUtil.EnumerateAccessibleFiles(analyzeGamePref.SearchPath, searchOption)
					.Where(s => extensions.Contains(Path.GetExtension(s)))
					.OrderBy(s => Path.GetDirectoryName(s))
					.ThenBy(s => s));

				// 解析ファイル(.kfk)が既にあるもの（上書きしない場合）と、解析ファイルが重なるものを除く
				string ngPath = "";
				// i advances only when a file is kept, because RemoveAt shifts the next file into
				// slot i.
				for (int i = 0; i < filePathList.Count; )
				{
					string targetPath = filePathList[i];
					string kfkPath = Path.Combine(Path.GetDirectoryName(targetPath), Path.GetFileNameWithoutExtension(targetPath)) + ".kfk";
					// ngPath is the .kfk path of the previously kept file and starts empty, so the
					// first file is never dropped for a clash. Example: a.csa is kept with ngPath
					// a.kfk; then a.kif also maps to a.kfk and is removed.
					if ((analyzeGamePref.DontOverwrite && File.Exists(kfkPath)) || kfkPath.Equals(ngPath))
					{
						filePathList.RemoveAt(i);
					}
					else
					{
						// Removed files do not update ngPath, so a clash is always checked against
						// the last file that will actually be analysed.
						ngPath = kfkPath;
						i++;
					}
				}
			}
			else
			{
				analyzeGamePref.FromStartingPosition = startRadioButton.Checked;
			}
			// Set last, after the preference and list are fully updated.
			isAdopted = true;
		}

		/// <summary>
		/// 設定を採用したかどうか
		/// </summary>
		public bool IsAdopted()
		{
			return isAdopted;
		}

		/// <summary>
		/// OKボタン押下時処理
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			if (!IsValid())
			{
				return;
			}
			Adopt();
			// Setting DialogResult on a modal form closes it. OK means start analysing now.
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// 設定のみボタン押下時処理
		/// </summary>
		private void settingButton_Click(object sender, EventArgs e)
		{
			if (!IsValid())
			{
				return;
			}
			Adopt();
			// Ignore tells the caller the settings were saved without starting an analysis.
			this.DialogResult = DialogResult.Ignore;
		}

		/// <summary>
		/// 参照ボタン押下時処理
		/// </summary>
		private void pathButton_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = Resources.ChooseSearchLocation;
				// The current text is used as the starting folder only when it names an existing
				// folder.
				if (Directory.Exists(pathTextBox.Text))
				{
					dialog.SelectedPath = pathTextBox.Text;
				}
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					pathTextBox.Text = dialog.SelectedPath;
				}
			}
		}

		#region Windows フォーム デザイナで生成されたコード

		private System.Windows.Forms.GroupBox engineGroupBox;
		private System.Windows.Forms.ComboBox engineComboBox;
		private System.Windows.Forms.GroupBox timeGroupBox;
		private System.Windows.Forms.NumericUpDown timeUpDown;
		private System.Windows.Forms.Label timeLabel;
		private System.Windows.Forms.GroupBox scopeGroupBox;
		private System.Windows.Forms.RadioButton startRadioButton;
		private System.Windows.Forms.RadioButton currentRadioButton;
		private System.Windows.Forms.GroupBox locationGroupBox;
		private System.Windows.Forms.TextBox pathTextBox;
		private System.Windows.Forms.Button pathButton;
		private System.Windows.Forms.CheckBox subfolderCheckBox;
		private System.Windows.Forms.GroupBox fileTypeGroupBox;
		private System.Windows.Forms.CheckBox csaCheckBox;
		private System.Windows.Forms.CheckBox kifCheckBox;
		private System.Windows.Forms.CheckBox ki2CheckBox;
		private System.Windows.Forms.CheckBox psnCheckBox;
		private System.Windows.Forms.CheckBox dontOverwriteCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button settingButton;
		private System.Windows.Forms.Button cancelButton;

		private void InitializeComponent()
		{
			this.engineGroupBox = new System.Windows.Forms.GroupBox();
			this.engineComboBox = new System.Windows.Forms.ComboBox();
			this.timeGroupBox = new System.Windows.Forms.GroupBox();
			this.timeUpDown = new System.Windows.Forms.NumericUpDown();
			this.timeLabel = new System.Windows.Forms.Label();
			this.scopeGroupBox = new System.Windows.Forms.GroupBox();
			this.startRadioButton = new System.Windows.Forms.RadioButton();
			this.currentRadioButton = new System.Windows.Forms.RadioButton();
			this.locationGroupBox = new System.Windows.Forms.GroupBox();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.pathButton = new System.Windows.Forms.Button();
			this.subfolderCheckBox = new System.Windows.Forms.CheckBox();
			this.fileTypeGroupBox = new System.Windows.Forms.GroupBox();
			this.csaCheckBox = new System.Windows.Forms.CheckBox();
			this.kifCheckBox = new System.Windows.Forms.CheckBox();
			this.ki2CheckBox = new System.Windows.Forms.CheckBox();
			this.psnCheckBox = new System.Windows.Forms.CheckBox();
			this.dontOverwriteCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.settingButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// engineGroupBox
			// 
			this.engineGroupBox.Controls.Add(this.engineComboBox);
			this.engineGroupBox.Name = "engineGroupBox";
			this.engineGroupBox.Size = new System.Drawing.Size(376, 56);
			this.engineGroupBox.Text = "エンジン";
			// 
			// engineComboBox
			// 
			this.engineComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.engineComboBox.Location = new System.Drawing.Point(12, 22);
			this.engineComboBox.Name = "engineComboBox";
			this.engineComboBox.Size = new System.Drawing.Size(352, 22);
			// 
			// timeGroupBox
			// 
			this.timeGroupBox.Controls.Add(this.timeUpDown);
			this.timeGroupBox.Controls.Add(this.timeLabel);
			this.timeGroupBox.Name = "timeGroupBox";
			this.timeGroupBox.Size = new System.Drawing.Size(376, 56);
			this.timeGroupBox.Text = "1手あたりの思考時間";
			// 
			// timeUpDown
			// 
			this.timeUpDown.Location = new System.Drawing.Point(12, 22);
			this.timeUpDown.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
			this.timeUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.timeUpDown.Name = "timeUpDown";
			this.timeUpDown.Size = new System.Drawing.Size(60, 22);
			this.timeUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// timeLabel
			// 
			this.timeLabel.AutoSize = true;
			this.timeLabel.Location = new System.Drawing.Point(76, 26);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Text = "秒";
			// 
			// scopeGroupBox
			// 
			this.scopeGroupBox.Controls.Add(this.startRadioButton);
			this.scopeGroupBox.Controls.Add(this.currentRadioButton);
			this.scopeGroupBox.Name = "scopeGroupBox";
			this.scopeGroupBox.Size = new System.Drawing.Size(376, 80);
			this.scopeGroupBox.Text = "解析範囲";
			// 
			// startRadioButton
			// 
			this.startRadioButton.AutoSize = true;
			this.startRadioButton.Location = new System.Drawing.Point(12, 22);
			this.startRadioButton.Name = "startRadioButton";
			this.startRadioButton.Text = Resources.FromStartingPosition;
			// 
			// currentRadioButton
			// 
			this.currentRadioButton.AutoSize = true;
			this.currentRadioButton.Location = new System.Drawing.Point(12, 48);
			this.currentRadioButton.Name = "currentRadioButton";
			this.currentRadioButton.Text = Resources.FromCurrentPosition;
			// 
			// locationGroupBox
			// 
			this.locationGroupBox.Controls.Add(this.pathTextBox);
			this.locationGroupBox.Controls.Add(this.pathButton);
			this.locationGroupBox.Controls.Add(this.subfolderCheckBox);
			this.locationGroupBox.Name = "locationGroupBox";
			this.locationGroupBox.Size = new System.Drawing.Size(376, 80);
			this.locationGroupBox.Text = "棋譜ファイルを探す場所";
			// 
			// pathTextBox
			// 
			this.pathTextBox.Location = new System.Drawing.Point(12, 22);
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.Size = new System.Drawing.Size(272, 22);
			// 
			// pathButton
			// 
			this.pathButton.Location = new System.Drawing.Point(290, 20);
			this.pathButton.Name = "pathButton";
			this.pathButton.Size = new System.Drawing.Size(74, 26);
			this.pathButton.Text = "参照...";
			this.pathButton.UseVisualStyleBackColor = true;
			this.pathButton.Click += new System.EventHandler(this.pathButton_Click);
			// 
			// subfolderCheckBox
			// 
			this.subfolderCheckBox.AutoSize = true;
			this.subfolderCheckBox.Location = new System.Drawing.Point(12, 52);
			this.subfolderCheckBox.Name = "subfolderCheckBox";
			this.subfolderCheckBox.Text = "サブフォルダも探す";
			// 
			// fileTypeGroupBox
			// 
			this.fileTypeGroupBox.Controls.Add(this.csaCheckBox);
			this.fileTypeGroupBox.Controls.Add(this.kifCheckBox);
			this.fileTypeGroupBox.Controls.Add(this.ki2CheckBox);
			this.fileTypeGroupBox.Controls.Add(this.psnCheckBox);
			this.fileTypeGroupBox.Name = "fileTypeGroupBox";
			this.fileTypeGroupBox.Size = new System.Drawing.Size(376, 52);
			this.fileTypeGroupBox.Text = "対象ファイルの種類";
			// 
			// csaCheckBox
			// 
			this.csaCheckBox.AutoSize = true;
			this.csaCheckBox.Location = new System.Drawing.Point(12, 22);
			this.csaCheckBox.Name = "csaCheckBox";
			this.csaCheckBox.Text = "CSA";
			// 
			// kifCheckBox
			// 
			this.kifCheckBox.AutoSize = true;
			this.kifCheckBox.Location = new System.Drawing.Point(82, 22);
			this.kifCheckBox.Name = "kifCheckBox";
			this.kifCheckBox.Text = "KIF";
			// 
			// ki2CheckBox
			// 
			this.ki2CheckBox.AutoSize = true;
			this.ki2CheckBox.Location = new System.Drawing.Point(152, 22);
			this.ki2CheckBox.Name = "ki2CheckBox";
			this.ki2CheckBox.Text = "KI2";
			// 
			// psnCheckBox
			// 
			this.psnCheckBox.AutoSize = true;
			this.psnCheckBox.Location = new System.Drawing.Point(222, 22);
			this.psnCheckBox.Name = "psnCheckBox";
			this.psnCheckBox.Text = "PSN";
			// 
			// dontOverwriteCheckBox
			// 
			this.dontOverwriteCheckBox.Name = "dontOverwriteCheckBox";
			this.dontOverwriteCheckBox.Size = new System.Drawing.Size(376, 22);
			this.dontOverwriteCheckBox.Text = "解析ファイル(.kfk)がある棋譜は解析しない";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(128, 0);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(80, 26);
			this.okButton.Text = "開始";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// settingButton
			// 
			this.settingButton.Location = new System.Drawing.Point(216, 0);
			this.settingButton.Name = "settingButton";
			this.settingButton.Size = new System.Drawing.Size(80, 26);
			this.settingButton.Text = "設定のみ";
			this.settingButton.UseVisualStyleBackColor = true;
			this.settingButton.Click += new System.EventHandler(this.settingButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(304, 0);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(80, 26);
			this.cancelButton.Text = "キャンセル";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// AnalyzeGameForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(400, 200);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.settingButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AnalyzeGameForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "棋譜解析";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
