/*
 * Holds match options with their defaults: draw adjudication is off with a 1000-move limit, and
 * timeout loss is off.
 */
namespace Shogidokoro
{
    public class MatchOptionPref
    {
        public bool AdjudicateDraw
        {
            get;
            set;
        }
        public int DrawMoves
        {
            get;
            set;
        }
        public bool LoseTimeout
        {
            get;
            set;
        }

        public MatchOptionPref()
        {
            AdjudicateDraw = false;
            DrawMoves = 1000;
            LoseTimeout = false;
        }
    }
}
