/*
 * Holds the branch-making flag, which starts as true.
 */
namespace Shogidokoro
{
    public class MakeGamePref
    {
        public bool MakeBranch { get; set; }

        public MakeGamePref()
        {
            MakeBranch = true;
        }
    }
}
