/*
 * Dialog that collects the settings for a match: both players, the starting position and handicap,
 * time, draw and timeout options, a series of games, and autosave. Most sections are separate
 * controls, each wrapping its own pref object. SetupForm builds them after InitializeComponent and
 * places each in a panel. OK runs IsValid and then Adopt, which copies every control back into its
 * pref and fills matchInfo, before the dialog closes. On any close, both player controls kill any
 * process still running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 対局の設定をする画面
    /// </summary>
    public partial class MatchForm : Form
    {
        /// <summary>
        /// Filled only by Adopt, so the caller should read it only after a DialogResult of OK.
        /// </summary>
        public MatchInfo matchInfo;

        private MatchPref matchPref;
        private TimePref timePref;
        private MatchOptionPref matchOptionPref;
        private AutoSavePref autoSavePref;
        private List<Engine> engineList;

        /// <summary>
        /// The moves and spent times passed in are used only when checking a start from the current
        /// position.
        /// </summary>
        private int playedMoves;
        private int senteSpentTime, goteSpentTime;
        private bool isSenteFirst;

        private HumanEngineControl senteHumanEngineControl, goteHumanEngineControl;
        private TimeControl timeControl;
        private MatchOptionControl matchOptionControl;
        private SeriesControl seriesControl;
        private AutoSaveControl autoSaveControl;

        private RadioButton resetRadioButton;
        private RadioButton currentRadioButton;
        private ComboBox teaiwariComboBox;
        private Button okButton;
        private Button cancelButton;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pref">対局の設定</param>
        /// <param name="tPref">時間の設定</param>
        /// <param name="oPref">対局オプションの設定</param>
        /// <param name="savePref">自動保存の設定</param>
        /// <param name="list">エンジンリスト</param>
        /// <param name="moves">現在の局面までに指された手数</param>
        /// <param name="senteTime">現在の局面までの先手の消費時間</param>
        /// <param name="goteTime">現在の局面までの後手の消費時間</param>
        /// <param name="isSente">先手から指したかどうか</param>
        public MatchForm(MatchPref pref, TimePref tPref, MatchOptionPref oPref, AutoSavePref savePref, List<Engine> list,
                         int moves, int senteTime, int goteTime, bool isSente)
        {
            matchInfo = new MatchInfo();
            matchPref = pref;
            timePref = tPref;
            matchOptionPref = oPref;
            autoSavePref = savePref;
            engineList = list;
            playedMoves = moves;
            senteSpentTime = senteTime;
            goteSpentTime = goteTime;
            isSenteFirst = isSente;

            // Order matters: SetupForm sets the radio buttons and combo created by
            // InitializeComponent.
            InitializeComponent();
            SetupForm();
        }

        private void InitializeComponent()
        {
            Text = "対局";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(636, 420);

            GroupBox positionGroupBox = new GroupBox();
            positionGroupBox.Text = "開始局面";
            positionGroupBox.Location = new Point(8, 236);
            positionGroupBox.Size = new Size(310, 76);

            resetRadioButton = new RadioButton();
            resetRadioButton.Text = "初期局面";
            resetRadioButton.Location = new Point(12, 20);
            resetRadioButton.Size = new Size(110, 22);
            resetRadioButton.CheckedChanged += positionRadioButton_CheckedChanged;

            teaiwariComboBox = new ComboBox();
            teaiwariComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            teaiwariComboBox.Items.AddRange(new object[] {
                "平手", "香落ち", "角落ち", "飛車落ち", "飛香落ち",
                "二枚落ち", "四枚落ち", "六枚落ち", "八枚落ち", "十枚落ち" });
            teaiwariComboBox.Location = new Point(126, 20);
            teaiwariComboBox.Size = new Size(110, 20);
            teaiwariComboBox.SelectedIndexChanged += teaiwariComboBox_SelectedIndexChanged;

            currentRadioButton = new RadioButton();
            currentRadioButton.Text = "現在の局面";
            currentRadioButton.Location = new Point(12, 46);
            currentRadioButton.Size = new Size(110, 22);
            currentRadioButton.CheckedChanged += positionRadioButton_CheckedChanged;

            positionGroupBox.Controls.Add(resetRadioButton);
            positionGroupBox.Controls.Add(teaiwariComboBox);
            positionGroupBox.Controls.Add(currentRadioButton);
            Controls.Add(positionGroupBox);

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

            FormClosed += MatchForm_FormClosed;
        }

        /// <summary>
        /// 設定を画面に反映する
        /// </summary>
        private void SetupForm()
        {
            // Both player controls get EngineDeleted, so a deletion in one can be mirrored in the
            // other.
            senteHumanEngineControl = new HumanEngineControl(Properties.Resources.SenteShitate,
                matchPref.SenteHumanEngine, engineList,
                new HumanEngineChangedDelegate(HumanEngineChanged), new EngineDeletedDelegate(EngineDeleted));
            AddInPanel(senteHumanEngineControl, 8, 8, 310, 110);

            goteHumanEngineControl = new HumanEngineControl(Properties.Resources.GoteUwate,
                matchPref.GoteHumanEngine, engineList,
                new HumanEngineChangedDelegate(HumanEngineChanged), new EngineDeletedDelegate(EngineDeleted));
            AddInPanel(goteHumanEngineControl, 8, 122, 310, 110);

            // The enum value is cast straight to a combo index, and Adopt casts it back, so the
            // item order must match the Teaiwari values; Unknown falls back to index 0. Setting
            // this fires teaiwariComboBox_SelectedIndexChanged while seriesControl is still null,
            // which that handler skips.
            teaiwariComboBox.SelectedIndex = (matchPref.Teaiwari == Teaiwari.Unknown ? 0 : (int)matchPref.Teaiwari);
            // Checking either radio button fires positionRadioButton_CheckedChanged, which enables
            // the handicap combo only for the initial position.
            if (matchPref.ResetPosition)
            {
                resetRadioButton.Checked = true;
            }
            else
            {
                currentRadioButton.Checked = true;
            }

            timeControl = new TimeControl(timePref);
            AddInPanel(timeControl, 326, 8, 300, 104);

            matchOptionControl = new MatchOptionControl(matchOptionPref);
            AddInPanel(matchOptionControl, 326, 118, 300, 76);

            // The fourth argument matches what teaiwariComboBox_SelectedIndexChanged later passes
            // to SetAlternate: true only for index 0 or Hirate.
            seriesControl = new SeriesControl(matchPref.IsSeries, matchPref.SeriesGames, matchPref.AlternateTurn,
                matchPref.Teaiwari == Teaiwari.Hirate, false);
            AddInPanel(seriesControl, 326, 200, 300, 72);

            autoSaveControl = new AutoSaveControl(autoSavePref);
            AddInPanel(autoSaveControl, 326, 278, 300, 76);

            // Called once all controls exist, so the series checkbox starts in the right state.
            EnableControls();
        }

        /// <summary>
        /// Each sub-control gets its own panel with the given bounds; the panel's size is not
        /// derived from the control.
        /// </summary>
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
            // Skips calls made before SetupForm has created all three controls.
            if (senteHumanEngineControl == null || goteHumanEngineControl == null || seriesControl == null)
            {
                return;
            }
            // 連続対局はエンジン同士のときだけ
            seriesControl.EnableSeriesCheckBox(senteHumanEngineControl.IsEngineSelected() &&
                goteHumanEngineControl.IsEngineSelected());
        }

        /// <summary>
        /// 対局者が変更されたときに呼ばれる (HumanEngineChangedDelegate)
        /// </summary>
        private void HumanEngineChanged()
        {
            EnableControls();
        }

        /// <summary>
        /// 一方のコントロールでエンジンが削除されたときに呼ばれる (EngineDeletedDelegate)
        /// </summary>
        private void EngineDeleted(HumanEngineControl from, int index)
        {
            // The two controls share one engine list, so an entry deleted in one is deleted at the
            // same index in the other.
            if (from == senteHumanEngineControl)
            {
                goteHumanEngineControl.DeleteEngine(index, true);
            }
            else
            {
                senteHumanEngineControl.DeleteEngine(index, true);
            }
        }

        private void positionRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            teaiwariComboBox.Enabled = resetRadioButton.Checked;
        }

        private void teaiwariComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (seriesControl != null)
            {
                seriesControl.SetAlternate(teaiwariComboBox.SelectedIndex == 0);
            }
        }

        /// <summary>
        /// すべての項目が正しく入力されているか調べる
        /// </summary>
        /// <returns>正しいかどうか</returns>
        private bool IsValid()
        {
            bool b1 = senteHumanEngineControl.ExistCurrentEngine();
            bool b2 = goteHumanEngineControl.ExistCurrentEngine();
            // A missing engine file on either side removes that entry from both player lists and
            // returns false, so the user must choose again.
            if (!b1 || !b2)
            {
                // エンジンのファイルがなければ、両方のリストとエンジンリストから削除する
                int i1 = senteHumanEngineControl.GetCurrentEngineIndex();
                int i2 = goteHumanEngineControl.GetCurrentEngineIndex();
                // Both sides point at the same missing entry, so each control deletes it only
                // once.
                if (i1 == i2)
                {
                    senteHumanEngineControl.DeleteEngine(i1, false);
                    goteHumanEngineControl.DeleteEngine(i1, true);
                }
                else if (!b1 && !b2)
                {
                    // Deletes the higher index first so the lower index still names the same
                    // entry; with i1 = 2 and i2 = 5, removing 2 first would shift 5 to 4.
                    senteHumanEngineControl.DeleteEngine(Math.Max(i1, i2), false);
                    goteHumanEngineControl.DeleteEngine(Math.Max(i1, i2), true);
                    senteHumanEngineControl.DeleteEngine(Math.Min(i1, i2), false);
                    goteHumanEngineControl.DeleteEngine(Math.Min(i1, i2), true);
                }
                else if (!b1)
                {
                    senteHumanEngineControl.DeleteEngine(i1, false);
                    goteHumanEngineControl.DeleteEngine(i1, true);
                }
                else
                {
                    senteHumanEngineControl.DeleteEngine(i2, false);
                    goteHumanEngineControl.DeleteEngine(i2, true);
                }
                return false;
            }
            // A series cannot start from the current position.
            if (currentRadioButton.Checked && seriesControl.IsSeriesChecked())
            {
                MessageBox.Show(Properties.Resources.MustInitialPosition, Properties.Resources.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            if (!timeControl.IsValid())
            {
                return false;
            }
            // The time is read from timeControl rather than timePref, because nothing has been
            // adopted yet.
            if (currentRadioButton.Checked)
            {
                int availableTime, byoyomiTime, incrementTime;
                timeControl.GetTime(out availableTime, out byoyomiTime, out incrementTime);
                if (!matchOptionControl.IsValid(playedMoves, senteSpentTime, goteSpentTime, isSenteFirst,
                        availableTime, byoyomiTime, incrementTime))
                {
                    return false;
                }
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
            // Adopt runs only after IsValid has passed.
            senteHumanEngineControl.Adopt();
            goteHumanEngineControl.Adopt();

            matchPref.ResetPosition = resetRadioButton.Checked;
            // When starting from the current position, the saved handicap is kept as it was.
            if (matchPref.ResetPosition)
            {
                matchPref.Teaiwari = (Teaiwari)teaiwariComboBox.SelectedIndex;
            }

            timeControl.Adopt();
            // Must follow timeControl.Adopt so that the new values reach matchInfo.
            timePref.SetToMatchInfo(matchInfo);

            matchOptionControl.Adopt();

            matchPref.IsSeries = seriesControl.IsSeriesChecked();
            // The game count and turn alternation are saved only when a series is chosen;
            // otherwise the old values remain.
            if (matchPref.IsSeries)
            {
                matchPref.SeriesGames = seriesControl.GetGames();
                matchPref.AlternateTurn = seriesControl.AlternateTurn();
            }

            autoSaveControl.Adopt();

            // Runs after every matchPref field above has been updated.
            matchPref.SetToMatchInfo(matchInfo);

            // Set after both SetToMatchInfo calls, so matchInfo ends with these values.
            matchInfo.LeastTimePerMove = 1;
            matchInfo.StartTime = DateTime.Now;
        }

        /// <summary>
        /// okButton has no DialogResult, so the form stays open when validation fails; setting
        /// DialogResult here closes the modal dialog.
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
        private void MatchForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            senteHumanEngineControl.KillProcessIfAlive();
            goteHumanEngineControl.KillProcessIfAlive();
        }
    }
}
