/*
 * Holds one player's setup: whether it is a human or an engine, the human's name and an Engine.
 * New instances start as a human with an empty name.
 */
namespace Shogidokoro
{
    public class HumanEngine
    {
        public PlayerType PlayerType { get; set; }
        public string HumanName { get; set; }
        public Engine Engine { get; set; }

        #region コンストラクタ
        #region public HumanEngine():デフォルトコンストラクタ
        public HumanEngine()
        {
            this.PlayerType = PlayerType.Human;
            this.HumanName = "";
            this.Engine = new Engine();
        }
        #endregion
        #endregion
    }
}
