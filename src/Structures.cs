using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro {
	/// <summary>
	/// 棋譜対局情報
	/// </summary>
	public class GameInfo {
		#region プロパティ
		/// <summary>
		/// 対局開始日時
		/// </summary>
		public string StartTime { get; set; }
		/// <summary>
		/// 終了日時
		/// </summary>
		public string EndTime { get; set; }
		/// <summary>
		/// 対局名
		/// </summary>
		public string Event { get; set; }
		/// <summary>
		/// 対局場所
		/// </summary>
		public string Site { get; set; }
		/// <summary>
		/// 戦型
		/// </summary>
		public string Opening { get; set; }
		#endregion

		/// <summary>
		/// 初期化子
		/// </summary>
		public GameInfo() {
			// Fields start as empty strings, not null, so string operations on them need no null
			// checks.
			this.StartTime = "";
			this.EndTime = "";
			this.Event = "";
			this.Site = "";
			this.Opening = "";
		}
	}

	/// <summary>
	/// 将棋盤の表示倍率情報
	/// </summary>
	public class BoardScaleInfo {
		#region プロパティ

		/// <summary>
		/// 倍率(%)
		/// </summary>
		public int Percent { get; set; }
		/// <summary>
		/// ウィンドウ最小サイズ
		/// </summary>
		public Size WindowMinSize { get; set; }
		/// <summary>
		/// 盤面表示サイズ
		/// </summary>
		public Size BoardViewSize { get; set; }
		/// <summary>
		/// 盤面縦幅余白サイズ
		/// </summary>
		public int BoardMarginV { get; set; }
		/// <summary>
		/// 盤面横幅余白サイズ
		/// </summary>
		public int BoardMarginH { get; set; }
		/// <summary>
		/// 持ち駒数文字サイズ
		/// </summary>
		public int MochigomaNumWidth { get; set; }
		/// <summary>
		/// 将棋盤画像サイズ
		/// </summary>
		public Size BoardBitmapSize { get; set; }
		/// <summary>
		/// 駒画像サイズ
		/// </summary>
		public Size KomaSize { get; set; }
		/// <summary>
		/// 将棋盤矩形
		/// </summary>
		public Rectangle BoardRect { get; set; }
		/// <summary>
		/// 後手駒台矩形
		/// </summary>
		public Rectangle GoteKomadaiRect { get; set; }
		/// <summary>
		/// 先手駒台矩形
		/// </summary>
		public Rectangle SenteKomadaiRect { get; set; }
		/// <summary>
		/// 後手玉台矩形
		/// </summary>
		public Rectangle GoteKingKomadaiRect { get; set; }
		/// <summary>
		/// 先手玉台矩形
		/// </summary>
		public Rectangle SenteKingKomadaiRect { get; set; }
		/// <summary>
		/// 駒サイズのBitmap
		/// </summary>
		public Bitmap[] KomaBitmaps { get; set; }
		/// <summary>
		/// 持ち駒文字サイズ
		/// </summary>
		public int MochigomaFontSize { get; set; }
		/// <summary>
		/// ラベルモード矩形
		/// </summary>
		public Rectangle ModeLabelBounds { get; set; }
		/// <summary>
		/// ラベル先後位置
		/// </summary>
		public Point TebanLabelLocation { get; set; }
		/// <summary>
		/// ラベル後玉文位置
		/// </summary>
		public Point GoteKingLabelLocation { get; set; }
		/// <summary>
		/// ラベル先玉位置
		/// </summary>
		public Point SenteKingLabelLocation { get; set; }
		/// <summary>
		/// ラベルモードフォント
		/// </summary>
		public Font ModeLabelFont { get; set; }
		/// <summary>
		/// ラベルモード小フォント
		/// </summary>
		public Font ModeLabelSmallFont { get; set; }
		/// <summary>
		/// ラベル玉文フォント
		/// </summary>
		public Font KingLabelFont { get; set; }
		/// <summary>
		/// スプリッター距離
		/// </summary>
		public int SplitterDefaultDistance { get; set; }
		/// <summary>
		/// グラフ画面分割距離
		/// </summary>
		public int GraphSplitDistance { get; set; }
		/// <summary>
		/// モニター座標情報
		/// </summary>
		public Rectangle Bounds { get; set; }
		#endregion

		/// <summary>
		/// 初期化子
		/// </summary>
		public BoardScaleInfo() {
			// Only the array is created; its 160 entries start null, as do the Font properties.
			this.KomaBitmaps = new Bitmap[160];
		}
	}
}
