/*
 * Fills a combo box with engine display names, preselects the entry whose path matches a default,
 * and widens the drop-down list to fit the longest name. UpdateDropDownWidth can also be called on
 * its own whenever a combo box's items change.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro {
    /// <summary>
    /// コンボボックスに関するユーティリティ
    /// </summary>
    static class ComboBoxUtil {

        /// <summary>
        /// 対局エンジンコンボボックスをセットアップする
        /// </summary>
        /// <param name="engineComboBox">対局エンジンコンボボックス</param>
        /// <param name="engineList">対局エンジンリスト</param>
        /// <param name="defaultPath">デフォルトの対局エンジンパス</param>
        public static int SetupEngineComboBox(ComboBox engineComboBox, List<Engine> engineList, string defaultPath) {
            // Stays 0 when no engine path equals defaultPath, and the last match wins if several
            // paths match. The index counts positions in engineList, so the combo box is expected
            // to start without items.
            int comboBoxSelectedIndex = 0;
            for (int i = 0; i < engineList.Count; ++i) {
                Engine engine = engineList[i];
                engineComboBox.Items.Add(engine.NameWithSuffix);
                if (engine.Path.Equals(defaultPath)) {
                    comboBoxSelectedIndex = i;
                }
            }
            engineComboBox.SelectedIndex = comboBoxSelectedIndex;

            UpdateDropDownWidth(engineComboBox);

            return comboBoxSelectedIndex;
        }

        /// <summary>
        /// ドロップダウンの幅をリスト内の文字列に合わせて更新する
        /// </summary>
        /// <param name="comboBox">コンボボックス</param>
        public static void UpdateDropDownWidth(ComboBox comboBox) {
            Graphics g = comboBox.CreateGraphics();
            float maxItemWidth = 0;
            foreach (object s in comboBox.Items) {
                maxItemWidth = System.Math.Max(maxItemWidth, g.MeasureString(s.ToString(), comboBox.Font).Width);
            }

            // スクロールバーの横幅 + 境界線
            maxItemWidth += SystemInformation.VerticalScrollBarWidth + 1;

            // Example: widest text 180.4, plus a 17-pixel scroll bar, plus 1 gives 198.4, which
            // rounds to 198. Decimal rounding sends an exact half to the even neighbour.
            int width = (int)System.Math.Round((decimal)maxItemWidth, 0);
            width = System.Math.Min(width, Screen.GetWorkingArea(comboBox).Width);
            // After being capped at the screen's working width, the drop-down is never made
            // narrower than the box itself, so a 250-wide box keeps 250 in the example.
            comboBox.DropDownWidth = System.Math.Max(width, comboBox.Width);
            g.Dispose();
        }
    }
}
