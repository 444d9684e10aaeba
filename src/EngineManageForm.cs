/*
 * Lets the user register, remove, reorder, suffix and configure USI engines in the list given to
 * the constructor; because that list reference is kept, changes edit the caller's list. Adding or
 * configuring starts the engine through ProcessUtil and sends "usi". Output arrives off the UI
 * thread in DataReceivedHandler, which marshals each line to ReceiveFromProcess. That method fills
 * the shared name, author and option fields and, on "usiok", either opens the option dialog or
 * registers the new engine as isConfigure decides, then sends "quit". The list and buttons stay
 * disabled from process start until usiok, cancellation or a failed start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
    /// <summary>
    /// エンジン管理画面
    /// </summary>
    public class EngineManageForm : Form
    {
        /// <summary>
        /// This signature is used with Invoke to pass one output line to the UI thread.
        /// </summary>
        private delegate void ReceiveFromProcessDelegate(string line);

        // エンジンの一覧
        private List<Engine> engineList;

        // エンジン登録・設定用のプロセス
        private Process process;

        // エンジン設定作業中ならtrue
        private bool isConfigure;

        // 登録中の時計
        private int timerCount;

        // エンジン情報
        private List<string> optionStrList = new List<string>();
        /// <summary>
        /// This is filled from the "id name" reply and reset to empty before each process start,
        /// and it becomes the engine's name on usiok.
        /// </summary>
        private string usiEngineName = "";
        private string usiAuthor = "";

        // 追加するエンジン
        private string newEngineSuffix = "";
        /// <summary>
        /// The path and suffix of the engine being added are set in AddEngine and used when usiok
        /// arrives.
        /// </summary>
        private string newEnginePath = "";

        private IContainer components = null;
        private ListBox engineListBox;
        private Label suffixLabel;
        private Button addButton;
        private Button deleteButton;
        private Button configureButton;
        private Button suffixButton;
        private Button upButton;
        private Button downButton;
        private Label registerLabel;
        private Label timerLabel;
        private Button cancelButton;
        private Button closeButton;
        /// <summary>
        /// The timer ticks once a second while an engine is registering. Its running state also
        /// tells ReceiveFromProcess that registration is still pending, so a cancelled one is not
        /// added.
        /// </summary>
        private Timer addTimer;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="list">エンジンのリスト</param>
        public EngineManageForm(List<Engine> list)
        {
            InitializeComponent();
            engineList = list;
            // -1 starts the form with no row selected.
            SetupListBox(-1);
        }

        /// <summary>
        /// リストボックスを作り直す
        /// </summary>
        /// <param name="selectedIndex">選択する行</param>
        private void SetupListBox(int selectedIndex)
        {
            engineListBox.Items.Clear();
            foreach (Engine engine in engineList)
            {
                engineListBox.Items.Add(engine.NameWithSuffix);
            }
            // After Clear the selection is already -1, so setting -1 raises no
            // SelectedIndexChanged, and EnableButtons is therefore called directly.
            engineListBox.SelectedIndex = selectedIndex;
            EnableButtons(true, engineListBox.SelectedIndex != -1);
        }

        /// <summary>
        /// ボタンを活性化あるいは非活性化する
        /// </summary>
        private void EnableButtons(bool enableAdd, bool enableOthers)
        {
            int index = engineListBox.SelectedIndex;
            addButton.Enabled = enableAdd;
            deleteButton.Enabled = enableOthers;
            configureButton.Enabled = enableOthers;
            suffixButton.Enabled = enableOthers;
            // Up needs a row above and down needs a row below, which keeps MoveEngine's target
            // index inside the list.
            upButton.Enabled = enableOthers && index > 0;
            downButton.Enabled = enableOthers && index < engineList.Count - 1;
        }

        private void engineListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableButtons(true, engineListBox.SelectedIndex != -1);
            // The label format is filled with the selected engine's suffix, or an empty string
            // when nothing is selected.
            suffixLabel.Text = string.Format(Resources.EngineSuffix, engineListBox.SelectedIndex != -1 ? engineList[engineListBox.SelectedIndex].Suffix : "");
        }

        private void engineListBox_DoubleClick(object sender, EventArgs e)
        {
            // Double-click configures only when the button is enabled, which rules out no
            // selection and a running process.
            if (configureButton.Enabled)
            {
                configureButton_Click(null, null);
            }
        }

        private void addTimer_Tick(object sender, EventArgs e)
        {
            timerCount++;
            TimeSpan timeSpan = new TimeSpan(0, 0, timerCount);
            // Elapsed seconds are shown as minutes and seconds: 75 gives 01:15. Minutes are not
            // wrapped, so 6000 seconds gives 100:00.
            timerLabel.Text = string.Format("{0:D2}:{1:D2}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
        }

        #region プロセス
        private void DataReceivedHandler(object sender, DataReceivedEventArgs e)
        {
            // This runs off the UI thread. Empty or null lines are skipped, and no Invoke is made
            // once the form is disposed. Invoke blocks until ReceiveFromProcess has run.
            if (!string.IsNullOrEmpty(e.Data) && !IsDisposed)
            {
                this.Invoke(new ReceiveFromProcessDelegate(ReceiveFromProcess), e.Data);
            }
        }

        /// <summary>
        /// プロセスから受け取った文字列
        /// </summary>
        private void ReceiveFromProcess(string line)
        {
            // Every line is logged with a "<C:" prefix before it is parsed.
            DebugFormUtil.AppendLogText("<C:" + line);
            if (line.StartsWith("id name "))
            {
                // The prefix includes its trailing space, so "id name Foo 1.0" yields "Foo 1.0".
                usiEngineName = line.Substring("id name ".Length);
            }
            else if (line.StartsWith("id author "))
            {
                usiAuthor = line.Substring("id author ".Length);
            }
            else if (line.StartsWith("option "))
            {
                // Option lines are kept whole for Engine.MakeOptionList.
                optionStrList.Add(line);
            }
            else if (line.Equals("usiok"))
            {
                int index = engineListBox.SelectedIndex;
                if (isConfigure)
                {
                    // エンジン設定画面を開く
                    Engine engine = engineList[index];
                    // The process is still running here, so the option dialog receives it along
                    // with the engine. ShowDialog blocks until that dialog closes.
                    using (USIOptionForm usiOptionForm = new USIOptionForm(engine.MakeOptionList(optionStrList), process, engine))
                    {
                        usiOptionForm.ShowDialog(this);
                    }
                    // The name and author reported by the engine replace the stored ones, and the
                    // list row is rewritten to show the new name.
                    if (!usiEngineName.Equals(engine.Name))
                    {
                        engine.Name = usiEngineName;
                        engineListBox.Items[index] = engine.NameWithSuffix;
                    }
                    if (!usiAuthor.Equals(engine.Author))
                    {
                        engine.Author = usiAuthor;
                    }
                }
                else if (addTimer.Enabled)
                {
                    // エンジンを登録
                    addTimer.Stop();
                    // This is reached only while the timer still runs, meaning registration was
                    // not cancelled. The new engine is appended, selected and announced.
                    Engine engine = new Engine(usiEngineName, newEngineSuffix, usiAuthor, newEnginePath);
                    engineList.Add(engine);
                    index = engineList.Count - 1;
                    SetupListBox(index);
                    MessageBox.Show(this, string.Format(Resources.EngineRegistered, engine.NameWithSuffix),
                        Resources.Confirm, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    registerLabel.Hide();
                    timerLabel.Hide();
                    cancelButton.Hide();
                }
                // In both modes the engine is asked to quit once usiok has been handled.
                if (process != null && !process.HasExited)
                {
                    ProcessUtil.SendToEngine(process, "quit");
                }
                engineListBox.Enabled = true;
                EnableButtons(true, engineListBox.SelectedIndex != -1);
            }
        }

        /// <summary>
        /// プロセスがあれば殺す
        /// </summary>
        private void KillProcessIfAlive()
        {
            // Any exception is ignored, for instance when the process exits between the HasExited
            // check and Kill.
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        private void EngineManageForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The clock is stopped and any engine still running is ended, so it does not outlive
            // the dialog.
            addTimer.Stop();
            KillProcessIfAlive();
        }
        #endregion

        #region ボタン
        private void addButton_Click(object sender, EventArgs e)
        {
            // エンジンファイルを開く
            string path;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "エンジンの実行ファイルを選択";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                path = dialog.FileName;
            }
            AddEngine(path);
        }

        /// <summary>
        /// エンジンを起動してusiを送り、usiokが返ったら登録する
        /// </summary>
        /// <param name="path">エンジンのパス</param>
        internal void AddEngine(string path)
        {
            // The suffix is cleared first so a previous add's suffix does not carry over when the
            // path is new.
            newEngineSuffix = "";

            // エンジンが登録済みでないか
            foreach (Engine engine in engineList)
            {
                // Paths are compared as exact strings, and only the first match prompts.
                // Declining, or cancelling the suffix dialog, returns before any state changes.
                if (engine.Path.Equals(path))
                {
                    if (MessageBox.Show(this, Resources.EngineAlreadyRegistered, Resources.Confirm,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    {
                        return;
                    }
                    string suffix = ShowSuffixDialog("追加するエンジンの接尾語を入力してください。", "");
                    if (suffix == null)
                    {
                        return;
                    }
                    newEngineSuffix = suffix;
                    break;
                }
            }
            newEnginePath = path;

            // The shared fields that ReceiveFromProcess fills are reset, and the list and buttons
            // are locked until usiok, cancellation or a failed start.
            isConfigure = false;
            usiEngineName = "";
            usiAuthor = "";
            optionStrList.Clear();
            EnableButtons(false, false);
            engineListBox.Enabled = false;

            // 別プロセスを起動
            if (ProcessUtil.StartProcess(ref process, newEnginePath, new DataReceivedEventHandler(DataReceivedHandler)))
            {
                // 登録中の表示と「00:00」を表示
                registerLabel.Show();
                // The registering display is shown only after a successful start, and the clock
                // counts from zero.
                timerLabel.Text = "00:00";
                timerLabel.Show();
                cancelButton.Show();

                // 時計をスタート
                timerCount = 0;
                addTimer.Start();

                ProcessUtil.SendToEngine(process, "usi");
            }
            else
            {
                // If the process could not be started, the controls are re-enabled and nothing
                // else changes.
                engineListBox.Enabled = true;
                EnableButtons(true, engineListBox.SelectedIndex != -1);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // 登録をやめる
            addTimer.Stop();
            // Stopping the timer before the kill makes any usiok that still gets handled skip
            // registration.
            KillProcessIfAlive();
            registerLabel.Hide();
            timerLabel.Hide();
            cancelButton.Hide();
            engineListBox.Enabled = true;
            EnableButtons(true, engineListBox.SelectedIndex != -1);
        }

        private void configureButton_Click(object sender, EventArgs e)
        {
            int index = engineListBox.SelectedIndex;
            if (index == -1)
            {
                return;
            }
            // This is set before the file check, and ReceiveFromProcess reads it on usiok to open
            // the option dialog instead of registering.
            isConfigure = true;
            Engine engine = engineList[index];
            // A missing executable removes the engine from the list right after the message,
            // without asking.
            if (!File.Exists(engine.Path))
            {
                MessageBox.Show(this, string.Format(Resources.EngineNotExist, engine.NameWithSuffix),
                    Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                engineList.RemoveAt(index);
                SetupListBox(-1);
                return;
            }
            usiEngineName = "";
            usiAuthor = "";
            optionStrList.Clear();

            EnableButtons(false, false);
            engineListBox.Enabled = false;

            // Unlike adding, no clock or cancel button is shown while waiting for usiok.
            if (ProcessUtil.StartProcess(ref process, engine.Path, new DataReceivedEventHandler(DataReceivedHandler)))
            {
                ProcessUtil.SendToEngine(process, "usi");
            }
            else
            {
                engineListBox.Enabled = true;
                EnableButtons(true, engineListBox.SelectedIndex != -1);
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            // There is no confirmation. The button is enabled only with a selection, so the index
            // is valid.
            engineList.RemoveAt(engineListBox.SelectedIndex);
            SetupListBox(-1);
        }

        private void suffixButton_Click(object sender, EventArgs e)
        {
            int index = engineListBox.SelectedIndex;
            string suffix = ShowSuffixDialog("エンジン名の後ろに付ける接尾語を入力してください。", engineList[index].Suffix);
            // null means the dialog was cancelled, and refreshing with the same index keeps the
            // row selected.
            if (suffix != null)
            {
                engineList[index].Suffix = suffix;
                SetupListBox(index);
            }
        }

        private void upButton_Click(object sender, EventArgs e)
        {
            MoveEngine(engineListBox.SelectedIndex, -1);
        }

        private void downButton_Click(object sender, EventArgs e)
        {
            MoveEngine(engineListBox.SelectedIndex, 1);
        }

        /// <summary>
        /// エンジンの順番を変える
        /// </summary>
        private void MoveEngine(int index, int diff)
        {
            // The engine is removed, then inserted at the shifted index: moving index 2 up removes
            // it and inserts it at 1.
            Engine engine = engineList[index];
            engineList.RemoveAt(index);
            engineList.Insert(index + diff, engine);
            SetupListBox(index + diff);
        }
        #endregion

        #region 接尾語
        /// <summary>
        /// 接尾語を入力する画面を開く
        /// </summary>
        /// <param name="info">説明</param>
        /// <param name="suffix">今の接尾語</param>
        /// <returns>入力された接尾語、キャンセルならnull</returns>
        private string ShowSuffixDialog(string info, string suffix)
        {
            using (Form form = new Form())
            {
                Label infoLabel = new Label();
                infoLabel.Text = info;
                infoLabel.Location = new Point(12, 12);
                infoLabel.Size = new Size(320, 20);
                TextBox suffixTextBox = new TextBox();
                suffixTextBox.Text = suffix;
                suffixTextBox.Location = new Point(12, 36);
                suffixTextBox.Size = new Size(320, 20);
                Button okButton = new Button();
                okButton.Text = "OK";
                okButton.Location = new Point(176, 68);
                okButton.Size = new Size(75, 25);
                // The OK button has no DialogResult of its own, so an invalid suffix leaves the
                // dialog open after the warning. Only a valid suffix sets OK and closes it.
                okButton.Click += (s, e) =>
                {
                    if (IsValidSuffix(suffixTextBox.Text))
                    {
                        form.DialogResult = DialogResult.OK;
                    }
                };
                Button cancelButton = new Button();
                cancelButton.Text = "キャンセル";
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.Location = new Point(257, 68);
                cancelButton.Size = new Size(75, 25);
                form.Controls.AddRange(new Control[] { infoLabel, suffixTextBox, okButton, cancelButton });
                // Enter goes through the same validating click handler, and Escape cancels.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.ClientSize = new Size(344, 105);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Text = "接尾語";
                // The text is read inside the using block, before the form is disposed.
                return form.ShowDialog(this) == DialogResult.OK ? suffixTextBox.Text : null;
            }
        }

        /// <summary>
        /// 接尾語に使えない文字がないか調べ、あれば警告する
        /// </summary>
        /// <param name="suffix">接尾語</param>
        /// <returns>使えればtrue</returns>
        internal static bool IsValidSuffix(string suffix)
        {
            // A non-empty result is taken as the unusable text and shown in the warning.
            string str = EncodingUtil.CanUseForEngineSuffix(suffix);
            if (!str.Equals(""))
            {
                MessageBox.Show(string.Format(Resources.NotUseForSuffix, str), Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // components holds addTimer, so the timer is disposed here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// closeButton closes the dialog through DialogResult.Cancel and CancelButton. addTimer's
        /// 1000 ms interval matches the one-second count in addTimer_Tick.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.engineListBox = new ListBox();
            this.suffixLabel = new Label();
            this.addButton = new Button();
            this.deleteButton = new Button();
            this.configureButton = new Button();
            this.suffixButton = new Button();
            this.upButton = new Button();
            this.downButton = new Button();
            this.registerLabel = new Label();
            this.timerLabel = new Label();
            this.cancelButton = new Button();
            this.closeButton = new Button();
            this.addTimer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // engineListBox
            // 
            this.engineListBox.IntegralHeight = false;
            this.engineListBox.Location = new Point(12, 12);
            this.engineListBox.Name = "engineListBox";
            this.engineListBox.Size = new Size(320, 250);
            this.engineListBox.SelectedIndexChanged += new EventHandler(this.engineListBox_SelectedIndexChanged);
            this.engineListBox.DoubleClick += new EventHandler(this.engineListBox_DoubleClick);
            // 
            // suffixLabel
            // 
            this.suffixLabel.Location = new Point(12, 268);
            this.suffixLabel.Name = "suffixLabel";
            this.suffixLabel.Size = new Size(320, 20);
            this.suffixLabel.Text = string.Format(Resources.EngineSuffix, "");
            // 
            // addButton
            // 
            this.addButton.Location = new Point(344, 12);
            this.addButton.Name = "addButton";
            this.addButton.Size = new Size(90, 25);
            this.addButton.Text = "追加...";
            this.addButton.Click += new EventHandler(this.addButton_Click);
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new Point(344, 43);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new Size(90, 25);
            this.deleteButton.Text = "削除";
            this.deleteButton.Click += new EventHandler(this.deleteButton_Click);
            // 
            // configureButton
            // 
            this.configureButton.Location = new Point(344, 84);
            this.configureButton.Name = "configureButton";
            this.configureButton.Size = new Size(90, 25);
            this.configureButton.Text = "設定...";
            this.configureButton.Click += new EventHandler(this.configureButton_Click);
            // 
            // suffixButton
            // 
            this.suffixButton.Location = new Point(344, 115);
            this.suffixButton.Name = "suffixButton";
            this.suffixButton.Size = new Size(90, 25);
            this.suffixButton.Text = "接尾語...";
            this.suffixButton.Click += new EventHandler(this.suffixButton_Click);
            // 
            // upButton
            // 
            this.upButton.Location = new Point(344, 156);
            this.upButton.Name = "upButton";
            this.upButton.Size = new Size(90, 25);
            this.upButton.Text = "上へ";
            this.upButton.Click += new EventHandler(this.upButton_Click);
            // 
            // downButton
            // 
            this.downButton.Location = new Point(344, 187);
            this.downButton.Name = "downButton";
            this.downButton.Size = new Size(90, 25);
            this.downButton.Text = "下へ";
            this.downButton.Click += new EventHandler(this.downButton_Click);
            // 
            // registerLabel
            // 
            this.registerLabel.Location = new Point(12, 296);
            this.registerLabel.Name = "registerLabel";
            this.registerLabel.Size = new Size(180, 20);
            this.registerLabel.Text = "エンジンを登録しています...";
            this.registerLabel.Visible = false;
            // 
            // timerLabel
            // 
            this.timerLabel.Location = new Point(196, 296);
            this.timerLabel.Name = "timerLabel";
            this.timerLabel.Size = new Size(50, 20);
            this.timerLabel.Text = "00:00";
            this.timerLabel.Visible = false;
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new Point(252, 291);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(80, 25);
            this.cancelButton.Text = "登録中止";
            this.cancelButton.Visible = false;
            this.cancelButton.Click += new EventHandler(this.cancelButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Location = new Point(344, 291);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(90, 25);
            this.closeButton.Text = "閉じる";
            // 
            // addTimer
            // 
            this.addTimer.Interval = 1000;
            this.addTimer.Tick += new EventHandler(this.addTimer_Tick);
            // 
            // EngineManageForm
            // 
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(446, 328);
            this.Controls.Add(this.engineListBox);
            this.Controls.Add(this.suffixLabel);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.configureButton);
            this.Controls.Add(this.suffixButton);
            this.Controls.Add(this.upButton);
            this.Controls.Add(this.downButton);
            this.Controls.Add(this.registerLabel);
            this.Controls.Add(this.timerLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EngineManageForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "エンジン管理";
            this.FormClosed += new FormClosedEventHandler(this.EngineManageForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
