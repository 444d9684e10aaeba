namespace Shogidokoro {
    /// <summary>
    /// ネットワーク対戦で接続しているサーバーの情報を持つクラス
    /// </summary>
    public class NetworkInfo {
        /// <summary>
        /// ネットワークの対戦相手と接続できているかどうか
        /// </summary>
        public NetworkStatus Status { get; set; }

        /// <summary>
        /// 通信方式
        /// </summary>
        public ProtocolMode Mode { get; set; }

        /// <summary>
        /// ゲームID
        /// </summary>
        public string GameID { get; set; }

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="mode">通信方式</param>
        public NetworkInfo(ProtocolMode mode) {
            // The connection starts as not connected with an empty game ID; only the protocol mode
            // comes from the caller.
            Status = NetworkStatus.BeforeConnect;
            Mode = mode;
            GameID = "";
        }
        #endregion
    }
}
