/*
 * Implements the main window's menu behaviour: deciding which items are enabled, what their titles
 * and check marks show, and what each command does. MenuItemEnabled first sets dynamic titles and
 * check states, then applies global blocks (piece dragging, modal or sheet windows, hidden
 * window), and finally chooses enablement from the board mode and whether a move list exists. The
 * command handlers open modal storyboard windows or open/save panels, and read or write files or
 * the pasteboard. They also update state shared with the rest of the controller, chiefly
 * currFilePath, currKifuType, viewPref, the save-panel selections and the board view. MenuSaveKifu
 * relies on currFilePath, which is set by Save As and deliberately cleared after saving a position
 * or an analysis file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using AppKit;
using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        /// <summary>
        /// Validates one menu item. Unmatched actions fall through to false. Titles and check
        /// states are set before any early return, so a disabled item still shows text that matches
        /// the current state.
        /// </summary>
        public bool MenuItemEnabled(NSMenuItem item)
        {
            // The selector name includes the trailing colon, and every branch below compares it to
            // a literal, so renaming an action method means updating these strings as well.
            String menuAction = item.Action.Name;
            // Only the changeable-mode branch uses this, to gate the save and copy items; an empty
            // kifuMoveTimeList disables all of them there.
            Boolean kifuListExists = this.kifuMoveTimeList.Count > 0;

            // The three window toggles share one item each: the title flips between Hide and Show
            // depending on whether that window is currently on screen.
            if (menuAction.Equals("tournamentResultMenuItem_Click:"))
            {
                // tournamentResultWindowController is read here without a null check, so it must
                // already exist whenever the menu is validated.
                if (this.tournamentResultWindowController.Window.IsVisible)
                    item.Title = Resources.HideTournamentResult;
                else
                    item.Title = Resources.ShowTournamentResult;
            }
            else if (menuAction.Equals("analyzeGameResultMenuItem_Click:"))
            {
                // Same show/hide title flip, here for the game-analysis result window.
                if (this.analyzeGameResultWindowController.Window.IsVisible)
                    item.Title = Resources.HideGameAnalysis;
                else
                    item.Title = Resources.ShowGameAnalysis;
            }
            else if (menuAction.Equals("debugWindowMenuItem_Click:"))
            {
                // Same show/hide title flip, here for the debug window.
                if (this.debugWindowController.Window.IsVisible)
                    item.Title = Resources.HideDebugWindow;
                else
                    item.Title = Resources.ShowDebugWindow;
            }
            else if (menuAction.Equals("copyKifuMenuItem_Click:"))
            {
                // 「棋譜をコピー」
                this.SetupCopyKifuMenu(item);
            }
            else if (menuAction.Equals("copyBoardMenuItem_Click:"))
            {
                // 「局面をコピー」
                this.SetupCopyBoardMenu(item);
            }
            else if (menuAction.Equals("startPositionEditMenuItem_Click:"))
            {
                // The same item both starts and ends position editing, so its title follows
                // boardMode; MenuStartPositionEdit uses the same test to pick the action.
                if (this.boardMode == BoardMode.Edit)
                {
                    item.Title = Resources.FinishPositionEdit;
                }
                else
                {
                    item.Title = Resources.StartPositionEdit;
                }
            }
            else if (menuAction.Equals("rotateBoardViewMenuItem_Click:"))
            {
                // Shown as a check mark rather than a title change, reflecting the board view's
                // own rotation flag.
                if (this.boardView.IsBoardViewRotated())
                    item.State = NSCellStateValue.On;
                else
                    item.State = NSCellStateValue.Off;
            }
            else if (menuAction.Equals("boardScale100PercentMenuItem_Click:"))
            {
                // boardScaleNum is an index from 0 to 4, matched in order to the 100, 150, 200,
                // 300 and 400 percent items. For example, boardScaleNum 2 checks only the 200%
                // item and clears the other four.
                item.State = this.boardScaleNum == 0 ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (menuAction.Equals("boardScale150PercentMenuItem_Click:"))
            {
                item.State = this.boardScaleNum == 1 ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (menuAction.Equals("boardScale200PercentMenuItem_Click:"))
            {
                item.State = this.boardScaleNum == 2 ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (menuAction.Equals("boardScale300PercentMenuItem_Click:"))
            {
                item.State = this.boardScaleNum == 3 ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (menuAction.Equals("boardScale400PercentMenuItem_Click:"))
            {
                item.State = this.boardScaleNum == 4 ? NSCellStateValue.On : NSCellStateValue.Off;
            }

            // From here on the checks return false for every item, including quitApp, but the
            // titles and states set above are already in place.
            if (this.IsKomaMovingWithMouse())
                return false;

            // モーダルウィンドウ表示中はすべてのメニューを無効にする
            if (NSApplication.SharedApplication.ModalWindow != null)
                return false;

            // シートウィンドウ表示中はすべてのメニューを無効にする
            if (this.View.Window.AttachedSheet != null)
                return false;

            // A hidden main window disables everything, whatever the board mode.
            if (!this.View.Window.IsVisible)
                return false;

            // 以下は、モーダル/シートウィンドウ/ウィンドウを隠す表示中 には表示されない

            if (menuAction.Equals("quitApp:"))
                return true;

            // The ellipsis tells the user whether Save will open a dialog. The EndsWith guards
            // stop the character from being added twice or stripped from a title that lacks it,
            // since validation runs repeatedly on the same item.
            if (menuAction.Equals("saveDocument:"))
            {
                // Equivalent to the IsNullOrEmpty test in MenuSaveKifu. MenuSaveBoard and
                // MenuSaveGameAnalysis set the path to "", which brings the "…" back and sends
                // Save to Save As.
                if (this.currFilePath == null || this.currFilePath.Length == 0)
                {
                    // 「"棋譜ファイルを保存"...」
                    if (!item.Title.EndsWith("…"))
                        item.Title = item.Title + "…";
                }
                else
                {
                    // 「"棋譜ファイル.kifu.txt"を保存」
                    if (item.Title.EndsWith("…"))
                        item.Title = item.Title.Remove(item.Title.Length - 1);
                }
            }

            // In a changeable mode items are enabled by default or by simple conditions; the else
            // branch below covers the remaining modes, where most items are off.
            if (this.IsChangeableMode())
            {
                // Update checking is allowed in Normal mode only, not while editing the position.
                if (menuAction.Equals("updateMenuItem_Click:"))
                {
                    return this.boardMode == BoardMode.Normal;
                }
                else if (menuAction.Equals("preferenceMenuItem_Click:") ||
                         menuAction.Equals("openDocument:") ||
                         menuAction.Equals("openGameAnalysisMenuItem_Click:") ||
                         menuAction.Equals("saveBoardImageMenuItem_Click:") ||
                         menuAction.Equals("saveGraphImageMenuItem_Click:") ||
                         menuAction.Equals("copyBoardImageMenuItem_Click:") ||
                         menuAction.Equals("copyGraphImageMenuItem_Click:") ||
                         menuAction.Equals("changePlayerNameMenuItem_Click:") ||
                         menuAction.Equals("startPositionEditMenuItem_Click:") ||
                         menuAction.Equals("normalMatchMenuItem_Click:") ||
                         menuAction.Equals("p2pMatchMenuItem_Click:") ||
                         menuAction.Equals("serverMatchMenuItem_Click:") ||
                         menuAction.Equals("serverMatchFloodgateMenuItem_Click:") ||
                         menuAction.Equals("serverMatchDenryuMenuItem_Click:") ||
                         menuAction.Equals("tournamentMenuItem_Click:") ||
                         menuAction.Equals("makeGameMenuItem_Click:") ||
                         menuAction.Equals("analyzeMenuItem_Click:") ||
                         menuAction.Equals("analyzeGameMenuItem_Click:") ||
                         menuAction.Equals("consecutiveAnalyzeMenuItem_Click:") ||
                         menuAction.Equals("problemMenuItem_Click:") ||
                         menuAction.Equals("consecutiveProblemMenuItem_Click:") ||
                         menuAction.Equals("manageEngineMenuItem_Click:") ||
                         menuAction.Equals("rotateBoardViewMenuItem_Click:") ||
                         menuAction.Equals("gameResultMenuItem_Click:") ||
                         menuAction.Equals("tournamentResultMenuItem_Click:") ||
                         menuAction.Equals("analyzeGameResultMenuItem_Click:") ||
                         menuAction.Equals("boardScale100PercentMenuItem_Click:") ||
                         menuAction.Equals("boardScale150PercentMenuItem_Click:") ||
                         menuAction.Equals("boardScale200PercentMenuItem_Click:") ||
                         menuAction.Equals("boardScale300PercentMenuItem_Click:") ||
                         menuAction.Equals("boardScale400PercentMenuItem_Click:") ||
                         menuAction.Equals("debugWindowMenuItem_Click:"))
                {
                    // These items need nothing beyond being in a changeable mode, including the
                    // scale and window-toggle items whose titles and states were set above.
                    return true;
                }
                else if (menuAction.Equals("pasteMenuItem_Click:"))
                {
                    // Paste is enabled only when PasteboardUtil reports pasteable text, so an
                    // empty pasteboard greys it out rather than reaching MenuPaste's beep.
                    return PasteboardUtil.CanPasteText();
                }
                else if (menuAction.Equals("changeTebanMenuItem_Click:") ||
                         menuAction.Equals("rotatePositionMenuItem_Click:") ||
                         menuAction.Equals("initHirateMenuItem_Click:") ||
                         menuAction.Equals("initKyoochiMenuItem_Click:") ||
                         menuAction.Equals("initKakuochiMenuItem_Click:") ||
                         menuAction.Equals("initHishaochiMenuItem_Click:") ||
                         menuAction.Equals("initHikyoochiMenuItem_Click:") ||
                         menuAction.Equals("initNimaiochiMenuItem_Click:") ||
                         menuAction.Equals("initYonmaiochiMenuItem_Click:") ||
                         menuAction.Equals("initRokumaiochiMenuItem_Click:") ||
                         menuAction.Equals("initHachimaiochiMenuItem_Click:") ||
                         menuAction.Equals("initJumaiochiMenuItem_Click:") ||
                         menuAction.Equals("initTsumeMenuItem_Click:"))
                {
                    // 局面編集中のみ
                    return this.boardMode == BoardMode.Edit;
                }
                else if (menuAction.Equals("saveDocument:") ||
                        menuAction.Equals("saveDocumentAs:") ||
                        menuAction.Equals("saveBoardMenuItem_Click:") ||
                        menuAction.Equals("saveGameAnalysisMenuItem_Click:") ||
                        menuAction.Equals("copyKifuMenuItem_Click:") ||
                        menuAction.Equals("copyKifuCSAMenuItem_Click:") ||
                        menuAction.Equals("copyKifuKIFMenuItem_Click:") ||
                        menuAction.Equals("copyKifuKIFCurrentMenuItem_Click:") ||
                        menuAction.Equals("copyKifuKI2MenuItem_Click:") ||
                        menuAction.Equals("copyKifuPSNMenuItem_Click:") ||
                        menuAction.Equals("copyKifuPSNCurrentMenuItem_Click:") ||
                        menuAction.Equals("copyKifuPSN2MenuItem_Click:") ||
                        menuAction.Equals("copyKifuSFENMenuItem_Click:") ||
                        menuAction.Equals("copyBoardMenuItem_Click:") ||
                        menuAction.Equals("copyBoardCSAMenuItem_Click:") ||
                        menuAction.Equals("copyBoardKIFMenuItem_Click:") ||
                        menuAction.Equals("copyBoardPSNMenuItem_Click:") ||
                        menuAction.Equals("copyBoardSFENMenuItem_Click:"))
                {
                    // 棋譜リストが存在する場合のみ
                    //
                    // 「"棋譜ファイル.kifu.txt"を保存」
                    // 「棋譜ファイルを保存"...」
                    // 「局面ファイルを保存...」
                    // 「棋譜解析結果を保存...」
                    // 「棋譜をコピー」
                    // 「棋譜をコピー (CSA形式)」
                    // 「棋譜をコピー (KIF形式)」
                    // 「棋譜をコピー (KIF形式 - 現在の局面まで)」
                    // 「棋譜をコピー (KI2形式)」
                    // 「棋譜をコピー (PSN形式)」
                    // 「棋譜をコピー (PSN形式 - 現在の局面まで)」
                    // 「棋譜をコピー (PSN2形式)」
                    // 「棋譜をコピー (SFEN形式)」
                    // 「局面をコピー」
                    // 「局面をコピー (CSA形式)」
                    // 「局面をコピー (KIF形式)」
                    // 「局面をコピー (PSN形式)」
                    // 「局面をコピー (SFEN形式)」
                    return kifuListExists;
                }
            }
            // 通常モードでは変更不可のメニュー↓
            else
            {
                // Outside the changeable modes, preferences stay open except during Replay.
                if (menuAction.Equals("preferenceMenuItem_Click:"))
                {
                    // Any non-Changeable mode other than Replay, for example Match, still allows
                    // the preferences dialog.
                    return !(this.boardMode == BoardMode.Replay);
                }
                else if (menuAction.Equals("updateMenuItem_Click:") ||
                        menuAction.Equals("openDocument:") ||
                        menuAction.Equals("saveDocument:") ||
                        menuAction.Equals("saveDocumentAs:") ||
                        menuAction.Equals("saveBoardMenuItem_Click:") ||
                        menuAction.Equals("openGameAnalysisMenuItem_Click:") ||
                        menuAction.Equals("saveGameAnalysisMenuItem_Click:") ||
                        menuAction.Equals("saveBoardImageMenuItem_Click:") ||
                        menuAction.Equals("saveGraphImageMenuItem_Click:") ||
                        menuAction.Equals("copyKifuMenuItem_Click:") ||
                        menuAction.Equals("copyKifuCSAMenuItem_Click:") ||
                        menuAction.Equals("copyKifuKIFMenuItem_Click:") ||
                        menuAction.Equals("copyKifuKIFCurrentMenuItem_Click:") ||
                        menuAction.Equals("copyKifuKI2MenuItem_Click:") ||
                        menuAction.Equals("copyKifuPSNMenuItem_Click:") ||
                        menuAction.Equals("copyKifuPSNCurrentMenuItem_Click:") ||
                        menuAction.Equals("copyKifuPSN2MenuItem_Click:") ||
                        menuAction.Equals("copyKifuSFENMenuItem_Click:") ||
                        menuAction.Equals("copyBoardMenuItem_Click:") ||
                        menuAction.Equals("copyBoardCSAMenuItem_Click:") ||
                        menuAction.Equals("copyBoardKIFMenuItem_Click:") ||
                        menuAction.Equals("copyBoardPSNMenuItem_Click:") ||
                        menuAction.Equals("copyBoardSFENMenuItem_Click:") ||
                        menuAction.Equals("pasteMenuItem_Click:") ||
                        menuAction.Equals("copyBoardImageMenuItem_Click:") ||
                        menuAction.Equals("copyGraphImageMenuItem_Click:") ||
                        menuAction.Equals("changePlayerNameMenuItem_Click:") ||
                        menuAction.Equals("startPositionEditMenuItem_Click:") ||
                        menuAction.Equals("changeTebanMenuItem_Click:") ||
                        menuAction.Equals("rotatePositionMenuItem_Click:") ||
                        menuAction.Equals("initHirateMenuItem_Click:") ||
                        menuAction.Equals("initKyoochiMenuItem_Click:") ||
                        menuAction.Equals("initKakuochiMenuItem_Click:") ||
                        menuAction.Equals("initHishaochiMenuItem_Click:") ||
                        menuAction.Equals("initHikyoochiMenuItem_Click:") ||
                        menuAction.Equals("initNimaiochiMenuItem_Click:") ||
                        menuAction.Equals("initYonmaiochiMenuItem_Click:") ||
                        menuAction.Equals("initRokumaiochiMenuItem_Click:") ||
                        menuAction.Equals("initHachimaiochiMenuItem_Click:") ||
                        menuAction.Equals("initJumaiochiMenuItem_Click:") ||
                        menuAction.Equals("initTsumeMenuItem_Click:") ||
                        menuAction.Equals("normalMatchMenuItem_Click:") ||
                        menuAction.Equals("p2pMatchMenuItem_Click:") ||
                        menuAction.Equals("serverMatchMenuItem_Click:") ||
                        menuAction.Equals("serverMatchFloodgateMenuItem_Click:") ||
                        menuAction.Equals("serverMatchDenryuMenuItem_Click:") ||
                        menuAction.Equals("tournamentMenuItem_Click:") ||
                        menuAction.Equals("makeGameMenuItem_Click:") ||
                        menuAction.Equals("analyzeMenuItem_Click:") ||
                        menuAction.Equals("analyzeGameMenuItem_Click:") ||
                        menuAction.Equals("consecutiveAnalyzeMenuItem_Click:") ||
                        menuAction.Equals("problemMenuItem_Click:") ||
                        menuAction.Equals("consecutiveProblemMenuItem_Click:") ||
                        menuAction.Equals("manageEngineMenuItem_Click:") ||
                        menuAction.Equals("gameResultMenuItem_Click:"))
                {
                    // 「更新プログラムの確認...」
                    // 「"棋譜ファイル.kifu.txt"を開く"...」
                    // 「"棋譜ファイル.kifu.txt"を保存」
                    // 「棋譜ファイルを保存"...」
                    // 「局面ファイルを保存...」
                    // 「棋譜解析結果を開く...」
                    // 「棋譜解析結果を保存」
                    // 「局面図を画像として保存」
                    // 「評価値グラフを画像として保存」
                    // 「棋譜をコピー」
                    // 「棋譜をコピー (CSA形式)」
                    // 「棋譜をコピー (KIF形式)」
                    // 「棋譜をコピー (KIF形式 - 現在の局面まで)」
                    // 「棋譜をコピー (KI2形式)」
                    // 「棋譜をコピー (PSN形式)」
                    // 「棋譜をコピー (PSN形式 - 現在の局面まで)」
                    // 「棋譜をコピー (PSN2形式)」
                    // 「棋譜をコピー (SFEN形式)」
                    // 「局面をコピー」
                    // 「局面をコピー (CSA形式)」
                    // 「局面をコピー (KIF形式)」
                    // 「局面をコピー (PSN形式)」
                    // 「局面をコピー (SFEN形式)」
                    // 「テキストを貼り付け」
                    // 「局面図を画像としてコピー」
                    // 「評価値グラフを画像としてコピー」
                    // 「対局者を変更...」
                    // 「局面を編集」
                    // 「手番を変更」
                    // 「局面を反転」
                    // 「平手に初期化」
                    // 「香落ちに初期化」
                    // 「角落ちに初期化」
                    // 「飛車落ちに初期化」
                    // 「飛香落ちに初期化」
                    // 「二枚落ちに初期化」
                    // 「四枚落ちに初期化」
                    // 「六枚落ちに初期化」
                    // 「八枚落ちに初期化」
                    // 「十枚落ちに初期化」
                    // 「詰将棋に初期化」
                    // 「通常対局…」
                    // 「人間 対 将棋エンジン…」
                    // 「将棋エンジン 対 将棋エンジン…」
                    // 「将棋エンジン公開対局場から対局する…」
                    // 「将棋エンジン電竜会対局場から対局する...」
                    // 「大会」
                    // 「自動対局」
                    // 「棋譜解析…」
                    // 「棋譜の一括解析…」
                    // 「詰み自動呼び出し…」
                    // 「将棋エンジンの設定…」
                    // 「対局結果を表示…」
                    return false;
                }
                else if (menuAction.Equals("rotateBoardViewMenuItem_Click:") || 
                        menuAction.Equals("boardScale100PercentMenuItem_Click:") ||
                        menuAction.Equals("boardScale150PercentMenuItem_Click:") ||
                        menuAction.Equals("boardScale200PercentMenuItem_Click:") ||
                        menuAction.Equals("boardScale300PercentMenuItem_Click:") ||
                        menuAction.Equals("boardScale400PercentMenuItem_Click:"))
                {
                    // 再生中以外
                    // 対局モードで、アニメーション表示中には無効
                    return this.boardMode != BoardMode.Replay && 
                            (this.boardMode != BoardMode.Match || !this.boardView.IsAnimationTimerValid());
                }
                else if (menuAction.Equals("tournamentResultMenuItem_Click:") ||
                        menuAction.Equals("analyzeGameResultMenuItem_Click:") ||
                        menuAction.Equals("debugWindowMenuItem_Click:"))
                {
                    // The three window toggles stay usable in other non-changeable modes, but are
                    // disabled in Replay.
                    return (this.boardMode != BoardMode.Replay);
                }
            }

            // Reached by actions not listed in the taken branch, such as edit-only items not
            // matched elsewhere, so unknown actions are disabled.
            return false;
        }

        // 「更新プログラムの確認...」
        public void MenuUpdate()
        {
            // The using block disposes the window controller after the modal session and window
            // close are finished.
            using (var windowController = StoryboardUtil.GetWindowController("Update"))
            {
                // The storyboard's window and its content controller are taken from the same
                // controller, so the cast below relies on the "Update" scene using
                // UpdateViewController.
                var window = windowController.Window;
                // The as cast gives null for a different controller type; updateViewController is
                // dereferenced only when ret is 1.
                var updateViewController = window.ContentViewController as UpdateViewController;

                // Blocks until the update window stops the modal session; the stop code is the
                // only result read back.
                var ret = (int)NSApplication.SharedApplication.RunModalForWindow(window);
                
                // The window is closed explicitly because ending the modal loop does not remove it
                // from the screen.
                window.Close();

                // Only code 1 leads to quitting; any other code just closes the dialog.
                if (ret == 1)
                {
                    // shellScriptPath is copied onto this controller before Terminate so the value
                    // outlives the disposed dialog.
                    this.shellScriptPath = updateViewController.shellScriptPath;
                    // Terminate is passed this controller as sender; anything after it in the
                    // block only runs if termination does not happen immediately.
                    NSApplication.SharedApplication.Terminate(this);
                }
            }
        }

        // 「環境設定...」
        public void MenuShowPreferece()
        {
            // These five values are snapshots of viewPref taken before the dialog, so the code
            // after it can apply only the settings that actually changed.
            Boolean prevHighlightLastMove = this.viewPref.HighlightLastMove;
            KomaType prevKomaType = this.viewPref.KomaType;
            Int32 prevBoardNum = this.viewPref.BoardNum;
            Int32 prevScoreRange = this.viewPref.ScoreRange;
            InfoViewLocation prevLocation = this.viewPref.InfoViewLocation;

            // Same modal pattern as MenuUpdate: get the storyboard controller, run modal, close,
            // then read the return code.
            using (var windowController = StoryboardUtil.GetWindowController("Preference"))
            {
                var window = windowController.Window;
                // The as cast relies on the "Preference" scene using PrefViewController; Init is
                // called on it unconditionally.
                var preferenceViewController = window.ContentViewController as PrefViewController;
                // The board images and the koma images of the first boardScaleInfos entry are
                // passed to the dialog.
                var boardImages = this.boardView.GetBoardImages();

                // The dialog receives this.viewPref itself, so the change checks below only detect
                // edits if the dialog writes them into this object.
                preferenceViewController.Init(
                            this.viewPref,
                            this.komaotoTempPath,
                            boardImages,
                            this.boardScaleInfos[0].KomaImages);
                
                // Same blocking modal run as MenuUpdate; the return code is checked once the
                // window is closed.
                var ret = (int)NSApplication.SharedApplication.RunModalForWindow(window);

                // Closed before the return code is examined, so the window goes away on both
                // cancel and accept.
                window.Close();

                // Code 2 skips everything below, including the replay interval, redraw, graph
                // range and result-list trimming; any other code applies them.
                if (ret == 2)
                    return;
            }

            // Recomputed on every accepted dialog, whether or not the replay speed changed.
            this.ReplaySpeedToInterval();

            // While an animation is running the board is not redrawn here; the two flags record
            // the board and koma type changes for the animation code to handle.
            if (animationInfo.AnimatingNow)
            {
                // Set to false when unchanged, so an earlier pending flag is replaced by this
                // dialog's result.
                animationInfo.IsBoardTypeChanged = (viewPref.BoardNum != prevBoardNum);
                // Same replacement rule as the board-type flag above, for the koma type.
                animationInfo.IsKomaTypeChanged = (viewPref.KomaType != prevKomaType);
            }
            else
            {
                // Nothing is redrawn unless one of the three visual settings changed.
                if (viewPref.BoardNum != prevBoardNum || viewPref.KomaType != prevKomaType || 
                    viewPref.HighlightLastMove != prevHighlightLastMove)
                {
                    // The sized koma images are rebuilt only for a koma type change, and the base
                    // image only for a board change; both must happen before DrawCurrentImage so
                    // the redraw uses the new images.
                    if (viewPref.KomaType != prevKomaType)
                        this.boardView.MakeSizedKomaImageIfNeeded();
                    // Only the board setting feeds the base image, so a koma-only change leaves it
                    // as it was.
                    if (viewPref.BoardNum != prevBoardNum)
                        this.boardView.MakeBaseImage();

                    // Runs for any of the three changes, including a highlight-only change, which
                    // needs no image rebuild.
                    this.boardView.DrawCurrentImage();
                }
            }

            // 人間と将棋エンジンの対局中は、読み筋の表示設定に合わせて
            // コメント、読み筋ビュー、評価値グラフの表示/非表示を切り替える
            if (this.boardMode == BoardMode.Match && this.matchInfo.MatchType == MatchType.HumanToEngine)
            {
                // Applies only in a human-versus-engine match; the same three views are hidden or
                // shown together.
                if (this.viewPref.HideEngineInfo == true)
                {
                    // 読み筋を表示しない
                    this.commentBox.Hidden = true;
                    // The info view container and the graph follow the comment box, so all three
                    // stay in step.
                    this.infoViewContainer1.Hidden = true;
                    // Hiding the graph hides its view only; no graph data is cleared here.
                    this.graphView.Hidden = true;
                }
                else
                {
                    // 読み筋を表示する
                    this.commentBox.Hidden = false;
                    // Showing again restores the same three views together.
                    this.infoViewContainer1.Hidden = false;
                    // The graph reappears with whatever data it already held.
                    this.graphView.Hidden = false;
                }
            }

            // The new score range goes to both the main graph and the analysis result view so they
            // stay on the same scale.
            if (viewPref.ScoreRange != prevScoreRange)
            {
                // Applied only when the range changed, so an unchanged range does not touch the
                // graph.
                this.graphView.SetScoreRange(viewPref.ScoreRange);
                // analyzeGameResultViewController is called here without a null check, so it must
                // exist whenever preferences are accepted.
                this.analyzeGameResultViewController.SetScoreRange(viewPref.ScoreRange);
            }

            // A new location is stored in viewPref but applied to the layout now only in an
            // engine-versus-engine match.
            if (viewPref.InfoViewLocation != prevLocation)
            {
                // 将棋エンジン同士の対局中のみ読み筋ビューの位置を切り替える
                if (this.boardMode == BoardMode.Match && this.matchInfo.MatchType == MatchType.EngineToEngine)
                    this.SetInfoViewLocation();
            }

            // 上限数を変更
            if (this.gameResultList.Count > this.viewPref.GameResultLimitCount)
            {
                // Removes the excess from the start of the list. For example, 105 results with a
                // limit of 100 removes the first 5 entries (indices 0 to 4).
                this.gameResultList.RemoveRange(0, this.gameResultList.Count - this.viewPref.GameResultLimitCount);
                // The flag is raised only when entries were actually removed.
                this.isGameResultListModified = true;
            }
        }

        // 「棋譜ファイルを開く"...」
        public void MenuOpenKifu()
        {
            // A null type list is passed, in contrast with the kfk filter used for analysis files.
            String[] allowedFileTypes = null;
            // The panel is disposed at the end of the using block, after the chosen path has been
            // used.
            using (NSOpenPanel openPanel = PanelUtil.GetOpenPanel(true, Resources.LoadGame, null, allowedFileTypes))
            {
                // "棋譜ファイルを開く"ダイアログを開いた場所を設定する
                this.openSavePref.SetInitialDirectory(openPanel, DialogType.OpenGame);

                // The chosen path is read only after an OK response; cancelling leaves the current
                // game and the remembered directory unchanged.
                if ((int)openPanel.RunModal() == (int)NSModalResponse.OK)
                {
                    // 開く
                    this.OpenKifuFile(openPanel.Url.Path);

                    // "棋譜ファイルを開く"ダイアログを開いた場所を記憶する
                    this.openSavePref.SaveInitialDirectory(openPanel.Url.Path, DialogType.OpenGame);
                }
            }
        }

        // 「"棋譜ファイル.kifu.txt"を保存」
        public void MenuSaveKifu()
        {
            // With no current path, Save behaves as Save As, which sets the path for later saves.
            if (string.IsNullOrEmpty(this.currFilePath))
            {
                // まだ棋譜が未保存
                this.MenuSaveKifuAs();
                // The early return means the file is never written twice when going through Save
                // As.
                return;
            }

            // 棋譜の対局結果とコメントを反映
            String kifu = this.MakeKifuString(this.currKifuType, true);

            // ファイルに保存する
            // 保存できない場合は例外
            File.WriteAllText(currFilePath, kifu, this.viewPref.SavedFileEncoding);
        }

        // 「棋譜ファイルを保存"...」
        public void MenuSaveKifuAs()
        {
            // The save panel fills this through an out parameter; it holds the format pop-up and
            // the auto-suffix choice read after OK.
            SaveAccessoryViewController saveAccessoryViewController;
            // saveKifuFilterIndex and autoSuffix are passed in, so the panel opens with the
            // previous choices.
            using (NSSavePanel savePanel = PanelUtil.GetSavePanel(
                                        Resources.SaveGame, null, SavePanelType.Game, 
                                        this.saveKifuFilterIndex, this.autoSuffix, out saveAccessoryViewController))
            {
                // The delegate is given the accessory controller that GetSavePanel returned
                // through the out parameter.
                savePanel.Delegate = new SavePanelDelegate(saveAccessoryViewController);

                // "棋譜ファイルを保存"ダイアログを開いた場所を設定する
                this.openSavePref.SetInitialDirectory(savePanel, DialogType.SaveGame);

                // Nothing is written or remembered unless the panel returns OK.
                if ((int)savePanel.RunModal() == (int)NSModalResponse.OK)
                {
                    // 保存
                    string kifuPath = savePanel.Url.Path;

                    // 直前の選択内容を保存しておく
                    this.saveKifuFilterIndex = saveAccessoryViewController.GetTypePopUpIndex();
                    // Stored for all three save panels, which share this one setting.
                    this.autoSuffix = saveAccessoryViewController.AutoSuffix();

                    // Index to format: 0 KIF, 1 KI2, 2 CSA, 3 PSN. Any other index leaves
                    // currKifuType as it was, and that previous format is written.
                    if (this.saveKifuFilterIndex == 0) // 0:KIF形式
                    {
                        // currKifuType set here is the format a later plain Save writes to the
                        // same path.
                        this.currKifuType = KifuType.KIF;
                    }
                    else if (this.saveKifuFilterIndex == 1) // 1:KI2形式
                    {
                        // KI2 is the only game format here that has no counterpart in the
                        // position-save mapping.
                        this.currKifuType = KifuType.KI2;
                    }
                    else if (this.saveKifuFilterIndex == 2) // 2:CSA形式
                    {
                        // CSA corresponds to index 2, the same as in the position save.
                        this.currKifuType = KifuType.CSA;
                    }
                    else if (this.saveKifuFilterIndex == 3) // 3:PSN形式
                    {
                        // PSN corresponds to index 3, the same as in the position save.
                        this.currKifuType = KifuType.PSN;
                    }

                    // Uses the format just chosen; the true argument matches the call in
                    // MenuSaveKifu, so Save and Save As produce the same content.
                    String kifu = this.MakeKifuString(this.currKifuType, true);

                    // ファイルに保存する
                    // 保存できない場合は例外
                    File.WriteAllText(kifuPath, kifu, this.viewPref.SavedFileEncoding);

                    // ファイルのパスを変更する
                    this.SetCurrFilePath(kifuPath);

                    // "棋譜ファイルを保存"ダイアログを開いた場所を記憶する
                    this.openSavePref.SaveInitialDirectory(kifuPath, DialogType.SaveGame);
                }
            }
        }

        // 「局面ファイルを保存"...」
        public void MenuSaveBoard()
        {
            // Same panel setup as MenuSaveKifuAs but with the position panel type and its own
            // remembered filter index.
            SaveAccessoryViewController saveAccessoryViewController;
            // saveBoardFilterIndex is kept apart from saveKifuFilterIndex, so the two panels
            // remember their formats independently.
            using (NSSavePanel savePanel = PanelUtil.GetSavePanel(Resources.SavePosition, null, SavePanelType.Position,
                                                this.saveBoardFilterIndex, this.autoSuffix, out saveAccessoryViewController))
            {
                // As in MenuSaveKifuAs, the delegate is given the accessory controller from the
                // out parameter.
                savePanel.Delegate = new SavePanelDelegate(saveAccessoryViewController);

                // "局面ファイルを保存"ダイアログを開いた場所を設定する
                this.openSavePref.SetInitialDirectory(savePanel, DialogType.SaveGame);

                // Only an OK response writes the file and changes the remembered state.
                if ((int)savePanel.RunModal() == (int)NSModalResponse.OK)
                {
                    // 保存
                    string kifuPath = savePanel.Url.Path;

                    // 直前の選択内容を保存しておく
                    this.saveBoardFilterIndex = saveAccessoryViewController.GetTypePopUpIndex();
                    // Shared with the other save panels, so changing it here also changes their
                    // default.
                    this.autoSuffix = saveAccessoryViewController.AutoSuffix();

                    // Indices 0 and 1 both give KIF, because a position has no KI2 form; 2 is CSA,
                    // 3 is PSN, and other values keep the previous currKifuType.
                    if (this.saveBoardFilterIndex == 0 || this.saveBoardFilterIndex == 1) // 0:KIF形式 1:KIF2形式
                    {
                        // This overwrites currKifuType too, but the path is cleared below, so the
                        // next plain Save goes through Save As and picks its format again.
                        this.currKifuType = KifuType.KIF;
                    }
                    else if (this.saveBoardFilterIndex == 2) // 2:CSA形式
                    {
                        // CSA for index 2, as in the game save.
                        this.currKifuType = KifuType.CSA;
                    }
                    else if (this.saveBoardFilterIndex == 3) // 3:PSN形式
                    {
                        // PSN for index 3, as in the game save.
                        this.currKifuType = KifuType.PSN;
                    }

                    // MakeBoardString serialises the position, where the game save uses
                    // MakeKifuString with the same format and flag.
                    String kifu = this.MakeBoardString(this.currKifuType, true);

                    // ファイルに保存する
                    // 保存できない場合は例外
                    File.WriteAllText(kifuPath, kifu, this.viewPref.SavedFileEncoding);

                    // "局面ファイルを保存"ダイアログを開いた場所を記憶する
                    this.openSavePref.SaveInitialDirectory(kifuPath, DialogType.SaveGame);

                    // 局面ファイルは上書き保存の対象にしない
                    this.SetCurrFilePath(kifuPath);
                    // SetCurrFilePath runs with the real path first, then currFilePath is cleared
                    // so Save goes to Save As instead of overwriting a position file with a full
                    // game.
                    this.currFilePath = "";
                }
            }
        }

        // 「棋譜解析結果を開く...」
        public void MenuOpenGameAnalysis()
        {
            // The empty entry is there to allow files whose names have no extension, as the inline
            // comment says, next to the kfk files.
            String[] allowedFileTypes = new String[] { "kfk", "" }; // 「""」は'.'付きの拡張子が無い場合
            // Same open-panel pattern as MenuOpenKifu, but with its own dialog type for the
            // remembered directory.
            using (NSOpenPanel openPanel = PanelUtil.GetOpenPanel(true, Resources.LoadGameAnalysis, null, allowedFileTypes))
            {
                // "棋譜解析結果を開く"ダイアログを開いた場所を設定する
                this.openSavePref.SetInitialDirectory(openPanel, DialogType.OpenGameAnalysis);

                // Loading and remembering the directory happen only after OK.
                if ((int)openPanel.RunModal() == (int)NSModalResponse.OK)
                {
                    // 開く
                    this.OpenGameAnalysis(openPanel.Url.Path);

                    // "棋譜解析結果を開く"ダイアログを開いた場所を記憶する
                    this.openSavePref.SaveInitialDirectory(openPanel.Url.Path, DialogType.OpenGameAnalysis);
                }
            }
        }

        // 「棋譜解析結果を保存"...」
        public void MenuSaveGameAnalysis()
        {
            // Without analysis data the user gets a stop alert and no panel opens.
            if (!this.analyzeGameResultViewController.HasData())
            {
                // The alert is shown and the method returns, so a save panel never opens with
                // nothing to write.
                AlertUtil.ShowStop(Resources.Stop, Resources.NoAnalysisData);
                // Without this return the move-list comparison below would run on an empty
                // analysis.
                return;
            }

            // The analysed move list is compared with the game currently loaded before saving.
            List<Te> moveList = this.analyzeGameResultViewController.GetMoveList();

            // データの一致を確認する
            if (!MoveUtil.IsMoveListSame(this.kifuInfoList[0].MoveList, moveList))
            {
                // Shown in place of saving, so analysis results are never written next to a
                // different game.
                AlertUtil.ShowStop(Resources.Stop, Resources.LinesNotCorrespond);
                // Returning here leaves the current path and the remembered directory unchanged.
                return;
            }

            // The out parameter supplies the auto-suffix choice read after OK.
            SaveAccessoryViewController saveAccessoryViewController;
            // The filter index is fixed at 0 because analysis files have no format choice; only
            // the auto-suffix setting is read back.
            using (NSSavePanel savePanel = PanelUtil.GetSavePanel(
                                        Resources.SaveGameAnalysis, null, SavePanelType.Analysis,
                                        0, this.autoSuffix, out saveAccessoryViewController))
            {
                // As in the other save panels, the delegate is given the accessory controller.
                savePanel.Delegate = new SavePanelDelegate(saveAccessoryViewController);

                // "棋譜解析結果を保存"ダイアログを開いた場所を設定する
                this.openSavePref.SetInitialDirectory(savePanel, DialogType.SaveGameAnalysis);

                // Only an OK response writes the file and updates the path and directory.
                if ((int)savePanel.RunModal() == (int)NSModalResponse.OK)
                {
                    // 保存
                    string kifuPath = savePanel.Url.Path;

                    // 直前の選択内容を保存しておく
                    this.autoSuffix = saveAccessoryViewController.AutoSuffix();

                    // Writing happens before the path updates, so an exception from
                    // SaveGameAnalysis leaves currFilePath and the remembered directory as they
                    // were.
                    this.SaveGameAnalysis(kifuPath);

                    // 棋譜解析結果のファイルは上書き保存の対象にしない
                    this.SetCurrFilePath(kifuPath);
                    // Same trick as MenuSaveBoard: SetCurrFilePath gets the real path, then
                    // currFilePath is cleared so Save will not overwrite the analysis file with
                    // game text.
                    this.currFilePath = "";

                    // "棋譜解析結果を保存"ダイアログを開いた場所を記憶する
                    this.openSavePref.SaveInitialDirectory(kifuPath, DialogType.SaveGameAnalysis);
                }
            }
        }

        // 「局面図を画像として保存」
        public void MenuSaveBoardImage()
        {
            // true selects the board image; MenuSaveGraphImage passes false for the evaluation
            // graph.
            this.SaveBoardOrGraphImage(true);
        }

        // 「評価値グラフを画像として保存」
        public void MenuSaveGraphImage()
        {
            // false selects the evaluation graph; the board image uses true.
            this.SaveBoardOrGraphImage(false);
        }

        /// <summary>
        /// Keeps the generic "copy game" title in step with MenuCopyKifu. Both test the same
        /// KifuType values in the same order, and any type not listed, CSA included, falls to the
        /// CSA title.
        /// </summary>
        private void SetupCopyKifuMenu(NSMenuItem item)
        {
            // KIF is tested first; the remaining branches check KI2, PSN, PSN2 and SFEN before the
            // CSA default.
            if (this.viewPref.KifuType == KifuType.KIF)
                item.Title = Resources.CopyGameAsKIF;
            else if (this.viewPref.KifuType == KifuType.KI2)
                item.Title = Resources.CopyGameAsKI2;
            else if (this.viewPref.KifuType == KifuType.PSN)
                item.Title = Resources.CopyGameAsPSN;
            else if (this.viewPref.KifuType == KifuType.PSN2)
                item.Title = Resources.CopyGameAsPSN2;
            else if (this.viewPref.KifuType == KifuType.SFEN)
                item.Title = Resources.CopyGameAsSFEN;
            else
                item.Title = Resources.CopyGameAsCSA;
        }

        /// <summary>
        /// Mirrors MenuCopyBoard. Positions have no KI2 or PSN2 form, so KI2 shows the KIF title,
        /// PSN2 shows the PSN title, and anything else not listed shows CSA.
        /// </summary>
        private void SetupCopyBoardMenu(NSMenuItem item)
        {
            // Pairing each game format with its position format keeps the title in line with what
            // MenuCopyBoard actually copies.
            if (this.viewPref.KifuType == KifuType.KIF || this.viewPref.KifuType == KifuType.KI2)
                item.Title = Resources.CopyPositionAsKIF;
            else if (this.viewPref.KifuType == KifuType.PSN || this.viewPref.KifuType == KifuType.PSN2)
                item.Title = Resources.CopyPositionAsPSN;
            else if (this.viewPref.KifuType == KifuType.SFEN)
                item.Title = Resources.CopyPositionAsSFEN;
            else
                item.Title = Resources.CopyPositionAsCSA;
        }

        // 「棋譜をコピー」
        public void MenuCopyKifu()
        {
            // The generic copy follows viewPref.KifuType, so changing the preferred format changes
            // both this action and the title from SetupCopyKifuMenu.
            if (this.viewPref.KifuType == KifuType.KIF)
                this.MenuCopyKifuKIF();
            else if (this.viewPref.KifuType == KifuType.KI2)
                this.MenuCopyKifuKI2();
            else if (this.viewPref.KifuType == KifuType.PSN)
                this.MenuCopyKifuPSN();
            else if (this.viewPref.KifuType == KifuType.PSN2)
                this.MenuCopyKifuPSN2();
            else if (this.viewPref.KifuType == KifuType.SFEN)
                this.MenuCopyKifuSFEN();
            else
                this.MenuCopyKifuCSA();
        }

        // 「棋譜をコピー (CSA形式)」
        public void MenuCopyKifuCSA()
        {
            // Uses the single-argument MakeKifuString overload, unlike the KIF copies, which pass
            // three false/true flags explicitly.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.CSA));
        }

        // 「棋譜をコピー (KIF形式)」
        public void MenuCopyKifuKIF()
        {
            // The third argument is the only difference from MenuCopyKifuKIFCurrent, which passes
            // true to copy only up to the current position.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.KIF, false, false, false));
        }

        // 「棋譜をコピー (KIF形式 - 現在の局面まで)」
        public void MenuCopyKifuKIFCurrent()
        {
            // Same call as the full KIF copy except the third argument is true; the PSN
            // current-position copy follows the same pattern.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.KIF, false, true, false));
        }

        // 「棋譜をコピー (KI2形式)」
        public void MenuCopyKifuKI2()
        {
            // Only the KI2 copy checks for a null or empty result; the others pass
            // MakeKifuString's result straight to the pasteboard.
            String kifu = this.MakeKifuString(KifuType.KI2);
            // When KI2 text comes back empty, the pasteboard keeps its previous contents.
            if (!string.IsNullOrEmpty(kifu))
                PasteboardUtil.SetText(kifu);
        }

        // 「棋譜をコピー (PSN形式)」
        public void MenuCopyKifuPSN()
        {
            // PSN uses the short overload, as CSA does; the current-position variant adds explicit
            // flags.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.PSN));
        }

        // 「棋譜をコピー (PSN形式 - 現在の局面まで)」
        public void MenuCopyKifuPSNCurrent()
        {
            // Same argument pattern as the KIF current-position copy, with the PSN format.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.PSN, false, true, false));
        }

        // 「棋譜をコピー (PSN2形式)」
        public void MenuCopyKifuPSN2()
        {
            // PSN2 is offered for game copies only; the position copies fold it into PSN.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.PSN2));
        }

        // 「棋譜をコピー (SFEN形式)」
        public void MenuCopyKifuSFEN()
        {
            // SFEN copy of the whole game, using the short overload.
            PasteboardUtil.SetText(this.MakeKifuString(KifuType.SFEN));
        }

        // 「局面をコピー」
        public void MenuCopyBoard()
        {
            // Picks the position format from the preferred game format: KI2 goes to KIF and PSN2
            // to PSN, since no position copy exists in those two forms.
            if (this.viewPref.KifuType == KifuType.KIF || this.viewPref.KifuType == KifuType.KI2)
                this.MenuCopyBoardKIF();
            else if (this.viewPref.KifuType == KifuType.PSN || this.viewPref.KifuType == KifuType.PSN2)
                this.MenuCopyBoardPSN();
            else if (this.viewPref.KifuType == KifuType.SFEN)
                this.MenuCopyBoardSFEN();
            else
                this.MenuCopyBoardCSA();
        }

        // 「局面をコピー (CSA形式)」
        public void MenuCopyBoardCSA()
        {
            // CSA is also the fallback for any KifuType not matched in MenuCopyBoard.
            PasteboardUtil.SetText(this.MakeBoardString(KifuType.CSA));
        }

        // 「局面をコピー (KIF形式)」
        public void MenuCopyBoardKIF()
        {
            // Used for both the KIF and KI2 preferences.
            PasteboardUtil.SetText(this.MakeBoardString(KifuType.KIF));
        }

        // 「局面をコピー (PSN形式)」
        public void MenuCopyBoardPSN()
        {
            // Used for both the PSN and PSN2 preferences.
            PasteboardUtil.SetText(this.MakeBoardString(KifuType.PSN));
        }

        // 「局面をコピー (SFEN形式)」
        public void MenuCopyBoardSFEN()
        {
            // SFEN position copy, chosen when the preference is SFEN.
            PasteboardUtil.SetText(this.MakeBoardString(KifuType.SFEN));
        }

        // 「貼り付け」
        public void MenuPaste()
        {
            // Reads the general pasteboard as plain string text.
            String kifu = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);
            if (string.IsNullOrEmpty(kifu))
            {
                // An empty or missing string only beeps and returns, so the current game is left
                // untouched.
                AppKitFramework.NSBeep();
                return;
            }

            // The pasted text is loaded first; the graph and comment steps below read the state it
            // leaves.
            this.OpenKifuString(kifu);

            // 指し手の評価値があれば
            if (this.viewPref.MakeGraphFromComment)
            {
                // The score text is taken from the comments of the game just loaded. A graph is
                // drawn only when a position list exists, since the first entry's Turn is read,
                // and the text is not empty.
                string scoreListStr = this.GetScoreListStrInComment();
                // Both conditions must hold, so a game without score comments leaves the graph as
                // it was.
                if (this.kyokumenList.Count > 0 && !string.IsNullOrEmpty(scoreListStr))
                    this.graphView.ShowGraph(this.kyokumenList[0].Turn, this.moveList, scoreListStr, true);
            }

            // Runs after the graph step, so the graph is built from the comments before their
            // conversion.
            if (this.viewPref.ConvertPvFormatInComment)
            {
                // CSA形式になっているときにKIF形式に変更する
                this.ConvertCSAPvInComment();
            }
        }

        // 「局面図を画像としてコピー」
        public void MenuCopyBoardImage()
        {
            // null is passed where a path would go, with PNG as the format, so this takes the copy
            // route of SaveOrCopyBoardImage.
            SaveOrCopyBoardImage(null, NSBitmapImageFileType.Png);
        }
        
        // 「評価値グラフを画像としてコピー」
        public void MenuCopyGraphImage()
        {
            // Same null-path, PNG pattern as the board image copy, for the evaluation graph.
            SaveOrCopyGraphImage(null, NSBitmapImageFileType.Png);
        }
        
        // 「対局者を変更...」
        public void MenuChangePlayerName()
        {
            // Same modal storyboard pattern as the other dialogs; the using block disposes the
            // controller afterwards.
            using (var windowController = StoryboardUtil.GetWindowController("PlayerName"))
            {
                // The as cast below relies on the "PlayerName" scene using
                // PlayerNameViewController.
                var window = windowController.Window;
                
                // The controller is dereferenced right away by Init, so a different controller
                // type would fail here.
                var playerNameViewController = window.ContentViewController as PlayerNameViewController;

                // The dialog starts with the names currently shown in the two labels.
                playerNameViewController.Init(this.senteNameLabel.StringValue, this.goteNameLabel.StringValue);

                // Blocks until the dialog stops the modal session, which tells accepted from
                // cancelled.
                var ret = (int)NSApplication.SharedApplication.RunModalForWindow(window);
                
                // Closed before the result check, so the window goes on both outcomes.
                window.Close();

                // Only code 1 writes back to the labels; other codes keep the old names.
                if (ret == 1)
                {
                    // The dialog writes the new names straight into the two labels rather than
                    // returning them.
                    playerNameViewController.SetLabelText(this.senteNameLabel, this.goteNameLabel);
                }
            }
        }

        // 「局面を編集」「編集を終了」
        public void MenuStartPositionEdit()
        {
            // Toggles editing: Normal goes to Edit, Edit goes back to Normal after validation; any
            // other mode does nothing.
            if (this.boardMode == BoardMode.Normal)
            {
                // 編集状態に切り替える
                this.SetBoardMode(BoardMode.Edit);
            }
            else if (this.boardMode == BoardMode.Edit)
            {                
                // IsPositionValid returns null for a valid position, or the message shown in the
                // stop alert, checked against the Normal mode rules.
                String str = this.kyokumen.IsPositionValid(BoardMode.Normal);

                if (str != null)
                {
                    // The alert is shown and the method returns, so an invalid position keeps the
                    // board in Edit mode until it is fixed.
                    AlertUtil.ShowStop(Resources.Stop, str);
                    // Leaving here skips SetBoardMode, so the mode stays Edit.
                    return;
                }

                // Only when no positions are recorded, the edited position is set up as the new
                // start: the comment text is stored on it before InitializeBoard runs.
                if (this.kyokumenList.Count == 0)
                {
                    // 初期配置をコメントに反映
                    this.kyokumen.Comment = this.commentTextView.String;
                    // Runs after the comment is stored, so the new start position carries the
                    // comment text.
                    InitializeBoard();
                }

                // 通常状態に切り替える
                this.SetBoardMode(BoardMode.Normal);
            }
        }

        // 局面編集時「手番を変更」
        public void MenuChangeTeban()
        {
            // With a game present, the move list has to be cleared first. If the user declines,
            // nothing changes; if they agree, all info is cleared and the file path reset.
            if (this.kyokumenList.Count > 0)
            {
                // Declining the confirmation returns before any state or turn changes.
                if (!this.ConfirmClearKifuList())
                    return;

                // Clears the game info before the turn changes; the false argument matches
                // MenuRotatePosition.
                this.ClearAllInfo(false);
                
                // ファイルのパスを変更する
                this.SetCurrFilePath("");
            }
            
            // The turn is switched after any clearing, then the board is redrawn and the controls
            // refreshed to match.
            this.ToggleTurn();
            
            // Redraw comes after the turn change so the board shows the new side to move.
            this.boardView.DrawCurrentImage();
            // Called last, once the game state and turn are final.
            this.EnableControls();
        }

        // 局面編集時「局面を反転」
        public void MenuRotatePosition()
        {
            // Same confirm-and-clear step as MenuChangeTeban before the position is changed.
            if (this.kyokumenList.Count > 0)
            {
                // Declining leaves both the game and the board as they were.
                if (!this.ConfirmClearKifuList())
                    return;

                // Cleared with the same argument as in MenuChangeTeban.
                this.ClearAllInfo(false);

                // ファイルのパスを変更する
                this.SetCurrFilePath("");
            }

            // The position is rotated and then the turn is toggled as well, so this command always
            // flips the side to move too.
            this.kyokumen.RotatePosition();

            // Toggling after the rotation keeps the rotated position together with the flipped
            // turn.
            this.ToggleTurn();
            
            // Redraw after both changes so the view shows the rotated position and new turn at
            // once.
            this.boardView.DrawCurrentImage();
            // Refreshes the controls for the new state, as in MenuChangeTeban.
            this.EnableControls();
        }
        
        // 局面編集時「平手に初期化」
        public void MenuInitHirate()
        {
            // The even-game and tsume initialisers pass 16 as the third argument, while every
            // handicap initialiser passes 32.
            this.InitBoardAndInfo(Haichi.Hirate, Haichi.NoMochigoma, 16);
        }

        // 局面編集時「香落ちに初期化」
        public void MenuInitKyoochi()
        {
            // Handicap layout with no pieces in hand and 32 as the third argument, like the other
            // handicap initialisers.
            this.InitBoardAndInfo(Haichi.Kyoochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「角落ちに初期化」
        public void MenuInitKakuochi()
        {
            // Same argument pattern as the other handicap initialisers, with the Kakuochi layout.
            this.InitBoardAndInfo(Haichi.Kakuochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「飛車落ちに初期化」
        public void MenuInitHishaochi()
        {
            // Same argument pattern, with the Hishaochi layout.
            this.InitBoardAndInfo(Haichi.Hishaochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「飛香落ちに初期化」
        public void MenuInitHikyoochi()
        {
            // Same argument pattern, with the Hikyoochi layout.
            this.InitBoardAndInfo(Haichi.Hikyoochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「二枚落ちに初期化」
        public void MenuInitNimaiochi()
        {
            // Same argument pattern, with the Nimaiochi layout.
            this.InitBoardAndInfo(Haichi.Nimaiochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「四枚落ちに初期化」
        public void MenuInitYonmaiochi()
        {
            // Same argument pattern, with the Yonmaiochi layout.
            this.InitBoardAndInfo(Haichi.Yonmaiochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「六枚落ちに初期化」
        public void MenuInitRokumaiochi()
        {
            // Same argument pattern, with the Rokumaiochi layout.
            this.InitBoardAndInfo(Haichi.Rokumaiochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「八枚落ちに初期化」
        public void MenuInitHachimaiochi()
        {
            // Same argument pattern, with the Hachimaiochi layout.
            this.InitBoardAndInfo(Haichi.Hachimaiochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「十枚落ちに初期化」
        public void MenuInitJumaiochi()
        {
            // Same argument pattern, with the Jumaiochi layout.
            this.InitBoardAndInfo(Haichi.Jumaiochi, Haichi.NoMochigoma, 32);
        }

        // 局面編集時「詰将棋に初期化」
        public void MenuInitTsume()
        {
            // The only initialiser passing pieces in hand (TsumeMochigoma) rather than
            // NoMochigoma; it uses 16 like the even game.
            this.InitBoardAndInfo(Haichi.Tsume, Haichi.TsumeMochigoma, 16);
        }
    }
}
