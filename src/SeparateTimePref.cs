/*
 * Holds one side-by-side time setting: available time in whole seconds for each side, byoyomi and
 * increment values with "same for both" flags, and the mode that decides which of the two applies.
 * SeparateTimeControl reads and writes an instance, and SetToMatchInfo copies it into a MatchInfo.
 */
namespace Shogidokoro
{
	/// <summary>
	/// 先手と後手の持ち時間を別々にできるようにするクラス
	/// </summary>
	public class SeparateTimePref
	{
		/// <summary>
		/// 先手の持ち時間
		/// </summary>
		public int SenteAvailableTime { get; set; }

		/// <summary>
		/// 後手の持ち時間
		/// </summary>
		public int GoteAvailableTime { get; set; }

		/// <summary>
		/// 先手と後手の持ち時間を同じにしているか
		/// </summary>
		public bool BothTimeSame { get; set; }

		/// <summary>
		/// 先手の秒読み秒数
		/// </summary>
		public int SenteByoyomiTime { get; set; }

		/// <summary>
		/// 後手の秒読み秒数
		/// </summary>
		public int GoteByoyomiTime { get; set; }

		/// <summary>
		/// 先手と後手の秒読み時間を同じにしているか
		/// </summary>
		public bool BothByoyomiSame { get; set; }

		/// <summary>
		/// 先手の増加時間
		/// </summary>
		public int SenteIncrementTime { get; set; }

		/// <summary>
		/// 後手の増加時間
		/// </summary>
		public int GoteIncrementTime { get; set; }

		/// <summary>
		/// 先手と後手の増加時間を同じにしているか
		/// </summary>
		public bool BothIncrementSame { get; set; }

		/// <summary>
		/// Selects whether byoyomi, increment or neither takes effect; values of the unselected
		/// mode remain stored but are passed on as 0.
		/// </summary>
		public AddTimeType AddTimeType { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SeparateTimePref()
		{
			// Byoyomi and increment start at 1 to match the spinners' minimum, so a control built
			// from a fresh pref can take these values.
			this.SenteAvailableTime = 0;
			this.GoteAvailableTime = 0;
			this.BothTimeSame = true;

			this.SenteByoyomiTime = 1;
			this.GoteByoyomiTime = 1;
			this.BothByoyomiSame = true;

			this.SenteIncrementTime = 1;
			this.GoteIncrementTime = 1;
			this.BothIncrementSame = true;

			this.AddTimeType = AddTimeType.None;
		}

		/// <summary>
		/// 棋譜対局情報クラスにパラメータを設定する関数
		/// </summary>
		/// <param name="matchInfo">棋譜対局情報</param>
		public void SetToMatchInfo(MatchInfo matchInfo)
		{
			matchInfo.SenteAvailableTime = this.SenteAvailableTime;
			matchInfo.GoteAvailableTime = this.GoteAvailableTime;
			// Only the active mode's values pass through, e.g. with Increment selected and
			// SenteByoyomiTime 30, matchInfo gets byoyomi 0 and the stored increment values.
			matchInfo.SenteByoyomiTime = this.AddTimeType == AddTimeType.Byoyomi ? this.SenteByoyomiTime : 0;
			matchInfo.GoteByoyomiTime = this.AddTimeType == AddTimeType.Byoyomi ? this.GoteByoyomiTime : 0;
			matchInfo.SenteIncrementTime = this.AddTimeType == AddTimeType.Increment ? this.SenteIncrementTime : 0;
			matchInfo.GoteIncrementTime = this.AddTimeType == AddTimeType.Increment ? this.GoteIncrementTime : 0;
			matchInfo.AddTimeType = this.AddTimeType;
		}
	}
}
