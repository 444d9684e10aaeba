/*
 * Dialog that sets up a direct network match between one local player and a remote side, as either
 * the server or the client. The server side chooses the turn, turn alternation and time; the
 * client side gives a host, login name and password. SetupForm loads every section from its pref
 * and then applies the role's enable rules. OK runs IsValid and then Adopt, which saves only the
 * fields for the chosen role plus the shared sections, fills matchInfo and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 直接対局(P2P)の設定をする画面
    /// </summary>
    public partial class P2PMatchForm : Form
    {
        /// <summary>
        /// Filled only by Adopt, so the caller should read it only after a DialogResult of OK.
        /// </summary>
        public MatchInfo matchInfo;

        private P2PMatchPref p2pMatchPref;
        private TimePref timePref;
        private MatchOptionPref matchOptionPref;
        private AutoSavePref autoSavePref;
        private List<Engine> engineList;

        private HumanEngineControl humanEngineControl;
        private TimeControl timeControl;
        private MatchOptionControl matchOptionControl;
        private SeriesControl seriesControl;
        private AutoSaveControl autoSaveControl;

        /// <summary>
        /// The two role buttons sit directly on the form and form one exclusive group; the sente
        /// and gote buttons sit inside turnGroupBox and form another.
        /// </summary>
        private RadioButton serverRadioButton;
        private RadioButton clientRadioButton;
        private RadioButton senteRadioButton;
        private RadioButton goteRadioButton;
        private CheckBox alternateCheckBox;
        private TextBox hostNameTextBox;
        private TextBox loginNameTextBox;
        private TextBox passwordTextBox;
        private CheckBox useEngineNameCheckBox;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pref">直接対局の設定</param>
        /// <param name="tPref">時間の設定</param>
        /// <param name="oPref">対局オプションの設定</param>
        /// <param name="savePref">自動保存の設定</param>
        /// <param name="list">エンジンリスト</param>
        public P2PMatchForm(P2PMatchPref pref, TimePref tPref, MatchOptionPref oPref, AutoSavePref savePref, List<Engine> list)
        {
            matchInfo = new MatchInfo();
            p2pMatchPref = pref;
            timePref = tPref;
            matchOptionPref = oPref;
            autoSavePref = savePref;
            engineList = list;

            InitializeComponent();
            SetupForm();
        }

        private void InitializeComponent()
        {
            Text = "直接対局";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(636, 420);

            // サーバ側
            serverRadioButton = new RadioButton();
            serverRadioButton.Text = "接続を待つ (サーバ)";
            serverRadioButton.Location = new Point(16, 122);
            serverRadioButton.Size = new Size(290, 22);
            serverRadioButton.CheckedChanged += roleRadioButton_CheckedChanged;
            Controls.Add(serverRadioButton);

            GroupBox turnGroupBox = new GroupBox();
            turnGroupBox.Text = "こちらの手番";
            turnGroupBox.Location = new Point(8, 146);
            turnGroupBox.Size = new Size(310, 72);
            senteRadioButton = new RadioButton();
            senteRadioButton.Text = "先手";
            senteRadioButton.Location = new Point(12, 18);
            senteRadioButton.Size = new Size(80, 22);
            goteRadioButton = new RadioButton();
            goteRadioButton.Text = "後手";
            goteRadioButton.Location = new Point(100, 18);
            goteRadioButton.Size = new Size(80, 22);
            alternateCheckBox = new CheckBox();
            alternateCheckBox.Text = "1局ごとに先後を入れ替える";
            alternateCheckBox.Location = new Point(12, 44);
            alternateCheckBox.Size = new Size(280, 22);
            turnGroupBox.Controls.Add(senteRadioButton);
            turnGroupBox.Controls.Add(goteRadioButton);
            turnGroupBox.Controls.Add(alternateCheckBox);
            Controls.Add(turnGroupBox);

            // クライアント側
            clientRadioButton = new RadioButton();
            clientRadioButton.Text = "接続する (クライアント)";
            clientRadioButton.Location = new Point(16, 226);
            clientRadioButton.Size = new Size(290, 22);
            clientRadioButton.CheckedChanged += roleRadioButton_CheckedChanged;
            Controls.Add(clientRadioButton);

            GroupBox connectGroupBox = new GroupBox();
            connectGroupBox.Text = "接続先";
            connectGroupBox.Location = new Point(8, 250);
            connectGroupBox.Size = new Size(310, 126);
            hostNameTextBox = AddTextBox(connectGroupBox, "ホスト名", 20);
            loginNameTextBox = AddTextBox(connectGroupBox, "ログイン名", 46);
            passwordTextBox = AddTextBox(connectGroupBox, "パスワード", 72);
            passwordTextBox.PasswordChar = '*';
            useEngineNameCheckBox = new CheckBox();
            useEngineNameCheckBox.Text = "エンジン名をログイン名にする";
            useEngineNameCheckBox.Location = new Point(12, 98);
            useEngineNameCheckBox.Size = new Size(280, 22);
            useEngineNameCheckBox.CheckedChanged += useEngineNameCheckBox_CheckedChanged;
            connectGroupBox.Controls.Add(useEngineNameCheckBox);
            Controls.Add(connectGroupBox);

            okButton = new Button();
            okButton.Text = "OK";
            okButton.Location = new Point(456, 386);
            okButton.Size = new Size(80, 25);
            okButton.Click += okButton_Click;

            cancelButton = new Button();
            cancelButton.Text = "キャンセル";
            cancelButton.Location = new Point(544, 386);
            cancelButton.Size = new Size(80, 25);
            cancelButton.DialogResult = DialogResult.Cancel;

            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            FormClosed += P2PMatchForm_FormClosed;
        }

        /// <summary>
        /// Adds a label and a text box on one row at height y; the label is moved down 3 pixels to
        /// line up with the box, and only the box is returned.
        /// </summary>
        private TextBox AddTextBox(GroupBox groupBox, string labelText, int y)
        {
            Label label = new Label();
            label.Text = labelText;
            label.AutoSize = true;
            label.Location = new Point(12, y + 3);
            TextBox textBox = new TextBox();
            textBox.Location = new Point(100, y);
            textBox.Size = new Size(196, 19);
            groupBox.Controls.Add(label);
            groupBox.Controls.Add(textBox);
            return textBox;
        }

        /// <summary>
        /// 設定を画面に反映する
        /// </summary>
        private void SetupForm()
        {
            // A null deletion callback is passed because there is no second player list to keep in
            // step.
            humanEngineControl = new HumanEngineControl(Properties.Resources.ThisSidePlayer,
                p2pMatchPref.HumanEngine, engineList, new HumanEngineChangedDelegate(HumanEngineChanged), null);
            AddInPanel(humanEngineControl, 8, 8, 310, 110);

            timeControl = new TimeControl(timePref);
            AddInPanel(timeControl, 326, 8, 300, 104);

            if (p2pMatchPref.IsFirstSente)
            {
                senteRadioButton.Checked = true;
            }
            else
            {
                goteRadioButton.Checked = true;
            }
            alternateCheckBox.Checked = p2pMatchPref.AlternateTurn;

            hostNameTextBox.Text = p2pMatchPref.HostName;
            loginNameTextBox.Text = p2pMatchPref.LoginName;
            passwordTextBox.Text = p2pMatchPref.Password;
            useEngineNameCheckBox.Checked = p2pMatchPref.UseEngineNameAsLoginName;

            matchOptionControl = new MatchOptionControl(matchOptionPref);
            AddInPanel(matchOptionControl, 326, 118, 300, 76);

            // Alternation and the other SeriesControl flags are fixed here, unlike in MatchForm.
            seriesControl = new SeriesControl(p2pMatchPref.IsSeries, p2pMatchPref.SeriesGames, true, true, true);
            AddInPanel(seriesControl, 326, 200, 300, 72);

            autoSaveControl = new AutoSaveControl(autoSavePref);
            AddInPanel(autoSaveControl, 326, 278, 300, 76);

            // The role is set last, since its handler needs timeControl and calls EnableControls,
            // which needs seriesControl.
            if (p2pMatchPref.IsServer)
            {
                serverRadioButton.Checked = true;
            }
            else
            {
                clientRadioButton.Checked = true;
            }
            // Applies the role state once more by a direct call; the handler ignores its null
            // arguments.
            roleRadioButton_CheckedChanged(null, null);
            EnableControls();
        }

        private void AddInPanel(Control control, int x, int y, int width, int height)
        {
            Panel panel = new Panel();
            panel.Location = new Point(x, y);
            panel.Size = new Size(width, height);
            panel.Controls.Add(control);
            Controls.Add(panel);
        }

        private void EnableControls()
        {
            // Skips calls made before SetupForm has created both controls.
            if (humanEngineControl == null || seriesControl == null)
            {
                return;
            }
            bool isEngineSelected = humanEngineControl.IsEngineSelected();

            // The engine name can serve as the login name only for a client with an engine
            // selected; without an engine the box is also cleared.
            useEngineNameCheckBox.Enabled = isEngineSelected && clientRadioButton.Checked;
            if (!isEngineSelected)
            {
                useEngineNameCheckBox.Checked = false;
            }
            // Recomputes whether loginNameTextBox is enabled after the checkbox may have changed.
            useEngineNameCheckBox_CheckedChanged(null, null);

            // 連続対局はエンジンのときだけ
            seriesControl.EnableSeriesCheckBox(isEngineSelected);
        }

        /// <summary>
        /// 「こちら側の対局者」が変更されたときに呼ばれる (HumanEngineChangedDelegate)
        /// </summary>
        private void HumanEngineChanged()
        {
            EnableControls();
        }

        private void roleRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Returns until SetupForm has created timeControl.
            if (timeControl == null)
            {
                return;
            }
            bool isServer = serverRadioButton.Checked;
            // Time and turn matter only to the server, and host and password only to the client;
            // the login box follows useEngineNameCheckBox_CheckedChanged through EnableControls.
            timeControl.SetEnabled(isServer);
            senteRadioButton.Enabled = isServer;
            goteRadioButton.Enabled = isServer;
            alternateCheckBox.Enabled = isServer;
            hostNameTextBox.Enabled = !isServer;
            passwordTextBox.Enabled = !isServer;
            EnableControls();
        }

        private void useEngineNameCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            loginNameTextBox.Enabled = clientRadioButton.Checked && !useEngineNameCheckBox.Checked;
        }

        /// <summary>
        /// すべての項目が正しく入力されているか調べる
        /// </summary>
        /// <returns>正しいかどうか</returns>
        private bool IsValid()
        {
            // A missing engine file removes the entry from the list and returns false, so the user
            // must choose again.
            if (!humanEngineControl.ExistCurrentEngine())
            {
                // エンジンファイルが見つからない場合は、エンジンリスト上のエンジンも削除する
                int index = humanEngineControl.GetCurrentEngineIndex();
                humanEngineControl.DeleteEngine(index, true);
                return false;
            }
            // Time is validated only for the server, since the client's time controls are
            // disabled.
            if (serverRadioButton.Checked && !timeControl.IsValid())
            {
                return false;
            }
            if (clientRadioButton.Checked && string.IsNullOrEmpty(hostNameTextBox.Text))
            {
                MessageBox.Show(Properties.Resources.EnterHostName, Properties.Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // A login name is needed only when the engine name is not being used in its place.
            if (clientRadioButton.Checked && !useEngineNameCheckBox.Checked && string.IsNullOrEmpty(loginNameTextBox.Text))
            {
                MessageBox.Show(Properties.Resources.EnterLoginName, Properties.Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (!autoSaveControl.IsValid())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 入力された値を設定と対局情報に取り込む
        /// </summary>
        private void Adopt()
        {
            humanEngineControl.Adopt();
            // Only the fields for the chosen role are saved; the other role's stored values stay
            // as they were.
            p2pMatchPref.IsServer = serverRadioButton.Checked;
            if (p2pMatchPref.IsServer)
            {
                timeControl.Adopt();
                // Time is written into matchInfo only on the server side.
                timePref.SetToMatchInfo(matchInfo);
                p2pMatchPref.IsFirstSente = senteRadioButton.Checked;
                p2pMatchPref.AlternateTurn = alternateCheckBox.Checked;
            }
            else
            {
                p2pMatchPref.HostName = hostNameTextBox.Text;
                p2pMatchPref.LoginName = loginNameTextBox.Text;
                p2pMatchPref.UseEngineNameAsLoginName = useEngineNameCheckBox.Checked;
                p2pMatchPref.Password = passwordTextBox.Text;
            }

            matchOptionControl.Adopt();
            p2pMatchPref.IsSeries = seriesControl.IsSeriesChecked();
            if (p2pMatchPref.IsSeries)
            {
                p2pMatchPref.SeriesGames = seriesControl.GetGames();
            }

            autoSaveControl.Adopt();

            // Runs after every p2pMatchPref field above has been updated.
            p2pMatchPref.SetToMatchInfo(matchInfo);
            matchInfo.StartTime = DateTime.Now;
        }

        /// <summary>
        /// okButton has no DialogResult, so the form stays open when validation fails.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!IsValid())
            {
                return;
            }
            Adopt();
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Runs on every close, whether by OK or by Cancel.
        /// </summary>
        private void P2PMatchForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            humanEngineControl.KillProcessIfAlive();
        }
    }
}
