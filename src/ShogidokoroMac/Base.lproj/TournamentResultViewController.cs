/*
 * Shows a tournament as linked tables: a selected round fills the pair table, a selected pair
 * fills its game results, and the standings are rebuilt from each pair's series score, plus a
 * gauntlet table when a gauntlet engine is set. SetTournament loads the engines and rounds.
 * UpdateSeriesInfo and AddGameResult feed progress into the pair in Playing mode. The round-label
 * and standing lists are shared by reference with data sources built once in ViewWillAppear, so
 * they are refilled in place. Init must run first, because selecting a result and opening a game
 * both call the main view controller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj
{
    [Register("TournamentResultViewController")]
    public partial class TournamentResultViewController : NSViewController, INSSplitViewDelegate
    {
        // Fields

        MainViewController mainViewController;

        /// <summary>
        /// Engines ranked in the standings; SetTournament replaces this list as a whole.
        /// </summary>
        List<Engine> participantEngineList = new List<Engine>();
        /// <summary>
        /// Pairs per round, indexed [round][pair]; the selected rows of the round and pair tables
        /// index into it. SetTournament replaces it, and the pair data source reads the current
        /// pairs back through GetCurrentPairList.
        /// </summary>
        List<List<TournamentPair>> roundList = new List<List<TournamentPair>>();

        /// <summary>
        /// Non-null only in gauntlet mode. It decides how many pairs per round UpdateStandingView
        /// counts and whether the gauntlet table is shown.
        /// </summary>
        Engine gauntletEngine;
        TournamentResult gauntletResult;
        /// <summary>
        /// Shared with the standing data source; UpdateStandingView clears and refills it, so
        /// assigning a new list here would leave that table reading the old one.
        /// </summary>
        List<TournamentResult> resultList = new List<TournamentResult>();

        /// <summary>
        /// Display labels for the round table, one per round, shared with its data source.
        /// </summary>
        List<string> roundNumberList = new List<string>();
        /// <summary>
        /// Rank text for each entry of resultList, in the same order; empty for engines with no
        /// games counted.
        /// </summary>
        List<string> standingNumberList = new List<string>();

        /// <summary>
        /// Limit the setup in ViewWillAppear and the margin capture in ViewDidLayout to their first
        /// call.
        /// </summary>
        bool firstAppear = true;
        bool firstLayout = true;
        /// <summary>
        /// Width each table's columns leave unused at first layout, kept fixed as the view resizes;
        /// stangingMargin serves both the standing and the gauntlet table.
        /// </summary>
        int pairMargin;
        int resultMargin;
        int stangingMargin;

        // Constructors

        public TournamentResultViewController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Must be called before results can be selected or opened, as those paths use the main
        /// view controller.
        /// </summary>
        public void Init(MainViewController viewController)
        {
            mainViewController = viewController;
        }

        // NSViewController (Override)

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // ViewWillAppear can run more than once; wiring is done once so data sources and the
            // DoubleClick handler are not attached twice.
            if (firstAppear == false)
            {
                return;
            }
            else
            {
                firstAppear = false;
            }

            var roundDataSource = new RoundTableViewDataSource(roundNumberList);
            roundTableView.DataSource = roundDataSource;
            // The shared round and pair classes take the setup controller first; passing null
            // makes them call back into this controller instead.
            roundTableView.Delegate = new RoundTableViewDelegate(roundDataSource, null, this);

            pairTableView.DataSource = new PairTableViewDataSource(roundList, null, this);
            pairTableView.Delegate = new PairTableViewDelegate(null, this);

            resultTableView.DataSource = new TournamentResultTableViewDataSource(this);
            resultTableView.Delegate = new TournamentResultTableViewDelegate(this);

            gauntletTableView.DataSource = new GauntletResultTableViewDataSource(this);
            gauntletTableView.Delegate = new GauntletStandingTableViewDelegate(this);

            // Passes the controller's own lists, which UpdateStandingView refills before reloading
            // the table.
            var standingDataSource = new TournamentStandingTableViewDataSource(resultList, standingNumberList);
            standingTableView.DataSource = standingDataSource;
            standingTableView.Delegate = new TournamentStandingTableViewDelegate(standingDataSource);

            resultTableView.DoubleClick += ResultTableView_DoubleClick;
            // Lets ShouldAdjustSize choose which pane takes up size changes of the split view.
            pairResultSplitView.Delegate = this;
        }

        /// <summary>
        /// On first layout records how much width each table leaves unused; on later layouts the
        /// stretchable columns get whatever the view width leaves after the fixed columns and that
        /// margin.
        /// </summary>
        public override void ViewDidLayout()
        {
            base.ViewDidLayout();

            var pairTableColumnArray = pairTableView.TableColumns();
            var resultTableColumnArray = resultTableView.TableColumns();
            var gauntletTableColumnArray = gauntletTableView.TableColumns();
            var standingTableColumnArray = standingTableView.TableColumns();

            if (firstLayout)
            {
                firstLayout = false;

                int size = 0;
                for (int i = 0; i < pairTableColumnArray.Length; i++)
                {
                    size += (int)pairTableColumnArray[i].Width;
                }
                // Example: a view 600 wide with pair columns 200, 80 and 200 gives pairMargin 120.
                pairMargin = (int)View.Frame.Width - size;

                size = 0;
                for (int i = 0; i < resultTableColumnArray.Length; i++)
                {
                    size += (int)resultTableColumnArray[i].Width;
                }
                resultMargin = (int)View.Frame.Width - size;

                size = 0;
                for (int i = 0; i < standingTableColumnArray.Length; i++)
                {
                    size += (int)standingTableColumnArray[i].Width;
                }
                stangingMargin = (int)View.Frame.Width - size;
            }
            else
            {
                // Column 1 keeps its width and columns 0 and 2 split the rest. Continuing the
                // example at width 801: 801 - (80 + 120) = 601, so column 0 gets 300 and column 2
                // gets 301.
                int width = (int)View.Frame.Width - ((int)pairTableColumnArray[1].Width + pairMargin);
                pairTableColumnArray[0].Width = width / 2;
                pairTableColumnArray[2].Width = width - pairTableColumnArray[0].Width;

                int usedWidth = (int)resultTableColumnArray[0].Width + (int)resultTableColumnArray[2].Width;
                // Only the middle result column stretches; columns 0 and 2 keep their widths.
                resultTableColumnArray[1].Width = (int)View.Frame.Width - (usedWidth + resultMargin);

                usedWidth = (int)gauntletTableColumnArray[0].Width + (int)gauntletTableColumnArray[2].Width +
                            (int)gauntletTableColumnArray[3].Width + (int)gauntletTableColumnArray[4].Width;
                // The gauntlet table has no margin of its own and uses the standing table's; its
                // column 1 stretches.
                gauntletTableColumnArray[1].Width = (int)View.Frame.Width - (usedWidth + stangingMargin);

                usedWidth = (int)standingTableColumnArray[0].Width + (int)standingTableColumnArray[2].Width +
                            (int)standingTableColumnArray[3].Width + (int)standingTableColumnArray[4].Width;
                standingTableColumnArray[1].Width = (int)View.Frame.Width - (usedWidth + stangingMargin);
            }
        }

        // NSSplitViewDelegate (Override)

        [Export("splitView:shouldAdjustSizeOfSubview:")]
        public bool ShouldAdjustSize(NSSplitView splitView, NSView view)
        {
            // Only the lower pane absorbs split-view resizing; every other subview keeps its size.
            return view == lowerView;
        }

        // Public Methods

        public List<TournamentPair> GetCurrentPairList()
        {
            // SelectedRow is -1 with no selection, so this returns null then and the pair data
            // source shows zero rows.
            if (roundTableView.SelectedRow >= 0 &&
                roundTableView.SelectedRow < roundList.Count)
            {
                return roundList[(int)roundTableView.SelectedRow];
            }

            return null;
        }

        public TournamentPair GetCurrentPair()
        {
            // Both selections are checked against the lists, so a pair row left over from a longer
            // round yields null instead of an index error.
            if (roundTableView.SelectedRow >= 0 &&
                roundTableView.SelectedRow < roundList.Count &&
                pairTableView.SelectedRow >= 0 &&
                pairTableView.SelectedRow < roundList[(int)roundTableView.SelectedRow].Count)
            {
                return roundList[(int)roundTableView.SelectedRow][(int)pairTableView.SelectedRow];
            }

            return null;
        }

        public bool IsGauntlet()
        {
            return (gauntletEngine != null);
        }

        public TournamentResult GetGauntletResult()
        {
            return gauntletResult;
        }

        /// <summary>
        /// Loads a new tournament, then counts standings through the first pair of round 0 and
        /// selects that pair.
        /// </summary>
        public void SetTournament(List<Engine> pList, List<List<TournamentPair>> rList, Engine gEngine)
        {
            participantEngineList = pList;
            roundList = rList;

            gauntletEngine = gEngine;
            if (gauntletEngine == null)
            {
                // Unequal bottoms mean the gauntlet table is showing: hide it and extend the
                // standing view to the gauntlet view's Bottom. The edge comparison is the only
                // record of the current layout, so a repeated call changes nothing.
                if (standingScrollView.Frame.Bottom != gauntletScrollView.Frame.Bottom)
                {
                    gauntletScrollView.Hidden = true;
                    var size = new CoreGraphics.CGSize(standingScrollView.Frame.Width, gauntletScrollView.Frame.Bottom - standingScrollView.Frame.Top);
                    standingScrollView.SetFrameSize(size);
                }
            }
            else
            {
                // Equal bottoms mean the standing view fills the space: show the gauntlet table
                // and shorten the standing view to stop 8 points before the gauntlet view's Top.
                if (standingScrollView.Frame.Bottom == gauntletScrollView.Frame.Bottom)
                {
                    gauntletScrollView.Hidden = false;
                    var size = new CoreGraphics.CGSize(standingScrollView.Frame.Width, gauntletScrollView.Frame.Top - 8 - standingScrollView.Frame.Top);
                    standingScrollView.SetFrameSize(size);
                }
            }

            // Refilled, not reassigned, because the round data source holds this same list.
            roundNumberList.Clear();
            for (int i = 0; i < roundList.Count; i++)
            {
                // Round is a resource format string filled with the 1-based round number.
                string str = string.Format(Properties.Resources.Round, i + 1);
                roundNumberList.Add(str);
            }
            roundTableView.ReloadData();

            UpdateStandingView(0, 0);
            UpdatePairListView(0, 0);
        }

        /// <summary>
        /// Returns the first pair with the given mode, searching rounds in order, or null if there
        /// is none.
        /// </summary>
        public TournamentPair FindTournamentPair(TournamentPairMode mode)
        {
            foreach (var pairList in roundList)
            {
                foreach (var pair in pairList)
                {
                    if (pair.Mode == mode)
                    {
                        return pair;
                    }
                }
            }

            return null;
        }

        public void AddGameResult(GameResult gameResult)
        {
            // Requires a pair in Playing mode; with none, the call on the null result throws.
            FindTournamentPair(TournamentPairMode.Playing).AddGameResult(gameResult);
        }

        public void UpdateSeriesInfo(SeriesInfo seriesInfo)
        {
            var pair = FindTournamentPair(TournamentPairMode.Playing);
            pair.SetSeriesInfo(seriesInfo);

            // Standings then count every pair up to and including the one just updated.
            UpdateStandingView(pair.Round, pair.Index);
            UpdatePairListView(pair.Round, pair.Index);
        }

        public void UpdatePairListView()
        {
            var pair = FindTournamentPair(TournamentPairMode.Playing);
            UpdatePairListView(pair.Round, pair.Index);
        }

        public void UpdatePairListView(int round, int index)
        {
            // Selecting the already selected round changes nothing, so the reload is triggered
            // directly; otherwise the round delegate's SelectionDidChange does it.
            if (roundTableView.SelectedRow == round)
            {
                RoundSelectionDidChange();
            }
            else
            {
                roundTableView.SelectRow(round, false);
            }
            pairTableView.SelectRow(index, false);
        }

        /// <summary>
        /// Recomputes the standings from zero, counting only the pairs up to (round, index); later
        /// pairs are ignored even if they hold results.
        /// </summary>
        void UpdateStandingView(int round, int index)
        {
            // Cleared in place because the standing data source holds these lists.
            resultList.Clear();
            standingNumberList.Clear();

            gauntletResult = null;
            if (gauntletEngine != null)
            {
                gauntletResult = new TournamentResult(gauntletEngine);
            }

            foreach (var engine in participantEngineList)
            {
                var result = new TournamentResult(engine);
                resultList.Add(result);
            }

            for (int round1 = 0; round1 <= round; round1++)
            {
                int index1 = 0;
                if (gauntletEngine == null)
                {
                    // Without a gauntlet engine, earlier rounds count every pair (participants / 2
                    // of them) and the target round counts pairs 0 to index. Example: with 6
                    // engines, round 2 and index 1, pairs 0 to 2 of rounds 0 and 1 count, plus
                    // pairs 0 and 1 of round 2. With a gauntlet engine index1 stays 0, so only
                    // pair 0 of each round counts.
                    index1 = (round1 < round) ? participantEngineList.Count / 2 - 1 : index;
                }

                var pairList = roundList[round1];
                for (int index2 = 0; index2 <= index1; index2++)
                {
                    var pair = pairList[index2];
                    AddResultToEngine(pair.Engine1, pair.SeriesInfo, true);
                    AddResultToEngine(pair.Engine2, pair.SeriesInfo, false);

                    if (gauntletEngine != null)
                    {
                        // Engines match on Path and Suffix together; the gauntlet engine is sente
                        // when it is Engine1.
                        bool isSente = (gauntletEngine.Path.Equals(pair.Engine1.Path) &&
                                        gauntletEngine.Suffix.Equals(pair.Engine1.Suffix));
                        AddResultToGauntletEngine(pair.SeriesInfo, isSente);
                    }
                }
            }
            // The order comes from TournamentResult's own comparison.
            resultList.Sort();

            TournamentResult prevResult = null;
            int rank = 1;
            for (int i = 0; i < resultList.Count; i++)
            {
                var result = resultList[i];
                // A new rank starts only when points or games differ from the previous entry, so
                // neighbours that tie on both share a rank. With equal games, points 10, 8, 8, 6
                // rank 1, 2, 2, 4.
                if (prevResult == null || result.Points != prevResult.Points || result.Games != prevResult.Games)
                {
                    rank = i + 1;
                }
                standingNumberList.Add((result.Games != 0) ? rank.ToString() : "");
                prevResult = result;
            }

            gauntletTableView.ReloadData();
            standingTableView.ReloadData();
        }

        /// <summary>
        /// Credits one side of a series to the matching entry: 2 points per win and 1 per draw, and
        /// games count both sides' wins plus draws. Example: series 3-1-2 (sente wins, draws, gote
        /// wins) gives Engine1 7 points and Engine2 5, each with 6 games. An engine with no entry
        /// in resultList is skipped.
        /// </summary>
        void AddResultToEngine(Engine engine, SeriesInfo seriesInfo, bool isSente)
        {
            foreach (var result in resultList)
            {
                if (result.Engine.Path.Equals(engine.Path) &&
                    result.Engine.Suffix.Equals(engine.Suffix))
                {
                    if (isSente)
                    {
                        result.Points += seriesInfo.SenteWinCount * 2 + seriesInfo.DrawCount;
                    }
                    else
                    {
                        result.Points += seriesInfo.GoteWinCount * 2 + seriesInfo.DrawCount;
                    }
                    result.Games += seriesInfo.SenteWinCount + seriesInfo.DrawCount + seriesInfo.GoteWinCount;
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the same scoring as AddResultToEngine on the gauntlet entry, which
        /// UpdateStandingView creates first.
        /// </summary>
        void AddResultToGauntletEngine(SeriesInfo seriesInfo, bool isSente)
        {
            if (isSente)
            {
                gauntletResult.Points += seriesInfo.SenteWinCount * 2 + seriesInfo.DrawCount;
            }
            else
            {
                gauntletResult.Points += seriesInfo.GoteWinCount * 2 + seriesInfo.DrawCount;
            }
            gauntletResult.Games += seriesInfo.SenteWinCount + seriesInfo.DrawCount + seriesInfo.GoteWinCount;
        }

        public void EnableOpenButton(bool enable)
        {
            // Even when the caller allows it, opening still needs exactly one selected game.
            openButton.Enabled = enable && resultTableView.SelectedRows.Count == 1;
        }

        // Event Handlers

        public void RoundSelectionDidChange()
        {
            // A cleared round selection leaves the tables as they are.
            if (roundTableView.SelectedRow == -1)
            {
                return;
            }

            pairTableView.ReloadData();
            resultTableView.ReloadData();
            // The results shown may now belong to another pair, so opening stays off until a
            // result row is picked again.
            openButton.Enabled = false;
        }

        public void PairSelectionDidChange()
        {
            openButton.Enabled = false;
            resultTableView.ReloadData();
        }

        public void ResultSelectionDidChange()
        {
            // Needs exactly one selected game and the main view in a mode where it can be changed.
            openButton.Enabled = (resultTableView.SelectedRows.Count == 1 &&
                                  mainViewController.IsChangeableMode());
        }

        void ResultTableView_DoubleClick(object sender, EventArgs e)
        {
            // Double-click follows the button's rule, so it does nothing while the button is off.
            if (openButton.Enabled)
            {
                openButton_Click(null);
            }
        }

        partial void openButton_Click(Foundation.NSObject sender)
        {
            // Ignored while a piece is being moved with the mouse.
            if (mainViewController.IsKomaMovingWithMouse())
            {
                return;
            }

            // Assumes the enabled button means a round, a pair and one result row are selected.
            var pair = roundList[(int)roundTableView.SelectedRow][(int)pairTableView.SelectedRow];
            string kifuStr = pair.GameResultList[(int)resultTableView.SelectedRow].KifuStr;
            string scoreStr = pair.GameResultList[(int)resultTableView.SelectedRow].ScoreListStr;
            mainViewController.OpenKifuAndScore(kifuStr, scoreStr);
            // Brings the main window to the front so the loaded game is visible.
            mainViewController.View.Window.MakeKeyAndOrderFront(null);
        }
    }

    // TounamentResultTableView

    public class TournamentResultTableViewDataSource : NSTableViewDataSource
    {
        TournamentResultViewController tournamentResultViewController;

        // Constructor

        public TournamentResultTableViewDataSource(TournamentResultViewController controller)
        {
            tournamentResultViewController = controller;
        }

        // NSTableViewDataSource (Override)

        public override nint GetRowCount(NSTableView tableView)
        {
            // With no selected pair the result table is empty.
            TournamentPair pair = tournamentResultViewController.GetCurrentPair();
            return (pair != null) ? pair.GameResultList.Count : 0;
        }
    }

    public class TournamentResultTableViewDelegate : NSTableViewDelegate
    {
        TournamentResultViewController tournamentResultViewController;

        public TournamentResultTableViewDelegate(TournamentResultViewController controller)
        {
            tournamentResultViewController = controller;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var cell = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
            // Reads the same pair GetRowCount used, so row indexes match its game list.
            var pair = tournamentResultViewController.GetCurrentPair();
            var info = pair.GameResultList[(int)row];
            // Every column but Result uses the monospaced-number font.
            if (tableColumn.Identifier.Equals("Result") == false)
            {
                cell.TextField.Font = FontUtil.MonoNumberFont;
            }

            switch (tableColumn.Identifier)
            {
                case "Date":
                    cell.TextField.StringValue = info.Date.ToString("yyyy/MM/dd HH:mm:ss");
                    return cell;
                case "Result":
                    var resultString = "";
                    // Wins are described with info.Sente or info.Gote. Draws and interruptions use
                    // fixed resource strings, and any other status leaves the cell blank.
                    if (info.Status == EndStatus.WinSente)
                    {
                        resultString = KomaochiUtil.GetGameResultWinString(false, info.Status, info.Sente);
                    }
                    else if (info.Status == EndStatus.WinGote)
                    {
                        resultString = KomaochiUtil.GetGameResultWinString(false, info.Status, info.Gote);
                    }
                    else if (info.Status == EndStatus.Draw)
                    {
                        resultString = Properties.Resources.EndStatusDraw;
                    }
                    else if (info.Status == EndStatus.Interrupt)
                    {
                        resultString = Properties.Resources.EndStatusInterrupt;
                    }
                    cell.TextField.StringValue = resultString;
                    return cell;
                case "Moves":
                    cell.TextField.StringValue = info.Tesu.ToString();
                    return cell;
                // Unknown columns get no view.
                default:
                    return null;
            }
        }

        public override void SelectionDidChange(NSNotification notification)
        {
            // Re-evaluates the open button for the new selection.
            tournamentResultViewController.ResultSelectionDidChange();
        }
    }

    // TournamentStandingTableView

    public class TournamentStandingTableViewDataSource : NSTableViewDataSource
    {
        // Fields

        public List<TournamentResult> resultList = new List<TournamentResult>();
        public List<string> standingNumberList = new List<string>();

        // Constructor

        public TournamentStandingTableViewDataSource(List<TournamentResult> results, List<string> numbers)
        {
            // Keeps the controller's lists themselves, so their in-place refill shows on the next
            // reload.
            resultList = results;
            standingNumberList = numbers;
        }

        // NSTableViewDataSource (Override)

        public override nint GetRowCount(NSTableView tableView)
        {
            return resultList.Count;
        }
    }
}
