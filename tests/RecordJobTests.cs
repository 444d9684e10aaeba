/*
 * Opens a KIF record that has one variation in a real MainForm and checks the record jobs:
 * branches, save and reopen, copy and paste, make-game moves, auto replay, branch menu edits,
 * shared comments, saved positions and board images. Helpers reach private fields and methods by
 * reflection and feed the form synthetic mouse events in place of real input. Tree turns every
 * KifuInfo into one string, so a round trip is checked by comparing the strings from before and
 * after.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Shogidokoro.Tests
{
    /// <summary>
    /// 棋譜を開いて見る、保存、コピーと貼り付け、棋譜作成モードを MainForm から通す
    /// </summary>
    public class RecordJobTests
    {
        /// <summary>
        /// Get adds Public to these flags, so it finds public fields as well.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // 本譜: ▲７六歩 △３四歩 ▲２二角成 △同銀 ▲４五角打 △投了、変化: 3手目 ▲２六歩 △８四歩 ▲２五歩
        const string BranchKif =
            "手合割：平手\n先手：先手太郎\n後手：後手花子\n手数----指手---------消費時間--\n*開始局面のコメント\n" +
            "   1 ７六歩(77)   ( 0:03/00:00:03)\n*初手のコメント\n" +
            "   2 ３四歩(33)   ( 0:02/00:00:02)\n" +
            "   3 ２二角成(88) ( 0:01/00:00:04)\n" +
            "   4 同　銀(31)   ( 0:05/00:00:07)\n" +
            "   5 ４五角打     ( 0:00/00:00:04)\n" +
            "   6 投了         ( 0:10/00:00:17)\nまで5手で先手の勝ち\n\n" +
            "変化：3手\n   3 ２六歩(27)   ( 0:00/00:00:03)\n*変化のコメント\n" +
            "   4 ８四歩(83)   ( 0:01/00:00:03)\n   5 ２五歩(26)   ( 0:01/00:00:04)\n";

        static T Get<T>(MainForm form, string name)
        {
            return (T)typeof(MainForm).GetField(name, Private | BindingFlags.Public).GetValue(form);
        }

        static object Call(MainForm form, string name, params object[] args)
        {
            // Matches by name and parameter count only and invokes the first match. An exception
            // thrown inside arrives wrapped in TargetInvocationException.
            return typeof(MainForm).GetMethods(Private).First(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(form, args);
        }

        static MainForm OpenBranchKif()
        {
            string path = Path.Combine(Path.GetTempPath(), "record-job-test.kif");
            // The true argument writes a UTF-8 byte order mark before the text.
            File.WriteAllText(path, BranchKif, new UTF8Encoding(true));
            MainForm form = new MainForm();
            form.Show();
            // Loads the record directly, skipping the open dialog.
            Call(form, "OpenKifuFile", path);
            return form;
        }

        // 各変化の「親の番号/開始手数: 指し手 c=コメント t=消費時間」
        static string Tree(MainForm form)
        {
            List<KifuInfo> list = Get<List<KifuInfo>>(form, "kifuInfoList");
            // Each branch becomes "parent index/StartIndex: moves c=comments t=times". The main
            // line's parent is not in the list, so IndexOf gives -1, as in "-1/0: 7g7f ...". Null
            // moves print their type name, such as CHUDAN, and CRLF in comments becomes LF so that
            // comments compare equal after a round trip.
            return string.Join(" || ", list.Select(info => list.IndexOf(info.ParentKifuInfo) + "/" + info.StartIndex + ": " +
                string.Join(" ", info.MoveList.Select(te => te.IsNullMove ? te.NullMoveType.ToString() : KifuUtil.MoveToSFENString(te))) +
                " c=" + string.Join("|", info.KyokumenList.Select(k => k.Comment.Replace("\r\n", "\n"))) + " t=" + string.Join(",", info.TimeList)));
        }

        static void SelectMove(MainForm form, int index)
        {
            // Index n is the position after move n and 0 is the start. The tests show the comment
            // box following the selected index.
            Get<ListBox>(form, "kifuListBox").SelectedIndex = index;
        }

        // 棋譜一覧の手を右クリックして分岐メニューを作る
        static ContextMenuStrip RightClickMove(MainForm form, int index)
        {
            ListBox listBox = Get<ListBox>(form, "kifuListBox");
            Rectangle r = listBox.GetItemRectangle(index);
            // Presses the right button 5 pixels in from the left and halfway down the item,
            // calling the handler directly with those coordinates.
            Call(form, "kifuListBox_MouseDown", listBox, new MouseEventArgs(MouseButtons.Right, 1, r.X + 5, r.Y + r.Height / 2, 0));
            // The handler must have attached branchContextMenuStrip to the list box; that menu is
            // returned.
            Assert.Same(Get<ContextMenuStrip>(form, "branchContextMenuStrip"), listBox.ContextMenuStrip);
            return listBox.ContextMenuStrip;
        }

        static void ChooseBranch(MainForm form, ContextMenuStrip menu, int item)
        {
            // Shown so that Select can mark the item; the click handler, called directly, then
            // acts on the marked item.
            menu.Show(Get<ListBox>(form, "kifuListBox"), Point.Empty);
            menu.Items[item].Select();
            Call(form, "branchContextMenuStrip_Click", menu, EventArgs.Empty);
            menu.Close();
        }

        // 棋譜作成ダイアログで「分岐を作成する」を選んで OK を押す
        static void StartMakeGame(MainForm form, bool makeBranch)
        {
            // The dialog is modal, so PerformClick below blocks in its message loop; this timer
            // fires there, sets the check box and presses OK.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                MakeGameForm dialog = Application.OpenForms.OfType<MakeGameForm>().FirstOrDefault();
                if (dialog != null && dialog.Visible)
                {
                    // Stopped first so that a later tick cannot press OK again.
                    timer.Stop();
                    // Single throws unless the dialog has exactly one check box among its direct
                    // controls, which fails the test.
                    dialog.Controls.OfType<CheckBox>().Single().Checked = makeBranch;
                    dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }
            };
            timer.Start();
            Get<ToolStripMenuItem>(form, "makeGameToolStripMenuItem").PerformClick();
            // Disposed only after PerformClick has returned, that is, after the dialog has closed.
            timer.Dispose();
            Assert.Equal(BoardMode.MakeGame, Get<BoardMode>(form, "boardMode"));
        }

        static void DragPiece(MainForm form, int fromSuji, int fromDan, int toSuji, int toDan)
        {
            Rectangle from = (Rectangle)Call(form, "GetMasuRect", fromSuji, fromDan);
            Rectangle to = (Rectangle)Call(form, "GetMasuRect", toSuji, toDan);
            // Press and release points are the centres of the squares that GetMasuRect gives for
            // each suji and dan.
            Point a = new Point(from.X + from.Width / 2, from.Y + from.Height / 2);
            Point b = new Point(to.X + to.Width / 2, to.Y + to.Height / 2);
            // Replays a drag in order: down on the source, move to the target, click, then up on
            // the target, with a null sender.
            Call(form, "boardPictureBox_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, a.X, a.Y, 0));
            Call(form, "boardPictureBox_MouseMove", null, new MouseEventArgs(MouseButtons.Left, 0, b.X, b.Y, 0));
            Call(form, "boardPictureBox_Click", null, EventArgs.Empty);
            Call(form, "boardPictureBox_MouseUp", null, new MouseEventArgs(MouseButtons.Left, 1, b.X, b.Y, 0));
            // WaitUntil does not fail on a timeout; the asserts after the drag catch a board still
            // in Replay.
            WaitUntil(() => Get<BoardMode>(form, "boardMode") != BoardMode.Replay, 5);
        }

        static void WaitUntil(Func<bool> done, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // done is checked first, so a condition that already holds returns without pumping.
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        static string Sfen(MainForm form)
        {
            return Get<Kyokumen>(form, "kyokumen").GetSFENString();
        }

        [Fact]
        public void OpenedRecordStepsIntoTheBranchChosenInTheBranchMenu()
        {
            using (MainForm form = OpenBranchKif())
            {
                // The start position's comment is shown right after opening.
                Assert.Equal("開始局面のコメント", Get<RichTextBox>(form, "commentRichTextBox").Text);
                SelectMove(form, 3);
                // Item 1 of the menu for move 3 is the variation's move, so its comment replaces
                // the start comment.
                ChooseBranch(form, RightClickMove(form, 3), 1);
                Assert.Equal("変化のコメント", Get<RichTextBox>(form, "commentRichTextBox").Text);

                // Jumps to the last move of the branch now being viewed.
                Get<ToolStripButton>(form, "toolLastMoveButton").PerformClick();

                Assert.Equal(1, Get<int>(form, "currKifuInfoNum"));
                // Branch 1 at move 5: moves 1 and 2 from the main line, then the variation's moves
                // 3 to 5.
                Assert.Equal(5, Get<int>(form, "tesu"));
                Assert.Equal("lnsgkgsnl/1r5b1/p1pppp1pp/1p4p2/7P1/2P6/PP1PPPP1P/1B5R1/LNSGKGSNL w -", Sfen(form));
                Assert.EndsWith("*", (string)Get<ListBox>(form, "kifuListBox").Items[3]); // 選んだ変化の印
                form.Close();
            }
        }

        [Fact]
        public void SavedRecordOpensAgainWithItsBranchesCommentsAndTimes()
        {
            string path = Path.Combine(Path.GetTempPath(), "record-job-test-saved.kif");
            File.Delete(path);
            using (MainForm form = OpenBranchKif())
            {
                string tree = Tree(form);
                typeof(MainForm).GetField("currFilePath", Private).SetValue(form, path); // 名前を付けて保存のダイアログの代わり
                Get<ToolStripMenuItem>(form, "saveToolStripMenuItem").PerformClick();

                // Clearing before the reopen means the tree compared below comes only from the
                // saved file.
                Call(form, "ClearAllInfo");
                Call(form, "OpenKifuFile", path);

                Assert.Equal(tree, Tree(form));
                // The variation header must be written to the file.
                Assert.Contains("変化：3手", File.ReadAllText(path));
                form.Close();
            }
        }

        [Fact]
        public void CopiedRecordPastesBackTheSameRecord()
        {
            using (MainForm form = OpenBranchKif())
            {
                string tree = Tree(form);
                Get<ToolStripMenuItem>(form, "copyKifuKIFToolStripMenuItem").PerformClick();
                Call(form, "ClearAllInfo");
                // The move list is empty here, so the paste must rebuild everything, including the
                // player names.
                Assert.Empty(Get<List<Te>>(form, "moveList"));

                Get<ToolStripMenuItem>(form, "pasteToolStripMenuItem").PerformClick();

                Assert.Equal(tree, Tree(form));
                Assert.Equal("先手太郎", Get<Label>(form, "senteNameLabel").Text);
                form.Close();
            }
        }

        [Fact]
        public void MakeGameMoveThatDiffersFromTheNextMoveMakesABranch()
        {
            using (MainForm form = OpenBranchKif())
            {
                // Index 2 is after move 2, so the next move on the main line is move 3.
                SelectMove(form, 2);
                StartMakeGame(form, true);

                DragPiece(form, 6, 7, 6, 6); // ▲６六歩（次の手は ▲２二角成）

                List<KifuInfo> list = Get<List<KifuInfo>>(form, "kifuInfoList");
                // Three KifuInfos: the main line, the file's variation and the new branch at move
                // 3, whose parent is the main line.
                Assert.Equal(3, list.Count);
                KifuInfo made = list[Get<int>(form, "currKifuInfoNum")];
                Assert.Same(list[0], made.ParentKifuInfo);
                Assert.Equal(3, made.StartIndex);
                // The new branch's MoveList holds the shared moves 1 and 2 followed by the new
                // move.
                Assert.Equal("7g7f 3c3d 6g6f", string.Join(" ", made.MoveList.Select(KifuUtil.MoveToSFENString)));
                Assert.Equal(6, list[0].MoveList.Count); // 本譜はそのまま
                Assert.EndsWith("*", (string)Get<ListBox>(form, "kifuListBox").Items[3]);
                // Interrupt ends make-game mode before the form closes.
                Get<ToolStripButton>(form, "toolInterruptButton").PerformClick();
                form.Close();
            }
        }

        [Fact]
        public void AutoReplayStepsToTheLastMoveAtTheReplaySpeed()
        {
            using (MainForm form = OpenBranchKif())
            {
                ViewPref viewPref = Get<ViewPref>(form, "viewPref");
                bool animate = viewPref.AnimateMove;
                int speed = viewPref.ReplaySpeed;
                viewPref.AnimateMove = false;
                viewPref.ReplaySpeed = 0; // 250ミリ秒ごと
                // The new ReplaySpeed takes effect only after ReplaySpeedToInterval. With
                // animation off, each step waits only for the interval.
                Call(form, "ReplaySpeedToInterval");

                Stopwatch watch = Stopwatch.StartNew();
                // The forward button starts auto replay from the start position.
                Get<ToolStripButton>(form, "toolForwardMoveButton").PerformClick();
                Assert.Equal(BoardMode.Replay, Get<BoardMode>(form, "boardMode"));
                WaitUntil(() => Get<BoardMode>(form, "boardMode") == BoardMode.Normal, 10);
                watch.Stop();

                Assert.Equal(6, Get<int>(form, "tesu"));
                // Six steps at 250 ms each take 1500 ms, so the lower bound is 1400 ms with 100 ms
                // slack; the upper bound allows up to 1 s per step.
                Assert.InRange(watch.ElapsedMilliseconds, 6 * 250 - 100, 6 * 1000);
                viewPref.AnimateMove = animate;
                viewPref.ReplaySpeed = speed;
                form.Close();
            }
        }

        [Fact]
        public void BranchMenuMovesAVariationUpToTheMainLineAndDeletesIt()
        {
            using (MainForm form = OpenBranchKif())
            {
                SelectMove(form, 3);
                ContextMenuStrip menu = RightClickMove(form, 3);
                ((ToolStripMenuItem)menu.Items[1]).DropDownItems[0].PerformClick(); // ２六歩 > この変化を上へ移動

                List<KifuInfo> list = Get<List<KifuInfo>>(form, "kifuInfoList");
                // The variation that moved up replaces the main line's moves from move 3 on.
                Assert.Equal("7g7f 3c3d 2g2f 8c8d 2f2e", string.Join(" ", list[0].MoveList.Select(KifuUtil.MoveToSFENString)));
                Assert.Equal(1, Get<int>(form, "currKifuInfoNum")); // 見ている ２二角成 の変化はそのまま

                // Built again because the branch order has changed.
                menu = RightClickMove(form, 3);
                ((ToolStripMenuItem)menu.Items[1]).DropDownItems.Cast<ToolStripItem>().Last().PerformClick(); // ２二角成 > この変化を削除

                // Only the main line is left, and the view falls back to it at move 3, whose
                // comment is now the one from the former variation.
                Assert.Single(list);
                Assert.Equal(0, Get<int>(form, "currKifuInfoNum"));
                Assert.Equal(3, Get<int>(form, "tesu"));
                Assert.Equal("変化のコメント", Get<RichTextBox>(form, "commentRichTextBox").Text);
                form.Close();
            }
        }

        [Fact]
        public void CommentUpdatedOnASharedPositionReachesEveryBranch()
        {
            using (MainForm form = OpenBranchKif())
            {
                SelectMove(form, 2);
                RichTextBox comment = Get<RichTextBox>(form, "commentRichTextBox");
                comment.Text = "共通のコメント";
                // The position after move 2 is shared by every branch because the variation starts
                // at move 3, so the update must reach all of them.
                Get<Button>(form, "updateCommentButton").PerformClick();

                List<KifuInfo> list = Get<List<KifuInfo>>(form, "kifuInfoList");
                Assert.All(list, info => Assert.Equal("共通のコメント", info.KyokumenList[2].Comment));
                // An entry whose position has a comment gets * right after the move number, as in
                // "   2*".
                Assert.Equal("   2*", ((string)Get<ListBox>(form, "kifuListBox").Items[2]).Substring(0, 5));

                SelectMove(form, 1);
                Get<Button>(form, "deleteCommentButton").PerformClick();
                // Deleting also reaches every branch, and the * becomes a space.
                Assert.All(list, info => Assert.Equal("", info.KyokumenList[1].Comment));
                Assert.Equal("   1 ", ((string)Get<ListBox>(form, "kifuListBox").Items[1]).Substring(0, 5));
                form.Close();
            }
        }

        [Fact]
        public void MakeGameMoveAlreadyInAVariationGoesToItInsteadOfRepeatingIt()
        {
            using (MainForm form = OpenBranchKif())
            {
                SelectMove(form, 2);
                StartMakeGame(form, true);

                // The variation already begins with this move, so the form switches to branch 1 at
                // move 3 and adds no third KifuInfo.
                DragPiece(form, 2, 7, 2, 6); // ▲２六歩 は変化にある

                Assert.Equal(2, Get<List<KifuInfo>>(form, "kifuInfoList").Count);
                Assert.Equal(1, Get<int>(form, "currKifuInfoNum"));
                Assert.Equal(3, Get<int>(form, "tesu"));
                Get<ToolStripButton>(form, "toolInterruptButton").PerformClick();
                form.Close();
            }
        }

        [Fact]
        public void MakeGameWithoutBranchesCutsTheRecordAtTheMove()
        {
            using (MainForm form = OpenBranchKif())
            {
                SelectMove(form, 2);
                StartMakeGame(form, false);

                DragPiece(form, 6, 7, 6, 6);
                Get<ToolStripButton>(form, "toolInterruptButton").PerformClick();

                // Without branches the record is cut after the new move and the interrupt adds
                // CHUDAN. The old moves keep times 3 and 2, while the new move and CHUDAN get 0,
                // and the first two positions keep their comments.
                Assert.Equal("-1/0: 7g7f 3c3d 6g6f CHUDAN c=開始局面のコメント|初手のコメント||| t=3,2,0,0", Tree(form));
                Assert.Equal(BoardMode.Normal, Get<BoardMode>(form, "boardMode"));
                form.Close();
            }
        }

        [Fact]
        public void SavedPositionOpensAsThatPositionWithoutTheMoves()
        {
            string path = Path.Combine(Path.GetTempPath(), "record-job-test-position.bod");
            using (MainForm form = OpenBranchKif())
            {
                SelectMove(form, 4);
                string sfen = Sfen(form);
                // The text from MakeBoardString is saved under a .bod name and reopened through
                // the same OpenKifuFile path.
                File.WriteAllText(path, (string)Call(form, "MakeBoardString", KifuType.KIF, true), Encoding.UTF8);

                Call(form, "OpenKifuFile", path);

                Assert.Equal(sfen, Sfen(form));
                // One list entry means the starting position only, with no moves.
                Assert.Single(Get<ListBox>(form, "kifuListBox").Items);
                form.Close();
            }
        }

        [Fact]
        public void CopiedBoardImageStaysOnTheClipboardAfterTheCopy()
        {
            using (MainForm form = OpenBranchKif())
            {
                Get<ToolStripMenuItem>(form, "copyBoardImageToolStripMenuItem").PerformClick();
                // The check runs after a message pump so that it sees the clipboard once the copy
                // handler's queued work is done.
                Application.DoEvents();

                // Mono は貼り付けを求められた時に画像を読むので、コピーした画像が破棄されていると例外になる
                Assert.True(Clipboard.ContainsImage());
                form.Close();
            }
        }
    }
}
