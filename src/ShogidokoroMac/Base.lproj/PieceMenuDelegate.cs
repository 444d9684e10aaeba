/*
 * Asks BoardView to set up the piece menu from the current event each time the menu is about to
 * open.
 */
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj{
	public class PieceMenuDelegate : NSMenuDelegate {
		private BoardView boardView;

		public PieceMenuDelegate(BoardView view){
			boardView = view;
		}

		public override void MenuWillOpen (NSMenu menu)
		{
			boardView.SetPieceMenu(NSApplication.SharedApplication.CurrentEvent);
		}

		public override void MenuWillHighlightItem (NSMenu menu, NSMenuItem item)
		{
		}
	}
}
