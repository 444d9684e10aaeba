using System;

namespace Shogidokoro {
    /// <summary>
    /// 対局の情報を保持するクラス
    /// </summary>
    public class MatchInfo {
        /// <summary>
        /// 対局種類
        /// </summary>
        public MatchType MatchType { get; set; }

        /// <summary>
        /// 先手の対局者
        /// </summary>
        public PlayerType SentePlayerType { get; set; }

        /// <summary>
        /// 後手の対局者
        /// </summary>
        public PlayerType GotePlayerType { get; set; }

        /// <summary>
        /// 対局する人間
        /// </summary>
        public HumanEngine[] HumanEngines { get; set; }

        /// <summary>
        /// 対局開始毎に初期局面から始めるかどうか
        /// </summary>
        public bool ResetPosition { get; set; }

        /// <summary>
        /// 終局の理由
        /// </summary>
        public EndReason EndReason { get; set; }

        /// <summary>
        /// 終局したかどうか
        /// </summary>
        public bool IsGameEnded { get; set; }

        /// <summary>
        /// 終局した状態
        /// </summary>
        public EndStatus EndStatus { get; set; }

        /// <summary>
        /// 終局した時に表示するメッセージ
        /// </summary>
        public string ResultMessage { get; set; }

        /// <summary>
        /// 大会モードかどうか
        /// </summary>
        public bool IsTournament { get; set; }

        /// <summary>
        /// P2Pモードかどうか
        /// </summary>
        public bool IsP2P { get; set; }

        /// <summary>
        /// P2PServerモードかどうか
        /// </summary>
        public bool IsP2PServer { get; set; }

        /// <summary>
        /// P2PのServerが先手かどうか
        /// </summary>
        public bool IsP2PFirstSente { get; set; }

        /// <summary>
        /// Floodgateモードかどうか
        /// </summary>
        public bool IsFloodgate { get; set; }

        /// <summary>
        /// Denouモードかどうか
        /// </summary>
        public bool IsDenou { get; set; }

        /// <summary>
        /// Floodgateの対局開始時に送るコマンド
        /// </summary>
        public string FloodgateGameCommand { get; set; }

        /// <summary>
        /// ネットワークのクライアント名
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>
        /// 持ち時間 (先手の持ち時間を返し、設定すると両者に同じ時間を設定する)
        /// </summary>
        public int AvailableTime {
            // Returns only the sente value. Once the per-side values differ, it no longer reflects
            // gote.
            get { return SenteAvailableTime; }
            // Writes both sides, so any per-side values must be set after this.
            set { SenteAvailableTime = value; GoteAvailableTime = value; }
        }

        /// <summary>
        /// 秒読み時間 (先手の秒読み時間を返し、設定すると両者に同じ時間を設定する)
        /// </summary>
        public int ByoyomiTime {
            get { return SenteByoyomiTime; }
            set { SenteByoyomiTime = value; GoteByoyomiTime = value; }
        }

        /// <summary>
        /// フィッシャールールの時間 (先手の増加時間を返し、設定すると両者に同じ時間を設定する)
        /// </summary>
        public int IncrementTime {
            get { return SenteIncrementTime; }
            set { SenteIncrementTime = value; GoteIncrementTime = value; }
        }

        /// <summary>
        /// 先手の持ち時間
        /// </summary>
        public int SenteAvailableTime { get; set; }

        /// <summary>
        /// 後手の持ち時間
        /// </summary>
        public int GoteAvailableTime { get; set; }

        /// <summary>
        /// 先手の秒読み時間
        /// </summary>
        public int SenteByoyomiTime { get; set; }

        /// <summary>
        /// 後手の秒読み時間
        /// </summary>
        public int GoteByoyomiTime { get; set; }

        /// <summary>
        /// 先手の増加時間
        /// </summary>
        public int SenteIncrementTime { get; set; }

        /// <summary>
        /// 後手の増加時間
        /// </summary>
        public int GoteIncrementTime { get; set; }

        /// <summary>
        /// 加算時間の種類
        /// </summary>
        public AddTimeType AddTimeType { get; set; }

        /// <summary>
        /// 1手の最小消費時間
        /// </summary>
        public int LeastTimePerMove { get; set; }

        /// <summary>
        /// 消費時間を秒単位で切り上げるかどうか
        /// </summary>
        public bool RoundUpTime { get; set; }

        /// <summary>
        /// 対局開始の時間
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 駒落ち
        /// </summary>
        public Teaiwari Teaiwari { get; set; }

        /// <summary>
        /// 対局数
        /// </summary>
        public int SeriesGames { get; set; }

        /// <summary>
        /// 現在の対局数
        /// 1≦CurrGameIndex≦SeriesGames
        /// </summary>
        public int CurrGameIndex { get; set; }

        /// <summary>
        /// 対局をするごとに先後を入れ替えるかどうか
        /// </summary>
        public bool AlternateTurn { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MatchInfo() {
            // Index 0 is sente and index 1 is gote, as MatchPref.SetToMatchInfo fills them.
            HumanEngines = new HumanEngine[2];
            ResetPosition = true;

            Teaiwari = Teaiwari.Hirate;

            // These setters also reset all six per-side time fields.
            AvailableTime = 0;
            ByoyomiTime = 0;
            IncrementTime = 0;
            AddTimeType = AddTimeType.None;
            // MatchForm.Adopt raises this to 1.
            LeastTimePerMove = 0;
            RoundUpTime = false;

            // Defaults to a single game unless a series setting overrides it. CurrGameIndex starts
            // at the first game.
            SeriesGames = 1;
            CurrGameIndex = 1;
            AlternateTurn = true;

            IsTournament = false;
            IsP2P = false;
            IsP2PServer = false;
            IsP2PFirstSente = false;
            IsFloodgate = false;
            IsDenou = false;
            FloodgateGameCommand = "";
            ClientName = "";
            // A form's Adopt overwrites this when the match is confirmed.
            StartTime = DateTime.Now;

            IsGameEnded = false;
            ResultMessage = "";
        }
        #endregion
    }
}
