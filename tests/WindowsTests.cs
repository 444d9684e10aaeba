/*
 * Unit tests that build windows and data types directly, without a MainForm. They cover the
 * evaluation graph's score text and undo, the limit and order of the game result list, and the
 * sorting of tournament standings. Each test checks one visible result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    public class WindowsTests
    {
        // 棋譜解析のグラフは評価値のない手を"-0"で保存し、メインのグラフは0のまま
        [Fact]
        public void AnalysisGraphWritesUnsetScoreAsMinusZero()
        {
            Te te = new Te();
            GraphControl analysisGraph = new GraphControl(null, false);
            GraphControl mainGraph = new GraphControl(null, true);
            foreach (GraphControl graph in new[] { analysisGraph, mainGraph })
            {
                // The middle call passes false with a score of 0, the case in which the two graphs
                // must write different text.
                graph.AddScore(120, true, te);
                graph.AddScore(0, false, te);
                graph.AddScore(-35, true, te);
            }

            Assert.Equal("120,-0,-35", analysisGraph.GetScoreListStr());
            Assert.Equal("120,0,-35", mainGraph.GetScoreListStr());
        }

        // 待ったでは人とエンジンの2手分の評価値を消す
        [Fact]
        public void UndoScoreRemovesTwoMoves()
        {
            Te te = new Te();
            GraphControl graph = new GraphControl(null, true);
            graph.Init(16);
            graph.AddScore(10, te);
            graph.AddScore(20, te);
            graph.AddScore(30, te);

            // Undo removes 30 and 20 and leaves 10.
            graph.UndoScore();

            Assert.Equal("10", graph.GetScoreListStr());
        }

        // 対局結果一覧は上限件数まで、新しいものを表示する
        [Fact]
        public void GameResultFormShowsNewestUpToLimit()
        {
            ViewPref viewPref = new ViewPref();
            viewPref.GameResultLimitCount = 2;
            List<GameResult> list = new List<GameResult>();
            for (int i = 0; i < 3; i++)
            {
                // Tesu 100+i tells which game a row holds; a larger i also has a later Date.
                list.Add(new GameResult { Date = new DateTime(2024, 1, 1 + i), Sente = "A", Gote = "B", Tesu = 100 + i, Status = EndStatus.WinSente });
            }

            using (GameResultForm form = new GameResultForm(viewPref))
            {
                form.SetupForm(list);
                DataGridView grid = (DataGridView)form.Controls.Find("gameResultDataGridView", true)[0];

                // With the limit of 2, the oldest game, Tesu 100, is dropped.
                Assert.Equal(2, grid.Rows.Count);
                // 日時の新しい順
                Assert.Equal(102, ((GameResult)grid.Rows[0].Tag).Tesu);
                Assert.Equal(101, ((GameResult)grid.Rows[1].Tag).Tesu);
            }
        }

        // 順位表: 対局数0は下位、勝ち点の多い順、同点なら対局数の少ない順
        [Fact]
        public void TournamentStandingsOrder()
        {
            // notPlayed keeps the default Points and Games and must sort last.
            TournamentResult notPlayed = new TournamentResult(new Engine("A", "", "", "/a"));
            TournamentResult morePoints = new TournamentResult(new Engine("B", "", "", "/b")) { Points = 4, Games = 4 };
            TournamentResult fewerGames = new TournamentResult(new Engine("C", "", "", "/c")) { Points = 3, Games = 2 };
            TournamentResult moreGames = new TournamentResult(new Engine("D", "", "", "/d")) { Points = 3, Games = 4 };
            List<TournamentResult> list = new List<TournamentResult> { notPlayed, moreGames, fewerGames, morePoints };

            // Sort uses TournamentResult's own comparison.
            list.Sort();

            // B leads with 4 points. C and D tie on 3, and C comes first with 2 games against 4.
            // A, with no games, is last.
            Assert.Equal(new[] { morePoints, fewerGames, moreGames, notPlayed }, list);
        }
    }
}
