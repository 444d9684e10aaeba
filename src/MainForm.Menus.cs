/*
 * Menu and toolbar handlers that move the main board between its modes (normal, position edit,
 * match, network wait, game making, analysis and problem solving) and set up each mode before it
 * starts. Most handlers show a modal settings dialog and stop on Cancel. Otherwise they copy the
 * dialog's result into shared fields such as matchInfo, adjust the shared record (kyokumen,
 * kyokumenList, moveList, tesu) and the info panels, and then call SetBoardMode. Match setup has a
 * fixed order: validate or reset the position, fill in player names and panels, stop any old
 * engine or connection, then start engine processes and send them "usi".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Media;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Only an OK result copies the edited names back into the two name labels; Cancel leaves
		/// them as they were.
		/// </summary>
		private void changePlayerNameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (PlayerNameForm playerNameForm = new PlayerNameForm(senteNameLabel.Text, goteNameLabel.Text))
			{
				if (playerNameForm.ShowDialog(this) == DialogResult.OK)
				{
					playerNameForm.SetLabelText(senteNameLabel, goteNameLabel);
				}
			}
		}

		/// <summary>
		/// Acts as a toggle. From Normal it enters Edit. From Edit it returns to Normal only after
		/// the edited position passes the Normal-mode check. Any other mode does nothing.
		/// </summary>
		private void startPositionEditToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (boardMode == BoardMode.Normal)
			{
				SetBoardMode(BoardMode.Edit);
				return;
			}
			if (boardMode != BoardMode.Edit)
			{
				return;
			}
			string errMsg;
			if ((errMsg = kyokumen.IsPositionValid(BoardMode.Normal)) != null)
			{
				MessageBox.Show(errMsg, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// With no recorded moves, the edited position becomes the new start position. The
			// comment box text is stored in it first so that InitializeBoard keeps it.
			if (kyokumenList.Count == 0)
			{
				kyokumen.Comment = commentRichTextBox.Text;
				InitializeBoard();
			}
			SetBoardMode(BoardMode.Normal);
		}

		private void changeTebanToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Changing the side to move makes any existing record invalid. The user must confirm
			// before it is cleared, and declining leaves everything untouched. The comment is
			// kept, and the file path is cleared so the board is no longer tied to the loaded
			// file.
			if (kyokumenList.Count > 0)
			{
				if (!ConfirmClearKifuList())
				{
					return;
				}
				ClearAllInfo(clearComment: false);
				SetCurrFilePath("");
			}
			ToggleTurn();
			DrawCurrentBitmap();
			EnableControls();
		}

		private void rotatePositionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Needs the same confirmation and clearing as the side-to-move change, because the
			// record no longer matches a rotated position.
			if (kyokumenList.Count > 0)
			{
				if (!ConfirmClearKifuList())
				{
					return;
				}
				ClearAllInfo(clearComment: false);
				SetCurrFilePath("");
			}
			kyokumen.RotatePosition();
			// Turning the position around swaps which side is on which end, so the side to move is
			// flipped along with it.
			ToggleTurn();
			DrawCurrentBitmap();
			EnableControls();
		}

		/// <summary>
		/// The third argument is the turn value for the new position. Even and tsume setups pass
		/// 16, the value the match code below pairs with sente. Every handicap layout passes 32,
		/// the value it pairs with gote.
		/// </summary>
		private void initHirateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Hirate, Haichi.NoMochigoma, 16);
		}

		private void initKyoochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Kyoochi, Haichi.NoMochigoma, 32);
		}

		private void initKakuochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Kakuochi, Haichi.NoMochigoma, 32);
		}

		private void initHishaochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Hishaochi, Haichi.NoMochigoma, 32);
		}

		private void initHikyoochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Hikyoochi, Haichi.NoMochigoma, 32);
		}

		private void initNimaiochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Nimaiochi, Haichi.NoMochigoma, 32);
		}

		private void initYonmaiochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Yonmaiochi, Haichi.NoMochigoma, 32);
		}

		private void initRokumaiochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Rokumaiochi, Haichi.NoMochigoma, 32);
		}

		private void initHachimaiochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Hachimaiochi, Haichi.NoMochigoma, 32);
		}

		private void initJumaiochiToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Jumaiochi, Haichi.NoMochigoma, 32);
		}

		private void initTsumeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			InitBoardAndInfo(Haichi.Tsume, Haichi.TsumeMochigoma, 16);
		}

		/// <summary>
		/// Starts a local match from the dialog's settings. It either resets to a fresh layout or
		/// continues from the current position, then launches zero, one or two engine processes
		/// depending on the match type.
		/// </summary>
		private void normalMatchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The match continues after the current move. If the move just before the current
			// position is a null move such as a resignation, the match resumes at that move's
			// index instead. For example, with tesu 10 and moveList[9] a null move, nextTesu is 10
			// rather than 11.
			int nextTesu = tesu + 1;
			if (tesu > 0 && moveList[tesu - 1].IsNullMove)
			{
				nextTesu = tesu;
			}
			// Time already used by each side up to the resume point is shown in the dialog as the
			// starting time.
			CalcSpentTime(nextTesu - 1, out var sumSenteTime, out var sumGoteTime);
			// Taken from the first recorded position when a record exists, so it reflects who
			// moved first in the game, not who moves now.
			bool isSenteTurn = ((kyokumenList.Count > 0) ? kyokumenList[0].IsTurnSente : kyokumen.IsTurnSente);
			using (MatchForm matchForm = new MatchForm(matchPref, timePref, matchOptionPref, autoSavePref, engineList, nextTesu - 1, sumSenteTime, sumGoteTime, isSenteTurn))
			{
				if (matchForm.ShowDialog(this) == DialogResult.Cancel)
				{
					return;
				}
				matchInfo = matchForm.matchInfo;
			}
			if (matchInfo.ResetPosition)
			{
				ClearKifuInfo();
				// Even games start with 16 and handicap games with 32. The same value seeds the
				// evaluation graph.
				byte turn = ((matchInfo.Teaiwari == Teaiwari.Hirate) ? (byte)16 : (byte)32);
				kyokumen = new Kyokumen(Haichi.Ban[(int)matchInfo.Teaiwari], turn);
				InitializeBoard();
				graphControl.Init(turn);
				SetCurrFilePath("");
			}
			else
			{
				string errMsg;
				// Continuing from the current position needs it to pass the Match-mode validity
				// check. On failure the dialog result is dropped and the mode stays unchanged.
				if ((errMsg = kyokumen.IsPositionValid(BoardMode.Match)) != null)
				{
					MessageBox.Show(errMsg, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				if (kyokumenList.Count == 0)
				{
					kyokumen.Comment = commentRichTextBox.Text;
					InitializeBoard();
				}
				else
				{
					// Cuts the record from nextTesu onward so that new moves are appended from the
					// resume point.
					RemoveRangeKyokumen(nextTesu, deleteList: true, selectLast: true);
				}
				if (matchInfo.MatchType == MatchType.HumanToHuman)
				{
					graphControl.Init(16);
				}
				else
				{
					// With an engine involved, the graph is rebuilt from the moves already played,
					// up to tesu.
					graphControl.Init(kyokumenList[0].Turn, moveList, tesu);
				}
			}
			analyzeGameResultForm.ClearAllInfo();
			SetBoardMode(BoardMode.Match);
			ClearNameAndTimeInfo();
			possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
			positionCmdStr = "";
			// An empty human name falls back to the generic resource label. An engine side shows
			// the engine's name with its suffix.
			if (matchInfo.SentePlayerType == PlayerType.Human)
			{
				if (string.IsNullOrEmpty(matchInfo.HumanEngines[0].HumanName))
				{
					senteNameLabel.Text = Resources.Human;
				}
				else
				{
					senteNameLabel.Text = matchInfo.HumanEngines[0].HumanName;
				}
			}
			else
			{
				senteNameLabel.Text = matchInfo.HumanEngines[0].Engine.NameWithSuffix;
			}
			if (matchInfo.GotePlayerType == PlayerType.Human)
			{
				if (string.IsNullOrEmpty(matchInfo.HumanEngines[1].HumanName))
				{
					goteNameLabel.Text = Resources.Human;
				}
				else
				{
					goteNameLabel.Text = matchInfo.HumanEngines[1].HumanName;
				}
			}
			else
			{
				goteNameLabel.Text = matchInfo.HumanEngines[1].Engine.NameWithSuffix;
			}
			// Series tracking is keyed to the two displayed names, so it must come after both
			// labels are set.
			seriesInfo = new SeriesInfo(senteNameLabel.Text, goteNameLabel.Text);
			SetSeriesLabel(isInterrupted: false);
			if (matchInfo.MatchType == MatchType.HumanToHuman)
			{
				infoViewControl[0].ClearAllInfo();
				infoViewControl[1].ClearAllInfo();
				// Human against human un-rotates the view only when the position was reset. A
				// continued game keeps the current orientation.
				if (matchInfo.ResetPosition && isBoardViewRotated)
				{
					rotateBoardViewToolStripMenuItem_Click(null, null);
				}
			}
			else if (matchInfo.MatchType == MatchType.HumanToEngine)
			{
				modeLabel.Text = Resources.Waiting;
				// This preference hides the comment box, the first info panel and the graph while
				// a human plays an engine.
				if (viewPref.HideEngineInfo)
				{
					commentGroupBox.Hide();
					infoViewPanel1.Hide();
					graphPanel.Hide();
				}
				if (infoViewPanel2.Visible)
				{
					infoViewPanel2.Hide();
					ChangeInfoViewSize();
				}
				bool isEngineSente = matchInfo.SentePlayerType == PlayerType.Engine;
				string engineName = (isEngineSente ? senteNameLabel.Text : goteNameLabel.Text);
				infoViewControl[0].SetEngineName(engineName, isEngineSente ? ((byte)16) : ((byte)32));
				infoViewControl[1].ClearAllInfo();
				// Rotates the view so that the human's side is at the bottom: rotated when the
				// human has gote, unrotated when the human has sente.
				if ((matchInfo.GotePlayerType == PlayerType.Human && !isBoardViewRotated) || (matchInfo.SentePlayerType == PlayerType.Human && isBoardViewRotated))
				{
					rotateBoardViewToolStripMenuItem_Click(null, null);
				}
			}
			else if (matchInfo.MatchType == MatchType.EngineToEngine)
			{
				modeLabel.Text = Resources.Waiting;
				if (!infoViewPanel2.Visible)
				{
					infoViewPanel2.Show();
					ChangeInfoViewSize();
				}
				infoViewControl[0].SetEngineName(seriesInfo.SenteName, 16);
				infoViewControl[1].SetEngineName(seriesInfo.GoteName, 32);
				if (isBoardViewRotated)
				{
					rotateBoardViewToolStripMenuItem_Click(null, null);
				}
			}
			// Any engine process or TCP connection left from earlier is stopped before new ones
			// are started. Human against human needs neither, so its process slots are cleared and
			// only the byoyomi timer starts.
			KillProcessIfAlive();
			CloseTCPIfOpen();
			if (matchInfo.MatchType == MatchType.HumanToHuman)
			{
				processInfo[0] = null;
				processInfo[1] = null;
				StartByoTimer();
				return;
			}
			Engine engine;
			// In a human-versus-engine match, whichever slot holds the engine is started as
			// process 0. Its turn value is 16 when the engine has sente and 32 otherwise.
			if (matchInfo.HumanEngines[0].PlayerType == PlayerType.Engine)
			{
				engine = matchInfo.HumanEngines[0].Engine;
			}
			else
			{
				engine = matchInfo.HumanEngines[1].Engine;
			}
			byte turn2 = (byte)(matchInfo.SentePlayerType == PlayerType.Engine ? 16u : 32u);
			Process process = ProcessUtil.StartProcess(engine.Path, DataReceivedHandler1);
			// If the engine cannot be started, the board goes back to Normal and the match display
			// is cleared.
			if (process == null)
			{
				SetBoardMode(BoardMode.Normal);
				ClearNameAndTimeInfo();
				ClearThinkAndSeriesInfo();
				ShowCurrentSpentTime();
				return;
			}
			processInfo[0] = new ProcessInfo(turn2, engine, process);
			if (matchInfo.MatchType == MatchType.EngineToEngine)
			{
				Engine engine2 = matchInfo.HumanEngines[1].Engine;
				Process process2 = ProcessUtil.StartProcess(engine2.Path, DataReceivedHandler2);
				// If the second engine fails to start, the first one, already running, is sent
				// "quit" before falling back to Normal mode.
				if (process2 == null)
				{
					SendToEngine(0, "quit");
					SetBoardMode(BoardMode.Normal);
					ClearNameAndTimeInfo();
					ClearThinkAndSeriesInfo();
					ShowCurrentSpentTime();
					return;
				}
				processInfo[1] = new ProcessInfo(32, engine2, process2);
				SetInfoViewLocation();
				SendToEngine(0, "usi");
				SendToEngine(1, "usi");
			}
			else
			{
				processInfo[1] = null;
				SendToEngine(0, "usi");
			}
			// Sets the reference time for the first move's clock after the engines have been asked
			// to start.
			timeInfo.PrevTime = DateTime.Now;
		}

		/// <summary>
		/// Prepares a peer-to-peer network game. The board waits in WaitNetwork mode until the
		/// connection side, started at the end, takes over.
		/// </summary>
		private void p2PMatchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (P2PMatchForm p2PMatchForm = new P2PMatchForm(p2pMatchPref, timePref, matchOptionPref, autoSavePref, engineList))
			{
				if (p2PMatchForm.ShowDialog(this) == DialogResult.Cancel)
				{
					return;
				}
				matchInfo = p2PMatchForm.matchInfo;
			}
			SetBoardMode(BoardMode.WaitNetwork);
			networkInfo = new NetworkInfo(ProtocolMode.Direct);
			seriesInfo = new SeriesInfo();
			seriesLabel.Text = "";
			SetCurrFilePath("");
			if (matchInfo.MatchType == MatchType.EngineToNetwork && infoViewPanel2.Visible)
			{
				infoViewPanel2.Hide();
				ChangeInfoViewSize();
			}
			ReadyNextMatch(resetAll: false);
			analyzeGameResultForm.ClearAllInfo();
			// Set before the engine is started. Its use lies outside this file.
			sendSetOption = true;
			KillProcessIfAlive();
			// Engine-versus-network shows the board unrotated and starts the engine in slot 0. A
			// start failure returns the board to Normal. Human-versus-network leaves both process
			// slots empty.
			if (matchInfo.MatchType == MatchType.EngineToNetwork)
			{
				if (isBoardViewRotated)
				{
					rotateBoardViewToolStripMenuItem_Click(null, null);
				}
				Engine engine = matchInfo.HumanEngines[0].Engine;
				Process process = ProcessUtil.StartProcess(engine.Path, DataReceivedHandler1);
				if (process == null)
				{
					SetBoardMode(BoardMode.Normal);
					return;
				}
				processInfo[0] = new ProcessInfo(engine, process);
				SendToEngine(0, "usi");
			}
			else
			{
				processInfo[0] = null;
			}
			processInfo[1] = null;
			// Only the human-versus-network setup starts a server thread (when this side is the
			// server) or connects out (when it is the client) in this method.
			if (matchInfo.IsP2PServer)
			{
				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					StartServerThread();
				}
			}
			else if (matchInfo.MatchType == MatchType.HumanToNetwork)
			{
				ConnectToServer(p2pMatchPref.HostName, p2pMatchPref.LoginName, p2pMatchPref.Password);
			}
		}

		private void serverMatchToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (ServerMatchForm serverMatchForm = new ServerMatchForm(serverMatchPref, autoSavePref, null, engineList, isFloodgate: false, isDenou: false))
			{
				if (serverMatchForm.ShowDialog(this) == DialogResult.OK)
				{
					matchInfo = serverMatchForm.matchInfo;
					StartServerMatch();
				}
			}
		}

		private void serverMatchFloodgateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// A blank stored host name is replaced with a fixed default host before the dialog
			// opens, and the default is kept in the preferences.
			if (serverMatchFloodgatePref.HostName.Equals(""))
			{
				serverMatchFloodgatePref.HostName = "wdoor.c.u-tokyo.ac.jp";
			}
			using (ServerMatchForm serverMatchForm = new ServerMatchForm(serverMatchFloodgatePref, autoSavePref, viewPref, engineList, isFloodgate: true, isDenou: false))
			{
				if (serverMatchForm.ShowDialog(this) == DialogResult.OK)
				{
					matchInfo = serverMatchForm.matchInfo;
					StartServerMatch();
				}
			}
		}

		private void serverMatchDenouToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The last two arguments (isFloodgate and isDenou) are both true here, unlike the
			// plain server match.
			using (ServerMatchForm serverMatchForm = new ServerMatchForm(serverMatchDenouPref, autoSavePref, viewPref, engineList, isFloodgate: true, isDenou: true))
			{
				if (serverMatchForm.ShowDialog(this) == DialogResult.OK)
				{
					matchInfo = serverMatchForm.matchInfo;
					StartServerMatch();
				}
			}
		}

		private void tournamentToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// These empty lists are passed into the tournament dialog, and the same instances then
			// go to the result window, so both see the same players and pairings.
			List<Engine> enginePlayers = new List<Engine>();
			List<List<TournamentPair>> tournamentPairsTable = new List<List<TournamentPair>>();
			using (TournamentForm tournamentForm = new TournamentForm(tournamentPref, timePref, matchOptionPref, autoSavePref, engineList, enginePlayers, tournamentPairsTable))
			{
				if (tournamentForm.ShowDialog(this) == DialogResult.Cancel)
				{
					return;
				}
				matchInfo = tournamentForm.matchInfo;
				tournamentResultForm.SetTournament(enginePlayers, tournamentPairsTable, tournamentForm.GetGauntletEngine());
			}
			// The result window is opened through its menu handler so that the check mark stays in
			// step. It is restored if minimized and otherwise brought to the front before the
			// tournament begins.
			if (!tournamentResultToolStripMenuItem.Checked)
			{
				tournamentResultToolStripMenuItem_Click(null, null);
			}
			if (tournamentResultForm.WindowState == FormWindowState.Minimized)
			{
				tournamentResultForm.WindowState = FormWindowState.Normal;
			}
			else
			{
				tournamentResultForm.Select();
			}
			StartTournament();
		}

		private void makeGameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (MakeGameForm makeGameForm = new MakeGameForm(makeGamePref))
			{
				if (makeGameForm.ShowDialog(this) == DialogResult.Cancel)
				{
					return;
				}
			}
			// Validation uses MakeGame mode. If no moves exist, the current position becomes the
			// start position, as in the edit and match handlers.
			string errMsg;
			if ((errMsg = kyokumen.IsPositionValid(BoardMode.MakeGame)) != null)
			{
				MessageBox.Show(errMsg, Resources.Stop, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			if (kyokumenList.Count == 0)
			{
				kyokumen.Comment = commentRichTextBox.Text;
				InitializeBoard();
			}
			else if (makeGamePref.MakeBranch)
			{
				// In branch mode, if the current position follows a trailing null move, the
				// selection steps back to the entry before it so that new moves start from a
				// playable position.
				if (tesu > 0 && moveList[tesu - 1].IsNullMove)
				{
					kifuListBox.SelectedIndex = kifuListBox.Items.Count - 2;
				}
			}
			else
			{
				// Without branching, the record is cut after the current move (or at a trailing
				// null move, as in the match handler) and all stale analysis displays are reset.
				int startTesu = tesu + 1;
				if (tesu > 0 && moveList[tesu - 1].IsNullMove)
				{
					startTesu = tesu;
				}
				RemoveRangeKyokumen(startTesu, deleteList: true, selectLast: true);
				seriesLabel.Text = "";
				infoViewControl[0].ClearAllInfo();
				infoViewControl[1].ClearAllInfo();
				graphControl.Init(16);
				analyzeGameResultForm.ClearAllInfo();
			}
			SetBoardMode(BoardMode.MakeGame);
			possibleMoves = kyokumen.MakeLegalMoves(possibleMoveArray);
		}

		private void analyzeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (ProblemForm problemForm = new ProblemForm(analyzePref, engineList, null, true))
			{
				DialogResult dialogResult = problemForm.ShowDialog(this);
				// The toolbar tooltip is refreshed whenever the dialog reports its settings as
				// adopted, even if it was closed with Cancel. Only OK starts the analysis.
				if (problemForm.IsAdopted())
				{
					toolAnalyzeButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.AnalyzeToolTip, analyzePref);
				}
				if (dialogResult == DialogResult.OK)
				{
					StartAnalyze();
				}
			}
		}

		private void analyzeGameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (AnalyzeGameForm analyzeGameForm = new AnalyzeGameForm(analyzeGamePref, engineList, null))
			{
				DialogResult dialogResult = analyzeGameForm.ShowDialog(this);
				if (analyzeGameForm.IsAdopted())
				{
					toolAnalyzeGameButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.AnalyzeGameToolTip, analyzeGamePref);
				}
				if (dialogResult == DialogResult.OK)
				{
					StartAnalyzeGame();
				}
			}
		}

		private void consecutiveAnalyzeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The dialog adds the chosen kifu files to this list. An empty list after OK only
			// shows a message and starts nothing.
			List<string> paths = new List<string>();
			using (AnalyzeGameForm analyzeGameForm = new AnalyzeGameForm(analyzeGamePref, engineList, paths))
			{
				DialogResult dialogResult = analyzeGameForm.ShowDialog(this);
				if (analyzeGameForm.IsAdopted())
				{
					toolAnalyzeGameButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.AnalyzeGameToolTip, analyzeGamePref);
				}
				if (dialogResult == DialogResult.Cancel)
				{
					return;
				}
			}
			if (paths.Count == 0)
			{
				MessageBox.Show(Resources.NoTargetFile, Resources.ConsecutiveAnalyze, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			SetBoardMode(BoardMode.AnalyzeGame);
			if (infoViewPanel2.Visible)
			{
				infoViewPanel2.Hide();
				ChangeInfoViewSize();
			}
			infoViewControl[0].ClearAllInfo();
			infoViewControl[1].ClearAllInfo();
			analyzeGameInfo = new AnalyzeGameInfo(paths, 0);
			// The series timer runs at 5000 ms between games in batch game analysis, compared with
			// 1000 ms between problems in batch solving.
			seriesTimer.Interval = 5000;
			AnalyzeNextGame();
		}

		private void problemToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (ProblemForm problemForm = new ProblemForm(problemPref, engineList, null, false))
			{
				DialogResult dialogResult = problemForm.ShowDialog(this);
				if (problemForm.IsAdopted())
				{
					toolProblemButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.ProblemToolTip, problemPref);
				}
				if (dialogResult == DialogResult.OK)
				{
					StartSolveProblem();
				}
			}
		}

		private void consecutiveProblemToolStripMenuItem_Click(object sender, EventArgs e)
		{
			List<string> paths = new List<string>();
			int limitTime;
			using (ProblemForm problemForm = new ProblemForm(problemPref, engineList, paths, false))
			{
				DialogResult dialogResult = problemForm.ShowDialog(this);
				if (problemForm.IsAdopted())
				{
					toolProblemButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.ProblemToolTip, problemPref);
				}
				if (dialogResult == DialogResult.Cancel)
				{
					return;
				}
			}
			if (paths.Count == 0)
			{
				MessageBox.Show(Resources.NoTargetFile, Resources.ConsecutiveProblem, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			problemInfo = new ProblemInfo(show: false, paths);
			// An unlimited-time setting is passed to the message header as a limit of 0.
			limitTime = (problemPref.IsInfinite ? 0 : problemPref.LimitTime);
			problemInfo.SearchPath = problemPref.SearchPath;
			problemInfo.MakeConsecutiveMessageHeader(problemPref.Engine.NameWithSuffix, limitTime, problemPref.SavedType);
			SetBoardMode(BoardMode.Problem);
			if (infoViewPanel2.Visible)
			{
				infoViewPanel2.Hide();
				ChangeInfoViewSize();
			}
			infoViewControl[0].ClearAllInfo();
			infoViewControl[1].ClearAllInfo();
			seriesTimer.Interval = 1000;
			SolveNextProblem();
		}

		private void manageEngineToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (EngineManageForm engineManageForm = new EngineManageForm(engineList))
			{
				engineManageForm.ShowDialog(this);
			}
			// Engines may have been renamed, edited or removed in the dialog. Each feature
			// preference with a non-empty engine path is matched against the updated list and its
			// tooltip is refreshed. The list is then saved.
			if (!analyzePref.Engine.Path.Equals(""))
			{
				analyzePref.Engine = PathUtil.GetEngineFromList(analyzePref.Engine, engineList);
				toolAnalyzeButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.AnalyzeToolTip, analyzePref);
			}
			if (!analyzeGamePref.Engine.Path.Equals(""))
			{
				analyzeGamePref.Engine = PathUtil.GetEngineFromList(analyzeGamePref.Engine, engineList);
				toolAnalyzeGameButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.AnalyzeGameToolTip, analyzeGamePref);
			}
			if (!problemPref.Engine.Path.Equals(""))
			{
				problemPref.Engine = PathUtil.GetEngineFromList(problemPref.Engine, engineList);
				toolProblemButton.ToolTipText = ToolTipUtil.GetToolTipText(Resources.ProblemToolTip, problemPref);
			}
			XMLUtil.SaveEnginePreference(engineList);
		}

		private void rotateBoardViewToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Ignored while a piece is being dragged. The base bitmap is rebuilt for the new
			// orientation. Edit mode also gets fresh drawing and drag-background bitmaps at the
			// picture box's current size.
			if (!IsKomaMovingWithMouse())
			{
				isBoardViewRotated = !isBoardViewRotated;
				rotateBoardViewToolStripMenuItem.Checked = isBoardViewRotated;
				MakeBaseBitmap();
				if (boardMode == BoardMode.Edit)
				{
					currentBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);
					movingBackBitmap = new Bitmap(boardPictureBox.Width, boardPictureBox.Height);
				}
				DrawCurrentBitmap();
			}
		}

		private void gameResultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The result dialog is refilled only when the list has changed since it was last
			// filled, and the flag is cleared so later opens reuse the existing contents.
			if (isGameResultListModified)
			{
				gameResultForm.SetupForm(gameResultList);
				isGameResultListModified = false;
			}
			if (gameResultForm.ShowDialog(this) == DialogResult.OK)
			{
				gameResultForm.GetKifuAndScore(out var path, out var score);
				OpenKifuAndScore(path, score);
			}
		}

		private void viewPrefFormToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// These values are recorded before the dialog runs, so the code can compare afterwards
			// and redraw only what changed.
			bool highlightLastMove = viewPref.HighlightLastMove;
			KomaType komaType = viewPref.KomaType;
			int boardNum = viewPref.BoardNum;
			InfoViewLocation infoViewLocation = viewPref.InfoViewLocation;
			using (ViewPrefForm viewPrefForm = new ViewPrefForm(viewPref, komaotoTempPath, boardBitmaps, komaBitmaps))
			{
				if (viewPrefForm.ShowDialog(this) == DialogResult.Cancel)
				{
					return;
				}
			}
			SetupEditMenu();
			ReplaySpeedToInterval();
			// During an animation, only flags are set for the animation code to act on. Otherwise
			// the base bitmap is rebuilt only when the board type changed, and a plain redraw
			// covers highlight and piece-type changes.
			if (animationInfo.AnimatingNow)
			{
				animationInfo.IsBoardTypeChanged = viewPref.BoardNum != boardNum;
				animationInfo.IsKomaTypeChanged = viewPref.KomaType != komaType;
			}
			else if (viewPref.BoardNum != boardNum || viewPref.HighlightLastMove != highlightLastMove || viewPref.KomaType != komaType)
			{
				if (viewPref.BoardNum != boardNum)
				{
					MakeBaseBitmap();
				}
				DrawCurrentBitmap();
			}
			if (boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.HumanToEngine)
			{
				if (viewPref.HideEngineInfo)
				{
					commentGroupBox.Hide();
					infoViewPanel1.Hide();
					graphPanel.Hide();
				}
				else
				{
					commentGroupBox.Show();
					infoViewPanel1.Show();
					graphPanel.Show();
				}
			}
			if (viewPref.InfoViewLocation != infoViewLocation && boardMode == BoardMode.Match && matchInfo.MatchType == MatchType.EngineToEngine)
			{
				SetInfoViewLocation();
			}
			// Cuts the list to the new limit by dropping entries from the front. For example, 105
			// entries with a limit of 100 removes the first 5, and the result dialog is marked for
			// refilling.
			if (gameResultList.Count > viewPref.GameResultLimitCount)
			{
				gameResultList.RemoveRange(0, gameResultList.Count - viewPref.GameResultLimitCount);
				isGameResultListModified = true;
			}
		}

		private void tournamentResultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The menu check mark tracks the window's visibility, and each click flips both
			// together.
			if (tournamentResultToolStripMenuItem.Checked)
			{
				tournamentResultForm.Hide();
				tournamentResultToolStripMenuItem.Checked = false;
			}
			else
			{
				tournamentResultForm.Show();
				tournamentResultToolStripMenuItem.Checked = true;
			}
		}

		private void analyzeGameResultToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (analyzeGameResultToolStripMenuItem.Checked)
			{
				analyzeGameResultForm.Hide();
				analyzeGameResultToolStripMenuItem.Checked = false;
			}
			else
			{
				analyzeGameResultForm.Show();
				analyzeGameResultToolStripMenuItem.Checked = true;
			}
		}

		private void debugFormToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Ignored while a piece is being dragged, like the view rotation.
			if (!IsKomaMovingWithMouse())
			{
				if (debugFormToolStripMenuItem.Checked)
				{
					debugForm.Hide();
					debugFormToolStripMenuItem.Checked = false;
				}
				else
				{
					debugForm.Show();
					debugFormToolStripMenuItem.Checked = true;
				}
			}
		}

		private void versionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (AboutForm aboutForm = new AboutForm())
			{
				aboutForm.ShowDialog(this);
			}
		}

		private void toolOpenButton_Click(object sender, EventArgs e)
		{
			openToolStripMenuItem_Click(sender, e);
		}

		private void toolSaveButton_Click(object sender, EventArgs e)
		{
			saveToolStripMenuItem_Click(sender, e);
		}

		private void toolLogoutButton_Click(object sender, EventArgs e)
		{
			// Has an effect only during a server match. An engine player is told to quit before
			// LOGOUT is sent. The button is then disabled and the logout timer is started. For
			// floodgate matches, the keep-alive timer is stopped.
			if (IsServerMatch())
			{
				if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					SendToEngine(0, "quit");
				}
				SendToNetwork("LOGOUT");
				logoutTimer.Start();
				toolLogoutButton.Enabled = false;
				if (matchInfo.IsFloodgate)
				{
					keepAliveTimer.Stop();
				}
			}
		}

		/// <summary>
		/// Resigns a match, or ends the game being built in MakeGame mode with a resignation. Any
		/// other mode, or a piece drag in progress, does nothing.
		/// </summary>
		private void toolResignButton_Click(object sender, EventArgs e)
		{
			if (IsKomaMovingWithMouse())
			{
				return;
			}
			if (boardMode == BoardMode.Match)
			{
				// Against a network opponent the resignation is sent first. The local recording
				// below runs only when IsHumanMatchWithoutServer holds.
				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					SendToNetwork("%TORYO");
				}
				if (IsHumanMatchWithoutServer())
				{
					SetGameEndInfo(EndReason.Resign);
					AddNullMove(NullMoveType.TORYO);
					SaveKifuIfAuto();
					AddGameResult();
					if (matchInfo.MatchType == MatchType.HumanToEngine)
					{
						SendFinishToEngine();
					}
					else if (matchInfo.MatchType == MatchType.HumanToNetwork && matchInfo.IsP2P && !matchInfo.IsP2PServer)
					{
						SendToNetwork("LOGOUT");
						logoutTimer.Start();
					}
					SetBoardMode(BoardMode.Normal);
					resultTimer.Start();
				}
			}
			else
			{
				if (boardMode != BoardMode.MakeGame)
				{
					return;
				}
				if (makeGamePref.MakeBranch)
				{
					// At the end of the record, the resignation is simply appended. From an
					// earlier position it becomes a branch: an existing variation with the same
					// resignation at that point is reused, and otherwise a new variation is
					// created from the ancestor line.
					if (tesu == moveList.Count)
					{
						AddNullMove(NullMoveType.TORYO, 0, redrawTimeInfo: false);
					}
					else
					{
						Te nullMove = new Te(NullMoveType.TORYO, kyokumen.Turn);
						int startTesu = tesu + 1;
						int sameKifuInfoNum = KifuInfoUtil.GetSameKifuInfoNum(kifuInfoList, kifuInfoList[currKifuInfoNum], startTesu, nullMove);
						if (sameKifuInfoNum != -1)
						{
							SetCurrentKifuInfoList(sameKifuInfoNum, redrawKifuListBox: true, selectPrevIfNullMoveIsLast: false, 1, 0);
						}
						else
						{
							KifuInfo kifuInfo = new KifuInfo(kifuInfoList[currKifuInfoNum].FindAncestorKifuInfo(startTesu - 1), startTesu);
							// The new variation is inserted at the index computed from the current
							// one and made current. The moves after startTesu are then cut from
							// the working lists before the resignation is appended.
							currKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, currKifuInfoNum, startTesu);
							kifuInfoList.Insert(currKifuInfoNum, kifuInfo);
							kifuInfo.ApplyTo(ref kyokumenList, ref moveList, ref timeList);
							RemoveRangeKyokumen(startTesu, deleteList: false, selectLast: false);
							AddNullMove(NullMoveType.TORYO, 0, redrawTimeInfo: false);
							// The new branch's last list entry gets a "*" suffix.
							string item = (string)kifuListBox.Items[kifuListBox.Items.Count - 1];
							item += "*";
							kifuListBox.Items[kifuListBox.Items.Count - 1] = item;
						}
						graphControl.ChangeShowMoves(moveList, tesu);
						analyzeGameResultForm.ChangeShowMoves(moveList, tesu);
					}
				}
				else
				{
					AddNullMove(NullMoveType.TORYO, 0, redrawTimeInfo: false);
					// The flag is set before the selection is changed so that the selection change
					// is let through.
					isSelectedIndexChangeable = true;
					kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
				}
				SetBoardMode(BoardMode.Normal);
				// In branch mode the last entry is selected again after the switch back to Normal
				// mode.
				if (makeGamePref.MakeBranch)
				{
					kifuListBox.SelectedIndex = kifuListBox.Items.Count - 1;
				}
			}
		}
	}
}
