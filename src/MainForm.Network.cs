/*
 * Connects the main form to a networked shogi game and moves on between engine-versus-engine
 * games. A peer is reached either by listening on port 4081 as a server or by connecting to a host
 * on that port as a client. Both paths store the stream in the shared clientReader and
 * clientWriter fields and start a background thread that reads lines. Each line read is handed to
 * ReceiveFromNetwork on the UI thread through Invoke. SendToNetwork writes through the same
 * clientWriter and logs the command with any LOGIN password masked.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;

namespace Shogidokoro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// 各エンジン同士の一局を終えた後に、すぐに次の対局を始め、シリーズが終わった場合はエンジン同士の一局を終えた後に、リーグがあればそれを進め、リーグも終わっていれば通常の盤面になります。
        /// </summary>
        void DoNextEngineToEngineMatch()
        {
            // Games remain in the series while the index has not passed SeriesGames; otherwise the
            // tournament, if any, is advanced or the board goes back to normal.
            if (matchInfo.CurrGameIndex <= matchInfo.SeriesGames)
            {
                ReadyNextMatch(true);

                if (matchInfo.AlternateTurn)
                {//交互に先手と後手を行う場合は、先手のラベルと後手のラベルを更新し、最初は先手を読み筋を表示するコントローラに、次は後手をその読み筋を表示するコントローラに設定し画面を更新。
                    // With alternating turns, odd game indexes keep the series order and even ones
                    // swap it. For example, in game 2 the sente label shows GoteName and
                    // processInfo[0] gets side value 32.
                    senteNameLabel.Text = (matchInfo.CurrGameIndex % 2) == 1 ? seriesInfo.SenteName : seriesInfo.GoteName;
                    goteNameLabel.Text = (matchInfo.CurrGameIndex % 2) == 1 ? seriesInfo.GoteName : seriesInfo.SenteName;

                    processInfo[0].WhichSide = (matchInfo.CurrGameIndex % 2) == 1 ? (byte)16 : (byte)32;
                    processInfo[1].WhichSide = (matchInfo.CurrGameIndex % 2) == 1 ? (byte)32 : (byte)16;

                    // The info views keep a fixed engine order; only the side value passed in
                    // changes with the game index.
                    infoViewControl[0].SetEngineName(seriesInfo.SenteName, processInfo[0].WhichSide);
                    infoViewControl[1].SetEngineName(seriesInfo.GoteName, processInfo[1].WhichSide);

                    SetInfoViewLocation();
                }
                else
                {//固定の場合は、先手のラベルと後手のラベルを更新し、最初は先手を読み筋を表示するコントローラに、次は後手をその読み筋を表示するコントローラに設定。
                    senteNameLabel.Text = seriesInfo.SenteName;
                    goteNameLabel.Text = seriesInfo.GoteName;

                    infoViewControl[0].SetEngineName(seriesInfo.SenteName, processInfo[0].WhichSide);
                    infoViewControl[1].SetEngineName(seriesInfo.GoteName, processInfo[1].WhichSide);
                }

                SetSeriesLabel(false);
                //次のエンジン同士の対戦の準備をします。
                SendToEngine(0, "isready");
                SendToEngine(1, "isready");
            }
            else
            {
                TournamentPair newPair = null;
                if (matchInfo.IsTournament)
                {
                    // The pair still marked Playing is the one that just finished, so it is marked
                    // Done before the next Ready pair is looked up.
                    TournamentPair tournamentPair = tournamentResultForm.FindTournamentPair(TournamentPairMode.Playing);
                    if (tournamentPair != null)
                    {
                        tournamentPair.Mode = TournamentPairMode.Done;
                    }

                    newPair = tournamentResultForm.FindTournamentPair(TournamentPairMode.Ready);
                }

                if (newPair != null)
                {
                    // The next tournament pair starts from tournamentTimer after a 5000 ms delay
                    // rather than straight away.
                    tournamentTimer.Interval = 5000;
                    tournamentTimer.Start();
                }
                else
                {
                    SetSeriesLabel(false);
                    SetBoardMode(BoardMode.Normal);
                }
            }

        }

        /// <summary>
        /// 与えられた棋譜を読み込み、手のリストに変換し、さらに棋譜の木をマージする。
        /// </summary>
        /// <param name="line">読み筋の PV の行</param>
        /// <param name="timeSpan">読み筋の時間</param>
        /// <param name="tsumeCount">読み込んだ着手の数</param>
        /// <returns>最後まで読み込んでいるかどうかの真偽値</returns>
        bool ReadCheckmateString(string line, TimeSpan timeSpan, out int tsumeCount)
        {
            // If the last move played is a null move, the mate line branches from the position
            // before it. For example, tesu 5 with moveList[4] null gives tesuTemp 4.
            int tesuTemp = tesu;
            if (tesu > 0 && moveList[tesu - 1].IsNullMove)
            {
                tesuTemp = tesu - 1;
            }

            int seconds = (int)timeSpan.TotalSeconds;
            // A new branch is built from the ancestor kifu at tesuTemp, and its first move is
            // numbered tesuTemp + 1.
            KifuInfo kifuInfo = new KifuInfo(kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(tesuTemp), tesuTemp + 1);
            int moveCount = kifuInfo.MoveList.Count;
            string tsumeString = KifuInfoUtil.ReadCheckmateString(line, kifuInfo, seconds);

            // KifuInfoUtil.ReadCheckmateString returns null when the whole line was read;
            // otherwise it returns the part that could not be applied.
            bool tsumeFinish = (tsumeString == null);

            // The number of mate moves added is the growth of the branch's move list during
            // parsing.
            tsumeCount = kifuInfo.MoveList.Count - moveCount;

            if (tsumeCount > 0)
            {
                // The added branch may land in a different kifu list entry, and only then are the
                // graph and analysis views given the new move list.
                int addedKifuInfoIndex = KifuInfoUtil.AddTsumeInfo(kifuInfo, kifuInfoList, currKifuInfoNum, tesuTemp);
                bool changed = (addedKifuInfoIndex != currKifuInfoNum);
                SetCurrentKifuInfoList(addedKifuInfoIndex, true, true, 1, -1);

                if (changed)
                {
                    graphControl.ChangeShowMoves(moveList, tesu);
                    analyzeGameResultForm.ChangeShowMoves(moveList, tesu);
                }
            }

            if (!tsumeFinish)
            {
                // The error comment goes on the last move that was read successfully.
                int showMoveNum = tesuTemp + tsumeCount;
                string str = string.Format(illegalTsumeMoveStr, tsumeString);

                UpdateComment(showMoveNum, str);
            }

            return tsumeFinish;
        }


        /// <summary>
        /// ネットワークに送信する
        /// </summary>
        /// <param name="command">ネットワーク対局サーバへ送るコマンド</param>
        public void SendToNetwork(string command)
        {
            // Only the logged text is masked; the command sent to the server keeps the real
            // password.
            if (command.StartsWith("LOGIN "))
            {//LOGIN文字列にログインパスワードを組み込ませずアスタリスクに変えます。
                string loginStr = command;
                string suffix = "";
                // A trailing " x1" is removed before parsing and added back after the asterisks.
                if (loginStr.EndsWith(" x1"))
                {
                    loginStr = loginStr.Substring(0, loginStr.Length - 3);
                    suffix = " x1";
                }

                string nameStr = "";
                // With "LOGIN user pw x1", the spaces are at 5 and 10, the name is "user", the
                // password length is 13 - 11 = 2, and the log shows "LOGIN user ** x1".
                int firstSpacePos = loginStr.IndexOf(" ");
                int lastSpacePos = loginStr.LastIndexOf(" ");
                if (firstSpacePos == lastSpacePos)
                {
                    if (loginStr.Length > firstSpacePos + 1)
                    {
                        nameStr = loginStr.Substring(firstSpacePos + 1);
                    }
                }
                else
                {
                    nameStr = loginStr.Substring(firstSpacePos + 1, lastSpacePos - (firstSpacePos + 1));
                }
                string displayStr = "LOGIN " + nameStr;
                if (!nameStr.Equals(""))
                {
                    displayStr += " ";
                }

                int passwordLen = loginStr.Length - (lastSpacePos + 1);
                for (int i = 0; i < passwordLen; i++)
                {
                    displayStr += "*";
                }
                displayStr += suffix;

                debugForm.AppendLogText(">T:" + displayStr);
            }
            else
            {
                debugForm.AppendLogText(">T:" + command);
            }

            try
            {
                // Flush pushes each command out at once instead of leaving it in the writer's
                // buffer.
                clientWriter.WriteLine(command);
                clientWriter.Flush();
            }
            catch (Exception e)
            {
                // A failed write ends the network game: the connection is closed, keep-alive
                // stops, and a network-facing engine is told to quit before the board resets.
                CloseTCPIfOpen();

                if (keepAliveTimer.Enabled)
                {
                    keepAliveTimer.Stop();
                }

                if (matchInfo.MatchType == Shogidokoro.MatchType.EngineToNetwork)
                {
                    SendToEngine(0, "quit");
                }
                SetSeriesLabel(true);
                SetBoardMode(BoardMode.Normal);
                MessageBox.Show(e.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>
        /// サーバのスレッドを開始します
        /// </summary>
        void StartServerThread()
        {
            // The wait form opens before listening starts; ServerListen closes it once a peer
            // connects.
            waitForm = new WaitConnectForm(this, matchInfo.SeriesGames);
            waitForm.Show();

            try
            {
                //サーバを作ります。
                tcpListener = new TcpListener(IPAddress.Any, 4081);
                tcpListener.Start();

                //スレッドを開始し対戦の相手が見つかるまで待ちます。
                Thread serverThread = new Thread(ServerListen);
                // AcceptTcpClient blocks, so the accept runs on its own thread and the UI stays
                // responsive.
                serverThread.Start();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// サーバが対戦の相手が見つかるまで待ち、見つかった場合は相手と通信するためにネットワークストリームを作ります。
        /// </summary>
        void ServerListen()
        {
            try
            {
                //対戦の相手が見つかるまで待ちます。
                var client = tcpListener.AcceptTcpClient();

                //相手が見つかったら、waitFormを閉じます。
                this.Invoke(new CloseWaitFormDelegate(CloseWaitForm));

                //ネットワークストリームを作ります。
                NetworkStream stream = client.GetStream();
                // ASCII readers and writers with a newline-only line ending are set up the same
                // way on every connection path.
                clientReader = new StreamReader(stream, Encoding.ASCII);
                clientWriter = new StreamWriter(stream, Encoding.ASCII);
                clientWriter.NewLine = "\n";
                // The listener stops after one client, so only one peer is accepted per wait.
                tcpListener.Stop();
                tcpListener = null;

                //ライターとリーダーでデータの交換ができるかぎり、交換を続けます。
                while (!clientReader.EndOfStream)
                {
                    ProcessMessage(clientReader);
                }
            }
            catch (Exception e)
            { 
                //フォームが閉じていなければ、受信処理にエラーを伝えます。
                if (!mainFormClosed)
                {
                    // Errors are raised from the worker thread, so they are sent to
                    // ReceiveFromNetwork through Invoke unless the form has already closed.
                    this.Invoke(new ReceiveFromNetworkDelegate(ReceiveFromNetwork), e.Message);
                }
            }
        }

        /// <summary>
        /// 接続待ちを取り消すメソッド
        /// </summary>
        public void StopWaitConnection()
        {
            //自分のサーバへ接続し、待ち受けを終わらせます。
            try
            {
                // Connecting to this machine's own listener ends the blocking accept in
                // ServerListen, which ends the wait.
                var client = new TcpClient(Dns.GetHostName(), 4081);

                NetworkStream stream = client.GetStream();
                clientReader = new StreamReader(stream, Encoding.ASCII);
                clientWriter = new StreamWriter(stream, Encoding.ASCII);
                clientWriter.NewLine = "\n";

                Thread clientThread = new Thread(ClientListen);
                clientThread.Start();
                // After the reader thread starts, this marker command is sent over the
                // self-connection.
                SendToNetwork("WaitingIsCanceledBySelf");
            }
            catch (Exception e)
            {
                // This runs on the calling thread, so the error goes straight to
                // ReceiveFromNetwork without Invoke.
                ReceiveFromNetwork(e.Message);
            }
        }

        /// <summary>
        /// WaitConnectForm　(通信対局で最初に出てくるフォーム)を閉じるメソッド
        /// </summary>
        void CloseWaitForm()
        {
            // The field is cleared so later code can tell that no wait form is open.
            waitForm.Close();
            waitForm = null;
        }

        /// <summary>
        /// 指定したサーバへ接続し、サーバに接続した後にリーダー・ライターを作ってデータ送受信する
        /// </summary>
        /// <param name="hostName">ホストのドメイン名</param>
        /// <param name="loginName">ネットワーク対局に使われる名前</param>
        /// <param name="password">ネットワーク対局に使われるパスワード</param>
        void ConnectToServer(string hostName, string loginName, string password)
        {
            //もう一回接続するかもしれないので一回閉じてから、サーバへ接続を試みます。
            CloseTCPIfOpen();
            try
            {
                // The TcpClient constructor connects at once and throws if the host cannot be
                // reached.
                TcpClient client = new TcpClient(hostName, 4081);
                // Status is set only after the connection succeeds, so the catch below can tell a
                // failed connect from a later failure.
                networkInfo.Status = NetworkStatus.ConnectSuccess;
                NetworkStream stream = client.GetStream();
                clientReader = new StreamReader(stream, Encoding.ASCII);
                clientWriter = new StreamWriter(stream, Encoding.ASCII);
                clientWriter.NewLine = "\n";
                //スレッドでリーダーからデータを受け取る処理を見つけるようにします。
                Thread clientThread = new Thread(ClientListen);
                clientThread.Start();
                // For Floodgate, " x1" goes at the end of the LOGIN line, after the password.
                if (!matchInfo.IsFloodgate)
                {
                    SendToNetwork("LOGIN " + loginName + " " + password);
                }
                else
                {
                    SendToNetwork("LOGIN " + loginName + " " + password + " x1");
                }//フラグードへの接続の場合は、ログインの命令とログインの名前とパスワードの間ではなく最後に”x1”を加えます。
            }
            catch (Exception e)
            {
                ReceiveFromNetwork(e.Message);
                // The error dialog and board reset happen only when the connection was never made.
                if (networkInfo.Status == default(NetworkStatus))
                {
                    if (matchInfo.MatchType == Shogidokoro.MatchType.EngineToNetwork)
                    {
                        SendToEngine(0, "quit");
                    }
                    SetBoardMode(BoardMode.Normal);
                    MessageBox.Show(e.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        /// <summary>
        /// 通信を終始させるまでライターやリーダーを作り、通信を続けます。
        /// </summary>
        void ClientListen()
        {
            try
            {
                while (true)
                {
                    // The loop also stops if clientReader has been set to null, not only at end of
                    // stream.
                    if (clientReader == null || clientReader.EndOfStream)
                    {
                        break;
                    }
                    ProcessMessage(clientReader);
                }
            }
            catch (Exception e)
            {
                /*メインフォームが閉じたばっかりの時にReceiveFromNetworkを使いたくないので、フォームが閉じないか確認する*/
                if (!mainFormClosed)
                {
                    // The form may be closing, so the error is passed to the UI thread only if
                    // mainFormClosed is still false.
                    this.Invoke(new ReceiveFromNetworkDelegate(ReceiveFromNetwork), e.Message);
                }
            }
        }

        /// <summary>
        /// ネットからデータを受け取る処理
        /// </summary>
        /// <param name="reader">ネットから受け取るテキストのデータのストリームを付けるリーダー</param>
        void ProcessMessage(StreamReader reader)
        {
            // One line is read per call, without its newline.
            string messageFromNetwork = reader.ReadLine();

            // Invoke waits until the UI thread has handled the line, so messages are processed one
            // at a time and in order.
            this.Invoke(new ReceiveFromNetworkDelegate(ReceiveFromNetwork), messageFromNetwork);
        }
    }
}
