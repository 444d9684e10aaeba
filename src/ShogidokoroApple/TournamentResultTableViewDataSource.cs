/*
 * Gives the result table one row per game of the pair selected in both the round and pair tables,
 * or no rows when either selection is missing.
 */
using AppKit;

namespace ShogidokoroApple
{

public class TournamentResultTableViewDataSource : NSTableViewDataSource
{

    private TournamentResultViewController tournamentResultViewController;

    public TournamentResultTableViewDataSource(TournamentResultViewController controller) : base ()
    {
        tournamentResultViewController = controller;
    }

    public override nint GetRowCount(NSTableView tableView)
    {
        var pair = tournamentResultViewController.GetCurrentPair();

        return (pair != null) ? pair.GameResultList.Count : 0;
    }
}

}
