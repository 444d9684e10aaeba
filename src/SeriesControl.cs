/*
 * Lets the user switch a series of consecutive games on or off, set how many games to play and,
 * outside P2P play, choose whether sides alternate between games. The constructor loads the
 * starting state, the check-box handler enables the dependent controls only while the series is
 * on, and SetAlternate updates the alternate option when the hirate setting changes. The getters
 * read the final choices back.
 */
using System;
using System.Windows.Forms;

namespace Shogidokoro
{
    public partial class SeriesControl : UserControl
    {
        /// <summary>
        /// Holds the last hirate value so SetAlternate can skip calls that change nothing; it stays
        /// true in P2P mode.
        /// </summary>
        private bool isHirate = true;

        public SeriesControl(bool isOn, int games, bool alter, bool hirate, bool isP2P)
        {
            InitializeComponent();

            seriesCheckBox.Checked = isOn;
            seriesUpDown.Enabled = seriesCheckBox.Checked;
            // The up-down accepts 2 to 9999, so a games value outside that range throws when
            // assigned.
            seriesUpDown.Value = games;

            if (!isP2P)
            {
                isHirate = hirate;
                // Alternating is allowed only for hirate games, so a non-hirate setup clears it
                // even when alter is true.
                alternateCheckBox.Checked = alter && isHirate;
                alternateCheckBox.Enabled = seriesCheckBox.Checked && isHirate;
            }
            else
            {
                alternateCheckBox.Hide();
            }
        }

        private void seriesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            seriesUpDown.Enabled = seriesCheckBox.Checked;
            if(alternateCheckBox.Visible)
            {
                alternateCheckBox.Enabled = seriesCheckBox.Checked && isHirate;
            }
        }

        /// <summary>
        /// シリーズチェックボックスを有効にするか
        /// </summary>
        /// <param name="enable">有効にするかどうか</param>
        public void EnableSeriesCheckBox(bool enable)
        {
            this.Enabled = enable;
            // Unchecking raises CheckedChanged, which then disables the count and alternate
            // controls as well.
            if(!enable) seriesCheckBox.Checked = false;
        }

        /// <summary>
        /// シリーズにチェックがついているかどうか
        /// </summary>
        /// <returns>チェックの状態</returns>
        public bool IsSeriesChecked()
        {
            return seriesCheckBox.Checked;
        }

        /// <summary>
        /// 連続対局の対局数を取得する
        /// </summary>
        /// <returns>対局数</returns>
        public int GetGames()
        {
            return (int)seriesUpDown.Value;
        }

        /// <summary>
        /// 先後交替対局のチェック具合を取得する
        /// </summary>
        /// <returns>先後交替対局のチェック具合</returns>
        public bool AlternateTurn()
        {
            return alternateCheckBox.Checked;
        }

        /// <summary>
        /// 平手かどうかが変化した場合に動かす。
        /// </summary>
        /// <param name="hirate">平手かどうか</param>
        public void SetAlternate(bool hirate)
        {
            if (hirate == isHirate) return;

            if (hirate)
            {
                alternateCheckBox.Checked = true;
                alternateCheckBox.Enabled = seriesCheckBox.Checked;
            }
            else
            {
                alternateCheckBox.Checked = false;
                alternateCheckBox.Enabled = false;
            }
            isHirate = hirate;
        }
    }
}
