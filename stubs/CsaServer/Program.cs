// Stand-in for a CSA shogi game server (the kind Shogidokoro's server match, floodgate and denou settings log in to).
// No such server can be had here, so this plain one listens on 127.0.0.1 (port 4081 unless given), pairs every two
// clients that log in ("LOGIN name password", floodgate's " x1" accepted), sends each the Game_Summary with the
// time settings, starts the game when both AGREE, relays moves with the time each took, and ends the game on
// resignation (%TORYO), entering-king declaration (%KACHI), time-up or an illegal move (a move whose piece the
// mover does not have there or in hand), answering LOGOUT with LOGOUT:completed.
// usage: mono CsaServer.exe [port] [total seconds] [byoyomi seconds]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CsaServer
{
    /// <summary>
    /// Runs a loopback CSA game server in which each connection gets its own thread, and every
    /// received line is handled under one shared lock, as is a watcher that ends, every half
    /// second, games whose side to move has run past its time plus byoyomi plus one second. Two
    /// successive logins are paired with sente first, and both get the summary. Play starts once
    /// both agree, and each move is checked against the board, relayed with its seconds, and then
    /// passes the turn.
    /// </summary>
    class Client
    {
        public TcpClient Tcp;
        public StreamWriter Writer;
        public string Name = "";
        public Game Game;
        public char Side;        // '+' or '-'
        public bool Agreed;

        public void Send(string line)
        {
            lock (this) { try { Writer.Write(line + "\n"); Writer.Flush(); } catch (IOException) { } }
            Console.WriteLine("> " + Name + ": " + line);
        }
    }

    class Game
    {
        static int count;
        public string Id = DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Interlocked.Increment(ref count);
        public Client[] Players = new Client[2];   // 0: sente, 1: gote
        public char Turn = '+';
        public bool Started, Ended;
        public int[] Left = new int[2];
        public DateTime MoveStart;
        // 盤: [筋1-9, 段1-9] の駒 ("+FU" など、空は null) と持ち駒
        public string[,] Board = new string[10, 10];
        public List<string>[] Hands = { new List<string>(), new List<string>() };

        public Game()
        {
            string[] back = { "KY", "KE", "GI", "KI", "OU", "KI", "GI", "KE", "KY" };
            for (int x = 1; x <= 9; x++)
            {
                Board[x, 1] = "-" + back[x - 1]; Board[x, 3] = "-FU";
                Board[x, 7] = "+FU"; Board[x, 9] = "+" + back[x - 1];
            }
            Board[8, 2] = "-HI"; Board[2, 2] = "-KA"; Board[8, 8] = "+KA"; Board[2, 8] = "+HI";
        }
    }

    static class Program
    {
        static readonly object Lock = new object();
        static Client waiting;
        static readonly List<Game> Games = new List<Game>();
        static int totalTime = 600, byoyomi = 10;
        static readonly Dictionary<string, string> Promoted = new Dictionary<string, string> {
            { "FU", "TO" }, { "KY", "NY" }, { "KE", "NK" }, { "GI", "NG" }, { "KA", "UM" }, { "HI", "RY" } };

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4081;
            if (args.Length > 1) totalTime = int.Parse(args[1]);
            if (args.Length > 2) byoyomi = int.Parse(args[2]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("CSA server on 127.0.0.1:" + port + " (" + totalTime + "s + byoyomi " + byoyomi + "s)");
            new Thread(WatchClocks) { IsBackground = true }.Start();
            while (true)
            {
                var tcp = listener.AcceptTcpClient();
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient tcp)
        {
            var stream = tcp.GetStream();
            var client = new Client { Tcp = tcp, Writer = new StreamWriter(stream, new UTF8Encoding(false)) };
            var reader = new StreamReader(stream, Encoding.UTF8);
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine("< " + client.Name + ": " + line);
                    lock (Lock)
                    {
                        if (!Handle(client, line.TrimEnd('\r'))) break;
                    }
                }
            }
            catch (IOException) { }
            lock (Lock)
            {
                if (waiting == client) waiting = null;
                if (client.Game != null && client.Game.Started && !client.Game.Ended)
                {
                    End(client.Game, client.Side == '+' ? 1 : 0, "#ABNORMAL");
                }
            }
            tcp.Close();
        }

        // false を返すと接続を閉じる
        static bool Handle(Client c, string line)
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (line.StartsWith("LOGIN ") && w.Length >= 3)
            {
                c.Name = w[1];
                c.Send("LOGIN:" + c.Name + " OK");
                if (waiting == null)
                {
                    waiting = c;
                }
                else
                {
                    var g = new Game { Players = { [0] = waiting, [1] = c } };
                    waiting = null;
                    Games.Add(g);
                    g.Left[0] = g.Left[1] = totalTime;
                    for (int i = 0; i < 2; i++)
                    {
                        g.Players[i].Game = g;
                        g.Players[i].Side = i == 0 ? '+' : '-';
                        SendSummary(g, g.Players[i]);
                    }
                }
            }
            else if (line == "LOGOUT")
            {
                c.Send("LOGOUT:completed");
                return false;
            }
            else if (c.Game == null || c.Game.Ended)
            {
                // 対局がなければ何もしない (keep-alive の空行など)
            }
            else if (line.StartsWith("AGREE") && !c.Game.Started)
            {
                c.Agreed = true;
                if (c.Game.Players[0].Agreed && c.Game.Players[1].Agreed)
                {
                    c.Game.Started = true;
                    c.Game.MoveStart = DateTime.Now;
                    foreach (var p in c.Game.Players) p.Send("START:" + c.Game.Id);
                }
            }
            else if (line.StartsWith("REJECT") && !c.Game.Started)
            {
                c.Game.Ended = true;
                foreach (var p in c.Game.Players) p.Send("REJECT:" + c.Game.Id + " by " + c.Name);
            }
            else if (!c.Game.Started || c.Game.Turn != c.Side)
            {
                // 手番でない
            }
            else if (line.StartsWith("%TORYO"))
            {
                Relay(c, "%TORYO");
                End(c.Game, c.Side == '+' ? 1 : 0, "#RESIGN");
            }
            else if (line.StartsWith("%KACHI"))
            {
                // The declarer always wins here, with no check of the entering-king conditions; a
                // CSA server checks them and, when they are not met, ends the game as an illegal
                // move lost by the declarer.
                Relay(c, "%KACHI");
                End(c.Game, c.Side == '+' ? 0 : 1, "#JISHOGI");
            }
            else if ((line.StartsWith("+") || line.StartsWith("-")) && line.Length >= 7)
            {
                string move = line.Substring(0, 7);
                if (!Apply(c.Game, move))
                {
                    End(c.Game, c.Side == '+' ? 1 : 0, "#ILLEGAL_MOVE");
                }
                else if (Relay(c, move))
                {
                    c.Game.Turn = c.Side == '+' ? '-' : '+';
                }
            }
            return true;
        }

        static void SendSummary(Game g, Client c)
        {
            var s = new StringBuilder();
            s.Append("BEGIN Game_Summary\nProtocol_Version:1.1\nProtocol_Mode:Server\nFormat:Shogi 1.0\nDeclaration:Jishogi 1.1\n");
            s.Append("Game_ID:" + g.Id + "\nName+:" + g.Players[0].Name + "\nName-:" + g.Players[1].Name + "\n");
            s.Append("Your_Turn:" + c.Side + "\nRematch_On_Draw:NO\nTo_Move:+\n");
            s.Append("BEGIN Time\nTime_Unit:1sec\nTotal_Time:" + totalTime + "\nByoyomi:" + byoyomi + "\nLeast_Time_Per_Move:1\nEND Time\n");
            s.Append("BEGIN Position\nPI\n+\nEND Position\nEND Game_Summary");
            foreach (string l in s.ToString().Split('\n')) c.Send(l);
        }

        // 消費時間を引いて指し手を両者に送る。時間切れなら終局させて false
        static bool Relay(Client c, string move)
        {
            var g = c.Game;
            int i = c.Side == '+' ? 0 : 1;
            int sec = Math.Max(1, (int)(DateTime.Now - g.MoveStart).TotalSeconds);
            g.MoveStart = DateTime.Now;
            if (sec > g.Left[i] + byoyomi)
            {
                End(g, 1 - i, "#TIME_UP");
                return false;
            }
            g.Left[i] = Math.Max(0, g.Left[i] - sec);
            foreach (var p in g.Players) p.Send(move + ",T" + sec);
            return true;
        }

        // 駒の有無だけを確かめて指し手を盤に反映する
        static bool Apply(Game g, string m)
        {
            char side = m[0];
            int i = side == '+' ? 0 : 1;
            if (!char.IsDigit(m[1]) || !char.IsDigit(m[2]) || !char.IsDigit(m[3]) || !char.IsDigit(m[4])) return false;
            int fx = m[1] - '0', fy = m[2] - '0', tx = m[3] - '0', ty = m[4] - '0';
            string piece = m.Substring(5, 2);
            if (tx < 1 || ty < 1) return false;
            string target = g.Board[tx, ty];
            if (target != null && target[0] == side) return false;
            if (fx == 0 && fy == 0)
            {
                if (target != null || !g.Hands[i].Remove(piece)) return false;
            }
            else
            {
                string from = g.Board[fx, fy];
                if (from == null || from[0] != side) return false;
                string kind = from.Substring(1);
                // A move is accepted whenever the named piece or its promoted form stands on the
                // from square, with no check of how it moves or where it may promote; a CSA server
                // rejects such moves as illegal.
                if (kind != piece && !(Promoted.TryGetValue(kind, out string p) && p == piece)) return false;
                g.Board[fx, fy] = null;
            }
            if (target != null)
            {
                string kind = target.Substring(1);
                foreach (var kv in Promoted) if (kv.Value == kind) kind = kv.Key;
                g.Hands[i].Add(kind);
            }
            g.Board[tx, ty] = side + piece;
            return true;
        }

        static void End(Game g, int winner, string reason)
        {
            if (g.Ended) return;
            g.Ended = true;
            for (int i = 0; i < 2; i++)
            {
                g.Players[i].Send(reason);
                g.Players[i].Send(i == winner ? "#WIN" : "#LOSE");
                g.Players[i].Game = null;
                g.Players[i].Agreed = false;
            }
        }

        static void WatchClocks()
        {
            while (true)
            {
                Thread.Sleep(500);
                lock (Lock)
                {
                    Games.RemoveAll(g => g.Ended);
                    foreach (var g in Games.ToArray())
                    {
                        int i = g.Turn == '+' ? 0 : 1;
                        if (g.Started && (DateTime.Now - g.MoveStart).TotalSeconds > g.Left[i] + byoyomi + 1)
                        {
                            End(g, 1 - i, "#TIME_UP");
                        }
                    }
                }
            }
        }
    }
}
