/*
 * Pairs a player kind with a human name or an engine; the parameterless constructor makes a human
 * with an empty name and a fresh Engine, the other makes an engine player.
 */
using System;

namespace ShogidokoroMac.Base.lproj
{
    public class HumanEngine
    {
        public PlayerType PlayerType
        {
            get;
            set;
        }
        public String HumanName
        {
            get;
            set;
        }
        public Engine Engine
        {
            get;
            set;
        }

        public HumanEngine()
        {
            PlayerType = PlayerType.Human;
            HumanName = "";
            Engine = new Engine();
        }

        public HumanEngine(Engine engine)
        {
            PlayerType = PlayerType.Engine;
            HumanName = "";
            this.Engine = engine;
        }
    }
}
