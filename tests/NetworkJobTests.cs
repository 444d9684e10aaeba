/*
 * Drives the program's network and tournament play end to end by reaching into MainForm and its
 * dialogs through reflection. Each test installs a dialog handler before clicking a menu item,
 * because the dialog the item opens is modal and blocks the test thread. A WinForms timer then
 * fills in the dialog and presses OK, and records the text of any message box before closing it.
 * WaitFor pumps the message loop, so the form's handlers and timers run on the test thread.
 * Opponent is a raw TCP client on port 4081 that stands in for the other player. Every test stops
 * its timer and closes its form in finally, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    // サーバ対局 (CSA の代役サーバ)、直接対局、連続対局 (リーグ戦) を MainForm のメニューから行う
    // 設定ファイル (Application.StartupPath の XML) を書き換えるので、前後で退避・復元する
    public class NetworkJobTests : PrefFilesRestored
    {
        const string FairyStockfish = "/usr/games/fairy-stockfish";
        /// <summary>
        /// Public and non-public instance members are both included, so public fields can be looked
        /// up the same way. Static members are not found.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        static T Get<T>(object obj, string name)
        {
            // If no field has this name, GetField returns null and GetValue throws, so a
            // misspelled name fails the test instead of returning a default.
            return (T)obj.GetType().GetField(name, Private).GetValue(obj);
        }

        static object Call(MainForm form, string name, params object[] args)
        {
            return typeof(MainForm).GetMethod(name, Private).Invoke(form, args);
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too and takes the first match; an index exception means no
            // control has that name.
            return (T)form.Controls.Find(name, true)[0];
        }

        static void WaitFor(Func<bool> cond, int seconds, string what = "timeout")
        {
            // The deadline is wall-clock time, so slow machines get the same number of seconds and
            // not the same number of polls.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!cond() && DateTime.Now < end)
            {
                // Pumping messages here lets the form's events, timers and the dialog timer run
                // while the test waits on the UI thread.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The condition is checked once more, so a condition that becomes true right at the
            // deadline still passes; otherwise the message names what was awaited.
            Assert.True(cond(), what);
        }

        // 開いたモーダル画面を onDialog に渡す (メッセージボックスは文を messages に入れて閉じる)
        static System.Windows.Forms.Timer HandleDialogs(Action<Form> onDialog, List<string> messages)
        {
            var handled = new HashSet<Form>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // A copy is taken because closing a form inside the loop changes OpenForms during
                // enumeration.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // HashSet.Add returns false for a form already seen, so each dialog is handled
                    // once even though the timer keeps ticking while it stays open.
                    if (!f.Modal || !handled.Add(f))
                    {
                        continue;
                    }
                    // Message boxes are told apart from other dialogs by this private field; their
                    // text is kept for the test to assert on.
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(f));
                        f.Close();
                    }
                    else
                    {
                        onDialog(f);
                    }
                }
            };
            timer.Start();
            return timer;
        }

        static Engine Fairy(string suffix)
        {
            // fairy-stockfish は gameover を知らず ponder を止めないので、先読みは切っておく
            Engine engine = new Engine("Fairy-Stockfish", suffix, "", FairyStockfish);
            // The USI_Ponder option with default false is added to the engine's option list.
            engine.USIOptionList.Add(new USIOption("option name USI_Ponder type check default false"));
            return engine;
        }

        static void SetByoyomi(object timeControl, int seconds)
        {
            // Hours and minutes are zeroed, so byoyomi is the only time each player gets.
            Get<NumericUpDown>(timeControl, "hourUpDown").Value = 0;
            Get<NumericUpDown>(timeControl, "minuteUpDown").Value = 0;
            Get<RadioButton>(timeControl, "byoyomiRadioButton").Checked = true;
            Get<NumericUpDown>(timeControl, "byoyomiUpDown").Value = seconds;
        }

        // 盤上の駒をクリックでつかんで置く
        static void MoveWithMouse(MainForm form, int fromSuji, int fromDan, int toSuji, int toDan)
        {
            Rectangle from = (Rectangle)Call(form, "GetMasuRect", fromSuji, fromDan);
            Rectangle to = (Rectangle)Call(form, "GetMasuRect", toSuji, toDan);
            // Clicks land on the centre of each square: for a square at X=100 and width 40, the
            // point is X=120.
            Point a = new Point(from.X + from.Width / 2, from.Y + from.Height / 2);
            Point b = new Point(to.X + to.Width / 2, to.Y + to.Height / 2);
            // The handlers are called in the order down, move, click, up, with a null sender, to
            // copy a drag followed by a release.
            Call(form, "boardPictureBox_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, a.X, a.Y, 0));
            Call(form, "boardPictureBox_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, b.X, b.Y, 0));
            Call(form, "boardPictureBox_Click", null, EventArgs.Empty);
            Call(form, "boardPictureBox_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, b.X, b.Y, 0));
        }

        // 相手側: CSA の行を送り、受けた行を順に溜める素の TCP クライアント
        class Opponent : IDisposable
        {
            readonly TcpClient tcp;
            readonly StreamWriter writer;
            readonly List<string> lines = new List<string>();

            public Opponent()
            {
                // Connecting throws SocketException when nothing listens yet; the server test
                // retries on that.
                tcp = new TcpClient("127.0.0.1", 4081);
                // Lines end with "\n" and AutoFlush is on, so each Send reaches the peer at once.
                writer = new StreamWriter(tcp.GetStream()) { NewLine = "\n", AutoFlush = true };
                StreamReader reader = new StreamReader(tcp.GetStream());
                // The reader runs on a background thread, so it cannot keep the test process
                // alive. It stops when the peer closes the stream or when Dispose closes the
                // socket; the exceptions that closing can raise are swallowed.
                new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // The list is locked because the test thread reads it at the same
                            // time.
                            lock (lines) lines.Add(line);
                        }
                    }
                    catch (IOException) { }
                    catch (ObjectDisposedException) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Tests save Count before sending, then pass it as the start index, so lines from
            /// earlier games are not matched again.
            /// </summary>
            public int Count { get { lock (lines) return lines.Count; } }

            public void Send(string line)
            {
                writer.WriteLine(line);
            }

            // start 行目以降で pattern に合う最初の行を待つ
            public string WaitLine(string pattern, int start = 0, int seconds = 15)
            {
                string found = null;
                WaitFor(() =>
                {
                    // For example, with start 12 the first 12 received lines are skipped and the
                    // earliest later match is returned.
                    lock (lines) found = lines.Skip(start).FirstOrDefault(l => Regex.IsMatch(l, pattern));
                    return found != null;
                }, seconds, pattern);
                return found;
            }

            public void Dispose()
            {
                tcp.Close();
            }
        }

        // ビルドで stubs/CsaServer/bin/Debug/net48 にできる CsaServer.exe (Shogidokoro.slnx のあるフォルダから探す)
        static string CsaServerPath([CallerFilePath] string sourcePath = "")
        {
            // The search starts from two places: the test assembly's folder, and the source folder
            // that CallerFilePath fills in at compile time. From each it walks up toward the root.
            foreach (string start in new[] { Path.GetDirectoryName(typeof(NetworkJobTests).Assembly.Location), Path.GetDirectoryName(sourcePath) })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "Shogidokoro.slnx")))
                    {
                        string exe = Path.Combine(dir.FullName, "stubs", "CsaServer", "bin", "Debug", "net48", "CsaServer.exe");
                        Assert.True(File.Exists(exe), exe + " がない (stubs/CsaServer をビルドする)");
                        return exe;
                    }
                }
            }
            // Reached only when neither walk finds the solution file.
            throw new FileNotFoundException("Shogidokoro.slnx");
        }

        // サーバ対局: 先にログインした TCP クライアントが先手、こちら (人間) は後手。
        // 指し手が両方向に伝わり、こちらの投了で相手に #WIN が届いて対局が終わる
        [Fact]
        public void ServerMatchRelaysMovesBothWaysAndResignationEndsTheGame()
        {
            // プログラムのサーバ対局はポート 4081 に接続する
            Process server = Process.Start(new ProcessStartInfo("mono", "\"" + CsaServerPath() + "\" 4081 60 10")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Redirected output is drained asynchronously, so the server cannot block on a full
            // pipe.
            server.BeginOutputReadLine();
            var messages = new List<string>();
            Opponent opp = null;
            MainForm form = new MainForm();
            var timer = HandleDialogs(f =>
            {
                // Only the server-match dialog is expected; any other modal form fails the test
                // inside the timer.
                Assert.IsType<ServerMatchForm>(f);
                Find<RadioButton>(f, "humanRadioButton").Checked = true;
                Find<TextBox>(f, "hostNameTextBox").Text = "127.0.0.1";
                Find<TextBox>(f, "loginNameTextBox").Text = "me";
                Find<TextBox>(f, "passwordTextBox").Text = "pass";
                Find<Button>(f, "okButton").PerformClick();
            }, messages);
            try
            {
                form.Show();
                // Retries for up to 10 seconds until the started server process accepts
                // connections.
                WaitFor(() => { try { opp = new Opponent(); return true; } catch (SocketException) { return false; } }, 10);
                // The client logs in before the program does, so it takes the first seat.
                opp.Send("LOGIN opp pass");
                opp.WaitLine("^LOGIN:opp OK");
                Get<ToolStripMenuItem>(form, "serverMatchToolStripMenuItem").PerformClick();

                // "+" tells the client it moves first.
                Assert.Equal("Your_Turn:+", opp.WaitLine("^Your_Turn:"));
                opp.WaitLine("^END Game_Summary");
                opp.Send("AGREE");
                opp.WaitLine("^START:");
                // The board enters Match mode once START has been exchanged.
                WaitFor(() => Get<BoardMode>(form, "boardMode") == BoardMode.Match, 5);

                // Trace: the client's move makes tesu 1, the mouse move from 3-3 to 3-4 is sent as
                // -3334FU with a time field, and the client's reply makes tesu 3.
                opp.Send("+7776FU");
                WaitFor(() => Get<int>(form, "tesu") == 1, 5);
                MoveWithMouse(form, 3, 3, 3, 4);
                opp.WaitLine(@"^-3334FU,T\d+");
                opp.Send("+2726FU");
                WaitFor(() => Get<int>(form, "tesu") == 3, 5);

                // こちらの手番で投了する
                Get<ToolStripButton>(form, "toolResignButton").PerformClick();
                // After #WIN, the board must return to Normal and exactly one message box, the
                // result, must have appeared.
                opp.WaitLine("^#WIN");
                WaitFor(() => Get<BoardMode>(form, "boardMode") == BoardMode.Normal && messages.Count == 1, 10);

                MatchInfo matchInfo = Get<MatchInfo>(form, "matchInfo");
                Assert.Equal(EndStatus.WinSente, matchInfo.EndStatus);
                Assert.Equal(EndReason.Resign, matchInfo.EndReason);
                List<Te> moveList = Get<List<Te>>(form, "moveList");
                // Three real moves plus the resignation, which is stored as a null move at index
                // 3.
                Assert.Equal(4, moveList.Count);
                Assert.True(moveList[3].IsNullMove);
                // 対局者名は Game_Summary の名前のまま残る
                Assert.Equal("opp", Get<Label>(form, "senteNameLabel").Text);
                Assert.Equal("me", Get<Label>(form, "goteNameLabel").Text);
                // The captured box text must equal the result message.
                Assert.Equal(new[] { matchInfo.ResultMessage }, messages);
            }
            finally
            {
                // 対局中なら終了の確認はメッセージボックスを閉じて通す
                form.Close();
                // The form is disposed after Close, and the timer is still running then, so the
                // confirmation box that closing during a game raises is recorded and closed.
                form.Dispose();
                timer.Stop();
                opp?.Dispose();
                // The server is killed and awaited, so the port is free for later runs.
                server.Kill();
                server.WaitForExit();
            }
        }

        // 直接対局: こちらがサーバ (fairy-stockfish、2局の連続対局、先後交替)、TCP クライアントが相手。
        // 接続待ちの画面が出て、相手のログインで閉じ、指し手が両方向に伝わり、3度目のログインは断る
        [Fact]
        public void P2PServerPlaysASeriesAgainstATcpClient()
        {
            var messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Fairy-Stockfish is made the only registered engine, so the engine choice in the
                // dialog can resolve only to it.
                form.engineList.Clear();
                form.engineList.Add(Fairy(""));
                var timer = HandleDialogs(f =>
                {
                    Assert.IsType<P2PMatchForm>(f);
                    Get<RadioButton>(f, "serverRadioButton").Checked = true;
                    Get<RadioButton>(f, "senteRadioButton").Checked = true;
                    Get<CheckBox>(f, "alternateCheckBox").Checked = true;
                    Find<RadioButton>(f, "engineRadioButton").Checked = true;
                    Find<CheckBox>(f, "seriesCheckBox").Checked = true;
                    // A two-game series with alternating sides is set here.
                    Find<NumericUpDown>(f, "seriesUpDown").Value = 2;
                    SetByoyomi(Get<object>(f, "timeControl"), 1);
                    Get<Button>(f, "okButton").PerformClick();
                }, messages);
                try
                {
                    Get<ToolStripMenuItem>(form, "p2PMatchToolStripMenuItem").PerformClick();
                    // waitForm is set while the program waits for a connection; the test asserts
                    // that it is visible.
                    WaitFor(() => Get<WaitConnectForm>(form, "waitForm") != null, 10);
                    Assert.True(Get<WaitConnectForm>(form, "waitForm").Visible);

                    using (Opponent opp = new Opponent())
                    {
                        for (int game = 1; game <= 2; game++)
                        {
                            // Each game only looks at lines received after its own login.
                            int start = opp.Count;
                            opp.Send("LOGIN opp pass");
                            string turn = opp.WaitLine("^Your_Turn:", start);
                            opp.WaitLine("^END Game_Summary", start);
                            // The connection dialog must be gone by the time the game summary
                            // arrives.
                            Assert.Null(Get<WaitConnectForm>(form, "waitForm"));
                            opp.Send("AGREE");
                            opp.WaitLine("^START", start);
                            if (game == 1)
                            {
                                // こちらが先手: エンジンの指し手が届く
                                Assert.Equal("Your_Turn:-", turn);
                                // The pattern is a sente CSA move, "+" followed by four digits and
                                // two piece letters.
                                opp.WaitLine(@"^\+\d{4}[A-Z]{2}", start);
                            }
                            else
                            {
                                // 先後交替: 相手の指し手が盤に入り、エンジンが答える
                                Assert.Equal("Your_Turn:+", turn);
                                opp.Send("+7776FU");
                                opp.WaitLine(@"^-\d{4}[A-Z]{2}", start);
                                // The client's +7776FU must land on square 7-6 as a sente pawn.
                                Assert.Equal(Koma.SFU, Get<Kyokumen>(form, "kyokumen").GetKoma(7, 6));
                            }
                            // The client resigns each game, and the test waits until the move list
                            // ends with the null move.
                            opp.Send("%TORYO");
                            WaitFor(() => MoveUtil.IsNullMoveLast(Get<List<Te>>(form, "moveList")), 5);
                        }
                        // A third login after the two-game series must be refused with
                        // LOGIN:incorrect.
                        int last = opp.Count;
                        opp.Send("LOGIN opp pass");
                        opp.WaitLine("^LOGIN:incorrect", last);
                        opp.Send("LOGOUT");
                        opp.WaitLine("^LOGOUT:completed", last);
                    }
                    // The board must return to Normal after the client logs out.
                    WaitFor(() => Get<BoardMode>(form, "boardMode") == BoardMode.Normal, 10);
                    SeriesInfo seriesInfo = Get<SeriesInfo>(form, "seriesInfo");
                    Assert.Equal(2, seriesInfo.SenteWinCount);
                    Assert.Equal(0, seriesInfo.GoteWinCount);
                }
                finally
                {
                    form.engineList.Clear();
                    form.Close();
                    timer.Stop();
                }
            }
        }

        // リーグ戦: 同じ fairy-stockfish をサフィックス違いで2つ登録し、秒読み1秒・4手で引き分けにして1局ずつ。
        // 結果画面に組み合わせ、対局結果、順位表が出る
        [Fact]
        public void RoundRobinOfTwoEnginesFinishesWithStandings()
        {
            var messages = new List<string>();
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.engineList.Clear();
                // Both entries use the same executable and differ only by suffix.
                form.engineList.Add(Fairy("A"));
                form.engineList.Add(Fairy("B"));
                var timer = HandleDialogs(f =>
                {
                    Assert.IsType<TournamentForm>(f);
                    Get<RadioButton>(f, "roundRobinRadioButton").Checked = true;
                    ListBox available = Get<ListBox>(f, "availableEngineListBox");
                    ListBox participants = Get<ListBox>(f, "participantEngineListBox");
                    // All participants are removed, then every available engine is added, so both
                    // registered engines take part whatever was saved before.
                    while (participants.Items.Count > 0)
                    {
                        participants.SelectedIndex = 0;
                        Get<Button>(f, "removeEngineButton").PerformClick();
                    }
                    while (available.Items.Count > 0)
                    {
                        available.SelectedIndex = 0;
                        Get<Button>(f, "addEngineButton").PerformClick();
                    }
                    // One game per pairing.
                    Get<NumericUpDown>(f, "seriesUpDown").Value = 1;
                    SetByoyomi(Get<object>(f, "timeControl"), 1);
                    object option = Get<object>(f, "matchOptionControl");
                    // With draw adjudication at 4 moves, each game ends quickly as a draw.
                    Get<CheckBox>(option, "adjudicateDrawCheckBox").Checked = true;
                    Get<NumericUpDown>(option, "drawMovesUpDown").Value = 4;
                    Get<Button>(f, "okButton").PerformClick();
                }, messages);
                try
                {
                    Get<ToolStripMenuItem>(form, "tournamentToolStripMenuItem").PerformClick();
                    WaitFor(() => Get<BoardMode>(form, "boardMode") == BoardMode.Match, 5);
                    // Up to 40 seconds for the whole tournament to finish and the board to leave
                    // Match mode.
                    WaitFor(() => Get<BoardMode>(form, "boardMode") == BoardMode.Normal, 40);
                    // No message box may appear during a tournament that completes normally.
                    Assert.Empty(messages);

                    // 同じ実行ファイルでもサフィックスで別の対局者になる
                    Assert.NotEqual(Get<Label>(form, "senteNameLabel").Text, Get<Label>(form, "goteNameLabel").Text);
                    TournamentResultForm result = form.tournamentResultForm;
                    Assert.True(result.Visible);
                    Assert.Single(Get<ListBox>(result, "roundListBox").Items);
                    Assert.Single(Get<ListView>(result, "pairListView").Items);
                    ListViewItem game = Assert.Single(Get<ListView>(result, "resultListView").Items.Cast<ListViewItem>());
                    // The third column holds the move count, which must be the 4 set for
                    // adjudication.
                    Assert.Equal("4", game.SubItems[2].Text);
                    // Each standings row is joined as name, points and games. The single draw
                    // gives each engine 0.5 points from 1 game, and the suffix ends the name
                    // column.
                    var standings = Get<ListView>(result, "standingListView").Items.Cast<ListViewItem>()
                        .Select(item => item.SubItems[1].Text + " " + item.SubItems[2].Text + " " + item.SubItems[3].Text).ToList();
                    Assert.Equal(2, standings.Count);
                    Assert.Contains(standings, s => Regex.IsMatch(s, "A 0.5 1$"));
                    Assert.Contains(standings, s => Regex.IsMatch(s, "B 0.5 1$"));
                }
                finally
                {
                    form.engineList.Clear();
                    form.Close();
                    timer.Stop();
                }
            }
        }

        // ガントレット: 同じ実行ファイルのサフィックス違いは別のエンジン。保存した参加者 (パス1つ) からは1つだけが参加者に戻り、
        // 残りは登録エンジンに残る。ガントレットのエンジンを替えると前のものは登録エンジンに戻る
        [Fact]
        public void GauntletKeepsOtherSuffixesOfTheSameEngineApart()
        {
            // Three engines share one executable path and differ only in suffix.
            var engines = new[] { "A", "B", "C" }.Select(suffix => new Engine("Fairy-Stockfish", suffix, "", FairyStockfish)).ToList();
            // A single saved participant path matches all three engines.
            TournamentPref pref = new TournamentPref { IsRoundRobin = false, GauntletEngine = engines[0] };
            pref.ParticipantPathList.Add(FairyStockfish);
            var participants = new List<Engine>();
            // The form fills the empty participants list from the saved preferences.
            using (TournamentForm form = new TournamentForm(pref, new TimePref(), new MatchOptionPref(), new AutoSavePref(),
                engines, participants, new List<List<TournamentPair>>()))
            {
                form.Show();
                ListBox available = Get<ListBox>(form, "availableEngineListBox");
                Engine gauntlet = form.GetGauntletEngine();
                // Exactly one engine comes back as a participant; it is not the gauntlet engine,
                // and the third engine stays available.
                Engine participant = Assert.Single(participants);
                Engine rest = engines.Single(e => e != gauntlet && e != participant);
                Assert.NotSame(gauntlet, participant);
                Assert.Equal(new[] { rest.NameWithSuffix }, available.Items.Cast<string>());

                // The combo box index follows the order of the engines list, which the next
                // assertion relies on.
                Get<ComboBox>(form, "engineComboBox").SelectedIndex = engines.IndexOf(rest);
                Assert.Same(rest, form.GetGauntletEngine());
                // The participant is unchanged, and the old gauntlet engine moves back to the
                // available list.
                Assert.Equal(new[] { participant }, participants);
                Assert.Equal(new[] { gauntlet.NameWithSuffix }, available.Items.Cast<string>());
            }
        }
    }
}
