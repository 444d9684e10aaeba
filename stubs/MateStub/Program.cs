// Stand-in for a USI mate-search engine (one that answers "go mate" with "checkmate ...").
// Shogidokoro's problem jobs send "go mate <ms>|infinite" and expect "checkmate <moves>", "checkmate nomate"
// or "checkmate timeout". No such engine is served here, so this program passes every USI command through to
// fairy-stockfish (Debian's package, /usr/games/fairy-stockfish, or the path given as the first argument)
// and turns its answer to a timed search in TsumeMode (only checking moves for the attacker) into the
// checkmate line: the pv of a "score mate" line is the solution; no mate found in time gives "checkmate nomate".
using System;
using System.Diagnostics;
using System.Linq;

namespace MateStub
{
    static class Program
    {
        static readonly object Lock = new object();
        static bool inMate;      // a "go mate" search is running
        static string matePv;    // the pv of the last mate line seen during it

        static int Main(string[] args)
        {
            var psi = new ProcessStartInfo(args.Length > 0 ? args[0] : "/usr/games/fairy-stockfish")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            var engine = Process.Start(psi);
            engine.OutputDataReceived += (s, e) => { if (e.Data != null) FromEngine(engine, e.Data); };
            engine.BeginOutputReadLine();

            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length >= 2 && words[0] == "go" && words[1] == "mate")
                {
                    lock (Lock) { inMate = true; matePv = null; }
                    bool infinite = words.Length < 3 || words[2] == "infinite";
                    engine.StandardInput.WriteLine("setoption name TsumeMode value true");
                    engine.StandardInput.WriteLine(infinite ? "go infinite" : "go movetime " + words[2]);
                }
                else
                {
                    engine.StandardInput.WriteLine(line);
                }
                engine.StandardInput.Flush();
                if (line.Trim() == "quit")
                {
                    break;
                }
            }
            engine.WaitForExit(3000);
            return 0;
        }

        static void FromEngine(Process engine, string line)
        {
            lock (Lock)
            {
                if (!inMate)
                {
                    Send(line);
                    return;
                }
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && words[0] == "info")
                {
                    int mate = Array.IndexOf(words, "mate");
                    int pv = Array.IndexOf(words, "pv");
                    // 攻め方だけが王手をかけるので、手数が奇数の pv は詰み手順
                    if (mate > 0 && words[mate - 1] == "score" && pv > 0 && (words.Length - pv - 1) % 2 == 1)
                    {
                        bool first = matePv == null;
                        matePv = string.Join(" ", words.Skip(pv + 1));
                        if (first)
                        {
                            engine.StandardInput.WriteLine("stop");
                            engine.StandardInput.Flush();
                        }
                    }
                }
                else if (words.Length > 0 && words[0] == "bestmove")
                {
                    inMate = false;
                    engine.StandardInput.WriteLine("setoption name TsumeMode value false");
                    engine.StandardInput.Flush();
                    Send("checkmate " + (matePv ?? "nomate"));
                }
            }
        }

        static void Send(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
