/*
 * Lets the user move shogi pieces on the board picture box, either by dragging or by clicking once
 * to pick a piece up and again to put it down, and turns each placement into a position edit or a
 * recorded move. MouseMove redraws the carried piece, Click toggles click-to-move and can pick up
 * several pieces from a hand, and MouseUp checks the target against the precomputed legal moves
 * and commits the result. Every step reads and writes the shared moveKomaInfo, the current
 * kyokumen, the ply counter tesu and the parallel kyokumenList, moveList, timeList and
 * kifuListBox. These lists must grow and shrink together. Helpers keep them in step while
 * branching into variations, inserting engine lines and updating clocks and the engine or server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Media;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// メインフォームを表すクラスです。
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// マウスドラッグで駒を移動しているときの処理。
        /// </summary>
        private void boardPictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // ダブルクリックとドラッグの判別、誤操作防止のため。
            Rectangle dragArea = new Rectangle(
                moveKomaInfo.MouseDownPt.X - SystemInformation.DragSize.Width / 2,
                moveKomaInfo.MouseDownPt.Y - SystemInformation.DragSize.Height / 2,
                SystemInformation.DragSize.Width,
                SystemInformation.DragSize.Height);

            // A drag starts only once the pointer leaves the system drag rectangle centred on the
            // mouse-down point. With a 4x4 drag size and mouse-down at (100,100), the rectangle
            // covers 98..101 on each axis, so a move to (102,100) starts a drag and small jitter
            // during a click does not.
            if (moveKomaInfo.IsMouseDown && moveKomaInfo.IsPositionValid && !moveKomaInfo.MovingNow && !moveKomaInfo.DraggingNow && !dragArea.Contains(e.Location))
            {
                moveKomaInfo.DraggingNow = true;
            }

            // Nothing follows the pointer unless a piece was picked up by click or a drag has
            // begun.
            if (!moveKomaInfo.MovingNow && !moveKomaInfo.DraggingNow)
            {
                return;
            }
            // 無効な領域を再描画中なら、処理しない。
            if (moveKomaInfo.RedrawInvalidRect)
            {
                // The flag is set just before Invalidate below, so while one repaint is still
                // pending, later mouse events are dropped. This limits redraws to the paint rate
                // instead of queuing one per event.
                return;
            }

            //--- 前フレームの情報を保存する ---//

            // 移動中の駒の場所。
            moveKomaInfo.MovingKomaRect = new Rectangle(
                e.X - komaSize.Width / 2, e.Y - komaSize.Height / 2, komaSize.Width, komaSize.Height);

            // 駒が動いた領域。
            if (moveKomaInfo.MovingKomaCount < 2)
            {
                // Joining the previous and new piece rectangles lets one invalidation erase the
                // old image and draw the new one.
                moveKomaInfo.InvalidRect = Rectangle.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
            }
            else
            {
                // When more than one piece is carried, both rectangles are widened to two piece
                // widths to the right, so the extra area used while carrying several pieces is
                // repainted as well. For a 40x44 piece, each becomes 80x44 at the same location.
                Rectangle tmpPrevRect = new Rectangle(moveKomaInfo.MovingKomaPrevRect.Location, new Size(komaSize.Width * 2, komaSize.Height));
                Rectangle tmpRect = new Rectangle(moveKomaInfo.MovingKomaRect.Location, new Size(komaSize.Width * 2, komaSize.Height));
                moveKomaInfo.InvalidRect = Rectangle.Union(tmpPrevRect, tmpRect);
            }
            // Kept so that the next mouse event can join its rectangle with this one.
            moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;

            //--- 領域を再描画する ---//
            Rectangle visibleRect = Rectangle.Intersect(moveKomaInfo.InvalidRect, boardPictureBox.ClientRectangle);
            // 表示上で駒の移動が見えなくなったら、領域を無効化しない。
            if (visibleRect.Width <= 0 || visibleRect.Height <= 0)
            {
                // If the changed area lies fully outside the control, no invalidation is posted
                // and RedrawInvalidRect stays false, so the next event is still processed.
                return;
            }
            // 無効な領域を再描画中であることを示す。
            moveKomaInfo.RedrawInvalidRect = true;
            // Invalidate only queues a paint of this area; the flag set above stays on until it is
            // cleared elsewhere.
            boardPictureBox.Invalidate(moveKomaInfo.InvalidRect);
        }

        /// <summary>
        /// 将棋盤クリック移動対局での、クリック時の処理。
        /// </summary>
        private void boardPictureBox_Click(object sender, EventArgs e)
        {
            // A click counts only when a piece was grabbed and no drag took place, so the end of a
            // drag does not also toggle click-to-move.
            if (moveKomaInfo.IsPositionValid == true && moveKomaInfo.DraggingNow == false)
            {
                // The first click picks the piece up and the second click puts it down.
                moveKomaInfo.MovingNow = !moveKomaInfo.MovingNow;
                // 盤面編集モードでの持ち駒上のクリックで、一つずつ持って移動できるように準備する。
                if (moveKomaInfo.MovingNow && boardMode == BoardMode.Edit)
                {
                    // A FromSuji of 0 or boardGap marks a piece taken from a hand rather than from
                    // a board square.
                    if (moveKomaInfo.FromSuji == 0 || moveKomaInfo.FromSuji == boardGap)
                    {
                        if ((ModifierKeys & Keys.Shift) == Keys.Shift)
                        {
                            // With Shift held while picking up from a hand in edit mode, every
                            // copy of that piece in the hand is carried. The count is read here
                            // and is lowered by one each time a piece is placed.
                            moveKomaInfo.MovingKomaCount = kyokumen.CountMochigoma(moveKomaInfo.MovingKoma);
                            if (moveKomaInfo.MovingKomaCount > 1)
                            {
                                // The back bitmap, count image and erased hand are prepared only
                                // when two or more are carried. A single piece goes through the
                                // normal one-piece path.
                                moveKomaInfo.MovingKomaPrevRect = MakeMovingBackBitmap
                                    (moveKomaInfo.FromSuji, moveKomaInfo.FromDan, moveKomaInfo.MovingKoma, true);
                                MakeMovingKomaCountBitmap();
                                EraseMochigoma(moveKomaInfo.MovingKoma);
                                // Records that the hand was blanked, so MouseUp can repaint it if
                                // nothing ends up being placed.
                                moveKomaInfo.MochigomaErased = true;
                            }
                        }
                    }
                }
            }
            // マウスの押下とドラッグの状態を解除する。
            moveKomaInfo.IsMouseDown = false;
            moveKomaInfo.DraggingNow = false;
        }

        /// <summary>
        /// 将棋盤クリック移動対局でのマウスボタンを離した時の処理。
        /// </summary>
        private void boardPictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            // 棋譜解析中や対局をサーバに接続して行っている時にクリックしてもなにも処理しない。
            if (IsKomaMovingWithMouse())
            {
                return;
            }
            // 駒を移動していなければ、なにも処理しない。
            if (moveKomaInfo.IsPositionValid == false)
            {
                return;
            }

            // These three results decide after the switch whether the board is refreshed and
            // whether the carried piece stays picked up.
            bool isMoveSucceeded = false;
            bool isMoveValid = false;
            bool isMoveKomaInfoChanged = false;

            // 移動方法の処理。
            // 左クリックでの処理。移動先の位置が有効かどうか確かめる。
            int toSuji, toDan;
            // Only a left-button release over a position that GetKomaPosition accepts is acted on.
            // Other releases fall through to the cleanup below.
            if (e.Button == MouseButtons.Left && GetKomaPosition(e.Location, true, out toSuji, out toDan))
            {
                // 移動先。
                int to = toSuji * 16 + toDan;
                // 移動元。
                int from = moveKomaInfo.FromSuji * 16 + moveKomaInfo.FromDan;

                // Stays 0 in edit mode and is filled by AddMoveWithMouse only when a move is
                // recorded.
                byte addedKoma = 0; // 対局モードで、この手によって取る駒。
                bool isMakeGamePrevBoardClear = false;

                switch (boardMode)
                {
                    // 盤面編集モードでの処理。
                    case BoardMode.Edit:
                        if (kyokumenList.Count > 0)
                        {
                            // Editing the position while a game record exists needs confirmation.
                            // If the user declines, the break leaves both the board and the record
                            // unchanged.
                            if (!ConfirmClearKifuList())
                            {
                                break;
                            }
                            ClearAllInfo(false);
                            // 初期局面からの編集という状態にする。
                            SetCurrFilePath("");
                            // Remembers that the record was just reset, so the whole board bitmap
                            // is redrawn instead of only the two changed squares.
                            isMakeGamePrevBoardClear = true;
                            EnableControls();
                        }
                        // 統合されることにより空になるかどうかを表す値。
                        bool fromMochigomaErased = moveKomaInfo.MovingKomaCount < 2;

                        // The Shift and Control states stored in moveKomaInfo are passed to Edit
                        // along with the packed origin and target.
                        bool isEdited = kyokumen.Edit(from, to, moveKomaInfo.IsShiftDown, moveKomaInfo.IsControlDown, ref fromMochigomaErased);
                        {
                            // 盤面バッファを更新する。
                            if (isEdited)
                            {
                                if (isMakeGamePrevBoardClear)
                                {
                                    // After the record reset the whole board is redrawn; otherwise
                                    // UpdateCurrentBitmap touches only the origin and target
                                    // squares.
                                    DrawCurrentBitmap();
                                }
                                else
                                {
                                    UpdateCurrentBitmap(from, to, moveKomaInfo.MovingKoma, addedKoma);
                                }
                            }
                            if ((isEdited) && fromMochigomaErased)
                            {
                                // One piece from a multi-piece carry has been placed.
                                // isMoveKomaInfoChanged then lets the cleanup below pick up the
                                // next one automatically.
                                moveKomaInfo.MovingKomaCount--;
                                isMoveKomaInfoChanged = true;

                                // 持ち駒全部を打つ局面編集を反映するため
                                if (isMakeGamePrevBoardClear && moveKomaInfo.MovingKomaCount > 0)
                                {
                                    bool isShiftDown = (ModifierKeys & Keys.Shift) == Keys.Shift;
                                    bool isControlDown = (ModifierKeys & Keys.Control) == Keys.Control;
                                    // If Shift or Control changed since the pieces were picked up,
                                    // the stored state and the carried bitmap are updated to match
                                    // the keys now held.
                                    if (moveKomaInfo.IsShiftDown != isShiftDown || moveKomaInfo.IsControlDown != isControlDown)
                                    {
                                        moveKomaInfo.IsShiftDown = isShiftDown;
                                        moveKomaInfo.IsControlDown = isControlDown;
                                        ChangeMovingKomaBitmapWithKey();
                                    }
                                }
                            }
                        }
                        break;

                    // 通常対局、棋譜作成、棋譜解析モードでの処理。
                    case BoardMode.Match:
                    case BoardMode.MakeGame:
                    case BoardMode.Analyze:
                        // コントロール上につかんで置いて初めて、盤面を更新する。
                        if (toSuji >= 1 && toSuji <= 9)
                        {
                            // 持ち駒から打つ場合。
                            int tmpFrom = from;
                            if (moveKomaInfo.FromSuji == 0 || moveKomaInfo.FromSuji == boardGap) {
                                // Drops are looked up in the legal move list with origin 0,
                                // whatever hand area the piece came from.
                                tmpFrom = 0;
                            }

                            // 移動先にある駒。
                            byte capturedKoma = kyokumen.GetKoma(toSuji, toDan);
                            // 指し手が合法かどうかを検査する。
                            Te move = null;
                            // IsMoveValid may open the promotion dialog, and it fills move only
                            // when it returns true.
                            isMoveValid = IsMoveValid(tmpFrom, to, moveKomaInfo.MovingKoma, capturedKoma, ref move);

                            if (isMoveValid)
                            {
                                // The last argument is set only when the move was sent to a
                                // server. Local updates and the piece sound happen only when it
                                // stays false.
                                AddMoveWithMouse(move, ref addedKoma, ref isMoveSucceeded);

                                // サーバに手を送信していなければ、盤面を更新する。
                                if (!isMoveSucceeded)
                                {
                                    // 盤面を更新する。
                                    if (((boardMode == BoardMode.Match && !MoveUtil.IsNullMoveLast(moveList)) ||
                                        (boardMode == BoardMode.MakeGame && !makeGamePref.MakeBranch && tesu == moveList.Count &&
                                        tesu > 0 && !moveList[tesu - 1].IsNullMove)))
                                    {
                                        UpdateCurrentBitmap(from, to, moveKomaInfo.MovingKoma, addedKoma);
                                    }

                                    // The piece sound plays only if it is enabled and its
                                    // temporary file exists. SoundPlayer.Play plays it
                                    // asynchronously.
                                    if (viewPref.PlayKomaoto && File.Exists(komaotoTempPath[viewPref.KomaotoNum]))
                                    {
                                        SoundPlayer soundPlayer = new SoundPlayer(komaotoTempPath[viewPref.KomaotoNum]);
                                        soundPlayer.Play();
                                    }
                                }
                                // 人間 vs サーバでは、指せない手を指した状態になってしまうことがあるので、指してから操作を抑制する。
                                else if (matchInfo.MatchType == MatchType.HumanToNetwork)
                                {
                                    // Resign and enter-king stay disabled after a move is sent in
                                    // a human-versus-server game.
                                    toolResignButton.Enabled = false;
                                    toolEnterKingButton.Enabled = false;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Cleared so the next drag can post invalidations again.
            moveKomaInfo.RedrawInvalidRect = false;

            // 編集モードでの最後の駒を持ち駒上のクリックで動かすための準備。
            // または編集モードで駒が移動しない時（持ち駒が取り消された時、反則手の時）は何もしない。
            if (moveKomaInfo.MochigomaErased && !isMoveKomaInfoChanged)
            {
                moveKomaInfo.MovingKomaCount = 0;
                DrawCurrentBitmap(tesu, false);
            }

            // 画像を再表示する条件
            if (boardMode == BoardMode.Edit ||
                (boardMode == BoardMode.Match && !isMoveSucceeded && !MoveUtil.IsNullMoveLast(moveList)) ||
                (boardMode == BoardMode.MakeGame && (!isMoveValid || (tesu == moveList.Count && tesu > 0 && !moveList[tesu - 1].IsNullMove))) ||
                (boardMode == BoardMode.Analyze && !isMoveValid))
            {
                boardPictureBox.Refresh();
            }

            // 次に移動できるかどうか。
            moveKomaInfo.IsPositionValid = false;
            // 編集モードで隣に駒を置いた時には、取ろうとしていた駒が見えないので、移動中と見えないように再描画する
            if (boardMode == BoardMode.Edit)
            {
                // In edit mode, if pieces are still carried after one was placed, the next one is
                // picked up again from the same origin. It stays in click-to-move state, so each
                // further click places one more.
                if (isMoveKomaInfoChanged && moveKomaInfo.MovingKomaCount > 0)
                {
                    moveKomaInfo.IsPositionValid = true;
                    // 次に駒を置いた時に移動できるように準備する。
                    moveKomaInfo.MovingKomaPrevRect = MakeMovingBackBitmap
                                (moveKomaInfo.FromSuji, moveKomaInfo.FromDan, moveKomaInfo.MovingKoma, true);
                    // 持っている駒の枚数表示。
                    if (moveKomaInfo.MovingKomaCount > 1)
                    {
                        MakeMovingKomaCountBitmap();
                    }
                    moveKomaInfo.MovingNow = true;
                }
            }

        }

        /// <summary>
        /// 持ち駒の右クリックメニューで項目を選んだ時の処理。
        /// </summary>
        private void pieceContextMenuStrip_Click(object sender, EventArgs e)
        {
            // Finds the one highlighted menu item and applies it, then stops looping.
            for (int i = 0; i < pieceContextMenuStrip.Items.Count; i++)
            {
                ToolStripItem item = pieceContextMenuStrip.Items[i];
                if (item.Selected)
                {
                    if (kyokumenList.Count > 0)
                    {
                        // If the user declines clearing the record, the loop ends without a
                        // change, but the menu is still emptied and detached below.
                        if (!ConfirmClearKifuList())
                        {
                            break;
                        }
                        ClearAllInfo(false);
                        SetCurrFilePath("");
                        EnableControls();
                    }

                    // 100より大きい値は、枚数 * 100 + 駒を表す。
                    if ((int)item.Tag > 100)
                    {
                        byte koma = (byte)((int)item.Tag % 100);
                        int count = (int)item.Tag / 100;
                        kyokumen.MoveMochigoma(koma, count);
                    }
                    else
                    {
                        kyokumen.MoveAllMochigoma((byte)(int)item.Tag);
                    }
                    // The whole board is redrawn because hand contents changed outside the normal
                    // move path.
                    DrawCurrentBitmap();
                    break;
                }
            }
            // The menu is emptied and removed from the board after every use, so it has to be
            // built again before the next right-click.
            pieceContextMenuStrip.Items.Clear();
            boardPictureBox.ContextMenuStrip = null;
            pieceContextMenuStrip.Hide();
        }

        /// <summary>
        /// マウス操作で指した手を追加する。
        /// </summary>
        /// <param name="te">指した手。</param>
        /// <param name="addedKoma">この手によって持ち駒に加わる駒。</param>
        /// <param name="sendMoveToServer">手をサーバに送信したかどうか。</param>
        private void AddMoveWithMouse(Te te, ref byte addedKoma, ref bool sendMoveToServer)
        {
            // Record-making and analysis only extend the local record. Engine matches and server
            // games are handled in the later branches.
            if (boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
            {
                // 既存の指し手や変化に移動しただけでなく、新しく手を追加したかどうか。
                bool isNewMove = true;
                // With branching on, or in analysis, a move in the middle of the record may follow
                // the recorded move, switch to an existing variation, or start a new one. It does
                // not overwrite anything.
                if ((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == BoardMode.Analyze)
                {
                    moveKomaInfo.RedrawInvalidRect = false;
                    // グラフの表示を更新するかどうか。
                    bool updateGraph = true;
                    // The move count before the change is kept so the controls can be enabled
                    // after the first move of an empty record.
                    int prevMoveCount = moveList.Count;
                    if (tesu == moveList.Count)
                    {
                        // 最終局面なら、そのまま追加する。
                        AddMove(te, 0, false);
                        kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
                        SetTebanLabel();
                    }
                    else if (te.Equals(moveList[tesu]))
                    {
                        // 次の指し手と同じなら、次の局面に進む。
                        isSelectedIndexChangeable = true;
                        // Same as the next recorded move, so the list selection moves forward one
                        // entry with isSelectedIndexChangeable set first. No move or variation is
                        // created.
                        kifuListBox.SelectedIndex = kifuListBox.SelectedIndex + 1;
                        isNewMove = false;
                        updateGraph = false;
                    }
                    else
                    {
                        int nextTesu = tesu + 1;
                        // Looks for an existing variation that plays te at ply nextTesu; -1 means
                        // there is none.
                        int sameKifuInfoNum = KifuInfoUtil.GetSameKifuInfoNum(kifuInfoList, kifuInfoList[currKifuInfoNum], nextTesu, te);
                        if (sameKifuInfoNum != -1)
                        {
                            // 同じ手の変化があれば、その変化に移動する。
                            isSelectedIndexChangeable = true;
                            SetCurrentKifuInfoList(sameKifuInfoNum, true, false, 1, 0);
                            isNewMove = false;
                        }
                        else if (tesu == moveList.Count - 1 && moveList[tesu].IsNullMove && moveList[tesu].NullMoveType == NullMoveType.CHUDAN)
                        {
                            // 次が中断なら、中断を消して手を追加する。
                            RemoveRangeKyokumen(nextTesu, true, false);
                            AddMove(te, 0, false);
                            kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
                            SetTebanLabel();
                            AddBranchMark();
                        }
                        else
                        {
                            // 新しい変化を作成する。
                            KifuInfo newKifuInfo = new KifuInfo(kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(nextTesu - 1), nextTesu);
                            currKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, currKifuInfoNum, nextTesu);
                            kifuInfoList.Insert(currKifuInfoNum, newKifuInfo);
                            newKifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
                            // The lists already come from the new variation, so only the list box
                            // is trimmed from nextTesu and the clock totals recomputed before the
                            // move is appended.
                            RemoveRangeKyokumen(nextTesu, false, false);
                            AddMove(te, 0, false);
                            kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
                            SetTebanLabel();
                            string line = (string)kifuListBox.Items[kifuListBox.Items.Count - 1];
                            // The new variation's first move is marked with an asterisk in the
                            // move list.
                            line += "*";
                            kifuListBox.Items[kifuListBox.Items.Count - 1] = line;
                        }
                    }

                    if (updateGraph)
                    {
                        // The first move of an empty record enables the controls that need moves
                        // to exist.
                        if (prevMoveCount == 0)
                        {
                            EnableControls();
                        }
                        graphControl.ChangeShowMoves(moveList, tesu);
                        analyzeGameResultForm.ChangeShowMoves(moveList, tesu);
                    }
                }
                else
                {
                    AddMove(te, 0, false);
                    kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
                    SetTebanLabel();
                }

                // Legal moves are recomputed for the side now to move. IsMoveValid checks against
                // this array, and a count of 0 is used here to detect mate.
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                addedKoma = te.CaptureToAddedKoma();

                // 棋譜作成モードで詰んだら、詰みを追加する。
                if (boardMode == BoardMode.MakeGame && isNewMove && possibleMoves == 0 && kyokumen.IsCheck)
                {
                    UpdateCurrentBitmap(te);
                    boardPictureBox.Refresh();
                    AddNullMove(NullMoveType.TSUMI, 0, false);
                    if (makeGamePref.MakeBranch)
                    {
                        // AddNullMove raised tesu past the mate entry. Lowering it keeps the
                        // current ply on the mating move so branching can go on.
                        tesu--;
                        return;
                    }
                    isSelectedIndexChangeable = true;
                    kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
                    // Without branching, the record is closed and the board goes back to normal
                    // mode.
                    SetBoardMode(BoardMode.Normal);
                    return;
                }
            }
            else if (IsHumanMatchWithoutServer())
            {
                AddMove(te);
                AddScoreIfEngine(-1, te);
                SetTebanLabel();
                CheckSennichite();
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                addedKoma = te.CaptureToAddedKoma();

                // 終局の判定。
                if (possibleMoves == 0 && matchInfo.MatchType == MatchType.HumanToHuman)
                {
                    SetGameEndInfo(EndReason.Mate);
                }
                // With draw adjudication on, the game is declared a draw once the ply count
                // reaches DrawMoves. With a limit of 256, that happens on ply 256.
                if (matchInfo.MatchType != MatchType.HumanToNetwork && !matchInfo.IsGameEnded &&
                    matchOptionPref.AdjudicateDraw && tesu >= matchOptionPref.DrawMoves)
                {
                    SetGameEndInfo(EndReason.Jishogi, true);
                }
                // Loss on time is checked here only for sudden-death settings, with no byoyomi and
                // no increment. It uses the spent time of the side to move after this move.
                if (matchInfo.MatchType != MatchType.HumanToNetwork && !matchInfo.IsGameEnded &&
                    matchOptionPref.LoseTimeout && matchInfo.ByoyomiTime == 0 && matchInfo.IncrementTime == 0)
                {
                    int spentTime = kyokumen.IsTurnSente ? timeInfo.SenteSpentTime : timeInfo.GoteSpentTime;
                    if (matchInfo.AvailableTime - spentTime <= 0)
                    {
                        SetGameEndInfo(EndReason.Timeup);
                    }
                }
                if (!matchInfo.IsGameEnded)
                {
                    ResetByoyomiZeroIfNeeded();
                    EnableMatchControls();
                }

                if (matchInfo.MatchType == MatchType.HumanToNetwork)
                {
                    // In a human-versus-server game the move is only sent, and end handling is
                    // left to the server exchange. sendMoveToServer is not set in this path.
                    SendMoveToNetwork(te);
                    return;
                }

                if (matchInfo.IsGameEnded)
                {
                    UpdateCurrentBitmap(te);
                    boardPictureBox.Refresh();
                    // Mate and repetition add their own null move types. Repetition also writes
                    // the repetition comment; adjudicated draw and time loss write their own end
                    // comments.
                    if (matchInfo.EndReason != EndReason.Jishogi && matchInfo.EndReason != EndReason.Timeup)
                    {
                        bool isSennichite = matchInfo.EndReason == EndReason.Sennichite || matchInfo.EndReason == EndReason.OuteSennichite;
                        AddNullMove(isSennichite ? NullMoveType.SENNICHITE : NullMoveType.TSUMI);
                        if (isSennichite)
                        {
                            SetCommentSennichite();
                        }
                    }
                    else if (matchInfo.EndReason == EndReason.Jishogi)
                    {
                        AddNullMove(NullMoveType.JISHOGI);
                        commentRichTextBox.Text = string.Format(Properties.Resources.EndCommentAdjudicatedDraw, matchOptionPref.DrawMoves);
                        updateCommentButton_Click(null, null);
                    }
                    else
                    {
                        AddNullMove(NullMoveType.TIME_UP);
                        commentRichTextBox.Text = Properties.Resources.EndCommentTimeout;
                        updateCommentButton_Click(null, null);
                    }
                    // The record is saved (when that option is on) and the result stored before
                    // the mode changes. resultTimer starts last.
                    SaveKifuIfAuto();
                    AddGameResult();
                    if (matchInfo.MatchType == MatchType.HumanToEngine)
                    {
                        SendFinishToEngine();
                    }
                    SetBoardMode(BoardMode.Normal);
                    resultTimer.Start();
                    return;
                }

                if (matchInfo.MatchType == MatchType.HumanToEngine)
                {
                    // 先読み中なら、先読みした手と同じかどうかでエンジンへの送信内容を変える。
                    if (!processInfo[0].PonderStr.Equals(""))
                    {
                        string moveStr = KifuUtil.MoveToSFENString(te);
                        if (processInfo[0].PonderStr.Equals(moveStr) && !isPonderCanceledByUndo)
                        {
                            infoViewControl[0].ClearPonderInfo();
                            SendToEngine(0, "ponderhit");
                        }
                        else
                        {
                            processInfo[0].IgnoreNextBestmove = true;
                            SendToEngine(0, "stop");
                        }
                        isPonderCanceledByUndo = false;
                        // Pondering state is cleared in both cases, and the method returns without
                        // sending a new position.
                        processInfo[0].PonderStr = "";
                        return;
                    }
                    infoViewControl[0].ClearCurrentInfoAndList(true);
                    // With no pondering, the engine gets the new position and a go command to
                    // begin its turn.
                    SendPositionAndGo(0, "");
                    return;
                }
            }
            else
            {
                SendMoveToNetwork(te);
                // The remaining case is a server game; the flag tells MouseUp that the local board
                // was not updated.
                sendMoveToServer = true;
            }
        }

        /// <summary>
        /// 読み筋が指定した局面から指せる手順かどうか。
        /// </summary>
        public bool IsPvValid(string line, int tesuIndex, bool isCurrentBase)
        {
            if (kyokumenList.Count == 0)
            {
                // With no record there is no base position, so no line can be valid.
                return false;
            }
            // 現在の局面が終局済みならfalse。
            if (isCurrentBase && tesuIndex > 0 && tesuIndex == moveList.Count && moveList[tesuIndex - 1].IsNullMove)
            {
                return false;
            }

            // 一時的なコピー棋譜。
            Kifu tmpKifu = new Kifu();
            // 読み筋が指し手かどうかを調べる。
            Te te = tesuIndex > 0 ? moveList[tesuIndex - 1] : null;
            // kyokumenList[k] holds the position after k moves. The parser gets the move that led
            // to the base position and the position before that move. With tesuIndex 5 that is
            // moveList[4] and kyokumenList[4].
            Kyokumen kyokumen = tesuIndex > 0 ? kyokumenList[tesuIndex - 1] : null;
            if (!isCurrentBase)
            {
                // When the line is based on the previous position, all three references shift back
                // one ply. With tesuIndex 5 the base is kyokumenList[4], the previous move
                // moveList[3] and the position before it kyokumenList[3].
                te = tesuIndex > 1 ? moveList[tesuIndex - 2] : null;
                kyokumen = tesuIndex > 1 ? kyokumenList[tesuIndex - 2] : null;
            }
            Kyokumen currKyokumen = isCurrentBase ? this.kyokumen : kyokumenList[tesuIndex - 1];
            if (isJapanese)
            {
                // Japanese display reads the line as KIF notation and other displays read it as
                // PSN2. The last argument is true here and false in AddPvToBranch.
                return tmpKifu.ReadKIFPvLine(currKyokumen, te, kyokumen, line, true);
            }
            else
            {
                return tmpKifu.ReadPSN2PvLine(currKyokumen, te, kyokumen, line, true);
            }
        }

        /// <summary>
        /// 読み筋を変化として棋譜に追加する。
        /// </summary>
        public void AddPvToBranch(string line, bool isCurrentBase)
        {
            // 一時的なコピー棋譜。
            Kifu tmpKifu = new Kifu();
            // 読み筋を変化に反映する。
            Te te = tesu > 0 ? moveList[tesu - 1] : null;
            Kyokumen kyokumen = tesu > 0 ? kyokumenList[tesu - 1] : null;
            if (!isCurrentBase)
            {
                te = tesu > 1 ? moveList[tesu - 2] : null;
                kyokumen = tesu > 1 ? kyokumenList[tesu - 2] : null;
            }
            Kyokumen currKyokumen = isCurrentBase ? this.kyokumen : kyokumenList[tesu - 1];
            if (isJapanese)
            {
                // The base position is chosen as in IsPvValid. Only the parsed copy record is used
                // below; the return value is ignored.
                tmpKifu.ReadKIFPvLine(currKyokumen, te, kyokumen, line, false);
            }
            else
            {
                tmpKifu.ReadPSN2PvLine(currKyokumen, te, kyokumen, line, false);
            }

            // 変化に追加するべき棋譜情報番号。
            int tmpKifuInfoNum = currKifuInfoNum;
            // 変化に追加し始めた手順。
            int newTesu = -1;
            // 変化に追加された読み筋が、変化の最終局面でないかどうかを表す値。
            bool existsBehindBranch = false;


            List<KifuInfo> tmpKifuInfoList;
            string tmpWarnings, tmpCautions;
            tmpKifu.GetKifuContent(out tmpKifuInfoList, out tmpWarnings, out tmpCautions);
            // Ply number the first line move will take. From the current position with tesu 8 that
            // is ply 9; from the previous position it is ply 8, so the line replaces the move
            // actually played at ply 8.
            int tmpInt = isCurrentBase ? tesu + 1 : tesu;
            // A copy of the base position is moved along the line, so each added entry gets its
            // own snapshot.
            Kyokumen tmpKyokumen = new Kyokumen(currKyokumen);
            int moveCount = moveList.Count;
            // Each move from the line is either appended, matched against the move already
            // recorded, or sends the walk into an existing or a new variation. tmpInt moves
            // forward one ply each time.
            foreach (Te tmpTe in tmpKifuInfoList[0].MoveList)
            {
                tmpKyokumen.Move(tmpTe);
                // 最後の指し手と同じ棋譜情報に追加する。
                if (tmpInt == (kifuInfoList[tmpKifuInfoNum].MoveList.Count + 1))
                {
                    kifuInfoList[tmpKifuInfoNum].MoveList.Add(tmpTe);
                    kifuInfoList[tmpKifuInfoNum].KyokumenList.Add(new Kyokumen(tmpKyokumen));
                    kifuInfoList[tmpKifuInfoNum].TimeList.Add(0);
                    if (newTesu == -1)
                    {
                        newTesu = tmpInt;
                    }
                }
                // 違う手なら、同じ局面までさかのぼったあとで、違う指し手の局面以降を追加する。
                else if (tmpTe.Equals(kifuInfoList[tmpKifuInfoNum].MoveList[tmpInt - 1]) == false)
                {
                    int tmpCurrKifuInfoNum = KifuInfoUtil.GetSameKifuInfoNum(kifuInfoList, kifuInfoList[tmpKifuInfoNum], tmpInt, tmpTe);
                    if (tmpCurrKifuInfoNum != -1)
                    {
                        tmpKifuInfoNum = tmpCurrKifuInfoNum;
                    }
                    else {
                        // 新しい棋譜情報の追加。
                        KifuInfo tmpKifuInfo = new KifuInfo(kifuInfoList[tmpKifuInfoNum].FindAncestorKifuInfo(tmpInt - 1), tmpInt);
                        tmpKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, tmpKifuInfoNum, tmpInt);
                        kifuInfoList.Insert(tmpKifuInfoNum, tmpKifuInfo);

                        kifuInfoList[tmpKifuInfoNum].MoveList.Add(tmpTe);
                        kifuInfoList[tmpKifuInfoNum].KyokumenList.Add(new Kyokumen(tmpKyokumen));
                        kifuInfoList[tmpKifuInfoNum].TimeList.Add(0);
                    }
                    if (newTesu == -1)
                    {
                        newTesu = tmpInt;
                    }
                    // 変化した局面の後に読み筋が追加される場合。
                    if (!isCurrentBase && tmpInt == tesu)
                    {
                        existsBehindBranch = true;
                    }
                }
                tmpInt++;
            }

            // 指し手が追加された場合、または既存の変化に移った場合。
            if (newTesu != -1)
            {
                if (boardMode == BoardMode.Analyze && !existsBehindBranch)
                {
                    // In analysis, DontSendCommand is set while the view switches to the variation
                    // and cleared right after, unless the line split off behind the played move.
                    analyzeInfo.DontSendCommand = true;
                }
                // Switches the display to the variation reached at the end of the walk and passes
                // the distance from the current ply to the first changed ply, in both signs.
                SetCurrentKifuInfoList(tmpKifuInfoNum, true, false, newTesu - tesu, tesu - newTesu);
                graphControl.ChangeShowMoves(moveList, tesu);
                analyzeGameResultForm.ChangeShowMoves(moveList, tesu);
                if (boardMode == BoardMode.Analyze && analyzeInfo.DontSendCommand)
                {
                    analyzeInfo.DontSendCommand = false;
                }

                if (moveCount == 0)
                {
                    // If the record was empty before, the controls are enabled in modes that can
                    // use the new moves.
                    if (IsChangeableMode() || boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame)
                    {
                        EnableControls();
                    }
                }
            }
        }

        /// <summary>
        /// 移動元から移動先に移動できる手かどうか。
        ///
        /// 移動できればその手をteに保存する。
        /// </summary>
        private bool IsMoveValid(int from, int to, byte koma, byte capture, ref Te te)
        {
            // Both the promoting and the non-promoting move are built and compared with the first
            // possibleMoves entries of the legal move array.
            Te moveNarazuTe = new Te(from, to, koma, capture, false);
            Te moveNariTe = new Te(from, to, koma, capture, true);

            bool isNarazuValid = false; //不成の手が有効なら、true。
            bool isNariValid = false;   //成りの手が有効なら、true。

            // The search stops early once both forms are found legal.
            for (int i = 0; i < possibleMoves && !(isNarazuValid && isNariValid); i++)
            {
                if (!isNarazuValid && moveNarazuTe.Equals(possibleMoveArray[i]))
                {
                    isNarazuValid = true;
                }
                if (!isNariValid && moveNariTe.Equals(possibleMoveArray[i]))
                {
                    isNariValid = true;
                }
            }

            // The dialog is shown only when both forms are legal; otherwise the one legal form is
            // taken without asking.
            if (isNarazuValid && isNariValid)
            {
                // 選択画面を升の上側に表示するかどうか。
                bool responseToRequestGetDir = false;

                Bitmap boardBitmap = GetKomaBitmap(moveNarazuTe.Piece);
                Bitmap promotedBitmap = GetKomaBitmap(Koma.Promote(moveNarazuTe.Piece));
                Rectangle rect = GetMasuRect(moveNarazuTe.ToSuji, moveNarazuTe.ToDan);
                // Half of the gap between outer and client width is added to the form's screen
                // location to turn board coordinates into a screen position for the dialog.
                int adjust = (Size.Width - ClientSize.Width) / 2;
                int x = Location.X + adjust + rect.Left + 1;
                int y;

                // For dan 1 to 4, or 6 to 9 when the board is rotated, the dialog goes just below
                // the target square. Otherwise it goes one piece height above the square's top,
                // and PromoteForm gets true.
                if ((!isBoardViewRotated && (moveNarazuTe.ToDan < 5)) ||
                    (isBoardViewRotated && (moveNarazuTe.ToDan > 5)))
                {
                    y = Location.Y + adjust + SystemInformation.CaptionHeight
                        + boardPictureBox.Location.Y + rect.Bottom + 1;
                }
                else
                {
                    y = Location.Y + adjust + boardPictureBox.Location.Y
                        + rect.Top - komaSize.Height + 1;
                    responseToRequestGetDir = true;
                }

                using (PromoteForm promotedForm = new PromoteForm(boardBitmaps[viewPref.BoardNum],
                           promotedBitmap,
                           boardBitmap,
                           highlightBitmap,
                           new Point(x, y),
                           responseToRequestGetDir
                    ))
                {
                    promotedForm.ShowDialog(this);
                    // The form's isPromoted field after the modal dialog closes picks which move
                    // is returned.
                    if (promotedForm.isPromoted)
                    {
                        te = moveNariTe;
                    }
                    else
                    {
                        te = moveNarazuTe;
                    }
                }
            }
            else if (isNarazuValid && !isNariValid)
            {
                te = moveNarazuTe;
            }
            else if (!isNarazuValid && isNariValid)
            {
                te = moveNariTe;
            }
            else if (!isNarazuValid && !isNariValid)
            {
                // 移動ルールに違反している手ならfalseを返す。
                return false;
            }

            // 通常モードでは指せない。
            if (boardMode == BoardMode.Normal)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 現在の局面を開始局面として、局面一覧と棋譜リストを初期化する。
        /// </summary>
        private void InitializeBoard()
        {
            kyokumenList.Clear();
            kifuListBox.Items.Clear();
            // A copy of the current position becomes the only entry. Entry 0 is always the
            // starting position and matches list box item 0.
            kyokumenList.Add(new Kyokumen(kyokumen));
            kifuListBox.Items.Add(Properties.Resources.StartPositionOneTotal);
            SetTebanLabelString(false);

            // コメントがあれば、その印を付ける。
            if (!string.IsNullOrEmpty(kyokumenList[0].Comment))
            {
                string str = (string)kifuListBox.Items[0];
                kifuListBox.Items[0] = MakeNewKifuLine(str, true, 0);
            }
            kifuListBox.SelectedIndex = 0;
        }

        #region データグリッド更新処理
        /// <summary>
        /// 棋譜リストの全更新。
        /// </summary>
        private void UpdateKifuListBox(int index)
        {
            // Items are appended, so the list box must already be cut down to index items. Item i
            // then matches kyokumenList[i] and, for i > 0, moveList[i - 1].
            for (int i = index; i < kyokumenList.Count; i++)
            {
                if (i == 0) // 開始局面は別扱い。
                {
                    kifuListBox.Items.Add(Properties.Resources.StartPositionOneTotal);
                    SetTebanLabelString(false);
                }
                else // 開始局面以降は指し手で書く。
                {
                    // The move two plies back is passed as the previous move, and it stays null
                    // for the first move.
                    Te twoMoveBefore = null;
                    if (i > 1)
                    {
                        twoMoveBefore = moveList[i - 2];
                    }
                    Te lastMove = moveList[i - 1];

                    int correctTime = timeList[i - 1];
                    // Rebuilding also adds each move's time to the running spent totals, without
                    // redrawing the clocks.
                    UpdateKifuListBoxAndTime(lastMove, twoMoveBefore, correctTime, false);
                }

                //新しいコメントを追加する
                if (!string.IsNullOrEmpty(kyokumenList[i].Comment))
                {
                    string str = (string)kifuListBox.Items[i];
                    kifuListBox.Items[i] = MakeNewKifuLine(str, true, i);
                }
            }
        }

        /// <summary>
        /// 棋譜リストの追加更新。
        /// </summary>
        /// <param name="te">新たに指した手。</param>
        /// <param name="prevTe"> 一手前の手。</param>
        /// <param name="thinkTime">考慮時間。</param>
        /// <param name="redrawTimeInfo">持ち時間、考慮時間、経過時間、考慮開始時刻の表示更新を行うかどうか。</param>
        private void UpdateKifuListBoxAndTime(
                       Te te,
                       Te prevTe,
                       int thinkTime,
                       bool redrawTimeInfo)
        {
            // Adds this move's time to the total for the side that moved and returns the new
            // total, which is shown next to the move.
            int spentTime = timeInfo.AddToSpentTime(thinkTime, te.IsSente);

            AddMoveToKifuListBox(te, prevTe, thinkTime, spentTime);

            // 時間表示を更新。
            if (redrawTimeInfo)
            {
                // 開始時刻・経過時間
                if (IsServerMatch())
                {
                    timeInfo.PrevTime = DateTime.Now;
                }

                // タイマーのセット
                if (!te.IsNullMove)
                {
                    if (te.IsSente)
                    {
                        // Time shown = allotted - spent + increment * (moveList.Count + 1) / 2.
                        // With 600 allotted, 120 spent, increment 10 and 5 moves, that is 600 -
                        // 120 + 30 = 510, shown as 00:08:30.
                        int tmpTime = matchInfo.AvailableTime - timeInfo.SenteSpentTime;
                        if (matchInfo.IncrementTime > 0)
                        {
                            int counts = (moveList.Count + 1) / 2; //先手側の手数。
                            tmpTime += matchInfo.IncrementTime * counts;
                            senteByoyomiLabel.Text = "0/" + matchInfo.IncrementTime.ToString();
                        }
                        // A negative remainder is shown as zero only when byoyomi exists, since
                        // time then moves into byoyomi instead of running out.
                        if (tmpTime < 0 && matchInfo.ByoyomiTime > 0)
                        {
                            tmpTime = 0;
                        }
                        senteTimeLabel.Text = new TimeSpan(0, 0, tmpTime).ToString();
                    }
                    else
                    {
                        int tmpTime = matchInfo.AvailableTime - timeInfo.GoteSpentTime;
                        if (matchInfo.IncrementTime > 0)
                        {
                            int counts = (moveList.Count + 1) / 2; //後手側の手数。
                            tmpTime += matchInfo.IncrementTime * counts;
                            goteByoyomiLabel.Text = "0/" + matchInfo.IncrementTime.ToString();
                        }
                        if (tmpTime < 0 && matchInfo.ByoyomiTime > 0)
                        {
                            tmpTime = 0;
                        }
                        goteTimeLabel.Text = new TimeSpan(0, 0, tmpTime).ToString();
                    }

                    // The byoyomi counter restarts from zero for the new turn.
                    byoTimer.Stop();
                    timeInfo.ByoCount = 0;
                    byoTimer.Start();
                }
                else
                {
                    // A null move ends the game. Countdown display stops and both totals are shown
                    // as time used.
                    byoTimer.Stop();
                    timeLabel.Text = Properties.Resources.TimeUsed;
                    senteTimeLabel.Text = new TimeSpan(0, 0, timeInfo.SenteSpentTime).ToString();
                    goteTimeLabel.Text = new TimeSpan(0, 0, timeInfo.GoteSpentTime).ToString();
                    byoyomiLabel.Text = "";
                    senteByoyomiLabel.Text = "";
                    goteByoyomiLabel.Text = "";
                }
                kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
            }
        }

        /// <summary>
        /// 棋譜リストの最後に指し手を1手追加。
        /// </summary>
        private void AddMoveToKifuListBox(Te te, Te prevTe, int thinkTime, int spentTime)
        {
            // Item 0 is the starting position, so the current item count is the number of the move
            // being added. With three items, the new line is move 3.
            int tesuTmp = kifuListBox.Items.Count;
            string item;

            if (isJapanese)
            {
                item = KifuUtil.MoveToString(tesuTmp, te, prevTe, thinkTime, spentTime, false);
            }
            else
            {
                item = KifuUtil.MoveToPSNString(tesuTmp, te, thinkTime, spentTime, false);
            }
            kifuListBox.Items.Add(item);
        }
        #endregion

        #region 指し手追加処理
        /// <summary>
        /// 1手追加。
        /// </summary>
        private void AddMove(Te te)
        {
            // Thinking time comes from the clock and feeds both the time list and the spent
            // totals.
            int thinkTime = CalcThinkTime();
            AddMove(te, thinkTime);
        }

        /// <summary>
        /// 1手追加。
        /// </summary>
        private void AddMove(Te te, int thinkTime)
        {
            AddMove(te, thinkTime, true);
        }

        /// <summary>
        /// 1手追加。
        /// </summary>
        private void AddMove(Te te, int thinkTime, bool redrawTimeInfo)
        {
            // The last move is read before appending, so the notation can refer to the move before
            // the new one.
            Te lastMove = MoveUtil.GetLastMove(moveList);
            if (!te.IsNullMove)
            {
                // The position is changed in place, and a copy is stored so later moves do not
                // alter earlier entries.
                kyokumen.Move(te);
                moveList.Add(te);
                kyokumenList.Add(new Kyokumen(kyokumen));

                // エンジン対局なら、positionコマンドに指し手を追加する。
                if (boardMode == BoardMode.Match &&
                    IsEngineMatch())
                {
                    // In an engine match the move is also added to the stored position command
                    // string.
                    AddMoveToPositionCmdStr();
                }
            }
            else
            {
                moveList.Add(te);
                // A null move leaves the position as it is. Its copy has an empty comment so the
                // comment on the preceding position is not repeated.
                Kyokumen kyokumenTmp = new Kyokumen(kyokumen);
                kyokumenTmp.Comment = "";
                kyokumenList.Add(kyokumenTmp);
            }
            // Keeps moveList and timeList one entry shorter than kyokumenList, with tesu moved to
            // the new last ply.
            timeList.Add(thinkTime);
            tesu++;

            UpdateKifuListBoxAndTime(te, lastMove, thinkTime, redrawTimeInfo);

            // The comment box is emptied for the new position.
            commentRichTextBox.Text = "";
        }
            
        /// <summary>
        /// 終局状態を追加する。
        /// </summary>
        private void AddNullMove(NullMoveType type)
        {
            int thinkTime = CalcThinkTime();
            AddNullMove(type, thinkTime);
        }

        private void AddNullMove(NullMoveType type, int thinkTime)
        {
            AddNullMove(type, thinkTime, true);
        }

        private void AddNullMove(NullMoveType type, int thinkTime, bool redrawTimeInfo)
        {
            // At most one null move can end a record; further calls do nothing.
            if (MoveUtil.IsNullMoveLast(moveList) == true)
            {
                return;
            }
            // The null move is tagged with the side to move, the side the game ended on.
            Te te = new Te(type, kyokumen.Turn);
            AddMove(te, thinkTime, redrawTimeInfo);
        }

        /// <summary>
        /// 局面一覧、棋譜一覧などを削除。
        /// </summary>
        /// <param name="index">棋譜一覧の削除開始位置。</param>
        /// <param name="deleteList">棋譜リストを消すかどうか。</param>
        /// <param name="selectLast">棋譜リストの選択変更を行うかどうか。</param>
        private void RemoveRangeKyokumen(int index, bool deleteList, bool selectLast)
        {
            if (deleteList)
            {
                // kyokumenList keeps index entries and the move and time lists keep index - 1.
                // With index 5, positions 0 to 4 and moves 0 to 3 remain.
                kyokumenList.RemoveRange(index, kyokumenList.Count - index);
                if (index > 0)
                {
                    moveList.RemoveRange(index - 1, moveList.Count - (index - 1));
                    timeList.RemoveRange(index - 1, timeList.Count - (index - 1));
                }
            }

            // The list box is always trimmed to index items, even when the data lists are left as
            // they are.
            while (kifuListBox.Items.Count > index)
            {
                kifuListBox.Items.RemoveAt(index);
            }

            // 経過時間の更新
            timeInfo.ClearSpentTime();
            // Clock totals are recomputed from scratch over the moves kept before index - 1. With
            // index 5, the times of moves 0 to 3 are summed.
            for (int i = 0; i < index - 1; i++)
            {
                if (moveList[i].IsSente)
                {
                    timeInfo.SenteSpentTime += timeList[i];
                }
                else
                {
                    timeInfo.GoteSpentTime += timeList[i];
                }
            }

            if (selectLast && kifuListBox.SelectedIndex == -1)
            {
                // If trimming removed the selected item, the current position, tesu and selection
                // jump to the last remaining entry.
                kyokumen = new Kyokumen(kyokumenList[kyokumenList.Count - 1]);
                tesu = kifuListBox.Items.Count - 1;
                kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
            }

            // 余り枝の除去
            if (deleteList && selectLast)
            {
                int tmpKifuInfoNum = currKifuInfoNum;
                // With both options on, variations past tesu that no longer fit are removed. If
                // the current variation index changes, the lists are reloaded from it.
                currKifuInfoNum = KifuInfoUtil.RemoveBranchKifuInfo(kifuInfoList, currKifuInfoNum, tesu);
                if (currKifuInfoNum != tmpKifuInfoNum)
                {
                    kifuInfoList[currKifuInfoNum].GetListFrom(kyokumenList, moveList, timeList);
                }
            }
        }
        #endregion

        #region ゲームの情報処理

        /// <summary>
        /// 情報のクリア。
        /// </summary>
        private void InitKifuInfoList()
        {
            kifuInfoList.Clear();
            KifuInfo kifuInfo = new KifuInfo();
            kifuInfoList.Add(kifuInfo);
            // The single empty variation becomes the source of all three lists, and
            // currKifuInfoNum points to it.
            kifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
            currKifuInfoNum = 0;
        }

        /// <summary>
        /// 手、持ち時間、棋譜グリッドの全クリア。
        /// </summary>
        private void ClearKifuInfo()
        {
            // Ply count, clock totals and list display are reset before the lists are rebuilt from
            // a fresh empty variation.
            tesu = 0;
            timeInfo.ClearSpentTime();
            kifuListBox.Items.Clear();
            InitKifuInfoList();
        }
        #endregion

        #region コントロール初期化処理
        /// <summary>
        /// 対局者名の初期化。
        /// </summary>
        private void ClearNameAndTimeInfo()
        {
            // The parameterless form always passes true.
            ClearNameAndTimeInfo(true);
        }
        #endregion
    }
}
