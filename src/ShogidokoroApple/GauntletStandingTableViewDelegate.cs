/*
 * Fills the one-row gauntlet table from the controller's gauntlet tally, fetched again for every
 * cell: engine name, points, games and score percentage, with every column but Engine set to
 * FontUtil.MonoNumberFont.
 */
using AppKit;

namespace ShogidokoroApple
{

public class GauntletStandingTableViewDelegate : NSTableViewDelegate
{

    private TournamentResultViewController tournamentResultViewController;

    public GauntletStandingTableViewDelegate(TournamentResultViewController viewController) : base ()
    {
        tournamentResultViewController = viewController;
    }

    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
    {
        var view = (NSTableCellView) tableView.MakeView(tableColumn.Identifier, this);

        var result = tournamentResultViewController.GetGauntletResult();
        // The row count checks only the gauntlet engine, so it can report a row while the tally is
        // still null; no cell is returned then.
        if (result == null) {
            return null;
        }

        if (!tableColumn.Identifier.Equals("Engine")) {
            view.TextField.Font = FontUtil.MonoNumberFont;
        }

        switch (tableColumn.Identifier) {
        case "Engine":
            view.TextField.StringValue = result.Engine.NameWithSuffix;
            break;
        case "Points":
            // Points are stored as half-points, so 7 shows as "3.5" and 8 as "4".
            var point = (result.Points / 2).ToString();
            if (result.Points % 2 == 1) {
                point += ".5";
            }
            view.TextField.StringValue = point;
            break;
        case "Games":
            view.TextField.StringValue = result.Games.ToString();
            break;
        case "Percent":
            // 得点率(パーセント)
            var percent = "";
            if (result.Games > 0) {
                // Half-points over twice the games, truncated: 7 points in 5 games gives 0.7,
                // shown as 70; with no games the cell stays blank.
                percent = ((int) (((double) result.Points / (double) (result.Games * 2)) * 100)).ToString();
            }
            view.TextField.StringValue = percent;
            break;
        default:
            view = null;
            break;
        }

        return view;
    }
}

}
