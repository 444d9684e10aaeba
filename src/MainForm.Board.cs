/*
 * Draws a shogi board into off-screen bitmaps and handles mouse and list input on it. Paint copies
 * either currentBitmap (the settled position) or movingBackBitmap plus the dragged piece image
 * onto the control. DrawCurrentBitmap repaints everything from baseBitmap; UpdateCurrentBitmap
 * repaints only the squares a move touched. GetKomaPosition and GetMasuRect convert between pixels
 * and positions in both directions, honouring isBoardViewRotated. Positions use suji 1-9 for the
 * board, 0 or 10 for the sente or gote piece stand with dan as the piece kind, and 11 for the king
 * stand.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// メインフォームを表すクラスです。（将棋盤の描画とマウス操作、棋譜一覧の選択）
    /// </summary>
    public partial class MainForm : Form
    {
        #region 将棋盤のイベント
        /// <summary>
        /// 将棋盤の描画。
        /// </summary>
        private void boardPictureBox_Paint(object sender, PaintEventArgs e)
        {
            // While a piece is being dragged, the paint is a one-shot composite whose flag is
            // cleared here. The next Paint without the flag copies the clipped area of
            // currentBitmap unchanged.
            Graphics g = e.Graphics;
            Rectangle clipRect = e.ClipRectangle;

            // The flag is set by ChangeMovingKomaBitmapWithKey just before it invalidates
            // moveKomaInfo.InvalidRect. The composite is movingBackBitmap, with the piece removed,
            // overlaid with movingKomaBitmap at MovingKomaRect.
            if (moveKomaInfo.RedrawInvalidRect)
            {
                // 駒を動かしている最中は、駒を除いた背景に動かしている駒を重ねる
                g.DrawImage(movingBackBitmap, clipRect, clipRect, GraphicsUnit.Pixel);
                // movingKomaBitmap comes from GetKomaBitmap, which can yield null, so the overlay
                // is skipped rather than failing.
                if (movingKomaBitmap != null)
                {
                    g.DrawImage(movingKomaBitmap, moveKomaInfo.MovingKomaRect,
                        new Rectangle(Point.Empty, movingKomaBitmap.Size), GraphicsUnit.Pixel);
                }

                // 局面編集で複数枚の持ち駒を動かしている時は枚数も表示する
                if (boardMode == BoardMode.Edit && moveKomaInfo.MovingKomaCount > 1)
                {
                    // The count image sits one square to the right of the dragged piece, at its
                    // top edge, and is komaSize large. It comes from MakeMovingKomaCountBitmap,
                    // which must have been rebuilt for the current MovingKomaCount.
                    Rectangle destRect = new Rectangle(new Point(moveKomaInfo.MovingKomaRect.Right, moveKomaInfo.MovingKomaRect.Top), komaSize);
                    g.DrawImage(movingKomaCountBitmap, destRect, new Rectangle(Point.Empty, komaSize), GraphicsUnit.Pixel);
                }

                // Clearing the flag here means any later invalidation that does not set it again
                // falls back to plain currentBitmap drawing.
                moveKomaInfo.RedrawInvalidRect = false;
            }
            else
            {
                // Only the clip rectangle is copied, so partial invalidations such as a single
                // square from SetPieceMenuOrTurnKoma cost just that area.
                g.DrawImage(currentBitmap, clipRect, clipRect, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// 将棋盤上でマウスボタンを押した時の処理。
        /// 左ボタンは駒（盤上・駒台・玉台）をつかみ、右ボタンは局面編集で駒を裏返す・持ち駒を移すメニューを出す。
        /// </summary>
        private void boardPictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            Point mousePt = e.Location;

            // A right click is routed to the edit-mode menu or promote handler and never starts a
            // drag.
            if (e.Button == MouseButtons.Right)
            {
                SetPieceMenuOrTurnKoma(mousePt);
                return;
            }

            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // 駒を動かせるモードでなければ何もしない
            if (boardMode != BoardMode.Match && boardMode != BoardMode.Edit && boardMode != BoardMode.MakeGame && boardMode != BoardMode.Analyze)
            {
                return;
            }

            // In a match the piece may only be picked up when a human is to move locally.
            // Engine-only games, a waiting human-versus-engine game, and network games not in
            // Playing status are refused. A non-P2P network game whose resign button is disabled
            // is also refused.
            if (boardMode == BoardMode.Match)
            {
                // 人間の手番でない場合は駒を動かしてはならない
                if (matchInfo.MatchType == MatchType.EngineToEngine || matchInfo.MatchType == MatchType.EngineToNetwork ||
                    (matchInfo.MatchType == MatchType.HumanToEngine && modeLabel.Text.Equals(Properties.Resources.Waiting)) ||
                    (matchInfo.MatchType == MatchType.HumanToNetwork && networkInfo.Status != NetworkStatus.Playing) ||
                    (matchInfo.MatchType == MatchType.HumanToNetwork && !matchInfo.IsP2P && !toolResignButton.Enabled))
                {
                    return;
                }

                // Even when the match type allows humans, the side to move must be a human player.
                if ((kyokumen.IsTurnSente && matchInfo.SentePlayerType != PlayerType.Human) ||
                    (!kyokumen.IsTurnSente && matchInfo.GotePlayerType != PlayerType.Human))
                {
                    return;
                }
            }

            if (boardMode == BoardMode.Analyze)
            {
                if (!IsAnalyzePositionChangeable())
                {
                    return;
                }
            }

            // 既に駒をつかんでいる時は、次のクリックで置く
            if (IsKomaMovingWithMouse())
            {
                return;
            }

            // 将棋盤・先後の駒台・玉台のいずれでもなければ駒を動かせない
            if (!boardRect.Contains(mousePt) && !senteKomadaiRect.Contains(mousePt) && !goteKomadaiRect.Contains(mousePt) &&
                !senteKingKomadaiRect.Contains(mousePt) && !goteKingKomadaiRect.Contains(mousePt))
            {
                return;
            }

            int suji, dan;
            // includeNumSpace is false, so presses on the count area to the right of a stand piece
            // are not treated as picking that piece.
            if (!GetKomaPosition(mousePt, false, out suji, out dan))
            {
                return;
            }

            byte koma;
            // The suji value returned chooses how the grabbed piece is built: read from the board,
            // composed from stand kind and side, or a king from the king stand.
            if (suji >= 1 && suji <= 9)
            {
                // 盤上に駒がなければ何も起こらない
                koma = kyokumen.GetKoma(suji, dan);
                if (koma == 0)
                {
                    return;
                }
            }
            else if (suji == 0 || suji == 10)
            {
                // 持ち駒が0であれば何も起こらない
                koma = (byte)(dan | (suji == 0 ? Koma.SENTE : Koma.GOTE));
                if (kyokumen.CountMochigoma(koma) == 0)
                {
                    return;
                }
            }
            else // suji == 11
            {
                // 玉が盤上にあれば何も起こらない
                koma = (byte)(dan == 1 ? 24 : 40);
                if (kyokumen.KomaOnBoard(koma))
                {
                    return;
                }
            }

            // 局面編集では手番は関係なし
            if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
            {
                // The side bits of koma are ANDed with kyokumen.Turn. A zero result means the
                // piece belongs to the side not on move.
                if ((koma & kyokumen.Turn) == 0) // 手番と合わないならだめ
                {
                    return;
                }
            }

            // All drag state is reset here so nothing from a previous drag leaks in;
            // MovingKomaCount starts at one piece. Nothing is repainted in this method.
            moveKomaInfo.MovingKoma = koma;
            moveKomaInfo.IsPositionValid = true;
            // MakeMovingBackBitmap must run before any later redraw. It snapshots currentBitmap
            // with the grabbed piece erased, and its returned square becomes the previous
            // rectangle of the moving piece.
            moveKomaInfo.MovingKomaPrevRect = MakeMovingBackBitmap(suji, dan, koma, false);
            moveKomaInfo.FromSuji = suji;
            moveKomaInfo.FromDan = dan;
            moveKomaInfo.MouseDownPt = mousePt;
            moveKomaInfo.IsMouseDown = true;
            moveKomaInfo.MovingKomaCount = 1;
            moveKomaInfo.MochigomaErased = false;
            moveKomaInfo.IsShiftDown = false;
            moveKomaInfo.IsControlDown = false;

            movingKomaBitmap = GetKomaBitmap(moveKomaInfo.MovingKoma);
        }

        /// <summary>
        /// 局面編集での右クリック。盤上の駒は裏返し、駒台では持ち駒を相手に移すメニューを作る。
        /// </summary>
        private void SetPieceMenuOrTurnKoma(Point mousePt)
        {
            // The menu is detached first, so a right click that builds no items, or happens
            // outside edit mode, shows no stale menu.
            boardPictureBox.ContextMenuStrip = null;

            // 局面編集モードでない場合は右ボタンでは何も起こらない
            if (boardMode != BoardMode.Edit)
            {
                return;
            }

            if (IsKomaMovingWithMouse())
            {
                return;
            }

            int suji, dan;
            // The result is kept in getKoma because the stand branch below also handles presses on
            // an empty stand area where no kind is found.
            bool getKoma = GetKomaPosition(mousePt, false, out suji, out dan);

            // 玉台なら何も起こらない
            if (getKoma && suji == 11)
            {
                return;
            }

            // On the board a right click flips the piece through kyokumen.TurnKoma. Kings, coded
            // as 24 and 40, and empty squares are left alone.
            if (boardRect.Contains(mousePt))
            {
                // 駒のない場所の場合は何も起きない
                if (!getKoma)
                {
                    return;
                }

                byte koma = kyokumen.GetKoma(suji, dan);
                // 先手玉後手玉を成らせることは不可
                if (koma == 0 || koma == 24 || koma == 40)
                {
                    return;
                }

                bool drawn = false;
                // Editing a position after a game record exists would leave the record
                // inconsistent. The user is asked to discard it first, and a refusal cancels the
                // flip.
                if (kyokumenList.Count > 0)
                {
                    // 棋譜が残っていた場合に消すかどうか表示し、消さない場合は何もしない
                    if (!ConfirmClearKifuList())
                    {
                        return;
                    }
                    ClearAllInfo(false);
                    SetCurrFilePath("");
                    drawn = true;
                    EnableControls();
                }

                kyokumen.TurnKoma(suji, dan);

                // After ClearAllInfo the whole bitmap is redrawn. Otherwise only the flipped
                // square is restored from baseBitmap, drawn with the new piece and invalidated.
                if (drawn)
                {
                    DrawCurrentBitmap();
                }
                else
                {
                    Rectangle masuRect = GetMasuRect(suji, dan);
                    using (Graphics g = Graphics.FromImage(currentBitmap))
                    {
                        g.DrawImage(baseBitmap, masuRect, masuRect, GraphicsUnit.Pixel);
                        DrawKomaBitmap(g, kyokumen.GetKoma(suji, dan), masuRect);
                    }
                    boardPictureBox.Invalidate(masuRect);
                }
            }
            else if (senteKomadaiRect.Contains(mousePt) || goteKomadaiRect.Contains(mousePt))
            {
                // The context menu is rebuilt from scratch on each right click over a stand.
                pieceContextMenuStrip.Items.Clear();

                string komaSide;
                byte komaSideValue;
                bool hasMochigoma;

                // 持ち駒の上にカーソルがあればその駒を移すメニューを作る
                if (getKoma)
                {
                    // Over a stand piece, one item per possible count is offered. With 3 pieces
                    // held, items for 1, 2 and 3 are created.
                    byte koma = (byte)(dan | (suji == 0 ? Koma.SENTE : Koma.GOTE));
                    int count = kyokumen.CountMochigoma(koma);

                    // The label names the receiving side, so the sente stand (suji 0) offers
                    // moving pieces to gote and the reverse.
                    komaSide = (suji == 0) ? Properties.Resources.Gote : Properties.Resources.Sente;
                    komaSideValue = (suji == 0) ? Koma.SENTE : Koma.GOTE;

                    for (int i = 1; i <= count; i++)
                    {
                        string menuText;
                        // Japanese text uses the KIF piece name and kanji numerals. English uses
                        // the CSA name with "a" for one piece and an "s" plural suffix otherwise.
                        if (isJapanese)
                        {
                            string komaName = KifuUtil.KomaToKIFName((byte)dan);
                            string numStr = KifuUtil.ValueToKanjiNumberStr(i);
                            menuText = string.Format(Properties.Resources.MovePiecesToOpposite, numStr, komaName, "", komaSide);
                        }
                        else
                        {
                            string komaName = KifuUtil.KomaToCSAName((byte)dan);
                            if (i > 1)
                            {
                                menuText = string.Format(Properties.Resources.MovePiecesToOpposite, i, komaName, "s", komaSide);
                            }
                            else
                            {
                                menuText = string.Format(Properties.Resources.MovePiecesToOpposite, "a", komaName, "", komaSide);
                            }
                        }

                        ToolStripMenuItem item = new ToolStripMenuItem(menuText);
                        // The tag packs the count and the piece value into one integer: 2 pieces
                        // of kind koma give 200 + koma.
                        item.Tag = 100 * i + koma;
                        pieceContextMenuStrip.Items.Add(item);
                    }

                    // A separator is added only when per-count items exist and the move-all item
                    // will follow.
                    hasMochigoma = kyokumen.HasOtherMochigoma(koma);
                    if (count > 0 && hasMochigoma)
                    {
                        pieceContextMenuStrip.Items.Add(new ToolStripSeparator());
                    }
                }
                else
                {
                    // Over an empty part of a stand the side is chosen from which rectangle was
                    // hit and whether the view is rotated. This mirrors the mapping used in
                    // GetKomaPosition.
                    if ((senteKomadaiRect.Contains(mousePt) && !isBoardViewRotated) || (goteKomadaiRect.Contains(mousePt) && isBoardViewRotated))
                    {
                        komaSideValue = Koma.SENTE;
                        komaSide = Properties.Resources.Gote;
                    }
                    else
                    {
                        komaSideValue = Koma.GOTE;
                        komaSide = Properties.Resources.Sente;
                    }
                    hasMochigoma = kyokumen.HasMochigoma(komaSideValue);
                }

                if (hasMochigoma)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(string.Format(Properties.Resources.MoveAllPiecesToOpposite, komaSide));
                    // The move-all item's tag is the side value alone. It is smaller than the
                    // per-count tags, which start at 100 + koma.
                    item.Tag = (int)komaSideValue;
                    pieceContextMenuStrip.Items.Add(item);
                }

                if (pieceContextMenuStrip.Items.Count > 0)
                {
                    boardPictureBox.ContextMenuStrip = pieceContextMenuStrip;
                }
            }
        }
        #endregion

        #region 棋譜一覧のイベント
        /// <summary>
        /// 棋譜一覧で選択した手の局面を表示する。
        /// </summary>
        private void kifuListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index values outside the list or beyond the stored positions are ignored, including
            // -1 when the selection is cleared.
            if (kifuListBox.SelectedIndex < 0 || kifuListBox.SelectedIndex >= kyokumenList.Count)
            {
                return;
            }

            Te lastMove = MoveUtil.GetLastMove(moveList);
            int selected = kifuListBox.SelectedIndex;
            // Each mode has its own lock on browsing. A match allows a change only when
            // isSelectedIndexChangeable is set or the last move is a null move. Replay and game
            // analysis only accept their own current move number. Problem mode accepts index 0
            // only in consecutive problems.
            bool returnNow = (boardMode == BoardMode.Edit && IsKomaMovingWithMouse()) ||
                (boardMode == BoardMode.Match && !isSelectedIndexChangeable && lastMove != null && !lastMove.IsNullMove) ||
                (boardMode == BoardMode.MakeGame && (IsKomaMovingWithMouse() || (!makeGamePref.MakeBranch && !isSelectedIndexChangeable) ||
                    (makeGamePref.MakeBranch && selected == kifuListBox.Items.Count - 1 && MoveUtil.IsNullMoveLast(moveList)))) ||
                (boardMode == BoardMode.Problem && (!problemInfo.IsConsecutive() || selected != 0)) ||
                (boardMode == BoardMode.Analyze && (IsKomaMovingWithMouse() || !IsAnalyzePositionChangeable() ||
                    (selected == kifuListBox.Items.Count - 1 && MoveUtil.IsNullMoveLast(moveList)))) ||
                (boardMode == BoardMode.AnalyzeGame && selected != analyzeGameInfo.CurrTesu) ||
                (boardMode == BoardMode.Replay && selected != animationInfo.CurrTesu);

            // A refused change puts the highlight back on tesu, the move number still displayed,
            // so the list never shows a different move than the board.
            if (returnNow)
            {
                // 選択を元の局面に戻す
                if (tesu < kifuListBox.Items.Count)
                {
                    kifuListBox.SelectedIndex = tesu;
                }
                return;
            }

            tesu = selected;
            // The current position is a new Kyokumen built from the stored entry rather than the
            // list entry itself. Editing or analysing the shown position then works on that
            // object.
            kyokumen = new Kyokumen(kyokumenList[tesu]);
            SetTebanLabel();
            DrawCurrentBitmap();
            ShowCurrentSpentTime();

            // コメントを表示する
            commentRichTextBox.Text = kyokumen.Comment;
            commentRichTextBox.SelectionStart = 0;
            commentRichTextBox.Modified = false;
            // The graph and the game-analysis result form are kept on the same move as the list.
            graphControl.ChangeShowMoves(moveList, tesu);
            analyzeGameResultForm.ChangeShowMoves(moveList, tesu);
            // isSelectedIndexChangeable is a one-shot permission, consumed by every accepted
            // selection change.
            isSelectedIndexChangeable = false;

            // 分岐作成中、解析中なら合法手の数を求める
            if ((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || boardMode == BoardMode.Analyze)
            {
                // possibleMoves is refilled from possibleMoveArray so that moves entered on the
                // new position can be checked against it.
                possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                // The engine is only disturbed when the analysed move number actually changes.
                if (boardMode == BoardMode.Analyze && tesu != analyzeInfo.Tesu)
                {
                    analyzeInfo.Tesu = tesu;
                    // A thinking engine is stopped, and ReadyToNextAnalyze marks that the new
                    // position should be sent once its bestmove arrives. Undo and interrupt stay
                    // disabled until then.
                    if (analyzeInfo.Status == AnalyzeEngineStatus.Thinking)
                    {
                        analyzeInfo.Status = AnalyzeEngineStatus.SentStopAndWaitingBestmove;
                        analyzeInfo.ReadyToNextAnalyze = true;
                        toolUndoButton.Enabled = false;
                        toolInterruptButton.Enabled = false;
                        infoViewControl[0].SetEngineName(analyzePref.Engine.NameWithSuffix, 0);
                        SendToEngine(0, "stop");
                    }
                    else if (analyzeInfo.Status == AnalyzeEngineStatus.Idling)
                    {
                        SendPositionAndGoForAnalyze();
                        SetCurrentTebanTime(0);
                        StartByoTimer();
                    }
                }
            }
        }

        /// <summary>
        /// 棋譜一覧（とグラフ）の上のマウスホイールで手を1手ずつ進める・戻す。
        /// </summary>
        private void kifuListBox_MouseWheel(object sender, MouseEventArgs e)
        {
            // At least two entries are needed for stepping to mean anything.
            if (!IsChangeableMode() || kifuListBox.Items.Count < 2)
            {
                return;
            }

            int index = -1;
            // A positive Delta (wheel away from the user) moves to the previous move; a negative
            // one moves forward. At either end index stays -1 and nothing changes, e.g. wheel-up
            // at index 0.
            if (e.Delta > 0 && kifuListBox.SelectedIndex > 0)
            {
                index = kifuListBox.SelectedIndex - 1;
            }
            else if (e.Delta < 0 && kifuListBox.SelectedIndex < kifuListBox.Items.Count - 1)
            {
                index = kifuListBox.SelectedIndex + 1;
            }

            if (index != -1)
            {
                // Setting SelectedIndex raises kifuListBox_SelectedIndexChanged, so the same mode
                // locks apply to wheel steps.
                kifuListBox.SelectedIndex = index;
            }

            // 棋譜一覧自体のスクロールはしない
            HandledMouseEventArgs handledArgs = e as HandledMouseEventArgs;
            // Marking the event handled stops the list's default scrolling, so the wheel only
            // steps moves.
            if (handledArgs != null)
            {
                handledArgs.Handled = true;
            }
        }
        #endregion

        #region 将棋盤の描画
        /// <summary>
        /// 現在の局面を描き直して表示する。
        /// </summary>
        private void DrawCurrentBitmap()
        {
            DrawCurrentBitmap(tesu, true);
        }

        /// <summary>
        /// 指定した手数の局面（現在の手数なら編集中の局面）をcurrentBitmapに描く。
        /// 最終手を強調表示した升の領域を返す。
        /// </summary>
        /// <param name="index">手数</param>
        /// <param name="redraw">将棋盤を再表示するかどうか</param>
        private Rectangle DrawCurrentBitmap(int index, bool redraw)
        {
            // The live kyokumen is drawn for the current move number and for any out-of-range
            // index, so edits not yet stored in kyokumenList still appear.
            Kyokumen drawnKyokumen = (index == tesu || index < 0 || index >= kyokumenList.Count) ? kyokumen : kyokumenList[index];
            // Position n follows move n, stored at moveList[n - 1]. Index 0, the starting
            // position, has no last move to highlight.
            Te te = (index > 0 && index <= moveList.Count) ? moveList[index - 1] : null;
            Rectangle invalidRect = Rectangle.Empty;

            using (Graphics g = Graphics.FromImage(currentBitmap))
            {
                Rectangle allRect = new Rectangle(Point.Empty, currentBitmap.Size);
                // Every redraw starts from baseBitmap, the empty board and stands, so nothing from
                // the previous position survives.
                g.DrawImage(baseBitmap, allRect, allRect, GraphicsUnit.Pixel);

                // 最終手の升を強調表示する
                if (viewPref.HighlightLastMove && te != null && !te.IsNullMove)
                {
                    // The highlight is drawn before the pieces so the piece image lies on top of
                    // it.
                    invalidRect = GetMasuRect(te.ToSuji, te.ToDan);
                    g.DrawImage(highlightBitmap, invalidRect, new Rectangle(Point.Empty, highlightBitmap.Size), GraphicsUnit.Pixel);
                }

                // 盤上の駒
                for (int suji = 1; suji <= 9; suji++)
                {
                    for (int dan = 1; dan <= 9; dan++)
                    {
                        byte koma = drawnKyokumen.GetKoma(suji, dan);
                        if (koma != 0)
                        {
                            DrawKomaBitmap(g, koma, GetMasuRect(suji, dan));
                        }
                    }
                }

                // 持ち駒
                foreach (byte koma in mochigomaKindArray)
                {
                    int count = drawnKyokumen.CountMochigoma(koma);
                    if (count > 0)
                    {
                        // In edit mode, while several pieces of one stand kind are dragged
                        // together, that slot is left empty because all of them are in hand.
                        if (boardMode != BoardMode.Edit || koma != moveKomaInfo.MovingKoma || moveKomaInfo.MovingKomaCount < 2)
                        {
                            DrawMochigoma(g, koma, count);
                        }
                    }
                }

                // 局面編集では盤上にない玉を玉台に描く
                if (boardMode == BoardMode.Edit)
                {
                    Rectangle senteKingRect = !isBoardViewRotated ? senteKingKomadaiRect : goteKingKomadaiRect;
                    Rectangle goteKingRect = !isBoardViewRotated ? goteKingKomadaiRect : senteKingKomadaiRect;
                    if (!drawnKyokumen.KomaOnBoard(40))
                    {
                        DrawKomaBitmap(g, 40, goteKingRect);
                    }
                    if (!drawnKyokumen.KomaOnBoard(24))
                    {
                        DrawKomaBitmap(g, 24, senteKingRect);
                    }
                }
            }

            if (redraw)
            {
                boardPictureBox.Invalidate();
            }
            // Returns the highlighted square, or Rectangle.Empty if none.
            // MakeMovingBackBitmapForReverse invalidates it when drawing the previous position.
            return invalidRect;
        }

        /// <summary>
        /// 指した手の分だけcurrentBitmapを描き直す。
        /// </summary>
        private void UpdateCurrentBitmap(Te te)
        {
            // The captured piece is converted into the stand piece it becomes, so its stand slot
            // can be redrawn with the new count.
            byte addedKoma = te.CaptureToAddedKoma();
            UpdateCurrentBitmap(te.From, te.To, te.Piece, addedKoma);
        }

        /// <summary>
        /// 移動元と移動先、取った駒の部分だけcurrentBitmapを描き直す。
        /// </summary>
        /// <param name="from">移動元（筋 * 16 + 段。持ち駒は筋が0か10、玉台は11）</param>
        /// <param name="to">移動先</param>
        /// <param name="koma">動かした駒</param>
        /// <param name="addedKoma">取って持ち駒に加わった駒</param>
        private void UpdateCurrentBitmap(int from, int to, byte koma, byte addedKoma)
        {
            // All pieces and counts are read back from kyokumen, so kyokumen must already hold the
            // position after the move when this runs.
            using (Graphics g = Graphics.FromImage(currentBitmap))
            {
                // 一手前の着手の強調表示を消す
                if (boardMode == BoardMode.Match || (boardMode == BoardMode.MakeGame && !makeGamePref.MakeBranch))
                {
                    // Clearing the old highlight applies only in modes that highlight here. The
                    // entry at tesu - 2 is the move before moveList[tesu - 1]; the bounds test
                    // guards both ends.
                    if (tesu > 1 && tesu - 2 < moveList.Count)
                    {
                        Te lastMove = moveList[tesu - 2];
                        // When the older move landed on the same square, that square is redrawn
                        // below anyway, so it is skipped here.
                        if (!lastMove.IsNullMove && lastMove.To != to)
                        {
                            Rectangle lastMasuRect = GetMasuRect(lastMove.ToSuji, lastMove.ToDan);
                            g.DrawImage(baseBitmap, lastMasuRect, lastMasuRect, GraphicsUnit.Pixel);
                            byte lastKoma = kyokumen.GetKoma(lastMove.To);
                            if (lastKoma != 0)
                            {
                                DrawKomaBitmap(g, lastKoma, lastMasuRect);
                            }
                        }
                    }
                }

                // Positions pack suji * 16 + dan: 53 gives suji 3, dan 5, and a stand kind 4 on
                // the gote stand gives 164.
                int fromSuji = from / 16;
                int fromDan = from % 16;

                // 着手した駒の移動前の位置を消す
                if (fromSuji >= 1 && fromSuji <= 9)
                {
                    Rectangle fromRect = GetMasuRect(fromSuji, fromDan);
                    g.DrawImage(baseBitmap, fromRect, fromRect, GraphicsUnit.Pixel);
                }
                else if (fromSuji == 0 || fromSuji == 10)
                {
                    // The stand slot is redrawn with the count left after the move, unless an
                    // edit-mode multi-piece drag has emptied it.
                    if (boardMode != BoardMode.Edit || koma != moveKomaInfo.MovingKoma || moveKomaInfo.MovingKomaCount < 2)
                    {
                        DrawMochigoma(g, koma, kyokumen.CountMochigoma(koma));
                    }
                }
                else if (fromSuji == 11)
                {
                    Rectangle kingRect = GetKingKomadaiRect(fromDan);
                    g.DrawImage(baseBitmap, kingRect, kingRect, GraphicsUnit.Pixel);
                }

                int toSuji = to / 16;
                int toDan = to % 16;

                // 移動先を消し、着手した駒を表示する
                if (toSuji >= 1 && toSuji <= 9)
                {
                    Rectangle toRect = GetMasuRect(toSuji, toDan);
                    g.DrawImage(baseBitmap, toRect, toRect, GraphicsUnit.Pixel);
                    // The landing square is highlighted only in match and make-game modes, and the
                    // piece is drawn on top of the highlight.
                    if ((boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame) && viewPref.HighlightLastMove)
                    {
                        g.DrawImage(highlightBitmap, toRect, new Rectangle(Point.Empty, highlightBitmap.Size), GraphicsUnit.Pixel);
                    }
                    byte toKoma = kyokumen.GetKoma(toSuji, toDan);
                    if (toKoma != 0)
                    {
                        DrawKomaBitmap(g, toKoma, toRect);
                    }
                }
                else if (toSuji == 0 || toSuji == 10)
                {
                    // In edit mode a piece can be dropped onto a stand. KomaKindNormal reduces it
                    // to its unpromoted kind for the receiving side, and kings are never drawn
                    // there.
                    if (koma != 24 && koma != 40)
                    {
                        byte mochigoma = (byte)(Koma.KomaKindNormal(koma) | (toSuji == 0 ? Koma.SENTE : Koma.GOTE));
                        DrawMochigoma(g, mochigoma, kyokumen.CountMochigoma(mochigoma));
                    }
                }
                else if (toSuji == 11)
                {
                    // Dropping onto the king stand always draws the king for that stand: dan 1 for
                    // 24, otherwise 40.
                    DrawKomaBitmap(g, (byte)(toDan == 1 ? 24 : 40), GetKingKomadaiRect(toDan));
                }

                // 取った駒を駒台に描く
                if (addedKoma != 0)
                {
                    // The capture is drawn last, with its count already including the new piece.
                    DrawMochigoma(g, addedKoma, kyokumen.CountMochigoma(addedKoma));
                }
            }
        }

        /// <summary>
        /// 盤上の筋、段（駒台は筋が0か10で段が駒の種類）から描画する位置を取得。
        /// </summary>
        private Rectangle GetMasuRect(int suji, int dan)
        {
            Rectangle rect = Rectangle.Empty;

            if (suji >= 1 && suji <= 9)
            {
                // Rotation mirrors both axes. Suji 1, dan 1 uses xIndex 1 and yIndex 0 (top right)
                // normally, and xIndex 9, yIndex 8 (bottom left) when rotated.
                int xIndex = isBoardViewRotated ? 10 - suji : suji;
                int yIndex = isBoardViewRotated ? 9 - dan : dan - 1;
                // x is measured leftward from boardRect.Right minus the horizontal margin, because
                // suji numbers grow from right to left.
                rect = new Rectangle(boardRect.Right - boardMarginH - komaSize.Width * xIndex,
                    boardRect.Top + boardMarginV + komaSize.Height * yIndex,
                    komaSize.Width, komaSize.Height);
            }
            else if ((!isBoardViewRotated && suji == 0) || (isBoardViewRotated && suji == 10))
            {
                // 右下の駒台：下から歩、香、…、飛の順
                rect = new Rectangle(senteKomadaiRect.Left, senteKomadaiRect.Top + komaSize.Height * (7 - dan),
                    komaSize.Width, komaSize.Height);
            }
            else if ((!isBoardViewRotated && suji == 10) || (isBoardViewRotated && suji == 0))
            {
                // 左上の駒台：上から歩、香、…、飛の順
                rect = new Rectangle(goteKomadaiRect.Left, goteKomadaiRect.Top + boardMarginV + komaSize.Height * (dan - 1),
                    komaSize.Width, komaSize.Height);
            }
            // For any suji other than 0-10 (the king stand included) the result is
            // Rectangle.Empty, which callers such as DrawMochigoma check.
            return rect;
        }

        /// <summary>
        /// 玉台の描画位置（段が1なら先手玉、2なら後手玉）。
        /// </summary>
        private Rectangle GetKingKomadaiRect(int dan)
        {
            if (dan == 1)
            {
                // With the view rotated the two king stands swap screen places, so dan 1 (sente
                // king) uses the gote-side rectangle.
                return !isBoardViewRotated ? senteKingKomadaiRect : goteKingKomadaiRect;
            }
            return !isBoardViewRotated ? goteKingKomadaiRect : senteKingKomadaiRect;
        }

        /// <summary>
        /// 将棋盤上のマウスの位置から筋、段を取得。
        /// 駒台は筋が0（先手）か10（後手）で段が駒の種類、玉台は筋が11で段が1（先手玉）か2（後手玉）。
        /// </summary>
        /// <param name="includeNumSpace">駒台の枚数表示部分も範囲内とするかどうか</param>
        private bool GetKomaPosition(Point mousePt, bool includeNumSpace, out int suji, out int dan)
        {
            suji = 0;
            dan = 0;

            // The subtracted 1 aligns with GetMasuRect. With Right 400, margin 10 and width 40,
            // suji 1 covers X 350-389: X 389 gives x 0 and X 350 gives x 39, both suji 1, and X
            // 349 gives suji 2.
            int x = boardRect.Right - (boardMarginH + 1) - mousePt.X;
            int y = mousePt.Y - (boardRect.Top + boardMarginV);
            if (x >= 0 && y >= 0)
            {
                suji = x / komaSize.Width + 1;
                dan = y / komaSize.Height + 1;
                // Points past the ninth file or rank fall through to the stand and king-stand
                // checks.
                if (suji >= 1 && suji <= 9 && dan >= 1 && dan <= 9)
                {
                    if (isBoardViewRotated)
                    {
                        // Rotation is undone with 10 - n on both axes, the inverse of
                        // GetMasuRect's mapping.
                        suji = 10 - suji;
                        dan = 10 - dan;
                    }
                    return true;
                }
            }

            // The outputs are reset so a point between board and stands never leaves a board
            // coordinate behind.
            suji = 0;
            dan = 0;
            Rectangle rightRect = senteKomadaiRect;
            Rectangle leftRect = goteKomadaiRect;
            if (!includeNumSpace)
            {
                // Without the count column only the piece-image strip, seven pieces tall, counts
                // as a hit.
                rightRect = new Rectangle(senteKomadaiRect.Left, senteKomadaiRect.Top, komaSize.Width, komaSize.Height * 7);
                leftRect = new Rectangle(goteKomadaiRect.Left, goteKomadaiRect.Top + boardMarginV, komaSize.Width, komaSize.Height * 7);
            }

            if (rightRect.Contains(mousePt))
            {
                suji = isBoardViewRotated ? 10 : 0;
                // The lower-right stand counts kinds from the bottom: its lowest row gives dan 1
                // and its top row dan 7.
                dan = 7 - (mousePt.Y - senteKomadaiRect.Top) / komaSize.Height;
                return dan >= 1 && dan <= 7;
            }
            if (leftRect.Contains(mousePt))
            {
                suji = isBoardViewRotated ? 0 : 10;
                // The upper-left stand has a blank band of boardMarginV at the top that holds no
                // piece. A hit there returns false; below it rows count 1 to 7 from the top.
                int top = goteKomadaiRect.Top + boardMarginV;
                if (mousePt.Y < top)
                {
                    return false;
                }
                dan = (mousePt.Y - top) / komaSize.Height + 1;
                return dan >= 1 && dan <= 7;
            }
            // King stands are only clickable in edit mode; elsewhere they report no position.
            if (boardMode == BoardMode.Edit)
            {
                if ((senteKingKomadaiRect.Contains(mousePt) && !isBoardViewRotated) ||
                    (goteKingKomadaiRect.Contains(mousePt) && isBoardViewRotated))
                {
                    suji = 11; // 玉台は筋11、段1（先手）, 2（後手）とする
                    dan = 1;
                    return true;
                }
                if ((goteKingKomadaiRect.Contains(mousePt) && !isBoardViewRotated) ||
                    (senteKingKomadaiRect.Contains(mousePt) && isBoardViewRotated))
                {
                    suji = 11;
                    dan = 2;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 駒の画像を取得。盤面を反転している時は向きの逆の画像を使う。
        /// </summary>
        private Bitmap GetKomaBitmap(byte koma)
        {
            // komaBitmaps holds 32 images per piece style, selected by KomaType. Unrotated, a
            // piece uses offset + koma - 16.
            int offset = (int)viewPref.KomaType * 32;
            if (!isBoardViewRotated)
            {
                return komaBitmaps[offset + koma - 16];
            }

            // Rotated, the kings use each other's fixed image indexes. Other sente pieces use an
            // index 16 higher and gote pieces one 16 lower than unrotated, so the opposite-facing
            // image is drawn.
            if (koma == 24)
            {
                return komaBitmaps[offset + 45 - 16];
            }
            else if (koma == 40)
            {
                return komaBitmaps[offset + 29 - 16];
            }
            else if (Koma.IsSente(koma))
            {
                return komaBitmaps[offset + koma];
            }
            else
            {
                return komaBitmaps[offset + koma - 32];
            }
        }

        /// <summary>
        /// 駒の画像を指定した升に描く。
        /// </summary>
        private void DrawKomaBitmap(Graphics g, byte koma, Rectangle rect)
        {
            Bitmap bitmap = GetKomaBitmap(koma);
            // A null image is skipped rather than drawn.
            if (bitmap != null)
            {
                g.DrawImage(bitmap, rect, new Rectangle(Point.Empty, bitmap.Size), GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// 駒台の駒と持ち駒数を描く。描いた領域を返す。
        /// </summary>
        private Rectangle DrawMochigoma(Graphics g, byte koma, int komaCount)
        {
            // An Empty rectangle means the kind has no stand position, and nothing is drawn.
            Rectangle komaRect = GetMochigomaRect(koma);
            if (komaRect.IsEmpty)
            {
                return komaRect;
            }

            // The count is drawn in a column mochigomaMargin wide to the right of the piece. Both
            // are cleared together so an old count never remains.
            Rectangle numRect = new Rectangle(komaRect.Right, komaRect.Top, mochigomaMargin, komaRect.Height);
            Rectangle union = Rectangle.Union(komaRect, numRect);
            g.DrawImage(baseBitmap, union, union, GraphicsUnit.Pixel);

            // A count of 0 leaves the slot blank, which MakeMovingBackBitmap uses when all pieces
            // of a kind are lifted.
            if (komaCount > 0)
            {
                DrawKomaBitmap(g, koma, komaRect);
                using (Font font = new Font("Arial", 12F, FontStyle.Bold))
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    g.DrawString(komaCount.ToString(), font, Brushes.Black, numRect, format);
                }
            }
            // The union is returned so callers can treat the whole slot, count included, as one
            // area to repaint.
            return union;
        }

        /// <summary>
        /// 駒台の駒と枚数を消して地の背景のみに戻す。
        /// </summary>
        private void EraseMochigoma(byte koma)
        {
            // Unlike DrawMochigoma there is no Empty check; the rectangle is used as returned.
            Rectangle rect = GetMochigomaRect(koma);
            Rectangle numRect = new Rectangle(rect.Right, rect.Top, mochigomaMargin, rect.Height);
            Rectangle union = Rectangle.Union(rect, numRect);

            using (Graphics g = Graphics.FromImage(currentBitmap))
            {
                g.DrawImage(baseBitmap, union, union, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// 持ち駒（先後の区別付き）の駒台での描画位置を取得。
        /// </summary>
        private Rectangle GetMochigomaRect(byte koma)
        {
            // The stand side comes from the piece's side bit, and the slot from its unpromoted
            // kind.
            return GetMasuRect(Koma.IsSente(koma) ? 0 : 10, Koma.KomaKindNormal(koma));
        }

        /// <summary>
        /// 局面編集で複数枚の持ち駒を動かしている時の枚数の画像を作る。
        /// </summary>
        private void MakeMovingKomaCountBitmap()
        {
            // The count is fixed when the image is made, so this must be rerun whenever
            // MovingKomaCount changes before the next paint.
            movingKomaCountBitmap = new Bitmap(komaSize.Width, komaSize.Height);
            using (Graphics g = Graphics.FromImage(movingKomaCountBitmap))
            using (Font font = new Font("Arial", 12F, FontStyle.Bold))
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(moveKomaInfo.MovingKomaCount.ToString(), font, Brushes.Blue,
                    new RectangleF(0, 0, komaSize.Width, komaSize.Height), format);
            }
        }

        /// <summary>
        /// 着手をする前のcurrentBitmapを元に、駒が移動をしている際に見えてはならない部分を消してmovingBackBitmapを作る。
        /// 消した駒の領域を返す。
        /// </summary>
        /// <param name="suji">駒の筋</param>
        /// <param name="dan">駒の段</param>
        /// <param name="koma">駒の種類</param>
        /// <param name="multiKoma">複数枚の持ち駒をまとめて動かすならtrue</param>
        private Rectangle MakeMovingBackBitmap(int suji, int dan, byte koma, bool multiKoma)
        {
            Rectangle rect = Rectangle.Empty;

            using (Graphics g = Graphics.FromImage(movingBackBitmap))
            {
                Rectangle allRect = new Rectangle(Point.Empty, movingBackBitmap.Size);
                // movingBackBitmap starts as a full copy of currentBitmap, so it matches the board
                // exactly apart from the removed piece.
                g.DrawImage(currentBitmap, allRect, allRect, GraphicsUnit.Pixel);

                if (suji >= 1 && suji <= 9)
                {
                    rect = GetMasuRect(suji, dan);
                    g.DrawImage(baseBitmap, rect, rect, GraphicsUnit.Pixel);
                }
                else if (suji == 0 || suji == 10)
                {
                    int count = kyokumen.CountMochigoma(koma);
                    // Lifting one piece redraws the slot with one fewer, e.g. 3 pawns show 2. A
                    // multi-piece drag shows the slot empty.
                    rect = DrawMochigoma(g, koma, multiKoma ? 0 : count - 1);
                }
                else if (suji == 11)
                {
                    rect = GetKingKomadaiRect(dan);
                    g.DrawImage(baseBitmap, rect, rect, GraphicsUnit.Pixel);
                }
            }
            return rect;
        }

        /// <summary>
        /// 棋譜を逆に再生する時のmovingBackBitmapを作る。currentBitmapは一手前の局面になる。
        /// 駒を戻す先の領域を返す。
        /// </summary>
        private Rectangle MakeMovingBackBitmapForReverse(int suji, int dan, byte koma)
        {
            // currentBitmap is replaced by the position one move earlier without invalidating the
            // whole box. The returned highlight square is invalidated separately below.
            Rectangle invalidRect = DrawCurrentBitmap(tesu - 1, false);
            Rectangle rect = GetMasuRect(suji, dan);

            using (Graphics g = Graphics.FromImage(movingBackBitmap))
            {
                Rectangle allRect = new Rectangle(Point.Empty, movingBackBitmap.Size);
                g.DrawImage(currentBitmap, allRect, allRect, GraphicsUnit.Pixel);

                // The square the piece returns to is cleared so the animated piece can travel onto
                // an empty square.
                if (suji >= 1 && suji <= 9)
                {
                    g.DrawImage(baseBitmap, rect, rect, GraphicsUnit.Pixel);
                }
                else
                {
                    // For a stand, the slot is redrawn with the count currently held in kyokumen.
                    rect = DrawMochigoma(g, koma, kyokumen.CountMochigoma(koma));
                }
            }

            if (!invalidRect.IsEmpty)
            {
                boardPictureBox.Invalidate(invalidRect);
            }
            return rect;
        }

        /// <summary>
        /// 局面編集で駒を動かしている間、Shift、Ctrlキーの状態に応じて動かしている駒の表示を変える。
        /// </summary>
        private void ChangeMovingKomaBitmapWithKey()
        {
            // OppositePromoteKoma derives the shown piece from MovingKoma and the Shift and Ctrl
            // states. MovingKoma itself is left unchanged.
            byte koma = Koma.OppositePromoteKoma(moveKomaInfo.MovingKoma, moveKomaInfo.IsShiftDown, moveKomaInfo.IsControlDown);
            movingKomaBitmap = GetKomaBitmap(koma);

            // The flag makes the next Paint draw the drag composite. Only InvalidRect is
            // repainted, not the whole board.
            moveKomaInfo.RedrawInvalidRect = true;
            boardPictureBox.Invalidate(moveKomaInfo.InvalidRect);
        }
        #endregion
    }
}
