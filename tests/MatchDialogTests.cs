/*
 * Tests MatchForm's OK handling, the copying of time settings into MatchInfo, TimeInfo's clock
 * arithmetic and a PromoteForm click. OK is pressed through ClickOk, which calls the private
 * handler while a timer watches for a MessageBoxForm, records its text and closes it. A null
 * result means no warning, and the dialog then carries DialogResult.OK. A message means the dialog
 * stays at None. Engines point at existing files such as /bin/sh, or at a missing path to trigger
 * the file check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    public class MatchDialogTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Get<T>(object obj, string name)
        {
            // Reads a non-public instance field of any object by name.
            return (T)obj.GetType().GetField(name, Private).GetValue(obj);
        }

        /// <summary>
        /// OK ボタンを押し、出た警告の文面を返す (出なければ null)
        /// </summary>
        static string ClickOk(Form form)
        {
            string message = null;
            // Ticks come from the UI thread's message loop, so they can fire during okButton_Click
            // only while something inside it pumps messages, as a shown modal box does.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    // The dialog under test is skipped, and the box is matched by its type name.
                    if (f != form && f.GetType().Name == "MessageBoxForm")
                    {
                        timer.Stop();
                        // msgbox_text holds the shown text; closing the box lets the OK handler go
                        // on and return.
                        message = (string)f.GetType().GetField("msgbox_text", Private).GetValue(f);
                        f.Close();
                        return;
                    }
                }
            };
            timer.Start();
            form.GetType().GetMethod("okButton_Click", Private).Invoke(form, new object[] { null, EventArgs.Empty });
            // If no box appeared, the timer is still running here; it is stopped and message stays
            // null.
            timer.Stop();
            return message;
        }

        static MatchPref EnginePref(List<Engine> engines)
        {
            MatchPref pref = new MatchPref();
            // The first list entry plays sente and the second plays gote.
            pref.SenteHumanEngine.PlayerType = PlayerType.Engine;
            pref.SenteHumanEngine.Engine = engines[0];
            pref.GoteHumanEngine.PlayerType = PlayerType.Engine;
            pref.GoteHumanEngine.Engine = engines[1];
            return pref;
        }

        [Fact]
        public void MatchFormOkAdoptsEngineToEngineMatchWithByoyomi()
        {
            var engines = new List<Engine> { new Engine("A", "", "", "/bin/sh"), new Engine("B", "", "", "/bin/ls") };
            var timePref = new TimePref { AvailableTime = 600, ByoyomiTime = 10, AddTimeType = AddTimeType.Byoyomi };
            var matchPref = EnginePref(engines);

            using (var form = new MatchForm(matchPref, timePref, new MatchOptionPref(), new AutoSavePref(), engines, 0, 0, 0, true))
            {
                form.Show();
                Assert.Null(ClickOk(form));
                // An accepted OK closes with DialogResult.OK.
                Assert.Equal(DialogResult.OK, form.DialogResult);

                MatchInfo info = form.matchInfo;
                // Two engine players make the match type EngineToEngine.
                Assert.Equal(MatchType.EngineToEngine, info.MatchType);
                Assert.Same(engines[0], info.HumanEngines[0].Engine);
                Assert.Same(engines[1], info.HumanEngines[1].Engine);
                Assert.True(info.ResetPosition);
                Assert.Equal(Teaiwari.Hirate, info.Teaiwari);
                Assert.Equal(600, info.AvailableTime);
                Assert.Equal(10, info.ByoyomiTime);
                // With byoyomi chosen, no increment is carried.
                Assert.Equal(0, info.IncrementTime);
                // A default MatchPref yields a single game.
                Assert.Equal(1, info.SeriesGames);
            }
        }

        [Fact]
        public void MatchFormRefusesZeroTimeWithZeroByoyomi()
        {
            var engines = new List<Engine> { new Engine("A", "", "", "/bin/sh"), new Engine("B", "", "", "/bin/ls") };
            // Zero main time with zero byoyomi leaves no thinking time at all.
            var timePref = new TimePref { AvailableTime = 0, ByoyomiTime = 0, AddTimeType = AddTimeType.Byoyomi };

            using (var form = new MatchForm(EnginePref(engines), timePref, new MatchOptionPref(), new AutoSavePref(), engines, 0, 0, 0, true))
            {
                form.Show();
                Assert.Equal(Properties.Resources.TimeAndByoyomiZeroNotAllowed, ClickOk(form));
                // DialogResult.None shows the dialog stayed open after the warning.
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }

        [Fact]
        public void MatchFormRefusesEngineWhoseFileIsGone()
        {
            var gone = new Engine("Gone", "", "", "/nonexistent/engine");
            var engines = new List<Engine> { gone, new Engine("B", "", "", "/bin/ls") };
            var timePref = new TimePref { AvailableTime = 600, AddTimeType = AddTimeType.Byoyomi };

            using (var form = new MatchForm(EnginePref(engines), timePref, new MatchOptionPref(), new AutoSavePref(), engines, 0, 0, 0, true))
            {
                form.Show();
                // The warning names the engine by NameWithSuffix.
                Assert.Equal(string.Format(Properties.Resources.EngineNotExist, gone.NameWithSuffix), ClickOk(form));
                Assert.Equal(DialogResult.None, form.DialogResult);
                // The missing engine is also removed from the engine list passed in.
                Assert.DoesNotContain(gone, engines);
            }
        }

        [Fact]
        public void MatchFormFromCurrentPositionRefusesWhenTimeIsUsedUp()
        {
            var engines = new List<Engine> { new Engine("A", "", "", "/bin/sh"), new Engine("B", "", "", "/bin/ls") };
            var matchPref = EnginePref(engines);
            // With ResetPosition false, the match continues from the position described by the
            // constructor's numeric arguments.
            matchPref.ResetPosition = false;
            var timePref = new TimePref { AvailableTime = 60, ByoyomiTime = 0, AddTimeType = AddTimeType.Byoyomi };
            // LoseTimeout makes running out of time a loss.
            var optionPref = new MatchOptionPref { LoseTimeout = true };

            // 先手が 60 秒使った局面から、秒読みなしの時間切れ負けでは始められない
            using (var form = new MatchForm(matchPref, timePref, optionPref, new AutoSavePref(), engines, 2, 60, 5, true))
            {
                form.Show();
                Assert.Equal(Properties.Resources.CannotStartBecauseOfTime, ClickOk(form));
                Assert.Equal(DialogResult.None, form.DialogResult);
            }
        }

        [Fact]
        public void TimePrefSetsByoyomiClockAndSeparatePrefSetsEachSidesIncrement()
        {
            var byoyomi = new MatchInfo();
            // ByoyomiTime 30 goes to both sides, while IncrementTime 5 is dropped because the type
            // is Byoyomi.
            new TimePref { AvailableTime = 300, ByoyomiTime = 30, IncrementTime = 5, AddTimeType = AddTimeType.Byoyomi }.SetToMatchInfo(byoyomi);
            Assert.Equal(300, byoyomi.AvailableTime);
            Assert.Equal(30, byoyomi.GoteByoyomiTime);
            Assert.Equal(30, byoyomi.ByoyomiTime);
            Assert.Equal(0, byoyomi.IncrementTime);

            var increment = new MatchInfo();
            new SeparateTimePref
            {
                SenteAvailableTime = 600, GoteAvailableTime = 300,
                SenteIncrementTime = 10, GoteIncrementTime = 20, AddTimeType = AddTimeType.Increment
            }.SetToMatchInfo(increment);
            // In increment mode each side keeps its own main time and increment, and byoyomi is
            // left at 0.
            Assert.Equal(300, increment.GoteAvailableTime);
            Assert.Equal(10, increment.SenteIncrementTime);
            Assert.Equal(20, increment.GoteIncrementTime);
            Assert.Equal(0, increment.ByoyomiTime);
            Assert.Equal(AddTimeType.Increment, increment.AddTimeType);
        }

        [Fact]
        public void TimeInfoCountsEachSidesSpentTimeAndElapsedSeconds()
        {
            var timeInfo = new TimeInfo();
            // AddToSpentTime returns the side's running total: sente 3, then gote 7, then sente 3
            // + 5 = 8.
            Assert.Equal(3, timeInfo.AddToSpentTime(3, true));
            Assert.Equal(7, timeInfo.AddToSpentTime(7, false));
            Assert.Equal(8, timeInfo.AddToSpentTime(5, true));
            // Gote's total is untouched by sente's additions.
            Assert.Equal(7, timeInfo.GoteSpentTime);

            timeInfo.ByoCount = 4;
            // A PrevTime 5.5 seconds back gives a span of exactly 5 seconds, so fractions are cut
            // off rather than rounded.
            timeInfo.PrevTime = DateTime.Now.AddSeconds(-5.5);
            Assert.Equal(TimeSpan.FromSeconds(5), timeInfo.GetTimeSpan());

            // ByoCount is reset and PrevTime is set to now, so the elapsed span reads zero
            // straight away.
            timeInfo.ClearByoCountAndSetPrevTime();
            Assert.Equal(0, timeInfo.ByoCount);
            Assert.Equal(TimeSpan.Zero, timeInfo.GetTimeSpan());
        }

        [Fact]
        public void PromoteFormClickOnRightPieceDoesNotPromote()
        {
            var bitmap = new Bitmap(40, 44);
            // The same 40 by 44 bitmap is passed in all three piece slots.
            using (var form = new PromoteForm(new Bitmap(400, 400), bitmap, bitmap, bitmap, new Point(0, 0), false))
            {
                form.Show();
                // OnMouseDown is called directly with a left click at (60, 20).
                form.GetType().GetMethod("OnMouseDown", Private).Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 60, 20, 0) });
                // isPromoted stays false after that click.
                Assert.False(form.isPromoted);
            }
        }
    }
}
