/*
 * Holds the settings for a network match against a server and turns them into match information.
 * The constructor sets the defaults: empty host, login and password, with password saving, logout
 * on rejection, normal floodgate time and byoyomi all switched on. SetToMatchInfo picks the match
 * type from whether the local player is a human or an engine and, for floodgate, builds the game
 * command string.
 */
namespace Shogidokoro
{
    /// <summary>
    /// サーバ対局で使用する環境設定値を取ったデータクラス
    /// </summary>
    public class ServerMatchPref
    {
        /// <summary>
        /// こちら側の対局者
        /// </summary>
        public HumanEngine HumanEngine
        {
            get;
            set;
        }

        /// <summary>
        /// サーバのホスト名
        /// </summary>
        public string HostName
        {
            get;
            set;
        }

        /// <summary>
        /// サーバのログイン名
        /// </summary>
        public string LoginName
        {
            get;
            set;
        }

        /// <summary>
        /// サーバのパスワード
        /// </summary>
        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// パスワードを保存するか
        /// </summary>
        public bool SavePassword
        {
            get;
            set;
        }

        /// <summary>
        /// 拒否されたらログアウトするか (floodgate対局用のデータ)
        /// </summary>
        public bool FloodgateLogoutWhenRejected
        {
            get;
            set;
        }

        /// <summary>
        /// floodgate対局時に通常の持ち時間を使用するか
        /// </summary>
        public bool FloodgateUseNormalTime
        {
            get;
            set;
        }

        /// <summary>
        /// オプション設定: floodgate対局時に使用する持ち時間(秒)
        /// </summary>
        public int FloodgateAvailableTime
        {
            // Stored in seconds; the form edits it as hours and minutes.
            get;
            set;
        }

        /// <summary>
        /// オプション設定: floodgate対局時に使用する秒読みの時間(秒)
        /// </summary>
        public int FloodgateByoIncTime
        {
            get;
            set;
        }

        /// <summary>
        /// オプション設定: floodgate対局時に秒読みを使うかどうか
        /// </summary>
        public bool FloodgateUseByoyomi
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ServerMatchPref()
        {
            HumanEngine = new HumanEngine();
            HostName = "";
            LoginName = "";
            Password = "";
            SavePassword = true;
            FloodgateLogoutWhenRejected = true;
            FloodgateUseNormalTime = true;
            FloodgateAvailableTime = 0;
            FloodgateByoIncTime = 0;
            FloodgateUseByoyomi = true;
        }

        /// <summary>
        /// 対局に関する環境設定をMatchInfoに設定する
        /// </summary>
        /// <param name="matchInfo">対局情報</param>
        /// <param name="viewPref">見た目に関する設定</param>
        public void SetToMatchInfo(MatchInfo matchInfo, ViewPref viewPref)
        {
            // ネット対局時: 自分の設定を対局情報に反映する

            // 対局者の設定
            if (HumanEngine.PlayerType == PlayerType.Human)
                matchInfo.MatchType = MatchType.HumanToNetwork;
            else
            {
                // Only an engine player is copied into slot 0 of HumanEngines; a human player
                // leaves that slot as it was.
                matchInfo.MatchType = MatchType.EngineToNetwork;
                matchInfo.HumanEngines[0] = HumanEngine;
            }

            // その他
            if (matchInfo.IsFloodgate)
            {
                // The normal time comes from ViewPref in minutes and is sent in seconds with an F
                // suffix; e.g. 10 minutes and increment 10 give %%GAME floodgate-600-10F *. The
                // custom time is already in seconds and gets F only when byoyomi is off; e.g. 900
                // and 10 with byoyomi give %%GAME floodgate-900-10 *.
                if (FloodgateUseNormalTime)
                {
                    //通常
                    matchInfo.FloodgateGameCommand = string.Format("%%GAME floodgate-{0}-{1}F *",
                        viewPref.FloodgateNormalTime * 60, viewPref.FloodgateNormalIncrement);
                }
                else
                {
                    //オプション
                    matchInfo.FloodgateGameCommand = string.Format("%%GAME floodgate-{0}-{1}{2} *",
                        FloodgateAvailableTime, FloodgateByoIncTime, FloodgateUseByoyomi ? "" : "F");
                }
            }
        }
    }
}
