/*
 * Gives the standing table one row per engine tally in the list shared with the controller; the
 * standing delegate reads both public lists directly.
 */
using System.Collections.Generic;
using AppKit;

namespace ShogidokoroApple
{

public class TournamentStandingTableViewDataSource : NSTableViewDataSource
{

    public List<TournamentResult> resultList = new List<TournamentResult>();
    public List<string> standingNumberList = new List<string>();

    public TournamentStandingTableViewDataSource(List<TournamentResult> results, List<string> numbers) : base()
    {
        resultList = results;
        standingNumberList = numbers;
    }

    public override nint GetRowCount(NSTableView tableView)
    {
        return resultList.Count;
    }
}

}
