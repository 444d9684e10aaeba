/*
 * Drives MainForm through reflection on its non-public fields and methods, the way the UI would.
 * One test writes a three-move KIF to a temp file, opens it and steps to the end, then compares
 * the result with a position built by hand. Another drags a pawn in position-edit mode by
 * replaying mouse events on the board. The remaining tests check that a changed board setting
 * survives closing and reopening the form. They also check that GetKomaPosition maps the centre of
 * every GetMasuRect square and stand cell back to the same coordinates in both board orientations.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Three moves in CRLF lines, ending with the bishop exchange on 2-2 with promotion.
        /// </summary>
        const string Kif =
            "手合割：平手\r\n" +
            "先手：先手\r\n" +
            "後手：後手\r\n" +
            "手数----指手---------消費時間--\r\n" +
            "   1 ７六歩(77)   ( 0:01/00:00:01)\r\n" +
            "   2 ３四歩(33)   ( 0:01/00:00:01)\r\n" +
            "   3 ２二角成(88) ( 0:01/00:00:02)\r\n";

        static T Get<T>(MainForm form, string name)
        {
            // GetField returns null for an unknown name, so a renamed field makes this throw
            // rather than read a wrong value.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static object Call(MainForm form, string name, params object[] args)
        {
            // A renamed method gives a null lookup here and the call throws.
            return typeof(MainForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        [Fact]
        public void OpenKifuFileAndStepToLastMoveShowsFinalPosition()
        {
            string path = Path.Combine(Path.GetTempPath(), "mainform-test.kif");
            // UTF8Encoding(true) writes a byte-order mark ahead of the text.
            File.WriteAllText(path, Kif, new UTF8Encoding(true));

            using (MainForm form = new MainForm())
            {
                form.Show();
                Call(form, "OpenKifuFile", path);
                // The last-move button jumps to the end of the loaded record.
                Get<ToolStripButton>(form, "toolLastMoveButton").PerformClick();

                Kyokumen expected = new Kyokumen();
                // Squares are suji*16+dan. The fourth argument is the captured piece (0 when
                // nothing is taken) and the fifth is the promotion flag.
                expected.Move(new Te(7 * 16 + 7, 7 * 16 + 6, Koma.SFU, 0, false));
                expected.Move(new Te(3 * 16 + 3, 3 * 16 + 4, Koma.GFU, 0, false));
                expected.Move(new Te(8 * 16 + 8, 2 * 16 + 2, Koma.SKA, Koma.GKA, true));

                Assert.Equal(3, Get<int>(form, "tesu"));
                // Comparing SFEN strings checks board, hands and side to move in one step.
                Assert.Equal(expected.GetSFENString(), Get<Kyokumen>(form, "kyokumen").GetSFENString());
                // The selected row index matches the move count of 3.
                Assert.Equal(3, Get<ListBox>(form, "kifuListBox").SelectedIndex);
                form.Close();
            }
        }

        [Fact]
        public void DraggingAPieceInPositionEditMovesIt()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Position-edit mode is entered first, and the drag below runs in that mode.
                Get<ToolStripMenuItem>(form, "startPositionEditToolStripMenuItem").PerformClick();
                Rectangle from = (Rectangle)Call(form, "GetMasuRect", 7, 7);
                Rectangle to = (Rectangle)Call(form, "GetMasuRect", 7, 5);
                // Centre points keep the hit test inside each square.
                Point fromPt = new Point(from.X + from.Width / 2, from.Y + from.Height / 2);
                Point toPt = new Point(to.X + to.Width / 2, to.Y + to.Height / 2);

                // Down, move, click, up is the order a real drag raises these events; each handler
                // gets null as sender.
                Call(form, "boardPictureBox_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, fromPt.X, fromPt.Y, 0));
                Call(form, "boardPictureBox_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, toPt.X, toPt.Y, 0));
                Call(form, "boardPictureBox_Click", null, System.EventArgs.Empty);
                Call(form, "boardPictureBox_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, toPt.X, toPt.Y, 0));

                Kyokumen kyokumen = Get<Kyokumen>(form, "kyokumen");
                // An emptied square reads as 0.
                Assert.Equal(0, kyokumen.GetKoma(7, 7));
                Assert.Equal(Koma.SFU, kyokumen.GetKoma(7, 5));
                form.Close();
            }
        }

        [Fact]
        public void PreferencesSavedOnQuitAreReadOnNextStart()
        {
            int boardNum;
            using (MainForm form = new MainForm())
            {
                boardNum = form.viewPref.BoardNum;
                // (boardNum + 1) % 4 always changes the value while keeping it within 0 to 3.
                form.viewPref.BoardNum = (boardNum + 1) % 4;
                form.Show();
                // Closing this form stores the preference, and the next form reads it back.
                form.Close();
            }
            using (MainForm form = new MainForm())
            {
                Assert.Equal((boardNum + 1) % 4, form.viewPref.BoardNum);
                // The original value is put back and saved again on close.
                form.viewPref.BoardNum = boardNum;
                form.Show();
                form.Close();
            }
        }

        [Fact]
        public void MousePositionOfEachSquareAndPieceStandIsFoundAgainInBothBoardDirections()
        {
            using (MainForm form = new MainForm())
            {
                FieldInfo rotated = typeof(MainForm).GetField("isBoardViewRotated", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (bool isRotated in new[] { false, true })
                {
                    // The private orientation flag is set directly, without going through any UI.
                    rotated.SetValue(form, isRotated);
                    // Suji 0 and 10 are the two piece stands with 7 cells each; suji 1 to 9 are
                    // board files with 9 ranks.
                    for (int suji = 0; suji <= 10; suji++)
                    {
                        for (int dan = 1; dan <= (suji == 0 || suji == 10 ? 7 : 9); dan++)
                        {
                            Rectangle rect = (Rectangle)Call(form, "GetMasuRect", suji, dan);
                            // Reflection writes ref or out values back into the args array, which
                            // is how args[2] and args[3] return the found suji and dan.
                            object[] args = { new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2), false, 0, 0 };
                            Assert.True((bool)typeof(MainForm).GetMethod("GetKomaPosition", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args));
                            Assert.Equal(suji, (int)args[2]);
                            Assert.Equal(dan, (int)args[3]);
                        }
                    }
                }
            }
        }
    }
}
