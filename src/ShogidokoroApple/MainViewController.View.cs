/*
 * Keeps the main window's view in step with the controller's state: which board mode is active,
 * the current move number (tesu), the current position (kyokumen) and the move list
 * (kifuMoveTimeList). SetBoardMode reads the old boardMode to decide which side effects apply,
 * then stores the new mode, then ends with EnableControls, which sets every toolbar and comment
 * control from the new mode. KifuSelectionDidChange is where a row picked in the move table
 * becomes the current move. It either rejects the pick by putting the row back to tesu, or copies
 * the row into tesu and redraws the board, comment, graphs and analysis state from it. Other
 * helpers lay out the two info panels under the board and refresh the turn, mode and series labels
 * from the same shared fields.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        /// <summary>
        /// Copies a comment into position index of every other game record that shares that
        /// position with the current one. FindAncestorKifuInfo gives the record that owns index,
        /// and each other record is matched against it. The current record's own entry is never
        /// written here.
        /// </summary>
        private void UpdateKifuInfoComment(int index, string comment)
        {
            var targetKifu = kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(index);
            for (var k = 0; k < kifuInfoList.Count; k++)
            {
                if (k != currKifuInfoNum)
                {
                    var info2 = kifuInfoList[k];
                    // Reset to 0 for each record, because IsDescendantOf reports the branch point
                    // back through this ref argument.
                    var kifuBranchIndex = 0;
                    // The position is shared when the record is the target itself, or when it
                    // splits from the target after index. For example, with index 20, a record
                    // branching at move 30 gets the comment, while one branching at move 15 has
                    // its own move 20 and is left alone.
                    if (info2.IsDescendantOf(targetKifu, ref kifuBranchIndex) && (info2 == targetKifu || kifuBranchIndex > index))
                    {
                        info2.KyokumenList[index].Comment = comment;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the last engine info of panel num into a move comment when the preference asks for
        /// it, then stores it through the same handler as the update-comment button.
        /// </summary>
        private void AddScoreAndPvAsCommentIfNeeded(int num)
        {
            if (!viewPref.SaveScoreAndPvAsComment)
            {
                return;
            }
            // Starting from empty strings lets the checks below tell which parts GetLastInfo
            // actually filled in.
            var scoreStr = "";
            var timeStr = "";
            var pvStr = "";
            infoViewControl[num].GetLastInfo(ref scoreStr, ref timeStr, ref pvStr);
            // With both parts present, the comment is the score followed by the time, a line
            // break, then the PV. With only one part present, that part alone is used and the time
            // is dropped.
            if (!scoreStr.Equals("") && !pvStr.Equals(""))
            {
                SetCommentText(scoreStr + timeStr + Environment.NewLine + pvStr);
            }
            else if (!scoreStr.Equals("") || !pvStr.Equals(""))
            {
                SetCommentText(!scoreStr.Equals("") ? scoreStr : pvStr);
            }
            // This runs even when nothing new was set above, so any text already in the comment
            // box is committed whenever the preference is on.
            if (!((NSString)commentTextView.TextStorage.MutableString).Equals(""))
            {
                // Passing null as the sender reuses the button handler's logic to store the
                // comment.
                updateCommentButton_Click(null);
            }
        }

        /// <summary>
        /// Marks or unmarks a move-list line as having a comment by overwriting one fixed character
        /// column with "*" or a space. Everything else in the line is kept. For example, "abcdefgh"
        /// with hasComment and column 4 becomes "abcd*fgh". The line must be at least 18 characters
        /// long (column 17 case) or 5 characters long (column 4 case), or Substring throws.
        /// </summary>
        private string MakeNewKifuLine(string kifuLine, bool hasComment, int lineIndex)
        {
            string str;
            // In the non-Japanese layout, only the first line puts the marker at column 17; every
            // other line, and every Japanese line, uses column 4.
            if (!isJapanese && lineIndex == 0)
            {
                str = kifuLine.Substring(0, 17) + (hasComment ? "*" : " ") + kifuLine.Substring(18);
            }
            else
            {
                str = kifuLine.Substring(0, 4) + (hasComment ? "*" : " ") + kifuLine.Substring(5);
            }
            return str;
        }

        /// <summary>
        /// Maps the ReplaySpeed preference (0 to 4) to the replay timer interval; a higher setting
        /// gives a longer interval, for example 2 gives 0.5 and 4 gives 1.0.
        /// </summary>
        private void ReplaySpeedToInterval()
        {
            switch (viewPref.ReplaySpeed)
            {
                case 0:
                    kifuTimerInterval = 0.25;
                    return;
                case 1:
                    kifuTimerInterval = 0.35;
                    return;
                case 2:
                    kifuTimerInterval = 0.5;
                    return;
                case 3:
                    kifuTimerInterval = 0.75;
                    return;
                case 4:
                    kifuTimerInterval = 1.0;
                    return;
                // Any other value leaves kifuTimerInterval at whatever it held before.
                default:
                    return;
            }
        }

        /// <summary>
        /// Stores the range in the preferences first, then hands that same value to both the game
        /// graph and the analysis result view so they scale scores alike.
        /// </summary>
        public void SetScoreRange(int range)
        {
            viewPref.ScoreRange = range;
            graphView.SetScoreRange(viewPref.ScoreRange);
            analyzeGameResultViewController.SetScoreRange(viewPref.ScoreRange);
        }

        /// <summary>
        /// Resizes and stacks the two info panels in the space past the board's Bottom edge. With
        /// one panel shown it takes all the height; with two, each takes half. Nothing changes if
        /// the window is zooming or if the space left is zero or negative.
        /// </summary>
        public void ChangeInfoViewSize()
        {
            var windowDelegate = (MainWindowDelegate)View.Window.Delegate;
            if ((windowDelegate != null) && windowDelegate.ZoomingWindowNow())
            {
                return;
            }
            // Panels start one PanelGap past the board, at the board's left edge.
            CGPoint leftBottom = new CGPoint(boardView.Frame.Left, boardView.Frame.Bottom + Const.PanelGap);
            CGSize viewSize = infoViewContainer1.Frame.Size;
            if (infoViewContainer2.Hidden)
            {
                viewSize.Height = (View.Frame.Height - leftBottom.Y);
                if (viewSize.Height <= 0)
                {
                    return;
                }
                // When the second panel is hidden, it is moved to the first panel's location so
                // the two stay stacked together when it is shown again.
                infoViewContainer1.Frame = new CGRect(leftBottom, viewSize);
                if (infoViewContainer2.Frame.Top != infoViewContainer1.Frame.Top)
                {
                    infoViewContainer2.SetFrameOrigin(infoViewContainer1.Frame.Location);
                }
            }
            else
            {
                // One gap is subtracted before halving, and the result is cut to a whole number.
                // For example, 300 points of remaining height after the gap gives 150 per panel.
                viewSize.Height = (int)((View.Frame.Height - leftBottom.Y - Const.PanelGap) / 2);
                if (viewSize.Height <= 0)
                {
                    return;
                }
                infoViewContainer1.SetFrameSize(viewSize);
                infoViewContainer2.SetFrameSize(viewSize);
                // The second slot starts one panel height plus one gap past the first slot.
                var origin = leftBottom;
                origin.Y = leftBottom.Y + viewSize.Height + Const.PanelGap;
                // Whichever panel currently has the smaller Top keeps the first slot, so resizing
                // never swaps the panels' order.
                if (infoViewContainer1.Frame.Top < infoViewContainer2.Frame.Top)
                {
                    infoViewContainer1.SetFrameOrigin(leftBottom);
                    infoViewContainer2.SetFrameOrigin(origin);
                }
                else
                {
                    infoViewContainer2.SetFrameOrigin(leftBottom);
                    infoViewContainer1.SetFrameOrigin(origin);
                }
            }
        }

        /// <summary>
        /// In an engine-vs-engine match only, orders the two info panels by the InfoViewLocation
        /// preference, using the two slots they already occupy. top is the location with the
        /// smaller Top and bottom is the other.
        /// </summary>
        private void SetInfoViewLocation()
        {
            if (boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.EngineToEngine)
            {
                var top = (infoViewContainer1.Frame.Top < infoViewContainer2.Frame.Top) ? infoViewContainer1.Frame.Location : infoViewContainer2.Frame.Location;
                var bottom = (infoViewContainer1.Frame.Top > infoViewContainer2.Frame.Top) ? infoViewContainer1.Frame.Location : infoViewContainer2.Frame.Location;
                // Relative puts panel 1 in the smaller-Top slot whenever it is not already there.
                if ((viewPref.InfoViewLocation == InfoViewLocation.Relative) && (infoViewContainer1.Frame.Top > infoViewContainer2.Frame.Top))
                {
                    infoViewContainer1.SetFrameOrigin(top);
                    infoViewContainer2.SetFrameOrigin(bottom);
                }
                else if (((viewPref.InfoViewLocation == InfoViewLocation.SenteAbove) && (processInfo[0].WhichSide == 16)) ||
                        ((viewPref.InfoViewLocation == InfoViewLocation.GoteAbove) && (processInfo[0].WhichSide == 32)))
                {
                    if (infoViewContainer1.Frame.Top > infoViewContainer2.Frame.Top)
                    {
                        infoViewContainer1.SetFrameOrigin(top);
                        infoViewContainer2.SetFrameOrigin(bottom);
                    }
                }
                else if (((viewPref.InfoViewLocation == InfoViewLocation.SenteAbove) && (processInfo[0].WhichSide == 32)) ||
                        ((viewPref.InfoViewLocation == InfoViewLocation.GoteAbove) && (processInfo[0].WhichSide == 16)))
                {
                    if (infoViewContainer1.Frame.Top < infoViewContainer2.Frame.Top)
                    {
                        infoViewContainer1.SetFrameOrigin(bottom);
                        infoViewContainer2.SetFrameOrigin(top);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the two turn strings that SetTebanLabel shows. The fixed Japanese handicap
        /// wording is used only when the UI is Japanese and the position is a handicap one. current
        /// picks whether the current position or the first position of the game is tested.
        /// </summary>
        private void SetTebanLabelString(bool current)
        {
            if (isJapanese && KomaochiUtil.IsKomaochi(current ? this.kyokumen : this.kyokumenList[0]))
            {
                senteTurnStr = "下手番";
                goteTurnStr = "上手番";
            }
            else
            {
                senteTurnStr = ShogidokoroApple.Properties.Resources.SenteTurn;
                goteTurnStr = ShogidokoroApple.Properties.Resources.GoteTurn;
            }
        }

        /// <summary>
        /// Depends on SetTebanLabelString having set senteTurnStr and goteTurnStr first.
        /// </summary>
        private void SetTebanLabel()
        {
            tebanLabel.StringValue = kyokumen.IsTurnSente ? senteTurnStr : goteTurnStr;
        }

        /// <summary>
        /// Flips the turn in the position and refreshes the label at once, so the two cannot
        /// disagree.
        /// </summary>
        private void ToggleTurn()
        {
            kyokumen.ToggleTurn();
            SetTebanLabel();
        }

        /// <summary>
        /// Shows the side opposite to kyokumen.IsTurnSente without changing kyokumen. It always
        /// uses the resource strings, so handicap wording is not applied here.
        /// </summary>
        public void ToggleTebanLabel()
        {
            tebanLabel.StringValue = kyokumen.IsTurnSente ? ShogidokoroApple.Properties.Resources.GoteTurn : ShogidokoroApple.Properties.Resources.SenteTurn;
        }

        public int GetTesu()
        {
            return tesu;
        }

        /// <summary>
        /// Clamps the request to a valid row and selects it. For example, with 10 rows, 15 becomes
        /// 9. With an empty list the result is 0. tesu itself is not set here;
        /// KifuSelectionDidChange copies the selected row into tesu.
        /// </summary>
        public void SetTesu(int currTesu)
        {
            currTesu = Math.Max(Math.Min(kifuMoveTimeList.Count - 1, currTesu), 0);
            kifuTableView.SelectRow(currTesu, false);
            kifuTableView.ScrollRowToVisible(currTesu);
        }

        public int GetNameTimeViewWidth()
        {
            return (int)nameTimeView.Frame.Width;
        }

        /// <summary>
        /// The height of the split view's first subview is used as the split distance.
        /// </summary>
        public int GetGraphSplitDistance()
        {
            return (int)graphSplitView.Subviews[0].Frame.Height;
        }

        public int GetNormalGraphSplitDistance()
        {
            return boardScaleInfos[normalWindowBoardScaleNum].GraphSplitDistance;
        }

        /// <summary>
        /// Switches board mode. Checks that compare the old and new modes run while boardMode still
        /// holds the old mode, and work that depends on the new mode runs after the assignment.
        /// </summary>
        public void SetBoardMode(BoardMode newMode)
        {
            // Going from a match back to Play shows the comment box, first info panel and graph
            // again when the first panel had been hidden.
            if ((boardMode == BoardMode.Match) && (newMode == BoardMode.Play))
            {
                if (infoViewContainer1.Hidden)
                {
                    commentBox.Hidden = false;
                    infoViewContainer1.Hidden = false;
                    graphView.Hidden = false;
                }
            }
            // Worked out before boardMode is overwritten, since entering or leaving Edit both need
            // the board redrawn later.
            bool clearComment = newMode == BoardMode.Edit || boardMode == BoardMode.Edit;
            // The tournament-result open button is on only in Play and Edit, so it changes only
            // when crossing into or out of those two modes.
            if (((boardMode != BoardMode.Play) && (boardMode != BoardMode.Edit)) && ((newMode == BoardMode.Play) || (newMode == BoardMode.Edit)))
            {
                tournamentResultViewController.EnableOpenButton(true);
            }
            else if (((boardMode == BoardMode.Play) || (boardMode == BoardMode.Edit)) && ((newMode != BoardMode.Play) && (newMode != BoardMode.Edit)))
            {
                tournamentResultViewController.EnableOpenButton(false);
            }
            if (newMode == BoardMode.Analyze)
            {
                seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.AnalyzingKeyUsage;
            }
            else if (boardMode == BoardMode.Analyze)
            {
                seriesLabel.StringValue = "";
            }
            // These flags are decided from the old mode but acted on after the switch. The engine
            // graph is redrawn when entering an engine match, or when returning to Play from one
            // with no score drawn yet. The analysis graph is refreshed when returning to Play from
            // game analysis with no score.
            bool computeGraphEngine = false;
            bool computeGraphAnalysis = false;
            if ((newMode == BoardMode.Match && IsEngineMatch())
                || (newMode == BoardMode.Play && boardMode == BoardMode.Match && IsEngineMatch() && !graphView.HasScore()))
            {
                computeGraphEngine = true;
            }
            else if (newMode == BoardMode.Play && boardMode == BoardMode.AnalyzeGame && !analyzeGameResultViewController.HasScore())
            {
                computeGraphAnalysis = true;
            }
            // The debug log's text mode is turned off when entering an engine-driven mode (engine
            // match, analysis, game analysis or problem) from Play, Edit or WaitNetwork, and
            // turned back on when returning to Play from one of those modes.
            if (((boardMode == BoardMode.Play) || (boardMode == BoardMode.Edit) || (boardMode == BoardMode.WaitNetwork)) && ((newMode == BoardMode.Match && IsEngineMatch()) || (newMode == BoardMode.Analyze || newMode == BoardMode.AnalyzeGame || newMode == BoardMode.Problem)))
            {
                debugViewController.ChangeLogTextMode(false);
            }
            else if ((newMode == BoardMode.Play) && ((boardMode == BoardMode.Match && IsEngineMatch()) || (boardMode == BoardMode.Analyze || boardMode == BoardMode.AnalyzeGame || boardMode == BoardMode.Problem)))
            {
                debugViewController.ChangeLogTextMode(true);
            }
            // From here on, every check sees the new mode.
            boardMode = newMode;
            if (clearComment)
            {
                boardView.RedrawCurrentImage();
            }
            if (computeGraphEngine)
            {
                graphView.NeedsDisplay = true;
            }
            else if (computeGraphAnalysis)
            {
                analyzeGameResultViewController.RefreshGraph();
            }
            // Play and Replay show no mode text; each other listed mode shows its own resource
            // string.
            if (boardMode == BoardMode.Play)
            {
                modeLabel.StringValue = "";
            }
            else if (boardMode == BoardMode.Edit)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.Editing;
            }
            else if (boardMode == BoardMode.Match)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.Playing;
            }
            else if (boardMode == BoardMode.Problem)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.SolvingProblem;
            }
            else if (boardMode == BoardMode.Analyze)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.Analyzing;
            }
            else if (boardMode == BoardMode.AnalyzeGame)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.AnalyzingGame;
            }
            else if (boardMode == BoardMode.MakeGame)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.MakingGame;
            }
            else if (boardMode == BoardMode.Replay)
            {
                modeLabel.StringValue = "";
            }
            else if (boardMode == BoardMode.WaitNetwork)
            {
                modeLabel.StringValue = ShogidokoroApple.Properties.Resources.Waiting;
            }
            // Runs last so that the controls reflect the new boardMode.
            EnableControls();
        }

        public bool IsKomaMovingWithMouse()
        {
            return boardView.IsKomaMovingWithMouse();
        }

        public bool IsChangeableMode()
        {
            return boardMode == BoardMode.Play || boardMode == BoardMode.Edit;
        }

        public bool IsAnalyzePositionChangeable()
        {
            return analyzeInfo.Status == AnalyzeEngineStatus.Thinking ||
                    analyzeInfo.Status == AnalyzeEngineStatus.Idling;
        }

        public void EnableControls()
        {
            // hasKifu means at least one row; navigation needs more than one row, since the first
            // row alone gives nothing to move between.
            var hasKifu = kifuMoveTimeList.Count > 0;
            var hasMoreThanOneKifu = kifuMoveTimeList.Count > 1;
            // Play and Edit allow opening, analysis, problems and free navigation; match-only
            // buttons stay off.
            if (IsChangeableMode())
            {
                toolOpenButton.Enabled = true;
                toolSaveButton.Enabled = hasKifu;
                toolLogoutButton.Enabled = false;
                toolResignButton.Enabled = false;
                toolUndoButton.Enabled = false;
                toolMoveNowButton.Enabled = false;
                toolEnterKingButton.Enabled = false;
                toolInterruptButton.Enabled = false;
                toolAnalyzeButton.Enabled = true;
                toolAnalyzeGameButton.Enabled = true;
                toolProblemButton.Enabled = true;
                toolFirstMoveButton.Enabled = hasMoreThanOneKifu;
                toolReverseMoveButton.Enabled = hasMoreThanOneKifu;
                toolPrevMoveButton.Enabled = hasMoreThanOneKifu;
                toolStopMoveButton.Enabled = false;
                toolNextMoveButton.Enabled = hasMoreThanOneKifu;
                toolForwardMoveButton.Enabled = hasMoreThanOneKifu;
                toolLastMoveButton.Enabled = hasMoreThanOneKifu;
                if (boardMode == BoardMode.Play)
                {
                    // In Play, the label turns red when the comment box text differs from the
                    // stored comment of the current move. This branch never turns the label back,
                    // even when the texts match.
                    if (hasKifu && !kyokumenList[tesu].Comment.Equals((string)(NSString)commentTextView.TextStorage.MutableString))
                    {
                        commentLabel.StringValue = ShogidokoroApple.Properties.Resources.CommentNotUpdated;
                        commentLabel.TextColor = NSColor.Red;
                    }
                }
                else if (!hasKifu && commentLabel.StringValue.Equals(ShogidokoroApple.Properties.Resources.CommentNotUpdated))
                {
                    commentLabel.StringValue = ShogidokoroApple.Properties.Resources.Comment;
                    commentLabel.TextColor = NSColor.Label;
                }
                updateCommentButton.Enabled = hasKifu;
                deleteCommentButton.Enabled = hasKifu;
                commentTextView.Editable = true;
            }
            else
            {
                toolOpenButton.Enabled = false;
                toolSaveButton.Enabled = false;
                toolLogoutButton.Enabled = false;
                // In a match, the buttons depend on match type. Engine-vs-engine enables resign,
                // undo and enter-king. A network match defers to EnableMatchControls for whose
                // turn it is. Other match types turn all three off here.
                if (boardMode == BoardMode.Match)
                {
                    if (matchInfo.MatchType == MatchType.EngineToEngine)
                    {
                        toolResignButton.Enabled = true;
                        toolUndoButton.Enabled = true;
                        toolEnterKingButton.Enabled = true;
                    }
                    else if (matchInfo.MatchType == MatchType.HumanToNetwork)
                    {
                        toolUndoButton.Enabled = false;
                        EnableMatchControls();
                    }
                    else
                    {
                        toolResignButton.Enabled = false;
                        toolUndoButton.Enabled = false;
                        toolEnterKingButton.Enabled = false;
                    }
                }
                else
                {
                    // Outside matches, only game making allows resign and undo.
                    toolResignButton.Enabled = (boardMode == BoardMode.MakeGame);
                    toolUndoButton.Enabled = (boardMode == BoardMode.MakeGame);
                    toolEnterKingButton.Enabled = false;
                }
                toolMoveNowButton.Enabled = false;
                // In a match, interrupt is off only for server matches. In other modes, it is off
                // in Replay, WaitNetwork and Analyze.
                if (boardMode == BoardMode.Match)
                {
                    if (IsServerMatch())
                    {
                        toolInterruptButton.Enabled = false;
                    }
                    else
                    {
                        toolInterruptButton.Enabled = true;
                    }
                }
                else
                {
                    toolInterruptButton.Enabled = (boardMode != BoardMode.Replay) && (boardMode != BoardMode.WaitNetwork) && (boardMode != BoardMode.Analyze);
                }
                // Moving through the list is allowed only in analysis, or in game making with
                // branches, and only with more than one row.
                bool hasForwardKifu = hasMoreThanOneKifu && (boardMode == BoardMode.Analyze || boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch);
                toolAnalyzeButton.Enabled = boardMode == BoardMode.Analyze;
                toolAnalyzeGameButton.Enabled = false;
                toolProblemButton.Enabled = false;
                toolFirstMoveButton.Enabled = hasForwardKifu;
                toolReverseMoveButton.Enabled = false;
                toolPrevMoveButton.Enabled = hasForwardKifu;
                toolStopMoveButton.Enabled = boardMode == BoardMode.Replay;
                toolNextMoveButton.Enabled = hasForwardKifu;
                toolForwardMoveButton.Enabled = false;
                toolLastMoveButton.Enabled = hasForwardKifu;
                // Comments can be edited only where the position can be chosen freely: game making
                // with branches, and analysis. Elsewhere the box is read-only and its label is
                // reset.
                if (boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch || boardMode == BoardMode.Analyze)
                {
                    commentTextView.Editable = true;
                    updateCommentButton.Enabled = true;
                    deleteCommentButton.Enabled = true;
                }
                else
                {
                    commentTextView.Editable = false;
                    commentLabel.StringValue = ShogidokoroApple.Properties.Resources.Comment;
                    commentLabel.TextColor = NSColor.Label;
                    updateCommentButton.Enabled = false;
                    deleteCommentButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Sets the match buttons from whose turn it is. On the human's turn, resign, undo and
        /// enter-king are on. On the engine's turn, only move-now is on, and only while no move
        /// animation is running. Network matches switch only resign and enter-king, and leave undo
        /// untouched.
        /// </summary>
        private void EnableMatchControls()
        {
            if (matchInfo.MatchType == MatchType.HumanToEngine)
            {
                if ((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente) || (matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote))
                {
                    toolResignButton.Enabled = true;
                    toolUndoButton.Enabled = true;
                    toolMoveNowButton.Enabled = false;
                    toolEnterKingButton.Enabled = true;
                }
                else
                {
                    toolResignButton.Enabled = false;
                    toolUndoButton.Enabled = false;
                    toolMoveNowButton.Enabled = !animationInfo.AnimatingNow;
                    toolEnterKingButton.Enabled = false;
                }
            }
            else if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                if ((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente) || (matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote))
                {
                    toolResignButton.Enabled = true;
                    toolEnterKingButton.Enabled = true;
                }
                else
                {
                    toolResignButton.Enabled = false;
                    toolEnterKingButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Turns off resign and enter-king without touching any other button.
        /// </summary>
        public void DisableTwoButtons()
        {
            toolResignButton.Enabled = false;
            toolEnterKingButton.Enabled = false;
        }

        /// <summary>
        /// Builds the series status text. Status wording depends on whether CurrGameIndex is still
        /// within SeriesGames, and on isInterrupted. A "current/total" count follows, with the
        /// count capped at the total. For example, after a 5-game match ends with CurrGameIndex 6,
        /// the text shows the finished wording and 5/5.
        /// </summary>
        private void SetSeriesLabel(bool isInterrupted)
        {
            if (boardMode == BoardMode.Match)
            {
                // A single-game match shows no series text.
                if (matchInfo.SeriesGames == 1)
                {
                    seriesLabel.StringValue = "";
                }
                else
                {
                    if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames)
                    {
                        if (isInterrupted)
                        {
                            seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveInterrupted;
                        }
                        else
                        {
                            seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveMode;
                        }
                    }
                    else
                    {
                        seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveFinished;
                    }
                    var index = Math.Min(matchInfo.CurrGameIndex, matchInfo.SeriesGames);
                    // For example: "  3/5 ( A  2-1-0  B )", giving sente wins, draws and gote wins
                    // between the two names.
                    seriesLabel.StringValue += string.Format("  {0}/{1} ( {2}  {3}-{4}-{5}  {6} )", index, matchInfo.SeriesGames,
                                                            seriesInfo.SenteName, seriesInfo.SenteWinCount, seriesInfo.DrawCount, seriesInfo.GoteWinCount, seriesInfo.GoteName);
                }
                // Applied even when the label was just cleared for a single game.
                ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
            }
            else if (boardMode == BoardMode.Problem)
            {
                if (problemInfo.IsConsecutive())
                {
                    if (problemInfo.CurrGameIndex <= problemInfo.SeriesGames)
                    {
                        if (isInterrupted)
                        {
                            seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveProblemInterrupted;
                        }
                        else
                        {
                            seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveProblemMode;
                        }
                    }
                    else
                    {
                        seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveProblemFinished;
                    }
                    // Problem and game-analysis series show the current file path relative to the
                    // search folder, not the score.
                    var problemFile = PathUtil.GetRelativePath(problemPref.SearchPath, currFilePath);
                    var index = Math.Min(problemInfo.CurrGameIndex, problemInfo.SeriesGames);
                    seriesLabel.StringValue += string.Format("  {0}/{1} ( {2} )", index, problemInfo.SeriesGames, problemFile);
                    ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
                }
            }
            else if (boardMode == BoardMode.AnalyzeGame && analyzeGameInfo.IsConsecutive())
            {
                if (analyzeGameInfo.CurrGameIndex <= analyzeGameInfo.SeriesGames)
                {
                    if (isInterrupted)
                    {
                        seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveAnalysisInterrupted;
                    }
                    else
                    {
                        seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveAnalysisMode;
                    }
                }
                else
                {
                    seriesLabel.StringValue = ShogidokoroApple.Properties.Resources.ConsecutiveAnalysisFinished;
                }
                var gameRecordFile = PathUtil.GetRelativePath(analyzeGamePref.SearchPath, currFilePath);
                var index = Math.Min(analyzeGameInfo.CurrGameIndex, analyzeGameInfo.SeriesGames);
                seriesLabel.StringValue += string.Format("  {0}/{1} ( {2} )", index, analyzeGameInfo.SeriesGames, gameRecordFile);
                ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
            }
        }

        /// <summary>
        /// Moves the move-table selection one row per wheel step, up or down, and stops at the
        /// first and last rows. It does nothing outside Play and Edit, or with fewer than two rows.
        /// The board then follows through the usual selection-change handling.
        /// </summary>
        public void KifuMoveTimeScrollWheel(bool up)
        {
            if (!IsChangeableMode() || kifuMoveTimeList.Count < 2)
            {
                return;
            }
            // -1 means no move is possible in that direction.
            var row = -1;
            if (up && (kifuTableView.SelectedRow > 0))
            {
                row = (int)kifuTableView.SelectedRow - 1;
            }
            else if (!up && (kifuTableView.SelectedRow < kifuTableView.RowCount - 1))
            {
                row = (int)kifuTableView.SelectedRow + 1;
            }
            if (row != -1)
            {
                kifuTableView.SelectRow(row, false);
                kifuTableView.ScrollRowToVisible(row);
            }
        }

        /// <summary>
        /// Handles a new row selection in the move table. The selection is either rejected by
        /// putting the row back to tesu, or accepted by making that row the current move and
        /// refreshing everything that depends on it.
        /// </summary>
        public void KifuSelectionDidChange()
        {
            // After a reload that must keep the move number, the old row is selected again, if it
            // still exists. The flag is cleared, so only one selection change is absorbed this
            // way.
            if (dontChangeTesuWhenReloaded)
            {
                if (tesu < kifuTableView.RowCount)
                {
                    kifuTableView.SelectRow(tesu, false);
                }
                dontChangeTesuWhenReloaded = false;
            }
            else
            {
                var lastMove = MoveUtil.GetLastMove(moveList);
                // Lists, per mode, when the user may not change the move. In a match it is blocked
                // unless allowed or the last move is a null move. In game making and analysis it
                // is blocked while dragging a piece. In problems it is blocked except row 0 of a
                // series. In game analysis and Replay, only the row being processed is accepted.
                var returnNow = ((boardMode == BoardMode.Edit) && IsKomaMovingWithMouse()) ||
                                ((boardMode == BoardMode.Match) && !isSelectedIndexChangeable && ((lastMove != null) && !lastMove.IsNullMove)) ||
                                ((boardMode == BoardMode.MakeGame) && (IsKomaMovingWithMouse() || (!makeGamePref.MakeBranch && !isSelectedIndexChangeable) || ((makeGamePref.MakeBranch && (kifuTableView.SelectedRow == kifuTableView.RowCount - 1)) && MoveUtil.IsNullMoveLast(moveList)))) ||
                                ((boardMode == BoardMode.Problem) && (!problemInfo.IsConsecutive() || kifuTableView.SelectedRow != 0)) ||
                                ((boardMode == BoardMode.Analyze) && (IsKomaMovingWithMouse() || !IsAnalyzePositionChangeable() || (kifuTableView.SelectedRow == kifuTableView.RowCount - 1) && MoveUtil.IsNullMoveLast(moveList))) ||
                                ((boardMode == BoardMode.AnalyzeGame) && (kifuTableView.SelectedRow != analyzeGameInfo.CurrTesu)) ||
                                ((boardMode == BoardMode.Replay) && (kifuTableView.SelectedRow != animationInfo.CurrTesu));

                if (returnNow)
                {
                    // A rejected change puts the selection back on the current move.
                    kifuTableView.SelectRow(tesu, false);
                }
                else
                {
                    if ((boardMode == BoardMode.Match) && (lastMove != null) && lastMove.IsNullMove)
                    {
                        // 棋譜欄でnull指しを表示することがあるので
                        if (!matchInfo.IsFloodgate || (networkInfo.Status == NetworkStatus.Playing))
                        {
                            kifuTableView.SelectRow(tesu, false);
                        }
                    }
                    // In a match with a trailing null move, this reads back the row reselected
                    // above, unless it is a Floodgate game that is not in the Playing state.
                    tesu = (int)kifuTableView.SelectedRow;
                    // A new Kyokumen is built from the list entry instead of using the entry
                    // itself as the current position.
                    kyokumen = new Kyokumen(kyokumenList[tesu]);
                    SetTebanLabel();
                    boardView.DrawCurrentImage();
                    ShowCurrentSpentTime();

                    // コメントを表示する場合、スクロールバーが先頭に戻るようにする
                    var scrollView = (NSScrollView)commentTextView.Superview.Superview;
                    // The comment is scrolled to the start only when there is text and the view is
                    // scrolled away from the start.
                    if (!kyokumen.Comment.Equals(""))
                    {
                        if (scrollView.DocumentVisibleRect.Y > 0)
                        {
                            commentTextView.ScrollRangeToVisible(new NSRange(0, 0));
                        }
                    }
                    SetCommentText(kyokumen.Comment);
                    graphView.SetTesu(tesu);
                    analyzeGameResultViewController.SetTesu(tesu, moveList);
                    // Cleared after each accepted change, so in a match or non-branch game making
                    // the next change is blocked until this flag is set again.
                    isSelectedIndexChangeable = false;

                    // 分岐作成中、解析中なら合法手の数を求める
                    if ((boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) || (boardMode == BoardMode.Analyze))
                    {
                        // Legal moves are refreshed for the new position, since branching and
                        // analysis let the user play moves from it.
                        possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
                        // Analysis starts again only when the move actually changed. A thinking
                        // engine is told to stop, and ReadyToNextAnalyze marks that the new
                        // position should be sent once it answers. Undo and interrupt are off
                        // meanwhile. An idle engine gets the new position and a go command at
                        // once, with its clock restarted.
                        if (boardMode == BoardMode.Analyze && tesu != analyzeInfo.Tesu)
                        {
                            analyzeInfo.Tesu = tesu;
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
            }
        }
    }
}
