/*
 * Decides whether each menu item is enabled and keeps its title or check mark current, then
 * carries out the menu commands for files, clipboard, preferences, position editing and board
 * setup. MenuItemEnabled first refreshes labels and states from view and mode fields, then blocks
 * everything while a modal window, sheet, hidden main window or mouse drag is active, and finally
 * picks a rule set by IsChangeableMode and boardMode. The command methods open modal windows or
 * panels and act only on the accepting result code, sharing fields such as currFilePath,
 * currKifuType, autoSuffix and the save filter indexes across calls. The copy commands choose
 * their format from viewPref.KifuType with the same mapping used to title the menu items.
 */
using Foundation;
using AppKit;
using ObjCRuntime;
using System;
using System.Collections.Generic;
using System.IO;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController
    {
        // MARK: -
        // MARK: メニューの有効無効

        public bool MenuItemEnabled(NSMenuItem item)
        {
            // The selector name includes its trailing colon, so every comparison below must match
            // the full string exactly, for example "saveDocument:".
            string action = item.Action.Name;

            // The save and copy items in changeable mode are enabled only when this list has at
            // least one entry; with an empty list they stay disabled.
            bool haveKifuMoveTime = (kifuMoveTimeList.Count > 0);

            // The title and state updates in this chain run before the blocking checks below, so
            // labels stay current even when the item ends up disabled.
            if (action.Equals("tournamentResultMenuItem_Click:"))
            {
                // The item acts as a toggle, so its title names the opposite of the window's
                // current visibility.
                if (tournamentResultWindowController.Window.IsVisible)
                {
                    item.Title = Properties.Resources.HideTournamentResult;
                }
                else
                {
                    item.Title = Properties.Resources.ShowTournamentResult;
                }
            }
            else if (action.Equals("analyzeGameResultMenuItem_Click:"))
            {
                if (analyzeGameResultWindowController.Window.IsVisible)
                {
                    item.Title = Properties.Resources.HideGameAnalysis;
                }
                else
                {
                    item.Title = Properties.Resources.ShowGameAnalysis;
                }
            }
            else if (action.Equals("debugWindowMenuItem_Click:"))
            {
                if (debugWindowController.Window.IsVisible)
                {
                    item.Title = Properties.Resources.HideDebugWindow;
                }
                else
                {
                    item.Title = Properties.Resources.ShowDebugWindow;
                }
            }
            else if (action.Equals("copyKifuMenuItem_Click:"))
            {
                // The Copy Game title follows viewPref.KifuType so it names the format
                // MenuCopyKifu will produce.
                SetupCopyKifuMenu(item);
            }
            else if (action.Equals("copyBoardMenuItem_Click:"))
            {
                SetupCopyBoardMenu(item);
            }
            else if (action.Equals("startPositionEditMenuItem_Click:"))
            {
                // While in Edit mode the same item ends editing, so the title switches to the
                // finish label.
                item.Title = (boardMode == BoardMode.Edit) ? Properties.Resources.FinishPositionEdit : Properties.Resources.StartPositionEdit;
            }
            else if (action.Equals("rotateBoardViewMenuItem_Click:"))
            {
                item.State = (boardView.IsBoardViewRotated()) ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (action.Equals("boardScale100PercentMenuItem_Click:"))
            {
                // Each scale item is checked only when boardScaleNum equals its index, 0 to 4 for
                // 100% to 400%, so at most one scale item is checked at a time.
                item.State = (boardScaleNum == 0) ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (action.Equals("boardScale150PercentMenuItem_Click:"))
            {
                item.State = (boardScaleNum == 1) ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (action.Equals("boardScale200PercentMenuItem_Click:"))
            {
                item.State = (boardScaleNum == 2) ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (action.Equals("boardScale300PercentMenuItem_Click:"))
            {
                item.State = (boardScaleNum == 3) ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (action.Equals("boardScale400PercentMenuItem_Click:"))
            {
                item.State = (boardScaleNum == 4) ? NSCellStateValue.On : NSCellStateValue.Off;
            }

            // These three checks, plus an ongoing mouse drag of a piece, disable every item,
            // terminate included, because the guard below returns before any per-action rule.
            bool noModalWindow = (NSApplication.SharedApplication.ModalWindow == null);
            bool noSheet = (View.Window.AttachedSheet == null);
            bool isMainWindowVisible = View.Window.IsVisible;

            if (IsKomaMovingWithMouse() || !noModalWindow || !noSheet || !isMainWindowVisible)
            {
                return false;
            }

            // Quit is enabled whenever the blocking checks pass, whatever the board mode.
            if (action.Equals("terminate:"))
            {
                return true;
            }
            else if (action.Equals("saveDocument:"))
            {
                // With no current file path Save acts as Save As and opens a panel, so an ellipsis
                // is appended; once a path exists it is removed. The EndsWith checks keep repeated
                // calls from adding or removing it twice.
                if (string.IsNullOrEmpty(currFilePath))
                {
                    if (!item.Title.EndsWith("…")) item.Title += "…";
                }
                else
                {
                    if (item.Title.EndsWith("…")) item.Title = item.Title.Remove(item.Title.Length - 1);
                }
            }

            // The rest splits into two rule sets: one for when the board can be changed and one
            // for the other modes, where nearly everything is off.
            if (IsChangeableMode())
            {
                switch (action)
                {
                    case "updateMenuItem_Click:":
                        // Even in changeable mode the update check is offered only in Normal mode,
                        // not while editing a position.
                        return boardMode == BoardMode.Normal;

                    case "pasteMenuItem_Click:":
                        // Paste depends on the pasteboard holding text; MenuPaste also beeps if
                        // the text turns out empty.
                        return PasteboardUtil.CanPasteText();

                    case "preferenceMenuItem_Click:":
                    case "tournamentMenuItem_Click:":
                    case "gameResultMenuItem_Click:":
                    case "openDocument:":
                    case "openGameAnalysisMenuItem_Click:":
                    case "changePlayerNameMenuItem_Click:":
                    case "tournamentResultMenuItem_Click:":
                    case "saveBoardImageMenuItem_Click:":
                    case "saveGraphImageMenuItem_Click:":
                    case "copyBoardImageMenuItem_Click:":
                    case "copyGraphImageMenuItem_Click:":
                    case "startPositionEditMenuItem_Click:":
                    case "serverMatchDenryuMenuItem_Click:":
                    case "analyzeGameResultMenuItem_Click:":
                    case "normalMatchMenuItem_Click:":
                    case "serverMatchMenuItem_Click:":
                    case "analyzeGameMenuItem_Click:":
                    case "debugWindowMenuItem_Click:":
                    case "p2pMatchMenuItem_Click:":
                    case "makeGameMenuItem_Click:":
                    case "serverMatchFloodgateMenuItem_Click:":
                    case "boardScale100PercentMenuItem_Click:":
                    case "boardScale150PercentMenuItem_Click:":
                    case "boardScale200PercentMenuItem_Click:":
                    case "boardScale300PercentMenuItem_Click:":
                    case "boardScale400PercentMenuItem_Click:":
                    case "analyzeMenuItem_Click:":
                    case "problemMenuItem_Click:":
                    case "consecutiveAnalyzeMenuItem_Click:":
                    case "consecutiveProblemMenuItem_Click:":
                    case "manageEngineMenuItem_Click:":
                    case "rotateBoardViewMenuItem_Click:":
                        return true;

                    case "initHirateMenuItem_Click:":
                    case "initHachimaiochiMenuItem_Click:":
                    case "rotatePositionMenuItem_Click:":
                    case "initYonmaiochiMenuItem_Click:":
                    case "changeTebanMenuItem_Click:":
                    case "initKyoochiMenuItem_Click:":
                    case "initKakuochiMenuItem_Click:":
                    case "initRokumaiochiMenuItem_Click:":
                    case "initHishaochiMenuItem_Click:":
                    case "initHikyoochiMenuItem_Click:":
                    case "initNimaiochiMenuItem_Click:":
                    case "initJumaiochiMenuItem_Click:":
                    case "initTsumeMenuItem_Click:":
                        // Initial layouts, side to move and rotation change the position directly,
                        // so they are offered only while editing.
                        return (boardMode == BoardMode.Edit);

                    case "saveDocument:":
                    case "saveGameAnalysisMenuItem_Click:":
                    case "copyKifuCSAMenuItem_Click:":
                    case "copyKifuKIFMenuItem_Click:":
                    case "copyKifuKI2MenuItem_Click:":
                    case "copyKifuPSNMenuItem_Click:":
                    case "copyKifuMenuItem_Click:":
                    case "copyKifuKIFCurrentMenuItem_Click:":
                    case "copyKifuPSNCurrentMenuItem_Click:":
                    case "copyKifuPSN2MenuItem_Click:":
                    case "copyKifuSFENMenuItem_Click:":
                    case "copyBoardCSAMenuItem_Click:":
                    case "copyBoardKIFMenuItem_Click:":
                    case "copyBoardPSNMenuItem_Click:":
                    case "copyBoardSFENMenuItem_Click:":
                    case "saveBoardMenuItem_Click:":
                    case "copyBoardMenuItem_Click:":
                    case "saveDocumentAs:":
                        // Saving and copying games or positions need recorded moves; see
                        // haveKifuMoveTime above.
                        return haveKifuMoveTime;

                    default:
                        return false;
                }
            }
            else
            {
                switch (action)
                {
                    case "preferenceMenuItem_Click:":
                        // Outside changeable mode, preferences stay available except during
                        // Replay.
                        return (boardMode != BoardMode.Replay);

                    case "initHirateMenuItem_Click:":
                    case "tournamentMenuItem_Click:":
                    case "gameResultMenuItem_Click:":
                    case "updateMenuItem_Click:":
                    case "openDocument:":
                    case "saveDocument:":
                    case "saveDocumentAs:":
                    case "saveBoardMenuItem_Click:":
                    case "copyBoardMenuItem_Click:":
                    case "initTsumeMenuItem_Click:":
                    case "openGameAnalysisMenuItem_Click:":
                    case "saveGameAnalysisMenuItem_Click:":
                    case "changePlayerNameMenuItem_Click:":
                    case "initHachimaiochiMenuItem_Click:":
                    case "saveBoardImageMenuItem_Click:":
                    case "saveGraphImageMenuItem_Click:":
                    case "copyBoardImageMenuItem_Click:":
                    case "copyGraphImageMenuItem_Click:":
                    case "rotatePositionMenuItem_Click:":
                    case "initYonmaiochiMenuItem_Click:":
                    case "copyKifuMenuItem_Click:":
                    case "p2pMatchMenuItem_Click:":
                    case "makeGameMenuItem_Click:":
                    case "copyKifuCSAMenuItem_Click:":
                    case "copyKifuKIFMenuItem_Click:":
                    case "copyKifuKI2MenuItem_Click:":
                    case "copyKifuPSNMenuItem_Click:":
                    case "changeTebanMenuItem_Click:":
                    case "initKyoochiMenuItem_Click:":
                    case "normalMatchMenuItem_Click:":
                    case "serverMatchMenuItem_Click:":
                    case "analyzeGameMenuItem_Click:":
                    case "copyKifuKIFCurrentMenuItem_Click:":
                    case "copyKifuPSNCurrentMenuItem_Click:":
                    case "consecutiveAnalyzeMenuItem_Click:":
                    case "consecutiveProblemMenuItem_Click:":
                    case "copyKifuPSN2MenuItem_Click:":
                    case "copyKifuSFENMenuItem_Click:":
                    case "copyBoardCSAMenuItem_Click:":
                    case "copyBoardKIFMenuItem_Click:":
                    case "copyBoardPSNMenuItem_Click:":
                    case "initKakuochiMenuItem_Click:":
                    case "manageEngineMenuItem_Click:":
                    case "copyBoardSFENMenuItem_Click:":
                    case "initHishaochiMenuItem_Click:":
                    case "initHikyoochiMenuItem_Click:":
                    case "initNimaiochiMenuItem_Click:":
                    case "initJumaiochiMenuItem_Click:":
                    case "pasteMenuItem_Click:":
                    case "startPositionEditMenuItem_Click:":
                    case "serverMatchDenryuMenuItem_Click:":
                    case "initRokumaiochiMenuItem_Click:":
                    case "serverMatchFloodgateMenuItem_Click:":
                    case "analyzeMenuItem_Click:":
                    case "problemMenuItem_Click:":
                        // Every file, clipboard, match and setup command is disabled outside
                        // changeable mode.
                        return false;

                    case "rotateBoardViewMenuItem_Click:":
                    case "boardScale100PercentMenuItem_Click:":
                    case "boardScale150PercentMenuItem_Click:":
                    case "boardScale200PercentMenuItem_Click:":
                    case "boardScale300PercentMenuItem_Click:":
                    case "boardScale400PercentMenuItem_Click:":
                        // View changes are allowed unless replaying, or in a match while the board
                        // animation timer is running.
                        return (boardMode != BoardMode.Replay && !(boardMode == BoardMode.Match && boardView.IsAnimationTimerValid()));

                    case "tournamentResultMenuItem_Click:":
                    case "debugWindowMenuItem_Click:":
                    case "analyzeGameResultMenuItem_Click:":
                        // The tool window toggles remain usable in every mode except Replay.
                        return boardMode != BoardMode.Replay;

                    default:
                        return false;
                }
            }
        }


        // MARK: -
        // MARK: メニューの実装

        public void MenuUpdate()
        {
            // Each call takes a fresh window controller from the storyboard and disposes it at the
            // end, so no state remains between calls.
            NSWindowController wController = StoryboardUtil.GetWindowController("Update");
            NSWindow window = wController.Window;

            UpdateViewController viewController = window.ContentViewController as UpdateViewController;

            // RunModalForWindow blocks until the window stops the modal session; the value
            // returned there decides what happens next.
            nint result = NSApplication.SharedApplication.RunModalForWindow(window);

            window.Close();

            // Result 1 means the user accepted: the script path chosen in the window is kept in
            // shellScriptPath before the application is asked to terminate.
            if (result == 1)
            {
                shellScriptPath = viewController.shellScriptPath;

                NSApplication.SharedApplication.Terminate(this);
            }

            wController.Dispose();
        }

        /// <summary>
        /// Applies a preference change made in a modal window and refreshes only the parts affected
        /// by the settings that actually changed.
        /// </summary>
        public void MenuShowPreferece(string title)
        {
            // 環境設定ウインドウを開く前の状態を取っておく
            bool highlightLastMove = viewPref.HighlightLastMove;
            // These values are captured before the window opens so they can be compared with
            // viewPref afterwards; viewPref is passed to the window and is where the new settings
            // are read from.
            KomaType currKomaType = viewPref.KomaType;
            int currBoardNum = viewPref.BoardNum;
            int currScoreRange = viewPref.ScoreRange;
            InfoViewLocation currLocation = viewPref.InfoViewLocation;

            // 環境設定ウィンドウを開く
            NSWindowController wController = StoryboardUtil.GetWindowController("Preference");
            NSWindow window = wController.Window;
            window.Title = title;

            PrefViewController viewController = window.ContentViewController as PrefViewController;

            NSImage[] boardImages = boardView.GetBoardImages();
            // The window receives the current board images and the koma images of the first scale
            // entry, boardScaleInfos[0].
            viewController.Init(viewPref, komaotoTempPath, boardImages, boardScaleInfos[0].KomaImages);

            nint result = NSApplication.SharedApplication.RunModalForWindow(window);

            window.Close();
            wController.Dispose();

            // Result 2 skips all of the refresh work below.
            if (result == 2)
            {
                return;
            }

            // The replay interval is recalculated from the speed setting each time the dialog is
            // accepted.
            ReplaySpeedToInterval();

            // During an animation the redraw is not done here; the flags record whether the board
            // or koma type changed so the change can be applied later.
            if (animationInfo.AnimatingNow)
            {
                animationInfo.IsBoardTypeChanged = (viewPref.BoardNum != currBoardNum);
                animationInfo.IsKomaTypeChanged = (viewPref.KomaType != currKomaType);
            }
            else if (viewPref.BoardNum != currBoardNum || viewPref.KomaType != currKomaType || viewPref.HighlightLastMove != highlightLastMove)
            {
                // Koma images are rebuilt only when the koma type changed, and the base image only
                // when the board changed; a highlight-only change just redraws.
                if (viewPref.KomaType != currKomaType)
                {
                    boardView.MakeSizedKomaImageIfNeeded();
                }

                if (viewPref.BoardNum != currBoardNum)
                {
                    boardView.MakeBaseImage();
                }

                boardView.DrawCurrentImage();
            }

            // In a human-versus-engine match the comment box, info view and graph are hidden or
            // shown to match HideEngineInfo.
            if (boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.HumanToEngine)
            {
                if (viewPref.HideEngineInfo)
                {
                    commentBox.Hidden = true;
                    infoViewContainer1.Hidden = true;
                    graphView.Hidden = true;
                }
                else
                {
                    commentBox.Hidden = false;
                    infoViewContainer1.Hidden = false;
                    graphView.Hidden = false;
                }
            }

            if (viewPref.ScoreRange != currScoreRange)
            {
                graphView.SetScoreRange(viewPref.ScoreRange);
                // The graph and the game analysis window share one score range, so both are
                // updated together.
                analyzeGameResultViewController.SetScoreRange(viewPref.ScoreRange);
            }

            // The info view is repositioned only during an engine-versus-engine match.
            if (viewPref.InfoViewLocation != currLocation && boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.EngineToEngine)
            {
                SetInfoViewLocation();
            }

            // The oldest results are dropped from the front to fit the limit. For example, with
            // 105 results and a limit of 100, the first 5 are removed. This runs on every accepted
            // dialog, not only when the limit changed.
            if (gameResultList.Count > viewPref.GameResultLimitCount)
            {
                gameResultList.RemoveRange(0, gameResultList.Count - viewPref.GameResultLimitCount);
                isGameResultListModified = true;
            }
        }

        public void MenuOpenKifu()
        {
            // A null list of file types is passed, so the panel is not limited to particular
            // extensions.
            string[] defaultFileTypes = null;

            NSOpenPanel oPanel = PanelUtil.GetOpenPanel(true, Properties.Resources.LoadGame, null, defaultFileTypes);
            openSavePref.SetInitialDirectory(oPanel, DialogType.OpenGame);

            if (oPanel.RunModal() == 1)
            {
                OpenKifuFile(oPanel.Url.Path);
                // The folder is remembered only after a file has been opened, so cancelling leaves
                // the stored directory as it was.
                openSavePref.SaveInitialDirectory(oPanel.Url.Path, DialogType.OpenGame);
            }
        }

        public void MenuSaveKifu()
        {
            // With no current path there is nowhere to save silently, so the request goes to the
            // Save As panel.
            if (string.IsNullOrEmpty(currFilePath))
            {
                MenuSaveKifuAs();
                return;
            }

            // The file is written again in the format last chosen in Save As, held in
            // currKifuType.
            string kifu = MakeKifuString(currKifuType, true);
            File.WriteAllText(currFilePath, kifu, viewPref.SavedFileEncoding);
        }

        public void MenuSaveKifuAs()
        {
            SaveAccessoryViewController controller;
            // The filter index and autoSuffix from the previous save are passed in, so the panel
            // opens with the last choice.
            NSSavePanel sPanel = PanelUtil.GetSavePanel(Properties.Resources.SaveGame, null, SavePanelType.Game, saveKifuFilterIndex, autoSuffix, out controller);
            sPanel.Delegate = new SavePanelDelegate(controller);
            openSavePref.SetInitialDirectory(sPanel, DialogType.SaveGame);

            if (sPanel.RunModal() == 1)
            {
                string path = sPanel.Url.Path;
                // The popup index is read only after the panel is accepted and is kept for the
                // next Save As.
                saveKifuFilterIndex = controller.GetTypePopUpIndex();
                autoSuffix = controller.AutoSuffix();

                // Index 0 to 3 selects KIF, KI2, CSA or PSN; any other index keeps the previous
                // currKifuType.
                if (saveKifuFilterIndex == 0)
                {
                    currKifuType = KifuType.KIF;
                }
                else if (saveKifuFilterIndex == 1)
                {
                    currKifuType = KifuType.KI2;
                }
                else if (saveKifuFilterIndex == 2)
                {
                    currKifuType = KifuType.CSA;
                }
                else if (saveKifuFilterIndex == 3)
                {
                    currKifuType = KifuType.PSN;
                }

                string kifu = MakeKifuString(currKifuType, true);
                File.WriteAllText(path, kifu, viewPref.SavedFileEncoding);
                // Setting the path here means a later plain Save writes to this file without
                // asking.
                SetCurrFilePath(path);
                openSavePref.SaveInitialDirectory(path, DialogType.SaveGame);
            }
        }

        public void MenuSaveBoard()
        {
            SaveAccessoryViewController controller;
            NSSavePanel sPanel = PanelUtil.GetSavePanel(Properties.Resources.SavePosition, null, SavePanelType.Position, saveBoardFilterIndex, autoSuffix, out controller);
            sPanel.Delegate = new SavePanelDelegate(controller);
            openSavePref.SetInitialDirectory(sPanel, DialogType.SaveGame);

            if (sPanel.RunModal() == 1)
            {
                string path = sPanel.Url.Path;
                saveBoardFilterIndex = controller.GetTypePopUpIndex();
                autoSuffix = controller.AutoSuffix();

                // Position files have no KI2 form, so index 0 and index 1 both give KIF.
                if (saveBoardFilterIndex == 0 || saveBoardFilterIndex == 1)
                {
                    currKifuType = KifuType.KIF;
                }
                else if (saveBoardFilterIndex == 2)
                {
                    currKifuType = KifuType.CSA;
                }
                else if (saveBoardFilterIndex == 3)
                {
                    currKifuType = KifuType.PSN;
                }

                string kifu = MakeBoardString(currKifuType, true);
                File.WriteAllText(path, kifu, viewPref.SavedFileEncoding);
                openSavePref.SaveInitialDirectory(path, DialogType.SaveGame);
                // SetCurrFilePath is called, then currFilePath is cleared right away, so a later
                // plain Save still opens the Save As panel.
                SetCurrFilePath(path);
                currFilePath = "";
            }
        }

        public void MenuOpenGameAnalysis()
        {
            // Only files with the kfk extension are offered.
            string[] defaultFileTypes = { "kfk" };

            NSOpenPanel oPanel = PanelUtil.GetOpenPanel(true, Properties.Resources.LoadGameAnalysis, null, defaultFileTypes);
            openSavePref.SetInitialDirectory(oPanel, DialogType.OpenGameAnalysis);

            if (oPanel.RunModal() == 1)
            {
                OpenGameAnalysis(oPanel.Url.Path);
                openSavePref.SaveInitialDirectory(oPanel.Url.Path, DialogType.OpenGameAnalysis);
            }
        }

        public void MenuSaveGameAnalysis()
        {
            // Saving stops with an alert when there is no analysis data.
            if (!analyzeGameResultViewController.HasData())
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.NoAnalysisData);
                return;
            }

            List<Te> moveListAnalysis = analyzeGameResultViewController.GetMoveList();

            // The analysis must belong to the game on screen: its move list is compared with the
            // main line of the first kifuInfoList entry, and a mismatch stops with an alert.
            if (!MoveUtil.IsMoveListSame(kifuInfoList[0].MoveList, moveListAnalysis))
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.LinesNotCorrespond);
                return;
            }

            SaveAccessoryViewController controller;
            // The filter index is always 0 here because analysis has a single format; only
            // autoSuffix is carried over.
            NSSavePanel sPanel = PanelUtil.GetSavePanel(Properties.Resources.SaveGameAnalysis, null, SavePanelType.Analysis, 0, autoSuffix, out controller);
            sPanel.Delegate = new SavePanelDelegate(controller);
            openSavePref.SetInitialDirectory(sPanel, DialogType.SaveGameAnalysis);

            if (sPanel.RunModal() == 1)
            {
                string path = sPanel.Url.Path;
                autoSuffix = controller.AutoSuffix();

                SaveGameAnalysis(path);
                SetCurrFilePath(path);
                // As with position saves, currFilePath is cleared after SetCurrFilePath, so a
                // later plain Save does not overwrite the analysis file.
                currFilePath = "";
                openSavePref.SaveInitialDirectory(path, DialogType.SaveGameAnalysis);
            }
        }

        public void MenuSaveBoardImage()
        {
            // The shared helper saves the board image when given true and the graph image when
            // given false.
            SaveBoardOrGraphImage(true);
        }

        public void MenuSaveGraphImage()
        {
            SaveBoardOrGraphImage(false);
        }

        private void SetupCopyKifuMenu(NSMenuItem item)
        {
            // Any KifuType not named here, CSA included, falls to the CSA title, matching the
            // fallback in MenuCopyKifu.
            if (viewPref.KifuType == KifuType.KIF)
            {
                item.Title = Properties.Resources.CopyGameAsKIF;
            }
            else if (viewPref.KifuType == KifuType.KI2)
            {
                item.Title = Properties.Resources.CopyGameAsKI2;
            }
            else if (viewPref.KifuType == KifuType.PSN)
            {
                item.Title = Properties.Resources.CopyGameAsPSN;
            }
            else if (viewPref.KifuType == KifuType.PSN2)
            {
                item.Title = Properties.Resources.CopyGameAsPSN2;
            }
            else if (viewPref.KifuType == KifuType.SFEN)
            {
                item.Title = Properties.Resources.CopyGameAsSFEN;
            }
            else
            {
                item.Title = Properties.Resources.CopyGameAsCSA;
            }
        }

        private void SetupCopyBoardMenu(NSMenuItem item)
        {
            // Positions have fewer formats than games: KI2 is shown as KIF and PSN2 as PSN, the
            // same mapping MenuCopyBoard uses.
            if (viewPref.KifuType == KifuType.KIF || viewPref.KifuType == KifuType.KI2)
            {
                item.Title = Properties.Resources.CopyPositionAsKIF;
            }
            else if (viewPref.KifuType == KifuType.PSN || viewPref.KifuType == KifuType.PSN2)
            {
                item.Title = Properties.Resources.CopyPositionAsPSN;
            }
            else if (viewPref.KifuType == KifuType.SFEN)
            {
                item.Title = Properties.Resources.CopyPositionAsSFEN;
            }
            else
            {
                item.Title = Properties.Resources.CopyPositionAsCSA;
            }
        }

        /// <summary>
        /// Uses the same choice of format as SetupCopyKifuMenu, so the action always matches the
        /// menu title.
        /// </summary>
        public void MenuCopyKifu()
        {
            if (viewPref.KifuType == KifuType.KIF)
            {
                MenuCopyKifuKIF();
            }
            else if (viewPref.KifuType == KifuType.KI2)
            {
                MenuCopyKifuKI2();
            }
            else if (viewPref.KifuType == KifuType.PSN)
            {
                MenuCopyKifuPSN();
            }
            else if (viewPref.KifuType == KifuType.PSN2)
            {
                MenuCopyKifuPSN2();
            }
            else if (viewPref.KifuType == KifuType.SFEN)
            {
                MenuCopyKifuSFEN();
            }
            else
            {
                MenuCopyKifuCSA();
            }
        }

        /// <summary>
        /// CSA形式の棋譜をコピー(変化手順含む)
        /// </summary>
        public void MenuCopyKifuCSA()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.CSA));
        }

        /// <summary>
        /// KIF形式の棋譜をコピー(全変化手順含む)
        /// </summary>
        public void MenuCopyKifuKIF()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.KIF, false, false, false));
        }

        /// <summary>
        /// KIF形式の現在変化の棋譜をコピー
        /// </summary>
        public void MenuCopyKifuKIFCurrent()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.KIF, false, true, false));
        }

        /// <summary>
        /// KI2形式の棋譜をコピー(本線のみ)
        /// </summary>
        public void MenuCopyKifuKI2()
        {
            // The pasteboard is changed only when text was produced; an empty result leaves its
            // contents as they were.
            string str = MakeKifuString(KifuType.KI2);
            if (!string.IsNullOrEmpty(str))
            {
                PasteboardUtil.SetText(str);
            }
        }

        /// <summary>
        /// PSN形式の棋譜をコピー(変化手順含む)
        /// </summary>
        public void MenuCopyKifuPSN()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.PSN));
        }

        /// <summary>
        /// PSN形式の現在変化の棋譜をコピー
        /// </summary>
        public void MenuCopyKifuPSNCurrent()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.PSN, false, true, false));
        }

        /// <summary>
        /// PSN2形式の棋譜をコピー
        /// </summary>
        public void MenuCopyKifuPSN2()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.PSN2));
        }

        /// <summary>
        /// SFEN形式の棋譜をコピー
        /// </summary>
        public void MenuCopyKifuSFEN()
        {
            PasteboardUtil.SetText(MakeKifuString(KifuType.SFEN));
        }

        /// <summary>
        /// Uses the same mapping as SetupCopyBoardMenu: KI2 copies as KIF, PSN2 as PSN and unknown
        /// types as CSA.
        /// </summary>
        public void MenuCopyBoard()
        {
            if (viewPref.KifuType == KifuType.KIF || viewPref.KifuType == KifuType.KI2)
            {
                MenuCopyBoardKIF();
            }
            else if (viewPref.KifuType == KifuType.PSN || viewPref.KifuType == KifuType.PSN2)
            {
                MenuCopyBoardPSN();
            }
            else if (viewPref.KifuType == KifuType.SFEN)
            {
                MenuCopyBoardSFEN();
            }
            else
            {
                MenuCopyBoardCSA();
            }
        }

        /// <summary>
        /// CSA形式の局面をコピー
        /// </summary>
        public void MenuCopyBoardCSA()
        {
            PasteboardUtil.SetText(MakeBoardString(KifuType.CSA));
        }

        /// <summary>
        /// KIF形式の局面をコピー
        /// </summary>
        public void MenuCopyBoardKIF()
        {
            PasteboardUtil.SetText(MakeBoardString(KifuType.KIF));
        }

        /// <summary>
        /// PSN形式の局面をコピー
        /// </summary>
        public void MenuCopyBoardPSN()
        {
            PasteboardUtil.SetText(MakeBoardString(KifuType.PSN));
        }

        /// <summary>
        /// SFEN形式の局面をコピー
        /// </summary>
        public void MenuCopyBoardSFEN()
        {
            PasteboardUtil.SetText(MakeBoardString(KifuType.SFEN));
        }

        public void MenuPaste()
        {
            // Only the plain string type is read; a pasteboard holding no text gives null and ends
            // in a beep.
            string data = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString);
            if (string.IsNullOrEmpty(data))
            {
                AppKitFramework.NSBeep();
                return;
            }
            // The text is loaded as a game first, because the graph and comment steps below read
            // what this load produced.
            OpenKifuString(data);

            if (viewPref.MakeGraphFromComment)
            {
                string scoreListStr = GetScoreListStrInComment();
                // The graph is drawn only when the loaded game has at least one position and its
                // comments contain a score list; the first position's turn is the graph's starting
                // side.
                if (kyokumenList.Count > 0 && !string.IsNullOrEmpty(scoreListStr))
                {
                    graphView.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
                }
            }
            if (viewPref.ConvertPvFormatInComment)
            {
                ConvertCSAPvInComment();
            }
        }

        public void MenuCopyBoardImage()
        {
            // A null path makes the shared helper copy the PNG image to the pasteboard instead of
            // writing a file.
            SaveOrCopyBoardImage(null, NSBitmapImageFileType.Png);
        }

        public void MenuCopyGraphImage()
        {
            SaveOrCopyGraphImage(null, NSBitmapImageFileType.Png);
        }

        public void MenuChangePlayerName()
        {
            NSWindowController wController = StoryboardUtil.GetWindowController("PlayerName");
            NSWindow window = wController.Window;

            PlayerNameViewController viewController = window.ContentViewController as PlayerNameViewController;
            // The window is pre-filled with the names currently shown on the two labels.
            viewController.Init(senteNameLabel.StringValue, goteNameLabel.StringValue);

            nint result = NSApplication.SharedApplication.RunModalForWindow(window);

            window.Close();

            // Only result 1 writes the edited names back to the labels; any other result leaves
            // them unchanged.
            if (result == 1)
            {
                viewController.SetLabelText(senteNameLabel, goteNameLabel);
            }

            wController.Dispose();
        }

        public void MenuStartPositionEdit()
        {
            // The same command enters Edit mode from Normal mode and leaves it from Edit mode; in
            // other modes it does nothing.
            if (boardMode == BoardMode.Normal)
            {
                // 局面編集モードへ移行
                SetBoardMode(BoardMode.Edit);
            }
            else if (boardMode == BoardMode.Edit)
            {
                // 局面編集モードから移行

                string errMsg = kyokumen.IsPositionValid(BoardMode.Normal);
                // A position that fails validation keeps the board in Edit mode and shows the
                // returned message.
                if (errMsg != null)
                {
                    AlertUtil.ShowStop(Properties.Resources.Stop, errMsg);
                    return;
                }

                // When no moves are recorded, the text in the comment view is stored on the
                // position before InitializeBoard, so the edited position keeps its comment.
                if (kyokumenList.Count == 0)
                {
                    kyokumen.Comment = (NSString)commentTextView.TextStorage.MutableString;
                    InitializeBoard();
                }

                SetBoardMode(BoardMode.Normal);
            }
        }

        /// <summary>
        /// 手番を変更
        /// </summary>
        public void MenuChangeTeban()
        {
            // When moves exist they must be cleared before the side to move can change; declining
            // the confirmation leaves everything unchanged.
            if (kyokumenList.Count > 0)
            {
                if (!ConfirmClearKifuList())
                {
                    return;
                }

                ClearAllInfo(false);
                // Clearing the path makes a later Save ask for a new file.
                SetCurrFilePath("");
            }

            ToggleTurn();
            boardView.DrawCurrentImage();

            // EnableControls runs after the redraw so controls match the new state.
            EnableControls();
        }

        /// <summary>
        /// 盤面を180度回転
        /// </summary>
        public void MenuRotatePosition()
        {
            // Uses the same confirm-and-clear step as MenuChangeTeban before changing the
            // position.
            if (kyokumenList.Count > 0)
            {
                if (!ConfirmClearKifuList())
                {
                    return;
                }

                ClearAllInfo(false);
                SetCurrFilePath("");
            }

            kyokumen.RotatePosition();
            // The side to move is toggled together with the board rotation.
            ToggleTurn();
            boardView.DrawCurrentImage();

            EnableControls();
        }

        /// <summary>
        /// Each setup command passes a layout, a set of pieces in hand and a number to
        /// InitBoardAndInfo; only Tsume uses TsumeMochigoma, and only Hirate and Tsume pass 16
        /// instead of 32.
        /// </summary>
        public void MenuInitHirate() { InitBoardAndInfo(Haichi.Hirate, Haichi.NoMochigoma, 16); }

        public void MenuInitKyoochi() { InitBoardAndInfo(Haichi.Kyoochi, Haichi.NoMochigoma, 32); }

        public void MenuInitKakuochi() { InitBoardAndInfo(Haichi.Kakuochi, Haichi.NoMochigoma, 32); }

        public void MenuInitHishaochi() { InitBoardAndInfo(Haichi.Hishaochi, Haichi.NoMochigoma, 32); }

        public void MenuInitHikyoochi() { InitBoardAndInfo(Haichi.Hikyoochi, Haichi.NoMochigoma, 32); }

        public void MenuInitNimaiochi() { InitBoardAndInfo(Haichi.Nimaiochi, Haichi.NoMochigoma, 32); }

        public void MenuInitYonmaiochi() { InitBoardAndInfo(Haichi.Yonmaiochi, Haichi.NoMochigoma, 32); }

        public void MenuInitRokumaiochi() { InitBoardAndInfo(Haichi.Rokumaiochi, Haichi.NoMochigoma, 32); }

        public void MenuInitHachimaiochi() { InitBoardAndInfo(Haichi.Hachimaiochi, Haichi.NoMochigoma, 32); }

        public void MenuInitJumaiochi() { InitBoardAndInfo(Haichi.Jumaiochi, Haichi.NoMochigoma, 32); }

        public void MenuInitTsume() { InitBoardAndInfo(Haichi.Tsume, Haichi.TsumeMochigoma, 16); }
    }
}
