/*
 * Checks whether a newer release exists and, on request, downloads and prepares it. When the
 * dialog is shown, CheckUpdateAsync fetches the latest version if none was passed in and enables
 * the button if it is newer. The first press starts DownloadAsync, which hands the form to
 * UpdateUtil, extracts the archive and creates a batch file. A second press closes the dialog with
 * OK, and the caller then uses BatchFilePath. Closing the dialog during a download cancels it.
 */
using System;
using System.Media;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 最新版への更新ダイアログ
    /// </summary>
    public partial class UpdateForm : Form
    {
        private string newVersionStr;       // 最新版のバージョン（nullなら表示時に取得する）
        /// <summary>
        /// True from the first press of the button until the awaited download returns; OnFormClosed
        /// reads it to decide whether to cancel.
        /// </summary>
        private bool downloadNow = false;   // ダウンロード中かどうか

        /// <summary>
        /// 更新用のバッチファイルのパス（ダウンロードと展開が済むまではnull）
        /// </summary>
        public string BatchFilePath { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="newVersion">最新版のバージョン（nullなら表示時に取得する）</param>
        public UpdateForm(string newVersion)
        {
            InitializeComponent();
            newVersionStr = newVersion;
            currentVersionLabel.Text = "現在のバージョン " + VersionUtil.GetVersionString();
        }

        /// <summary>
        /// 表示時に最新版を確認する
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            // The check starts once the window is visible, so "checking" is shown meanwhile; the
            // async void call returns at its first await.
            base.OnShown(e);
            CheckUpdateAsync();
        }

        /// <summary>
        /// 最新版があるか確認する
        /// </summary>
        private async void CheckUpdateAsync()
        {
            if (newVersionStr == null)
            {
                newVersionStr = await UpdateUtil.GetVersionAsync();
                // A failed fetch leaves the button disabled, so the only way out is Cancel.
                if (newVersionStr == null)
                {
                    infoLabel.Text = "最新版のバージョン情報を取得できませんでした。";
                    return;
                }
            }
            // An equal or older latest version keeps the button disabled.
            if (VersionUtil.GreaterThan(newVersionStr, VersionUtil.GetVersionString()))
            {
                infoLabel.Text = string.Format("新しいバージョン {0} があります。更新しますか？", newVersionStr);
                okButton.Enabled = true;
                progressBar.Value = 0;
            }
            else
            {
                infoLabel.Text = "お使いのバージョンは最新です。";
            }
        }

        /// <summary>
        /// ダウンロード進捗を設定する
        /// </summary>
        public void SetProgress(float ratio)
        {
            // ratio is scaled to the bar's range and truncated: with Maximum 100 and ratio 0.427,
            // Value becomes 42.
            progressBar.Value = (int)(progressBar.Maximum * ratio);
        }

        /// <summary>
        /// 閉じたときはダウンロードを取り消す
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The UpdateUtil hook is cleared before any cancel, whether or not a download is
            // running.
            UpdateUtil.SetUpdateFormNull();
            if (downloadNow)
            {
                UpdateUtil.CancelDownload();
            }
        }

        /// <summary>
        /// OK（更新・再起動）ボタン押下時処理
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // A null path means nothing has been downloaded yet, so the button starts the
            // download; once the path is set, the same button confirms the restart.
            if (BatchFilePath == null)
            {
                progressBar.Show();
                // Disabling the button keeps a second press from starting a parallel download
                // while DownloadAsync runs unawaited.
                okButton.Enabled = false;
                downloadNow = true;
                DownloadAsync();
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// 最新版をダウンロードして展開する
        /// </summary>
        private async void DownloadAsync()
        {
            string zipPath = await UpdateUtil.DownloadAsync(this);
            downloadNow = false;
            // If the form was closed while the download ran, its controls are gone, so nothing
            // more is done.
            if (IsDisposed)
            {
                return;
            }
            // A null from either the download or the extraction counts as failure; the button
            // stays disabled.
            string extractDirPath = (zipPath != null) ? UpdateUtil.Extract(zipPath) : null;
            if (extractDirPath == null)
            {
                infoLabel.Text = string.Format("バージョン {0} のダウンロードに失敗しました。", newVersionStr);
                SystemSounds.Beep.Play();
                return;
            }
            BatchFilePath = UpdateUtil.MakeBatchFile(extractDirPath);
            infoLabel.Text = "将棋所を再起動して更新します。";
            // After a successful download only the restart path is offered.
            cancelButton.Hide();
            okButton.Text = "再起動";
            okButton.Enabled = true;
        }

        #region Windows フォーム デザイナで生成されたコード

        private System.Windows.Forms.Label currentVersionLabel;
        private System.Windows.Forms.Label infoLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        private void InitializeComponent()
        {
            this.currentVersionLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // currentVersionLabel
            // 
            this.currentVersionLabel.Location = new System.Drawing.Point(12, 12);
            this.currentVersionLabel.Name = "currentVersionLabel";
            this.currentVersionLabel.Size = new System.Drawing.Size(376, 20);
            // 
            // infoLabel
            // 
            this.infoLabel.Location = new System.Drawing.Point(12, 36);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new System.Drawing.Size(376, 40);
            this.infoLabel.Text = "最新版を確認しています...";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 80);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(376, 18);
            this.progressBar.Visible = false;
            // 
            // okButton
            // 
            this.okButton.Enabled = false;
            this.okButton.Location = new System.Drawing.Point(216, 108);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(80, 26);
            this.okButton.Text = "更新";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(304, 108);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(80, 26);
            this.cancelButton.Text = "キャンセル";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // UpdateForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(400, 146);
            this.Controls.Add(this.currentVersionLabel);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "将棋所の更新";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
