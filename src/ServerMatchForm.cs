/*
 * Collects the settings for a server match: host, login name, password, the local player or
 * engine, auto-save options and, for floodgate, the time control. It validates them on OK and
 * writes them back into the ServerMatchPref before filling matchInfo. The constructor stores the
 * preferences and sets the floodgate and Denou flags before SetupForm, because SetupForm uses
 * those flags to decide which controls to show. OK runs IsValid, then Adopt, and only then sets
 * DialogResult so the dialog closes. Closing the form calls KillProcessIfAlive on the player
 * control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Shogidokoro
{
    public partial class ServerMatchForm : Form
    {
        /// <summary>
        /// Created by the constructor and filled in by Adopt; if the dialog is cancelled, it keeps
        /// only the two flags set here.
        /// </summary>
        public MatchInfo matchInfo;
        private ServerMatchPref serverMatchPref;
        private List<Engine> engineList;
        private AutoSavePref autoSavePref;
        private ViewPref viewPref;

        private HumanEngineControl humanEngineControl;
        private AutoSaveControl autoSaveControl;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pref">サーバ対局環境設定</param>
        /// <param name="savePref">自動保存に関する環境設定</param>        
        /// <param name="vPref">見た目に関する環境設定</param>
        /// <param name="list">エンジンリスト</param>
        /// <param name="isFloodgate">フロードゲート対局かどうか</param>
        /// <param name="isDenou">電王トーナメント対局かどうか</param>
        public ServerMatchForm(ServerMatchPref pref, AutoSavePref savePref, ViewPref vPref, List<Engine> list, bool isFloodgate, bool isDenou)
        {
            InitializeComponent();

            matchInfo = new MatchInfo();            
            serverMatchPref = pref;
            autoSavePref = savePref;
            viewPref = vPref;
            engineList = list;

            matchInfo.IsFloodgate = isFloodgate;
            matchInfo.IsDenou = isDenou;

            SetupForm();
        }

        /// <summary>
        /// フォームの初期化
        /// </summary>
        private void SetupForm()
        {
            // The floodgate title and the visible password apply only when the Denou flag is off;
            // when both flags are set, the Denou title wins.
            if(matchInfo.IsFloodgate && !matchInfo.IsDenou)
            {
                this.Text += " (floodgate)";
                // A null PasswordChar shows the password text instead of masking it.
                passwordTextBox.PasswordChar = '\0';
            }
            else if(matchInfo.IsDenou)
            {
                this.Text += String.Format(" ({0})", Properties.Resources.DenouTournament);
            }

            humanEngineControl = new HumanEngineControl(Properties.Resources.ThisSidePlayer,
                serverMatchPref.HumanEngine, engineList, new HumanEngineChangedDelegate(HumanEngineChanged), null);
            playerPanel.Controls.Add(humanEngineControl);

            hostNameTextBox.Text = serverMatchPref.HostName;
            loginNameTextBox.Text = serverMatchPref.LoginName;
            // The stored password is loaded only when saving was enabled; otherwise the box starts
            // empty.
            if(serverMatchPref.SavePassword)
            {
                passwordTextBox.Text = serverMatchPref.Password;
            }
            savePasswordCheckBox.Checked = serverMatchPref.SavePassword;
            if(matchInfo.IsFloodgate && !matchInfo.IsDenou)
            {
                logoutCheckBox.Checked = serverMatchPref.FloodgateLogoutWhenRejected;
                normalTimeRadioButton.Text = String.Format(Properties.Resources.FloodgateNormalTime,
                    viewPref.FloodgateNormalTime, viewPref.FloodgateNormalIncrement);
                if(serverMatchPref.FloodgateUseNormalTime)
                {
                    normalTimeRadioButton.Checked = true;
                }
                else
                {
                    optionalTimeRadioButton.Checked = true;
                }
                // The stored value is in seconds; e.g. 5400 gives 1 hour and 30 minutes. Leftover
                // seconds are dropped, and more than 99 hours would exceed the hour box's maximum.
                TimeSpan time = new TimeSpan(0, 0, serverMatchPref.FloodgateAvailableTime);
                hourUpDown.Value = (int)time.TotalHours;
                minuteUpDown.Value = time.Minutes;
                byoIncUpDown.Value = serverMatchPref.FloodgateByoIncTime;
                // Index 0 means byoyomi and index 1 means the other mode, matching how Adopt reads
                // it back.
                byoIncComboBox.SelectedIndex = (serverMatchPref.FloodgateUseByoyomi ? 0 : 1);
            }
            else
            {
                // Shrinks the form by the vertical gap between the logout check box and the
                // auto-save panel, so the hidden floodgate-only controls leave no empty space.
                this.Height -= autoSavePanel.Top - logoutCheckBox.Top;
                logoutCheckBox.Hide();
                timeGroupBox.Hide();
            }
            autoSaveControl = new AutoSaveControl(autoSavePref);
            autoSavePanel.Controls.Add(autoSaveControl);

            EnableControls();
        }

        /// <summary>
        /// Fixed-time mode disables the custom time inputs. Each handler acts only for the button
        /// that became checked, since both fire when the selection moves.
        /// </summary>
        private void normalTimeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if(normalTimeRadioButton.Checked)
            {
                hourUpDown.Enabled = false;
                minuteUpDown.Enabled = false;
                byoIncUpDown.Enabled = false;
                byoIncComboBox.Enabled = false;
            }
        }

        /// <summary>
        /// Custom time mode re-enables all four time inputs.
        /// </summary>
        private void optionalTimeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if(optionalTimeRadioButton.Checked)
            {
                hourUpDown.Enabled = true;
                minuteUpDown.Enabled = true;
                byoIncUpDown.Enabled = true;
                byoIncComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// コントロールの状態を有効／無効にする
        /// </summary>
        private void EnableControls()
        {
        }

        /// <summary>
        /// 「こちら側の対局者」が変更されたときに呼ばれる
        /// (HumanEngineChangedDelegate)
        /// </summary>
        private void HumanEngineChanged()
        {
            EnableControls();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // On any failure the dialog stays open, because DialogResult is left unset.
            if(!IsValid()) return;

            Adopt();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// すべての項目が正しく入力されているかチェックし、整合性がとれている場合はtrueを返す
        /// </summary>
        /// <returns>整合性</returns>
        private bool IsValid()
        {
            // A selected engine whose file no longer exists is removed from the engine list, and
            // the dialog stays open.
            if(!humanEngineControl.ExistCurrentEngine())
            {
                int index = humanEngineControl.GetCurrentEngineIndex();
                humanEngineControl.DeleteEngine(index, true);
                //エンジンファイルが見つからない場合は、エンジンリスト上のエンジンも削除する
                return false;
            }

            // The host, login name and password checks run in that order, and each shows its own
            // warning and stops at the first empty field.
            if(String.IsNullOrEmpty(hostNameTextBox.Text))
            {
                MessageBox.Show(
                    Properties.Resources.EnterHostName,
                    Properties.Resources.Warning,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if(String.IsNullOrEmpty(loginNameTextBox.Text))
            {
                MessageBox.Show(
                    Properties.Resources.EnterLoginName,
                    Properties.Resources.Warning,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if(String.IsNullOrEmpty(passwordTextBox.Text))
            {
                MessageBox.Show(
                    Properties.Resources.EnterPassword,
                    Properties.Resources.Warning,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            if(!autoSaveControl.IsValid()) return false;

            return true;
        }

        /// <summary>
        /// 入力された値に変更する
        /// </summary>
        private void Adopt()
        {
            humanEngineControl.Adopt();

            serverMatchPref.HostName = hostNameTextBox.Text;
            serverMatchPref.LoginName = loginNameTextBox.Text;
            serverMatchPref.Password = passwordTextBox.Text;
            serverMatchPref.SavePassword = savePasswordCheckBox.Checked;
            // Floodgate values are saved only for floodgate play, and the custom time only when
            // that mode is chosen, so the stored custom values survive a switch to normal time.
            if(matchInfo.IsFloodgate)
            {
                serverMatchPref.FloodgateLogoutWhenRejected = logoutCheckBox.Checked;
                serverMatchPref.FloodgateUseNormalTime = normalTimeRadioButton.Checked;
                if(optionalTimeRadioButton.Checked)
                {
                    // Hours and minutes become seconds; e.g. 1 hour 30 minutes is stored as 5400.
                    TimeSpan time = new TimeSpan((int)hourUpDown.Value, (int)minuteUpDown.Value, 0);
                    serverMatchPref.FloodgateAvailableTime = (int)time.TotalSeconds;
                    serverMatchPref.FloodgateByoIncTime = (int)byoIncUpDown.Value;
                    serverMatchPref.FloodgateUseByoyomi = (byoIncComboBox.SelectedIndex == 0);
                }
            }

            autoSaveControl.Adopt();

            // Runs after every field above has been written, so the match type and game command
            // use the new settings; the start time is stamped last.
            serverMatchPref.SetToMatchInfo(matchInfo, viewPref);
            matchInfo.StartTime = DateTime.Now;
        }

        private void ServerMatchForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs whether the dialog was accepted or cancelled.
            humanEngineControl.KillProcessIfAlive();
        }
    }
}
