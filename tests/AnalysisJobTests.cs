/*
 * Runs analysis, game analysis, consecutive analysis and mate-problem solving end to end through
 * MainForm's toolbar buttons and menu items, using the external engine at FairyStockfish and the
 * built MateStub executable. Private MainForm fields and methods are reached by reflection through
 * Get, Call and InfoList. WaitFor pumps the message loop so engine replies are handled on the test
 * thread. Message boxes and settings dialogs are modal, so CloseMessageBoxes and AnswerDialogs
 * start their timers before the click that opens them. Results are read back from info list views,
 * move lists, saved .kfk files and the report text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Shogidokoro.Properties;
using Xunit;

namespace Shogidokoro.Tests
{
    // 検討、棋譜解析、詰将棋を MainForm のボタンから fairy-stockfish と MateStub で行う
    public class AnalysisJobTests
    {
        /// <summary>
        /// Tests using this start the engine from this absolute path, so it must exist there.
        /// </summary>
        const string FairyStockfish = "/usr/games/fairy-stockfish";

        // 3手目▲６八銀が角をただで取られる悪手
        const string Kif =
            "手合割：平手\r\n" +
            "先手：先手\r\n" +
            "後手：後手\r\n" +
            "手数----指手---------消費時間--\r\n" +
            "   1 ７六歩(77)   ( 0:01/00:00:01)\r\n" +
            "   2 ３四歩(33)   ( 0:01/00:00:01)\r\n" +
            "   3 ６八銀(79)   ( 0:01/00:00:02)\r\n" +
            "   4 ８八角成(22) ( 0:01/00:00:02)\r\n";

        static T Get<T>(MainForm form, string name)
        {
            // Searches both public and nonpublic instance fields. A missing name makes GetField
            // return null, and the call then throws.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        static object Call(MainForm form, string name, params object[] args)
        {
            // Only nonpublic instance methods are found. Exceptions from the method arrive wrapped
            // in TargetInvocationException.
            return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        static ListView InfoList(object control)
        {
            // Reads the private infoListView of any control passed in. It is used for an
            // InfoViewControl and for the game analysis result form.
            return (ListView)control.GetType().GetField("infoListView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        // エンジンの応答を受けながら cond が成り立つまで待つ
        static void WaitFor(Func<bool> cond, int seconds)
        {
            // The test holds the UI thread, so DoEvents is what lets timers and engine output
            // handlers run while waiting. The final Assert re-checks cond so a timeout fails the
            // test.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!cond() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(cond());
        }

        // 出てきたメッセージボックスの文を集めて閉じる
        static Timer CloseMessageBoxes(List<string> messages)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot because closing a form changes Application.OpenForms
                // mid-enumeration.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        // Every box seen is recorded and closed. The timer keeps running until the
                        // caller stops it.
                        messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                }
            };
            timer.Start();
            return timer;
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        // 連続解析・連続詰将棋の設定ダイアログに answer で入力して OK を押す (メッセージボックスは閉じる)
        static Timer AnswerDialogs(string dialogName, Action<Form> answer, List<string> messages)
        {
            // A second Tick handler is added to the message timer. Both run on each tick, the
            // message-box handler first because it was attached first.
            Timer timer = CloseMessageBoxes(messages);
            bool answered = false;
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.GetType().Name == dialogName && f.Visible)
                    {
                        // OK で閉じなかった時は Cancel で閉じる
                        if (!answered)
                        {
                            answered = true;
                            answer(f);
                        }
                        // The first visit fills in the dialog and presses OK. If OK was refused,
                        // its message box has been recorded, so later ticks press Cancel instead.
                        // When no message appears, the OK click closes the dialog.
                        Find<Button>(f, answered && messages.Count > 0 ? "cancelButton" : "okButton").PerformClick();
                    }
                }
            };
            return timer;
        }

        static MainForm OpenKif()
        {
            string path = Path.Combine(Path.GetTempPath(), "analysis-job-test.kif");
            // UTF8Encoding(true) writes a byte order mark. The fixed path is overwritten on each
            // run.
            File.WriteAllText(path, Kif, new UTF8Encoding(true));
            MainForm form = new MainForm();
            form.Show();
            Call(form, "OpenKifuFile", path);
            return form;
        }

        // ビルドで stubs/MateStub/bin/Debug/net48 にできる MateStub.exe (Shogidokoro.slnx のあるフォルダから探す)
        static string MateStubPath([CallerFilePath] string sourcePath = "")
        {
            // Tries the test assembly's folder first, then the compile-time source folder from
            // CallerFilePath, walking up each one to the folder holding Shogidokoro.slnx.
            foreach (string start in new[] { Path.GetDirectoryName(typeof(AnalysisJobTests).Assembly.Location), Path.GetDirectoryName(sourcePath) })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Shogidokoro.slnx")))
                    {
                        string exe = Path.Combine(dir.FullName, "stubs", "MateStub", "bin", "Debug", "net48", "MateStub.exe");
                        // Fails with the expected path when the stub has not been built.
                        Assert.True(File.Exists(exe), exe + " がない (stubs/MateStub をビルドする)");
                        return exe;
                    }
                }
            }
            // Reached only when neither starting folder has an ancestor holding the solution file.
            throw new FileNotFoundException("Shogidokoro.slnx");
        }

        static string TopPv(MainForm form)
        {
            ListView list = InfoList(Get<InfoViewControl[]>(form, "infoViewControl")[0]);
            // Returns column 5 of the first row of the first info view, or "" while no rows exist,
            // so StartsWith stays false and WaitFor keeps polling.
            return list.Items.Count > 0 ? list.Items[0].SubItems[5].Text : "";
        }

        [Fact]
        public void AnalysisShowsJapanesePvAndRestartsOnAnotherMove()
        {
            using (MainForm form = OpenKif())
            {
                // Infinite analysis is set before the button is pressed. Jumping to the last move
                // leaves sente to move after move 4, so the PV should start with ▲.
                form.analyzePref.Engine = new Engine("fs", "", "", FairyStockfish);
                form.analyzePref.IsInfinite = true;
                Get<ToolStripButton>(form, "toolLastMoveButton").PerformClick();

                Get<ToolStripButton>(form, "toolAnalyzeButton").PerformClick();
                Assert.Equal(BoardMode.Analyze, form.BoardMode);
                WaitFor(() => TopPv(form).StartsWith("▲"), 10);

                // 1手戻すと後手番の局面で読み直す
                Get<ToolStripButton>(form, "toolPrevMoveButton").PerformClick();
                WaitFor(() => TopPv(form).StartsWith("△"), 10);

                // The wait for Idling comes before the analyze button is pressed again. That
                // second press is then expected to switch the board back to Normal.
                Get<ToolStripButton>(form, "toolInterruptButton").PerformClick();
                WaitFor(() => Get<AnalyzeInfo>(form, "analyzeInfo").Status == AnalyzeEngineStatus.Idling, 10);

                Get<ToolStripButton>(form, "toolAnalyzeButton").PerformClick();
                Assert.Equal(BoardMode.Normal, form.BoardMode);
                form.Close();
            }
        }

        [Fact]
        public void GameAnalysisFillsResultMarksBlunderAndIsSavedAndReopened()
        {
            string kfk = Path.Combine(Path.GetTempPath(), "analysis-job-test.kfk");
            using (MainForm form = OpenKif())
            {
                form.analyzeGamePref.Engine = new Engine("fs", "", "", FairyStockfish);
                // One second per move from the starting position. The mode returns to Normal when
                // the whole game is done, within 20 seconds.
                form.analyzeGamePref.TimePerMove = 1;
                form.analyzeGamePref.FromStartingPosition = true;

                Get<ToolStripButton>(form, "toolAnalyzeGameButton").PerformClick();
                WaitFor(() => form.BoardMode == BoardMode.Normal, 20);

                ListView result = InfoList(form.analyzeGameResultForm);
                // Five rows are expected: the starting position plus the four moves, with columns
                // 2 and 4 filled for each move.
                Assert.Equal(5, result.Items.Count);
                for (int i = 1; i <= 4; i++)
                {
                    Assert.NotEqual("", result.Items[i].SubItems[2].Text);
                    Assert.NotEqual("", result.Items[i].SubItems[4].Text);
                }
                // Row 3 is move 3, ▲６八銀, which must carry the blunder annotation.
                Assert.Equal(Resources.AnnotationBlunder, result.Items[3].SubItems[1].Text);
                // Each row is flattened to its "|"-joined cell texts so the table can be compared
                // after the round trip.
                string[] rows = result.Items.Cast<ListViewItem>().Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();

                // The analysis is saved, the result table is cleared, and the file is reopened.
                // This must restore the four moves and the identical rows.
                Call(form, "SaveGameAnalysis", kfk);
                form.analyzeGameResultForm.ClearAllInfo();
                Call(form, "OpenGameAnalysis", kfk);

                Assert.Equal(4, Get<List<Te>>(form, "moveList").Count);
                Assert.Equal(rows, result.Items.Cast<ListViewItem>().Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());
                form.Close();
            }
        }

        // 連続解析: フォルダの棋譜ごとに解析ファイル (.kfk) ができる
        [Fact]
        public void ConsecutiveAnalysisWritesAnAnalysisFileForEachRecord()
        {
            string dir = Path.Combine(Path.GetTempPath(), "analysis-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The record has four header lines, so Take(6) keeps moves 1 and 2 for a.kif and
            // Take(5) keeps move 1 for b.kif. That is why 3 and 2 rows are expected below, each
            // counting the start position.
            string[] lines = Kif.Split(new[] { "\r\n" }, StringSplitOptions.None);
            File.WriteAllText(Path.Combine(dir, "a.kif"), string.Join("\r\n", lines.Take(6)) + "\r\n", new UTF8Encoding(true));
            File.WriteAllText(Path.Combine(dir, "b.kif"), string.Join("\r\n", lines.Take(5)) + "\r\n", new UTF8Encoding(true));
            var messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                form.Show();
                Engine engine = new Engine("fs", "", "", FairyStockfish);
                // The engine is added to engineList for this run and removed before closing.
                form.engineList.Add(engine);
                form.analyzeGamePref.Engine = engine;
                Timer timer = AnswerDialogs("AnalyzeGameForm", f =>
                {
                    Find<NumericUpDown>(f, "timeUpDown").Value = 1;
                    Find<TextBox>(f, "pathTextBox").Text = dir;
                    Find<CheckBox>(f, "kifCheckBox").Checked = true;
                }, messages);
                // The timer from AnswerDialogs is already running, because this click opens a
                // modal dialog and does not return until it closes.
                Get<ToolStripMenuItem>(form, "consecutiveAnalyzeToolStripMenuItem").PerformClick();
                WaitFor(() => form.BoardMode == BoardMode.Normal, 30);
                timer.Stop();
                form.engineList.Remove(engine);
                form.Close();
            }

            Assert.Empty(messages);
            foreach (var expected in new[] { new { Name = "a.kfk", Rows = 3 }, new { Name = "b.kfk", Rows = 2 } })
            {
                GameAnalysis analysis = new GameAnalysis();
                XMLUtil.LoadGameAnalysisFile(Path.Combine(dir, expected.Name), analysis);
                Assert.Equal(expected.Rows, analysis.InfoList.Count);
                // InfoList[1] is the first move's row, which must have a reading.
                Assert.NotEqual("", analysis.InfoList[1].PvStr);
            }
            Directory.Delete(dir, true);
        }

        // 棋譜と解析の指し手が合わない解析ファイルは読まない
        [Fact]
        public void AnalysisFileWhoseMovesDoNotMatchItsRecordIsRefused()
        {
            string kfk = Path.Combine(Path.GetTempPath(), "analysis-job-mismatch.kfk");
            var infoList = new List<GameAnalysisInfo>
            {
                new GameAnalysisInfo(Resources.StartPosition, "", "", ""),
                new GameAnalysisInfo("   1 ▲７六歩(77)", "50", "", "▲７六歩(77)"),
                new GameAnalysisInfo("   2 △８四歩(83)", "40", "", "△８四歩(83)"),
            };
            // The stored CSA record holds ７六歩 then ３四歩, while the second info row reads △８四歩, so
            // the moves disagree. Loading must refuse the file, leave the open record's 4 moves,
            // and leave the result form without data.
            XMLUtil.SaveGameAnalysisFile(kfk, new GameAnalysis("PI\n+\n+7776FU\n-3334FU\n", "", "fs", "1", "50,-40", infoList));
            var messages = new List<string>();
            using (MainForm form = OpenKif())
            {
                Timer timer = CloseMessageBoxes(messages);
                Call(form, "OpenGameAnalysis", kfk);
                WaitFor(() => messages.Count > 0, 5);
                timer.Stop();

                Assert.Equal(new[] { Resources.InvalidAnalysisData }, messages);
                Assert.Equal(4, Get<List<Te>>(form, "moveList").Count);
                Assert.False(form.analyzeGameResultForm.HasData());
                form.Close();
            }
        }

        // 局面を CSA の文字列にして貼り付け、詰将棋ボタンで解く
        static string SolveProblem(string sfen, bool isInfinite, List<string> messages, out List<string> moves)
        {
            Kyokumen problem = new Kyokumen();
            Assert.True(problem.ParseSFEN(sfen));
            using (MainForm form = new MainForm())
            {
                form.Show();
                // The SFEN position becomes a Kifu, then a CSA board string, which is opened as if
                // pasted.
                form.OpenKifuString(new Kifu(problem, "", "").MakeBoardCSAString());
                form.problemPref.Engine = new Engine("mate", "", "", MateStubPath());
                form.problemPref.IsInfinite = isInfinite;
                form.problemPref.LimitTime = 3;

                Timer timer = CloseMessageBoxes(messages);
                Get<ToolStripButton>(form, "toolProblemButton").PerformClick();
                // Waits for both Normal mode and a message, since solving ends with a result box.
                WaitFor(() => form.BoardMode == BoardMode.Normal && messages.Count > 0, 20);
                timer.Stop();

                moves = Get<List<Te>>(form, "moveList").Select(te => KifuUtil.MoveToSFENString(te)).ToList();
                form.Close();
                return Get<ProblemInfo>(form, "problemInfo").ResultMessage;
            }
        }

        [Fact]
        public void MateProblemIsSolvedThroughMateStubAndTheAnswerBecomesTheRecord()
        {
            var messages = new List<string>();
            List<string> moves;
            // isInfinite true. The stub's answer is expected to be a three-move mate, R*1i 2a1b
            // G*2b, and that sequence becomes the move list.
            string result = SolveProblem("7gk/9/7P1/9/9/9/9/9/9 b RG 1", true, messages, out moves);

            Assert.StartsWith(string.Format(Resources.MatedProblemInXMoves, 3), result);
            Assert.Equal(new[] { "R*1i", "2a1b", "G*2b" }, moves);
            Assert.Equal(new[] { result }, messages);
        }

        [Fact]
        public void PositionWithoutMateReportsNoMate()
        {
            var messages = new List<string>();
            List<string> moves;
            // A lone king with a gold in hand, under a time limit. The test expects NoMateProblem
            // and an empty move list.
            string result = SolveProblem("8k/9/9/9/9/9/9/9/9 b G 1", false, messages, out moves);

            Assert.StartsWith(Resources.NoMateProblem, result);
            Assert.Empty(moves);
        }

        // 連続詰将棋: 詰んだ問題だけを選んだ形式で保存し、結果をテキストファイルに書く
        [Fact]
        public void ConsecutiveProblemsSaveOnlySolvedOnesAndWriteAReport()
        {
            string dir = Path.Combine(Path.GetTempPath(), "analysis-job-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // a.csa holds the mate position used above and b.csa the one without mate.
            foreach (var problem in new[] { new { Name = "a.csa", Sfen = "7gk/9/7P1/9/9/9/9/9/9 b RG 1" }, new { Name = "b.csa", Sfen = "8k/9/9/9/9/9/9/9/9 b G 1" } })
            {
                Kyokumen kyokumen = new Kyokumen();
                Assert.True(kyokumen.ParseSFEN(problem.Sfen));
                File.WriteAllText(Path.Combine(dir, problem.Name), new Kifu(kyokumen, "", "").MakeBoardCSAString());
            }
            var messages = new List<string>();
            string solved;
            using (MainForm form = new MainForm())
            {
                form.Show();
                Engine engine = new Engine("mate", "", "", MateStubPath());
                form.engineList.Add(engine);
                form.problemPref.Engine = engine;
                Timer timer = AnswerDialogs("ProblemForm", f =>
                {
                    Find<RadioButton>(f, "limitRadioButton").Checked = true;
                    Find<NumericUpDown>(f, "secondUpDown").Value = 3;
                    Find<TextBox>(f, "pathTextBox").Text = dir;
                    Find<CheckBox>(f, "csaCheckBox").Checked = true;
                    Find<ComboBox>(f, "fileTypeComboBox").SelectedIndex = 1; // KIF
                }, messages);
                Get<ToolStripMenuItem>(form, "consecutiveProblemToolStripMenuItem").PerformClick();
                WaitFor(() => form.BoardMode == BoardMode.Normal, 30);
                timer.Stop();
                form.engineList.Remove(engine);
                // Read with viewPref.SavedFileEncoding because the solved file is written in that
                // encoding.
                solved = File.ReadAllText(Path.Combine(dir, "a.kif"), form.viewPref.SavedFileEncoding);
                form.Close();
            }

            Assert.Empty(messages);
            // The saved KIF must contain the first mate move, ＜１九飛打＞; b.kif must not exist. The
            // single .txt report must hold both results.
            Assert.Contains("１九飛打", solved);
            Assert.False(File.Exists(Path.Combine(dir, "b.kif")));
            string report = File.ReadAllText(Directory.GetFiles(dir, "*.txt").Single());
            Assert.Contains(string.Format(Resources.MatedProblemInXMoves, 3), report);
            Assert.Contains(Resources.NoMateProblem, report);
            Directory.Delete(dir, true);
        }

        // 詰み手順に指せない手があれば、その前までを手順にしてその手を返す
        [Fact]
        public void IllegalMoveInMateSequenceStopsTheSequence()
        {
            Kyokumen problem = new Kyokumen();
            Assert.True(problem.ParseSFEN("7gk/9/7P1/9/9/9/9/9/9 b RG 1"));
            KifuInfo kifuInfo = new KifuInfo();
            kifuInfo.KyokumenList.Add(problem);

            // R*1i and 2a1b are played and G*2c is returned. The 5 passed in becomes the first
            // TimeList entry, and the second entry is 0.
            Assert.Equal("G*2c", KifuInfoUtil.ReadCheckmateString("checkmate R*1i 2a1b G*2c", kifuInfo, 5));
            Assert.Equal(new[] { "R*1i", "2a1b" }, kifuInfo.MoveList.Select(te => KifuUtil.MoveToSFENString(te)));
            Assert.Equal(new[] { 5, 0 }, kifuInfo.TimeList);
        }
    }
}
