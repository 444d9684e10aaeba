/*
 * A settings dialog for mate problems, consecutive solving and analysis, which edits a ProblemPref
 * in place. The mode is fixed at construction: a non-null path list means consecutive solving,
 * which adds the folder, file-type, save-type and overwrite rows; otherwise only the engine and
 * time rows are laid out. The OK and settings-only buttons both run IsValid and then Adopt, and
 * differ only in the DialogResult they set. IsAdopted tells the caller that the pref changed,
 * which includes the case where the engine was reset because none was left.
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
	/// 詰将棋・連続解図・検討の設定ダイアログ
	/// </summary>
	public class ProblemForm : Form
	{
		/// <summary>
		/// The caller's object is written directly, so changes are visible without copying back.
		/// </summary>
		private ProblemPref problemPref;			// 設定対象
		private List<Engine> engineList;			// エンジンリスト
		/// <summary>
		/// The caller's list; Adopt appends to it and never clears it.
		/// </summary>
		private List<string> filePathList;			// 連続解図の対象ファイル（連続解図でなければnull）
		private bool isConsecutive;					// 連続解図かどうか
		private bool isAnalyze;						// 検討かどうか
		/// <summary>
		/// EngineDeleted also sets this, so it can be true even when the dialog is cancelled.
		/// </summary>
		private bool isAdopted;						// 設定を採用したかどうか

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="pref">設定対象</param>
		/// <param name="list">エンジンリスト</param>
		/// <param name="pathList">連続解図の対象ファイルを入れるリスト（連続解図でなければnull）</param>
		/// <param name="analyze">検討かどうか</param>
		public ProblemForm(ProblemPref pref, List<Engine> list, List<string> pathList, bool analyze)
		{
			// Every control is created here, so this must run before any field below touches one.
			InitializeComponent();
			problemPref = pref;
			engineList = list;
			filePathList = pathList;
			isConsecutive = (filePathList != null);
			isAnalyze = analyze;

			// エンジン
			if (engineList.Count > 0)
			{
				ComboBoxUtil.SetupEngineComboBox(engineComboBox, engineList, problemPref.Engine.Path);
			}
			else
			{
				// With no engines, OK and settings-only are disabled and the pref's engine is
				// reset to an empty Engine.
				engineComboBox.Enabled = false;
				EngineDeleted(true);
			}

			if (isConsecutive)
			{
				// 連続解図用
				this.Text = Resources.ConsecutiveProblem;
				pathTextBox.Text = problemPref.SearchPath;
				subfolderCheckBox.Checked = problemPref.SearchSubfolders;
				csaCheckBox.Checked = problemPref.IsCSA;
				kifCheckBox.Checked = problemPref.IsKIF;
				ki2CheckBox.Checked = problemPref.IsKI2;
				bodCheckBox.Checked = problemPref.IsBOD;
				psnCheckBox.Checked = problemPref.IsPSN;
				// Anything other than CSA or KIF maps to index 2 (PSN). Setting the index raises
				// SelectedIndexChanged, which fills in the overwrite checkbox text.
				fileTypeComboBox.SelectedIndex =
					(problemPref.SavedType == KifuType.CSA)? 0:
					(problemPref.SavedType == KifuType.KIF)? 1: 2;
				dontOverwriteCheckBox.Checked = problemPref.DontOverwrite;
				// Settings-only is hidden in this mode, and OK takes its place and label.
				settingButton.Hide();
				okButton.Text = "OK";
				okButton.Left = settingButton.Left;
				// Only the rows passed to LayoutRows are added to the form, so this sets both
				// which rows show and their order.
				LayoutRows(engineGroupBox, timeGroupBox, locationGroupBox, fileTypeGroupBox, savedTypePanel, dontOverwriteCheckBox);
			}
			else
			{
				if (isAnalyze)
				{
					this.Text = Resources.Analyze;
				}
				LayoutRows(engineGroupBox, timeGroupBox);
			}

			// 探索条件
			TimeSpan limitTime = new TimeSpan(0, 0, problemPref.LimitTime);
			// Hours are capped at 99 to fit hourUpDown's maximum. For example, 3725 seconds shows
			// as 1:02:05, but 101 hours shows as 99:00:00.
			hourUpDown.Value = Math.Min((int)limitTime.TotalHours, 99);
			minuteUpDown.Value = limitTime.Minutes;
			secondUpDown.Value = limitTime.Seconds;
			if (problemPref.IsInfinite)
			{
				infiniteRadioButton.Checked = true;
			}
			else
			{
				limitRadioButton.Checked = true;
			}
			// This syncs the up-downs' enabled state explicitly; the handler ignores its
			// arguments, so nulls are fine.
			timeLimitRadioButtons_CheckedChanged(null, null);
		}

		/// <summary>
		/// 表示する行を上から並べ、ボタンを最下段に置く
		/// </summary>
		private void LayoutRows(params Control[] rows)
		{
			// Rows stack from y=12 at x=12 with an 8-pixel gap. For engine (56) and time (80), y
			// goes 12 → 76 → 164, the buttons land at 168, and the client height becomes 206.
			int y = 12;
			foreach (Control row in rows)
			{
				row.Location = new System.Drawing.Point(12, y);
				// The designer code leaves these rows out of Controls, so a row that is not passed
				// here is never shown.
				this.Controls.Add(row);
				y += row.Height + 8;
			}
			okButton.Top = settingButton.Top = cancelButton.Top = y + 4;
			this.ClientSize = new System.Drawing.Size(this.ClientSize.Width, y + 42);
		}

		/// <summary>
		/// エンジンがなくなったときの処理
		/// </summary>
		private void EngineDeleted(bool dimOKButton)
		{
			if (dimOKButton)
			{
				// This is dimmed only when no engine remains, because the dialog cannot be adopted
				// without one.
				okButton.Enabled = false;
				settingButton.Enabled = false;
			}
			// 値も初期化しておく
			problemPref.Engine = new Engine();
			// Marks the pref as changed so the caller sees the reset even if the user cancels.
			isAdopted = true;
		}

		/// <summary>
		/// 選択中のエンジンが存在するかどうか（存在しなければリストから削除する）
		/// </summary>
		private bool IsEngineValid()
		{
			// This assumes an item is selected, and that the combo items and engineList share the
			// same indices.
			int index = engineComboBox.SelectedIndex;
			Engine engine = engineList[index];
			if (File.Exists(engine.Path))
			{
				return true;
			}
			MessageBox.Show(string.Format(Resources.EngineNotExist, engine.NameWithSuffix),
				Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Error);
			// Both lists are trimmed at the same index to keep them aligned. engineList is the
			// caller's list, so the removal lasts.
			engineComboBox.Items.RemoveAt(index);
			engineList.RemoveAt(index);
			bool dimOKButton = false;
			if (engineComboBox.Items.Count > 0)
			{
				engineComboBox.SelectedIndex = 0;
			}
			else
			{
				engineComboBox.Enabled = false;
				dimOKButton = true;
			}
			EngineDeleted(dimOKButton);
			// This returns false even when another engine is now selected, so the user must
			// confirm again.
			return false;
		}

		/// <summary>
		/// 入力内容が正しいかどうか
		/// </summary>
		private bool IsValid()
		{
			// 探索条件
			if (limitRadioButton.Checked && hourUpDown.Value == 0 && minuteUpDown.Value == 0 && secondUpDown.Value == 0)
			{
				MessageBox.Show(Resources.TimeZeroNotAllowedProblem, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// エンジン
			if (!IsEngineValid())
			{
				return false;
			}
			if (isConsecutive)
			{
				// 探す場所
				if (!Directory.Exists(pathTextBox.Text))
				{
					MessageBox.Show(Resources.NoSearchLocation, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				// 対象ファイルの種類
				if (!csaCheckBox.Checked && !kifCheckBox.Checked && !ki2CheckBox.Checked && !bodCheckBox.Checked && !psnCheckBox.Checked)
				{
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
			// This relies on the combo index still matching engineList, which IsEngineValid keeps.
			problemPref.Engine = engineList[engineComboBox.SelectedIndex];
			problemPref.IsInfinite = infiniteRadioButton.Checked;
			// With infinite chosen, LimitTime keeps its previous value.
			if (limitRadioButton.Checked)
			{
				TimeSpan newTime = new TimeSpan((int)hourUpDown.Value, (int)minuteUpDown.Value, (int)secondUpDown.Value);
				// For example, 1 h 2 min 5 s becomes 3725.
				problemPref.LimitTime = (int)newTime.TotalSeconds;
			}

			if (isConsecutive)
			{
				problemPref.SearchPath = pathTextBox.Text;
				problemPref.SearchSubfolders = subfolderCheckBox.Checked;
				problemPref.IsCSA = csaCheckBox.Checked;
				problemPref.IsKIF = kifCheckBox.Checked;
				problemPref.IsKI2 = ki2CheckBox.Checked;
				problemPref.IsBOD = bodCheckBox.Checked;
				problemPref.IsPSN = psnCheckBox.Checked;
				problemPref.SavedType =
					(fileTypeComboBox.SelectedIndex == 0)? KifuType.CSA:
					(fileTypeComboBox.SelectedIndex == 1)? KifuType.KIF: KifuType.PSN;
				problemPref.DontOverwrite = dontOverwriteCheckBox.Checked;

				// 対象ファイルの一覧
				SearchOption searchOption = problemPref.SearchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
				// The comparison ignores case, so "P1.KIF" matches ".kif".
				var extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				if (problemPref.IsCSA) extensions.Add(".csa");
				if (problemPref.IsKIF) extensions.Add(".kif");
				if (problemPref.IsKI2) extensions.Add(".ki2");
				if (problemPref.IsBOD) extensions.Add(".bod");
				if (problemPref.IsPSN) extensions.Add(".psn");
				// Files are sorted by directory and then by full path. The loop below only
				// compares each path with the previously kept one, so it can catch clashing
				// outputs only when they sit next to each other.
				filePathList.AddRange(PathUtil.EnumerateAccessibleFiles(problemPref.SearchPath, searchOption)
					.Where(s => extensions.Contains(Path.GetExtension(s)))
					.OrderBy(s => Path.GetDirectoryName(s))
					.ThenBy(s => s));

				// 保存先が既にあるもの（上書きしない場合）と、保存先が重なるものを除く
				string newExtension = PathUtil.KifuTypeToExtension(problemPref.SavedType);
				string prev = "";
				// i advances only when a file is kept, because RemoveAt shifts the next entry into
				// slot i.
				for (int i = 0; i < filePathList.Count; )
				{
					string cur = filePathList[i];
					// A file's output path is its own path with the saved-type extension. For
					// example, p1.kif and p1.csa in one folder both map to p1 plus newExtension.
					string newFilePath = Path.Combine(Path.GetDirectoryName(cur), Path.GetFileNameWithoutExtension(cur)) + newExtension;
					// When DontOverwrite is on, a source whose extension already equals the saved
					// type maps onto itself, which exists, so it is dropped.
					if ((problemPref.DontOverwrite && File.Exists(newFilePath)) || newFilePath.Equals(prev))
					{
						filePathList.RemoveAt(i);
					}
					else
					{
						// prev tracks only kept entries, so several clashes in a row are all
						// removed.
						prev = newFilePath;
						i++;
					}
				}
			}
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
			// On invalid input the dialog stays open; IsValid has already shown the message.
			if (!IsValid())
			{
				return;
			}
			Adopt();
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
			// Ignore lets the caller tell settings-only apart from OK, after the same validation
			// and adoption.
			this.DialogResult = DialogResult.Ignore;
		}

		/// <summary>
		/// 探索条件ラジオボタン変更時処理
		/// </summary>
		private void timeLimitRadioButtons_CheckedChanged(object sender, EventArgs e)
		{
			bool enable = limitRadioButton.Checked;
			hourUpDown.Enabled = enable;
			minuteUpDown.Enabled = enable;
			secondUpDown.Enabled = enable;
		}

		/// <summary>
		/// 保存形式コンボボックス変更時処理
		/// </summary>
		private void fileTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The checkbox text names the chosen format through the resource format string.
			dontOverwriteCheckBox.Text = string.Format(Resources.DontOverwriteProblem, fileTypeComboBox.Text);
		}

		/// <summary>
		/// 参照ボタン押下時処理
		/// </summary>
		private void pathButton_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = Resources.ChooseSearchLocation;
				// The browser starts at the typed path only when that folder exists.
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
		private System.Windows.Forms.RadioButton infiniteRadioButton;
		private System.Windows.Forms.RadioButton limitRadioButton;
		private System.Windows.Forms.NumericUpDown hourUpDown;
		private System.Windows.Forms.NumericUpDown minuteUpDown;
		private System.Windows.Forms.NumericUpDown secondUpDown;
		private System.Windows.Forms.Label hourLabel;
		private System.Windows.Forms.Label minuteLabel;
		private System.Windows.Forms.Label secondLabel;
		private System.Windows.Forms.GroupBox locationGroupBox;
		private System.Windows.Forms.TextBox pathTextBox;
		private System.Windows.Forms.Button pathButton;
		private System.Windows.Forms.CheckBox subfolderCheckBox;
		private System.Windows.Forms.GroupBox fileTypeGroupBox;
		private System.Windows.Forms.CheckBox csaCheckBox;
		private System.Windows.Forms.CheckBox kifCheckBox;
		private System.Windows.Forms.CheckBox ki2CheckBox;
		private System.Windows.Forms.CheckBox bodCheckBox;
		private System.Windows.Forms.CheckBox psnCheckBox;
		private System.Windows.Forms.Panel savedTypePanel;
		private System.Windows.Forms.Label savedTypeLabel;
		private System.Windows.Forms.ComboBox fileTypeComboBox;
		private System.Windows.Forms.CheckBox dontOverwriteCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button settingButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// The group boxes, panel and overwrite checkbox are created and sized here but not added
		/// to Controls; LayoutRows places and adds them.
		/// </summary>
		private void InitializeComponent()
		{
			this.engineGroupBox = new System.Windows.Forms.GroupBox();
			this.engineComboBox = new System.Windows.Forms.ComboBox();
			this.timeGroupBox = new System.Windows.Forms.GroupBox();
			this.infiniteRadioButton = new System.Windows.Forms.RadioButton();
			this.limitRadioButton = new System.Windows.Forms.RadioButton();
			this.hourUpDown = new System.Windows.Forms.NumericUpDown();
			this.minuteUpDown = new System.Windows.Forms.NumericUpDown();
			this.secondUpDown = new System.Windows.Forms.NumericUpDown();
			this.hourLabel = new System.Windows.Forms.Label();
			this.minuteLabel = new System.Windows.Forms.Label();
			this.secondLabel = new System.Windows.Forms.Label();
			this.locationGroupBox = new System.Windows.Forms.GroupBox();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.pathButton = new System.Windows.Forms.Button();
			this.subfolderCheckBox = new System.Windows.Forms.CheckBox();
			this.fileTypeGroupBox = new System.Windows.Forms.GroupBox();
			this.csaCheckBox = new System.Windows.Forms.CheckBox();
			this.kifCheckBox = new System.Windows.Forms.CheckBox();
			this.ki2CheckBox = new System.Windows.Forms.CheckBox();
			this.bodCheckBox = new System.Windows.Forms.CheckBox();
			this.psnCheckBox = new System.Windows.Forms.CheckBox();
			this.savedTypePanel = new System.Windows.Forms.Panel();
			this.savedTypeLabel = new System.Windows.Forms.Label();
			this.fileTypeComboBox = new System.Windows.Forms.ComboBox();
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
			this.timeGroupBox.Controls.Add(this.infiniteRadioButton);
			this.timeGroupBox.Controls.Add(this.limitRadioButton);
			this.timeGroupBox.Controls.Add(this.hourUpDown);
			this.timeGroupBox.Controls.Add(this.hourLabel);
			this.timeGroupBox.Controls.Add(this.minuteUpDown);
			this.timeGroupBox.Controls.Add(this.minuteLabel);
			this.timeGroupBox.Controls.Add(this.secondUpDown);
			this.timeGroupBox.Controls.Add(this.secondLabel);
			this.timeGroupBox.Name = "timeGroupBox";
			this.timeGroupBox.Size = new System.Drawing.Size(376, 80);
			this.timeGroupBox.Text = "探索条件";
			// 
			// infiniteRadioButton
			// 
			this.infiniteRadioButton.AutoSize = true;
			this.infiniteRadioButton.Location = new System.Drawing.Point(12, 22);
			this.infiniteRadioButton.Name = "infiniteRadioButton";
			this.infiniteRadioButton.Text = "時間無制限";
			this.infiniteRadioButton.CheckedChanged += new System.EventHandler(this.timeLimitRadioButtons_CheckedChanged);
			// 
			// limitRadioButton
			// 
			this.limitRadioButton.AutoSize = true;
			this.limitRadioButton.Location = new System.Drawing.Point(12, 48);
			this.limitRadioButton.Name = "limitRadioButton";
			this.limitRadioButton.Text = "制限時間";
			this.limitRadioButton.CheckedChanged += new System.EventHandler(this.timeLimitRadioButtons_CheckedChanged);
			// 
			// hourUpDown
			// 
			this.hourUpDown.Location = new System.Drawing.Point(120, 46);
			this.hourUpDown.Maximum = new decimal(new int[] { 99, 0, 0, 0 });
			this.hourUpDown.Name = "hourUpDown";
			this.hourUpDown.Size = new System.Drawing.Size(48, 22);
			// 
			// hourLabel
			// 
			this.hourLabel.AutoSize = true;
			this.hourLabel.Location = new System.Drawing.Point(170, 50);
			this.hourLabel.Name = "hourLabel";
			this.hourLabel.Text = "時間";
			// 
			// minuteUpDown
			// 
			this.minuteUpDown.Location = new System.Drawing.Point(206, 46);
			this.minuteUpDown.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
			this.minuteUpDown.Name = "minuteUpDown";
			this.minuteUpDown.Size = new System.Drawing.Size(48, 22);
			// 
			// minuteLabel
			// 
			this.minuteLabel.AutoSize = true;
			this.minuteLabel.Location = new System.Drawing.Point(256, 50);
			this.minuteLabel.Name = "minuteLabel";
			this.minuteLabel.Text = "分";
			// 
			// secondUpDown
			// 
			this.secondUpDown.Location = new System.Drawing.Point(282, 46);
			this.secondUpDown.Maximum = new decimal(new int[] { 59, 0, 0, 0 });
			this.secondUpDown.Name = "secondUpDown";
			this.secondUpDown.Size = new System.Drawing.Size(48, 22);
			// 
			// secondLabel
			// 
			this.secondLabel.AutoSize = true;
			this.secondLabel.Location = new System.Drawing.Point(332, 50);
			this.secondLabel.Name = "secondLabel";
			this.secondLabel.Text = "秒";
			// 
			// locationGroupBox
			// 
			this.locationGroupBox.Controls.Add(this.pathTextBox);
			this.locationGroupBox.Controls.Add(this.pathButton);
			this.locationGroupBox.Controls.Add(this.subfolderCheckBox);
			this.locationGroupBox.Name = "locationGroupBox";
			this.locationGroupBox.Size = new System.Drawing.Size(376, 80);
			this.locationGroupBox.Text = "詰将棋ファイルを探す場所";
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
			this.fileTypeGroupBox.Controls.Add(this.bodCheckBox);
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
			// bodCheckBox
			// 
			this.bodCheckBox.AutoSize = true;
			this.bodCheckBox.Location = new System.Drawing.Point(222, 22);
			this.bodCheckBox.Name = "bodCheckBox";
			this.bodCheckBox.Text = "BOD";
			// 
			// psnCheckBox
			// 
			this.psnCheckBox.AutoSize = true;
			this.psnCheckBox.Location = new System.Drawing.Point(292, 22);
			this.psnCheckBox.Name = "psnCheckBox";
			this.psnCheckBox.Text = "PSN";
			// 
			// savedTypePanel
			// 
			this.savedTypePanel.Controls.Add(this.savedTypeLabel);
			this.savedTypePanel.Controls.Add(this.fileTypeComboBox);
			this.savedTypePanel.Name = "savedTypePanel";
			this.savedTypePanel.Size = new System.Drawing.Size(376, 26);
			// 
			// savedTypeLabel
			// 
			this.savedTypeLabel.AutoSize = true;
			this.savedTypeLabel.Location = new System.Drawing.Point(0, 5);
			this.savedTypeLabel.Name = "savedTypeLabel";
			this.savedTypeLabel.Text = "解いた問題の保存形式";
			// 
			// fileTypeComboBox
			// 
			this.fileTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fileTypeComboBox.Items.AddRange(new object[] { "CSA", "KIF", "PSN" });
			this.fileTypeComboBox.Location = new System.Drawing.Point(180, 1);
			this.fileTypeComboBox.Name = "fileTypeComboBox";
			this.fileTypeComboBox.Size = new System.Drawing.Size(80, 22);
			this.fileTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.fileTypeComboBox_SelectedIndexChanged);
			// 
			// dontOverwriteCheckBox
			// 
			this.dontOverwriteCheckBox.Name = "dontOverwriteCheckBox";
			this.dontOverwriteCheckBox.Size = new System.Drawing.Size(376, 22);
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
			// ProblemForm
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
			this.Name = "ProblemForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = Resources.MateProblem;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
