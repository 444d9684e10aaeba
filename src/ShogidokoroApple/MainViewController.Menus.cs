/*
 * Menu command handlers for the main view controller, plus two private helpers for the comment
 * pane and replay timer. Most handlers follow one pattern: load a window controller from the
 * storyboard, call Init on its content view controller, run it modally, close it, and return on
 * Cancel. Otherwise they copy the dialog's result (usually matchInfo, or a list the dialog filled
 * in) into controller state and start a mode through SetBoardMode and a Start… method. The match
 * handlers share and rewrite kyokumen, kyokumenList, moveList, tesu, processInfo and the two
 * infoViewControl panes. Engine processes are only started after KillProcessIfAlive has cleared
 * any old ones.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;

namespace ShogidokoroApple
{
	partial class MainViewController
	{
		/// <summary>
		/// Opens the match dialog seeded with the current position, then prepares the board for the
		/// chosen starting position. It sets the player name labels and lays out the info panes and
		/// board rotation for the match type. It then starts zero, one or two engine processes and
		/// sends each one "usi".
		/// </summary>
		public void MenuStartNormalMatch()
		{
			// rows is the number of record rows up to the current position; a trailing null move
			// does not add a row. With tesu = 5 and a normal last move, rows = 6 and row 5 is
			// passed on; with a null move last, rows = 5 and row 4 is passed on.
			int rows;
			if (tesu > 0 && moveList[tesu - 1].IsNullMove)
			{
				rows = tesu;
			}
			else
			{
				rows = tesu + 1;
			}
			int hour;
			int minute;
			// The time spent is measured up to the same row the dialog is given, so the dialog
			// shows the clock state at the current position.
			CalcSpentTime(rows - 1, out hour, out minute);

			bool isTurnSente;
			// Takes the side to move from the first recorded position, and falls back to the
			// current position when nothing is recorded yet.
			if (kyokumenList.Count > 0)
			{
				isTurnSente = kyokumenList[0].IsTurnSente;
			}
			else
			{
				isTurnSente = kyokumen.IsTurnSente;
			}

			// 対局ウィンドウを開く
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("Match"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as MatchViewController);
				controller.Init(matchPref, separateTimePref, matchOptionPref, autoSavePref, engineList, rows - 1, hour, minute, isTurnSente);
				// The modal return value is cast to DialogResult, and the window is closed before
				// the result is checked, so it closes on Cancel too.
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}

				// matchInfo is replaced only after OK; on Cancel the previous matchInfo stays as
				// it was.
				matchInfo = controller.matchInfo;
			}

			if (matchInfo.StartingPosition == StartingPosition.New)
			{
				// 新規対局ならば、盤面を初期化する
				ClearKifuInfo();
				// An Even Teaiwari makes 16 the first mover, the value this file also gives the
				// sente side (see the EngineToEngine branch); any other Teaiwari makes 32 move
				// first.
				byte movingColor = (matchInfo.Teaiwari == Teaiwari.Even) ? (byte)16 : (byte)32;

				// Haichi.Ban is indexed by the Teaiwari enum's integer value, so the enum order
				// and the array order must match.
				kyokumen = new Kyokumen(Haichi.Ban[(int)matchInfo.Teaiwari], movingColor);
				InitializeBoard();
				graphView.Init(movingColor);

				// ファイルと結びつかない
				SetCurrFilePath("");
			}
			else if (matchInfo.StartingPosition == StartingPosition.Current)
			{
				// 現在の局面から開始する場合は、チェックを行う
				string str = kyokumen.IsPositionValid(BoardMode.Match);
				// IsPositionValid returns null for a usable position; otherwise the returned text
				// is shown as the stop alert and the match is not started.
				if (str != null)
				{
					AlertUtil.ShowStop(Properties.Resources.Stop, str);
					return;
				}

				// With no recorded positions, the text in the comment view is first saved into the
				// current position, then the board is initialized. Otherwise the record is trimmed
				// with RemoveRangeKyokumen at rows, the count worked out at the top of the method.
				if (kyokumenList.Count == 0)
				{
					kyokumen.Comment = (string)(NSString)(commentTextView.TextStorage).MutableString;
					InitializeBoard();
				}
				else
				{
					RemoveRangeKyokumen(rows, true, true);
				}

				if (matchInfo.MatchType == MatchType.HumanToHuman)
				{
					graphView.Init((byte)16);
				}
				else
				{
					// Engine matches seed the graph with the first position's turn and the moves
					// up to tesu, so existing moves stay on it.
					graphView.Init(kyokumenList[0].Turn, moveList, tesu);
				}
			}
			else
			{
				// Any other starting position loads one from the positions list. If none can be
				// opened, the alert names only the file part of PositionsFilePath.
				if (!OpenSFENFromList())
				{
					AlertUtil.ShowStop(Properties.Resources.Stop, string.Format(Properties.Resources.NoValidPosition, System.IO.Path.GetFileName(matchPref.PositionsFilePath)));
					return;
				}
				// Selects and scrolls to the last record row so the loaded position is the one
				// shown.
				kifuTableView.SelectRow(kifuMoveTimeList.Count - 1, false);
				kifuTableView.ScrollRowToVisible(kifuMoveTimeList.Count - 1);
				SetCommentText(Properties.Resources.BeginAtThisPosition);
				updateCommentButton_Click(null);
				// Teaiwari is read back from the loaded first position so matchInfo agrees with
				// what is actually on the board.
				matchInfo.Teaiwari = kyokumenList[0].GetTeaiwari();
				graphView.Init(kyokumenList[0].Turn, moveList, tesu);

				// ファイルと結びつかない
				SetCurrFilePath("");
			}

			ClearGameInfo();

			analyzeGameResultViewController.ClearAllInfo();

			SetBoardMode(BoardMode.Match);

			// 対局者名をクリアする
			ClearNameAndTimeInfo();

			// Legal moves are recomputed for the position the match begins from, and
			// positionCmdStr is reset so no earlier position command carries over.
			possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
			positionCmdStr = "";

			// HumanEngines[0] is the sente player and HumanEngines[1] the gote player. A human
			// with an empty name is shown with the generic Human resource, and an engine is shown
			// with its NameWithSuffix.
			if (matchInfo.SentePlayerType == PlayerType.Human)
			{
				if (string.IsNullOrEmpty(matchInfo.HumanEngines[0].HumanName))
				{
					senteNameLabel.StringValue = Properties.Resources.Human;
					ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
				}
				else
				{
					senteNameLabel.StringValue = matchInfo.HumanEngines[0].HumanName;
					ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
				}
			}
			else
			{
				senteNameLabel.StringValue = matchInfo.HumanEngines[0].Engine.NameWithSuffix;
				ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
			}

			if (matchInfo.GotePlayerType == PlayerType.Human)
			{
				if (string.IsNullOrEmpty(matchInfo.HumanEngines[1].HumanName))
				{
					goteNameLabel.StringValue = Properties.Resources.Human;
					ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
				}
				else
				{
					goteNameLabel.StringValue = matchInfo.HumanEngines[1].HumanName;
					ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
				}
			}
			else
			{
				goteNameLabel.StringValue = matchInfo.HumanEngines[1].Engine.NameWithSuffix;
				ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
			}

			// 対局者名から、対戦欄を更新する
			seriesInfo = new SeriesInfo(senteNameLabel.StringValue, goteNameLabel.StringValue);

			// The series label is refreshed from the SeriesInfo just built from the two name
			// labels.
			SetSeriesLabel(false);

			// Human-vs-human clears both info panes. The board is reset to unrotated unless play
			// continues from the current position, where the user's orientation is kept.
			if (matchInfo.MatchType == MatchType.HumanToHuman)
			{
				infoViewControl[0].ClearAllInfo();
				infoViewControl[1].ClearAllInfo();
				if (matchInfo.StartingPosition != StartingPosition.Current)
				{
					if (boardView.IsBoardViewRotated())
					{
						boardView.RotateBoardView();
					}
				}
			}
			else if (matchInfo.MatchType == MatchType.HumanToEngine)
			{
				modeLabel.StringValue = Properties.Resources.Waiting;
				if (viewPref.HideEngineInfo)
				{
					commentBox.Hidden = true;
					infoViewContainer1.Hidden = true;
					graphView.Hidden = true;
				}
				if (!(infoViewContainer2.Hidden))
				{
					infoViewContainer2.Hidden = true;
					ChangeInfoViewSize();
				}
				// Human-vs-engine uses only pane 0, showing the engine's name and its side value.
				// The rotation check leaves the board rotated exactly when the gote player is the
				// human.
				bool isP1Sente = (matchInfo.SentePlayerType == PlayerType.Engine);
				string engineName = (isP1Sente ? senteNameLabel.StringValue : goteNameLabel.StringValue);
				infoViewControl[0].SetEngineName(engineName, (isP1Sente ? (byte)16 : (byte)32));
				infoViewControl[1].ClearAllInfo();
				if ((matchInfo.GotePlayerType == PlayerType.Human && !(boardView.IsBoardViewRotated())) ||
					(matchInfo.SentePlayerType == PlayerType.Human && boardView.IsBoardViewRotated()))
				{
					boardView.RotateBoardView();
				}
			}
			else if (matchInfo.MatchType == MatchType.EngineToEngine)
			{
				// Engine-vs-engine shows the second pane: pane 0 gets the sente engine with 16,
				// pane 1 the gote engine with 32. The board is always unrotated.
				modeLabel.StringValue = Properties.Resources.Waiting;
				if (infoViewContainer2.Hidden)
				{
					infoViewContainer2.Hidden = false;
					ChangeInfoViewSize();
				}
				infoViewControl[0].SetEngineName(seriesInfo.SenteName, (byte)16);
				infoViewControl[1].SetEngineName(seriesInfo.GoteName, (byte)32);
				if (boardView.IsBoardViewRotated())
				{
					boardView.RotateBoardView();
				}
			}

			// いずれかの思考エンジンが起動していたなら終了させる
			KillProcessIfAlive();

			// TCPで通信中なら終了させる
			CloseTCPIfOpen();

			// Human-vs-human needs no processes: both slots are nulled, the byoyomi timer starts,
			// and the method returns without stamping PrevTime.
			if (matchInfo.MatchType == MatchType.HumanToHuman)
			{
				//人間対人間ならばプロセスを起動する必要がない

				processInfo[0] = null;
				processInfo[1] = null;

				StartByoTimer();

				return;
			}

			// エンジンが走るので，プロセスを起動する

			// 利用するエンジンのパスを取得する
			Engine engine1 = null;
			// engine1 is the first engine-controlled entry. In EngineToEngine entry 0 is an
			// engine, so engine1 is the sente engine there.
			if (matchInfo.HumanEngines[0].PlayerType == PlayerType.Engine)
			{
				engine1 = matchInfo.HumanEngines[0].Engine;
			}
			else
			{
				engine1 = matchInfo.HumanEngines[1].Engine;
			}

			// engineColor1 is 16 when sente is the engine, otherwise 32.
			byte engineColor1 = ((matchInfo.SentePlayerType == PlayerType.Engine) ? (byte)16 : (byte)32);

			// Output from the process is delivered to this controller through the
			// "GetDataFromTask1:" selector. A null task means the launch failed, and the method
			// goes back to Normal mode with the name, time and think info cleared.
			NSTask task1 = TaskUtil.StartTask(engine1.Path, this, "GetDataFromTask1:");
			if (task1 == null)
			{
				SetBoardMode(BoardMode.Normal);
				ClearNameAndTimeInfo();
				ClearThinkAndSeriesInfo();
				ShowCurrentSpentTime();
				return;
			}

			// Slot 0 always holds the first engine; SendToEngine(0, …) addresses it by this index.
			processInfo[0] = new ProcessInfo(engineColor1, engine1, task1);

			// 2つ目のエンジンがあるのならそれも起動する
			if (matchInfo.MatchType == MatchType.EngineToEngine)
			{
				Engine engine2 = matchInfo.HumanEngines[1].Engine;

				// The second engine is always gote and reports through "GetDataFromTask2:". If it
				// fails to launch, the already running first engine is sent quit before the method
				// goes back to Normal mode.
				NSTask task2 = TaskUtil.StartTask(engine2.Path, this, "GetDataFromTask2:");
				if (task2 == null)
				{
					SendQuitToEngine(0);
					SetBoardMode(BoardMode.Normal);
					ClearNameAndTimeInfo();
					ClearThinkAndSeriesInfo();
					ShowCurrentSpentTime();
					return;
				}

				processInfo[1] = new ProcessInfo((byte)32, engine2, task2);

				SetInfoViewLocation();

				// "usi" is the opening command of the USI protocol and is sent to every started
				// engine.
				SendToEngine(0, "usi");
				SendToEngine(1, "usi");
			}
			else
			{
				// With one engine, slot 1 is nulled so no process from an earlier match is still
				// addressed.
				processInfo[1] = null;
				SendToEngine(0, "usi");
			}

			// PrevTime is stamped only after the engines have launched, as the starting point for
			// measuring time.
			timeInfo.PrevTime = DateTime.Now;
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// Opens the peer-to-peer dialog, enters WaitNetwork mode with a Direct NetworkInfo, and
		/// clears the series and file path. It may start one engine, then either starts a server
		/// thread or connects out, depending on IsP2PServer.
		/// </summary>
		public void MenuStartP2PMatch()
		{
			// 対局ウィンドウを開く
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("P2PMatch"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as P2PMatchViewController);
				controller.Init(p2pMatchPref, timePref, matchOptionPref, autoSavePref, engineList);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}

				matchInfo = controller.matchInfo;
			}

			SetBoardMode(BoardMode.WaitNetwork);

			// ネットワーク対局の設定を開始する
			networkInfo = new NetworkInfo(ProtocolMode.Direct);

			// 対局者名をクリアする
			seriesInfo = new SeriesInfo();
			seriesLabel.StringValue = "";
			ToolTipUtil.SetToolTipIfNeeded(seriesLabel);

			SetCurrFilePath("");

			// EngineToNetwork uses a single info pane, so the second pane is hidden and the layout
			// is recomputed.
			if ((matchInfo.MatchType == MatchType.EngineToNetwork) && !infoViewContainer2.Hidden)
			{
				infoViewContainer2.Hidden = true;
				ChangeInfoViewSize();
			}

			ReadyNextMatch(false);

			analyzeGameResultViewController.ClearAllInfo();
			// sendSetOption is raised here for the engine session that follows.
			sendSetOption = true;

			// いずれかのエンジンが起動していたなら終了させる
			KillProcessIfAlive();

			// エンジンを起動する設定の場合はエンジンを起動する
			if (matchInfo.MatchType == MatchType.EngineToNetwork)
			{
				// When an engine plays on the network, the board is unrotated and only slot 0 is
				// used; a failed launch just returns to Normal mode.
				if (boardView.IsBoardViewRotated())
				{
					boardView.RotateBoardView();
				}

				// 利用するエンジンのパスを取得する
				Engine engine = matchInfo.HumanEngines[0].Engine;

				NSTask task = TaskUtil.StartTask(engine.Path, this, "GetDataFromTask1:");
				if (task == null)
				{
					SetBoardMode(BoardMode.Normal);
					return;
				}
				else
				{
					// This ProcessInfo is built without a side value, unlike the local-match
					// overload.
					processInfo[0] = new ProcessInfo(engine, task);
					SendToEngine(0, "usi");
				}
			}
			else
			{
				processInfo[0] = null;
			}

			// プロセスを起動する必要がない
			processInfo[1] = null;

			// 設定に従って、相手を待ち受けるか、接続しに行くかする
			if (matchInfo.IsP2PServer)
			{
				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					StartServerThread();
				}
			}
			else
			{
				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					// Host, login name and password all come from p2pMatchPref.
					ConnectToServer(p2pMatchPref.HostName, p2pMatchPref.LoginName, p2pMatchPref.Password);
				}
			}
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// The three server-match commands share the ServerMatch dialog and differ only in the
		/// preference object and the two flags passed to Init: false/false here, true/false for
		/// Floodgate, false/true for Denryu.
		/// </summary>
		public void MenuStartServerMatch()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("ServerMatch"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as ServerMatchViewController);
				controller.Init(serverMatchPref, autoSavePref, viewPref, engineList, false, false);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}

				matchInfo = controller.matchInfo;
				// StartServerMatch runs inside the using block, before the window controller is
				// disposed.
				StartServerMatch();
			}
		}
	}

	partial class MainViewController
	{
		public void MenuStartServerMatchFloodgate()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("ServerMatch"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as ServerMatchViewController);
				controller.Init(serverMatchFloodgatePref, autoSavePref, viewPref, engineList, true, false);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}

				matchInfo = controller.matchInfo;
				StartServerMatch();
			}
		}
	}

	partial class MainViewController
	{
		public void MenuStartServerMatchDenryu()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("ServerMatch"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as ServerMatchViewController);
				controller.Init(serverMatchDenryuPref, autoSavePref, viewPref, engineList, false, true);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}

				matchInfo = controller.matchInfo;
				StartServerMatch();
			}
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// The two lists start empty and are filled by the tournament dialog through Init. After OK
		/// they go to the result view together with the gauntlet engine, the result window is
		/// brought forward, and the tournament starts.
		/// </summary>
		public void MenuStartTournament()
		{
			List<Engine> joinedEngineList = new List<Engine>();
			List<List<TournamentPair>> pairsListList = new List<List<TournamentPair>>();

			// 対局ウィンドウを開く
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("Tournament"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as TournamentViewController);
				controller.Init(tournamentPref, separateTimePref, matchOptionPref, autoSavePref, engineList, joinedEngineList, pairsListList);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}

				matchInfo = controller.matchInfo;

				tournamentResultViewController.SetTournament(joinedEngineList, pairsListList, controller.GetGauntletEngine());
			}

			tournamentResultWindowController.Window.MakeKeyAndOrderFront(null);

			StartTournament();
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// The MakeGame dialog only returns OK or Cancel; its settings live in makeGamePref, which
		/// is read afterwards.
		/// </summary>
		public void MenuMakeGame()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("MakeGame"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as MakeGameViewController);
				controller.Init(makeGamePref);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				// キャンセル時は何もしない
				if (result == DialogResult.Cancel)
				{
					return;
				}
			}

			string str = kyokumen.IsPositionValid(BoardMode.MakeGame);
			if (str != null)
			{
				AlertUtil.ShowStop(Properties.Resources.Stop, str);
				return;
			}

			if (kyokumenList.Count == 0)
			{
				kyokumen.Comment = (string)(NSString)(commentTextView.TextStorage).MutableString;
				InitializeBoard();
			}
			else
			{
				// With MakeBranch the record is kept; if the last move is a null move, the
				// second-to-last row is selected so the position before it is current.
				if (makeGamePref.MakeBranch)
				{
					if (tesu > 0 && moveList[tesu - 1].IsNullMove)
					{
						kifuTableView.SelectRow(kifuTableView.RowCount - 2, false);
					}	
				}
				else
				{
					// Without MakeBranch the record is trimmed with the same rows rule as the
					// match start, and the series, info panes, graph and game analysis are reset.
					int rows;
					if (tesu > 0 && moveList[tesu - 1].IsNullMove)
					{
						rows = tesu;
					}
					else
					{
						rows = tesu + 1;
					}
					RemoveRangeKyokumen(rows, true, true);

					seriesLabel.StringValue = "";
					ToolTipUtil.SetToolTipIfNeeded(seriesLabel);

					infoViewControl[0].ClearAllInfo();
					infoViewControl[1].ClearAllInfo();

					graphView.Init((byte)16);

					analyzeGameResultViewController.ClearAllInfo();
				}
			}

			SetBoardMode(BoardMode.MakeGame);

			// Legal moves are rebuilt for the position the game is being made from.
			possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// Analysis reuses the Problem dialog with analyzePref and a true flag. The toolbar tooltip
		/// is refreshed whenever the dialog reports its settings were adopted, even if the dialog
		/// was cancelled.
		/// </summary>
		public void MenuAnalyze()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("Problem"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as ProblemViewController);
				controller.Init(analyzePref, engineList, null, true);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				if (controller.IsAdopted())
				{
					toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
				}

				if (result == DialogResult.OK)
				{
					StartAnalyze();
				}
			}
		}
	}

	partial class MainViewController
	{
		public void MenuAnalyzeGame()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("AnalyzeGame"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as AnalyzeGameViewController);
				// Passing null for the file list opens the dialog for a single game; the
				// consecutive variant below passes a list for the dialog to fill.
				controller.Init(analyzeGamePref, engineList, null);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				if (controller.IsAdopted())
				{
					toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
				}
	
				if (result == DialogResult.OK)
				{
					StartAnalyzeGame();
				}
			}
		}
	}

	partial class MainViewController
	{
		public void MenuConsecutiveAnalyze()
		{
			List<string> gameFilePathList = new List<string>();

			using (NSWindowController windowController = StoryboardUtil.GetWindowController("AnalyzeGame"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as AnalyzeGameViewController);
				controller.Init(analyzeGamePref, engineList, gameFilePathList);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				if (controller.IsAdopted())
				{
					toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
				}

				if (result == DialogResult.Cancel)
				{
					return;
				}
			}

			// The dialog can return OK with no files chosen; that case ends with an informational
			// alert instead of a mode change.
			if (gameFilePathList.Count == 0)
			{
				AlertUtil.Show(Properties.Resources.ConsecutiveAnalyze, Properties.Resources.NoTargetFile);
				return;
			}

			SetBoardMode(BoardMode.AnalyzeGame);

			if (!(infoViewContainer2.Hidden))
			{
				infoViewContainer2.Hidden = true;
				ChangeInfoViewSize();
			}

			infoViewControl[0].ClearAllInfo();
			infoViewControl[1].ClearAllInfo();

			// Analysis of the list starts at index 0, and AnalyzeNextGame moves through the list
			// from there.
			analyzeGameInfo = new AnalyzeGameInfo(gameFilePathList, 0);

			AnalyzeNextGame();
		}
	}

	partial class MainViewController
	{
		public void MenuSolveProblem()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("Problem"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as ProblemViewController);
				controller.Init(problemPref, engineList, null, false);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();

				if (controller.IsAdopted())
				{
					toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip, problemPref);
				}

				if (result == DialogResult.OK)
				{
					StartSolveProblem();
				}
			}
		}
	}

	partial class MainViewController
	{
		public void MenuConsecutiveSolveProblem()
		{
			List<string> problemFilePathList = new List<string>();

			int time;
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("Problem"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as ProblemViewController);
				controller.Init(problemPref, engineList, problemFilePathList, false);
				DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);

				// The tooltip is refreshed before the window closes here; the order has no effect
				// on the result.
				if (controller.IsAdopted())
				{
					toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip, problemPref);
				}

				window.Close();

				if (result == DialogResult.Cancel)
				{
					return;
				}
			}

			if (problemFilePathList.Count == 0)
			{
				AlertUtil.Show(Properties.Resources.ConsecutiveProblem, Properties.Resources.NoTargetFile);
				return;
			}

			problemInfo = new ProblemInfo(false, problemFilePathList);
			// An infinite search is recorded as 0 in the message header; otherwise the header uses
			// the limit time.
			if (problemPref.IsInfinite)
			{
				time = 0;
			}
			else
			{
				time = problemPref.LimitTime;
			}
			problemInfo.SearchPath = problemPref.SearchPath;
			problemInfo.MakeConsecutiveMessageHeader(problemPref.Engine.NameWithSuffix, time, problemPref.SavedType);

			SetBoardMode(BoardMode.Problem);

			if (!(infoViewContainer2.Hidden))
			{
				infoViewContainer2.Hidden = true;
				ChangeInfoViewSize();
			}

			infoViewControl[0].ClearAllInfo();
			infoViewControl[1].ClearAllInfo();

			SolveNextProblem();
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// The engine manager's modal result is ignored, because the engine list is edited in
		/// place. Afterwards, each preference that names an engine is re-matched against the edited
		/// list and its tooltip rebuilt, and the list is saved.
		/// </summary>
		public void MenuShowEngineManager()
		{
			using (NSWindowController windowController = StoryboardUtil.GetWindowController("EngineManage"))
			{
				NSWindow window = windowController.Window;
				var controller = (window.ContentViewController as EngineManageViewController);
				controller.Init(engineList);
				NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();
			}

			// ツールバーのツールチップに不正がないかを評価（ツールチップ用に使われているのは基本的にコピー）

			if (!(analyzePref.Engine.Path.Equals("")))
			{
				analyzePref.Engine = PathUtil.GetEngineFromList(analyzePref.Engine, engineList);
				toolAnalyzeButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeToolTip, analyzePref);
			}

			if (!(analyzeGamePref.Engine.Path.Equals("")))
			{
				analyzeGamePref.Engine = PathUtil.GetEngineFromList(analyzeGamePref.Engine, engineList);
				toolAnalyzeGameButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.AnalyzeGameToolTip, analyzeGamePref);
			}

			if (!(problemPref.Engine.Path.Equals("")))
			{
				problemPref.Engine = PathUtil.GetEngineFromList(problemPref.Engine, engineList);
				toolProblemButton.ToolTip = ToolTipUtil.GetToolTipText(Properties.Resources.ProblemToolTip, problemPref);
			}

			// エンジン情報を保存しておく
			XMLUtil.SaveEnginePreference(engineList);
		}
	}

	partial class MainViewController
	{
		public void MenuRotateBoardView()
		{
			boardView.RotateBoardView();
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// The result view is rebuilt only when the result list was marked modified, and the flag
		/// is cleared after the rebuild. On OK, the selected game's record and score strings are
		/// opened on the main board.
		/// </summary>
		public void MenuShowGameResult()
		{
			if (isGameResultListModified)
			{
				gameResultViewController.SetupView();
				isGameResultListModified = false;
			}

			NSWindow window = gameResultWindowController.Window;
			(window.ContentViewController as GameResultViewController).ResetFirstAppear();
			DialogResult result = (DialogResult)(int)NSApplication.SharedApplication.RunModalForWindow(window);
			window.Close();

			if (result == DialogResult.OK)
			{
				string kifuString;
				string scoreString;
				gameResultViewController.GetKifuAndScore(out kifuString, out scoreString);
				OpenKifuAndScore(kifuString, scoreString);
			}
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// Flips the visibility of the tournament result window without making it key.
		/// </summary>
		public void MenuToggleTournamentResultWindowVisibleState()
		{
			if (tournamentResultWindowController.Window.IsVisible)
			{
				tournamentResultWindowController.Window.IsVisible = false;
			}
			else
			{
				tournamentResultWindowController.Window.IsVisible = true;
			}
		}
	}

	partial class MainViewController
	{
		public void MenuToggleAnalyzeGameResultWindowVisibleState()
		{
			if (analyzeGameResultWindowController.Window.IsVisible)
			{
				analyzeGameResultWindowController.Window.IsVisible = false;
			}
			else
			{
				analyzeGameResultWindowController.Window.IsVisible = true;
			}
		}
	}

	partial class MainViewController
	{
		/// <summary>
		/// boardScaleNum is an index from 0 to 4, matching 100, 150, 200, 300 and 400 percent by
		/// the method names. ChangeBoardScale is called only when the index actually changes.
		/// </summary>
		public void MenuBoardScale100Percent()
		{
			if (boardScaleNum != 0)
			{
				ChangeBoardScale(0);
			}
		}

		public void MenuBoardScale150Percent()
		{
			if (boardScaleNum != 1)
			{
				ChangeBoardScale(1);
			}
		}

		public void MenuBoardScale200Percent()
		{
			if (boardScaleNum != 2)
			{
				ChangeBoardScale(2);
			}
		}

		public void MenuBoardScale300Percent()
		{
			if (boardScaleNum != 3)
			{
				ChangeBoardScale(3);
			}
		}

		public void MenuBoardScale400Percent()
		{
			if (boardScaleNum != 4)
			{
				ChangeBoardScale(4);
			}
		}
	}

	partial class MainViewController
	{
		public void MenuToggleDebugWindowVisibleState()
		{
			if (debugWindowController.Window.IsVisible)
			{
				debugWindowController.Window.IsVisible = false;
			}
			else
			{
				debugWindowController.Window.IsVisible = true;
			}
		}
	}

	// 以下はプライベートメソッド
	partial class MainViewController
	{
		/// <summary>
		/// Replaces the comment text. In a changeable mode, a "not updated" label is reset to the
		/// normal label and colour first.
		/// </summary>
		private void SetCommentText(string str)
		{
			// 「棋譜未保存」は更新する
			if (IsChangeableMode() && commentLabel.StringValue.Equals(Properties.Resources.CommentNotUpdated))
			{
				commentLabel.StringValue = Properties.Resources.Comment;
				commentLabel.TextColor = NSColor.Label;
			}

			commentTextView.TextStorage.SetString(new NSAttributedString(str));

			// Outside Match mode, a non-empty comment is checked with CheckTextInDocument. The
			// view is made editable just for that call and then restored, and
			// isCheckTextInDocumentCalled is true only while the call runs.
			if (boardMode != BoardMode.Match)
			{
				if (!commentTextView.TextStorage.MutableString.Equals(""))
				{
					bool noEditable = false;
					if (!commentTextView.Editable)
					{
						commentTextView.Editable = true;
						noEditable = true;
					}
					isCheckTextInDocumentCalled = true;
					commentTextView.CheckTextInDocument(this);
					isCheckTextInDocumentCalled = false;
					if (noEditable)
					{
						commentTextView.Editable = false;
					}
				}
			}
		}

		/// <summary>
		/// Each tick moves the replay one row forward or back and selects it. Replay stops at the
		/// last row going forward or at row 0 going back. For example, with 10 rows and forward
		/// replay from row 7, the ticks select 8 and then 9, and the timer stops and Normal mode
		/// returns.
		/// </summary>
		private void kifuTimer_Tick(NSTimer timer)
		{
			animationInfo.CurrTesu += (isKifuReplayForward ? 1 : -1);
			kifuTableView.SelectRow(animationInfo.CurrTesu, false);
			kifuTableView.ScrollRowToVisible(animationInfo.CurrTesu);

			if ( (isKifuReplayForward && animationInfo.CurrTesu == kifuTableView.RowCount - 1) ||
				(!isKifuReplayForward && animationInfo.CurrTesu == 0) )
			{
				TimerUtil.Stop(ref kifuTimer);

				SetBoardMode(BoardMode.Normal);
			}
		}
	}
}
