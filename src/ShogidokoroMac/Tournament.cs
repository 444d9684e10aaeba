/*
 * Declares window-state and tournament pair-state enums, plus table delegates and a data source
 * that render tournament and gauntlet standings. Both delegates format a result the same way:
 * Points counts half-points, Games counts games played, and every column except Engine uses a
 * monospaced number font.
 */
using System;

using AppKit;
using Foundation;

namespace ShogidokoroMac {

	public enum WindowStatus
	{
		Normal,
		Zoom,
		FullScreen
	}

	public enum TournamentPairMode
	{
		Ready,
		Playing,
		Done
	}
}

namespace ShogidokoroMac.Base.lproj {

	// TournamentStanding
	public class TournamentStandingTableViewDelegate : NSTableViewDelegate {
		
		/// <summary>
		/// Supplies resultList and standingNumberList, which are both read at the same row index.
		/// </summary>
		private TournamentStandingTableViewDataSource dataSource;

		public TournamentStandingTableViewDelegate (TournamentStandingTableViewDataSource source) {
			this.dataSource = source;
		}
		
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) {
			var cell = (NSTableCellView)tableView.MakeView (tableColumn.Identifier, this);
			// Set before the switch, so every column other than Engine, including Number, gets the
			// number font.
			if (! tableColumn.Identifier.Equals ("Engine"))
				cell.TextField.Font = FontUtil.MonoNumberFont;
			var result = dataSource.resultList [(int)row];
			switch (tableColumn.Identifier) {
				case "Number" :
					cell.TextField.StringValue = dataSource.standingNumberList [(int)row];
					return cell;
				case "Engine" :
					cell.TextField.StringValue = result.Engine.NameWithSuffix;
					return cell;
				case "Points" :
					// Points holds half-points: a value of 7 becomes "3", and because 7 is odd it
					// becomes "3.5".
					string points = (result.Points / 2).ToString ();
					if (result.Points % 2 == 1)
						points += ".5";
					cell.TextField.StringValue = points;
					return cell;
				case "Games" :
					cell.TextField.StringValue = result.Games.ToString ();
					return cell;
				case "Percent" :
					string percent = "";
					if (result.Games > 0)
						percent = ((int)(((double)result.Points / (result.Games * 2)) * 100)).ToString ();
					cell.TextField.StringValue = percent;
					return cell;
			}
			// Unknown column identifiers get no view.
			return null;
		}
	}


	// GauntletResult
	public class GauntletResultTableViewDataSource : NSTableViewDataSource {

		private TournamentResultViewController tournamentResultViewController;

		public GauntletResultTableViewDataSource (TournamentResultViewController viewController) {
			tournamentResultViewController = viewController;
		}

		public override nint GetRowCount (NSTableView tableView) {
			// One row when the results are a gauntlet, none otherwise.
			return tournamentResultViewController.IsGauntlet ()? 1: 0;
		}
	}

	// GauntletStanding
	public class GauntletStandingTableViewDelegate : NSTableViewDelegate {
		
		private TournamentResultViewController tournamentResultViewController;
		
		public GauntletStandingTableViewDelegate (TournamentResultViewController viewController) {
			this.tournamentResultViewController = viewController;
		}
		
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) {
			var cell = (NSTableCellView)tableView.MakeView (tableColumn.Identifier, this);
			var result = tournamentResultViewController.GetGauntletResult ();
			// Without a gauntlet result, no column gets a cell.
			if (result == null)
				return null;
			if (! tableColumn.Identifier.Equals ("Engine"))
				cell.TextField.Font = FontUtil.MonoNumberFont;
			switch (tableColumn.Identifier) {
				case "Engine" :
					cell.TextField.StringValue = result.Engine.NameWithSuffix;
					return cell;
				case "Points" :
					string points = (result.Points / 2).ToString ();
					if (result.Points % 2 == 1)
						points += ".5";
					cell.TextField.StringValue = points;
					return cell;
				case "Games" :
					cell.TextField.StringValue = result.Games.ToString ();
					return cell;
				case "Percent" :
					string percent = "";
					if (result.Games > 0)
						percent = ((int)(((double)result.Points / (result.Games * 2)) * 100)).ToString ();
					cell.TextField.StringValue = percent;
					return cell;
			}
			return null;
		}
	}
}
