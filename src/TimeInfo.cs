/*
 * Keeps a game clock: the total seconds each side has used, the moment the current think began,
 * and a counter that is reset together with that moment. A think is measured with GetTimeSpan,
 * added to the mover's total with AddToSpentTime, and the start moment is reset with
 * ClearByoCountAndSetPrevTime before the next think.
 */
using System;

namespace Shogidokoro
{
    /// <summary>
    /// 対局時計の情報を保持するクラス
    /// </summary>
    public class TimeInfo
    {
        /// <summary>
        /// 先手の消費時間の合計(秒)
        /// </summary>
        public int SenteSpentTime { get; set; }

        /// <summary>
        /// 後手の消費時間の合計(秒)
        /// </summary>
        public int GoteSpentTime { get; set; }

        /// <summary>
        /// 考慮を始めた時刻
        /// </summary>
        public DateTime PrevTime { get; set; }

        /// <summary>
        /// 考慮を始めてから秒読みタイマーが数えた秒数
        /// </summary>
        public int ByoCount { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TimeInfo()
        {
            // Both totals start at 0, and the start moment is the construction time.
            ClearSpentTime();
            ClearByoCountAndSetPrevTime();
        }

        /// <summary>
        /// 指した側の消費時間に考慮時間を足す
        /// </summary>
        /// <param name="thinkTime">考慮時間(秒)</param>
        /// <param name="isSente">先手が指したかどうか</param>
        /// <returns>指した側の消費時間の合計(秒)</returns>
        public int AddToSpentTime(int thinkTime, bool isSente)
        {
            // Only the mover's total changes. The returned value is the new total; for example 300
            // plus a 45-second think returns 345.
            if (isSente)
            {
                SenteSpentTime += thinkTime;
                return SenteSpentTime;
            }
            else
            {
                GoteSpentTime += thinkTime;
                return GoteSpentTime;
            }
        }

        /// <summary>
        /// 両者の消費時間を0にする
        /// </summary>
        public void ClearSpentTime()
        {
            SenteSpentTime = 0;
            GoteSpentTime = 0;
        }

        /// <summary>
        /// 秒読みの秒数を0にし、考慮を始めた時刻を今にする
        /// </summary>
        public void ClearByoCountAndSetPrevTime()
        {
            ByoCount = 0;
            // The start moment is taken from local wall-clock time.
            PrevTime = DateTime.Now;
        }

        /// <summary>
        /// 考慮を始めてからの経過時間を秒単位で返す
        /// </summary>
        /// <returns>経過時間</returns>
        public TimeSpan GetTimeSpan()
        {
            // The int cast truncates elapsed seconds, so 2.9 s gives 2 s and the span holds whole
            // seconds only.
            return new TimeSpan(0, 0, (int)(DateTime.Now - PrevTime).TotalSeconds);
        }
    }
}
