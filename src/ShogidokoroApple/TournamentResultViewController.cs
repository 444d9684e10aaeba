/*
 * Shows a tournament's results in several tables: a round list, a pair list, the game results of
 * the chosen pair, an overall standing table and, in gauntlet mode, a one-row table for the
 * gauntlet engine. SetTournament takes the engines and rounds. The standings are then rebuilt from
 * SeriesInfo totals up to a given round and pair, while the round and pair selections decide what
 * the result table shows. Game results and series updates go to the first pair in Playing mode,
 * and opening a result passes its kifu and score strings to the main view controller.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ShogidokoroApple.Properties;

namespace ShogidokoroApple
{

[Register("TournamentResultViewController")]
public class TournamentResultViewController : NSViewController, INSSplitViewDelegate
{

    private MainViewController mainViewController;
    private Engine gauntletEngine;
    private TournamentResult gauntletResult;

    /// <summary>
    /// ViewWillAppear and ViewDidLayout each do their one-time setup only on their first call.
    /// </summary>
    private bool firstAppear = true;
    private bool firstLayout = true;
    /// <summary>
    /// For each table, the width its columns don't use, measured on the first layout so later
    /// layouts can give the spare width to one column.
    /// </summary>
    private int pairMargin;
    private int resultMargin;
    private int stangingMargin;

    private List<Engine> participantEngineList = new List<Engine>();
    private List<List<TournamentPair>> roundList = new List<List<TournamentPair>>();
    /// <summary>
    /// resultList, roundNumberList and standingNumberList are cleared and refilled in place, never
    /// replaced, because the data sources created in ViewWillAppear hold these same list objects.
    /// </summary>
    private List<TournamentResult> resultList = new List<TournamentResult>();

    private List<string> roundNumberList = new List<string>();
    private List<string> standingNumberList = new List<string>();

    [Outlet]
    private NSScrollView gauntletScrollView { get; set; }

    [Outlet]
    private NSTableView gauntletTableView { get; set; }

    [Outlet]
    private NSView lowerView { get; set; }

    [Outlet]
    private NSButton openButton { get; set; }

    [Outlet]
    private NSSplitView pairResultSplitView { get; set; }

    [Outlet]
    private NSTableView pairTableView { get; set; }

    [Outlet]
    private NSTableView resultTableView { get; set; }

    [Outlet]
    private NSTableView roundTableView { get; set; }

    [Outlet]
    private NSScrollView standingScrollView { get; set; }

    [Outlet]
    private NSTableView standingTableView { get; set; }

    public TournamentResultViewController(IntPtr handle) : base (handle)
    {
    }

    public void Init(MainViewController viewController)
    {
        mainViewController = viewController;
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        if (!firstAppear) {
            return;
        }
        firstAppear = false;

        // The round and standing delegates get their data source objects so they can read its
        // lists.
        var roundTableViewDataSource = new RoundTableViewDataSource(roundNumberList);
        roundTableView.DataSource = roundTableViewDataSource;
        roundTableView.Delegate = new RoundTableViewDelegate(roundTableViewDataSource, null, this);
        pairTableView.DataSource = new PairTableViewDataSource(roundList, null, this);
        pairTableView.Delegate = new PairTableViewDelegate(null, this);
        resultTableView.DataSource = new TournamentResultTableViewDataSource(this);
        resultTableView.Delegate = new TournamentResultTableViewDelegate(this);
        gauntletTableView.DataSource = new GauntletResultTableViewDataSource(this);
        gauntletTableView.Delegate = new GauntletStandingTableViewDelegate(this);

        var standingTableViewDataSource = new TournamentStandingTableViewDataSource(resultList, standingNumberList);
        standingTableView.DataSource = standingTableViewDataSource;
        standingTableView.Delegate = new TournamentStandingTableViewDelegate(standingTableViewDataSource);

        // A double-click on a result goes through the same path as the open button.
        resultTableView.DoubleClick += ResultTableView_DoubleClick;
        pairResultSplitView.Delegate = this;
    }

    public override void ViewDidLayout()
    {
        // 列幅を調整する

        base.ViewDidLayout();

        var pairColumns = pairTableView.TableColumns();
        var resultColumns = resultTableView.TableColumns();
        var gauntletColumns = gauntletTableView.TableColumns();
        var standingColumns = standingTableView.TableColumns();

        if (firstLayout) {
            firstLayout = false;

            // 初回にテーブルの余白をストアしておく
            var w = 0;
            for (var i = 0; i < pairColumns.Length; i++) {
                w += (int) pairColumns[i].Width;
            }
            // Margin is the view width minus the summed column widths, e.g. a 600-wide view with
            // columns totalling 560 gives 40.
            pairMargin = (int) View.Frame.Width - w;
            w = 0;
            for (var i = 0; i < resultColumns.Length; i++) {
                w += (int) resultColumns[i].Width;
            }
            resultMargin = (int) View.Frame.Width - w;
            w = 0;
            for (var i = 0; i < standingColumns.Length; i++) {
                w += (int) standingColumns[i].Width;
            }
            stangingMargin = (int) View.Frame.Width - w;
        } else {
            // 対局一覧
            var width = (int) View.Frame.Width - ((int) pairColumns[1].Width + pairMargin);
            pairColumns[0].Width = (nfloat) (width / 2);
            pairColumns[2].Width = width - pairColumns[0].Width;

            // 対局結果
            width = (int) resultColumns[0].Width + (int) resultColumns[2].Width;
            resultColumns[1].Width = (nfloat) ((int) View.Frame.Width - (width + resultMargin));

            // ガントレット戦成績
            width = (int) gauntletColumns[0].Width + (int) gauntletColumns[2].Width + (int) gauntletColumns[3].Width + (int) gauntletColumns[4].Width;
            // The gauntlet table reuses the standing table's margin; its own margin is never
            // measured.
            gauntletColumns[1].Width = (nfloat) ((int) View.Frame.Width - (width + stangingMargin));

            // 総合成績
            width = (int) standingColumns[0].Width + (int) standingColumns[2].Width + (int) standingColumns[3].Width + (int) standingColumns[4].Width;
            standingColumns[1].Width = (nfloat) ((int) View.Frame.Width - (width + stangingMargin));
        }
    }

    [Export("splitView:shouldAdjustSizeOfSubview:")]
    public bool ShouldAdjustSize(NSSplitView splitView, NSView view)
    {
        // 対局結果部分がリサイズされるように
        return (view == lowerView);
    }

    //--------------------------------------------------

    public List<TournamentPair> GetCurrentPairList()
    {
        // Null when no round is selected (SelectedRow -1) or the selection lies beyond the current
        // rounds.
        if (roundTableView.SelectedRow >= 0 && roundTableView.SelectedRow < roundList.Count) {
            return roundList[(int) roundTableView.SelectedRow];
        }

        return null;
    }

    public TournamentPair GetCurrentPair()
    {
        // Both the round and pair selections must be in range; otherwise null, which the result
        // table treats as having no rows.
        if (roundTableView.SelectedRow >= 0 && roundTableView.SelectedRow < roundList.Count &&
            pairTableView.SelectedRow >= 0 && pairTableView.SelectedRow < roundList[(int) roundTableView.SelectedRow].Count) {
            return roundList[(int) roundTableView.SelectedRow][(int) pairTableView.SelectedRow];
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

    public void SetTournament(List<Engine> pList, List<List<TournamentPair>> rList, Engine gEngine)
    {
        participantEngineList = pList;
        roundList = rList;
        gauntletEngine = gEngine;

        // A shared bottom edge means the standing table is currently stretched. Each branch runs
        // only when the layout has to change.
        if (gauntletEngine == null && standingScrollView.Frame.Bottom != gauntletScrollView.Frame.Bottom) {
            // ガントレット戦成績を隠す
            gauntletScrollView.Hidden = true;
            // 総合成績を拡張する
            CGSize size = new CGSize(standingScrollView.Frame.Width, gauntletScrollView.Frame.Bottom - standingScrollView.Frame.Top);
            standingScrollView.SetFrameSize(size);
        } else if (gauntletEngine != null && standingScrollView.Frame.Bottom == gauntletScrollView.Frame.Bottom) {
            // ガントレット戦成績を表示する
            gauntletScrollView.Hidden = false;
            // 総合成績を縮小する
            CGSize size = new CGSize(standingScrollView.Frame.Width, gauntletScrollView.Frame.Top - 8 - standingScrollView.Frame.Top);
            // The new height runs from the standing table's Top to 8 short of the gauntlet table's
            // Top.
            standingScrollView.SetFrameSize(size);
        }

        roundNumberList.Clear();
        for (var round = 0; round < roundList.Count; round++) {
            // 1行目は"1回戦"，2行目は"2回戦"にする
            var s = string.Format(Resources.Round, round + 1);
            roundNumberList.Add(s);
        }

        roundTableView.ReloadData();
        // Standings start with only the first pair of the first round counted, and the first round
        // and pair are selected.
        UpdateStandingView(0, 0);
        UpdatePairListView(0, 0);
    }

    //--------------------------------------------------

    public TournamentPair FindTournamentPair(TournamentPairMode mode)
    {
        // 終端まで検索する

        foreach (var pairList in roundList) {
            // Scans rounds in order and returns the first pair with the given mode, or null when
            // none matches.
            foreach (var pair in pairList) {
                if (pair.Mode == mode) {
                    return pair;
                }
            }
        }

        return null;
    }

    public void AddGameResult(GameResult gameResult)
    {
        // Requires a pair in Playing mode; without one, FindTournamentPair returns null and this
        // call throws.
        FindTournamentPair(TournamentPairMode.Playing).AddGameResult(gameResult);
    }

    public void UpdateSeriesInfo(SeriesInfo seriesInfo)
    {
        var pair = FindTournamentPair(TournamentPairMode.Playing);

        pair.SetSeriesInfo(seriesInfo);

        // The standings are recounted up to the playing pair, and the selection moves to it.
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
        // If the round is already selected, RoundSelectionDidChange is called directly so the pair
        // and result tables still reload.
        if (roundTableView.SelectedRow == round) {
            RoundSelectionDidChange();
        } else {
            roundTableView.SelectRow(round, false);
        }

        pairTableView.SelectRow(index, false);
    }

    // 総合成績を作りなおす
    private void UpdateStandingView(int round, int index)
    {
        // Rebuilds every tally from scratch, so repeated calls never count a series twice.
        resultList.Clear();
        standingNumberList.Clear();
        gauntletResult = null;

        if (gauntletEngine != null) {
            gauntletResult = new TournamentResult(gauntletEngine);
        }
        foreach (var engine in participantEngineList) {
            var result = new TournamentResult(engine);
            resultList.Add(result);
        }

        // 終了している組み合わせおよび進行中の組み合わせを集計する
        for (var r = 0; r <= round; r++) {
            // ガントレット戦では各回戦の先頭の組み合わせのみ
            var lastPair = (gauntletEngine == null) ? ((r < round) ? participantEngineList.Count / 2 - 1 : index) : 0;

            // lastPair is the last pair index counted in round r: all pairs of earlier rounds
            // (engines / 2 pairs), pairs up to index in the current round, and only pair 0 in a
            // gauntlet. For example, with 6 engines, round 2 and index 1, pairs 0..2 of rounds 0
            // and 1 and pairs 0..1 of round 2 are counted.
            var pairList = roundList[r];
            for (var k = 0; k <= lastPair; k++) {
                var pair = pairList[k];
                AddResultToEngine(pair.Engine1, pair.SeriesInfo, true);
                AddResultToEngine(pair.Engine2, pair.SeriesInfo, false);
                if (gauntletEngine != null) {
                    // The gauntlet engine counts as the first side when it matches Engine1 by Path
                    // and Suffix, and as the second side otherwise.
                    var sente = gauntletEngine.Path.Equals(pair.Engine1.Path) && gauntletEngine.Suffix.Equals(pair.Engine1.Suffix);
                    AddResultToGauntletEngine(pair.SeriesInfo, sente);
                }
            }
        }

        // Sorting uses TournamentResult.CompareTo, so the best totals come first and engines
        // without games come last.
        resultList.Sort();

        TournamentResult lastResult = null;
        var standNo = 1;
        for (var i = 0; i < resultList.Count; i++) {
            var result = resultList[i];
            // Equal points and games share a rank, and the next rank skips ahead, e.g. points 10,
            // 8, 8, 6 give 1, 2, 2, 4; engines without games get a blank number.
            if (lastResult == null || result.Points != lastResult.Points || result.Games != lastResult.Games) {
                standNo = i + 1;
            }
            standingNumberList.Add((result.Games != 0) ? standNo.ToString() : "");
            lastResult = result;
        }

        gauntletTableView.ReloadData();
        standingTableView.ReloadData();
    }

    private void AddResultToEngine(Engine engine, SeriesInfo seriesInfo, bool isSente)
    {
        foreach (var result in resultList) {
            // Engines are matched by Path and Suffix. Only the first match is credited, and an
            // engine missing from resultList is ignored.
            if (result.Engine.Path.Equals(engine.Path) && result.Engine.Suffix.Equals(engine.Suffix)) {
                if (isSente) {
                    // Wins count 2 and draws 1, e.g. 3 wins and 1 draw add 7, shown as 3.5. Games
                    // adds every won, lost and drawn game of the series.
                    result.Points += seriesInfo.SenteWinCount * 2 + seriesInfo.DrawCount;
                } else {
                    result.Points += seriesInfo.GoteWinCount * 2 + seriesInfo.DrawCount;
                }
                result.Games += seriesInfo.SenteWinCount + seriesInfo.DrawCount + seriesInfo.GoteWinCount;
                break;
            }
        }
    }

    /// <summary>
    /// Same scoring as AddResultToEngine, applied to gauntletResult, which exists only when a
    /// gauntlet engine is set.
    /// </summary>
    private void AddResultToGauntletEngine(SeriesInfo seriesInfo, bool isSente)
    {
        if (isSente) {
            gauntletResult.Points += seriesInfo.SenteWinCount * 2 + seriesInfo.DrawCount;
        } else {
            gauntletResult.Points += seriesInfo.GoteWinCount * 2 + seriesInfo.DrawCount;
        }
        gauntletResult.Games += seriesInfo.SenteWinCount + seriesInfo.DrawCount + seriesInfo.GoteWinCount;
    }

    public void EnableOpenButton(bool enable)
    {
        // The button is enabled only when allowed and exactly one result row is selected.
        openButton.Enabled = enable && resultTableView.SelectedRows.Count == 1;
    }

    public void RoundSelectionDidChange()
    {
        if (roundTableView.SelectedRow == -1) {
            // 選択されていない場合は何もしない
            return;
        }

        // The open button stays disabled until a single result is selected again.
        pairTableView.ReloadData();
        resultTableView.ReloadData();

        openButton.Enabled = false;
    }

    public void PairSelectionDidChange()
    {
        openButton.Enabled = false;
        resultTableView.ReloadData();
    }

    // 棋譜を再生ボタンの活性状態を切り替える
    public void ResultSelectionDidChange()
    {
        // Also requires mainViewController.IsChangeableMode() to be true.
        openButton.Enabled = (resultTableView.SelectedRows.Count == 1 && mainViewController.IsChangeableMode());
    }

    private void ResultTableView_DoubleClick(object sender, EventArgs e)
    {
        // A double-click opens the record only under the same conditions that enable the button.
        if (openButton.Enabled) {
            openButton_Click(null);
        }
    }

    [Action("openButton_Click:")]
    private void openButton_Click(NSObject sender)
    {
        // Does nothing while mainViewController.IsKomaMovingWithMouse() is true.
        if (mainViewController.IsKomaMovingWithMouse()) {
            return;
        }

        // Uses the current selection of all three tables; the button's enabled state ensures
        // exactly one result row is selected.
        var pair = roundList[(int) roundTableView.SelectedRow][(int) pairTableView.SelectedRow];
        var kifuStr = pair.GameResultList[(int) resultTableView.SelectedRow].KifuStr;
        var scoreListStr = pair.GameResultList[(int) resultTableView.SelectedRow].ScoreListStr;

        mainViewController.OpenKifuAndScore(kifuStr, scoreListStr);

        // Makes the main window key and brings it to the front so the opened record is visible.
        mainViewController.View.Window.MakeKeyAndOrderFront(null);
    }
}

}
