/*
 * Menu delegate that, just before the piece menu opens, has BoardView set up the menu using the
 * current application event.
 */
using Foundation;
using AppKit;
using ObjCRuntime;

namespace ShogidokoroApple
{
	// BoardViewのpieceMenuのデリゲート
	public class PieceMenuDelegate : NSMenuDelegate
	{
		private BoardView boardView;

		// コンストラクタ
		public PieceMenuDelegate(BoardView view)
		{
			boardView = view;
		}

		public override void MenuWillOpen(NSMenu menu)
		{
			// メニューを出す前に枚数をセットする
			boardView.SetPieceMenu(NSApplication.SharedApplication.CurrentEvent);
		}

		public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{
		}
	}
}
