/*
 * Drives the analysis, problem and game-making settings dialogs through their real controls and
 * checks what they write back into the preference objects and path lists. ShowAndClickOk hooks the
 * dialog's Shown event to fill in controls and press OK. Its timer reads and closes any message
 * box the OK button raises. It then returns that text and the dialog result. MakeFolder builds
 * fresh temp folders of empty record files so the consecutive-mode tests can check which files are
 * listed. Assertions placed after each using block inspect the preferences once the form is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Shogidokoro.Properties;
using Xunit;

namespace Shogidokoro.Tests
{
    public class AnalysisDialogTests
    {
        // 実在するファイルをエンジンのパスにする (存在確認だけに使われる)
        static readonly string EnginePath = typeof(AnalysisDialogTests).Assembly.Location;

        static T Find<T>(Form form, string name) where T : Control
        {
            // Controls.Find with true also searches nested containers. Indexing [0] throws when no
            // control has that name, so a renamed control fails the test at once.
            return (T)form.Controls.Find(name, true)[0];
        }

        // ダイアログを開き、表示されたら act で入力して OK を押す。
        // OK で警告が出ればそれを閉じてメッセージを返し、ダイアログは Cancel で閉じる。
        static string ShowAndClickOk(Form form, Action act, out DialogResult result)
        {
            // Stays null unless the timer catches a message box, which is what the passing tests
            // assert.
            string message = null;
            form.Shown += (s, e) =>
            {
                act();
                // PerformClick runs the dialog's OK validation synchronously. If that opens a
                // modal message box, the box's own message loop keeps firing this timer, so the
                // Tick handler can close the box and let PerformClick return.
                Timer timer = new Timer { Interval = 100 };
                timer.Tick += (s2, e2) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            timer.Stop();
                            // Message boxes are recognized by runtime type name, and their text is
                            // read from the private msgbox_text field by reflection.
                            message = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                            f.Close();
                            return;
                        }
                    }
                };
                timer.Start();
                Find<Button>(form, "okButton").PerformClick();
                // By now any box has been closed or none appeared, so the timer is no longer
                // needed.
                timer.Stop();
                // When OK was refused, the dialog is still open with DialogResult None. Setting
                // Cancel ends ShowDialog so the test cannot hang; the refusal tests then see
                // Cancel as the result.
                if (form.Visible && form.DialogResult == DialogResult.None)
                {
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            // Blocks until a DialogResult is set. The Shown handler above runs inside this modal
            // loop.
            result = form.ShowDialog();
            return message;
        }

        static string MakeFolder(params string[] files)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a folder of
            // its own.
            string dir = Path.Combine(Path.GetTempPath(), "analysis-dialog-" + Guid.NewGuid().ToString("N"));
            foreach (string file in files)
            {
                string path = Path.Combine(dir, file);
                // Creating the parent of each file, rather than dir alone, also makes subfolders
                // such as "sub" for "sub/d.kif".
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
            }
            return dir;
        }

        [Fact]
        public void ConsecutiveAnalyzeOkAdoptsSettingsAndListsGamesWithoutAnalysisFile()
        {
            // Expected listing traced: a.kif is skipped because a.kfk exists and don't-overwrite
            // is on, b.kif is listed, c.csa is not KIF, and sub/d.kif lies in a subfolder while
            // SearchSubfolders stays false, leaving only b.kif.
            string dir = MakeFolder("a.kif", "a.kfk", "b.kif", "c.csa", "sub/d.kif");
            var pref = new AnalyzeGamePref();
            // E1 has a missing file and E2 the existing one, and index 1 selects E2, so the
            // adopted engine path must be EnginePath.
            var engines = new List<Engine> { new Engine("E1", "", "", "/nonexistent/e1"), new Engine("E2", "", "", EnginePath) };
            var paths = new List<string>();
            using (var form = new AnalyzeGameForm(pref, engines, paths))
            {
                string message = ShowAndClickOk(form, () =>
                {
                    Find<ComboBox>(form, "engineComboBox").SelectedIndex = 1;
                    Find<NumericUpDown>(form, "timeUpDown").Value = 7;
                    Find<TextBox>(form, "pathTextBox").Text = dir;
                    Find<CheckBox>(form, "kifCheckBox").Checked = true;
                    Find<CheckBox>(form, "dontOverwriteCheckBox").Checked = true;
                }, out DialogResult result);

                Assert.Null(message);
                Assert.Equal(DialogResult.OK, result);
                Assert.True(form.IsAdopted());
            }
            Assert.Equal(EnginePath, pref.Engine.Path);
            Assert.Equal(7, pref.TimePerMove);
            Assert.Equal(dir, pref.SearchPath);
            Assert.True(pref.IsKIF && !pref.IsCSA && pref.DontOverwrite && !pref.SearchSubfolders);
            Assert.Equal(new[] { Path.Combine(dir, "b.kif") }, paths);
        }

        [Fact]
        public void ConsecutiveAnalyzeWithMissingFolderIsRefused()
        {
            // The empty act leaves this missing folder in place, so OK must answer
            // NoSearchLocation and adopt nothing.
            var pref = new AnalyzeGamePref { SearchPath = "/nonexistent/kifu", IsKIF = true };
            var paths = new List<string>();
            using (var form = new AnalyzeGameForm(pref, new List<Engine> { new Engine("E", "", "", EnginePath) }, paths))
            {
                string message = ShowAndClickOk(form, () => { }, out DialogResult result);

                Assert.Equal(Resources.NoSearchLocation, message);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.False(form.IsAdopted());
            }
            Assert.Equal("", pref.Engine.Path);
            Assert.Empty(paths);
        }

        [Fact]
        public void AnalyzeGameOkAdoptsCurrentPositionScope()
        {
            var pref = new AnalyzeGamePref();
            // A null path list opens the dialog for a single game, so no folder is checked.
            using (var form = new AnalyzeGameForm(pref, new List<Engine> { new Engine("E", "", "", EnginePath) }, null))
            {
                ShowAndClickOk(form, () => Find<RadioButton>(form, "currentRadioButton").Checked = true, out DialogResult result);
                Assert.Equal(DialogResult.OK, result);
            }
            Assert.False(pref.FromStartingPosition);
            Assert.Equal(EnginePath, pref.Engine.Path);
        }

        [Fact]
        public void AnalyzeOkAdoptsTimeLimit()
        {
            var pref = new ProblemPref();
            // With the last argument true, the test expects the dialog titled Resources.Analyze.
            using (var form = new ProblemForm(pref, new List<Engine> { new Engine("E", "", "", EnginePath) }, null, true))
            {
                string message = ShowAndClickOk(form, () =>
                {
                    Find<RadioButton>(form, "limitRadioButton").Checked = true;
                    Find<NumericUpDown>(form, "minuteUpDown").Value = 1;
                    Find<NumericUpDown>(form, "secondUpDown").Value = 30;
                }, out DialogResult result);

                Assert.Null(message);
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(Resources.Analyze, form.Text);
            }
            Assert.False(pref.IsInfinite);
            // 1 minute and 30 seconds combine into 90.
            Assert.Equal(90, pref.LimitTime);
            Assert.Equal(EnginePath, pref.Engine.Path);
        }

        [Fact]
        public void ProblemWithZeroTimeLimitIsRefused()
        {
            var pref = new ProblemPref();
            using (var form = new ProblemForm(pref, new List<Engine> { new Engine("E", "", "", EnginePath) }, null, false))
            {
                // Only the limit radio button changes, so the time stays at the value that draws
                // TimeZeroNotAllowedProblem, and IsInfinite keeps its default true.
                string message = ShowAndClickOk(form, () => Find<RadioButton>(form, "limitRadioButton").Checked = true, out DialogResult result);

                Assert.Equal(Resources.TimeZeroNotAllowedProblem, message);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.False(form.IsAdopted());
            }
            Assert.True(pref.IsInfinite);
        }

        [Fact]
        public void ProblemWithMissingEngineFileIsRefusedAndTheEngineRemoved()
        {
            // The only engine points at a missing file. The test expects the error to name it, the
            // engine to be removed from the list, and OK to end up disabled.
            var pref = new ProblemPref { Engine = new Engine("Gone", "", "", "/nonexistent/engine") };
            var engines = new List<Engine> { pref.Engine };
            using (var form = new ProblemForm(pref, engines, null, false))
            {
                string message = ShowAndClickOk(form, () => { }, out DialogResult result);

                Assert.Equal(string.Format(Resources.EngineNotExist, "Gone"), message);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.False(Find<Button>(form, "okButton").Enabled);
                Assert.True(form.IsAdopted());
            }
            Assert.Empty(engines);
            Assert.Equal("", pref.Engine.Path);
        }

        [Fact]
        public void ConsecutiveProblemOkListsProblemsWithoutSavedAnswer()
        {
            string dir = MakeFolder("a.kif", "a.csa", "b.kif", "c.ki2");
            // SavedType CSA means a problem counts as answered when a .csa of the same name
            // exists.
            var pref = new ProblemPref { Engine = new Engine("E", "", "", EnginePath), SavedType = KifuType.CSA };
            var paths = new List<string>();
            using (var form = new ProblemForm(pref, new List<Engine> { pref.Engine }, paths, false))
            {
                string message = ShowAndClickOk(form, () =>
                {
                    // Traced with the folder above: a.kif has a.csa and don't-overwrite is on, so
                    // it is skipped; b.kif is listed; c.ki2 is not KIF.
                    Find<TextBox>(form, "pathTextBox").Text = dir;
                    Find<CheckBox>(form, "kifCheckBox").Checked = true;
                    Find<CheckBox>(form, "dontOverwriteCheckBox").Checked = true;
                }, out DialogResult result);

                Assert.Null(message);
                Assert.Equal(DialogResult.OK, result);
            }
            Assert.Equal(KifuType.CSA, pref.SavedType);
            Assert.True(pref.IsKIF && !pref.IsKI2 && pref.DontOverwrite);
            Assert.Equal(new[] { Path.Combine(dir, "b.kif") }, paths);
        }

        [Fact]
        public void MakeGameOkAdoptsBranchSetting()
        {
            var pref = new MakeGamePref();
            using (var form = new MakeGameForm(pref))
            {
                ShowAndClickOk(form, () => Find<CheckBox>(form, "makeBranchCheckBox").Checked = false, out DialogResult result);
                Assert.Equal(DialogResult.OK, result);
            }
            Assert.False(pref.MakeBranch);
        }

        [Fact]
        public void VersionsCompareByNumberNotByText()
        {
            // Compared as text, "4.10.0" would sort below "4.9.1" because '1' precedes '9'.
            // Compared by number, 10 beats 9, and equal versions are not greater.
            Assert.True(VersionUtil.GreaterThan("4.10.0", "4.9.1"));
            Assert.False(VersionUtil.GreaterThan("4.3.1", "4.3.1"));
        }
    }
}
