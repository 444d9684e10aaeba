/*
 * Group box for two match options: declaring a draw after a number of moves, and losing on
 * timeout. The constructor loads them from a MatchOptionPref. IsValid checks whether a game can
 * start from a position already played, given its moves and spent times, and warns the user when
 * it cannot. Adopt writes the inputs back to the pref.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 引き分けにする手数と時間切れ負けを設定するコントロール
    /// </summary>
    public partial class MatchOptionControl : UserControl
    {
        private MatchOptionPref matchOptionPref;

        private GroupBox groupBox;
        private CheckBox adjudicateDrawCheckBox;
        private NumericUpDown drawMovesUpDown;
        private Label drawMovesLabel;
        private CheckBox loseTimeoutCheckBox;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pref">対局オプションの設定</param>
        public MatchOptionControl(MatchOptionPref pref)
        {
            InitializeComponent();

            matchOptionPref = pref;

            adjudicateDrawCheckBox.Checked = matchOptionPref.AdjudicateDraw;
            // Clamped because NumericUpDown throws when Value is outside Minimum and Maximum; for
            // example, 0 becomes 1 and 12000 becomes 9999.
            drawMovesUpDown.Value = Math.Max(1, Math.Min(matchOptionPref.DrawMoves, 9999));
            // Set directly because CheckedChanged does not fire when the checkbox keeps its
            // default unchecked state.
            drawMovesUpDown.Enabled = matchOptionPref.AdjudicateDraw;
            loseTimeoutCheckBox.Checked = matchOptionPref.LoseTimeout;
        }

        private void InitializeComponent()
        {
            groupBox = new GroupBox();
            adjudicateDrawCheckBox = new CheckBox();
            drawMovesUpDown = new NumericUpDown();
            drawMovesLabel = new Label();
            loseTimeoutCheckBox = new CheckBox();

            groupBox.Text = "オプション";
            groupBox.Location = new Point(0, 0);
            groupBox.Size = new Size(300, 76);

            adjudicateDrawCheckBox.Text = "引き分けにする手数";
            adjudicateDrawCheckBox.Location = new Point(12, 20);
            adjudicateDrawCheckBox.Size = new Size(150, 22);
            adjudicateDrawCheckBox.CheckedChanged += adjudicateDrawCheckBox_CheckedChanged;

            drawMovesUpDown.Location = new Point(166, 20);
            drawMovesUpDown.Size = new Size(60, 19);
            drawMovesUpDown.Minimum = 1;
            drawMovesUpDown.Maximum = 9999;

            drawMovesLabel.Text = "手";
            drawMovesLabel.AutoSize = true;
            drawMovesLabel.Location = new Point(230, 23);

            loseTimeoutCheckBox.Text = "時間切れを負けにする";
            loseTimeoutCheckBox.Location = new Point(12, 46);
            loseTimeoutCheckBox.Size = new Size(220, 22);

            groupBox.Controls.Add(adjudicateDrawCheckBox);
            groupBox.Controls.Add(drawMovesUpDown);
            groupBox.Controls.Add(drawMovesLabel);
            groupBox.Controls.Add(loseTimeoutCheckBox);
            Controls.Add(groupBox);
            Size = new Size(300, 76);
        }

        private void adjudicateDrawCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            drawMovesUpDown.Enabled = adjudicateDrawCheckBox.Checked;
        }

        /// <summary>
        /// 現在の局面から対局を始められるか調べる
        /// </summary>
        /// <param name="playedMoves">指された手数</param>
        /// <param name="senteSpentTime">先手の消費時間</param>
        /// <param name="goteSpentTime">後手の消費時間</param>
        /// <param name="isSenteFirst">先手から指したかどうか</param>
        /// <param name="availableTime">持ち時間</param>
        /// <param name="byoyomiTime">秒読み</param>
        /// <param name="incrementTime">1手ごとの加算</param>
        /// <returns>始められるかどうか</returns>
        public bool IsValid(int playedMoves, int senteSpentTime, int goteSpentTime, bool isSenteFirst,
                            int availableTime, int byoyomiTime, int incrementTime)
        {
            int drawMoves = (int)drawMovesUpDown.Value;

            // 引き分けの手数に達している
            if (adjudicateDrawCheckBox.Checked && playedMoves >= drawMoves)
            {
                MessageBox.Show(string.Format(Properties.Resources.CannotStartBecauseOfAdjudication, drawMoves),
                    Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // 時間切れ負けで、時間が残っていない
            else if (loseTimeoutCheckBox.Checked && byoyomiTime == 0)
            {
                int senteIncrementedTime, goteIncrementedTime;
                TimeUtil.GetIncrementedTime(playedMoves, isSenteFirst, incrementTime,
                    out senteIncrementedTime, out goteIncrementedTime);

                // With no increment, having used exactly the available time counts as out of time.
                // Otherwise a side fails only if it has gone past the available time plus its
                // earned increments; for example, with 600 available and 50 earned, 650 passes and
                // 651 fails.
                if ((incrementTime == 0 && (senteSpentTime >= availableTime || goteSpentTime >= availableTime)) ||
                    senteSpentTime > availableTime + senteIncrementedTime || goteSpentTime > availableTime + goteIncrementedTime)
                {
                    MessageBox.Show(Properties.Resources.CannotStartBecauseOfTime,
                        Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 入力された値を設定に取り込む
        /// </summary>
        public void Adopt()
        {
            matchOptionPref.AdjudicateDraw = adjudicateDrawCheckBox.Checked;
            // When the draw option is off, the saved move count is left unchanged.
            if (matchOptionPref.AdjudicateDraw)
            {
                matchOptionPref.DrawMoves = (int)drawMovesUpDown.Value;
            }
            matchOptionPref.LoseTimeout = loseTimeoutCheckBox.Checked;
        }
    }
}
