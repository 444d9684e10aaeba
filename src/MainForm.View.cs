#pragma warning disable CA1416

using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Collections.Generic;

using Shogidokoro.Properties;

namespace Shogidokoro {
public partial class MainForm : Form {

    //--------------------------------------------------------------------------------
    // AnalyzeNextGame─次の棋譜を解析する
    //--------------------------------------------------------------------------------
    private void AnalyzeNextGame() {
        // Clears the move counter before a new game is chosen, so a skipped or finished series
        // never carries over the previous game's position.
        analyzeGameInfo.CurrTesu = 0;

        //以降の対局から解析を試みる
        while (analyzeGameInfo.CurrGameIndex <= analyzeGameInfo.SeriesGames) {
            // CurrGameIndex counts from 1 while PathList counts from 0, so index 3 reads
            // PathList[2]. A path that no longer exists on disk is skipped by advancing the index,
            // and the loop then tries the next path.
            string kifuPath = analyzeGameInfo.PathList[analyzeGameInfo.CurrGameIndex - 1];
            if (! File.Exists(kifuPath)) {
                analyzeGameInfo.CurrGameIndex++;
            } else {
                // The checks below read moveList and kyokumenList right after this call, so they
                // judge the file just opened.
                OpenKifuFile(kifuPath);		//棋譜読み込み
                // Updates the series label with the index reached so far; it is called here on
                // every loaded file, including ones the checks below go on to skip.
                SetSeriesLabel(false);
                //対局が成立している場合
                if (moveList.Count > 0) {
                    // IsPositionValid returns null when the start position passes the Match-mode
                    // checks and an error string otherwise. A game leaves the loop only if it has
                    // at least one move and a valid start. Every other case advances the index, so
                    // the loop ends either on a usable game or with the index past SeriesGames.
                    if (kyokumenList[0].IsPositionValid(BoardMode.Match) == null) {
                        break;			//初期局面が正当なら解析開始
                    }
                    // 初期局面が正当でない場合は棋譜をスキップする
                    analyzeGameInfo.CurrGameIndex++;
                } else {
                    // 対局が成立していない場合は棋譜をスキップする
                    analyzeGameInfo.CurrGameIndex++;
                }
            }
        }

        //解析する対局がすでになくなっていた場合
        if (analyzeGameInfo.CurrGameIndex > analyzeGameInfo.SeriesGames) {
            // The index has passed the last game, so the series is over. The label is written
            // while boardMode is still AnalyzeGame, because SetSeriesLabel only writes the
            // analysis text in that mode; this ordering lets it show the finished state before
            // SetBoardMode switches to Normal.
            if (analyzeGameInfo.EngineStarted) {
                SendToEngine(0, "quit");	//エンジンを終了させる
            }
            SetSeriesLabel(false);
            SetBoardMode(BoardMode.Normal);
            return;
        }

        //----- 解析結果ファイルヘッダを作る -----
        List<string> headerList = new List<string>();
        for (int i = 1; i < kifuListBox.Items.Count; i++) {
            string lineStr = (string)kifuListBox.Items[i];
            lineStr = MakeNewKifuLine(lineStr, false, i);
            int index = lineStr.IndexOf(" ", 6);
            if (index != -1) {
                lineStr = lineStr.Substring(0, index);
            }
            headerList.Add(lineStr);
        }

        // The result form is reset for the new game with the current side to move, the trimmed
        // header lines and the loaded moves before any engine output arrives.
        analyzeGameResultForm.Init(kyokumen.Turn, headerList, moveList, 0);

        //----- 解析用ウィンドウを開く -----
        if (! analyzeGameInfo.EngineStarted) {
            if (! analyzeGameResultToolStripMenuItem.Checked) {
                analyzeGameResultToolStripMenuItem_Click(null, null);
            }
            if (analyzeGameResultForm.WindowState == FormWindowState.Minimized) {
                analyzeGameResultForm.WindowState = FormWindowState.Normal;
            } else {
                analyzeGameResultForm.Select();
            }
        }

        //----- 解析エンジンを起動する -----
        if (! analyzeGameInfo.EngineStarted) {
            // Any leftover engine process is handled by KillProcessIfAlive before a new one is
            // launched at the configured path. DataReceivedHandler1 is registered for the new
            // process.
            KillProcessIfAlive();

            Process p = ProcessUtil.StartProcess(analyzeGamePref.Engine.Path, DataReceivedHandler1);
            // A null process means the launch failed. The mode goes back to Normal and the think
            // and series display is cleared. EngineStarted stays false, so a later run tries the
            // launch again.
            if (p == null) {
                SetBoardMode(BoardMode.Normal);
                ClearThinkAndSeriesInfo();
                return;
            }
            // Slot 0 of processInfo holds the analysis engine together with the side to move and
            // its preferences; every SendToEngine(0, ...) call in this file addresses this slot.
            processInfo[0] = new ProcessInfo(kyokumen.Turn, analyzeGamePref.Engine, p);

            // The first game opens the USI session with "usi" and sets EngineStarted, so later
            // games take the else branch. That branch sends "isready" to the running engine
            // instead of starting another process, and the rest of the exchange proceeds from the
            // engine's replies.
            SendToEngine(0, "usi");
            analyzeGameInfo.EngineStarted = true;
        } else {
            SendToEngine(0, "isready");
        }
    }

    //--------------------------------------------------------------------------------
    // SolveNextProblem─次の問題に取りかかる
    //--------------------------------------------------------------------------------
    private void SolveNextProblem() {
        //以降の問題から解こうとする
        while (problemInfo.CurrGameIndex <= problemInfo.SeriesGames) {
            // Uses the same 1-based indexing as the analysis series: index 1 reads PathList[0],
            // and a missing file only advances the index.
            string kifuPath = problemInfo.PathList[problemInfo.CurrGameIndex - 1];
            if (! File.Exists(kifuPath)) {
                problemInfo.CurrGameIndex++;
            } else {
                OpenKifuFile(kifuPath);
                SetSeriesLabel(false);
                // The info panel in slot 0 shows the problem engine's name for the side to move in
                // the position just loaded.
                infoViewControl[0].SetEngineName(problemPref.Engine.NameWithSuffix, kyokumen.Turn);

                // An empty kyokumenList means the file gave no position to solve. An entry is
                // still added to the running summary through AddConsecutiveMessage, so skipped
                // files appear in the final report, and the index moves on.
                if (kyokumenList.Count == 0) {
                    problemInfo.AddConsecutiveMessage();
                    problemInfo.CurrGameIndex++;
                } else {
                    //これから解こうとしている局面が正当な局面ではない場合
                    string errorStr = kyokumenList[0].IsPositionValid(BoardMode.Problem);
                    if (errorStr == null) {
                        break;
                    }
                    problemInfo.ResultMessage = errorStr;
                    problemInfo.AddConsecutiveMessage();
                    problemInfo.CurrGameIndex++;
                }
            }
        }

        //解くべき問題がすでになくなっていた場合
        if (problemInfo.CurrGameIndex > problemInfo.SeriesGames) {
            // No problems remain. The engine is told to quit if it was started, the finished label
            // is drawn while still in Problem mode, the mode returns to Normal, and the finish
            // time is added to the summary before it is written out.
            if (problemInfo.EngineStarted) {
                SendToEngine(0, "quit");    //エンジンを終了させる
            }
            SetSeriesLabel(false);
            SetBoardMode(BoardMode.Normal);
            problemInfo.AddFinishDate(false);

            //結果を日時名のテキストファイルに書き出して開く
            string outFilePath = Path.Combine(problemPref.SearchPath, DateTime.Now.ToString("yyyyMMdd_HHmmss")) + ".txt";
            // The whole accumulated summary is written at once, replacing any file of the same
            // name, using the encoding chosen for saved files.
            File.WriteAllText(outFilePath, problemInfo.ConsecutiveMessage, viewPref.SavedFileEncoding);
            // Opening the report is best effort: a Win32Exception from Process.Start, raised for
            // example when no application is associated with the file, is swallowed, so the series
            // still ends normally.
            try { Process.Start(outFilePath); } catch (System.ComponentModel.Win32Exception) { } // 開くアプリがない環境では開かない

            return;
        }

        //----- 検討エンジンを起動する -----
        if (! problemInfo.EngineStarted) {
            // Follows the same launch sequence as game analysis, but with the problem engine's
            // path and preferences; a failed launch also leaves EngineStarted false.
            KillProcessIfAlive();

            Process p = ProcessUtil.StartProcess(problemPref.Engine.Path, DataReceivedHandler1);
            if (p == null) {
                SetBoardMode(BoardMode.Normal);
                ClearThinkAndSeriesInfo();
                return;
            }
            processInfo[0] = new ProcessInfo(kyokumen.Turn, problemPref.Engine, p);

            SendToEngine(0, "usi");
            problemInfo.EngineStarted = true;
        } else {
            // With the engine already running, no handshake is repeated. The stored position
            // command is emptied, then the new problem's position and mate search are sent, and
            // the seconds timer starts only after that send.
            positionCmdStr = "";
            SendPositionAndGoMate();
            StartByoTimer();
        }
    }

    //--------------------------------------------------------------------------------
    // StartReplay─棋譜リプレイを始める
    //--------------------------------------------------------------------------------
    private void StartReplay(bool isForward, bool isOneMove) {
        // The direction is stored before the mode changes. SetBoardMode(BoardMode.Replay) runs
        // EnableControls, which enables the Stop button for Replay, and animationInfo then starts
        // from the current move number.
        isKifuReplayForward = isForward;
        SetBoardMode(BoardMode.Replay);
        animationInfo.Init(this.tesu);

        //「1手指す」場合
        if (isOneMove) {
            // A single-move replay marks stop as already pressed. It also disables the Stop button
            // that SetBoardMode had just enabled, so these two lines must come after the mode
            // change.
            animationInfo.IsStopPressed = true;
            //「停止」ボタンを無効化する
            toolStopMoveButton.Enabled = false;
        }

        // The timer starts only after the direction, mode and animation state are all set.
        animationTimer.Start();
    }

    /*---------------------------------------------------------------------------
     * メソッド名：UpdateComment
     * 処理概要　：指定した手の入っていたコメントを変更する。
     * 入力引数　：index    : 局面の手数
     *             comment  : 新しく入っているコメント
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void UpdateComment(int index, string comment) {
        // The index is both the move number in kyokumenList and the line number in kifuListBox:
        // line i displays position i. A null or empty comment clears the marker, and any other
        // text sets it.
        kyokumenList[index].Comment = comment;
        bool hasComment = !string.IsNullOrEmpty(comment);

        //----- 棋譜欄のコメントの有無を更新する   -----
        string s = (string)kifuListBox.Items[index];
        // Writing the item back replaces the displayed line, so the "*" marker or the space
        // appears at once.
        kifuListBox.Items[index] = MakeNewKifuLine(s, hasComment, index);

        //----- 子棋譜にあるコメントを更新する -----
        UpdateKifuInfoComment(index, comment);
    }

    /*---------------------------------------------------------------------------
     * メソッド名：UpdateKifuInfoComment
     * 処理概要　：子棋譜にあるコメントを更新する。
     * 入力引数　：index    : 局面の手数
     *             comment  : 新しく入っているコメント
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void UpdateKifuInfoComment(int index, string comment) {
        //----- 棋譜の分岐点を含む子棋譜の場合はその局面のコメントを更新する -----
        KifuInfo ancestorInfo = kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(index);
        // Finds the kifu that owns position index along the displayed line. Every other kifu is
        // then checked with IsDescendantOf, which also returns the branch point through
        // branchIndex. The comment is copied into the owning kifu itself, and into descendants
        // that branch after index and therefore still share that position. With index 10, a child
        // that branches at 12 receives the comment, while one that branches at 10 or earlier keeps
        // its own comment.
        for (int i = 0; i < kifuInfoList.Count; i++) {
            //現在表示している棋譜と同じものならなにもしない
            if (i == currKifuInfoNum) {
                continue;
            }
            KifuInfo info = kifuInfoList[i];

            //現在表示している棋譜（変化も含む）の子棋譜でなければ何もしない
            int branchIndex = 0;
            if (! info.IsDescendantOf(ancestorInfo, ref branchIndex)) {
                continue;
            }
            //（分岐点以降の局面のコメントを更新する）
            if (info == ancestorInfo || branchIndex > index) {
                info.KyokumenList[index].Comment = comment;
            }
        }
    }


    /*---------------------------------------------------------------------------
     * メソッド名：AddScoreAndPvAsCommentIfNeeded
     * 処理概要　：思考情報表示コントロールの評価値と読み筋をコメントに追記する
     * 入力引数　：num      : 思考情報表示コントロールの番号
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void AddScoreAndPvAsCommentIfNeeded(int num) {
        //「コメントに評価値と読み筋を出力する」にチェックが入っていない場合は何もしない
        if (! viewPref.SaveScoreAndPvAsComment) {
            return;
        }

        //最後の思考情報を取得してコメント欄に入れる
        string scoreStr = "";
        string depthStr = "";
        string pvStr = "";
        infoViewControl[num].GetLastInfo(ref scoreStr, ref depthStr, ref pvStr);
        if (! scoreStr.Equals("") && ! pvStr.Equals("")) {
            commentRichTextBox.Text = $"{scoreStr}{depthStr}{Environment.NewLine}{pvStr}";
        } else if (! scoreStr.Equals("") || ! pvStr.Equals("")) {
            commentRichTextBox.Text = !scoreStr.Equals("") ? scoreStr : pvStr;
        }

        //コメントを更新する
        if (! commentRichTextBox.Text.Equals("")) {
            // Saves through the same handler as the Update Comment button, with null arguments.
            // This only happens when the box holds text, so an empty box never writes an empty
            // comment here.
            updateCommentButton_Click(null, null);
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：MakeNewKifuLine
     * 処理概要　：コメントの有無を反映した棋譜データを返す
     * 入力引数　：kifuLine         : 元棋譜データ
     *             hasComment       : 新棋譜データをコメント付きにするかどうか
     *             lineIndex        : 新棋譜データの行番号
     * 出力引数　：新棋譜データ
     --------------------------------------------------------------------------*/
    private string MakeNewKifuLine(string kifuLine, bool hasComment, int lineIndex) {
        string newLine;
        //日本語表示または先頭行以外の場合は、5文字目をコメント記号にする
        if (isJapanese || lineIndex != 0) {
            newLine = kifuLine.Substring(0, 4) + (hasComment ? "*" : " ") + kifuLine.Substring(5);
        } else {
            newLine = kifuLine.Substring(0, 17) + (hasComment ? "*" : " ") + kifuLine.Substring(18);
        }
        return newLine;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：ReplaySpeedToInterval()
     * 処理概要　：棋譜再生速度の設定値を棋譜再生タイマーのインターバルに変換する
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void ReplaySpeedToInterval() {
        // Maps speed settings 0 through 4 to 250, 350, 500, 750 and 1000 ms on kifuTimer, so
        // setting 2 gives 500 ms. Any other value leaves the current interval unchanged.
        switch (viewPref.ReplaySpeed) {
        case 0: kifuTimer.Interval = 250; break;
        case 1: kifuTimer.Interval = 350; break;
        case 2: kifuTimer.Interval = 500; break;
        case 3: kifuTimer.Interval = 750; break;
        case 4: kifuTimer.Interval = 1000; break;
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：ChangeInfoViewSize
     * 処理概要　：エンジン思考情報表示コントロールの大きさを変更する
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void ChangeInfoViewSize() {
        // Nothing is laid out while minimized, so the panel heights are never derived from the
        // client area of a minimized window.
        if (WindowState == FormWindowState.Minimized) {
            return;
        }
        const int margin = 6;

        //2つ目のエンジン思考情報表示コントロールを表示していない場合
        if (Visible && ! this.infoViewPanel2.Visible) {
            // Only one panel is shown. Whichever panel currently sits higher supplies the top
            // position, and panel 1 is moved there and stretched to the bottom of the client area:
            // a client height of 700 with a top at 300 gives a height of 400.
            Point loc = this.infoViewPanel1.Top < this.infoViewPanel2.Top ? this.infoViewPanel1.Location : this.infoViewPanel2.Location;
            Size size = this.infoViewPanel1.Size;
            Size formSize = this.ClientSize;
            size.Height = formSize.Height - loc.Y;
            this.infoViewPanel1.Location = loc;
            this.infoViewPanel1.Size = size;
            infoViewControl[0].Size = size;
            return;
        }
        Point infoPanelLoc1 = this.infoViewPanel1.Top < this.infoViewPanel2.Top ? this.infoViewPanel1.Location : this.infoViewPanel2.Location;
        Size formSize2 = this.ClientSize;
        // With two panels, the space below the upper panel's top, less the margin, is split in
        // half. For a client height of 700, a top at 300 and a margin of 6, each panel gets (700 -
        // 300 - 6) / 2 = 197 pixels.
        int height = (int)((formSize2.Height - infoPanelLoc1.Y - margin) / 2);

        //----- 思考情報表示コントロールの大きさを変更する -----
        Size infoPanelSize1 = this.infoViewPanel1.Size;
        infoPanelSize1.Height = height;
        this.infoViewPanel1.Size = infoPanelSize1;
        infoViewControl[0].Size = infoPanelSize1;
        this.infoViewPanel2.Size = infoPanelSize1;
        infoViewControl[1].Size = infoPanelSize1;

        //----- 思考情報表示コントロールの位置を変更する -----
        Point newLoc = infoPanelLoc1;
        newLoc.Y = infoPanelLoc1.Y + height + margin;
        // Keeps the existing stacking order: whichever panel was lower moves to the top position
        // plus height plus margin, which is 300 + 197 + 6 = 503 in the example above. The upper
        // panel stays at its position.
        if (this.infoViewPanel1.Top < this.infoViewPanel2.Top) {
            this.infoViewPanel2.Location = newLoc;
        } else {
            this.infoViewPanel1.Location = newLoc;
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：SetInfoViewLocation
     * 処理概要　：エンジン思考情報表示コントロールを表示する位置を
     * 　　　　　　ユーザー設定に合わせて変更する
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void SetInfoViewLocation() {
        //コンピュータ対コンピュータの場合のみ処理する
        if (boardMode != BoardMode.Match || matchInfo.MatchType != MatchType.EngineToEngine) {
            return;
        }
        //自エンジンを上側にする場合
        Point senteLocation = this.infoViewPanel1.Top < this.infoViewPanel2.Top ? this.infoViewPanel1.Location : this.infoViewPanel2.Location;
        Point goteLocation = this.infoViewPanel1.Top > this.infoViewPanel2.Top ? this.infoViewPanel1.Location : this.infoViewPanel2.Location;
        // Engine1Above puts panel 1 on top, swapping the two only when it is currently lower.
        if (viewPref.InfoViewLocation == InfoViewLocation.Engine1Above && this.infoViewPanel1.Top > this.infoViewPanel2.Top) {
            this.infoViewPanel1.Location = senteLocation;
            this.infoViewPanel2.Location = goteLocation;
        }
        //先手の自エンジンを上側にする場合
        else if ( viewPref.InfoViewLocation == InfoViewLocation.SenteAbove && processInfo[0].WhichSide == 16 ||
                    viewPref.InfoViewLocation == InfoViewLocation.GoteAbove && processInfo[0].WhichSide == 32) {
            if (this.infoViewPanel1.Top > this.infoViewPanel2.Top) {
                this.infoViewPanel1.Location = senteLocation;
                this.infoViewPanel2.Location = goteLocation;
            }
        }
        //後手の自エンジンを上側にする場合
        else if ( viewPref.InfoViewLocation == InfoViewLocation.SenteAbove && processInfo[0].WhichSide == 32 ||
                    viewPref.InfoViewLocation == InfoViewLocation.GoteAbove && processInfo[0].WhichSide == 16 ) {
            if (this.infoViewPanel1.Top < this.infoViewPanel2.Top) {
                this.infoViewPanel1.Location = goteLocation;
                this.infoViewPanel2.Location = senteLocation;
            }
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：SetTebanLabelString
     * 処理概要　：先後表示ラベルの文字列をセットする
     * 入力引数　：current  : 現在局面または開始局面のいずれかを選ぶ
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void SetTebanLabelString(bool current) {
        // Only Japanese display checks for a handicap position, using the current position or the
        // start position depending on current. A handicap gives the handicap-style turn names, and
        // every other case falls through to the resource strings. This method only sets the cached
        // fields; SetTebanLabel is what shows them.
        if (isJapanese) {
            //駒落ちの場合
            if (KomaochiUtil.IsKomaochi(current ? kyokumen : kyokumenList[0])) {
                senteTurnStr = "下手番";
                goteTurnStr = "上手番";
                return;
            }
        }
        senteTurnStr = Properties.Resources.SenteTurn;
        goteTurnStr  = Properties.Resources.GoteTurn;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：SetTebanLabel
     * 処理概要　：先後表示ラベルの文字列をセットして、先後手番を表示する
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void SetTebanLabel() {
        // Reads the cached strings, so SetTebanLabelString must have run first for handicap names
        // to appear.
        tebanLabel.Text = (kyokumen.IsTurnSente ? senteTurnStr : goteTurnStr);
    }

    /*---------------------------------------------------------------------------
     * メソッド名：ToggleTurn
     * 処理概要　：先後手番を入れ替えて、先後表示ラベルの文字列を反転させる
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void ToggleTurn() {
        // The board's turn is flipped before the label is redrawn, so the label shows the new side
        // to move.
        kyokumen.ToggleTurn();
        SetTebanLabel();
    }

    /*---------------------------------------------------------------------------
     * メソッド名：ToggleTebanLabel
     * 処理概要　：先後表示ラベルの文字列を反転させて、手番表示ラベルを書き換える
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void ToggleTebanLabel() {
        // Shows the side opposite to kyokumen's turn without changing the turn. It uses the
        // resource strings directly instead of the cached ones.
        tebanLabel.Text = (kyokumen.IsTurnSente ? Properties.Resources.GoteTurn : Properties.Resources.SenteTurn);
    }

    /*---------------------------------------------------------------------------
     * メソッド名：DebugFormClosing
     * 処理概要　：Debug画面が閉じられたときの処理
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    public void DebugFormClosing() {
        // Unchecks the menu item when the debug window closes, so the menu check mark matches
        // whether the window is open.
        debugFormToolStripMenuItem.Checked = false;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：TournamentResultFormClosing
     * 処理概要　：連続対局結果画面が閉じられたときの処理
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    public void TournamentResultFormClosing() {
        // Keeps the tournament result menu's check mark in step with its window.
        tournamentResultToolStripMenuItem.Checked = false;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：AnalyzeGameResultFormClosing
     * 処理概要　：連続対局解析結果画面が閉じられたときの処理
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    public void AnalyzeGameResultFormClosing() {
        // Keeps the analysis result menu's check mark in step with its window. AnalyzeNextGame
        // reads this check mark to decide whether the window must be opened.
        this.analyzeGameResultToolStripMenuItem.Checked = false;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：GetTesu
     * 処理概要　：局面の手数を返す
     * 入力引数　：なし
     * 出力引数　：局面の手数
     --------------------------------------------------------------------------*/
    public int GetTesu() {
        return tesu;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：SetTesu
     * 処理概要　：局面の手数をセットする
     * 入力引数　：currTesu : 局面の手数
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    public void SetTesu(int currTesu) {
        // Clamps the request to the list box range [0, Count - 1]: with 51 lines a request of 80
        // becomes 50, and -3 becomes 0. The move is made by selecting the list box line, not by
        // writing tesu directly.
        currTesu = Math.Max(Math.Min(kifuListBox.Items.Count - 1, currTesu), 0);
        kifuListBox.SelectedIndex = currTesu;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：FocusOnKifuListBox
     * 処理概要　：棋譜リストボックスにフォーカスを当てる
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    public void FocusOnKifuListBox() {
        kifuListBox.Focus();
    }

    //--------------------------------------------------------------------------------
    // nameTimePanel_MouseDown--マウスボタンを押下したとき
    //--------------------------------------------------------------------------------
    private void nameTimePanel_MouseDown(object sender, MouseEventArgs e) {
        // The drag zone is the rightmost DragSize.Width + 2 pixels of the panel. If DragSize.Width
        // is 4 on a panel 200 wide, a press at X 194 or more starts a resize, and a press further
        // left is ignored.
        if (e.Location.X < nameTimePanel.Width - SystemInformation.DragSize.Width - 2) {
            return;
        }
        panelResizeInfo.DraggingNow = true;
        nameTimePanel.Refresh();
    }

    //--------------------------------------------------------------------------------
    // nameTimePanel_MouseMove--マウスカーソルを移動したとき
    //--------------------------------------------------------------------------------
    private void nameTimePanel_MouseMove(object sender, MouseEventArgs e) {
        //ウィンドウ幅を変更中でない場合
        if (! panelResizeInfo.DraggingNow) {
            //マウスカーソルが境界線にある状態から離れた場合
            if (panelResizeInfo.IsMouseOnEdge &&
                e.Location.X < nameTimePanel.Width - SystemInformation.DragSize.Width - 2)
            {
                this.Cursor = Cursors.Default;
                panelResizeInfo.IsMouseOnEdge = false;
                nameTimePanel.Refresh();
                return;
            }
            //マウスカーソルが境界線に合った場合
            if (! panelResizeInfo.IsMouseOnEdge &&
                e.Location.X >= nameTimePanel.Width - SystemInformation.DragSize.Width - 2)
            {
                this.Cursor = Cursors.SizeWE;
                panelResizeInfo.IsMouseOnEdge = true;
                panelResizeInfo.DrawEdgeLine = true;
                nameTimePanel.Refresh();
            }
            return;
        }

        //ウィンドウ幅を変更中の場合
        nameTimePanel.Width = Math.Min(Math.Max(e.Location.X, nameTimePanel.MinimumSize.Width), this.ClientSize.Width - nameTimePanel.Left);
    }

    //--------------------------------------------------------------------------------
    // nameTimePanel_MouseUp--マウスボタンを離したとき
    //--------------------------------------------------------------------------------
    private void nameTimePanel_MouseUp(object sender, MouseEventArgs e) {
        // Ending a drag clears both flags and the cursor. The handler then replays the move logic
        // at the release point, so the edge cursor and marker come back if the pointer is still
        // over the edge zone.
        if (panelResizeInfo.DraggingNow) {
            panelResizeInfo.DraggingNow = false;
            panelResizeInfo.IsMouseOnEdge = false;
            this.Cursor = Cursors.Default;
            nameTimePanel_MouseMove(sender, e);
        }
    }

    //--------------------------------------------------------------------------------
    // nameTimePanel_MouseLeave--マウスカーソルがリサイズ用パネルから離れたとき
    //--------------------------------------------------------------------------------
    private void nameTimePanel_MouseLeave(object sender, EventArgs e) {
        // Restores the default cursor when the pointer leaves while on the edge, unless a drag is
        // in progress.
        if (panelResizeInfo.IsMouseOnEdge) {
            this.Cursor = Cursors.Default;
            panelResizeInfo.IsMouseOnEdge = false;
            nameTimePanel.Refresh();
        }
    }

    //--------------------------------------------------------------------------------
    // nameTimePanel_Paint--リサイズ用パネル再描画時
    //--------------------------------------------------------------------------------
    private void nameTimePanel_Paint(object sender, PaintEventArgs e) {
        // DrawEdgeLine is consumed on the first paint, so the focus-style marker, 2 pixels wide
        // and 4 pixels in from the right, is drawn once each time the cursor enters the edge zone.
        if (panelResizeInfo.IsMouseOnEdge && panelResizeInfo.DrawEdgeLine) {
            panelResizeInfo.DrawEdgeLine = false;
            Rectangle rect = new Rectangle(nameTimePanel.Width - 4, 0, 2, nameTimePanel.Height);
            ControlPaint.DrawFocusRectangle(e.Graphics, rect);
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：GetNameTimePanelWidth
     * 処理概要　：「対局者／残り時間」パネルの幅を返す
     * 入力引数　：なし
     * 出力引数　：「対局者／残り時間」パネルの幅
     --------------------------------------------------------------------------*/
    public int GetNameTimePanelWidth() {
        return nameTimePanel.Width;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：SetBoardMode
     * 処理概要　：指定したモードにする
     * 入力引数　：newMode  : モード
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void SetBoardMode(BoardMode newMode) {
        // Only non-Japanese display changes fonts: a smaller font is used for the two analysis
        // modes and the larger one is restored when leaving them. Both tests compare newMode with
        // the old boardMode, so every check from here down must run before boardMode is assigned.
        if (! isJapanese) {
            //解析モードに切り替えた場合
            if (newMode == BoardMode.Analyze || newMode == BoardMode.AnalyzeGame) {
                modeLabel.Font = new Font("Microsoft Sans Serif", 12.5f);
            } else if (boardMode == BoardMode.Analyze || boardMode == BoardMode.AnalyzeGame) {
                modeLabel.Font = new Font("Microsoft Sans Serif", 14.25f);
            }
        }
        //対局モードかつ「思考」タブを誤って閉じた場合
        if (boardMode == BoardMode.Match && newMode == BoardMode.Normal && ! infoViewPanel1.Visible) {
            // When a match ends to Normal with info panel 1 hidden, the comment box, info panel
            // and graph are shown again.
            commentGroupBox.Show();
            infoViewPanel1.Show();
            graphPanel.Show();
        }

        //盤面初期設定を始めたまたは終了する場合
        bool rePaint = false;
        // Entering or leaving Edit swaps the menu caption and marks the board for repainting after
        // the mode is stored.
        if (newMode == BoardMode.Edit) {
            startPositionEditToolStripMenuItem.Text = Properties.Resources.FinishPositionEdit;
            rePaint = true;
        } else if (boardMode == BoardMode.Edit) {
            startPositionEditToolStripMenuItem.Text = Properties.Resources.StartPositionEdit;
            rePaint = true;
        }

        //モード変更が可能な状態になるかどうかで連続対局結果画面のボタンを切り替える
        if ((boardMode != BoardMode.Normal && boardMode != BoardMode.Edit) &&
            (newMode == BoardMode.Normal || newMode == BoardMode.Edit))
        {
            tournamentResultForm.EnableOpenButton(true);
        } else if ((boardMode == BoardMode.Normal || boardMode == BoardMode.Edit) &&
                    (newMode != BoardMode.Normal && newMode != BoardMode.Edit))
        {
            tournamentResultForm.EnableOpenButton(false);
        }

        //対局モードになる、または対局モードから通常モードに戻る場合
        bool refreshGraph = false;
        bool refreshGameResult = false;
        // The graph is refreshed when an engine match starts, or when an engine match returns to
        // Normal with no score plotted. The game result form is refreshed when game analysis
        // returns to Normal with no score.
        if ((newMode == BoardMode.Match && IsEngineMatch()) ||
            (newMode == BoardMode.Normal && boardMode == BoardMode.Match &&
            IsEngineMatch() && ! graphControl.HasScore()))
        {
            refreshGraph = true;
        } else if (
            (newMode == BoardMode.Normal && boardMode == BoardMode.AnalyzeGame &&
            ! analyzeGameResultForm.HasScore()))
        {
            refreshGameResult = true;
        }

        // From here on boardMode holds the new mode, and the repaint and the label read it.
        boardMode = newMode;

        //----- 盤面の再描画 -----
        if (rePaint) {
            // The base bitmap is rebuilt for the new mode. Outside Edit, fresh current and back
            // bitmaps sized to the picture box are created before drawing.
            MakeBaseBitmap();

            //盤面初期設定ではない場合
            if (boardMode != BoardMode.Edit) {
                currentBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);
                movingBackBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);
            }
            DrawCurrentBitmap();
        }

        //----- グラフの再描画 -----
        if (refreshGraph) {
            graphControl.Refresh();
        } else if (refreshGameResult) {
            analyzeGameResultForm.Refresh();
        }

        //----- 「モード」欄の更新 -----
        if (boardMode == BoardMode.Normal) {
            // Normal and Replay show no mode text, and a mode not listed here leaves the previous
            // text on the label.
            modeLabel.Text = "";
        } else if (boardMode == BoardMode.Edit) {
            modeLabel.Text = Properties.Resources.Editing;
        } else if (boardMode == BoardMode.Match) {
            modeLabel.Text = Properties.Resources.Playing;
        } else if (boardMode == BoardMode.Problem) {
            modeLabel.Text = Properties.Resources.SolvingProblem;
        } else if (boardMode == BoardMode.Analyze) {
            modeLabel.Text = Properties.Resources.Analyzing;
        } else if (boardMode == BoardMode.AnalyzeGame) {
            modeLabel.Text = Properties.Resources.AnalyzingGame;
        } else if (boardMode == BoardMode.MakeGame) {
            modeLabel.Text = Properties.Resources.MakingGame;
        } else if (boardMode == BoardMode.Replay) {
            modeLabel.Text = "";
        } else if (boardMode == BoardMode.WaitNetwork) {
            modeLabel.Text = Properties.Resources.Waiting;
        }

        //----- メニューの有効／無効を切り替える -----
        EnableControls();
    }

    /*---------------------------------------------------------------------------
     * メソッド名：IsKomaMovingWithMouse
     * 処理概要　：駒を動かしている途中かどうかを返す
     * 入力引数　：なし
     * 出力引数　：駒を動かしている途中であればtrue、そうでなければfalse
     --------------------------------------------------------------------------*/
    public bool IsKomaMovingWithMouse() {
        // True while a piece is being moved with the mouse, whether by click-and-move or by
        // dragging.
        return moveKomaInfo.MovingNow || moveKomaInfo.DraggingNow;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：IsChangeableMode
     * 処理概要　：モード変更が可能な状態かどうかを返す
     * 入力引数　：なし
     * 出力引数　：モード変更が可能な状態であればtrue、そうでなければfalse
     --------------------------------------------------------------------------*/
    public bool IsChangeableMode() {
        // Only Normal and Edit count as changeable; SetBoardMode's tournament button logic and
        // EnableControls use the same pair.
        return boardMode == BoardMode.Normal || boardMode == BoardMode.Edit;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：IsAnalyzeEngineIdling
     * 処理概要　：局面解析用エンジンがアイドリング中かどうかを返す
     * 入力引数　：なし
     * 出力引数　：アイドリング中であればtrue、そうでなければfalse
     --------------------------------------------------------------------------*/
    public bool IsAnalyzeEngineIdling() {
        return analyzeInfo.Status == AnalyzeEngineStatus.Idling;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：IsAnalyzePositionChangeable
     * 処理概要　：局面解析モード中に局面を変更可能かどうかを返す
     * 入力引数　：なし
     * 出力引数　：局面を変更可能ならtrue、変更不可能ならfalse
     --------------------------------------------------------------------------*/
    public bool IsAnalyzePositionChangeable() {
        // The position may change in analysis mode only while the engine is thinking or idling;
        // any other status blocks it.
        return analyzeInfo.Status == AnalyzeEngineStatus.Thinking ||
            analyzeInfo.Status == AnalyzeEngineStatus.Idling;
    }

    /*---------------------------------------------------------------------------
     * メソッド名：EnableControls
     * 処理概要　：メニューの有効／無効を切り替える
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void EnableControls() {
        // hasKifu means at least the start position line exists. hasKifu2 means at least one move
        // follows it, which the navigation buttons need.
        bool hasKifu  = (kifuListBox.Items.Count > 0);
        bool hasKifu2 = (kifuListBox.Items.Count > 1);

        //----- モード変更が可能な場合 -----
        if (IsChangeableMode()) {
            //----- [ファイル]メニュー -----
            fileToolStripMenuItem.Enabled = true;

            //----- [開く]メニュー -----
            openToolStripMenuItem.Enabled = true;

            //----- [上書き保存]メニュー -----
            saveToolStripMenuItem.Enabled = hasKifu;

            //----- [名前を付けて保存]メニュー -----
            saveAsToolStripMenuItem.Enabled = hasKifu;

            //----- [局面を保存する]メニュー -----
            saveBoardToolStripMenuItem.Enabled = hasKifu;

            //----- [編集]メニュー -----
            editToolStripMenuItem.Enabled = true;

            //----- [棋譜をコピー]メニュー -----
            copyKifuToolStripMenuItem.Enabled = hasKifu;

            //----- [1行ずつコピー]メニュー -----
            copyKifuEachToolStripMenuItem.Enabled = hasKifu;

            //----- [局面をコピー]メニュー -----
            copyBoardToolStripMenuItem.Enabled = hasKifu;

            //----- [1コマずつコピー]メニュー -----
            copyBoardEachToolStripMenuItem.Enabled = hasKifu;

            //----- [貼り付け]メニュー -----
            pasteToolStripMenuItem.Enabled = true;

            //----- [盤面]メニュー -----
            positionEditToolStripMenuItem.Enabled = true;

            //----- [先後入れ替え]メニュー -----
            changeTebanToolStripMenuItem.Enabled = (boardMode == BoardMode.Edit);

            //----- [盤面の回転]メニュー -----
            rotatePositionToolStripMenuItem.Enabled = (boardMode == BoardMode.Edit);

            //----- [平手初期化]メニュー -----
            initHirateToolStripMenuItem.Enabled = (boardMode == BoardMode.Edit);

            //----- [駒落ち初期化]メニュー -----
            initKomaochiToolStripMenuItem.Enabled = (boardMode == BoardMode.Edit);

            //----- [詰将棋初期化]メニュー -----
            initTsumeToolStripMenuItem.Enabled = (boardMode == BoardMode.Edit);

            //----- [対局]メニュー -----
            matchToolStripMenuItem.Enabled = true;

            //----- [表示]メニュー -----
            viewToolStripMenuItem.Enabled = true;

            //----- [盤面を回転]メニュー ----
            rotateBoardViewToolStripMenuItem.Enabled = true;

            //----- [連続対局結果]メニュー ----
            gameResultToolStripMenuItem.Enabled = true;

            //----- [デバッグ画面]メニュー ----
            debugFormToolStripMenuItem.Enabled = true;

            //---------- ツールボタン ----------

            //[開く]ボタン
            toolOpenButton.Enabled = true;

            //[保存]ボタン
            toolSaveButton.Enabled = hasKifu;

            //[ログアウト]ボタン
            toolLogoutButton.Enabled = false;

            //[投了]ボタン
            toolResignButton.Enabled = false;

            //[一手戻す]ボタン
            toolUndoButton.Enabled = false;

            //[いま指す]ボタン
            toolMoveNowButton.Enabled = false;

            //[入玉宣言]ボタン
            toolEnterKingButton.Enabled = false;

            //[中断]ボタン
            toolInterruptButton.Enabled = false;

            //[検討開始・再開]ボタン
            toolAnalyzeButton.Enabled = true;

            //[連続検討開始]ボタン
            toolAnalyzeGameButton.Enabled = true;

            //[連続問題]ボタン
            toolProblemButton.Enabled = true;

            //[初手]ボタン
            toolFirstMoveButton.Enabled = hasKifu2;

            //[巻き戻し]ボタン
            toolReverseMoveButton.Enabled = hasKifu2;

            //[一手戻る]ボタン
            toolPrevMoveButton.Enabled = hasKifu2;

            //[停止]ボタン
            toolStopMoveButton.Enabled = false;

            //[一手進む]ボタン
            toolNextMoveButton.Enabled = hasKifu2;

            //[早送り]ボタン
            toolForwardMoveButton.Enabled = hasKifu2;

            //[最終手]ボタン
            toolLastMoveButton.Enabled = hasKifu2;

            //--------------------------------------------------

            //普通のモードだった場合
            if (boardMode == BoardMode.Normal) {
                //コメント欄の内容が局面のコメントと異なれば編集状態にする
                if (hasKifu && ! kyokumenList[tesu].Comment.Replace("\r\n", "\n").Equals(commentRichTextBox.Text)) {
                    // In Normal mode, a comment box that differs from the stored comment of the
                    // current position is marked as modified. The stored comment's CRLF line
                    // breaks are turned into LF before comparing.
                    commentRichTextBox.Modified = true;
                }

                //[コメント更新]ボタン
                updateCommentButton.Enabled = true;

                //[コメント削除]ボタン
                deleteCommentButton.Enabled = true;

                //コメント欄
                commentGroupBox.Enabled = hasKifu;
            } else {
                //コメント欄が編集状態ならコメントを破棄する
                if (!hasKifu && commentRichTextBox.Modified) {
                    // In Edit with no kifu, a pending comment edit is dropped, because there is no
                    // position to save it to.
                    commentRichTextBox.Modified = false;
                }

                //[コメント更新]ボタン
                updateCommentButton.Enabled = hasKifu;

                //[コメント削除]ボタン
                deleteCommentButton.Enabled = hasKifu;

                //コメント欄
                commentGroupBox.Enabled = true;
            }
        } else {
            //----- モード変更が不可能な場合 -----
            fileToolStripMenuItem.Enabled = false;
            // In a busy mode the file, edit, match and result menus are off. View, board rotation
            // and the debug window stay available except in Replay.
            openToolStripMenuItem.Enabled = false;
            saveToolStripMenuItem.Enabled = false;
            editToolStripMenuItem.Enabled = false;
            copyKifuToolStripMenuItem.Enabled = false;
            pasteToolStripMenuItem.Enabled = false;
            positionEditToolStripMenuItem.Enabled = false;
            matchToolStripMenuItem.Enabled = false;
            viewToolStripMenuItem.Enabled = (boardMode != BoardMode.Replay);
            rotateBoardViewToolStripMenuItem.Enabled = (boardMode != BoardMode.Replay);
            gameResultToolStripMenuItem.Enabled = false;
            debugFormToolStripMenuItem.Enabled = (boardMode != BoardMode.Replay);

            //---------- ツールボタン ----------

            //[開く]ボタン
            toolOpenButton.Enabled = false;

            //[保存]ボタン
            toolSaveButton.Enabled = false;

            //[ログアウト]ボタン
            toolLogoutButton.Enabled = false;

            //対局中の場合
            if (boardMode == BoardMode.Match) {
                //[投了]ボタン
                if (matchInfo.MatchType == MatchType.HumanToHuman) {
                    // Match buttons by opponent: human versus human enables resign, undo and
                    // entering-king declaration. A human-versus-network match with a human first
                    // player enables resign and the declaration but not undo. Every other match
                    // type disables all three. EnableMatchControls later sets these by whose turn
                    // it is.
                    toolResignButton.Enabled = true;

                    //[一手戻す]ボタン
                    toolUndoButton.Enabled = true;

                    //[入玉宣言]ボタン
                    toolEnterKingButton.Enabled = true;
                } else if (matchInfo.MatchType == MatchType.HumanToNetwork &&
                            matchInfo.SentePlayerType == PlayerType.Human) {
                    toolResignButton.Enabled = true;

                    //[一手戻す]ボタン
                    toolUndoButton.Enabled = false;

                    //[入玉宣言]ボタン
                    toolEnterKingButton.Enabled = true;
                } else {
                    toolResignButton.Enabled = false;

                    //[一手戻す]ボタン
                    toolUndoButton.Enabled = false;

                    //[入玉宣言]ボタン
                    toolEnterKingButton.Enabled = false;
                }
            } else {
                //[投了]ボタン
                toolResignButton.Enabled = (boardMode == BoardMode.MakeGame);

                //[一手戻す]ボタン
                toolUndoButton.Enabled = (boardMode == BoardMode.MakeGame);

                //[入玉宣言]ボタン
                toolEnterKingButton.Enabled = false;
            }

            //[いま指す]ボタン
            toolMoveNowButton.Enabled = false;

            //対局が成立した場合
            if (boardMode == BoardMode.Match) {
                //サーバー対局の場合
                if (IsServerMatch()) {
                    //[中断]ボタン
                    toolInterruptButton.Enabled = false;
                } else {
                    //[中断]ボタン
                    toolInterruptButton.Enabled = true;
                }
            } else {
                //[中断]ボタン
                toolInterruptButton.Enabled = (boardMode != BoardMode.Replay && boardMode != BoardMode.WaitNetwork && boardMode != BoardMode.Analyze);
            }

            //[初手]ボタン・[一手戻る]ボタン・[一手進む]ボタン・[最終手]ボタン
            //局面解析モード、または分岐作成モードの場合
            bool ns = (boardMode == BoardMode.Analyze || (boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch));
            bool ms = hasKifu2 && ns;

            //[検討開始・再開]ボタン
            toolAnalyzeButton.Enabled = boardMode == BoardMode.Analyze;

            //[連続検討開始]ボタン
            toolAnalyzeGameButton.Enabled = false;

            //[連続詰将棋]ボタン
            toolProblemButton.Enabled = false;

            //[初手]ボタン
            toolFirstMoveButton.Enabled = ms;

            //[巻き戻し]ボタン
            toolReverseMoveButton.Enabled = false;

            //[一手戻る]ボタン
            toolPrevMoveButton.Enabled = ms;

            //[停止]ボタン
            toolStopMoveButton.Enabled = (boardMode == BoardMode.Replay);

            //[一手進む]ボタン
            toolNextMoveButton.Enabled = ms;

            //[早送り]ボタン
            toolForwardMoveButton.Enabled = false;

            //[最終手]ボタン
            toolLastMoveButton.Enabled = ms;

            //--------------------------------------------------

            //単独の詰将棋、局面解析、分岐作成、棋譜再生の場合
            if ((boardMode == BoardMode.Problem && ! problemInfo.IsConsecutive()) ||
                (boardMode == BoardMode.Analyze ||
                 (boardMode == BoardMode.MakeGame && makeGamePref.MakeBranch) ||
                 boardMode == BoardMode.Replay)
               ) {
                //[コメント更新]ボタン
                updateCommentButton.Enabled = false;

                //[コメント削除]ボタン
                deleteCommentButton.Enabled = false;
            } else {
                //コメント欄
                commentGroupBox.Enabled = false;
            }

            //コメント欄が編集状態ならコメントを破棄する
            if (commentRichTextBox.Modified) {
                // Any pending comment edit is dropped in every busy mode, so stale text is not
                // treated as a change later.
                commentRichTextBox.Modified = false;
            }
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：EnableMatchControls
     * 処理概要　：対局モード中のメニューの有効／無効を切り替える
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void EnableMatchControls() {
        //人間対エンジンの場合
        if (matchInfo.MatchType == MatchType.HumanToEngine) {
            //人間の手番の場合
            if ((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente) ||
                (matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote)) {
                //[投了]ボタン
                toolResignButton.Enabled = true;

                //[一手戻す]ボタン
                toolUndoButton.Enabled = true;

                //[いま指す]ボタン
                toolMoveNowButton.Enabled = false;

                //[入玉宣言]ボタン
                toolEnterKingButton.Enabled = true;
            }
            //エンジンの手番だった場合
            else {
                //[投了]ボタン
                toolResignButton.Enabled = false;

                //[一手戻す]ボタン
                toolUndoButton.Enabled = false;

                //[いま指す]ボタン
                //アニメーション中でなければ有効にする
                toolMoveNowButton.Enabled = !animationInfo.AnimatingNow;

                //[入玉宣言]ボタン
                toolEnterKingButton.Enabled = false;
            }
        }
        //人間対ネットワークの場合
        else if (matchInfo.MatchType == MatchType.HumanToNetwork) {
            //人間の手番の場合
            if ((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente) ||
                (matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote)) {
                //[投了]ボタン
                toolResignButton.Enabled = true;

                //[入玉宣言]ボタン
                toolEnterKingButton.Enabled = true;
            } else {
                //[投了]ボタン
                toolResignButton.Enabled = false;

                //[入玉宣言]ボタン
                toolEnterKingButton.Enabled = false;
            }
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：SetSeriesLabel
     * 処理概要　：連続対局ラベル（または連続対局解析ラベル）の表示を更新する
     * 入力引数　：isInterrupted    : 連続対局の「中断」ボタンを押したかどうか
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void SetSeriesLabel(bool isInterrupted) {
        //対局モードの場合
        if (boardMode == BoardMode.Match) {
            //1局限りの場合
            if (matchInfo.SeriesGames == 1) {
                seriesLabel.Text = "";
            }
            //連続対局モードの場合
            else {
                //連続対局中の場合
                if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames) {
                    //「中断」ボタンを押したかどうか
                    if (isInterrupted) {
                        seriesLabel.Text = Properties.Resources.ConsecutiveInterrupted;
                    } else {
                        seriesLabel.Text = Properties.Resources.ConsecutiveMode;
                    }
                }
                //連続対局が終了した場合
                else {
                    seriesLabel.Text = Properties.Resources.ConsecutiveFinished;
                }

                //局数は終了後に（例：101/100）とならないように調整する
                int gameIndex = Math.Min(matchInfo.CurrGameIndex, matchInfo.SeriesGames);
                seriesLabel.Text += $"  {gameIndex}/{matchInfo.SeriesGames}"
                    + $" ( {seriesInfo.SenteName}"
                    + $"  {seriesInfo.SenteWinCount}-{seriesInfo.DrawCount}-{seriesInfo.GoteWinCount}"
                    + $"  {seriesInfo.GoteName} )";
            }
        }
        //詰将棋モードの場合
        else if (boardMode == BoardMode.Problem) {
            //連続詰将棋モードの場合
            if (problemInfo.IsConsecutive()) {
                //連続詰将棋中の場合
                if (problemInfo.CurrGameIndex <= problemInfo.SeriesGames) {
                    //「中断」ボタンを押したかどうか
                    if (isInterrupted) {
                        seriesLabel.Text = Properties.Resources.ConsecutiveProblemInterrupted;
                    } else {
                        seriesLabel.Text = Properties.Resources.ConsecutiveProblemMode;
                    }
                }
                //連続詰将棋が終了した場合
                else {
                    seriesLabel.Text = Properties.Resources.ConsecutiveProblemFinished;
                }

                // The path is shown relative to the problem search folder. Labels are written only
                // for a consecutive series; a single problem leaves the label as it was.
                string path = PathUtil.GetRelativePath(problemPref.SearchPath, currFilePath);

                //局数は終了後に（例：101/100）とならないように調整する
                int gameIndex = Math.Min(problemInfo.CurrGameIndex, problemInfo.SeriesGames);
                seriesLabel.Text += $"  {gameIndex}/{problemInfo.SeriesGames} ( {path} )";
            }
        }
        //連続対局解析モードの場合
        else if (boardMode == BoardMode.AnalyzeGame && analyzeGameInfo.IsConsecutive()) {
            //連続対局解析中の場合
            if (analyzeGameInfo.CurrGameIndex <= analyzeGameInfo.SeriesGames) {
                //「中断」ボタンを押したかどうか
                if (isInterrupted) {
                    seriesLabel.Text = Properties.Resources.ConsecutiveAnalysisInterrupted;
                } else {
                    seriesLabel.Text = Properties.Resources.ConsecutiveAnalysisMode;
                }
            }
            //連続対局解析が終了した場合
            else {
                seriesLabel.Text = Properties.Resources.ConsecutiveAnalysisFinished;
            }

            // As with problems, the path is relative to the search folder and the index is
            // clamped. Modes not handled here leave the label unchanged.
            string path = PathUtil.GetRelativePath(analyzeGamePref.SearchPath, currFilePath);

            //局数は終了後に（例：101/100）とならないように調整する
            int gameIndex = Math.Min(analyzeGameInfo.CurrGameIndex, analyzeGameInfo.SeriesGames);
            seriesLabel.Text += $"  {gameIndex}/{analyzeGameInfo.SeriesGames} ( {path} )";
        }
    }

    /*---------------------------------------------------------------------------
     * メソッド名：graphControl_MouseWheel
     * 処理概要　：グラフ上のマウスホイール操作を棋譜欄と同じように処理する
     * 入力引数　：なし
     * 出力引数　：なし
     --------------------------------------------------------------------------*/
    private void graphControl_MouseWheel(object sender, MouseEventArgs e) {
        // A wheel turn over the graph is passed straight to the list box's wheel handler, so it is
        // handled exactly as a wheel turn on the kifu list.
        kifuListBox_MouseWheel(sender, e);
    }
}
}
