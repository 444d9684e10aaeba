/*
 * Builds result-table cells for the games of the currently selected pair: date and time, the
 * winner text or a draw or interruption label, and the move count, with every column but Result in
 * FontUtil.MonoNumberFont. Selection changes go back to the controller, which updates the open
 * button.
 */
using AppKit;
using Foundation;
using ShogidokoroApple.Properties;

namespace ShogidokoroApple
{

public class TournamentResultTableViewDelegate : NSTableViewDelegate
{

    private TournamentResultViewController tournamentResultViewController;

    public TournamentResultTableViewDelegate(TournamentResultViewController controller) : base ()
    {
        tournamentResultViewController = controller;
    }

    public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
    {
        var view = (NSTableCellView) tableView.MakeView(tableColumn.Identifier, this);

        // Relies on the data source reporting zero rows when no pair is selected, because
        // GetCurrentPair then returns null.
        var gameResult = tournamentResultViewController.GetCurrentPair().GameResultList[(int) row];

        if (!tableColumn.Identifier.Equals("Result")) {
            view.TextField.Font = FontUtil.MonoNumberFont;
        }

        switch (tableColumn.Identifier) {
        case "Date":
            view.TextField.StringValue = gameResult.Date.ToString("yyyy/MM/dd HH:mm:ss");
            break;
        case "Result":
            string winner = "";
            // The engine of the winning side is passed so the text refers to that engine. Any
            // other status leaves the cell empty.
            if (gameResult.Status == EndStatus.WinSente) {
                winner = KomaochiUtil.GetGameResultWinString(false, gameResult.Status, gameResult.Sente);
            } else if (gameResult.Status == EndStatus.WinGote) {
                winner = KomaochiUtil.GetGameResultWinString(false, gameResult.Status, gameResult.Gote);
            } else if (gameResult.Status == EndStatus.Draw) {
                winner = Resources.EndStatusDraw;
            } else if (gameResult.Status == EndStatus.Interrupt) {
                winner = Resources.EndStatusInterrupt;
            }
            view.TextField.StringValue = winner;
            break;
        case "Moves":
            view.TextField.StringValue = gameResult.Tesu.ToString();
            break;
        default:
            view = null;
            break;
        }

        return view;
    }

    public override void SelectionDidChange(Foundation.NSNotification notification)
    {
        tournamentResultViewController.ResultSelectionDidChange();
    }
}

}
