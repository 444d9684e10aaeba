/*
 * Runs the TCP side of a network match on port 4081, either by waiting for one incoming connection
 * behind a sheet or by connecting out to a server and logging in. Both paths create the shared
 * ASCII clientReader and clientWriter on the socket stream and start a background thread that
 * loops over ProcessMessage. ProcessMessage reads one line and hands its handling to the main
 * queue. SendToNetwork writes commands, logging them with part of LOGIN masked, and on a write
 * failure tears the connection down. A closed stream ends any running match as interrupted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using ShogidokoroMac.Properties;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;

namespace ShogidokoroMac.Base.lproj
{
    public partial class MainViewController : NSViewController, INSSplitViewDelegate
    {
        #region Network Server
        public void SendToNetwork(string command)
        {
            if (!IsNetworkValid())
                return;
            // For "LOGIN alice secret x1", suffix is " x1" and body is "LOGIN alice secret". start
            // is 5 and end is 11, so the variable named password holds "alice". The logged line is
            // "LOGIN alice ******" followed by " x1", with one star for each character after the
            // last space.
            if (command.StartsWith("LOGIN ")) {
                var suffix = command.EndsWith(" x1") ? " x1" : "";
                var body = command.Substring(0, command.Length - suffix.Length);
                var password = "";
                var start = body.IndexOf(" ");
                var end = body.LastIndexOf(" ");
                if (start == end) {
                    if (body.Length > start + 1)
                        password = body.Substring(start + 1);
                } else {
                    password = body.Substring(start + 1, end - (start + 1));
                }
                var log = "LOGIN " + password;
                if (!password.Equals(""))
                    log += " ";
                var length = body.Length - (end + 1);
                for (var i = 0; i < length; i++)
                    log += "*";
                debugViewController.AppendLogText(">T:" + log + suffix);
            } else {
                debugViewController.AppendLogText(">T:" + command);
            }
            // On a failed write, the connection and keep-alive timer are dropped and an engine
            // opponent is told to quit. A Floodgate match with re-login enabled then schedules
            // reLoginTimer with the logout button disabled. Any other match returns to normal mode
            // with an error alert.
            try {
                clientWriter.WriteLine(command);
                clientWriter.Flush();
            } catch (Exception exception) {
                CloseTCPIfOpen();
                if (TimerUtil.IsValid(keepAliveTimer))
                    TimerUtil.Stop(ref keepAliveTimer);
                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    SendQuitToEngine();
                SetSeriesLabel(true);
                if (matchInfo.IsFloodgate && serverMatchFloodgatePref.FloodgateReLogin) {
                    toolLogoutButton.Enabled = false;
                    TimerUtil.Start(ref reLoginTimer, false, 10, reLoginTimer_Tick);
                } else {
                    SetBoardMode(BoardMode.Normal);
                    AlertUtil.ShowStop(ShogidokoroMac.Properties.Resources.Error, exception.Message);
                }
            }
        }

        /// <summary>
        /// The waiting sheet goes up before listening starts. Its close callback,
        /// WaitingSheetClosed, handles a cancel while the listener thread is still blocked.
        /// </summary>
        private void StartServerThread()
        {
            var windowController = StoryboardUtil.GetWindowController("WaitConnect");
            var window = windowController.Window;
            waitViewController = window.ContentViewController as WaitConnectViewController;
            waitViewController.Init(matchInfo.SeriesGames);
            NSApplication.SharedApplication.BeginSheet(window, View.Window, WaitingSheetClosed);
            try {
                var port = 4081;
                tcpListener = new TcpListener(IPAddress.Any, port);
                tcpListener.Start();
                var thread = new Thread(ServerListen);
                thread.Start();
            } catch (Exception) {
            }
        }

        private void ServerListen()
        {
            try {
                // This blocks on the background thread until a single client arrives. The listener
                // is stopped straight after, so only one connection is ever accepted.
                var client = tcpListener.AcceptTcpClient();
                // The sheet is a UI object, so closing it is dispatched to the main queue rather
                // than done on this thread.
                DispatchQueue.MainQueue.DispatchAsync(CloseWaitingSheet);
                var stream = client.GetStream();
                clientReader = new StreamReader(stream, Encoding.ASCII);
                clientWriter = new StreamWriter(stream, Encoding.ASCII);
                tcpListener.Stop();
                tcpListener = null;
                // The loop has no exit condition. It ends only when ProcessMessage throws, for
                // example after the stream is closed.
                while (true) {
                    ProcessMessage(clientReader);
                }
            } catch (Exception) {
            }
        }

        private void CloseWaitingSheet()
        {
            waitViewController.CloseSheet(this);
            waitViewController = null;
        }

        private void WaitingSheetClosed()
        {
            // A cancel before any connection undoes the match setup: the engine is told to quit,
            // the socket is closed and the board returns to normal mode.
            if (waitViewController.Canceled()) {
                if (matchInfo.MatchType == MatchType.EngineToNetwork)
                    SendQuitToEngine();
                CloseTCPIfOpen();
                SetBoardMode(BoardMode.Normal);
            }
        }

        private void ConnectToServer(string hostName, string loginName, string password)
        {
            // Any earlier connection is closed first, so the shared reader and writer belong to
            // this connection only.
            CloseTCPIfOpen();
            TcpClient client;
            try {
                var port = 4081;
                client = new TcpClient(hostName, port);
                networkInfo.Status = NetworkStatus.ConnectSuccess;
                var stream = client.GetStream();
                clientReader = new StreamReader(stream, Encoding.ASCII);
                clientWriter = new StreamWriter(stream, Encoding.ASCII);
                // The listener thread starts before LOGIN is sent, so the server's reply is read
                // as soon as it arrives. Floodgate logins carry the extra " x1" token.
                var thread = new Thread(ClientListen);
                thread.Start();
                if (!matchInfo.IsFloodgate)
                    SendToNetwork("LOGIN " + loginName + " " + password);
                else
                    SendToNetwork("LOGIN " + loginName + " " + password + " x1");
            } catch (Exception exception) {
                // The exception text is passed on as if it were a received message. The alert and
                // reset happen only if networkInfo.Status is still None.
                ReceiveFromNetwork(exception.Message);
                if (networkInfo.Status == NetworkStatus.None) {
                    if (matchInfo.MatchType == MatchType.EngineToNetwork)
                        SendQuitToEngine();
                    SetBoardMode(BoardMode.Normal);
                    AlertUtil.ShowStop(ShogidokoroMac.Properties.Resources.Error, exception.Message);
                }
            }
        }

        private void ClientListen()
        {
            try {
                while (true) {
                    // clientReader is checked before each read, so setting it to null ends the
                    // loop.
                    if (clientReader == null)
                        break;
                    ProcessMessage(clientReader);
                }
            } catch (Exception) {
            }
        }

        private void ProcessMessage(StreamReader reader)
        {
            // ReadLine blocks here on the background thread and returns null when the stream ends.
            // The line is captured and handled on the main queue.
            var message = reader.ReadLine();
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                if (message != null) {
                    ReceiveFromNetwork(message);
                } else {
                    // A null read while the board is already in normal mode needs no cleanup.
                    if (boardMode == BoardMode.Normal)
                        return;
                    CloseTCPIfOpen();
                    if (boardMode == BoardMode.Match) {
                        if (matchInfo.MatchType == MatchType.EngineToNetwork) {
                            SendQuitToEngine();
                            TimerUtil.Start(ref quitTimer, false, 1,  quitTimer_Tick);
                        }
                        // A running seriesTimer means the previous game had already finished, so
                        // only the timer is stopped. Otherwise the current game is recorded as
                        // interrupted: end info, a CHUDAN null move, an automatic save and a game
                        // result.
                        if (TimerUtil.IsValid(seriesTimer)) {
                            TimerUtil.Stop(ref seriesTimer);
                        } else {
                            SetGameEndInfo(EndReason.Interrupt);
                            AddNullMove(NullMoveType.CHUDAN);
                            SaveKifuIfAuto();
                            AddGameResult();
                        }
                    }
                    SetSeriesLabel(true);
                    SetBoardMode(BoardMode.Normal);
                    AlertUtil.ShowStop(ShogidokoroMac.Properties.Resources.Stop, ShogidokoroMac.Properties.Resources.ConnectionLost);
                }
            });
        }
        #endregion
    }
}
