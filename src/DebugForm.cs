/*
 * Keeps a capped log of engine and server traffic, shows it in a read-only text box, and sends
 * typed commands to engine 0 or the network through the main form. AppendLogText always updates
 * the in-memory list but touches the text box only while the window is visible. While the window
 * is hidden it sets logTextChanged instead, and the VisibleChanged handler rebuilds the whole text
 * from the list when the window is shown. Closing by the user only hides the window, so the list
 * survives.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 開発ツール: エンジン、サーバとの通信のログを表示し、コマンドを送る
    /// </summary>
    public partial class DebugForm : Form
    {
        /// <summary>
        /// This caps the number of stored log entries, with one entry per AppendLogText call.
        /// </summary>
        private const int maxLineCount = 10000;

        private MainForm mainForm;

        // 全ログのデータ
        private List<string> allLogList = new List<string>();

        // 表示していない間にログを変更したか
        private bool logTextChanged = false;

        private TextBox debugLogTextBox;
        private TextBox commandTextBox;
        private Button sendButton1;
        private Button sendButton2;
        private Button clearButton;

        public DebugForm(MainForm form)
        {
            InitializeComponent();
            mainForm = form;

            // A manual start position is needed for the saved DesktopLocation to take effect.
            this.StartPosition = FormStartPosition.Manual;
            this.DesktopLocation = mainForm.viewPref.DebugWindowLocation;
            this.Size = mainForm.viewPref.DebugWindowSize;
        }

        /// <summary>
        /// ログを追加する
        /// </summary>
        public void AppendLogText(string command)
        {
            string appendText = command + Environment.NewLine;
            allLogList.Add(appendText);
            // At the cap, one more entry makes the count 10001, so the oldest is dropped to return
            // to 10000.
            bool removeFirst = allLogList.Count > maxLineCount;
            if (removeFirst)
            {
                allLogList.RemoveAt(0);
            }

            // ウインドウが表示されていなければ、表示する時にまとめて反映する
            if (!Visible)
            {
                logTextChanged = true;
                return;
            }

            if (removeFirst)
            {
                // 先頭行を削除
                string text = debugLogTextBox.Text;
                // Each entry ends in Environment.NewLine, so cutting after the first line feed
                // drops the oldest displayed line to match the list.
                int pos = text.IndexOf("\n");
                debugLogTextBox.Text = text.Substring(pos + 1);
            }
            debugLogTextBox.AppendText(appendText);
        }

        /// <summary>
        /// ログを消去する
        /// </summary>
        public void ClearLogText()
        {
            allLogList.Clear();
            debugLogTextBox.Clear();
            logTextChanged = false;
        }

        // 全ログの文字列を作る
        private string GetCurrentLogText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in allLogList)
            {
                sb.Append(line);
            }
            return sb.ToString();
        }

        private void DebugForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible && logTextChanged)
            {
                logTextChanged = false;
                debugLogTextBox.Text = GetCurrentLogText();
                // Moving the caret to the end and scrolling to it shows the newest lines.
                debugLogTextBox.SelectionStart = debugLogTextBox.TextLength;
                debugLogTextBox.ScrollToCaret();
            }
        }

        private void DebugForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 閉じるボタンでは隠すだけにする
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
                mainForm.DebugFormClosing();
            }
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            ClearLogText();
        }

        private void sendButton1_Click(object sender, EventArgs e)
        {
            string command = commandTextBox.Text;
            // Empty text is ignored, and the command box is not cleared after sending.
            if (command.Length > 0 && mainForm.IsEngineValid(0))
            {
                mainForm.SendToEngine(0, command);
            }
        }

        private void sendButton2_Click(object sender, EventArgs e)
        {
            string command = commandTextBox.Text;
            if (command.Length > 0 && mainForm.IsNetworkValid())
            {
                mainForm.SendToNetwork(command);
            }
        }

        private void InitializeComponent()
        {
            this.debugLogTextBox = new TextBox();
            this.commandTextBox = new TextBox();
            this.sendButton1 = new Button();
            this.sendButton2 = new Button();
            this.clearButton = new Button();
            this.SuspendLayout();
            // 
            // debugLogTextBox
            // 
            this.debugLogTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.debugLogTextBox.Font = new Font(FontFamily.GenericMonospace, 9F);
            this.debugLogTextBox.Location = new Point(0, 0);
            this.debugLogTextBox.Multiline = true;
            this.debugLogTextBox.Name = "debugLogTextBox";
            this.debugLogTextBox.ReadOnly = true;
            this.debugLogTextBox.BackColor = SystemColors.Window;
            this.debugLogTextBox.ScrollBars = ScrollBars.Both;
            this.debugLogTextBox.Size = new Size(584, 128);
            this.debugLogTextBox.WordWrap = false;
            // 
            // commandTextBox
            // 
            this.commandTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.commandTextBox.Location = new Point(4, 135);
            this.commandTextBox.Name = "commandTextBox";
            this.commandTextBox.Size = new Size(290, 19);
            // 
            // sendButton1
            // 
            this.sendButton1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.sendButton1.Location = new Point(300, 133);
            this.sendButton1.Name = "sendButton1";
            this.sendButton1.Size = new Size(100, 23);
            this.sendButton1.Text = "エンジンに送信";
            this.sendButton1.UseVisualStyleBackColor = true;
            this.sendButton1.Click += new EventHandler(this.sendButton1_Click);
            // 
            // sendButton2
            // 
            this.sendButton2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.sendButton2.Location = new Point(404, 133);
            this.sendButton2.Name = "sendButton2";
            this.sendButton2.Size = new Size(100, 23);
            this.sendButton2.Text = "サーバに送信";
            this.sendButton2.UseVisualStyleBackColor = true;
            this.sendButton2.Click += new EventHandler(this.sendButton2_Click);
            // 
            // clearButton
            // 
            this.clearButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.clearButton.Location = new Point(508, 133);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new Size(72, 23);
            this.clearButton.Text = "クリア";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new EventHandler(this.clearButton_Click);
            // 
            // DebugForm
            // 
            this.ClientSize = new Size(584, 161);
            this.Controls.Add(this.debugLogTextBox);
            this.Controls.Add(this.commandTextBox);
            this.Controls.Add(this.sendButton1);
            this.Controls.Add(this.sendButton2);
            this.Controls.Add(this.clearButton);
            this.MinimumSize = new Size(400, 120);
            this.Name = "DebugForm";
            this.ShowInTaskbar = false;
            this.Text = "開発ツール";
            this.FormClosing += new FormClosingEventHandler(this.DebugForm_FormClosing);
            this.VisibleChanged += new EventHandler(this.DebugForm_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
