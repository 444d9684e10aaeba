using System;
using System.IO;

namespace Shogidokoro
{
	/// <summary>
	/// NotNullMove is pinned to 0, so a default-initialised value means an ordinary move, not a
	/// game ending.
	/// </summary>
	public enum NullMoveType
	{
		NotNullMove = 0,
		CHUDAN,    // 中断
		TSUMI,    // 詰み
		TORYO,    // 投了
		SENNICHITE,    // 千日手
		TIME_UP,    // 時間切れ
		ILLEGAL_MOVE,    // 反則手負け
		JISHOGI,    // 持将棋
		ILLEGAL_ACTION    // 反則行為
	};

	public enum KomaType
	{
		Kinki,
		Ryoko,
		Ichimoji,
		International
	};

	/// <summary>
	/// Hirate is first, so an unset value means an even game.
	/// </summary>
	public enum Teaiwari
	{
		Hirate,
		Kyoochi,
		Kakuochi,
		Hishaochi,
		Hikyoochi,
		Nimaiochi,
		Yonmaiochi,
		Rokumaiochi,
		Hachimaiochi,
		Jumaiochi,
		Unknown,
	};

	public enum ProtocolMode
	{
		Server,
		Direct
	};

	public enum EngineStatus
	{
		BeforeLaunch,
		LaunchSuccess,
		USIOK,
		ReadyOK,
		Playing
	};

	public enum NetworkStatus
	{
		BeforeConnect,
		ConnectSuccess,
		LoginSuccess,
		GameSummaryReceived,
		Playing
	};

	public enum MatchType
	{
		HumanToHuman,
		HumanToEngine,
		EngineToEngine,
		HumanToNetwork,
		EngineToNetwork
	};

	/// <summary>
	/// Unknown comes first, so an unset KifuType is Unknown. The auto-save settings offer only CSA,
	/// KIF and PSN.
	/// </summary>
	public enum KifuType
	{
		Unknown,
		CSA,
		KIF,
		KI2,
		PSN,
		PSN2
	};

	public enum BoardMode
	{
		Normal,   // 通常対局モード
		Edit,     // 局面編集モード
		Match,    // 実際の対局中
		Problem,  // 局面問題モード
		Analyze,  // 解析モード
		AnalyzeGame,  // 棋譜解析モード
		MakeGame,     // 棋譜作成モード
		Replay,       // 棋譜再現モード
		WaitNetwork   // ネットワーク対局待機中
	};

	public enum AnnotationSymbol
	{
		Nothing,
		Blunder,
		Mistake,
		Good,
		Brilliant
	};

	public enum USIOptionType
	{
		None,
		Button, // ボタン
		Check,  // OK/NG
		Combo,  // コンボボックス
		Spin,   // 数字
		String,  // 文字列
		Filename
	};

	public enum AnalyzeEngineStatus
	{
		BeforeLaunch,     // エンジン起動準備前

		Thinking,         // 探索中
		SentStopAndWaitingBestmove, // 探索停止指示（"stop"）を送信してbestmoveを待っている状態
		Idling            // 探索終了してアイドリング中

	};

	public enum PlayerType
	{
		Human,
		Engine,
		Network
	};

	public enum TournamentPairMode
	{
		Ready, // 始まっていない
		Playing, // 対局中
		Done // 両方の対局（先後）が終わった
	};

	public enum DialogType
	{
		OpenGame, // 棋譜ファイルを開く
		SaveGame, // 棋譜ファイルを保存する
		OpenGameAnalysis, // 棋譜ファイルと解析ファイルを開く
		SaveGameAnalysis, // 棋譜ファイルと解析ファイルを保存する
		SaveImage // 画像ファイルを保存する
	}

	public enum InfoViewLocation
	{
		Engine1Above,
		SenteAbove,
		GoteAbove,
	}

	/// <summary>
	/// Lists the same endings as NullMoveType, without its NotNullMove entry, and adds
	/// OuteSennichite.
	/// </summary>
	public enum EndReason
	{
		Interrupt, // 中断
		Mate,      // 詰み
		Resign,    // 投了
		Sennichite,// 千日手
		OuteSennichite,// 連続王手の千日手
		Timeup,    // 時間切れ
		IllegalMove,// 反則手
		Jishogi,   // 持将棋
		IllegalAction,// 反則行為
	};

	public enum EndStatus
	{
		WinSente,    // 先手の勝ち
		WinGote,     // 後手の勝ち
		Draw,       // 引き分け
		Interrupt    // 中断
	}

	public enum AddTimeType
	{
		None,
		Byoyomi,
		Increment
	}
}
