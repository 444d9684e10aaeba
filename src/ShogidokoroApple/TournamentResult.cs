/*
 * Holds one engine's points and games and orders these tallies for standings: engines with games
 * before those without, then more points first, then fewer games, then the engine's own ordering.
 */
using System;

namespace ShogidokoroApple
{

public class TournamentResult : IComparable<TournamentResult>
{

    public int Points {
        get; set;
    }

    public int Games {
        get; set;
    }

    public Engine Engine {
        get; set;
    }

    public TournamentResult(Engine eng)
    {
        Points = 0;
        Games = 0;
        Engine = eng;
    }

    public int CompareTo(TournamentResult result)
    {
        // 対局数が0のものは下位にする
        int c = 0;
        // For example, 0 games against 3 gives -1 from CompareTo, negated to 1, so the engine
        // without games sorts after.
        if (Games == 0 || result.Games == 0) {
            c = Games.CompareTo(result.Games);
            if (c != 0) {
                return -c;
            }
        }

        c = Points.CompareTo(result.Points);
        if (c != 0) {
            return -c;
        }

        c = Games.CompareTo(result.Games);
        if (c != 0) {
            return c;
        }

        return Engine.CompareTo(result.Engine);
    }
}

}
