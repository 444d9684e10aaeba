/*
 * Sorts result-grid rows by the GameResult object stored in each row's Tag, using either its date
 * or its move count. The ascending flag picks the order.
 */
using System.Windows.Forms;
using System;
using System.Collections;
using System.Windows.Forms;

namespace Shogidokoro {
	/// <summary>
	/// 対局結果データ一覧を並べ替えるComparerを実装するクラス
	/// </summary>
	public class ResultDataComparer : IComparer {
		// 昇順か
		bool isAscend;
		// 日付=0、勝敗手数=非0
		int column;

		public ResultDataComparer(bool ascend, int num) {
			this.isAscend = ascend;
			this.column = num;
		}

		public int Compare(Object x, Object y) {
			int bigger;
			if (this.column == 0) {
				// Column 0 compares the dates as ticks. Any other column value falls through to
				// the Tesu comparison.
				bigger = ((GameResult)((DataGridViewRow)x).Tag).Date.Ticks.CompareTo(((GameResult)((DataGridViewRow)y).Tag).Date.Ticks);
				// Descending order just negates the result, so for example 1 becomes -1 and equal
				// rows stay 0.
				return this.isAscend ? bigger : -bigger;
			}
			else {
				bigger = ((GameResult)((DataGridViewRow)x).Tag).Tesu.CompareTo(((GameResult)((DataGridViewRow)y).Tag).Tesu);
				return this.isAscend ? bigger : -bigger;
			}
		}
	}
}
