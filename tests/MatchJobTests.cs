/*
 * Runs whole jobs through MainForm's menus, toolbar and mouse handlers, using the Fairy-Stockfish
 * binary at a fixed path. The jobs are: registering an engine and setting its USI options, an
 * engine game ended by draw adjudication and saved to disk, and a human-versus-engine game with
 * move-now, undo and resign. They also cover human games with a promotion prompt, entering-king
 * declarations, interruption and time-up, and renaming players. Dialogs are answered by
 * AnswerDialogs, a polling timer that records and closes message boxes and hands other forms to a
 * callback. WaitUntil pumps messages until a condition holds. Private state is then read by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    /// <summary>
    /// 対局、エンジン管理と USI オプション、対局者名の変更を MainForm から通す
    /// </summary>
    public class MatchJobTests : PrefFilesRestored
    {
        /// <summary>
        /// Tests that start an engine expect this executable to exist.
        /// </summary>
        const string FairyStockfish = "/usr/games/fairy-stockfish";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Get<T>(object obj, string name)
        {
            // Public is added so both public and private instance fields can be read.
            return (T)obj.GetType().GetField(name, Private | BindingFlags.Public).GetValue(obj);
        }

        static object Call(object obj, string name, params object[] args)
        {
            return obj.GetType().GetMethod(name, Private).Invoke(obj, args);
        }

        /// <summary>
        /// 開いたダイアログに答えるタイマー: メッセージボックスは文面を記録して閉じ、それ以外は answer に渡す
        /// </summary>
        static Timer AnswerDialogs(Form main, List<string> messages, Func<Form, bool> answer)
        {
            // Handled forms are remembered so that a form still closing is not answered again.
            HashSet<Form> done = new HashSet<Form>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The list is copied first because closing a form changes Application.OpenForms
                // while it is being walked.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The main form, hidden forms and already handled forms are skipped.
                    if (f == main || !f.Visible || done.Contains(f))
                    {
                        continue;
                    }
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        done.Add(f);
                        // Every message box text is kept in order, so tests can check what was
                        // shown.
                        messages.Add((string)f.GetType().GetField("msgbox_text", Private).GetValue(f));
                        f.Close();
                    }
                    else if (answer(f))
                    {
                        // Only a true answer marks the form done. False leaves it to be offered
                        // again on the next tick, which lets a callback work on one form over
                        // several steps.
                        done.Add(f);
                    }
                }
            };
            // The caller owns the timer; every caller here wraps it in using and stops it after
            // the blocking call.
            timer.Start();
            return timer;
        }

        static bool PressOk(Form f)
        {
            if (f is MatchForm || f is PlayerNameForm || f is USIOptionForm)
            {
                // First throws if the form has no direct child button captioned "OK".
                f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                return true;
            }
            // Other forms are left to the caller's own answer.
            return false;
        }

        static void WaitUntil(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // DoEvents lets timers and UI-thread handlers run while waiting. On timeout it returns
            // quietly, and the test's own assertions report the failure.
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        static void CloseForm(MainForm form)
        {
            // Any message box raised while closing is recorded and closed, and no other form is
            // answered.
            using (Timer timer = AnswerDialogs(form, new List<string>(), f => false))
            {
                form.Close();
                timer.Stop();
            }
        }

        static MainForm NewMainForm()
        {
            MainForm form = new MainForm();
            // 途中で失敗して閉じずに破棄したときも、エンジンの出力が破棄済みの画面へ送られないようにする
            form.Disposed += (s, e) =>
            {
                foreach (ProcessInfo info in Get<ProcessInfo[]>(form, "processInfo").Where(p => p != null && p.Process != null))
                {
                    try { info.Process.CancelOutputRead(); info.Process.Kill(); } catch (Exception) { }
                }
            };
            // The engine list is emptied so each test adds only the engines it uses.
            form.engineList.Clear();
            form.Show();
            return form;
        }

        /// <summary>
        /// 盤上の駒をマウスで動かす (MainForm の指し手の入口)
        /// </summary>
        static void MoveWithMouse(MainForm form, int fromSuji, int fromDan, int toSuji, int toDan)
        {
            Rectangle from = (Rectangle)Call(form, "GetMasuRect", fromSuji, fromDan);
            Rectangle to = (Rectangle)Call(form, "GetMasuRect", toSuji, toDan);
            // Centre points of the source and target squares.
            Point fromPt = new Point(from.X + from.Width / 2, from.Y + from.Height / 2);
            Point toPt = new Point(to.X + to.Width / 2, to.Y + to.Height / 2);
            // Events are raised in a real drag's order: down, move, click, up.
            Call(form, "boardPictureBox_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, fromPt.X, fromPt.Y, 0));
            Call(form, "boardPictureBox_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, toPt.X, toPt.Y, 0));
            Call(form, "boardPictureBox_Click", null, EventArgs.Empty);
            Call(form, "boardPictureBox_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, toPt.X, toPt.Y, 0));
        }

        /// <summary>
        /// 対局メニューから対局画面を開き、OK を押して対局を始める
        /// </summary>
        static void StartMatch(MainForm form, PlayerType sente, PlayerType gote, List<string> messages, Func<Form, bool> answer = null, bool resetPosition = true)
        {
            form.matchPref.SenteHumanEngine.PlayerType = sente;
            form.matchPref.GoteHumanEngine.PlayerType = gote;
            // When an engine is registered, the first one is set for both sides.
            if (form.engineList.Count > 0)
            {
                form.matchPref.SenteHumanEngine.Engine = form.engineList[0];
                form.matchPref.GoteHumanEngine.Engine = form.engineList[0];
            }
            form.matchPref.ResetPosition = resetPosition;
            form.matchPref.Teaiwari = Teaiwari.Hirate;
            // The timer presses OK on MatchForm, PlayerNameForm or USIOptionForm when they appear
            // and hands any other form to answer.
            using (Timer timer = AnswerDialogs(form, messages, f => PressOk(f) || (answer != null && answer(f))))
            {
                Get<ToolStripMenuItem>(form, "normalMatchToolStripMenuItem").PerformClick();
                timer.Stop();
            }
        }

        static Engine RegisteredFairyStockfish(MainForm form)
        {
            Engine engine = new Engine("Fairy-Stockfish", "", "", FairyStockfish);
            // USI オプション画面でポンダーを切ったときの設定 (fairy-stockfish は gameover を知らないので ponder 中の終局で止まる)
            engine.SetUSIOptionList(new List<string> { "setoption name USI_Ponder value false", "setoption name Contempt value 10" });
            // The engine is added straight to the list without EngineManageForm.
            form.engineList.Add(engine);
            return engine;
        }

        [Fact]
        public void EngineManageFormRegistersFairyStockfishAndItsOptionsOpenInUSIOptionForm()
        {
            using (MainForm form = NewMainForm())
            {
                List<string> messages = new List<string>();
                List<string> optionNames = new List<string>();
                bool added = false;
                Func<Form, bool> answer = f =>
                {
                    if (f is EngineManageForm manage)
                    {
                        // On the first visit to EngineManageForm the binary is registered and
                        // false is returned, so the same form is offered again later.
                        if (!added)
                        {
                            added = true;
                            Call(manage, "AddEngine", FairyStockfish);
                            return false;
                        }
                        // Once the list holds the engine and the list box is enabled again, the
                        // engine is selected and its settings are opened; returning true ends
                        // handling of this form.
                        if (form.engineList.Count == 1 && manage.Controls.OfType<ListBox>().First().Enabled)
                        {
                            // 登録したエンジンを選んで「設定」を押す
                            manage.Controls.OfType<ListBox>().First().SelectedIndex = 0;
                            Call(manage, "configureButton_Click", null, EventArgs.Empty);
                            return true;
                        }
                        return false;
                    }
                    if (f is USIOptionForm option)
                    {
                        // Option controls sit inside child panels of optionPanel, and their Name
                        // values are gathered as option names.
                        foreach (Control c in Get<Panel>(option, "optionPanel").Controls.Cast<Control>().SelectMany(p => p.Controls.Cast<Control>()))
                        {
                            optionNames.Add(c.Name);
                        }
                        ((NumericUpDown)Get<Panel>(option, "optionPanel").Controls.Find("Contempt", true)[0]).Value = 10;
                        Get<CheckBox>(option, "usiPonderCheckBox").Checked = false;
                        // OK stores the edited values into the engine's USIOptionList, as the
                        // asserts below check.
                        PressOk(option);
                        return true;
                    }
                    return false;
                };
                using (Timer timer = AnswerDialogs(form, messages, answer))
                {
                    // A second timer closes EngineManageForm only after option names were read, no
                    // USIOptionForm remains open and the list is enabled.
                    Timer closer = new Timer { Interval = 100 };
                    closer.Tick += (s, e) =>
                    {
                        EngineManageForm manage = Application.OpenForms.OfType<EngineManageForm>().FirstOrDefault();
                        if (manage != null && optionNames.Count > 0 && !Application.OpenForms.OfType<USIOptionForm>().Any() && manage.Controls.OfType<ListBox>().First().Enabled)
                        {
                            closer.Stop();
                            manage.Close();
                        }
                    };
                    closer.Start();
                    Get<ToolStripMenuItem>(form, "manageEngineToolStripMenuItem").PerformClick();
                    closer.Stop();
                    timer.Stop();
                }

                // Exactly one engine remains, registered under the binary's path.
                Assert.Single(form.engineList);
                Assert.StartsWith("Fairy-Stockfish", form.engineList[0].Name);
                Assert.Equal(FairyStockfish, form.engineList[0].Path);
                // Registration showed a message box naming the engine.
                Assert.Contains(messages, m => m.Contains("Fairy-Stockfish"));
                // Threads and UCI_Variant come from the engine's own option list.
                Assert.Contains("Threads", optionNames);
                Assert.Contains("UCI_Variant", optionNames);
                Assert.Contains(form.engineList[0].USIOptionList, o => o.Name == "Contempt" && o.SendValue == "10");
                Assert.Contains(form.engineList[0].USIOptionList, o => o.Name == "USI_Ponder" && o.SendValue == "false");
                CloseForm(form);
            }
        }

        [Fact]
        public void EngineToEngineMatchWithDrawAdjudicationEndsAndSavesTheRecord()
        {
            // The folder is emptied first so that exactly one .kif can be found afterwards.
            string saveDir = Path.Combine(Path.GetTempPath(), "matchjob-autosave");
            if (Directory.Exists(saveDir))
            {
                Directory.Delete(saveDir, true);
            }
            Directory.CreateDirectory(saveDir);
            using (MainForm form = NewMainForm())
            {
                RegisteredFairyStockfish(form);
                // No main time and one second of byoyomi keep each engine move short; the log
                // shows it as byoyomi 1000 in milliseconds.
                form.timePref.AvailableTime = 0;
                form.timePref.ByoyomiTime = 1;
                form.timePref.AddTimeType = AddTimeType.Byoyomi;
                form.matchOptionPref.AdjudicateDraw = true;
                // Adjudication after 6 moves declares the game drawn.
                form.matchOptionPref.DrawMoves = 6;
                form.autoSavePref.IsAutoSave = true;
                form.autoSavePref.Path = saveDir;
                form.autoSavePref.KifuType = KifuType.KIF;
                form.matchPref.IsSeries = false;
                // The result count before the game, so that exactly one added result can be
                // checked.
                int results = form.gameResultList.Count;
                List<string> messages = new List<string>();

                StartMatch(form, PlayerType.Engine, PlayerType.Engine, messages);
                MatchInfo matchInfo = Get<MatchInfo>(form, "matchInfo");
                // The wait polls the MatchInfo object read just after the start, for up to 60
                // seconds.
                WaitUntil(() => matchInfo.IsGameEnded, 60);

                Assert.True(matchInfo.IsGameEnded);
                Assert.Equal(EndReason.Jishogi, matchInfo.EndReason);
                Assert.Equal(EndStatus.Draw, matchInfo.EndStatus);
                // Null moves such as the end marker are skipped, leaving the six real moves.
                Assert.Equal(6, Get<List<Te>>(form, "moveList").Count(te => !te.IsNullMove));
                Assert.Equal(results + 1, form.gameResultList.Count);
                string saved = Directory.GetFiles(saveDir, "*.kif").Single();
                // The file is read with the form's save encoding.
                Assert.Contains("持将棋", File.ReadAllText(saved, form.viewPref.SavedFileEncoding));
                // debugForm's allLogList holds the USI traffic, with lines prefixed ">1:" and
                // ">2:" by engine number.
                string log = string.Concat(Get<List<string>>(form.debugForm, "allLogList"));
                Assert.Contains(">1:setoption name USI_Ponder value false", log);
                Assert.Contains(">2:setoption name Contempt value 10", log);
                // btime and wtime 0 with byoyomi 1000 mirror the time settings.
                Assert.Contains(">1:go btime 0 wtime 0 byoyomi 1000", log);
                // The second engine is told the game ended in a draw.
                Assert.Contains(">2:gameover draw", log);
                CloseForm(form);
            }
        }

        [Fact]
        public void HumanMoveIsAnsweredByTheEngineThenMoveNowUndoAndResign()
        {
            using (MainForm form = NewMainForm())
            {
                RegisteredFairyStockfish(form);
                form.timePref.AvailableTime = 600;
                form.timePref.ByoyomiTime = 30;
                form.timePref.AddTimeType = AddTimeType.Byoyomi;
                form.matchOptionPref.AdjudicateDraw = false;
                form.autoSavePref.IsAutoSave = false;
                List<string> messages = new List<string>();
                // Sente is human and gote is the engine.
                StartMatch(form, PlayerType.Human, PlayerType.Engine, messages);
                MatchInfo matchInfo = Get<MatchInfo>(form, "matchInfo");
                // The wait allows up to 10 seconds for processInfo[0] to reach Playing before the
                // human moves.
                WaitUntil(() => Get<ProcessInfo[]>(form, "processInfo")[0].Status == EngineStatus.Playing, 10);

                // 人間の手に、エンジンが (指させるで) すぐ応じる
                MoveWithMouse(form, 7, 7, 7, 6);
                // The human move counts at once.
                Assert.Equal(1, Get<int>(form, "tesu"));
                WaitUntil(() => Get<int>(form, "tesu") == 1 && Get<ProcessInfo[]>(form, "processInfo")[0].Status == EngineStatus.Playing, 2);
                // Move-now makes the engine reply without waiting, bringing the count to 2 with
                // sente to move.
                Get<ToolStripButton>(form, "toolMoveNowButton").PerformClick();
                WaitUntil(() => Get<int>(form, "tesu") == 2, 5);
                Assert.Equal(2, Get<int>(form, "tesu"));
                Assert.False(Get<Kyokumen>(form, "kyokumen").IsTurnGote);

                // 待った: 自分の手と相手の手を戻す
                Get<ToolStripButton>(form, "toolUndoButton").PerformClick();
                // Undo in this match takes back both the engine's move and the human's, back to
                // move 0 with the pawn on 7-7.
                Assert.Equal(0, Get<int>(form, "tesu"));
                Assert.Equal(Koma.SFU, Get<Kyokumen>(form, "kyokumen").GetKoma(7, 7));

                // 投了
                using (Timer timer = AnswerDialogs(form, messages, f => false))
                {
                    // Resigning shows the result in a message box, which the timer records.
                    Get<ToolStripButton>(form, "toolResignButton").PerformClick();
                    WaitUntil(() => messages.Count > 0, 3);
                    timer.Stop();
                }
                Assert.True(matchInfo.IsGameEnded);
                Assert.Equal(EndReason.Resign, matchInfo.EndReason);
                // Sente resigned, so gote wins and the board returns to Normal mode.
                Assert.Equal(EndStatus.WinGote, matchInfo.EndStatus);
                Assert.Equal(BoardMode.Normal, Get<BoardMode>(form, "boardMode"));
                Assert.Contains(matchInfo.ResultMessage, messages);
                CloseForm(form);
            }
        }

        [Fact]
        public void HumanToHumanMatchAsksForPromotionAndDeclarationWithoutEnteringKingLoses()
        {
            using (MainForm form = NewMainForm())
            {
                form.timePref.AvailableTime = 600;
                form.timePref.ByoyomiTime = 30;
                form.timePref.AddTimeType = AddTimeType.Byoyomi;
                form.matchOptionPref.AdjudicateDraw = false;
                form.autoSavePref.IsAutoSave = false;
                form.matchPref.SenteHumanEngine.HumanName = "先手さん";
                form.matchPref.GoteHumanEngine.HumanName = "後手さん";
                List<string> messages = new List<string>();
                bool asked = false;
                StartMatch(form, PlayerType.Human, PlayerType.Human, messages);
                // The label takes the human name from the match settings.
                Assert.Equal("先手さん", Get<Label>(form, "senteNameLabel").Text);

                MoveWithMouse(form, 7, 7, 7, 6);
                // After 7-6 and 3-4 the diagonal from 8-8 to 2-2 is open.
                MoveWithMouse(form, 3, 3, 3, 4);
                // 角が敵陣に入る: 成/不成を聞かれ、右の駒 (不成) を選ぶ
                using (Timer timer = AnswerDialogs(form, messages, f =>
                {
                    if (!(f is PromoteForm))
                    {
                        return false;
                    }
                    asked = true;
                    // A click near the top-right corner of PromoteForm picks the right-hand piece.
                    Call(f, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, f.ClientSize.Width - 2, 2, 0));
                    return true;
                }))
                {
                    MoveWithMouse(form, 8, 8, 2, 2);
                    timer.Stop();
                }
                Assert.True(asked);
                // The bishop stays unpromoted on 2-2.
                Assert.Equal(Koma.SKA, Get<Kyokumen>(form, "kyokumen").GetKoma(2, 2));

                // 待った (人間同士は1手戻す)
                Get<ToolStripButton>(form, "toolUndoButton").PerformClick();
                // Between humans, undo takes back one move, leaving move 2 and the bishop on 8-8.
                Assert.Equal(2, Get<int>(form, "tesu"));
                Assert.Equal(Koma.SKA, Get<Kyokumen>(form, "kyokumen").GetKoma(8, 8));

                // 入玉していないのに宣言すると反則負け
                MatchInfo matchInfo = Get<MatchInfo>(form, "matchInfo");
                using (Timer timer = AnswerDialogs(form, messages, f => false))
                {
                    // Sente's king is still on its home rank, so the declaration is refused as
                    // illegal.
                    Get<ToolStripButton>(form, "toolEnterKingButton").PerformClick();
                    WaitUntil(() => messages.Count > 0, 3);
                    timer.Stop();
                }
                Assert.Equal(EndReason.IllegalMove, matchInfo.EndReason);
                Assert.Equal(EndStatus.WinGote, matchInfo.EndStatus);
                Assert.Contains(matchInfo.ResultMessage, messages);
                Assert.Equal(BoardMode.Normal, Get<BoardMode>(form, "boardMode"));
                CloseForm(form);
            }
        }

        [Fact]
        public void EnteringKingDeclarationFromTheCurrentPositionWins()
        {
            // 先手玉が敵陣にいて、敵陣の駒10枚と持ち駒で28点
            const string Csa =
                "V2.2\r\n" +
                "P1+HI+HI+KA+KA+OU+KI+KI+KI+KI\r\n" +
                "P2+GI+GI *  *  *  *  *  *  * \r\n" +
                "P3 *  *  *  *  *  *  *  *  * \r\n" +
                "P4 *  *  *  *  *  *  *  *  * \r\n" +
                "P5 *  *  *  *  *  *  *  *  * \r\n" +
                "P6 *  *  *  *  *  *  *  *  * \r\n" +
                "P7 *  *  *  *  *  *  *  *  * \r\n" +
                "P8 *  *  *  *  *  *  *  *  * \r\n" +
                "P9 *  *  *  * -OU *  *  *  * \r\n" +
                "P+00FU00FU\r\n" +
                "P-00AL\r\n" +
                "+\r\n";
            // P1 and P2 put sente's king and ten pieces in the enemy camp, and P9 puts gote's king
            // on 5-9. "P+00FU00FU" gives sente two pawns, "P-00AL" gives gote the rest, and "+"
            // puts sente to move. The score is 2 rooks and 2 bishops at 5 = 20, plus 4 golds and 2
            // silvers = 6, plus 2 pawns = 2, for 28.
            string path = Path.Combine(Path.GetTempPath(), "matchjob-nyugyoku.csa");
            File.WriteAllText(path, Csa);
            using (MainForm form = NewMainForm())
            {
                form.timePref.AvailableTime = 600;
                form.timePref.ByoyomiTime = 30;
                form.timePref.AddTimeType = AddTimeType.Byoyomi;
                form.matchOptionPref.AdjudicateDraw = false;
                form.autoSavePref.IsAutoSave = false;
                form.matchPref.IsSeries = false;
                List<string> messages = new List<string>();
                using (Timer timer = AnswerDialogs(form, messages, f => false))
                {
                    // Loading runs under the timer so any box would be recorded; none may appear.
                    Call(form, "OpenKifuFile", path);
                    timer.Stop();
                }
                Assert.Empty(messages);
                // resetPosition false starts the match from the loaded position instead of the
                // standard start.
                StartMatch(form, PlayerType.Human, PlayerType.Human, messages, null, false);
                Assert.Equal(BoardMode.Match, Get<BoardMode>(form, "boardMode"));

                MatchInfo matchInfo = Get<MatchInfo>(form, "matchInfo");
                using (Timer timer = AnswerDialogs(form, messages, f => false))
                {
                    Get<ToolStripButton>(form, "toolEnterKingButton").PerformClick();
                    WaitUntil(() => messages.Count > 0, 3);
                    timer.Stop();
                }
                // A valid declaration ends as Jishogi with sente winning, and a JISHOGI null move
                // is appended to the move list.
                Assert.Equal(EndReason.Jishogi, matchInfo.EndReason);
                Assert.Equal(EndStatus.WinSente, matchInfo.EndStatus);
                Assert.Contains(matchInfo.ResultMessage, messages);
                Assert.Contains(Get<List<Te>>(form, "moveList"), te => te.IsNullMove && te.NullMoveType == NullMoveType.JISHOGI);
                CloseForm(form);
            }
        }

        [Fact]
        public void InterruptStopsAHumanMatchAndTimeUpEndsTheNext()
        {
            using (MainForm form = NewMainForm())
            {
                // No main time and a one-second byoyomi make the clock run out fast.
                form.timePref.AvailableTime = 0;
                form.timePref.ByoyomiTime = 1;
                form.timePref.AddTimeType = AddTimeType.Byoyomi;
                form.matchOptionPref.AdjudicateDraw = false;
                form.matchOptionPref.LoseTimeout = false;
                form.autoSavePref.IsAutoSave = false;
                List<string> messages = new List<string>();
                StartMatch(form, PlayerType.Human, PlayerType.Human, messages);
                MoveWithMouse(form, 7, 7, 7, 6);
                // Interrupting ends the match and returns the board to Normal mode.
                Get<ToolStripButton>(form, "toolInterruptButton").PerformClick();
                Assert.Equal(BoardMode.Normal, Get<BoardMode>(form, "boardMode"));
                Assert.Equal(EndReason.Interrupt, Get<MatchInfo>(form, "matchInfo").EndReason);

                // 時間切れを負けにする: 秒読み1秒が尽きると後手の負け
                form.matchOptionPref.LoseTimeout = true;
                StartMatch(form, PlayerType.Human, PlayerType.Human, messages);
                MoveWithMouse(form, 7, 7, 7, 6);
                MatchInfo matchInfo = Get<MatchInfo>(form, "matchInfo");
                using (Timer timer = AnswerDialogs(form, messages, f => false))
                {
                    // After sente's move gote never answers, so its single second runs out; the
                    // wait allows up to 5 seconds.
                    WaitUntil(() => matchInfo.IsGameEnded && messages.Count > 0, 5);
                    timer.Stop();
                }
                Assert.Equal(EndReason.Timeup, matchInfo.EndReason);
                Assert.Equal(EndStatus.WinSente, matchInfo.EndStatus);
                // A TIME_UP null move marks the end.
                Assert.Contains(Get<List<Te>>(form, "moveList"), te => te.IsNullMove && te.NullMoveType == NullMoveType.TIME_UP);
                CloseForm(form);
            }
        }

        [Fact]
        public void PlayerNameFormChangesTheNameLabels()
        {
            using (MainForm form = NewMainForm())
            {
                List<string> messages = new List<string>();
                using (Timer timer = AnswerDialogs(form, messages, f =>
                {
                    if (!(f is PlayerNameForm))
                    {
                        return false;
                    }
                    // The first TextBox receives sente's name and the second gote's, as the label
                    // checks confirm.
                    TextBox[] boxes = f.Controls.OfType<TextBox>().ToArray();
                    boxes[0].Text = "羽生";
                    boxes[1].Text = "藤井";
                    // OK applies the names and ends handling of the form.
                    return PressOk(f);
                }))
                {
                    Get<ToolStripMenuItem>(form, "changePlayerNameToolStripMenuItem").PerformClick();
                    timer.Stop();
                }
                Assert.Equal("羽生", Get<Label>(form, "senteNameLabel").Text);
                Assert.Equal("藤井", Get<Label>(form, "goteNameLabel").Text);
                CloseForm(form);
            }
        }
    }
}
