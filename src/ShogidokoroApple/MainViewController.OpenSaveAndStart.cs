/*
 * Handles the main window's open, save and start work: rewriting CSA move sequences found in
 * position comments into KIF or PSN, building record and board text in each supported format,
 * loading and saving game-analysis files, exporting board or graph images, and starting the match,
 * tournament, analysis, problem-solving and replay modes. The methods share the controller's
 * state: kifuInfoList and kyokumenList for the record, moveList and tesu for the current line and
 * position, processInfo slots 0 and 1 for engine processes, and the preference objects. Each
 * engine-driven start follows one order. It sets the board mode and views, calls
 * KillProcessIfAlive, starts the engine with a callback selector, stores a ProcessInfo in its
 * slot, and only then sends "usi". A failed start returns to BoardMode.Normal. Batch analysis and
 * problem solving open files one by one, starting the engine once and reusing it for later files.
 */
using System;
using System.Collections.Generic;

using System.IO;
using AppKit;
using Foundation;

using ObjCRuntime;
using CoreGraphics;
using UserNotifications;
using UniformTypeIdentifiers;
using System.IO.Compression;
using ModelIO;
using System.Net.Sockets;
using CoreImage;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        /// <summary>
        /// Visits every variation and every position from index 1 to the real-move count, scanning
        /// each comment for CSA move strings. The comment is rebuilt as the text before the first
        /// move, then each convertible move rewritten by KifuUtil, then the leftover text. Position
        /// 0 is never visited, so a comment on the starting position is left as is.
        /// </summary>
        public void ConvertCSAPvInComment()
        {
            // コメント欄にCSAのPVがあるときはKIFに変換して表示する
            for (int i = 0; i < kifuInfoList.Count; i++)
            {
                // KyokumenList[j] is the position reached by MoveList[j - 1], so j runs from 1 up
                // to the number counted by MoveUtil.CountRealMoves.
                int realMoveCount = MoveUtil.CountRealMoves(kifuInfoList[i].MoveList);
                for (int j = 1; j <= realMoveCount; j++)
                {
                    Kyokumen kyokumen = kifuInfoList[i].KyokumenList[j];
                    string comment = kyokumen.Comment;
                    string newComment = "";
                    bool isPVAdded = false;
                    // PVを入れた局面のKIF文字列(PVが無いときは前の手)
                    string kifMoveStr = "";
                    // For j > 1, the move that led here (MoveList[j - 1]) is passed to CSAPvToKIF
                    // as the preceding-move context, written with its turn sign. For j == 1 the
                    // context stays empty.
                    if (j > 1)
                    {
                        Te prevTeTemp1 = kifuInfoList[i].MoveList[j - 1];
                        kifMoveStr = prevTeTemp1.CSATebanSign() + KifuUtil.MoveToCSAString(prevTeTemp1);
                    }

                    // A copy of the position, so the converters never touch the stored position.
                    // The mismatched-turn branch below may replace it with the previous position.
                    Kyokumen prevKyokumenTemp1 = new Kyokumen(kyokumen);
                    // コメント内検索位置
                    int searchPosition = 0;
                    string match = "";
                    while (true)
                    {
                        // The search resumes right after the previous match. On the first pass
                        // match is empty, so it starts at 0. A result of -1 means no further move
                        // string exists and ends the scan.
                        int pvPosition = KifuUtil.CSAMoveStringIndexOf(comment, searchPosition + match.Length);
                        if (pvPosition == -1)
                        {
                            break;
                        }
                        searchPosition = pvPosition;
                        // The text before the first move string is kept as the prefix. This runs
                        // only while newComment is still empty.
                        if (newComment.Equals(""))
                        {
                            newComment = comment.Substring(0, searchPosition);
                        }

                        // A match runs from this move string up to the start of the next one, or
                        // to the end of the comment. Any text between two moves therefore travels
                        // with the earlier move. Example: in "読み +7776FU -3334FU 互角" the matches
                        // are "+7776FU " and "-3334FU 互角".
                        int pvEnd = KifuUtil.CSAMoveStringIndexOf(comment, searchPosition + 1);

                        if (pvEnd != -1)
                        {
                            match = comment.Substring(searchPosition, pvEnd - searchPosition);
                        }
                        else
                        {
                            match = comment.Substring(searchPosition);
                        }
                        // A CSA move is 7 characters: sign, from-square, to-square and a
                        // two-letter piece. Anything shorter cannot be converted and drops to the
                        // raw append at the bottom of the loop.
                        if (match.Length >= 7)
                        {
                            // The move's sign must match the side to move in the position being
                            // converted. Because && binds tighter than ||, each sign is checked
                            // against its own turn.
                            if (prevKyokumenTemp1.IsTurnSente && match.StartsWith("+") || prevKyokumenTemp1.IsTurnGote && match.StartsWith("-"))
                            {
                                string tempMove = "";
                                // Japanese mode produces KIF notation using the preceding-move
                                // context. Otherwise PSN notation is produced from the position
                                // alone.
                                if (isJapanese)
                                {
                                    tempMove = KifuUtil.CSAPvToKIF(match, prevKyokumenTemp1, kifMoveStr);
                                }
                                else
                                {
                                    tempMove = KifuUtil.CSAPvToPSN(match, prevKyokumenTemp1);
                                }
                                // An empty result means the converter could not interpret the
                                // move. That case is handled by the else branch, which copies the
                                // raw text.
                                if (!tempMove.Equals(""))
                                {
                                    // PSN moves are separated by single spaces. KIF output is
                                    // joined with no separator.
                                    if (!isJapanese && !newComment.Equals("") && !newComment.EndsWith(" "))
                                    {
                                        newComment += " ";
                                    }
                                    newComment += tempMove;
                                    // The converted match becomes the context for the next move in
                                    // the sequence.
                                    kifMoveStr = match;
                                    isPVAdded = true;
                                    // Characters after the first 7 are the text between this move
                                    // and the next. They are appended only when they contain
                                    // something other than whitespace, so "+7776FU " adds nothing
                                    // but "-3334FU 互角" adds " 互角".
                                    if (match.Length > 7)
                                    {
                                        string remainStr = match.Substring(7);
                                        if (!string.IsNullOrWhiteSpace(remainStr))
                                        {
                                            // 残りが空でなければ追加
                                            newComment += remainStr;
                                        }
                                    }
                                    // 継続
                                    continue;
                                }
                                // PVだったが解釈できない
                                else
                                {
                                    // An unconvertible move is kept verbatim. Once a sequence has
                                    // started, the rest of the comment is copied and scanning
                                    // stops. If this match already reaches the end, the next
                                    // search finds nothing and the loop ends anyway.
                                    newComment += match;
                                    // これ以後の手があるか
                                    if (isPVAdded)
                                    {
                                        if (searchPosition + match.Length < comment.Length)
                                        {
                                            newComment += comment.Substring(searchPosition + match.Length);
                                            break;
                                        }
                                    }
                                    // 継続
                                    continue;
                                }
                            }
                            else if (!isPVAdded && (prevKyokumenTemp1.IsTurnSente && match.StartsWith("-") || prevKyokumenTemp1.IsTurnGote && match.StartsWith("+")))
                            {
                                // PVの手番が直前の手の手番と合わないとき
                                Te prevTeTemp2 = kifuInfoList[i].MoveList[j - 1];
                                // Only before any move has been converted: a sign for the other
                                // side may mean the sequence starts with the move already played
                                // into this position. It is parsed in the previous position and
                                // accepted only if it equals MoveList[j - 1].
                                Te pvTeTemp = KifuUtil.CSAMoveStringToTe(match, kifuInfoList[i].KyokumenList[j - 1]);
                                // 手が指せる場合に前の手があっているか
                                if (pvTeTemp != null && pvTeTemp.Equals(prevTeTemp2))
                                {
                                    // Conversion restarts one position back, so the first
                                    // converted move is the one already played.
                                    prevKyokumenTemp1 = new Kyokumen(kifuInfoList[i].KyokumenList[j - 1]);
                                    string tempMove2 = "";
                                    if (isJapanese)
                                    {
                                        // With the start moved back by one, the preceding-move
                                        // context becomes move j - 2 when such a move exists.
                                        if (j > 2)
                                        {
                                            prevTeTemp2 = kifuInfoList[i].MoveList[j - 2];
                                            kifMoveStr = prevTeTemp2.CSATebanSign() + KifuUtil.MoveToCSAString(prevTeTemp2);
                                        }
                                        tempMove2 = KifuUtil.CSAPvToKIF(match, prevKyokumenTemp1, kifMoveStr);
                                    }
                                    else
                                    {
                                        tempMove2 = KifuUtil.CSAPvToPSN(match, prevKyokumenTemp1);
                                    }
                                    // The same spacing, context update and trailing-text rules as
                                    // the same-turn branch apply here.
                                    if (!isJapanese && !newComment.Equals("") && !newComment.EndsWith(" "))
                                    {
                                        newComment += " ";
                                    }
                                    newComment += tempMove2;
                                    kifMoveStr = match;
                                    isPVAdded = true;
                                    if (match.Length > 7)
                                    {
                                        string remainStr = match.Substring(7);
                                        if (!string.IsNullOrWhiteSpace(remainStr))
                                        {
                                            // 残りが空でなければ追加
                                            newComment += remainStr;
                                        }
                                    }
                                    // 継続
                                    continue;
                                }
                                else
                                {
                                    // The text looks like a move for the wrong side and is not the
                                    // played move, so it is copied unchanged and scanning goes on.
                                    newComment += match;
                                    // 継続
                                    continue;
                                }
                            }
                        }
                        // Reached for short matches and for any sign that fits neither branch,
                        // including a wrong sign after a sequence has begun. The text is copied
                        // raw, and once a sequence exists the rest of the comment is copied and
                        // scanning ends.
                        newComment += match;
                        // これ以後の文字があれば追加して終了
                        if (isPVAdded)
                        {
                            if (searchPosition + match.Length < comment.Length)
                            {
                                newComment += comment.Substring(searchPosition + match.Length);
                                break;
                            }
                        }
                    }
                    // CSAのPVがあったとき
                    if (isPVAdded)
                    {
                        // The stored comment changes only when at least one move was converted.
                        // Comments with unconvertible or no move strings stay exactly as they
                        // were.
                        kyokumen.Comment = newComment;
                    }
                }
            }
        }

        /// <summary>
        /// Builds whole-record text for display or copy, without a BOM and without game-result
        /// output.
        /// </summary>
        private string MakeKifuString(KifuType kifuType)
        {
            return MakeKifuString(kifuType, false, false, false);
        }

        // ファイルに保存するとき(BOMを付ける)
        private string MakeKifuString(KifuType kifuType, bool willSaveFile)
        {
            // Builds whole-record text for saving, so the BOM rule below can apply.
            return MakeKifuString(kifuType, false, false, willSaveFile);
        }

        /// <summary>
        /// Builds the text from a Kifu snapshot of all variations, the current variation index, the
        /// names in the two name labels, and gameInfo. isGameResult reaches only the CSA writer,
        /// and currVariationOnly only the KIF and PSN writers. A type with no branch returns an
        /// empty string.
        /// </summary>
        private string MakeKifuString(KifuType kifuType, bool isGameResult, bool currVariationOnly, bool willSaveFile)
        {
            string kifuStr = "";
            Kifu kifuTemp = new Kifu(kifuInfoList, currKifuInfoNum, senteNameLabel.StringValue, goteNameLabel.StringValue, gameInfo);
            // The BOM flag is set only when saving with UTF-8 as the saved-file encoding. Only the
            // KIF and KI2 writers receive it, so CSA, PSN, PSN2 and SFEN output never gets it.
            bool withBom = willSaveFile && viewPref.SavedFileEncoding == System.Text.Encoding.UTF8;
            if (kifuType == KifuType.CSA)
            {
                kifuStr = kifuTemp.MakeKifuCSAString(isGameResult);
            }
            else if (kifuType == KifuType.KIF)
            {
                if (currVariationOnly)
                {
                    kifuStr = kifuTemp.MakeKifuKIFString(kifuInfoList[currKifuInfoNum], withBom);
                }
                else
                {
                    kifuStr = kifuTemp.MakeKifuKIFString(withBom);
                }
            }
            else if (kifuType == KifuType.KI2)
            {
                kifuStr = kifuTemp.MakeKifuKI2String(withBom);
            }
            else if (kifuType == KifuType.PSN)
            {
                if (currVariationOnly)
                {
                    kifuStr = kifuTemp.MakeKifuPSNString(kifuInfoList[currKifuInfoNum]);
                }
                else
                {
                    kifuStr = kifuTemp.MakeKifuPSNString();
                }
            }
            else if (kifuType == KifuType.PSN2)
            {
                kifuStr = kifuTemp.MakeKifuPSN2String();
                // no BOM
            }
            else if (kifuType == KifuType.SFEN)
            {
                kifuStr = kifuTemp.MakeKifuSFENString();
                // no BOM
            }
            return kifuStr;
        }

        /// <summary>
        /// Builds text for the current position only, not the move record, for display or copy.
        /// </summary>
        private string MakeBoardString(KifuType kifuType)
        {
            return MakeBoardString(kifuType, false);
        }

        // ファイルに保存するとき(BOMを付ける)
        private string MakeBoardString(KifuType kifuType, bool willSaveFile)
        {
            // The Kifu here is built from the single current position and the two names, not from
            // kifuInfoList.
            string kifuStr = "";
            Kifu kifuTemp = new Kifu(kyokumen, senteNameLabel.StringValue, goteNameLabel.StringValue);
            if (kifuType == KifuType.CSA)
            {
                kifuStr = kifuTemp.MakeBoardCSAString();
            }
            else if (kifuType == KifuType.KIF)
            {
                // The KIF board writer needs extra context. It gets whether the starting position
                // is a handicap one, the last two moves, the position before the current one, and
                // the move number.
                bool isKomaochi = KomaochiUtil.IsKomaochi(kyokumenList[0]);
                // Each context value is null when the move number is too small. At tesu 0 all
                // three are null. At tesu 1 prevMove is moveList[0] while prevPrevMove is null.
                Te prevMove = (tesu > 0) ? moveList[tesu - 1] : null;
                Te prevPrevMove = (tesu > 1) ? moveList[tesu - 2] : null;
                Kyokumen prevKyokumen = (tesu > 0) ? kyokumenList[tesu - 1] : null;
                bool withBom = willSaveFile && viewPref.SavedFileEncoding == System.Text.Encoding.UTF8;
                kifuStr = kifuTemp.MakeBoardKIFString(isKomaochi, prevMove, prevPrevMove, prevKyokumen, tesu, withBom);
            }
            else if (kifuType == KifuType.PSN)
            {
                kifuStr = kifuTemp.MakeBoardPSNString();
                // no BOM
            }
            else if (kifuType == KifuType.SFEN)
            {
                kifuStr = kifuTemp.MakeBoardSFENString();
                // no BOM
            }
            return kifuStr;
        }

        /// <summary>
        /// Loads an analysis file and accepts it only if every check passes: it has data, its
        /// record text is CSA, KIF or PSN, the record yields at least one position, and the moves
        /// rebuilt from the analysis entries equal the record's first move list. Any failure shows
        /// a stop alert and leaves the current record untouched.
        /// </summary>
        private void OpenGameAnalysis(string path){
            GameAnalysis analysis = new GameAnalysis();
            XMLUtil.LoadGameAnalysisFile(path, analysis);
            if (!analysis.HasData())
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.NoAnalysisDataInFile);
                return;
            }
            // These are the same three formats SaveGameAnalysis writes, so any file it saved can
            // be read back here.
            KifuType type = KifuUtil.GetKifuType(analysis.KifuStr);
            Kifu kifuTemp = new Kifu();
            if (type == KifuType.CSA)
            {
                kifuTemp.ReadCSAString(analysis.KifuStr);
            }
            else if (type == KifuType.KIF)
            {
                kifuTemp.ReadKIFString(analysis.KifuStr);
            }
            else if (type == KifuType.PSN)
            {
                kifuTemp.ReadPSNString(analysis.KifuStr);
            }
            else {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.InvalidAnalysisData);
                return;
            }
            List<KifuInfo> kifList;
            string name1, name2;
            kifuTemp.GetKifuContent(out kifList, out name1, out name2);
            // The first variation must have positions, because its starting position is used to
            // rebuild the analysis moves.
            if (kifList[0].KyokumenList.Count == 0)
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.InvalidAnalysisData);
                return;
            }
            // 解析データの指し手が棋譜と一致するか確認
            Kifu kifuTemp2 = new Kifu();
            List<Te> moveListTemp;
            // The analysis entries are rebuilt into moves in KIF form in Japanese mode and PSN2
            // form otherwise, starting from the record's initial position.
            if (isJapanese)
            {
                moveListTemp = kifuTemp2.GetMoveListFromKIFGameAnalysis(kifList[0].KyokumenList[0], analysis.InfoList);
            }
            else
            {
                moveListTemp = kifuTemp2.GetMoveListFromPSN2GameAnalysis(kifList[0].KyokumenList[0], analysis.InfoList);
            }
            if (!MoveUtil.IsMoveListSame(kifList[0].MoveList, moveListTemp))
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.InvalidAnalysisData);
                return;
            }
            // The record and scores are opened before SetAnalysis, so kyokumenList and moveList
            // passed next already belong to the loaded record.
            OpenKifuAndScore(analysis.KifuStr, analysis.ScoreListStr);
            analyzeGameResultWindowController.Window.MakeKeyAndOrderFront(null);
            analyzeGameResultViewController.SetAnalysis(analysis, kyokumenList[0].Turn, moveList);
            // The window title shows the analysis file's name, while currFilePath is then cleared.
            // Code that checks currFilePath afterwards sees an empty path.
            SetCurrFilePath(path);
            currFilePath = "";
        }

        /// <summary>
        /// Writes the current record, both score lists, engine name, time and per-move analysis
        /// entries into one analysis file. The record goes out as CSA when there is a single
        /// variation, and as KIF or PSN (by language) when there are more. The game-result option
        /// is on.
        /// </summary>
        private void SaveGameAnalysis(string path)
        {
            KifuType type = KifuType.CSA;
            if (kifuInfoList.Count > 1)
            {
                type = (isJapanese) ? KifuType.KIF : KifuType.PSN;
            }
            string kifuStr = MakeKifuString(type, true, false, false);
            string scoreStrList = graphView.GetScoreListStr();
            string enginName = "";
            string time = "";
            analyzeGameResultViewController.GetEngineNameAndTime(ref enginName, ref time);
            string scoreStrList2 = analyzeGameResultViewController.GetScoreListStr();
            List<GameAnalysisInfo> infoList = analyzeGameResultViewController.GetAnalysisInfoList();
            GameAnalysis analysis = new GameAnalysis(kifuStr, scoreStrList, enginName, time, scoreStrList2, infoList);
            XMLUtil.SaveGameAnalysisFile(path, analysis);
        }

        /// <summary>
        /// Runs a modal save panel for either image. Filter index 0 gives PNG and any other gives
        /// JPEG. The chosen filter and auto-suffix setting are stored back into the fields so the
        /// next panel starts with them. The initial directory is saved only after a confirmed save.
        /// </summary>
        private void SaveBoardOrGraphImage(bool isBoard)
        {
            using (NSSavePanel panel = PanelUtil.GetSavePanel(isBoard?Properties.Resources.SaveBoardImage:Properties.Resources.SaveGraphImage, null, SavePanelType.Image,
            saveImageFilterIndex, autoSuffix, out SaveAccessoryViewController accessoryController))
            {
                panel.Delegate = new SavePanelDelegate(accessoryController);
                openSavePref.SetInitialDirectory(panel, DialogType.SaveImage);
                if (panel.RunModal() == (int)NSModalResponse.OK)
                {
                    string path = panel.Url.Path;
                    saveImageFilterIndex = accessoryController.GetTypePopUpIndex();
                    NSBitmapImageFileType type = (saveImageFilterIndex == 0) ? NSBitmapImageFileType.Png : NSBitmapImageFileType.Jpeg;
                    autoSuffix = accessoryController.AutoSuffix();
                    if (isBoard)
                    {
                        SaveOrCopyBoardImage(path, type);
                    }
                    else
                    {
                        SaveOrCopyGraphImage(path, type);
                    }
                    openSavePref.SaveInitialDirectory(path, DialogType.SaveImage);
                }
            }
        }

        /// <summary>
        /// Composites the export image. It fills a rectangle the size of the board image with the
        /// board background colour, strokes a black border, draws the board image, then draws the
        /// turn label's text in black with the label's font inside the label's frame. A null path
        /// sends the image to the pasteboard instead of a file, and type is then unused.
        /// </summary>
        private void SaveOrCopyBoardImage(string path, NSBitmapImageFileType type)
        {
            NSImage origImage = boardView.GetCurrentImage();
            NSImage img = new NSImage(origImage.Size);
            NSBezierPath maskPath = new NSBezierPath();
            maskPath.AppendPathWithRect(img.AlignmentRect);
            img.LockFocus();
            NSColor.FromCGColor(boardView.GetBackgroundColor()).Set();
            maskPath.Fill();
            NSColor.Black.Set();
            maskPath.Stroke();
            origImage.Draw(img.AlignmentRect);
            NSDictionary attrs = NSDictionary.FromObjectsAndKeys(new NSObject[] { tebanLabel.Font, NSColor.Black },
                new NSObject[] { NSStringAttributeKey.Font, NSStringAttributeKey.ForegroundColor });
            NSStringDrawing.DrawInRect(tebanLabel.StringValue, tebanLabel.Frame, attrs);
            img.UnlockFocus();

            if(path != null) {
                // The image goes through a bitmap representation to get PNG or JPEG data. The data
                // is then written to the file URL with the atomic flag set.
                var bitmapRep = new NSBitmapImageRep(img.CGImage);
                var dic = bitmapRep.RepresentationUsingTypeProperties(type);
                dic.Save(NSUrl.CreateFileUrl(path), true);
            }
            else {
                // This is for copying to pasteboard
                PasteboardUtil.SetImage(img);
            }
        }

        /// <summary>
        /// Same save-or-copy rule as the board image, with the graph view's copy image used as is.
        /// </summary>
        private void SaveOrCopyGraphImage(string path, NSBitmapImageFileType type)
        {
            NSImage img = graphView.GetImageForCopy();
            if(path != null) {
                var bitmapRep = new NSBitmapImageRep(img.CGImage);
                var dic = bitmapRep.RepresentationUsingTypeProperties(type);
                dic.Save(NSUrl.CreateFileUrl(path), true);
            }
            else {
                // This is for copying to pasteboard
                PasteboardUtil.SetImage(img);
            }
        }

        public void SetCurrFilePath(string path)
        {
            currFilePath = path;
            if (currFilePath.Equals(""))
            {
                View.Window.Title = Properties.Resources.Untitled + " - " + Properties.Resources.Shogidokoro;
            }
            else
            {
                View.Window.Title = System.IO.Path.GetFileName(currFilePath) + " - " + Properties.Resources.Shogidokoro;
            }
        }

        /// <summary>
        /// Returns false only when the user answers No. A record with just the starting position
        /// (count 1 or less) returns true without asking.
        /// </summary>
        public bool ConfirmClearKifuList()
        {
            // Noが押されたとき
            if (kyokumenList.Count > 1 && (long)AlertUtil.ShowQuestion(Properties.Resources.Confirm, Properties.Resources.WantToClearKifu, Properties.Resources.Yes, Properties.Resources.No) == (long)NSAlertButtonReturn.Second)
            {
                return false;
            }
            return true;
        }

        // 棋譜クリア、対局のリセット
        private void InitBoardAndInfo(byte[,] board, int[] mochigoma, byte which)
        {
            // If the user declines, nothing is cleared and the board keeps its record.
            if (!ConfirmClearKifuList())
            {
                return;
            }

            // The order matters: the old record and title are cleared first, then the new position
            // is built from the given board array, pieces in hand and which, and only then are the
            // turn labels, board image and controls refreshed.
            ClearAllInfo();
            SetCurrFilePath("");
            kyokumen = new Kyokumen(board, mochigoma, which);
            // 手番
            SetTebanLabelString(true);
            SetTebanLabel();
            boardView.DrawCurrentImage();
            EnableControls();
        }

        /// <summary>
        /// Prepares a network game in server protocol mode. It resets series info, the title and
        /// the analysis window, and marks that setoption must be sent. For EngineToNetwork it also
        /// starts the local engine in slot 0. Only HumanToNetwork connects to a server in this
        /// method.
        /// </summary>
        private void StartServerMatch()
        {
            SetBoardMode(BoardMode.WaitNetwork);
            networkInfo = new NetworkInfo(ProtocolMode.Server);
            seriesInfo = new SeriesInfo();
            seriesLabel.StringValue = "";
            ToolTipUtil.SetToolTipIfNeeded(seriesLabel);
            SetCurrFilePath("");
            // エンジンVSネットワーク対局時は表示モードを変える
            if (matchInfo.MatchType == MatchType.EngineToNetwork && !infoViewContainer2.Hidden)
            {
                infoViewContainer2.Hidden = true;
                ChangeInfoViewSize();
            }

            ReadyNextMatch(false);
            analyzeGameResultViewController.ClearAllInfo();
            // サーバではsetoptionを送る
            sendSetOption = true;
            KillProcessIfAlive();

            if (matchInfo.MatchType == MatchType.EngineToNetwork)
            {
                // 先後入れ替えを戻す
                if (boardView.IsBoardViewRotated())
                {
                    boardView.RotateBoardView();
                }
                Engine engine = matchInfo.HumanEngines[0].Engine;
                var task = TaskUtil.StartTask(engine.Path, this, "GetDataFromTask1:");
                // If the engine cannot be started, the mode returns to Normal before any
                // connection is attempted.
                if (task == null)
                {
                    // タスクエラー
                    SetBoardMode(BoardMode.Normal);
                    return;
                }
                else
                {
                    processInfo[0] = new ProcessInfo(engine, task);
                    SendToEngine(0, "usi");
                }
            }
            else
            {
                // In a human game slot 0 holds no process. Slot 1 is cleared in every case.
                processInfo[0] = null;
            }
            processInfo[1] = null;

            if (matchInfo.MatchType == MatchType.HumanToNetwork)
            {
                // The credentials are chosen from three preference sets: Floodgate first, then
                // Denryu, otherwise the regular server settings.
                if (!matchInfo.IsFloodgate)
                {
                    if (!matchInfo.IsDenryu)
                    {
                        ConnectToServer(serverMatchPref.HostName, serverMatchPref.LoginName, serverMatchPref.Password);
                    }
                    else
                    {
                        ConnectToServer(serverMatchDenryuPref.HostName, serverMatchDenryuPref.LoginName, serverMatchDenryuPref.Password);
                    }
                }
                else
                {
                    ConnectToServer(serverMatchFloodgatePref.HostName, serverMatchFloodgatePref.LoginName, serverMatchFloodgatePref.Password);
                }
            }

        }

        /// <summary>
        /// Resets the view for a tournament: clears the title, sets Match mode with the waiting
        /// label, unrotates the board, shows both thinking panels, clears the analysis window and
        /// closes any open TCP connection. It then starts tournamentTimer with tournamentTimer_Tick
        /// as its handler.
        /// </summary>
        private void StartTournament()
        {
            SetCurrFilePath("");
            SetBoardMode(BoardMode.Match);
            modeLabel.StringValue = Properties.Resources.Waiting;
            if (boardView.IsBoardViewRotated())
            {
                // 先後入れ替えを戻す
                boardView.RotateBoardView();
            }
            if (infoViewContainer2.Hidden)
            {
                infoViewContainer2.Hidden = false;
                ChangeInfoViewSize();
            }
            analyzeGameResultViewController.ClearAllInfo();
            CloseTCPIfOpen();
            TimerUtil.Start(ref tournamentTimer, false, 0.1, tournamentTimer_Tick);
        }

        /// <summary>
        /// Sets up one engine pair of a tournament. Both engines are started before either receives
        /// "usi". Engine 1 goes into slot 0 and engine 2 into slot 1, each with its own callback
        /// selector. The values 16 and 32 given to the thinking panels are the same values given to
        /// their ProcessInfo slots.
        /// </summary>
        private void StartTournamentPair()
        {
            matchInfo.CurrGameIndex = 1;
            matchInfo.IsGameEnded = false;
            ReadyNextMatch(false);
            senteNameLabel.StringValue = matchInfo.HumanEngines[0].Engine.NameWithSuffix;
            ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
            goteNameLabel.StringValue = matchInfo.HumanEngines[1].Engine.NameWithSuffix;
            ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
            seriesInfo = new SeriesInfo(senteNameLabel.StringValue, goteNameLabel.StringValue);
            SetSeriesLabel(false);
            infoViewControl[0].SetEngineName(seriesInfo.SenteName, 16);
            infoViewControl[1].SetEngineName(seriesInfo.GoteName, 32);
            KillProcessIfAlive();

            Engine engine1 = matchInfo.HumanEngines[0].Engine;
            var task1 = TaskUtil.StartTask(engine1.Path, this, "GetDataFromTask1:");
            if (task1 == null)
            {
                // タスクエラー
                SetBoardMode(BoardMode.Normal);
                ClearNameAndTimeInfo();
                ClearThinkAndSeriesInfo();
                return;
            }
            processInfo[0] = new ProcessInfo((byte)16, engine1, task1);

            Engine engine2 = matchInfo.HumanEngines[1].Engine;
            var task2 = TaskUtil.StartTask(engine2.Path, this, "GetDataFromTask2:");
            // If the second engine fails, the first one, already running, is told to quit before
            // the mode and labels are reset.
            if (task2 == null)
            {
                // タスクエラー
                SendQuitToEngine(0);
                SetBoardMode(BoardMode.Normal);
                ClearNameAndTimeInfo();
                ClearThinkAndSeriesInfo();
                return;
            }
            processInfo[1] = new ProcessInfo((byte)32, engine2, task2);

            //思考欄の位置を変える対応
            SetInfoViewLocation();
            SendToEngine(0, "usi");
            SendToEngine(1, "usi");
            // The timing baseline is taken only after both engines have been sent "usi".
            timeInfo.PrevTime = DateTime.Now;
        }

        /// <summary>
        /// Starts single-position analysis. The current position must pass the Match validity
        /// check. A record is created first if none exists. One engine runs in slot 0 with the
        /// current side to move. The analyze button is switched to its active look with Tag set to
        /// 1.
        /// </summary>
        private void StartAnalyze()
        {
            string errMsg = kyokumen.IsPositionValid(BoardMode.Match);
            if (errMsg != null)
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, errMsg);
                return;
            }
            // With an empty position list, the comment text is first copied from the comment view
            // into the position, then InitializeBoard is called.
            if (kyokumenList.Count == 0) {
                kyokumen.Comment = (string)(NSString)((NSMutableAttributedString)commentTextView.TextStorage).MutableString;
                InitializeBoard();
            }
            // If the current position follows a null move, the row before it is selected again so
            // analysis starts from the position before that move.
            if (tesu > 0 && moveList[tesu - 1].IsNullMove) {
                // 投了のとき局面を選び直して、最初の処理をやり直し
                kifuTableView.SelectRow(tesu - 1, false);
            }
            possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
            analyzeInfo = new AnalyzeInfo(tesu);
            SetBoardMode(BoardMode.Analyze);
            // 思考欄の表示を切り替え
            if (!infoViewContainer2.Hidden)
            {
                infoViewContainer2.Hidden = true;
                ChangeInfoViewSize();
            }
            // エンジン名を設定
            infoViewControl[0].SetEngineName(analyzePref.Engine.NameWithSuffix, 0);
            infoViewControl[1].ClearAllInfo();
            KillProcessIfAlive();
            // 中断ボタンのツールチップを変える
            toolInterruptButton.ToolTip = Properties.Resources.AnalyzingInterruptToolTip;
            toolInterruptButton.Hidden = true;
            toolInterruptButton.Hidden = false;
            // 解析ボタンを青枠にする
            toolAnalyzeButton.SetBorderBlue(true);
            toolAnalyzeButton.Tag = 1;
            toolAnalyzeButton.ShowAlternateImage(true);
            toolAnalyzeButton.ToolTip = Properties.Resources.AnalyzingQuitToolTip;
            toolAnalyzeButton.Hidden = true;
            toolAnalyzeButton.Hidden = false;
            var task = TaskUtil.StartTask(analyzePref.Engine.Path, this, "GetDataFromTask1:");
            if (task == null)
            {
                // タスクエラー
                toolAnalyzeButton_Click(null);
                return;
            }
            processInfo[0] = new ProcessInfo(kyokumen.Turn, analyzePref.Engine, task);
            SendToEngine(0, "usi");
        }

        /// <summary>
        /// Starts whole-game analysis. It needs at least one move, a valid starting position and,
        /// unless starting from the beginning, moves after the current one. The result window is
        /// prepared before the engine starts, so a failed start leaves it showing while the mode
        /// returns to Normal.
        /// </summary>
        private void StartAnalyzeGame()
        {
            if (moveList.Count == 0)
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.NoMove);
                return;
            }
            if (!analyzeGamePref.FromStartingPosition)
            {
                int realMoveCount = MoveUtil.CountRealMoves(moveList);
                // Example: with 50 real moves and tesu 50 there is nothing left to analyze, so the
                // start is refused.
                if (tesu >= realMoveCount)
                {
                    AlertUtil.ShowStop(Properties.Resources.Stop, Properties.Resources.NoMovesAfterCurrentPosition);
                    return;
                }
            }
            string errMsg = kyokumenList[0].IsPositionValid(BoardMode.Match);
            if (errMsg != null)
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, errMsg);
                return;
            }
            SetBoardMode(BoardMode.AnalyzeGame);
            // From the start, analysis begins at move 0 and the first table row is selected.
            // Otherwise it begins at the current move number.
            if (analyzeGamePref.FromStartingPosition)
            {
                analyzeGameInfo = new AnalyzeGameInfo(null, 0);
                kifuTableView.SelectRow(0, false);
            }
            else
            {
                analyzeGameInfo = new AnalyzeGameInfo(null, tesu);
            }
            seriesLabel.StringValue = "";
            ToolTipUtil.SetToolTipIfNeeded(seriesLabel);

            // 思考欄の表示を切り替え
            if (!infoViewContainer2.Hidden)
            {
                infoViewContainer2.Hidden = true;
                ChangeInfoViewSize();
            }
            infoViewControl[0].ClearAllInfo();
            infoViewControl[1].ClearAllInfo();
            // 解析対象の指し手
            List<string> kifuMoveTimeList2 = new List<string>();
            // 先頭の局面の情報は不要
            for (int i = 1; i < kifuMoveTimeList.Count; i++)
            {
                string tmp = kifuMoveTimeList[i];
                tmp = MakeNewKifuLine(tmp, false, i);
                // 時間が入っていれば削除
                int spacePos = tmp.IndexOf(" ", 6, StringComparison.Ordinal);
                if (spacePos != -1)
                {
                    tmp = tmp.Substring(0, spacePos);
                }
                kifuMoveTimeList2.Add(tmp);
            }
            analyzeGameResultWindowController.Window.MakeKeyAndOrderFront(null);
            // The result window receives the starting side to move, the trimmed move rows, the
            // moves and the starting move number.
            analyzeGameResultViewController.Init(kyokumenList[0].Turn, kifuMoveTimeList2, moveList, tesu);
            KillProcessIfAlive();
            var task = TaskUtil.StartTask(analyzeGamePref.Engine.Path, this, "GetDataFromTask1:");
            if (task == null)
            {
                // タスクエラー
                SetBoardMode(BoardMode.Normal);
                return;
            }
            processInfo[0] = new ProcessInfo(kyokumen.Turn, analyzeGamePref.Engine, task);
            SendToEngine(0, "usi");
        }

        /// <summary>
        /// Starts solving the current position as a problem. It validates the position with the
        /// Problem rules, creates a record if none exists, and runs the problem engine in slot 0
        /// with the current side to move.
        /// </summary>
        private void StartSolveProblem()
        {
            string errMsg = kyokumen.IsPositionValid(BoardMode.Problem);
            if (errMsg != null)
            {
                AlertUtil.ShowStop(Properties.Resources.Stop, errMsg);
                return;
            }
            if (kyokumenList.Count == 0) {
                kyokumen.Comment = (string)(NSString)((NSMutableAttributedString)commentTextView.TextStorage).MutableString;
                InitializeBoard();
            }
            // A fresh ProblemInfo replaces any earlier one before the mode changes.
            problemInfo = new ProblemInfo(true, null);
            SetBoardMode(BoardMode.Problem);
            // 思考欄の表示を切り替え
            if (!infoViewContainer2.Hidden)
            {
                infoViewContainer2.Hidden = true;
                ChangeInfoViewSize();
            }
            // エンジン名を設定
            infoViewControl[0].SetEngineName(problemPref.Engine.NameWithSuffix, kyokumen.Turn);
            infoViewControl[1].ClearAllInfo();
            KillProcessIfAlive();

            var task = TaskUtil.StartTask(problemPref.Engine.Path, this, "GetDataFromTask1:");
            if (task == null)
            {
                // タスクエラー
                SetBoardMode(BoardMode.Normal);
                ClearThinkAndSeriesInfo();
                return;
            }
            processInfo[0] = new ProcessInfo(kyokumen.Turn, problemPref.Engine, task);
            SendToEngine(0, "usi");
        }

        /// <summary>
        /// Moves a batch analysis to the next usable file, starting at CurrGameIndex, which is
        /// 1-based into PathList. Missing files, files with no moves and files with an invalid
        /// starting position are skipped by advancing the index. When the index passes SeriesGames
        /// the batch ends.
        /// </summary>
        private void AnalyzeNextGame()
        {
            // Each game's analysis begins at move 0.
            analyzeGameInfo.CurrTesu = 0;
            // Example: index 2 of 3 with file 2 missing moves on to 3. If file 3 is valid the loop
            // breaks there. If not, the index becomes 4 and the batch finishes.
            while (analyzeGameInfo.CurrGameIndex <= analyzeGameInfo.SeriesGames)
            {
                string path = analyzeGameInfo.PathList[analyzeGameInfo.CurrGameIndex - 1];
                if (!File.Exists(path))
                {
                    analyzeGameInfo.CurrGameIndex++;
                    continue;
                }
                OpenKifuFile(path);
                SetSeriesLabel(false);
                if (moveList.Count == 0)
                {
                    analyzeGameInfo.CurrGameIndex++;
                    continue;
                }
                string errMsg = kyokumenList[0].IsPositionValid(BoardMode.Match);
                if (errMsg == null)
                {
                    break;
                }
                else
                {
                    analyzeGameInfo.CurrGameIndex++;
                }
            }
            if (analyzeGameInfo.CurrGameIndex > analyzeGameInfo.SeriesGames)
            {
                // 終了
                if (analyzeGameInfo.EngineStarted)
                {
                    SendQuitToEngine(0);
                }
                SetSeriesLabel(false);
                SetBoardMode(BoardMode.Normal);
                return;
            }
            // 解析対象の指し手
            List<string> kifuMoveTimeList2 = new List<string>();
            // 先頭の局面の情報は不要
            for (int i = 1; i < kifuMoveTimeList.Count; i++)
            {
                string tmp = kifuMoveTimeList[i];
                tmp = MakeNewKifuLine(tmp, false, i);
                // 時間が入っていれば削除
                int spacePos = tmp.IndexOf(" ", 6, StringComparison.Ordinal);
                if (spacePos != -1)
                {
                    tmp = tmp.Substring(0, spacePos);
                }
                kifuMoveTimeList2.Add(tmp);
            }
            analyzeGameResultWindowController.Window.MakeKeyAndOrderFront(null);
            analyzeGameResultViewController.Init(kyokumen.Turn, kifuMoveTimeList2, moveList, 0);
            // The engine is started once per batch. Later games reuse it and send only "isready".
            if (!analyzeGameInfo.EngineStarted)
            {
                KillProcessIfAlive();
                var task = TaskUtil.StartTask(analyzeGamePref.Engine.Path, this, "GetDataFromTask1:");
                if (task == null)
                {
                    // タスクエラー
                    SetBoardMode(BoardMode.Normal);
                    ClearThinkAndSeriesInfo();
                    return;
                }
                processInfo[0] = new ProcessInfo(kyokumen.Turn, analyzeGamePref.Engine, task);
                SendToEngine(0, "usi");
                analyzeGameInfo.EngineStarted = true;
            }
            else
            {
                SendToEngine(0, "isready");
            }
        }

        /// <summary>
        /// Moves problem solving to the next usable file. Missing files are skipped silently. Files
        /// with no positions or an invalid position add an entry to the consecutive message before
        /// being skipped. After the last file the collected messages are written to a report and
        /// opened.
        /// </summary>
        private void SolveNextProblem()
        {
            while (problemInfo.CurrGameIndex <= problemInfo.SeriesGames)
            {
                string path = problemInfo.PathList[problemInfo.CurrGameIndex - 1];
                if (!File.Exists(path))
                {
                    problemInfo.CurrGameIndex++;
                    continue;
                }
                OpenKifuFile(path);
                SetSeriesLabel(false);
                // The engine name is reset after each open because the side to move can differ
                // between problems.
                infoViewControl[0].SetEngineName(problemPref.Engine.NameWithSuffix, kyokumen.Turn);
                if (kyokumenList.Count == 0)
                {
                    problemInfo.AddConsecutiveMessage();
                    problemInfo.CurrGameIndex++;
                    continue;
                }
                string errMsg = kyokumenList[0].IsPositionValid(BoardMode.Problem);
                if (errMsg == null)
                {
                    break;
                }
                else
                {
                    problemInfo.ResultMessage = errMsg;
                    problemInfo.AddConsecutiveMessage();
                    problemInfo.CurrGameIndex++;
                }
            }
            if (problemInfo.CurrGameIndex > problemInfo.SeriesGames)
            {
                // 終了
                if (problemInfo.EngineStarted)
                {
                    SendQuitToEngine(0);
                }
                SetSeriesLabel(false);
                SetBoardMode(BoardMode.Normal);
                problemInfo.AddFinishDate(false);
                // The report goes into the problem search folder, named from the current local
                // time in yyyyMMdd_HHmmss form with a .txt extension, written in the saved-file
                // encoding.
                string path = Path.Combine(problemPref.SearchPath, System.DateTime.Now.ToString("yyyyMMdd_HHmmss")) + ".txt";
                File.WriteAllText(path, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
                NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.CreateFileUrl(path));
                return;
            }
            // The first usable problem starts the engine. Later problems reuse it and send the
            // position and mate search directly with the byoyomi timer.
            if (!problemInfo.EngineStarted)
            {
                KillProcessIfAlive();
                var task = TaskUtil.StartTask(problemPref.Engine.Path, this, "GetDataFromTask1:");
                if (task == null)
                {
                    // タスクエラー
                    SetBoardMode(BoardMode.Normal);
                    ClearThinkAndSeriesInfo();
                    return;
                }
                processInfo[0] = new ProcessInfo(kyokumen.Turn, problemPref.Engine, task);
                SendToEngine(0, "usi");
                problemInfo.EngineStarted = true;
            }
            else
            {
                // The cached position command is cleared so the new problem's position is sent in
                // full.
                positionCmdStr = "";
                SendPositionAndGoMate();
                StartByoTimer();
            }
        }

        /// <summary>
        /// Starts animated move-by-move replay from the current move in the given direction.
        /// </summary>
        private void StartReplay(bool isForward, bool isOneMove)
        {
            isKifuReplayForward = isForward;
            SetBoardMode(BoardMode.Replay);
            animationInfo.Init(tesu);
            // For a single step, stop is marked as already pressed and the stop button is disabled
            // before the animation timer starts.
            if (isOneMove)
            {
                animationInfo.IsStopPressed = true;
                toolStopMoveButton.Enabled = false;
            }
            boardView.SetAnimationInfo(animationInfo);
            boardView.StartAnimationTimer();
        }

        /// <summary>
        /// Stores a new comment for position index and keeps the move table in step. The row is
        /// rebuilt with the comment mark set only for a non-empty comment, the table is reloaded,
        /// and the comment is passed on to the variation data.
        /// </summary>
        private void UpdateComment(int index, string comment)
        {
            kyokumenList[index].Comment = comment;
            bool isCommentExist = !string.IsNullOrEmpty(comment);
            string tmp = kifuMoveTimeList[index];
            kifuMoveTimeList[index] = MakeNewKifuLine(tmp, isCommentExist, index);
            // The flag is set before ReloadData so the reload does not move the current move
            // number.
            dontChangeTesuWhenReloaded = true;
            kifuTableView.ReloadData();
            UpdateKifuInfoComment(index, comment);
        }
    }
}
