/*
 * Runs the game clock on each timer tick, and also the one-shot timers that carry out follow-up
 * work: the result dialog, logout, the next game of a series and the next tournament pair. The
 * same partial class also checks for updates, resizes the window and panels when the board scale
 * changes, and loads game records (kifu) from files, strings or SFEN lists. Loading fills the
 * shared game state fields kifuInfoList, kyokumenList, moveList and timeList, and the board, table
 * and graph views are then refreshed from them. Most one-shot handlers stop their own timer before
 * doing anything else, so each fires once per Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Foundation;
using AppKit;
using CoreGraphics;
using System.Drawing;
using ObjCRuntime;
using System.Timers;
using Path = System.IO.Path;
using Timer = System.Timers.Timer;
using System.Linq;

namespace ShogidokoroMac.Base.lproj {
	[Register ("MainViewController")]
	public partial class MainViewController : NSViewController,INSSplitViewDelegate {
		/// <summary>
		/// Clock tick handler. In a match it works out the remaining time of the side to move and
		/// updates that side's labels. It may then play a countdown voice and declare a timeout
		/// loss. In problem and analysis modes it only reports the elapsed count.
		/// </summary>
		private void byoTimer_Tick (NSTimer timer)
		{
			// ByoCount is the count of ticks on the current turn. It is subtracted from the stored
			// available and spent times, so the labels count down without changing either stored
			// value.
			timeInfo.ByoCount ++;
			if(boardMode == BoardMode.Match) {
				int byoyomiBankrupt = 0;
				int time = 0;
				if(kyokumen.IsTurnSente == true) {
					// The remaining time is the allotted time minus the time already spent minus
					// this turn's ticks. TimeSpan reads it as seconds.
					time = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime - timeInfo.ByoCount;
					if(matchInfo.AddTimeType == AddTimeType.Increment)
					{
						// Under increment timing, one increment is credited per full pair of moves
						// played, plus one for the current move. Example: 600 available, 100
						// spent, 5 ticks, increment 10 and 7 moves gives 600-100-5+10*3+10 = 535.
						time += matchInfo.SenteIncrementTime*(moveList.Count / 2);
						time += matchInfo.SenteIncrementTime;
					}
					else if(time < 0 && matchInfo.AddTimeType == AddTimeType.Byoyomi) {
						// Once the main time is used up, the overrun counts as elapsed byoyomi. It
						// is capped at this turn's tick count. Example: 600 available, 590 spent
						// and 25 ticks gives -15, so 15 seconds of byoyomi are gone and the clock
						// shows zero.
						byoyomiBankrupt = -time;
						if(byoyomiBankrupt > timeInfo.ByoCount) byoyomiBankrupt = timeInfo.ByoCount;
						if(matchInfo.AddTimeType == AddTimeType.Byoyomi) {
							time = 0;
						}
						else {
							time += timeInfo.ByoCount;
							if(time > 0) time = 0;
						}
					}
					// Under no-add timing, time is not clamped, so it can go negative.
					senteTimeLabel.StringValue = new TimeSpan(0, 0, time).ToString();
					if(byoyomiBankrupt > 0) {
						// Shown as elapsed byoyomi over total byoyomi, for example "15/30". The
						// label is only rewritten while byoyomi is being consumed.
						senteByoyomiLabel.StringValue = string.Format("{0}/{1}", byoyomiBankrupt, matchInfo.SenteByoyomiTime);
					}
				}
				else {
					// Mirror of the sente branch above, using gote's times and labels.
					time = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime - timeInfo.ByoCount;
					if(matchInfo.AddTimeType == AddTimeType.Increment)
					{
						time += matchInfo.GoteIncrementTime*(moveList.Count / 2);
						time += matchInfo.GoteIncrementTime;
					}
					else if(time < 0 && matchInfo.AddTimeType == AddTimeType.Byoyomi) {
						byoyomiBankrupt = -time;
						if(byoyomiBankrupt > timeInfo.ByoCount) byoyomiBankrupt = timeInfo.ByoCount;
						if(matchInfo.AddTimeType == AddTimeType.Byoyomi) {
							time = 0;
						}
						else {
							time += timeInfo.ByoCount;
							if(time > 0) time = 0;
						}
					}
					goteTimeLabel.StringValue = new TimeSpan(0, 0, time).ToString();
					if(byoyomiBankrupt > 0) {
						goteByoyomiLabel.StringValue = string.Format("{0}/{1}", byoyomiBankrupt, matchInfo.GoteByoyomiTime);
					}
				}
				if(viewPref.PlayByoyomiVoice) {
					if((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente == true) ||
					    (matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote == true))
					{
						// Voice clips are chosen by index from the language-specific path array.
						// Indices 0 to 10 are used for single counts, 11 to 13 for tens, and 16
						// and 17 for the Japanese alternatives noted below.
						string[] voiceTempPath = isJapanese ? jVoiceTempPath : eVoiceTempPath;
						string voicePath = null;
						int byoyomiTime = (kyokumen.IsTurnSente == true) ? matchInfo.SenteByoyomiTime : matchInfo.GoteByoyomiTime;
						// Byoyomi countdown voices are only played when the byoyomi length is a
						// multiple of 10 between 10 and 60. With any other length, the only voice
						// path is the increment branch below.
						if(byoyomiTime >= 10 && byoyomiTime <= 60 && byoyomiTime % 10 == 0) {
							if(byoyomiTime - byoyomiBankrupt < 10 && byoyomiBankrupt <= byoyomiTime) {
								// This covers the last ten seconds. The index is the elapsed
								// byoyomi reduced into the range 1 to 10: with 30 seconds of
								// byoyomi, 21 elapsed gives 21-20 = 1, 25 gives 5 and 30 gives
								// 30-20 = 10. At 0 elapsed, the remaining time is at least 10, so
								// no voice plays.
								voicePath = voiceTempPath[byoyomiBankrupt - (byoyomiBankrupt - 1) / 10 * 10];
							}
							else if((byoyomiBankrupt >= 10 && (byoyomiTime - byoyomiBankrupt == 10 || byoyomiTime - byoyomiBankrupt == 20)) ||
							         (byoyomiBankrupt == 30 && byoyomiTime == 60)) {
								// This announces whole tens when 10 or 20 seconds remain, or at 30
								// seconds into a 60-second byoyomi. Example: 30 seconds of byoyomi
								// with 10 elapsed gives index 11, with 20 elapsed index 12, and 60
								// with 30 elapsed gives 13.
								voicePath = voiceTempPath[byoyomiBankrupt / 10 + 10];
							}
						}
						else {
							if(matchInfo.AddTimeType == AddTimeType.Increment) {
								// Increment games announce 30 and 20 seconds left, and every
								// second from 10 down to 0. A negative remaining time matches
								// neither inner branch, so nothing plays.
								if(time == 30 || time == 20 || time <= 10) {
									if(0 <= time && time <= 10)
									{
										if(isJapanese && time == 4) {
											voicePath = voiceTempPath[16]; // "よん"
										}
										else if(isJapanese && time == 7) {
											voicePath = voiceTempPath[17]; // "なな"
										}
										else {
											voicePath = voiceTempPath[time];
										}
									}
									else if(time > 10) {
										// 20 maps to index 12 and 30 to index 13, the same tens
										// slots used by byoyomi.
										voicePath = voiceTempPath[time / 10 + 10];
									}
								}
							}
						}
						// A missing clip file is skipped silently instead of failing the tick.
						if(voicePath != null && File.Exists(voicePath)) {
							new NSSound(voicePath, false).Play();
						}
					}
				}
				// 持ち時間切れ負け判定
				if(matchOptionPref.LoseTimeout && !IsServerMatch() &&
					(!IsNetworkMatch() ||
					 (matchInfo.SentePlayerType != PlayerType.Network && kyokumen.IsTurnSente) ||
					 (matchInfo.GotePlayerType != PlayerType.Network && kyokumen.IsTurnGote)) &&
					((matchInfo.AddTimeType == AddTimeType.NoAdd && time <= 0) ||
					 (matchInfo.AddTimeType == AddTimeType.Byoyomi &&
					  ((kyokumen.IsTurnSente && byoyomiBankrupt >= matchInfo.SenteByoyomiTime) ||
					   (kyokumen.IsTurnGote && byoyomiBankrupt >= matchInfo.GoteByoyomiTime))) ||
					 (matchInfo.AddTimeType == AddTimeType.Increment && time <= 0))) {
					// The loss applies only when the option is on, it is not a server match, and
					// the side to move is not a remote network player. The trigger is no-add or
					// increment time at or below zero, or elapsed byoyomi reaching the full
					// byoyomi length. In a local human game on the human's turn, any piece still
					// being dragged is dropped first.
					if(IsHumanMatchWithoutServer()) {
						if((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente) ||
						    (matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote)) {
							// 持ち時間切れのとき駒の移動を中止する
							if(IsKomaMovingWithMouse()) {
								boardView.StopMovingKomaWithMouse();
							}
						}
					}
					// The order matters. The end reason and the time-up null move are recorded
					// before the comment is set, the kifu is auto-saved and the result is tallied.
					// As a result, the saved record already contains the ending.
					SetGameEndInfo(EndReason.Timeup);
					AddNullMove(NullMoveType.TIME_UP);
					SetCommentText(Properties.Resources.EndCommentTimeout);
					updateCommentButton_Click(null);
					SaveKifuIfAuto();
					AddGameResult();
					if(IsEngineMatch()) {
						SendFinishToEngine();
					}
					if(IsHumanMatchWithoutServer()) {
						SetBoardMode(BoardMode.Normal);
						// The result dialog is not shown inside this tick. It is started from a
						// one-shot timer 0.1 seconds later, after the board has gone back to
						// normal mode.
						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
					}
					else {
						UpdateSeriesInfo();
					}
					if(IsNetworkMatch()) {
						// The opponent is told about the timeout. A human client that is not the
						// P2P host also sends LOGOUT, and leaves the socket open for two seconds
						// before logoutTimer closes it. The early return skips nothing further in
						// this method.
						SendToNetwork("%TIME_UP");
						if(IsHumanMatchWithoutServer() && ! matchInfo.IsP2PServer) {
							SendToNetwork("LOGOUT");
							TimerUtil.Start(ref logoutTimer, false, 2.0, logoutTimer_Tick);
							return;
						}
					}
				}
			}
			else if(boardMode == BoardMode.Problem || boardMode == BoardMode.Analyze || boardMode == BoardMode.AnalyzeGame) {
				// Outside matches, the tick count is shown as the time spent on the current turn.
				SetCurrentTebanTime(timeInfo.ByoCount);
			}
		}
		
		/// <summary>
		/// One-shot: stops itself, then shows the match result message stored by the end-of-game
		/// code.
		/// </summary>
		private void resultTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref resultTimer);
			AlertUtil.Show (Properties.Resources.GameFinished, matchInfo.ResultMessage);
		}
		
		/// <summary>
		/// One-shot: the problem result alert depends on problemInfo.ShowMessage, but the spent
		/// time is refreshed either way.
		/// </summary>
		private void problemResultTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref problemResultTimer);
			if(problemInfo.ShowMessage)
				AlertUtil.Show (Properties.Resources.MateProblem, problemInfo.ResultMessage);
			ShowCurrentSpentTime ();
		}
		
		/// <summary>
		/// One-shot: kills the child process if it is still alive, then turns the analyze button
		/// back on if it was disabled.
		/// </summary>
		private void quitTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref quitTimer);
			KillProcessIfAlive ();
			if(! toolAnalyzeButton.Enabled)
				toolAnalyzeButton.Enabled = true;
		}
		
		/// <summary>
		/// One-shot follow-up to a sent LOGOUT: closes the TCP connection and returns the board to
		/// normal mode.
		/// </summary>
		private void logoutTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref logoutTimer);
			CloseTCPIfOpen ();
			if(boardMode != BoardMode.Normal)
				SetBoardMode (BoardMode.Normal);
		}

		/// <summary>
		/// Repeating: this handler never stops its own timer, so a single space goes to the network
		/// on every tick while the timer runs.
		/// </summary>
		private void keepAliveTimer_Tick (NSTimer timer)
		{
			SendToNetwork (" ");
		}

		private void reLoginTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref reLoginTimer);
			StartServerMatch ();
		}
		
		/// <summary>
		/// One-shot: advances to the next game of a series. The board mode decides which index is
		/// advanced: engine-vs-engine or P2P client matches, game analysis, or problem solving. In
		/// any other combination the timer just stops.
		/// </summary>
		private void seriesTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref seriesTimer);
			if(boardMode == BoardMode.Match) {
				if(matchInfo.MatchType == MatchType.EngineToEngine) {
					matchInfo.CurrGameIndex ++;
					DoNextEngineToEngineMatch ();
				}
				else if(matchInfo.MatchType == MatchType.EngineToNetwork &&
					    matchInfo.IsP2P && ! matchInfo.IsP2PServer) {
					matchInfo.CurrGameIndex ++;
					ReadyNextP2PMatch ();
				}
			}
			else if(boardMode == BoardMode.AnalyzeGame) {
				analyzeGameInfo.CurrGameIndex ++;
				AnalyzeNextGame ();
			}
			else if(boardMode == BoardMode.Problem) {
				problemInfo.CurrGameIndex ++;
				SolveNextProblem ();
			}
		}
		
		private void tournamentTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop (ref tournamentTimer);
			// Only a pair in the Ready state is started. Its two engines become the match's
			// players, and it is marked Playing before the match starts so it is not picked up
			// again. If no pair is ready, nothing happens.
			var pair = tournamentResultViewController.FindTournamentPair (TournamentPairMode.Ready);
			if(pair != null) {
				matchInfo.HumanEngines[0] = new HumanEngine (pair.Engine1);
				matchInfo.HumanEngines[1] = new HumanEngine (pair.Engine2);
				pair.Mode = TournamentPairMode.Playing;
				StartTournamentPair ();
				tournamentResultViewController.UpdatePairListView (pair.Round, pair.Index);
			}
		}
		
		/// <summary>
		/// Fetches the latest version and shows the update window modally. An Intel build running
		/// on a non-Intel CPU is offered the switch whenever that is available, without any version
		/// comparison. Otherwise the fetched version must be greater than the bundle's short
		/// version string.
		/// </summary>
		private async void CheckUpdateAsync() {
			string newVersionStr = await UpdateUtil.GetVersionAsync();
			if(string.IsNullOrEmpty(newVersionStr)) {
				return;
			}
			bool isIntelToAppleArmMode = false;
			if(CPUUtil.IsIntelApplication() && ! CPUUtil.IsIntelCPU()) {
				isIntelToAppleArmMode = await UpdateUtil.CanUpdateIntelToAppleAsync();
			}
			if(! isIntelToAppleArmMode) {
				string currVersionStr = (string)(NSString)NSBundle.MainBundle.InfoDictionary[new NSString("CFBundleShortVersionString")];
				if(! VersionUtil.GreaterThan(newVersionStr, currVersionStr)) {
					return;
				}
			}
			// The offer is dropped, not delayed, if the board is busy, another modal or sheet is
			// up, or the window is hidden.
			if(boardMode != BoardMode.Normal ||
			   NSApplication.SharedApplication.ModalWindow != null ||
			   View.Window.AttachedSheet != null || ! View.Window.IsVisible) {
				return;
			}
			using (NSWindowController windowController =
			       StoryboardUtil.GetWindowController("Update")) {
				NSWindow window = windowController.Window;
				var viewController = window.ContentViewController as UpdateViewController;
				viewController.Init(newVersionStr);
				if(isIntelToAppleArmMode) {
					viewController.SetIntelToApple();
				}
				int ret = (int)NSApplication.SharedApplication.RunModalForWindow(window);
				window.Close();
				// A result of 1 means the user accepted. The shell script path is kept on this
				// controller before the app terminates.
				if(ret == 1) {
					this.shellScriptPath = viewController.shellScriptPath;
					NSApplication.SharedApplication.Terminate(this);
				}
			}
		}
		
		/// <summary>
		/// Re-applies the board scale after the window enters or leaves the zoomed state. Scale 0
		/// is the fallback whenever a remembered scale's minimum window size no longer fits. -1 for
		/// the maximized scale means none is remembered.
		/// </summary>
		private void ChangeBoardScale(bool isZoomed) {
			CGRect workingArea = ScreenUtil.GetWorkingArea(View.Window);
			if(! isZoomed) {
				// In a normal window, the limit is the screen's working area. If the remembered
				// scale is too big for it, both remembered scales are reset.
				if(boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Width > workingArea.Width ||
				    boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Height > workingArea.Height) {
					windowMaximizedBoardScaleNum = -1;
					normalWindowBoardScaleNum = 0;
				}
			}
			if(isZoomed) {
				if(windowMaximizedBoardScaleNum != -1) {
					// When zoomed, the maximized scale is checked against the zoomed frame itself,
					// and then the normal scale against the working area.
					if(boardScaleInfos[windowMaximizedBoardScaleNum].WindowMinSize.Width > View.Window.Frame.Width ||
					    boardScaleInfos[windowMaximizedBoardScaleNum].WindowMinSize.Height > View.Window.Frame.Height) {
						windowMaximizedBoardScaleNum = 0;
						normalWindowBoardScaleNum = 0;
					}
				}
				if(boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Width > workingArea.Width ||
				    boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Height > workingArea.Height) {
					normalWindowBoardScaleNum = 0;
				}
			}
			// The minimum size always follows the normal-window scale, even while zoomed, so
			// leaving the zoomed state cannot shrink the window below that scale.
			View.Window.MinSize = boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize;
			if(! isZoomed) {
				if(View.Window.MinSize.Width > View.Window.Frame.Width || View.Window.MinSize.Height > View.Window.Frame.Height) {
					// If the restored window is smaller than the new minimum, it is resized up to
					// exactly the minimum while keeping its origin.
					CGPoint origin = new CGPoint(View.Window.Frame.Left, View.Window.Frame.Top);
					CGRect frame = new CGRect(origin, View.Window.MinSize);
					View.Window.SetFrame(frame, false);
				}
			}
			if(isZoomed && windowMaximizedBoardScaleNum != -1) {
				boardScaleNum = windowMaximizedBoardScaleNum;
			}
			else {
				boardScaleNum = normalWindowBoardScaleNum;
			}
			SetCurrentBoardScaleInfo();
			// Board and panel layout is only redone for scales above 0.
			if(boardScaleNum != 0) {
				boardView.SetFrameSize(currBoardScaleInfo.BoardViewSize);
				nameTimeView.SetFrameOrigin(new CGPoint(boardView.Frame.Right + Const.PanelGap, nameTimeView.Frame.Top));
				// The graph split view fills the width to the right of the board. Its height is
				// the board height minus the name/time panel and half a panel gap.
				int graphSplitViewLeft = (int)(boardView.Frame.Right + Const.PanelGap);
				CGRect frame2 = new CGRect(
					new CGPoint(graphSplitViewLeft, this.graphSplitView.Frame.Top),
					new CGSize(View.Frame.Width - graphSplitViewLeft, boardView.Frame.Height - (nameTimeView.Frame.Height + Const.PanelGap / 2)));
				this.graphSplitView.Frame = frame2;
				ChangeInfoViewSize();
				boardView.SetBoardParts();
				boardView.RedrawCurrentImage();
			}
			// A divider distance is accepted if it lies between the scale-0 default minus 80 and
			// the split view height minus the minimum graph height minus 1. Anything outside that
			// range falls back to the current scale's default.
			int graphMaxHeight = (int)this.graphSplitView.Frame.Height - (Const.GraphMinHeight + 1);
			int defaultDistance = boardScaleInfos[0].SplitterDefaultDistance - 80;
			int distance = !isZoomed ? viewPref.GraphSplitDistance : viewPref.WindowMaximizedGraphSplitDistance;
			if(distance < defaultDistance || distance > graphMaxHeight)
                distance = currBoardScaleInfo.SplitterDefaultDistance;
			this.graphSplitView.SetPositionOfDivider(distance, 0);

			if(isZoomed) {
				// The normal-window distance from preferences is saved into that scale's info so
				// it can be restored when the window leaves the zoomed state.
				boardScaleInfos[normalWindowBoardScaleNum].GraphSplitDistance = viewPref.GraphSplitDistance;
			}
		}
		
		/// <summary>
		/// newBoardScaleNum of 0 or more selects a scale explicitly. -1 picks the largest scale
		/// that fits the current frame, and -2 resets to scale 0. Any other negative value skips
		/// the selection and re-applies the current scale's layout.
		/// </summary>
		public void ChangeBoardScale(int newBoardScaleNum) {
			bool isNormalWindow = newBoardScaleNum >= 0;
			CGRect workingArea = ScreenUtil.GetWorkingArea(View.Window);
			if(isNormalWindow) {
				// An explicit scale is refused, with a beep and a message, when its minimum window
				// size exceeds the working area (normal window) or the zoomed frame.
				string s = string.Format(Properties.Resources.CannotShowLargeBoard, boardScaleInfos[newBoardScaleNum].Percent);
				if(! View.Window.IsZoomed) {
					if(boardScaleInfos[newBoardScaleNum].WindowMinSize.Width > workingArea.Width ||
					    boardScaleInfos[newBoardScaleNum].WindowMinSize.Height > workingArea.Height) {
						AppKitFramework.NSBeep();
						AlertUtil.Show(Properties.Resources.Confirm, s);
						return;
					}
				}
				if(View.Window.IsZoomed) {
					if(boardScaleInfos[newBoardScaleNum].WindowMinSize.Width > View.Window.Frame.Width ||
					    boardScaleInfos[newBoardScaleNum].WindowMinSize.Height > View.Window.Frame.Height) {
						AppKitFramework.NSBeep();
						AlertUtil.Show(Properties.Resources.Confirm, s);
						return;
					}
				}
				if(View.Window.IsZoomed) {
					windowMaximizedBoardScaleNum = newBoardScaleNum;
				}
			}
			else if(newBoardScaleNum == -1) {
				int newWindowBoardScaleNum = 0;
				// Searches from the largest scale down to 1 for the first whose minimum size fits
				// the frame. If none fits, it falls back to 0.
				for(int i = boardScaleInfos.Length - 1; i > 0; i --) {
					if(boardScaleInfos[i].WindowMinSize.Width <= View.Window.Frame.Width &&
					    boardScaleInfos[i].WindowMinSize.Height <= View.Window.Frame.Height) {
						newWindowBoardScaleNum = i;
						break;
					}
				}
				// When zoomed, the maximized scale is clamped down to the fitting scale, or raised
				// to the current scale if below it. The current scale is kept as the normal-window
				// scale to restore later.
				if(View.Window.IsZoomed) {
					if(windowMaximizedBoardScaleNum == -1) {
						windowMaximizedBoardScaleNum = newWindowBoardScaleNum;
					}
					else if(windowMaximizedBoardScaleNum > newWindowBoardScaleNum) {
						windowMaximizedBoardScaleNum = newWindowBoardScaleNum;
					}
					else if(windowMaximizedBoardScaleNum < boardScaleNum) {
						windowMaximizedBoardScaleNum = boardScaleNum;
					}
					newBoardScaleNum = windowMaximizedBoardScaleNum;
					normalWindowBoardScaleNum = boardScaleNum;
				}
				else {
					// In a normal window, the result is the smaller of the remembered normal scale
					// and the largest fitting scale.
					if(normalWindowBoardScaleNum > newWindowBoardScaleNum) {
						newBoardScaleNum = newWindowBoardScaleNum;
					}
					else {
						newBoardScaleNum = normalWindowBoardScaleNum;
					}
				}
                // Nothing to do when the fitted scale is already in use.
                if(newBoardScaleNum == boardScaleNum) return;
			}
			else if(newBoardScaleNum == -2) {
				newBoardScaleNum = 0;
				windowMaximizedBoardScaleNum = -1;
				View.Window.MinSize = boardScaleInfos[0].WindowMinSize;
				if(! View.Window.StyleMask.HasFlag (NSWindowStyle.FullScreenWindow) ) {
					// Outside full screen, the window shrinks to the scale-0 minimum and is placed
					// with its origin Y at the working-area height minus that minimum height.
					View.Window.SetFrame(new CGRect(new CGPoint(View.Window.Frame.Left, workingArea.Height - boardScaleInfos[0].WindowMinSize.Height), boardScaleInfos[0].WindowMinSize), true);
					// 全ての盤面拡大率の位置を、盤面拡大率100%の位置と合わせる
					for(int i = 1; i < boardScaleInfos.Length; i ++) {
						boardScaleInfos[i].Frame = CGRect.Empty;
					}
				}
			}
			// The old scale is kept so its frame and divider distance can be saved, and so the
			// board size change can be measured.
			int oldBoardScaleNum = boardScaleNum;
			boardScaleNum = newBoardScaleNum;
			SetCurrentBoardScaleInfo();
			boardView.SetFrameSize(currBoardScaleInfo.BoardViewSize);
			nameTimeView.SetFrameOrigin(new CGPoint(boardView.Frame.Right + Const.PanelGap, nameTimeView.Frame.Top));
			CGSize boardSizeDiff = new CGSize(currBoardScaleInfo.BoardViewSize.Width - boardScaleInfos[oldBoardScaleNum].BoardViewSize.Width,
			    currBoardScaleInfo.BoardViewSize.Height - boardScaleInfos[oldBoardScaleNum].BoardViewSize.Height);
			if(isNormalWindow) {
				if(! View.Window.IsZoomed) {
					boardScaleInfos[oldBoardScaleNum].Frame = View.Window.Frame;
					CGSize windowSize;
					// A scale with no saved frame gets the current window size plus the board size
					// change. The result is clipped to the working area either way.
					if(currBoardScaleInfo.Frame.IsEmpty) {
						windowSize = new CGSize(View.Window.Frame.Width + boardSizeDiff.Width, View.Window.Frame.Height + boardSizeDiff.Height);
					}
					else {
						windowSize = currBoardScaleInfo.Frame.Size;
					}
					if(windowSize.Width > workingArea.Width) windowSize.Width = workingArea.Width;
					if(windowSize.Height > workingArea.Height) windowSize.Height = workingArea.Height;
					bool isSizeSameAsDisplayed;
					// When growing, the frame is set before the minimum size is raised; when
					// shrinking, the minimum is lowered first. This way the frame is never smaller
					// than the minimum. The origin Y is lowered by the board height change to keep
					// the upper edge in place.
					if(boardScaleNum > oldBoardScaleNum) {
						CGPoint origin = new CGPoint(View.Window.Frame.Left, View.Window.Frame.Top - (int)boardSizeDiff.Height);
						CGRect frame = new CGRect(origin, windowSize);
						// A grown frame that would extend past the working area is moved to the
						// working area's origin.
						if(! View.Window.IsZoomed && ! workingArea.Contains(frame)) {
							frame.Location = workingArea.Location;
						}
						isSizeSameAsDisplayed = View.Window.Frame.Size.Equals(frame.Size);
						View.Window.SetFrame(frame, true);
						View.Window.MinSize = currBoardScaleInfo.WindowMinSize;
					}
					else {
						View.Window.MinSize = currBoardScaleInfo.WindowMinSize;
						CGPoint origin = new CGPoint(View.Window.Frame.Left, View.Window.Frame.Top - (int)boardSizeDiff.Height);
						CGRect frame = new CGRect(origin, windowSize);
						isSizeSameAsDisplayed = View.Window.Frame.Size.Equals(frame.Size);
						View.Window.SetFrame(frame, true);
					}
					// ChangeInfoViewSize is only called here directly when the new frame has the
					// same size as the displayed one.
					if(isSizeSameAsDisplayed) {
						ChangeInfoViewSize();
					}
				}
				else {
					ChangeInfoViewSize();
				}
			}
			// Outside the zoomed state, the scale and resulting frame are remembered, so switching
			// back to this scale restores the same window frame.
			if(! View.Window.IsZoomed) {
				normalWindowBoardScaleNum = boardScaleNum;
				currBoardScaleInfo.Frame = View.Window.Frame;
			}
			// The old scale's divider position is saved before the split view is resized, so it
			// can be restored when that scale is chosen again.
			boardScaleInfos[oldBoardScaleNum].GraphSplitDistance = GetGraphSplitDistance();
			int graphSplitViewLeft = (int)(boardView.Frame.Right + Const.PanelGap);
			CGRect frame2 = new CGRect(
				new CGPoint(graphSplitViewLeft, this.graphSplitView.Frame.Top),
				new CGSize(View.Frame.Width - graphSplitViewLeft, boardView.Frame.Height - (nameTimeView.Frame.Height + Const.PanelGap / 2)));
			this.graphSplitView.Frame = frame2;
			
			
			CGRect infoViewFrame = commentBox.Frame;
			infoViewFrame.Width = graphSplitView.Frame.Width - commentBox.Frame.Left;
			commentBox.SetFrameSize(infoViewFrame.Size);
			
			// A distance of 0 means no distance has been saved for this scale; the same range
			// check as in the zoom handler follows.
			int distance = currBoardScaleInfo.GraphSplitDistance;
			if(distance == 0) {
				distance = currBoardScaleInfo.SplitterDefaultDistance;
			}
			int graphMaxHeight = (int)this.graphSplitView.Frame.Height - (Const.GraphMinHeight + 1);
			int defaultDistance = boardScaleInfos[0].SplitterDefaultDistance - 80;
			if(distance < defaultDistance || distance > graphMaxHeight)
				distance = currBoardScaleInfo.SplitterDefaultDistance;
			this.graphSplitView.SetPositionOfDivider(distance, 0);
			boardView.SetBoardParts();
			boardView.RedrawCurrentImage();
		}
		
		/* 棋譜ファイルを開いて棋譜ウインドウに表示する。 */
		private void OpenKifuFile(string path)
		{
			// The encoding is detected from the file, with UTF-8 as the fallback. The extension
			// check ignores case, and .bod files are read as KIF. For other extensions the format
			// is guessed from the content.
			Encoding encoding = EncodingUtil.GetEncoding(path, "utf-8");
			string fileContent = File.ReadAllText(path, encoding);
			KifuType kifuType = KifuType.Unknown;
			if(path.EndsWith(".kif", true, null) || path.EndsWith(".bod", true, null)) {
				kifuType = KifuType.KIF;
			}
			else if(path.EndsWith(".ki2", true, null)) {
				kifuType = KifuType.KI2;
			}
			else if(path.EndsWith(".csa", true, null)) {
				kifuType = KifuType.CSA;
			}
			else if(path.EndsWith(".psn", true, null)) {
				kifuType = KifuType.PSN;
			}
			else {
				kifuType = KifuUtil.GetKifuType(fileContent);
			}
			bool noError = false;
			if(kifuType != KifuType.Unknown) {
				bool ignoreNoData = false;
				bool isKI2;
				// ignoreNoData is false here, so a file with no moves still succeeds and leaves an
				// empty board.
				noError = ReadKifuString(kifuType, fileContent, ignoreNoData, out isKI2);
				// The KIF reader reports when the text was really KI2, so the remembered format
				// follows the content, not the extension.
				if(isKI2) {
					kifuType = KifuType.KI2;
				}
			}
			this.currKifuType = kifuType;
			// This runs after ReadKifuString, which clears the path on success, so the file's path
			// is the one kept.
			SetCurrFilePath(path);
			if(noError) {
				if(kyokumenList.Count == 0) {
					kyokumen = new Kyokumen();
					SetTebanLabelString(true);
					SetTebanLabel();
				}
			}
			else {
				// On failure, all state is cleared to an empty initial position. An unknown type
				// displays as CSA, and only an unknown format beeps; a known but invalid file has
				// already shown its reason.
				ClearAllInfo();
				kyokumen = new Kyokumen();
				SetTebanLabelString(true);
				SetTebanLabel();
				if(currKifuType == KifuType.Unknown) { // 未知の形式のファイルを読み込んだ際に、現在の棋譜型式表示が壊れないようにする
					currKifuType = KifuType.CSA;
				}
				if(kifuType == KifuType.Unknown) { // 棋譜形式が未知の場合のみ、エラー音を出す
					AppKitFramework.NSBeep();
				}
			}
			SetCurrentKifuInfoList(0, false, false, 0, 0);
			if(noError && kyokumenList.Count > 0) {
				// When the option is on, graph scores are taken from the comments, and the graph
				// is drawn only if at least one score parsed.
				if(viewPref.MakeGraphFromComment) {
					string scoreListStr = GetScoreListStrInComment();
					if(!String.IsNullOrEmpty(scoreListStr)) {
						graphView.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
					}
				}
				if(viewPref.ConvertPvFormatInComment) {
					ConvertCSAPvInComment();
				}
			}
			if(kifuMoveTimeList.Count > 0) {
				kifuTableView.SelectRow(0, false);
				kifuTableView.ScrollRowToVisible(0);
			}
			else {
				boardView.DrawCurrentImage();
			}
			EnableControls();
		}

		/* 棋譜文字列を開いて棋譜ウインドウに表示する。 */
		public void OpenKifuString(string kifuStr)
		{
			// Unlike opening a file, the format comes only from the content. Empty data is
			// rejected, and a failed read returns before anything is cleared, so the current game
			// stays on screen.
			KifuType kifuType = KifuUtil.GetKifuType(kifuStr);
			bool noError = false;
			if(kifuType != KifuType.Unknown) {
				bool ignoreNoData = true;
				noError = ReadKifuString(kifuType, kifuStr, ignoreNoData);
			}
			if(noError) {
				if(kyokumenList.Count == 0) {
					kyokumen = new Kyokumen();
					SetTebanLabelString(true);
					SetTebanLabel();
				}
			}
			else {
				if(kifuType == KifuType.Unknown) { // 棋譜形式が未知の場合のみ、エラー音を出す
					AppKitFramework.NSBeep();
				}
				return;
			}
			SetCurrentKifuInfoList(0, false, false, 0, 0);
			if(kifuMoveTimeList.Count > 0) {
				kifuTableView.SelectRow(0, false);
				kifuTableView.ScrollRowToVisible(0);
			}
			else {
				boardView.DrawCurrentImage();
			}
			EnableControls();
		}

		private bool ReadKifuString(KifuType kifuType, string kifuStr, bool ignoreNoData)
		{
			bool isKI2;
			return ReadKifuString(kifuType, kifuStr, ignoreNoData, out isKI2);
		}

		/// <summary>
		/// Parses with the reader for the given format. Existing state is only cleared after the
		/// kifu has data (when ignoreNoData is true) and has no invalid reason. The first entry of
		/// kifuInfoList is applied to the position, move and time lists.
		/// </summary>
		private bool ReadKifuString(KifuType kifuType, string kifuStr, bool ignoreNoData, out bool isKI2)
		{
			isKI2 = false;
			Kifu kifu = new Kifu();
			if(kifuType == KifuType.CSA) {
				kifu.ReadCSAString(kifuStr);
			}
			else if(kifuType == KifuType.KIF || kifuType == KifuType.KI2) {
				isKI2 = kifu.ReadKIFString(kifuStr);
			}
			else if(kifuType == KifuType.PSN) {
				kifu.ReadPSNString(kifuStr);
			}
			else if(kifuType == KifuType.SFEN) {
				kifu.ReadSFENString(kifuStr);
			}
			else {
				return false;
			}
			if(ignoreNoData) {
				if(! kifu.HasData()) {
					AppKitFramework.NSBeep();
					return false;
				}
			}
			string reason = kifu.InvalidReason();
			if(reason != null) {
				// The invalid reason is shown as an alert only in modes where the board can be
				// changed. In problem mode it becomes the problem's result message instead, and
				// otherwise it is dropped.
				if(IsChangeableMode()) {
					AlertUtil.ShowStop(Properties.Resources.Stop, reason);
				}
				else if(boardMode == BoardMode.Problem) {
					problemInfo.ResultMessage = reason;
				}
				return false;
			}
			ClearAllInfo();
			SetCurrFilePath("");
			string senteName, goteName;
			kifu.GetKifuContent(out kifuInfoList, out senteName, out goteName);
			kifuInfoList[0].ApplyTo(ref kyokumenList, ref moveList, ref timeList);
			senteNameLabel.StringValue = senteName;
			ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
			goteNameLabel.StringValue = goteName;
			ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
			UpdateKifuTableView(0);
			kifuTableView.ReloadData();
			gameInfo = kifu.GetGameInfo();
			// A problem file without positions still returns true, but its result message records
			// that it has no content.
			if(boardMode == BoardMode.Problem && kyokumenList.Count == 0) {
				problemInfo.ResultMessage = Properties.Resources.FileHasNoContent;
			}
			return true;
		}
		
		/* SFEN文字列を読み込んで棋譜ウインドウに表示する。 */
		private bool ReadSFENStringForMatch(string kifuStr)
		{
			Kifu kifu = new Kifu();
			kifu.ReadSFENString(kifuStr);
			if(! kifu.HasData()) {
				return false;
			}
			string reason = kifu.InvalidReason();
			if(reason != null) {
				return false;
			}
			ClearKifuInfo();
			string senteName, goteName;
			kifu.GetKifuContent(out kifuInfoList, out senteName, out goteName);
			kifuInfoList[0].ApplyTo(ref kyokumenList, ref moveList, ref timeList);
			// Under increment timing, each move's time entry is set to its mover's increment.
			// Parity is counted from the side to move in the start position: if gote starts, move
			// 0 gets gote's increment and move 1 gets sente's.
			if(matchInfo.AddTimeType == AddTimeType.Increment) {
				for(int i = 0; i < timeList.Count; i ++) {
					if((kyokumenList[0].IsTurnSente && i % 2 == 0) ||
						(kyokumenList[0].IsTurnGote && i % 2 == 1)) {
						timeList[i] = matchInfo.SenteIncrementTime;
					}
					else {
						timeList[i] = matchInfo.GoteIncrementTime;
					}
				}
			}
			UpdateKifuTableView(0);
			kifuTableView.ReloadData();
			return true;
		}
			
		/// <summary>
		/// Takes the next start position for a match from the sfenList pool and moves it to
		/// usedSfenList once it loads.
		/// </summary>
		private bool OpenSFENFromList()
		{
			string kifuStr;
			// With alternating turns, even game indexes replay the last used position and return
			// true whatever the read result. This relies on usedSfenList already holding an entry.
			if(matchPref.AlternateTurnInEachPosition && matchInfo.CurrGameIndex % 2 == 0) {
				int lastIndex = matchInfo.usedSfenList.Count - 1;
				kifuStr = matchInfo.usedSfenList[lastIndex];
				ReadSFENStringForMatch(kifuStr);
				return true;
			}
			else {
				if(matchInfo.sfenList.Count == 0)
				{
					// An exhausted pool is refilled from the used list, so the positions cycle.
					matchInfo.sfenList = matchInfo.usedSfenList;
					matchInfo.usedSfenList = new List<string>();
				}
			}
			while(matchInfo.sfenList.Count > 0)
			{
				int index = 0;
				if(matchPref.RandomOrder)
				{
					// For random order, the index is the milliseconds since midnight modulo the
					// pool size. For example, 1000 ms with 3 entries gives index 1.
					index = (int)(DateTime.Now - DateTime.Today).TotalMilliseconds % matchInfo.sfenList.Count;
				}
				kifuStr = matchInfo.sfenList[index];
				// The entry is removed before it is read, so a position that fails to load is
				// dropped from both lists. The method returns false only when every remaining
				// entry fails.
				matchInfo.sfenList.RemoveAt(index);
				bool succeeded = ReadSFENStringForMatch(kifuStr);
				if(succeeded)
				{
					matchInfo.usedSfenList.Add(kifuStr);
					return true;
				}
			}
			return false;
		}
		
		/* 棋譜文字列と形勢グラフ値をカンマ区切りで列挙した文字列を開いて棋譜ウインドウと形勢ウインドウに表示する。 */
		public void OpenKifuAndScore(string kifuStr, string scoreListStr)
		{
			// The graph is drawn only when positions exist and the score list is non-empty.
			OpenKifuString(kifuStr);
			if(kyokumenList.Count > 0 && ! String.IsNullOrEmpty(scoreListStr)) {
				graphView.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
			}
		}
		
		/// <summary>
		/// Builds a comma-separated score list with one value per real move of the main line, read
		/// from comments starting with "* " or "** ". The second token is the score. Moves without
		/// a parsable score contribute 0, and an empty string is returned if no move had one.
		/// </summary>
		public string GetScoreListStrInComment()
		{
			string strList = "";
			bool found = false;
			int count = MoveUtil.CountRealMoves(kifuInfoList[0].MoveList);
			for(int i = 1; i <= count; i ++) {
				Kyokumen kyokumen = kyokumenList[i];
				string comment = kyokumen.Comment;
				if(comment.StartsWith("** ") || comment.StartsWith("* ")) {
					string[] strArray = comment.Split(new Char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
					int score;
					if(strArray.Length >= 2 && Int32.TryParse(strArray[1], out score)) {
						// The score is negated when sente is to move in that position, that is
						// after gote's moves. For example, "* 120" after gote's move becomes -120,
						// giving a list like "0, 35, -120".
						if(kyokumen.IsTurnSente) score *= -1;
						if(! strList.Equals("")) strList += ", ";
						strList += score.ToString();
						found = true;
					}
					else {
						if(! strList.Equals("")) strList += ", ";
						strList += "0";
					}
				}
				else {
					if(! strList.Equals("")) strList += ", ";
					strList += "0";
				}
			}
			return found ? strList : "";
		}
	}
}
