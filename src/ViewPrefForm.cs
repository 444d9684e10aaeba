/*
 * Edits a ViewPref through a dialog: the constructor copies each setting into a control, and
 * okButton_Click copies them back, so closing with Cancel leaves the object unchanged. Some
 * settings are stored in a different form from the control that shows them: enums and sizes are
 * mapped to combo indices, and each mapping is reversed on OK. The board and piece combo boxes
 * repaint a preview picture from the supplied bitmap arrays. The encoding list is built at
 * runtime, so its indices differ between the one-item and two-item cases.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace Shogidokoro
{
	/// <summary>
	/// ViewPrefFormのクラスです。
	/// </summary>
	public class ViewPrefForm: Form
	{
		/// <summary>
		/// ViewPrefFormのクラスを初期化する.
		/// </summary>
		/// <param name="pref">設定対象</param>
		/// <param name="tempPath">駒音の一時ファイルパス</param>
		/// <param name="board">盤駒見本画像（盤）</param>
		/// <param name="koma">盤駒見本画像（駒）</param>
		public ViewPrefForm(ViewPref pref, string[] tempPath, Bitmap[] board, Bitmap[] koma)
		{
			// Must run first, because every control used below is created inside
			// InitializeComponent.
			InitializeComponent();
			viewPref = pref;
			komaotoTempPath = tempPath;
			boardBitmaps = board;
			komaBitmaps = koma;
			// Any language string other than "Japanese" maps to index 1, so it is saved back as
			// "English".
			orgLanguageIndex = (viewPref.Language.Equals("Japanese"))? 0: 1;
			kifuTypeComboBox.SelectedIndex = (int)viewPref.KifuType - 1;					// 棋譜の種類
			gamesLimitUpDown.Value = viewPref.GameResultLimitCount;							// 対局情報の上限件数
			highlightCheckBox.Checked = viewPref.HighlightLastMove;							// 盤面の最終手を着色する
			animateCheckBox.Checked = viewPref.AnimateMove;									// 駒の移動演出をおこなう
			hideCheckBox.Checked = viewPref.HideEngineInfo;									// 棋譜自動読込時はエンジン情報を表示しない
			saveAsCommentCheckBox.Checked = viewPref.SaveScoreAndPvAsComment;				// コメントに読み筋や評価値を書く
			reverseGoteScoreCheckBox.Checked = viewPref.ReverseGoteScore;					// 後手番の評価値のグラフ表示の符号を反転する
			infoLocationComboBox.SelectedIndex = (int)viewPref.InfoViewLocation;			// 対局情報・エンジン情報表示位置
			ComboBoxUtil.UpdateDropDownWidth(infoLocationComboBox);

			// Only group sizes 0, 3 and 4 have entries (indices 0, 1, 2); any other stored value
			// falls back to index 0, so OK then saves 0.
			digitGroupComboBox.SelectedIndex =												// コメントに書きだす読み筋の桁区切り数
				(viewPref.DigitGroup == 0)? 0:
				(viewPref.DigitGroup == 3)? 1:
				(viewPref.DigitGroup == 4)? 2: 0;
			
			makeGraphCheckBox.Checked = viewPref.MakeGraphFromComment;						// 解析情報を解析コメントから作成する
			convertPvFormatCheckBox.Checked = viewPref.ConvertPvFormatInComment;			// コメント内の読み筋の表記を変換する
			// The NumericUpDown Value setter throws if a stored value exceeds Maximum, which is
			// 999 here and 10000 for the games limit.
			floodgateTimeUpDown.Value = viewPref.FloodgateNormalTime;						// フラッドゲート時の持ち時間
			floodgateIncUpDown.Value = viewPref.FloodgateNormalIncrement;					// フラッドゲート時の増加時間
			komaotoCheckBox.Checked = viewPref.PlayKomaoto;									// 駒の動く効果音
			komaotoComboBox.SelectedIndex = viewPref.KomaotoNum;							// 駒音種類
			// Sets the same enabled state as komaotoCheckBox_CheckedChanged, so the dialog opens
			// consistent even if the handler does not fire.
			komaotoComboBox.Enabled = komaotoCheckBox.Checked;
			komaotoButton.Enabled = komaotoCheckBox.Checked;
			voiceCheckBox.Checked = viewPref.PlayByoyomiVoice;								// 秒読みボイス
			komaComboBox.SelectedIndex = (int)viewPref.KomaType;							// 駒種
			boardComboBox.SelectedIndex = viewPref.BoardNum;								// 盤種
			// TrackBar Maximum is 4, so ReplaySpeed outside 0..4 throws.
			kifuSpeedTrackBar.Value = viewPref.ReplaySpeed;									// 棋譜表示間隔
			languageComboBox.SelectedIndex = orgLanguageIndex;								// 表示言語

			languageLabel.Hide();
			Encoding enc = EncodingUtil.GetDefaultEncoding();
			// Shift_JIS is offered only if the system default encoding is Shift_JIS or the
			// resources are Japanese; UTF-8 is always added last.
			if (enc.WebName.Equals("shift_jis") || Properties.Resources.Language.Equals("Japanese"))
			{
				String encName = "Shift_JIS";
				if (enc.WebName.Equals("shift_jis") && Properties.Resources.Language.Equals("Japanese"))
				{
					// The suffix is added only when both conditions hold.
					encName += "（標準）";
				}
				encodeComboBox.Items.Add(encName);											// Shift_JISを選択肢に追加
			}
			encodeComboBox.Items.Add("UTF-8");												// UTF8を選択項目に追加

			// With one item, that item is UTF-8, so index 0 is chosen whatever encoding was saved.
			if (encodeComboBox.Items.Count == 1)
			{
				encodeComboBox.SelectedIndex = 0;
			}
			else if (viewPref.SavedFileEncoding.WebName.Equals("shift_jis"))
			{
				encodeComboBox.SelectedIndex = 0;
			}
			else
			{
				encodeComboBox.SelectedIndex = 1;
			}

            clearLogCheckBox.Checked = viewPref.ClearLog;									//  ログのクリアを行う
		}

		/// <summary>
		/// OKボタン押下時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void okButton_Click(object sender, EventArgs e)
		{
			viewPref.KifuType = (KifuType)(kifuTypeComboBox.SelectedIndex + 1);				// 棋譜の種類
			viewPref.GameResultLimitCount = (int)gamesLimitUpDown.Value;					// 対局情報の上限件数
			viewPref.HighlightLastMove = highlightCheckBox.Checked;							// 盤面の最終手を着色する
			viewPref.AnimateMove = animateCheckBox.Checked;									// 駒の移動演出をおこなう
			viewPref.HideEngineInfo = hideCheckBox.Checked;									// 棋譜自動読込時はエンジン情報を表示しない
			viewPref.SaveScoreAndPvAsComment = saveAsCommentCheckBox.Checked;				// コメントに読み筋や評価値を書く
			viewPref.ReverseGoteScore = reverseGoteScoreCheckBox.Checked;					// 後手番の評価値のグラフ表示の符号を反転する
			viewPref.InfoViewLocation = (InfoViewLocation)infoLocationComboBox.SelectedIndex;	// 対局情報・エンジン情報表示位置

			viewPref.DigitGroup =															// コメントに書きだす読み筋の桁区切り数
				(digitGroupComboBox.SelectedIndex == 0)? 0:
				(digitGroupComboBox.SelectedIndex == 1)? 3:
				(digitGroupComboBox.SelectedIndex == 2)? 4: 0;

			viewPref.MakeGraphFromComment = makeGraphCheckBox.Checked;						// 解析情報を解析コメントから作成する
			viewPref.ConvertPvFormatInComment = convertPvFormatCheckBox.Checked;			// コメント内の読み筋の表記を変換する
			viewPref.FloodgateNormalTime = (int)floodgateTimeUpDown.Value;					// フラッドゲート時の持ち時間
			viewPref.FloodgateNormalIncrement = (int)floodgateIncUpDown.Value;				// フラッドゲート時の増加時間
			viewPref.PlayKomaoto = komaotoCheckBox.Checked;									// 駒の動く効果音
			viewPref.KomaotoNum = komaotoComboBox.SelectedIndex;							// 駒音種類
			viewPref.PlayByoyomiVoice = voiceCheckBox.Checked;								// 秒読みボイス
			viewPref.KomaType = (KomaType)komaComboBox.SelectedIndex;						// 駒種
			viewPref.BoardNum = boardComboBox.SelectedIndex;								// 盤種
			viewPref.ReplaySpeed = kifuSpeedTrackBar.Value;									// 棋譜表示間隔
			viewPref.Language = (languageComboBox.SelectedIndex == 0)? "Japanese": "English";	// 表示言語
			// Index 0 means UTF-8 when it is the only item and Shift_JIS otherwise, so both checks
			// are needed.
			viewPref.SavedFileEncoding =													// 棋譜保存文字コード
				(encodeComboBox.Items.Count == 1 || encodeComboBox.SelectedIndex == 1)? Encoding.UTF8: Encoding.GetEncoding("shift_jis");
			viewPref.ClearLog = clearLogCheckBox.Checked;
		}

		/// <summary>
		/// 駒音チェックボックス変更時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void komaotoCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			komaotoComboBox.Enabled = komaotoCheckBox.Checked;
			komaotoButton.Enabled = komaotoCheckBox.Checked;
		}

		/// <summary>
		/// 試聴ボタン押下時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void komaotoButton_Click(object sender, EventArgs e)
		{
			// The selected sound index picks the temp file path; if that file is missing, the
			// click does nothing. SoundPlayer.Play plays asynchronously.
			if (File.Exists(komaotoTempPath[komaotoComboBox.SelectedIndex]))
			{
				SoundPlayer player = new SoundPlayer(komaotoTempPath[komaotoComboBox.SelectedIndex]);
				player.Play();
			}
		}

		/// <summary>
		/// 見本盤面の描画処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void boardPictureBox_Paint(object sender, PaintEventArgs e)
		{
			// Using the same rectangle as source and destination copies the top-left area of the
			// board image at pixel scale, cropping instead of scaling.
			Rectangle rect = new Rectangle(new Point(0, 0), boardPictureBox.Size);
			Rectangle komaRect = new Rectangle(new Point(0, 0), komaBitmaps[8].Size);
			e.Graphics.DrawImage(boardBitmaps[boardComboBox.SelectedIndex], rect, rect, GraphicsUnit.Pixel);
			// Each piece set takes 32 slots and the offset inside a set is 8: set 2 draws
			// komaBitmaps[72]. The draw size comes from komaBitmaps[8].
			e.Graphics.DrawImage(komaBitmaps[komaComboBox.SelectedIndex * 32 + 24 - 16], komaRect);
		}

		/// <summary>
		/// 駒種コンボボックス変更時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void komaComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Refresh repaints at once, so boardPictureBox_Paint draws the new selection.
			boardPictureBox.Refresh();
		}

		/// <summary>
		/// 盤種コンボボックス変更時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void boardComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			boardPictureBox.Refresh();
		}

		/// <summary>
		/// 言語コンボボックス変更時処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void languageComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The label shows only while the selection differs from the language the dialog opened
			// with.
			if (languageComboBox.SelectedIndex != orgLanguageIndex)
			{
				languageLabel.Show();
			}
			else
			{
				languageLabel.Hide();
			}
		}

		/// <summary>
		/// リソース後始末処理
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// The caller's object; only okButton_Click writes to it.
        /// </summary>
        private ViewPref viewPref;									// 設定対象
        /// <summary>
        /// Indexed by komaotoComboBox.SelectedIndex.
        /// </summary>
        private string[] komaotoTempPath;							// 駒音の一時ファイルパス

        /// <summary>
        /// Indexed by boardComboBox.SelectedIndex.
        /// </summary>
        private Bitmap[] boardBitmaps;								// 盤面見本画像（盤）
        /// <summary>
        /// Laid out in blocks of 32 per piece set; see boardPictureBox_Paint.
        /// </summary>
        private Bitmap[] komaBitmaps;								// 盤面見本画像（駒）
        /// <summary>
        /// Language index at open: 0 for Japanese, 1 for English.
        /// </summary>
        private int orgLanguageIndex;								// 表示言語

        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox highlightCheckBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TrackBar kifuSpeedTrackBar;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox komaotoCheckBox;
		private System.Windows.Forms.ComboBox kifuTypeComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button komaotoButton;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox komaotoComboBox;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.CheckBox clearLogCheckBox;
		private System.Windows.Forms.CheckBox hideCheckBox;
		private System.Windows.Forms.CheckBox animateCheckBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown gamesLimitUpDown;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.PictureBox boardPictureBox;
		private System.Windows.Forms.ComboBox komaComboBox;
		private System.Windows.Forms.ComboBox boardComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox encodeComboBox;
		private System.Windows.Forms.CheckBox reverseGoteScoreCheckBox;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label languageLabel;
		private System.Windows.Forms.ComboBox languageComboBox;
		private System.Windows.Forms.CheckBox saveAsCommentCheckBox;
		private System.Windows.Forms.CheckBox voiceCheckBox;
		private System.Windows.Forms.CheckBox makeGraphCheckBox;
		private System.Windows.Forms.CheckBox convertPvFormatCheckBox;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.NumericUpDown floodgateIncUpDown;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown floodgateTimeUpDown;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ComboBox digitGroupComboBox;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.ComboBox infoLocationComboBox;
		/// <summary>
		/// Builds the controls, loads their text and layout from resources, and wires the handlers.
		/// encodeComboBox gets no items here; the constructor fills it. The OK and Cancel buttons
		/// set DialogResult, so both close the dialog, and Enter and Esc trigger them.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewPrefForm));
			this.highlightCheckBox = new System.Windows.Forms.CheckBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.kifuSpeedTrackBar = new System.Windows.Forms.TrackBar();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.komaotoCheckBox = new System.Windows.Forms.CheckBox();
			this.kifuTypeComboBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.komaotoButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.komaotoComboBox = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.clearLogCheckBox = new System.Windows.Forms.CheckBox();
			this.hideCheckBox = new System.Windows.Forms.CheckBox();
			this.animateCheckBox = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.gamesLimitUpDown = new System.Windows.Forms.NumericUpDown();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.boardComboBox = new System.Windows.Forms.ComboBox();
			this.boardPictureBox = new System.Windows.Forms.PictureBox();
			this.komaComboBox = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.encodeComboBox = new System.Windows.Forms.ComboBox();
			this.reverseGoteScoreCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.languageLabel = new System.Windows.Forms.Label();
			this.languageComboBox = new System.Windows.Forms.ComboBox();
			this.saveAsCommentCheckBox = new System.Windows.Forms.CheckBox();
			this.voiceCheckBox = new System.Windows.Forms.CheckBox();
			this.makeGraphCheckBox = new System.Windows.Forms.CheckBox();
			this.convertPvFormatCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.label11 = new System.Windows.Forms.Label();
			this.floodgateIncUpDown = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.floodgateTimeUpDown = new System.Windows.Forms.NumericUpDown();
			this.label12 = new System.Windows.Forms.Label();
			this.digitGroupComboBox = new System.Windows.Forms.ComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.infoLocationComboBox = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.kifuSpeedTrackBar)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gamesLimitUpDown)).BeginInit();
			this.groupBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.boardPictureBox)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.floodgateIncUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.floodgateTimeUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// highlightCheckBox
			// 
			resources.ApplyResources(this.highlightCheckBox, "highlightCheckBox");
			this.highlightCheckBox.Name = "highlightCheckBox";
			this.highlightCheckBox.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// kifuSpeedTrackBar
			// 
			resources.ApplyResources(this.kifuSpeedTrackBar, "kifuSpeedTrackBar");
			this.kifuSpeedTrackBar.Maximum = 4;
			this.kifuSpeedTrackBar.Name = "kifuSpeedTrackBar";
			this.kifuSpeedTrackBar.Value = 2;
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// komaotoCheckBox
			// 
			resources.ApplyResources(this.komaotoCheckBox, "komaotoCheckBox");
			this.komaotoCheckBox.Name = "komaotoCheckBox";
			this.komaotoCheckBox.UseVisualStyleBackColor = true;
			this.komaotoCheckBox.CheckedChanged += new System.EventHandler(this.komaotoCheckBox_CheckedChanged);
			// 
			// kifuTypeComboBox
			// 
			this.kifuTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.kifuTypeComboBox.FormattingEnabled = true;
			this.kifuTypeComboBox.Items.AddRange(new object[] {
            resources.GetString("kifuTypeComboBox.Items"),
            resources.GetString("kifuTypeComboBox.Items1"),
            resources.GetString("kifuTypeComboBox.Items2"),
            resources.GetString("kifuTypeComboBox.Items3"),
            resources.GetString("kifuTypeComboBox.Items4")});
			resources.ApplyResources(this.kifuTypeComboBox, "kifuTypeComboBox");
			this.kifuTypeComboBox.Name = "kifuTypeComboBox";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.komaotoButton);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.komaotoComboBox);
			this.groupBox1.Controls.Add(this.komaotoCheckBox);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// komaotoButton
			// 
			resources.ApplyResources(this.komaotoButton, "komaotoButton");
			this.komaotoButton.Name = "komaotoButton";
			this.komaotoButton.UseVisualStyleBackColor = true;
			this.komaotoButton.Click += new System.EventHandler(this.komaotoButton_Click);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// komaotoComboBox
			// 
			this.komaotoComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.komaotoComboBox.FormattingEnabled = true;
			this.komaotoComboBox.Items.AddRange(new object[] {
            resources.GetString("komaotoComboBox.Items"),
            resources.GetString("komaotoComboBox.Items1")});
			resources.ApplyResources(this.komaotoComboBox, "komaotoComboBox");
			this.komaotoComboBox.Name = "komaotoComboBox";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.kifuSpeedTrackBar);
			this.groupBox2.Controls.Add(this.label6);
			this.groupBox2.Controls.Add(this.label7);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// clearLogCheckBox
			// 
			resources.ApplyResources(this.clearLogCheckBox, "clearLogCheckBox");
			this.clearLogCheckBox.Name = "clearLogCheckBox";
			this.clearLogCheckBox.UseVisualStyleBackColor = true;
			// 
			// hideCheckBox
			// 
			resources.ApplyResources(this.hideCheckBox, "hideCheckBox");
			this.hideCheckBox.Name = "hideCheckBox";
			this.hideCheckBox.UseVisualStyleBackColor = true;
			// 
			// animateCheckBox
			// 
			resources.ApplyResources(this.animateCheckBox, "animateCheckBox");
			this.animateCheckBox.Name = "animateCheckBox";
			this.animateCheckBox.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// gamesLimitUpDown
			// 
			resources.ApplyResources(this.gamesLimitUpDown, "gamesLimitUpDown");
			this.gamesLimitUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.gamesLimitUpDown.Name = "gamesLimitUpDown";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.label5);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Controls.Add(this.boardComboBox);
			this.groupBox3.Controls.Add(this.boardPictureBox);
			this.groupBox3.Controls.Add(this.komaComboBox);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// boardComboBox
			// 
			this.boardComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.boardComboBox.FormattingEnabled = true;
			this.boardComboBox.Items.AddRange(new object[] {
            resources.GetString("boardComboBox.Items"),
            resources.GetString("boardComboBox.Items1"),
            resources.GetString("boardComboBox.Items2"),
            resources.GetString("boardComboBox.Items3")});
			resources.ApplyResources(this.boardComboBox, "boardComboBox");
			this.boardComboBox.Name = "boardComboBox";
			this.boardComboBox.SelectedIndexChanged += new System.EventHandler(this.boardComboBox_SelectedIndexChanged);
			// 
			// boardPictureBox
			// 
			this.boardPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this.boardPictureBox, "boardPictureBox");
			this.boardPictureBox.Name = "boardPictureBox";
			this.boardPictureBox.TabStop = false;
			this.boardPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.boardPictureBox_Paint);
			// 
			// komaComboBox
			// 
			this.komaComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.komaComboBox.FormattingEnabled = true;
			this.komaComboBox.Items.AddRange(new object[] {
            resources.GetString("komaComboBox.Items"),
            resources.GetString("komaComboBox.Items1"),
            resources.GetString("komaComboBox.Items2"),
            resources.GetString("komaComboBox.Items3")});
			resources.ApplyResources(this.komaComboBox, "komaComboBox");
			this.komaComboBox.Name = "komaComboBox";
			this.komaComboBox.SelectedIndexChanged += new System.EventHandler(this.komaComboBox_SelectedIndexChanged);
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// encodeComboBox
			// 
			this.encodeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.encodeComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.encodeComboBox, "encodeComboBox");
			this.encodeComboBox.Name = "encodeComboBox";
			// 
			// reverseGoteScoreCheckBox
			// 
			resources.ApplyResources(this.reverseGoteScoreCheckBox, "reverseGoteScoreCheckBox");
			this.reverseGoteScoreCheckBox.Name = "reverseGoteScoreCheckBox";
			this.reverseGoteScoreCheckBox.UseVisualStyleBackColor = true;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.languageLabel);
			this.groupBox4.Controls.Add(this.languageComboBox);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// languageLabel
			// 
			resources.ApplyResources(this.languageLabel, "languageLabel");
			this.languageLabel.ForeColor = System.Drawing.Color.Blue;
			this.languageLabel.Name = "languageLabel";
			// 
			// languageComboBox
			// 
			this.languageComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.languageComboBox.FormattingEnabled = true;
			this.languageComboBox.Items.AddRange(new object[] {
            resources.GetString("languageComboBox.Items"),
            resources.GetString("languageComboBox.Items1")});
			resources.ApplyResources(this.languageComboBox, "languageComboBox");
			this.languageComboBox.Name = "languageComboBox";
			this.languageComboBox.SelectedIndexChanged += new System.EventHandler(this.languageComboBox_SelectedIndexChanged);
			// 
			// saveAsCommentCheckBox
			// 
			resources.ApplyResources(this.saveAsCommentCheckBox, "saveAsCommentCheckBox");
			this.saveAsCommentCheckBox.Name = "saveAsCommentCheckBox";
			this.saveAsCommentCheckBox.UseVisualStyleBackColor = true;
			// 
			// voiceCheckBox
			// 
			resources.ApplyResources(this.voiceCheckBox, "voiceCheckBox");
			this.voiceCheckBox.Name = "voiceCheckBox";
			this.voiceCheckBox.UseVisualStyleBackColor = true;
			// 
			// makeGraphCheckBox
			// 
			resources.ApplyResources(this.makeGraphCheckBox, "makeGraphCheckBox");
			this.makeGraphCheckBox.Name = "makeGraphCheckBox";
			this.makeGraphCheckBox.UseVisualStyleBackColor = true;
			// 
			// convertPvFormatCheckBox
			// 
			resources.ApplyResources(this.convertPvFormatCheckBox, "convertPvFormatCheckBox");
			this.convertPvFormatCheckBox.Name = "convertPvFormatCheckBox";
			this.convertPvFormatCheckBox.UseVisualStyleBackColor = true;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.makeGraphCheckBox);
			this.groupBox5.Controls.Add(this.convertPvFormatCheckBox);
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.label11);
			this.groupBox6.Controls.Add(this.floodgateIncUpDown);
			this.groupBox6.Controls.Add(this.label10);
			this.groupBox6.Controls.Add(this.label9);
			this.groupBox6.Controls.Add(this.floodgateTimeUpDown);
			resources.ApplyResources(this.groupBox6, "groupBox6");
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.TabStop = false;
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// floodgateIncUpDown
			// 
			resources.ApplyResources(this.floodgateIncUpDown, "floodgateIncUpDown");
			this.floodgateIncUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.floodgateIncUpDown.Name = "floodgateIncUpDown";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// floodgateTimeUpDown
			// 
			resources.ApplyResources(this.floodgateTimeUpDown, "floodgateTimeUpDown");
			this.floodgateTimeUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
			this.floodgateTimeUpDown.Name = "floodgateTimeUpDown";
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// digitGroupComboBox
			// 
			this.digitGroupComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.digitGroupComboBox.FormattingEnabled = true;
			this.digitGroupComboBox.Items.AddRange(new object[] {
            resources.GetString("digitGroupComboBox.Items"),
            resources.GetString("digitGroupComboBox.Items1"),
            resources.GetString("digitGroupComboBox.Items2")});
			resources.ApplyResources(this.digitGroupComboBox, "digitGroupComboBox");
			this.digitGroupComboBox.Name = "digitGroupComboBox";
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// infoLocationComboBox
			// 
			this.infoLocationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.infoLocationComboBox.FormattingEnabled = true;
			this.infoLocationComboBox.Items.AddRange(new object[] {
            resources.GetString("infoLocationComboBox.Items"),
            resources.GetString("infoLocationComboBox.Items1"),
            resources.GetString("infoLocationComboBox.Items2")});
			resources.ApplyResources(this.infoLocationComboBox, "infoLocationComboBox");
			this.infoLocationComboBox.Name = "infoLocationComboBox";
			// 
			// ViewPrefForm
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.infoLocationComboBox);
			this.Controls.Add(this.label13);
			this.Controls.Add(this.digitGroupComboBox);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.voiceCheckBox);
			this.Controls.Add(this.saveAsCommentCheckBox);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.reverseGoteScoreCheckBox);
			this.Controls.Add(this.encodeComboBox);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.gamesLimitUpDown);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.animateCheckBox);
			this.Controls.Add(this.hideCheckBox);
			this.Controls.Add(this.clearLogCheckBox);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.kifuTypeComboBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.highlightCheckBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ViewPrefForm";
			((System.ComponentModel.ISupportInitialize)(this.kifuSpeedTrackBar)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gamesLimitUpDown)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.boardPictureBox)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.floodgateIncUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.floodgateTimeUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
    }
}
