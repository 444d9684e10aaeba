/*
 * Supplies the row count for the gauntlet table: one row while the controller has a gauntlet
 * engine, otherwise none, so the table stays empty.
 */
using AppKit;

namespace ShogidokoroApple
{

public class GauntletResultTableViewDataSource : NSTableViewDataSource
{

    private TournamentResultViewController tournamentResultViewController;

    public GauntletResultTableViewDataSource(TournamentResultViewController viewController) : base ()
    {
        tournamentResultViewController = viewController;
    }

    public override nint GetRowCount(NSTableView tableView)
    {
        return (tournamentResultViewController.IsGauntlet()) ? 1 : 0;
    }
}

}
