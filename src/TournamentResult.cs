/*
 * Holds one engine's accumulated points and games for the standings table, and orders rows so that
 * sorting puts the table in rank order.
 */
using System;

namespace Shogidokoro
{
    // TounamentResult

    public class TournamentResult : IComparable<TournamentResult>
    {
        // Properties

        public int Points { get; set; }
        public int Games { get; set; }
        public Engine Engine { get; set; }

        // Constructor

        public TournamentResult(Engine eng)
        {
            Points = 0;
            Games = 0;
            Engine = eng;
        }

        // Implementation of IComparable<TournamentResult>

        public int CompareTo(TournamentResult result)
        {
            int value = 0;
            // If either engine has no games, the one with more games sorts first, so engines yet
            // to play go to the bottom. When both have zero, the remaining rules decide.
            if (Games == 0 || result.Games == 0)
            {
                value = Games.CompareTo(result.Games);
                if (value != 0)
                {
                    return -value;
                }
            }

            // Otherwise more points sort first. With equal points, fewer games sort first; for
            // example 4 points in 3 games ranks above 4 points in 4 games. The engines' own
            // ordering breaks any remaining tie.
            value = Points.CompareTo(result.Points);
            if (value != 0)
            {
                return -value;
            }

            value = Games.CompareTo(result.Games);
            if (value != 0)
            {
                return value;
            }

            return Engine.CompareTo(result.Engine);
        }
    }
}
