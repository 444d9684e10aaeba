/*
 * Builds tooltip text for a settings object by switching on the name of its runtime type.
 */
using System;
using Shogidokoro.Properties;

namespace Shogidokoro {

    /// <summary>
    /// ツールチップに関するユーティリティ
    /// </summary>
    static class ToolTipUtil {

        /// <summary>
        /// ツールチップのテキストを返す
        /// </summary>
        /// <param name="nameStr">文字列の雛形</param>
        /// <param name="pref">設定</param>
        /// <returns>文字列</returns>
        public static string GetToolTipText(string nameStr, object pref) {
            string s = pref.GetType().Name;

            string toolTipStr = "";

            // Type names other than the two handled give an empty string. For ProblemPref, nameStr
            // is a format taking the engine name as {0} and the limit text as {1}.
            if (s.Equals("ProblemPref")) {
                ProblemPref problemPref = (ProblemPref)pref;
                toolTipStr = string.Format(nameStr,
                    problemPref.Engine.NameWithSuffix,
                    problemPref.IsInfinite ? Resources.ProblemNoLimit : KifuUtil.HourMinuteSecondString(problemPref.LimitTime, true, false)
                );
            }
            else if (s.Equals("AnalyzeGamePref")) {
                // This case ignores nameStr and formats the AnalyzeGameToolTip resource with the
                // engine name, the starting-point text and the time per move.
                AnalyzeGamePref agPref = (AnalyzeGamePref)pref;
                string movestr = agPref.FromStartingPosition ? Resources.FromStartingPosition : Resources.FromCurrentPosition;
                toolTipStr = string.Format(Resources.AnalyzeGameToolTip, agPref.Engine.NameWithSuffix, movestr, agPref.TimePerMove);
            }

            return toolTipStr;
        }
    }
}
