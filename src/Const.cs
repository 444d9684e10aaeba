namespace Shogidokoro {
	/// <summary>
	/// 定数クラス
	/// </summary>
	internal static class Const {
		/// <summary>
		/// パネルの間隔
		/// </summary>
		public static readonly int PanelGap = 6;
		/// <summary>
		/// パネルの外枠
		/// </summary>
		public static readonly int EdgeGap = 3;
		/// <summary>
		/// 盤面パネル上下余白
		/// </summary>
		public static readonly int BoardMarginV = 11;
		/// <summary>
		/// 盤面パネル左右余白
		/// </summary>
		public static readonly int BoardMarginH = 11;
		/// <summary>
		/// 盤面と駒台パネルの間隔
		/// </summary>
		public static readonly int BoardKomadaiGap = 10;
		/// <summary>
		/// 持ち駒枚数幅
		/// </summary>
		public static readonly int MochigomaCountWidth = 28;
		/// <summary>
		/// 将棋所サイトURL
		/// </summary>
		public static readonly string ShogidokoroURL = System.Configuration.ConfigurationManager.AppSettings["ShogidokoroURL"] ?? "https://shogidokoro.example/";
	}
}
