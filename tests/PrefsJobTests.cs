/*
 * Drives a real MainForm through five paths: saving preferences on quit, the layout in position
 * edit, the view settings dialog, game results and the update check at start. The base class keeps
 * the real preference files out of the way. Get reads private fields by reflection and Click fires
 * menu items. WhileModal handles dialogs by polling open forms from a WinForms timer, which keeps
 * ticking inside a modal dialog's own message loop. The update test points the site address at a
 * local HttpListener that serves a version file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    // 設定ファイル (Application.StartupPath の XML) を書き換えるので、前後で退避・復元する
    public class PrefsJobTests : PrefFilesRestored
    {
        /// <summary>
        /// Looks the field up on the runtime type; if the name is wrong, GetField returns null and
        /// the call throws, so the test fails.
        /// </summary>
        static T Get<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        static void Click(MainForm form, string menuItem)
        {
            // PerformClick runs the item's Click handlers synchronously, so a modal dialog opened
            // by a handler blocks here until it closes.
            Get<ToolStripItem>(form, menuItem).PerformClick();
        }

        // モーダルで開くフォームTが出たら onShown を呼び、閉じる
        static bool WhileModal<T>(Action open, Func<T, bool> onShown) where T : Form
        {
            // seen is written in the tick handler and read in the loop below; both run on the UI
            // thread.
            bool seen = false;
            Stopwatch sw = Stopwatch.StartNew();
            Timer timer = new Timer { Interval = 50 };
            // Ticks are dispatched by whichever message loop is running, including a modal
            // dialog's loop, so this reaches a form that open() has not returned from yet.
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    T t = f as T;
                    // When onShown returns false the form stays open and polling goes on; the
                    // update test relies on this to wait until the label shows the version.
                    if (t != null && t.Visible && onShown(t))
                    {
                        seen = true;
                        // onShown may already have closed the form, for example by clicking OK, so
                        // Close runs only if the form is still visible.
                        if (t.Visible) t.Close();
                        return;
                    }
                }
            };
            timer.Start();
            // If open() returns before a matching form is handled, the loop below pumps messages
            // so the timer can still fire, for up to 10 seconds.
            open();
            while (!seen && sw.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            timer.Stop();
            // A false result means no matching form was handled in time; callers assert on it.
            return seen;
        }

        [Fact]
        public void PrefsSavedOnQuitAreReadByNextStart()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.viewPref.BoardNum = 2;
                form.viewPref.HighlightLastMove = false;
                // The second MainForm is never shown, so both asserts check values it loaded while
                // being constructed from what the quit saved.
                Click(form, "quitToolStripMenuItem");
            }
            using (MainForm form = new MainForm())
            {
                Assert.Equal(2, form.viewPref.BoardNum);
                Assert.False(form.viewPref.HighlightLastMove);
            }
        }

        [Fact]
        public void KyoochiLayoutInPositionEditBecomesTheStartingPosition()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Entering position edit, laying out the setup and leaving edit again must make
                // the laid-out board both the current position and entry 0 of kyokumenList.
                Click(form, "startPositionEditToolStripMenuItem");
                Click(form, "initKyoochiToolStripMenuItem");
                Click(form, "startPositionEditToolStripMenuItem");

                // In SFEN, " w -" means white to move with no pieces in hand.
                string expected = "lnsgkgsn1/1r5b1/ppppppppp/9/9/9/PPPPPPPPP/1B5R1/LNSGKGSNL w -";
                Assert.Equal(BoardMode.Normal, form.BoardMode);
                Assert.Equal(expected, Get<Kyokumen>(form, "kyokumen").GetSFENString());
                Assert.Equal(expected, Get<List<Kyokumen>>(form, "kyokumenList")[0].GetSFENString());
                form.Close();
            }
        }

        [Fact]
        public void ViewPrefFormOkChangesBoardOfTheWindow()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.True(WhileModal<ViewPrefForm>(() => Click(form, "viewPrefFormToolStripMenuItem"), f =>
                {
                    // Index 1 selects the second board image; the pixel check below compares the
                    // drawing with boardBitmaps[1].
                    Get<ComboBox>(f, "boardComboBox").SelectedIndex = 1;
                    Get<CheckBox>(f, "highlightCheckBox").Checked = false;
                    Get<Button>(f, "okButton").PerformClick();
                    return true;
                }));

                Assert.Equal(1, form.viewPref.BoardNum);
                Assert.False(form.viewPref.HighlightLastMove);
                Rectangle komadai = Get<Rectangle>(form, "goteKomadaiRect");
                Bitmap board = Get<Bitmap[]>(form, "boardBitmaps")[1];
                // Pixel (5,5) of board bitmap 1 must equal the pixel 5 pixels into goteKomadaiRect
                // on baseBitmap, which shows the redraw used the newly chosen board.
                Assert.Equal(board.GetPixel(5, 5), Get<Bitmap>(form, "baseBitmap").GetPixel(komadai.X + 5, komadai.Y + 5));
                form.Close();
            }
        }

        [Fact]
        public void ResignedHumanGameAppearsInGameResultList()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.True(WhileModal<MatchForm>(() => Click(form, "normalMatchToolStripMenuItem"), f =>
                {
                    // The match dialog is accepted with its default settings.
                    Get<Button>(f, "okButton").PerformClick();
                    return true;
                }));
                Assert.Equal(BoardMode.Match, form.BoardMode);
                Get<ToolStripButton>(form, "toolResignButton").PerformClick();
                // Stopping resultTimer keeps its ticks from running during the rest of the test.
                Get<Timer>(form, "resultTimer").Stop();

                int rows = 0;
                string result = "";
                Assert.True(WhileModal<GameResultForm>(() => Click(form, "gameResultToolStripMenuItem"), f =>
                {
                    DataGridView grid = Get<DataGridView>(f, "gameResultDataGridView");
                    rows = grid.Rows.Count;
                    // Column 3 of the only row holds the result text, which must contain the Human
                    // resource string.
                    result = (string)grid.Rows[0].Cells[3].Value;
                    return true;
                }));
                Assert.Equal(1, rows);
                Assert.Contains(Properties.Resources.Human, result);
                form.Close();
            }
        }

        [Fact]
        public void UpdateCheckAtStartReportsNewerVersionFromSite()
        {
            // Binding port 0 lets the system choose a free port. The probe is stopped at once so
            // that HttpListener can take the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // ShogidokoroURL is a public static field. Reflection swaps in the local address, and
            // the finally block puts the original back.
            FieldInfo urlField = typeof(Const).GetField("ShogidokoroURL", BindingFlags.Public | BindingFlags.Static);
            object orgUrl = urlField.GetValue(null);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // Answers exactly one request: the version file path gets "4.3.3\n" with status 200,
            // and any other path gets an empty 404.
            listener.BeginGetContext(ar =>
            {
                HttpListenerContext ctx = listener.EndGetContext(ar);
                byte[] body = Encoding.ASCII.GetBytes(ctx.Request.Url.AbsolutePath == "/version/ShogidokoroWin.txt" ? "4.3.3\n" : "");
                ctx.Response.StatusCode = body.Length > 0 ? 200 : 404;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);
            try
            {
                urlField.SetValue(null, "http://127.0.0.1:" + port + "/");
                using (MainForm form = new MainForm())
                {
                    string info = "";
                    // The update form must appear from Show alone, that is, from the check at
                    // startup. Returning false until the label contains the version keeps polling
                    // while the check runs.
                    Assert.True(WhileModal<UpdateForm>(() => form.Show(), f =>
                    {
                        info = Get<Label>(f, "infoLabel").Text;
                        return info.Contains("4.3.3");
                    }));
                    Assert.Contains("4.3.3", info);
                    form.Close();
                }
            }
            finally
            {
                // Restored even when the test fails, because the static field would otherwise send
                // later tests to a closed port.
                urlField.SetValue(null, orgUrl);
                listener.Close();
            }
        }
    }
}
