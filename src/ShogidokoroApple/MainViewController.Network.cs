/*
 * Runs the TCP link of a network match on port 4081, either as a server that waits on a background
 * thread for one client while a waiting sheet is shown, or as a client that connects and logs in.
 * Both sides share clientReader and clientWriter. A listener thread reads lines through
 * ProcessMessage, which posts each line, or the end of the stream, to the main queue, so match and
 * UI changes happen on the main thread. SendToNetwork writes one line and logs it with the
 * password masked; if the write fails, it drops the connection and either schedules a Floodgate
 * re-login or resets the board with an error alert.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using AppKit;
using Foundation;
using CoreFoundation;
using ShogidokoroApple.Properties;

namespace ShogidokoroApple
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        public void SendToNetwork(string command)
        {
            // When IsNetworkValid reports false, the command is neither logged nor written.
            if (!IsNetworkValid())
            {
                return;
            }

            if (command.StartsWith("LOGIN "))
            {
                // パスワードを隠す
                string suffix = command.EndsWith(" x1") ? " x1" : "";
                // The trailing " x1" is cut off before masking so that the flag is not counted as
                // part of the password, and it is added back to the logged text.
                string loginCommand = command.Substring(0, command.Length - suffix.Length);
                string password = "";

                // For "LOGIN alice secret", pos1 is 5 and pos2 is 11, so the middle token "alice"
                // is kept and the log shows "LOGIN alice ******".
                int pos1 = loginCommand.IndexOf(" ");
                int pos2 = loginCommand.LastIndexOf(" ");
                if (pos1 == pos2)
                {
                    if (loginCommand.Length > pos1 + 1)
                    {
                        password = loginCommand.Substring(pos1 + 1);
                    }
                }
                else
                {
                    password = loginCommand.Substring(pos1 + 1, pos2 - (pos1 + 1));
                }

                string men = "LOGIN " + password;
                if (!password.Equals(""))
                {
                    men += " ";
                }
                // The number of asterisks equals the length of the text after the last space.
                int men_len = loginCommand.Length - (pos2 + 1);
                for (int i = 0; i < men_len; i++)
                {
                    men += "*";
                }

                debugViewController.AppendLogText(">T:" + men + suffix);
            }
            else
            {
                debugViewController.AppendLogText(">T:" + command);
            }

            try
            {
                clientWriter.WriteLine(command);
                // Flush sends each command at once instead of leaving it in the writer's buffer.
                clientWriter.Flush();
            }
            catch (Exception ex)
            {
                // 切断
                CloseTCPIfOpen();

                if (TimerUtil.IsValid(keepAliveTimer))
                {
                    TimerUtil.Stop(ref keepAliveTimer);
                }

                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                {
                    SendQuitToEngine(0);
                }

                SetSeriesLabel(true);

                // A Floodgate match with re-login enabled starts reLoginTimer instead of showing
                // an error, and logout is disabled until then.
                if (matchInfo.IsFloodgate && serverMatchFloodgatePref.FloodgateReLogin)
                {
                    toolLogoutButton.Enabled = false;
                    TimerUtil.Start(ref reLoginTimer, false, 10, reLoginTimer_Tick);
                }
                else
                {
                    SetBoardMode(BoardMode.Normal);
                    AlertUtil.ShowStop(Resources.Error, ex.Message);
                }
            }
        }

        private void StartServerThread()
        {
            var windowController = StoryboardUtil.GetWindowController("WaitConnect");
            NSWindow sheet = windowController.Window;
            waitViewController = sheet.ContentViewController as WaitConnectViewController;
            waitViewController.Init(matchInfo.SeriesGames);

            // The sheet is shown before listening starts, and WaitingSheetClosed runs when it
            // closes.
            NSApplication.SharedApplication.BeginSheet(sheet, View.Window, WaitingSheetClosed);

            try
            {
                // The listener accepts on every local interface, and any failure while starting it
                // is ignored.
                tcpListener = new TcpListener(System.Net.IPAddress.Any, 4081);
                tcpListener.Start();

                var thread = new Thread(ServerListen);
                thread.Start();
            }
            catch (Exception)
            {
            }
        }

        private void ServerListen()
        {
            try
            {
                // This blocks until one client connects; the listener is then stopped, so no
                // second client is accepted.
                TcpClient tcpClient = tcpListener.AcceptTcpClient();

                // Closing the sheet touches the UI, so it is posted to the main queue.
                DispatchQueue.MainQueue.DispatchAsync(CloseWaitingSheet);

                Stream clientStream = tcpClient.GetStream();
                clientReader = new StreamReader(clientStream, System.Text.Encoding.ASCII);
                clientWriter = new StreamWriter(clientStream, System.Text.Encoding.ASCII);

                tcpListener.Stop();
                tcpListener = null;

                StreamReader reader = clientReader;
                while (!reader.EndOfStream)
                {
                    ProcessMessage(reader);
                }
                // After EndOfStream, this extra call reads null, which ProcessMessage treats as a
                // lost connection.
                ProcessMessage(reader);
            }
            catch (Exception)
            {
                // 接続受付エラー
            }
        }

        private void CloseWaitingSheet()
        {
            waitViewController.CloseSheet(this);
            // The reference is cleared once the sheet has been told to close.
            waitViewController = null;
        }

        private void WaitingSheetClosed()
        {
            // Only a user cancel stops the engine, closes the socket and returns to normal mode.
            if (waitViewController.Canceled())
            {
                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                {
                    SendQuitToEngine(0);
                }
                CloseTCPIfOpen();
                SetBoardMode(BoardMode.Normal);
            }
        }

        private void ConnectToServer(string hostName, string loginName, string password)
        {
            CloseTCPIfOpen();

            try
            {
                TcpClient tcpClient = new TcpClient(hostName, 4081);
                // The status changes only after the connect succeeds, so Init in the catch means
                // the connection itself failed.
                networkInfo.Status = NetworkStatus.ConnectSuccess;
                Stream clientStream = tcpClient.GetStream();
                clientReader = new StreamReader(clientStream, System.Text.Encoding.ASCII);
                clientWriter = new StreamWriter(clientStream, System.Text.Encoding.ASCII);

                // The reader thread starts before LOGIN is sent so that the server's reply is
                // read.
                var thread = new Thread(ClientListen);
                thread.Start();

                // ログイン
                if (!matchInfo.IsFloodgate)
                {
                    SendToNetwork("LOGIN " + loginName + " " + password);
                }
                else
                {
                    // Floodgate logins carry the extra " x1" token.
                    SendToNetwork("LOGIN " + loginName + " " + password + " x1");
                }
            }
            catch (Exception ex)
            {
                // The error text is passed to ReceiveFromNetwork as if it were a received line.
                ReceiveFromNetwork(ex.Message);
                if (networkInfo.Status == NetworkStatus.Init)
                {
                    if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    {
                        SendQuitToEngine(0);
                    }

                    SetBoardMode(BoardMode.Normal);
                    AlertUtil.ShowStop(Resources.Error, ex.Message);
                }
            }
        }

        private void ClientListen()
        {
            try
            {
                // The loop also ends when clientReader becomes null.
                while (clientReader != null && !clientReader.EndOfStream)
                {
                    ProcessMessage(clientReader);
                }
                // Like the server side, the final read yields null and reports the disconnect.
                ProcessMessage(clientReader);
            }
            catch (Exception)
            {
            }
        }

        private void ProcessMessage(StreamReader reader)
        {
            // ReadLine blocks on the listener thread, and only the captured result crosses to the
            // main queue.
            string message = reader.ReadLine();
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (message != null)
                {
                    ReceiveFromNetwork(message);
                }
                else
                {
                    // すでに通信していないか?
                    if (boardMode == BoardMode.Init)
                    {
                        // In Init mode the link is already treated as closed, so a second
                        // end-of-stream is ignored.
                        return;
                    }

                    CloseTCPIfOpen();

                    if (boardMode == BoardMode.Match)
                    {
                        if (matchInfo.MatchType == MatchType.EngineToNetwork)
                        {
                            SendQuitToEngine(0);

                            // quitTimer is started right after the engine is told to quit.
                            TimerUtil.Start(ref quitTimer, false, 1, quitTimer_Tick);
                        }

                        // A running seriesTimer means the game has already ended between series
                        // games, so the timer is only stopped; otherwise the game is recorded as
                        // interrupted.
                        if (TimerUtil.IsValid(seriesTimer))
                        {
                            TimerUtil.Stop(ref seriesTimer);
                        }
                        else
                        {
                            SetGameEndInfo(EndReason.Interrupt);
                            // The CHUDAN null move marks the suspension in the record before it is
                            // auto-saved and the result is added.
                            AddNullMove(NullMoveType.CHUDAN);
                            SaveKifuIfAuto();
                            AddGameResult();
                        }
                    }
                    SetSeriesLabel(true);
                    SetBoardMode(BoardMode.Normal);
                    // The board is reset before the alert, so the user sees a normal board behind
                    // the lost-connection message.
                    AlertUtil.ShowStop(Resources.Stop, Resources.ConnectionLost);
                }
            });
        }
    }
}
