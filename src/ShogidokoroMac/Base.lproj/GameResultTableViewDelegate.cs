/*
 * Table delegate for the game-result list. It forwards selection changes to the owning
 * GameResultViewController, lets only the Date and Moves columns be selected, and gives cells in
 * those two columns FontUtil.MonoNumberFont.
 */
using System;
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	public class GameResultTableViewDelegate : NSTableViewDelegate
	{
		GameResultViewController gameResultViewController;

		public GameResultTableViewDelegate (GameResultViewController controller)
		{
			gameResultViewController = controller;
		}

		public override void SelectionDidChange (NSNotification notification)
		{
			gameResultViewController.GameResultSelectionDidChange ();
		}

		public override bool ShouldSelectTableColumn (NSTableView tableView, NSTableColumn tableColumn)
		{
			if (tableColumn.Identifier.Equals ("Date")||tableColumn.Identifier.Equals ("Moves")) {
				return true;
			}

			return false;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Reuses or creates the cell registered under the column's identifier; the cast
			// requires every column's cell to be an NSTableCellView.
			var view = (NSTableCellView)tableView.MakeView (tableColumn.Identifier, this);

			if ((tableColumn.Identifier.Equals ("Date")) || (tableColumn.Identifier.Equals ("Moves"))) {
				view.TextField.Font = FontUtil.MonoNumberFont;
			}

			return view;
		}
	}
}
