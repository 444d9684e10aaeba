/*
 * Backs the engine, round and pair tables. Two TournamentEngineTableViewDataSource objects linked
 * with SetAnotherDataSource exchange engines by drag and drop. A drag puts archived row indexes on
 * the pasteboard under dragDropType. A drop moves the first of those rows between the lists or
 * reorders the non-sorted list, then asks TournamentViewController to set up the tournament again.
 * The round and pair classes serve both the setup and the result controller; whichever reference
 * is non-null decides where pairs are read and where selection changes go.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj
{
    // TournamentEngineTableView

    public class TournamentEngineTableViewDataSource : NSTableViewDataSource
    {
        // Fields

        public List<Engine> engineList;
        TournamentViewController tournamentViewController;
        /// <summary>
        /// The other engine list's data source; a drop between tables takes the engine out of it,
        /// so it must be set before such a drag.
        /// </summary>
        TournamentEngineTableViewDataSource anotherDataSource;

        /// <summary>
        /// Chooses the drop rules: when true, the list is kept sorted and cannot be reordered; when
        /// false, drops insert at the chosen row.
        /// </summary>
        public bool isAvailable;
        /// <summary>
        /// Pasteboard type written by WriteRows and read back by AcceptDrop.
        /// </summary>
        string dragDropType;

        // Constructor

        public TournamentEngineTableViewDataSource(List<Engine> list,
                                                   TournamentViewController viewController,
                                                   bool available, string type)
        {
            engineList = list;
            tournamentViewController = viewController;
            isAvailable = available;
            dragDropType = type;
        }

        // Public Methods

        public void SetAnotherDataSource(TournamentEngineTableViewDataSource source)
        {
            anotherDataSource = source;
        }

        /// <summary>
        /// Called by the receiving data source to take an engine out of this list; the caller
        /// reloads this table.
        /// </summary>
        public Engine RemoveEngineAt(int index)
        {
            var engine = engineList[index];
            engineList.RemoveAt(index);

            return engine;
        }

        // NSTableViewDataSource (Override)

        public override nint GetRowCount(NSTableView tableView)
        {
            return engineList.Count;
        }

        public override bool WriteRows(NSTableView tableView, NSIndexSet rowIndexes, NSPasteboard pboard)
        {
            NSError error = null;
            // Only row indexes go on the pasteboard; the drop resolves them against the matching
            // engine list.
            var data = NSKeyedArchiver.ArchivedDataWithRootObject(rowIndexes,
                                                                  false, out error);
            if (error != null)
            {
                return false;
            }

            pboard.DeclareTypes(new string[] {dragDropType}, this);
            pboard.SetDataForType(data, dragDropType);
            return true;
        }

        public override NSDragOperation ValidateDrop(NSTableView tableView,
                                                     NSDraggingInfo info,
                                                     nint row,
                                                     NSTableViewDropOperation dropOperation)
        {
            var srcTableView = info.DraggingSource as NSTableView;
            // Refuses drops onto a row rather than between rows, drags not from a table view, and
            // reordering within the sorted list.
            if (dropOperation == NSTableViewDropOperation.On ||
                srcTableView == null ||
                (isAvailable && tableView == srcTableView))
            {
                return NSDragOperation.None;
            }

            tableView.SetDropRowDropOperation(row, dropOperation);
            return NSDragOperation.Move;
        }

        public override bool AcceptDrop(NSTableView tableView,
                                        NSDraggingInfo info,
                                        nint row,
                                        NSTableViewDropOperation dropOperation)
        {
            // A drag without this type, or one whose data cannot be unarchived, is refused.
            var data = info.DraggingPasteboard.GetDataForType(dragDropType);
            if (data == null)
            {
                return false;
            }

            NSError error = null;
            var indexSet = NSKeyedUnarchiver.GetUnarchivedObject(typeof(NSIndexSet), data, out error) as NSIndexSet;
            if (error != null)
            {
                return false;
            }

            bool acceptDrop = false;
            var srcTableView = info.DraggingSource as NSTableView;
            // Only the first dragged row moves, even if several were dragged.
            int index = (int)indexSet.FirstIndex;
            if (isAvailable == false)
            {
                if (tableView == srcTableView)
                {
                    // A drop at the row's own position or just below it leaves the order
                    // unchanged.
                    if (row != index && row != index + 1)
                    {
                        var engine = engineList[index];
                        engineList.RemoveAt(index);

                        if (row < index)
                        {
                            engineList.Insert((int)row, engine);
                        }
                        else
                        {
                            // Removing the engine first shifts later rows up by one, so a drop
                            // below its old place inserts one earlier. Example: index 1 dropped at
                            // row 4 lands at position 3, while index 2 dropped at row 0 lands at
                            // 0.
                            engineList.Insert((int)row - 1, engine);
                        }

                        tableView.ReloadData();
                        tournamentViewController.EngineSelectionDidChange(false);

                        acceptDrop = true;
                    }
                }
                else
                {
                    // Assumes the drag came from the table backed by anotherDataSource.
                    var engine = anotherDataSource.RemoveEngineAt(index);
                    engineList.Insert((int)row, engine);

                    tableView.ReloadData();
                    srcTableView.ReloadData();
                    tournamentViewController.EngineSelectionDidChange(false);
                    // Both lists changed, so selection handling runs for each side.
                    tournamentViewController.EngineSelectionDidChange(true);

                    acceptDrop = true;
                }
            }
            else if (tableView != srcTableView)
            {
                var engine = anotherDataSource.RemoveEngineAt(index);
                engineList.Add(engine);
                // The sorted list ignores the drop row and re-sorts using Engine's own comparison.
                engineList.Sort();

                tableView.ReloadData();
                srcTableView.ReloadData();
                tournamentViewController.EngineSelectionDidChange(true);
                tournamentViewController.EngineSelectionDidChange(false);

                acceptDrop = true;
            }

            if (acceptDrop)
            {
                // Any accepted move has the controller set up the tournament again from the
                // updated lists.
                tournamentViewController.SetupTournament();
            }
            return acceptDrop;
        }
    }

    public class TournamentEngineTableViewDelegate : NSTableViewDelegate
    {
        TournamentEngineTableViewDataSource dataSource;
        TournamentViewController tournamentViewController;

        public TournamentEngineTableViewDelegate(TournamentEngineTableViewDataSource source,
                                                 TournamentViewController controller)
        {
            dataSource = source;
            tournamentViewController = controller;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var cell = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
            switch (tableColumn.Identifier)
            {
                case "EngineName":
                    // Rows show the engine name with its suffix.
                    cell.TextField.StringValue = dataSource.engineList[(int)row].NameWithSuffix;
                    return cell;
                default:
                    return null;
            }
        }

        public override void SelectionDidChange(NSNotification notification)
        {
            // Reports which list changed through its isAvailable flag.
            tournamentViewController.EngineSelectionDidChange(dataSource.isAvailable);
        }
    }

    // RoundTableView

    public class RoundTableViewDataSource : NSTableViewDataSource
    {
        // Fields

        public List<string> roundNumberList;

        // Constructor

        public RoundTableViewDataSource(List<string> list)
        {
            // Keeps the caller's list, so refilling it in place and reloading updates the table.
            roundNumberList = list;
        }

        // NSTableViewDataSource (Override)

        public override nint GetRowCount(NSTableView tableView)
        {
            return roundNumberList.Count;
        }
    }

    public class RoundTableViewDelegate : NSTableViewDelegate
    {
        RoundTableViewDataSource dataSource;
        TournamentViewController tournamentViewController;
        TournamentResultViewController tournamentResultViewController;

        public RoundTableViewDelegate(RoundTableViewDataSource source, TournamentViewController controller1, TournamentResultViewController controller2)
        {
            dataSource = source;
            tournamentViewController = controller1;
            tournamentResultViewController = controller2;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var cell = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
            switch (tableColumn.Identifier)
            {
                case "Round":
                    cell.TextField.StringValue = dataSource.roundNumberList[(int)row];
                    return cell;
                default:
                    return null;
            }
        }

        public override void SelectionDidChange(NSNotification notification)
        {
            // Whichever controller is set gets notified; the null one is skipped.
            tournamentViewController?.RoundSelectionDidChange();
            tournamentResultViewController?.RoundSelectionDidChange();
        }
    }

    // PairTableView

    public class PairTableViewDataSource : NSTableViewDataSource
    {
        // Fields

        public List<List<TournamentPair>> roundList;
        TournamentViewController tournamentViewController;
        TournamentResultViewController tournamentResultViewController;

        // Constructor

        public PairTableViewDataSource(List<List<TournamentPair>> list, TournamentViewController controller1, TournamentResultViewController controller2)
        {
            roundList = list;
            tournamentViewController = controller1;
            tournamentResultViewController = controller2;
        }

        // NSTableViewDataSource (Override)

        public override nint GetRowCount(NSTableView tableView)
        {
            // The setup controller takes precedence, otherwise the result controller supplies the
            // selected round's pairs; null means no round is selected and gives zero rows.
            var pairList = (tournamentViewController != null) ? tournamentViewController.GetCurrentPairList()
                                                              : tournamentResultViewController.GetCurrentPairList();
            return (pairList != null) ? pairList.Count : 0;
        }
    }

    public class PairTableViewDelegate : NSTableViewDelegate
    {
        TournamentViewController tournamentViewController;
        TournamentResultViewController tournamentResultViewController;

        public PairTableViewDelegate(TournamentViewController controller1, TournamentResultViewController controller2)
        {
            tournamentViewController = controller1;
            tournamentResultViewController = controller2;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var cell = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
            // Same source as GetRowCount, so row indexes match.
            var pairList = (tournamentViewController != null) ? tournamentViewController.GetCurrentPairList()
                                                              : tournamentResultViewController.GetCurrentPairList();
            switch (tableColumn.Identifier)
            {
                case "Engine1":
                    cell.TextField.StringValue = pairList[(int)row].Engine1.NameWithSuffix;
                    return cell;
                case "Engine2":
                    cell.TextField.StringValue = pairList[(int)row].Engine2.NameWithSuffix;
                    return cell;
                case "Score":
                    var info = pairList[(int)row].SeriesInfo;
                    // Shows sente wins, draws, then gote wins, for example 3-1-2.
                    cell.TextField.StringValue = $"{info.SenteWinCount}-{info.DrawCount}-{info.GoteWinCount}";
                    cell.TextField.Font = FontUtil.MonoNumberFont;
                    return cell;
                default:
                    return null;
            }
        }

        public override void SelectionDidChange(NSNotification notification)
        {
            // Only the result controller reacts to a pair selection change.
            tournamentResultViewController?.PairSelectionDidChange();
        }
    }
}
