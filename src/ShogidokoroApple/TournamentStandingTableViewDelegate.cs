/*
 * Builds standing-table cells from the data source's shared lists: rank, engine name, points,
 * games and score percentage, with every column but Engine in FontUtil.MonoNumberFont.
 */
using AppKit;

namespace ShogidokoroApple
{

public class TournamentStandingTableViewDelegate : NSTableViewDelegate
{

    private TournamentStandingTableViewDataSource dataSource;

    public TournamentStandingTableViewDelegate(TournamentStandingTableViewDataSource source) : base ()
    {
        dataSource = source;
    }

    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
    {
        var view = (NSTableCellView) tableView.MakeView(tableColumn.Identifier, this);

        if (!tableColumn.Identifier.Equals("Engine")) {
            view.TextField.Font = FontUtil.MonoNumberFont;
        }

        // The same row indexes resultList and standingNumberList; the controller fills both
        // together, one entry per engine after sorting.
        var result = dataSource.resultList[(int) row];

        switch (tableColumn.Identifier) {
        case "Number":
            view.TextField.StringValue = dataSource.standingNumberList[(int) row];
            break;
        case "Engine":
            view.TextField.StringValue = result.Engine.NameWithSuffix;
            break;
        case "Points":
            // Points are half-points here as well: 5 becomes "2.5".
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
                // Truncated toward zero, e.g. 5 points in 4 games gives 62.5, shown as 62; with no
                // games the cell stays blank.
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
