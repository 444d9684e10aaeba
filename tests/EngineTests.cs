/*
 * Covers engine registration, USI option editing and setoption output, suffix validation, parsing
 * of engine info lines into ThinkInfo, and round-robin pairing in the tournament dialog. The fake
 * engines are bash scripts in fresh temp folders. They answer "usi" with fixed id and option lines
 * and exit on "quit". RunWithDialogs starts a timer before the action, so modal forms it opens are
 * handled while the action blocks. It then pumps messages until a condition holds or 15 seconds
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Shogidokoro.Properties;
using Xunit;

namespace Shogidokoro.Tests
{
    public class EngineTests
    {
        // usi に答える偽のエンジン (check, spin, combo, button, string, filename を1つずつ)
        static readonly string[] OptionLines =
        {
            "option name UseBook type check default true",
            "option name Threads type spin default 1 min 1 max 64",
            "option name Style type combo default Normal var Aggressive var Normal var Defensive",
            "option name ClearHash type button",
            "option name Greeting type string default hello world",
            "option name BookFile type filename default <empty>",
        };

        static string MakeEngineScript(string name = "fake-engine")
        {
            string dir = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // Each reply line gets its own single-quoted echo, so the script prints the two id
            // lines, the six options and then usiok, in that order.
            string answer = string.Join("", new[] { "id name Fake Engine 1.0", "id author Taro Yamada" }
                .Concat(OptionLines).Concat(new[] { "usiok" }).Select(l => "echo '" + l + "'; "));
            // The loop reads stdin line by line, answers only usi and quit, and ignores every
            // other command.
            File.WriteAllText(path, "#!/bin/bash\nwhile read line; do\n case \"$line\" in\n  usi) " + answer +
                ";;\n  quit) exit 0;;\n esac\ndone\n");
            return path;
        }

        // action を実行し、cond が成り立つまでメッセージを回す。その間に開いたモーダル画面は onDialog に渡す
        // (メッセージボックスならその文字列を messages に記録して閉じる)
        static void RunWithDialogs(Action action, Func<bool> cond, Action<Form> onDialog, List<string> messages)
        {
            // The handled set makes each modal form get processed once, even if it is still open
            // on later ticks.
            var handled = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Only modal forms are considered. HashSet.Add returns false for a form
                    // already seen.
                    if (!f.Modal || !handled.Add(f))
                    {
                        continue;
                    }
                    // Message boxes are recognized here by having a private msgbox_text field, not
                    // by type name.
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
            // Runs after the timer starts, because the action can show a modal box and not return
            // until it closes.
            action();
            Stopwatch sw = Stopwatch.StartNew();
            while (!cond() && sw.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            timer.Stop();
            Assert.True(cond(), "timeout");
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        // エンジン登録 (usi の答えを読む) → 設定画面の各オプション → 対局開始時の setoption
        [Fact]
        public void RegisteredEngineOptionsBecomeSetoptionLines()
        {
            string path = MakeEngineScript();
            var engineList = new List<Engine>();
            var messages = new List<string>();
            using (MainForm mainForm = new MainForm()) // デバッグウィンドウ (エンジンとの通信記録) をつなぐ
            using (EngineManageForm form = new EngineManageForm(engineList))
            {
                form.Show();
                // Registration ends with one EngineRegistered box, so waiting for one message
                // means it finished.
                RunWithDialogs(() => form.AddEngine(path), () => messages.Count == 1, null, messages);

                Engine engine = Assert.Single(engineList);
                Assert.Equal("Fake Engine 1.0", engine.Name);
                Assert.Equal("Taro Yamada", engine.Author);
                Assert.Equal(path, engine.Path);
                Assert.Equal(string.Format(Resources.EngineRegistered, "Fake Engine 1.0"), messages[0]);

                // 設定: 設定画面で値を変えて OK
                bool optionFormShown = false;
                // The wait also requires configureButton to be enabled again after the option form
                // is answered.
                RunWithDialogs(Find<Button>(form, "configureButton").PerformClick, () => optionFormShown && Find<Button>(form, "configureButton").Enabled, f =>
                {
                    Assert.IsType<USIOptionForm>(f);
                    // Option controls are looked up by the option names from the usi reply.
                    Find<CheckBox>(f, "UseBook").Checked = false;
                    Find<NumericUpDown>(f, "Threads").Value = 4;
                    Find<ComboBox>(f, "Style").SelectedIndex = 0;
                    Find<TextBox>(f, "Greeting").Text = "good luck";
                    Find<TextBox>(f, "BookFile").Text = "/tmp/book.db";
                    // The button option gets a control but carries no value.
                    Assert.Single(f.Controls.Find("ClearHash", true));
                    Find<Button>(f, "okButton").PerformClick();
                    optionFormShown = true;
                }, messages);

                // 対局開始時にエンジンへ送る setoption
                ProcessInfo processInfo = new ProcessInfo(engine, null);
                // The expected list begins with USI_Ponder and USI_Hash, then the edited options
                // in declaration order. Style index 0 gives Aggressive, the first var. The
                // ClearHash button yields no line, and the spaces in Greeting pass through
                // unchanged.
                processInfo.OptionStrList.AddRange(OptionLines);
                Assert.Equal(new[]
                {
                    "setoption name USI_Ponder value true",
                    "setoption name USI_Hash value 256",
                    "setoption name UseBook value false",
                    "setoption name Threads value 4",
                    "setoption name Style value Aggressive",
                    "setoption name Greeting value good luck",
                    "setoption name BookFile value /tmp/book.db",
                }, processInfo.GetOptionStrList(true));
            }
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        // 名前に空白のあるシェルスクリプトのエンジンも起動して登録できる
        [Fact]
        public void EngineScriptWithSpaceInNameIsRegistered()
        {
            // The space in the script name checks that the path is started as one argument.
            string path = MakeEngineScript("fake engine");
            var engineList = new List<Engine>();
            var messages = new List<string>();
            using (MainForm mainForm = new MainForm())
            using (EngineManageForm form = new EngineManageForm(engineList))
            {
                form.Show();
                RunWithDialogs(() => form.AddEngine(path), () => messages.Count == 1, null, messages);
                Assert.Equal(string.Format(Resources.EngineRegistered, "Fake Engine 1.0"), messages[0]);
            }
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void SuffixWithInvalidCharIsRefused()
        {
            var messages = new List<string>();
            bool valid = true;
            // The test expects "/" to be rejected with a box naming that character and a false
            // return.
            RunWithDialogs(() => valid = EngineManageForm.IsValidSuffix("a/b"), () => messages.Count == 1, null, messages);
            Assert.False(valid);
            Assert.Equal(string.Format(Resources.NotUseForSuffix, "/"), messages[0]);
        }

        // 思考情報: 先手エンジンの評価値 (cp) と読み筋
        [Fact]
        public void InfoLineBecomesThinkInfo()
        {
            ThinkInfo info = new ThinkInfo();
            // Depth and seldepth join as "12/18", nodes get thousand separators, and the USI PV is
            // shown in Japanese notation while GetPvStr keeps the raw moves.
            info.AddInfo("info depth 12 seldepth 18 time 2500 nodes 1234567 nps 493827 score cp 123 pv 7g7f 3c3d",
                "", "", new Kyokumen(), true, 16, true, 3);
            Assert.Equal("12/18", info.GetInfoItem(InfoItem.Depth));
            Assert.Equal("1,234,567", info.GetInfoItem(InfoItem.Nodes));
            Assert.Equal("123", info.GetInfoItem(InfoItem.Score));
            Assert.Equal(123, info.GetScore());
            Assert.Equal("▲７六歩(77)△３四歩(33)", info.GetInfoItem(InfoItem.Pv));
            Assert.Equal("7g7f 3c3d", info.GetPvStr());
        }

        // 後手エンジンの詰みの評価値は先手から見た符号で表示する
        [Fact]
        public void GoteMateScoreIsShownFromSente()
        {
            ThinkInfo info = new ThinkInfo();
            // The gote engine reports mate -5, and the displayed score is expected as "+Mate:5".
            info.AddInfo("info depth 5 score mate -5 pv 3c3d", "", "", new Kyokumen(Haichi.Hirate, 32), false, 32, true, 0);
            Assert.Equal("+Mate:5", info.GetInfoItem(InfoItem.Score));
            Assert.Equal(-100000, info.GetScore());
        }

        static TournamentForm MakeTournamentForm(List<Engine> participants, List<List<TournamentPair>> rounds)
        {
            var engines = new[] { "A", "B", "C" }.Select(n => new Engine(n, "", "", "/engines/" + n)).ToList();
            TournamentForm form = new TournamentForm(new TournamentPref(), new TimePref(), new MatchOptionPref(),
                new AutoSavePref(), engines, participants, rounds);
            form.Show();
            return form;
        }

        // 総当たり: 参加エンジンが奇数なら各回に1つ休みができ、どの2つも1度ずつ当たる
        [Fact]
        public void RoundRobinOfThreeEnginesPairsEachTwoOnce()
        {
            var participants = new List<Engine>();
            var rounds = new List<List<TournamentPair>>();
            using (TournamentForm form = MakeTournamentForm(participants, rounds))
            {
                for (int i = 0; i < 3; i++)
                {
                    // Selecting index 0 and adding, three times, must yield three participants.
                    Find<ListBox>(form, "availableEngineListBox").SelectedIndex = 0;
                    Find<Button>(form, "addEngineButton").PerformClick();
                }
                Assert.Equal(3, participants.Count);
                // With three engines there are three rounds of one pair each. Sorting the names
                // inside each pair and then the pairs gives AB, AC and BC, so each two engines
                // meet once whatever the order or side.
                Assert.Equal(3, rounds.Count);
                Assert.All(rounds, r => Assert.Single(r));
                var pairs = rounds.Select(r => string.Concat(new[] { r[0].Engine1.Name, r[0].Engine2.Name }.OrderBy(n => n))).OrderBy(p => p);
                Assert.Equal(new[] { "AB", "AC", "BC" }, pairs);
            }
        }

        [Fact]
        public void TournamentWithoutParticipantIsRefused()
        {
            var messages = new List<string>();
            using (TournamentForm form = MakeTournamentForm(new List<Engine>(), new List<List<TournamentPair>>()))
            {
                // OK with no participants must show NoParticipant and leave DialogResult at None,
                // so the dialog stays open.
                RunWithDialogs(Find<Button>(form, "okButton").PerformClick, () => messages.Count == 1, null, messages);
                Assert.Equal(Resources.NoParticipant, messages[0]);
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }
    }
}
