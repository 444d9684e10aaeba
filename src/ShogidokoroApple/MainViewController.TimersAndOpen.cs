/*
 * Handles the main view controller's timer callbacks, resizes the board layout when the board
 * scale or window zoom changes, and loads kifu text into the shared kifuInfoList, kyokumenList,
 * moveList and timeList. byoTimer_Tick runs on every tick and increments timeInfo.ByoCount. In
 * match mode it recomputes the remaining time of the side to move, updates the labels, plays
 * countdown voices and ends the game on timeout. Every other tick handler except
 * keepAliveTimer_Tick stops its own timer first, so each runs once per start. The kifu openers all
 * go through ReadKifuString or ReadSFENStringForMatch, and the table view is reloaded afterwards.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using CoreServices;
using Foundation;
using Shogidokoro.BoardView;
using Shogidokoro.EngineHandler;
using Shogidokoro.Kifu;

namespace ShogidokoroApple {
	public partial class MainViewController : NSViewController, INSSplitViewDelegate {
		/// <summary>
		/// Each tick counts as one second: ByoCount is subtracted from the available seconds and
		/// shown through TimeSpan(0, 0, time).
		/// </summary>
		void byoTimer_Tick (NSTimer timer)
		{
			timeInfo.ByoCount++;

			if (boardMode == BoardMode.Match) {
				int byoyomi = 0;
				int time = 0;

				// Remaining seconds are the available time minus the seconds spent before this
				// turn minus the ticks of this turn. For example, 600 available, 590 spent and
				// ByoCount 15 give -5.
				if (kyokumen.IsTurnSente) {
					// 先手の対局モード
					time = matchInfo.SenteAvailableTime - timeInfo.SenteSpentTime - timeInfo.ByoCount;
					// Increment adds one increment per completed move pair plus one for the
					// current move. With moveList.Count 6 and an increment of 10, that adds 10*3 +
					// 10 = 40 seconds.
					if (matchInfo.AddTimeType == AddTimeType.Increment) {
						time += matchInfo.SenteIncrementTime * (moveList.Count/2);
						time += matchInfo.SenteIncrementTime;
					} else if (time < 0 && matchInfo.AddTimeType == AddTimeType.Byoyomi) {
						// byoyomi counts the seconds already used past the main time. It is capped
						// at ByoCount, so time that ran out on earlier turns does not count. With
						// 600 available, 610 spent and ByoCount 3, time is -13, and byoyomi
						// becomes 13, then 3.
						byoyomi = -time; // 秒読み
						if (byoyomi > timeInfo.ByoCount) {
							byoyomi = timeInfo.ByoCount;
						}
						if (matchInfo.AddTimeType == AddTimeType.Byoyomi) {
							time = 0;
						} else {
							time += timeInfo.ByoCount; // 猶予
							if (time > 0) time = 0;
						}
					}

					senteTimeLabel.StringValue = new TimeSpan(0, 0, time).ToString();
					// The byoyomi label changes only once the main time is exhausted. It shows the
					// used and allowed seconds, as in "3/30".
					if (byoyomi > 0) {
						senteByoyomiLabel.StringValue = $"{byoyomi}/{matchInfo.SenteByoyomiTime}";
					}
				} else {
					// 後手の対局モード
					time = matchInfo.GoteAvailableTime - timeInfo.GoteSpentTime - timeInfo.ByoCount;
					if (matchInfo.AddTimeType == AddTimeType.Increment) {
						// Same increment rule as for Sente, written as one term. With
						// moveList.Count 7, that gives 7/2 + 1 = 4 increments.
						time += matchInfo.GoteIncrementTime * (moveList.Count/2 +1);
					} else if (time < 0 && matchInfo.AddTimeType == AddTimeType.Byoyomi) {
						byoyomi = -time; // 秒読み
						if (byoyomi > timeInfo.ByoCount) {
							byoyomi = timeInfo.ByoCount;
						}
						if (matchInfo.AddTimeType == AddTimeType.Byoyomi) {
							time = 0;
						} else {
							time += timeInfo.ByoCount; // 猶予
							if (time > 0) time = 0;
						}
					}

					goteTimeLabel.StringValue = new TimeSpan(0, 0, time).ToString();
					if (byoyomi > 0) {
						goteByoyomiLabel.StringValue = $"{byoyomi}/{matchInfo.GoteByoyomiTime}";
					}
				}

				// 秒読み音声
				if (viewPref.PlayByoyomiVoice) {
					// Countdown voices play only when a human player is to move.
					if ((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente) ||
						(matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote)) {
						string[] paths = isJapanese ? jVoiceTempPath : eVoiceTempPath;
						string voicePath = null;

						// Byoyomi voices need a limit of 10, 20, 30, 40, 50 or 60 seconds.
						int maxByoyomi = kyokumen.IsTurnSente ? matchInfo.SenteByoyomiTime : matchInfo.GoteByoyomiTime;
						if (maxByoyomi >= 10 && maxByoyomi <= 60 && maxByoyomi % 10 == 0) {
							// In the last ten seconds, the index maps the used seconds onto 1..10.
							// With a limit of 30, byoyomi 25 gives 25 - (24/10)*10 = 5, and
							// byoyomi 30 gives 10. Otherwise indices 11..16 announce elapsed tens.
							// With a limit of 30 this happens at 10 and 20. With a limit of 60 it
							// happens at 30, 40 and 50. Byoyomi 20 gives index 12.
							if (maxByoyomi - byoyomi < 10 && byoyomi <= maxByoyomi) {
								// 「読秒１０秒」　～　「読秒１秒」
								voicePath = paths[byoyomi - ((byoyomi - 1) / 10) * 10]; // 1～10[sec]
							} else if ((byoyomi >= 10 && (maxByoyomi - byoyomi == 10 || maxByoyomi - byoyomi == 20)) || (byoyomi == 30 && maxByoyomi == 60)) {
								// 「１０秒経過」　～　「６０秒経過」
								voicePath = paths[(byoyomi / 10) + 10];
							}
						} else if (matchInfo.AddTimeType == AddTimeType.Increment) {
							// In increment mode, remaining times of 30 and 20 are announced, as
							// well as 0..10. Negative values pass this test but match neither
							// inner branch.
							if (time == 30 || time == 20 || time <= 10) { // 30,20,10秒読み上げる
								if (time >= 0 && time <= 10) { // 10秒以下
									// For Japanese, entries 16 and 17 replace the entries at 4 and
									// 7.
									if (isJapanese && time == 4) { // 「よんびょう」は除く
										voicePath = paths[16];
									} else if (isJapanese && time == 7) { // 「ななびょう」は除く
										voicePath = paths[17];
									} else {
										voicePath = paths[time];
									}
								} else if (time > 10) {
									// 20 seconds selects index 12 and 30 selects index 13.
									voicePath = paths[(time / 10) + 10];
								}
							}
						}

						// A voice file that is absent is skipped silently. A new NSSound is
						// created for each announcement.
						if (voicePath != null && File.Exists(voicePath)) {
							var sound = new NSSound(voicePath, false);
							sound.Play();
						}
					}
				}

				// A timeout needs LoseTimeout and no server match. In a network match it applies
				// only when the side to move is not the network player. The test then depends on
				// the time type: NoAdd and Increment end at time <= 0, and Byoyomi ends when the
				// used byoyomi reaches the side's limit.
				if (matchOptionPref.LoseTimeout && !IsServerMatch() &&
					(!IsNetworkMatch() || (matchInfo.SentePlayerType != PlayerType.Network && kyokumen.IsTurnSente || matchInfo.GotePlayerType != PlayerType.Network && kyokumen.IsTurnGote)) &&
					(matchInfo.AddTimeType == AddTimeType.NoAdd && time <= 0 ||
					 matchInfo.AddTimeType == AddTimeType.Byoyomi &&
					   (kyokumen.IsTurnSente && byoyomi >= matchInfo.SenteByoyomiTime ||
						kyokumen.IsTurnGote && byoyomi >= matchInfo.GoteByoyomiTime) ||
					 matchInfo.AddTimeType == AddTimeType.Increment && time <= 0)) {
					// Any piece being dragged by a human on the move is dropped before the game
					// ends.
					if (IsHumanMatchWithoutServer()) {
						if ((matchInfo.SentePlayerType == PlayerType.Human && kyokumen.IsTurnSente || matchInfo.GotePlayerType == PlayerType.Human && kyokumen.IsTurnGote)) {
							if (IsKomaMovingWithMouse()) {
								boardView.StopMovingKomaWithMouse();
							}
						}
					}

					// The end info, the TIME_UP null move and the timeout comment are recorded
					// before SaveKifuIfAuto and AddGameResult run.
					SetGameEndInfo(EndReason.Timeup);
					AddNullMove(NullMoveType.TIME_UP);

					SetCommentText(Properties.Resources.EndCommentTimeout);
					updateCommentButton_Click(null);
					SaveKifuIfAuto();
					AddGameResult();
					if (IsEngineMatch()) {
						SendFinishToEngine();
					}

					// Without a server, the board returns to Normal and the result alert appears
					// after 0.1 s. Otherwise UpdateSeriesInfo handles the next step.
					if (IsHumanMatchWithoutServer()) {
						SetBoardMode(BoardMode.Normal);
						TimerUtil.Start(ref resultTimer, false, 0.1, resultTimer_Tick);
					} else {
						UpdateSeriesInfo();
					}

					// The peer is told about the timeout. A human match that is not the P2P server
					// also sends LOGOUT, and logoutTimer closes the connection two seconds later.
					if (IsNetworkMatch()) {
						SendToNetwork("%TIME_UP");
						if (IsHumanMatchWithoutServer() && !matchInfo.IsP2PServer) {
							SendToNetwork("LOGOUT");
							TimerUtil.Start(ref logoutTimer, false, 2.0, logoutTimer_Tick);
						}
					}
				}
			} else if (boardMode == BoardMode.Problem ||
			           boardMode == BoardMode.Analyze ||
			           boardMode == BoardMode.AnalyzeGame) {
				// In problem and analysis modes the tick count is only shown as the current side's
				// elapsed time.
				SetCurrentTebanTime(timeInfo.ByoCount);
			}
		}

		void resultTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop(ref resultTimer);

			// The alert shows matchInfo.ResultMessage, which was set when the game ended.
			AlertUtil.Show(Properties.Resources.GameFinished, matchInfo.ResultMessage);
		}

		void problemResultTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop(ref problemResultTimer);

			// The alert appears only if problemInfo.ShowMessage is set. The spent time is
			// refreshed either way.
			if (problemInfo.ShowMessage)
				AlertUtil.Show(Properties.Resources.MateProblem, problemInfo.ResultMessage);

			ShowCurrentSpentTime();
		}

		void quitTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop(ref quitTimer);

			// Kills the process if it is still alive, then re-enables the analyze button.
			KillProcessIfAlive();

			if (!toolAnalyzeButton.Enabled) {
				toolAnalyzeButton.Enabled = true;
			}
		}

		void logoutTimer_Tick(NSTimer timer)
		{
			TimerUtil.Stop(ref logoutTimer);

			CloseTCPIfOpen();
			if (boardMode != BoardMode.Normal) {
				SetBoardMode(BoardMode.Normal);
			}
		}

		/// <summary>
		/// Repeating timer that sends a single space. It never stops itself.
		/// </summary>
		void keepAliveTimer_Tick(NSTimer timer)
		{
			SendToNetwork(" ");
		}

		void reLoginTimer_Tick(NSTimer timer)
		{
			TimerUtil.Stop(ref reLoginTimer);

			// Starts the server match again after the re-login delay.
			StartServerMatch();
		}

		void seriesTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop(ref seriesTimer);

			// Advances the game index of the active mode, then starts the next game, problem or
			// analysis. In match mode only engine-to-engine series and P2P clients are advanced.
			// Any other mode does nothing.
			if (boardMode == BoardMode.Match) {
				if (matchInfo.MatchType == MatchType.EngineToEngine) {
					matchInfo.CurrGameIndex++;
					DoNextEngineToEngineMatch();
				} else if (matchInfo.MatchType == MatchType.EngineToNetwork && matchInfo.IsP2P 
					&& !matchInfo.IsP2PServer) {
					matchInfo.CurrGameIndex++;
					ReadyNextP2PMatch();
				}
			} else if (boardMode == BoardMode.AnalyzeGame) {
				analyzeGameInfo.CurrGameIndex++;
				AnalyzeNextGame();
			} else if (boardMode == BoardMode.Problem) {
				problemInfo.CurrGameIndex++;
				SolveNextProblem();
			}
		}

		void tournamentTimer_Tick (NSTimer timer)
		{
			TimerUtil.Stop(ref tournamentTimer);

			// Takes a pair in Ready mode. If none is found, nothing happens. Its two engines fill
			// HumanEngines slots 0 and 1, and the pair is marked Playing before
			// StartTournamentPair runs.
			var pair = tournamentResultViewController.FindTournamentPair(TournamentPairMode.Ready);
			if (pair != null) {
				matchInfo.HumanEngines[0] = new HumanEngine(pair.Engine1);
				matchInfo.HumanEngines[1] = new HumanEngine(pair.Engine2);

				pair.Mode = TournamentPairMode.Playing;
				StartTournamentPair();
				tournamentResultViewController.UpdatePairListView(pair.Round, pair.Index);
			}
		}

		async void CheckUpdateAsync ()
		{
			string latestVersion = await UpdateUtil.GetVersionAsync();

			// An empty version string, meaning the fetch gave nothing, ends the check silently.
			if (string.IsNullOrEmpty(latestVersion)) {
				return;
			}

			string currVersion = (NSString)NSBundle.MainBundle.InfoDictionary.ObjectForKey((NSString)@"CFBundleShortVersionString");

			// Returns unless the fetched version is greater than the bundle's
			// CFBundleShortVersionString.
			if (!VersionUtil.GreaterThan(latestVersion, currVersion)) {
				return;
			}

			// The dialog is not shown while a game mode is active, a modal window or sheet is
			// open, or the main window is hidden.
			if (boardMode != BoardMode.Normal ||
			    NSApplication.SharedApplication.ModalWindow != null ||
			    View.Window.AttachedSheet != null ||
			    !View.Window.IsVisible) {
				return;
			}

			using (var windowController = StoryboardUtil.GetWindowController("Update")) {
				var window = windowController.Window;
				var viewController = window.ContentViewController as UpdateViewController;

				viewController.Init(latestVersion);

				// RunModalForWindow blocks until the dialog stops the modal session. A response of
				// 1 copies the dialog's shellScriptPath and terminates the application.
				nint nr = NSApplication.SharedApplication.RunModalForWindow(window);

				window.Close();

				if (nr == 1) {
					shellScriptPath = viewController.shellScriptPath;
					NSApplication.SharedApplication.Terminate(this);
				}
			}
		}

		/// <summary>
		/// Re-derives the scale indices when the window zoom state changes. Out of three indices,
		/// boardScaleNum is the one in use; normalWindowBoardScaleNum and
		/// windowMaximizedBoardScaleNum are remembered per window state, and -1 means no maximized
		/// choice.
		/// </summary>
		void ChangeBoardScale (bool isZoomed)
		{
			var workingArea = ScreenUtil.GetWorkingArea(View.Window);

			// If the normal scale no longer fits the screen's working area, both remembered scales
			// are reset and the layout is left unchanged.
			if (!isZoomed) {
				if (boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Width > workingArea.Width ||
				    boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Height > workingArea.Height) {
					windowMaximizedBoardScaleNum = -1;
					normalWindowBoardScaleNum = 0;
					return;
				}
			}

			if (isZoomed) {
				if (windowMaximizedBoardScaleNum != -1) {
					// A maximized scale larger than the zoomed frame resets both indices to 0 and
					// skips the relayout.
					if (boardScaleInfos[windowMaximizedBoardScaleNum].WindowMinSize.Width > View.Window.Frame.Width ||
						boardScaleInfos[windowMaximizedBoardScaleNum].WindowMinSize.Height > View.Window.Frame.Height) {
						windowMaximizedBoardScaleNum = 0;
						normalWindowBoardScaleNum = 0;
						return;
					}
				}

				if (boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Width > workingArea.Width ||
				    boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize.Height > workingArea.Height) {
					normalWindowBoardScaleNum = 0;
				}
			}

			// MinSize always follows the normal-window scale, even while zoomed.
			View.Window.MinSize = boardScaleInfos[normalWindowBoardScaleNum].WindowMinSize;

			// Grows a frame that is smaller than the new minimum to that minimum, keeping its
			// origin.
			if (!isZoomed) {
				// 他に最小サイズより大きい位置に移動されていることがある。
				if (View.Window.MinSize.Width > View.Window.Frame.Width ||
				    View.Window.MinSize.Height > View.Window.Frame.Height) {
					var p = new CGPoint(View.Window.Frame.Left, View.Window.Frame.Top);
					var r = new CGRect(p, View.Window.MinSize);

					View.Window.SetFrame(r, false);
				}
			}

			if (isZoomed && windowMaximizedBoardScaleNum != -1) {
				boardScaleNum = windowMaximizedBoardScaleNum;
			} else {
				boardScaleNum = normalWindowBoardScaleNum;
			}

			SetCurrentBoardScaleInfo();

			// Scale 0 keeps the existing view frames. Any other scale resizes the board and places
			// the split view to its right.
			if (boardScaleNum != 0) {
				boardView.SetFrameSize(currBoardScaleInfo.BoardViewSize);
				nameTimeView.SetFrameOrigin(new CGPoint(boardView.Frame.Right + Const.PanelGap, nameTimeView.Frame.Top));

				// ４通りの場合があり得る
				// ・boardView が大きくなる、かつ、complementView が小さくなる
				// ・boardView が大きくなる、かつ、complementView と同じ大きさを維持する
				// ・boardView が小さくなる、かつ、complementView が大きくなる
				// ・boardView が小さくなる、かつ、complementView と同じ大きさを維持する

				// ⇒ complementView は boardView の右側にして、直接、位置指定する

				int x = (int)(boardView.Frame.Right + Const.PanelGap);
				// The split view takes the width right of the board. Its height is the board
				// height minus the nameTimeView height and half a panel gap.
				var splitViewFrame = new CGRect(
					new CGPoint(x, graphSplitView.Frame.Top),
					new CGSize(View.Frame.Width - x, boardView.Frame.Height - (nameTimeView.Frame.Height + Const.PanelGap / 2)));

				graphSplitView.Frame = splitViewFrame;

				ChangeInfoViewSize();

				boardView.SetBoardParts();
				boardView.RedrawCurrentImage();
			}

			// Saved divider positions outside the range from 80 below the scale-0 default up to
			// the split height minus (GraphMinHeight + 1) fall back to the current scale's
			// default.
			int maxPos = (int)graphSplitView.Frame.Height - (Const.GraphMinHeight + 1);
			int minPos = boardScaleInfos[0].SplitterDefaultDistance - 80;
			int pos = !isZoomed ? viewPref.GraphSplitDistance : viewPref.WindowMaximizedGraphSplitDistance;

			if (pos < minPos || pos > maxPos) {
				pos = currBoardScaleInfo.SplitterDefaultDistance;
			}

			graphSplitView.SetPositionOfDivider(pos, 0);

			// While zoomed, the normal-window divider position is stored on the normal scale's
			// info.
			if (isZoomed) {
				boardScaleInfos[normalWindowBoardScaleNum].GraphSplitDistance = viewPref.GraphSplitDistance;
			}
		}

		public void ChangeBoardScale(int newBoardScaleNum)
		{
			ChangeBoardScale(newBoardScaleNum, false);
		}

		/// <summary>
		/// Non-negative values index boardScaleInfos directly. Any other value is compared with
		/// BoardScaleMode.Smaller and BoardScaleMode.Normal.
		/// </summary>
		public void ChangeBoardScale(int newBoardScaleNum, bool calledFromDidEnterFullScreen)
		{
			bool isDirect = newBoardScaleNum >= 0;
			var workingArea = ScreenUtil.GetWorkingArea(View.Window);

			if (isDirect) {
				var message = string.Format(Properties.Resources.CannotShowLargeBoard, boardScaleInfos[newBoardScaleNum].Percent);

				// A requested scale is refused, with a beep and an alert, if its minimum size
				// exceeds the working area when windowed or the current frame when zoomed.
				if (!View.Window.IsZoomed) {
					if (boardScaleInfos[newBoardScaleNum].WindowMinSize.Width > workingArea.Width ||
						boardScaleInfos[newBoardScaleNum].WindowMinSize.Height > workingArea.Height) {
						AppKit.AppKitFramework.NSBeep();
						AlertUtil.Show(Properties.Resources.Confirm, message);
						return;
					}
				}

				if (View.Window.IsZoomed) {
					if (boardScaleInfos[newBoardScaleNum].WindowMinSize.Width > View.Window.Frame.Width ||
					    boardScaleInfos[newBoardScaleNum].WindowMinSize.Height > View.Window.Frame.Height)
					{
						AppKit.AppKitFramework.NSBeep();
						AlertUtil.Show(Properties.Resources.Confirm, message);
						return;
					}
				}

				if (View.Window.IsZoomed) {
					windowMaximizedBoardScaleNum = newBoardScaleNum;
				}
			} else if (newBoardScaleNum == (int)BoardScaleMode.Smaller) {
				// Finds the largest index above 0 whose minimum size fits the current frame, or 0
				// if none does. With four scales where index 2 fits and index 3 does not,
				// canBeLarger is 2.
				int canBeLarger = 0;
				for (int i = boardScaleInfos.Length-1; i > 0; i--) {
					if (boardScaleInfos[i].WindowMinSize.Width <= View.Window.Frame.Width &&
					    boardScaleInfos[i].WindowMinSize.Height <= View.Window.Frame.Height)
					{
						canBeLarger = i;
						break;
					}
				}

				// Full screen: the maximized scale is set to canBeLarger when unset or too large,
				// and raised to the current scale when lower. The current scale becomes the
				// normal-window one.
				if (View.Window.IsZoomed || calledFromDidEnterFullScreen) { // 全画面
					if (windowMaximizedBoardScaleNum == -1) {
						windowMaximizedBoardScaleNum = canBeLarger;
					} else if (windowMaximizedBoardScaleNum > canBeLarger) {
						windowMaximizedBoardScaleNum = canBeLarger;
					} else if (windowMaximizedBoardScaleNum < boardScaleNum) {
						windowMaximizedBoardScaleNum = boardScaleNum;
					}
					newBoardScaleNum = windowMaximizedBoardScaleNum;
					normalWindowBoardScaleNum = boardScaleNum;
				} else {
					if (normalWindowBoardScaleNum > canBeLarger) {
						newBoardScaleNum = canBeLarger;
					} else {
						newBoardScaleNum = normalWindowBoardScaleNum;
					}
				}

				// Returns when the chosen scale equals the current one, so nothing is relaid out.
				if (newBoardScaleNum == boardScaleNum) {
					return;
				}
			} else if (newBoardScaleNum == (int)BoardScaleMode.Normal) {
				// Normal resets to scale 0 and forgets the maximized choice. Outside full screen
				// it also shrinks the window to the scale-0 minimum and clears the frames
				// remembered for every larger scale.
				newBoardScaleNum = 0;
				windowMaximizedBoardScaleNum = -1;

				View.Window.MinSize = boardScaleInfos[0].WindowMinSize;

				if (!View.Window.StyleMask.HasFlag(NSWindowStyle.FullScreenWindow)) {
					View.Window.SetFrame(
						new CGRect(new CGPoint(View.Window.Frame.Left, workingArea.Height - boardScaleInfos[0].WindowMinSize.Height),
					               boardScaleInfos[0].WindowMinSize), true);
					for (int i = 1; i < boardScaleInfos.Length; i++) {
						boardScaleInfos[i].Frame = CGRect.Empty;
					}
				}
			}

			int oldBoardScaleNum = boardScaleNum;
			boardScaleNum = newBoardScaleNum;
			SetCurrentBoardScaleInfo();

			boardView.SetFrameSize(currBoardScaleInfo.BoardViewSize);
			nameTimeView.SetFrameOrigin(new CGPoint(boardView.Frame.Right + Const.PanelGap, nameTimeView.Frame.Top));

			// The board size change between the old and new scale is used to grow or shrink the
			// window by the same amount.
			var boardViewDiffSize = new CGSize(
				currBoardScaleInfo.BoardViewSize.Width - boardScaleInfos[oldBoardScaleNum].BoardViewSize.Width,
				currBoardScaleInfo.BoardViewSize.Height - boardScaleInfos[oldBoardScaleNum].BoardViewSize.Height);

			if (isDirect) {
				if (!View.Window.IsZoomed) {
					// The old scale remembers its window frame, so a later return to it restores
					// that frame.
					boardScaleInfos[oldBoardScaleNum].Frame = View.Window.Frame;

					// A remembered frame size is reused. Otherwise the current size plus the board
					// difference is used, capped at the working area.
					var size = currBoardScaleInfo.Frame.IsEmpty
							 ? new CGSize(View.Window.Frame.Width + boardViewDiffSize.Width,
							              View.Window.Frame.Height + boardViewDiffSize.Height)
					         : currBoardScaleInfo.Frame.Size;

					if (size.Width > workingArea.Width) {
						size.Width = workingArea.Width;
					}
					if (size.Height > workingArea.Height) {
						size.Height = workingArea.Height;
					}

					bool sizeChanged;

					// When growing, the frame is set before MinSize is raised. When shrinking,
					// MinSize is lowered first so the smaller frame is allowed. A grown frame that
					// leaves the working area moves to the working area's origin.
					if (boardScaleNum > oldBoardScaleNum) {
						var location = new CGPoint(View.Window.Frame.Left, View.Window.Frame.Top - boardViewDiffSize.Height);
						var frame = new CGRect(location, size);

						if (!View.Window.IsZoomed && !workingArea.Contains(frame)) {
							frame.Location = workingArea.Location;
						}

						sizeChanged = View.Window.Frame.Size.Equals(frame.Size);
						View.Window.SetFrame(frame, true);

						View.Window.MinSize = currBoardScaleInfo.WindowMinSize;
					} else {
						View.Window.MinSize = currBoardScaleInfo.WindowMinSize;

						var location = new CGPoint(View.Window.Frame.Left, View.Window.Frame.Top - boardViewDiffSize.Height);
						var frame = new CGRect(location, size);

						sizeChanged = View.Window.Frame.Size.Equals(frame.Size);
						View.Window.SetFrame(frame, true);
					}

					if (sizeChanged) {
						ChangeInfoViewSize();
					}
				} else {
					ChangeInfoViewSize();
				}
			}

			// In the normal window, the new scale and its frame are remembered for later zoom
			// changes.
			if (!View.Window.IsZoomed) {
				normalWindowBoardScaleNum = boardScaleNum;
				currBoardScaleInfo.Frame = View.Window.Frame;
			}

			// The divider position of the scale being left is saved before the layout moves it.
			boardScaleInfos[oldBoardScaleNum].GraphSplitDistance = GetGraphSplitDistance();

			// ４通りの場合があり得る
			// ・boardView が大きくなる、かつ、complementView が小さくなる
			// ・boardView が大きくなる、かつ、complementView と同じ大きさを維持する
			// ・boardView が小さくなる、かつ、complementView が大きくなる
			// ・boardView が小さくなる、かつ、complementView と同じ大きさを維持する

			// ⇒ complementView は boardView の右側にして、直接、位置指定する

			int x = (int)(boardView.Frame.Right + Const.PanelGap);
			var splitViewFrame = new CGRect(
				new CGPoint(x, graphSplitView.Frame.Top),
				new CGSize(View.Frame.Width - x, boardView.Frame.Height - (nameTimeView.Frame.Height + Const.PanelGap / 2)));

			graphSplitView.Frame = splitViewFrame;

			// The comment box is widened to the split view's width minus its own left offset.
			var commentFrame = commentBox.Frame;
			commentFrame.Width = graphSplitView.Frame.Width - commentBox.Frame.Left;
			commentBox.SetFrameSize(commentFrame.Size);

			int pos = currBoardScaleInfo.GraphSplitDistance;
			// A stored distance of 0 means none was saved, so the default is used.
			if (pos == 0) {
				pos = currBoardScaleInfo.SplitterDefaultDistance;
			}

			int maxPos = (int)graphSplitView.Frame.Height - (Const.GraphMinHeight + 1);
			int minPos = boardScaleInfos[0].SplitterDefaultDistance - 80;

			if (pos < minPos || pos > maxPos) {
				pos = currBoardScaleInfo.SplitterDefaultDistance;
			}

			graphSplitView.SetPositionOfDivider(pos, 0);

			boardView.SetBoardParts();
			boardView.RedrawCurrentImage();
		}

		void OpenKifuFile(string path)
		{
			// The encoding is detected from the file, defaulting to "utf-8".
			Encoding inEnc = EncodingUtil.GetEncoding(path, "utf-8");
			string kifuStr = File.ReadAllText(path, inEnc);
			var kifuType = KifuType.Unknown;

			// The extension decides the format, without regard to case, and .bod is read as KIF.
			// Other extensions fall back to detecting the format from the content.
			if (path.EndsWith(".kif", true, null) || path.EndsWith(".bod", true, null)) {
				kifuType = KifuType.KIF;
			} else if (path.EndsWith(".ki2", true, null)) {
				kifuType = KifuType.KI2;
			} else if (path.EndsWith(".csa", true, null)) {
				kifuType = KifuType.CSA;
			} else if (path.EndsWith(".psn", true, null)) {
				kifuType = KifuType.PSN;
			} else {
				kifuType = KifuUtil.GetKifuType(kifuStr);
			}

			bool isOpenKifuSuccess = false;

			if (kifuType != KifuType.Unknown) {
				bool ignoreNoData = false;
				bool isKI2;
				// ignoreNoData is false, so a file without data can still load. The reader may
				// report KI2 for KIF text.
				isOpenKifuSuccess = ReadKifuString(kifuType, kifuStr, ignoreNoData, out isKI2);
				if (isKI2) {
					kifuType = KifuType.KI2;
				}
			}

			currKifuType = kifuType;

			// This comes after ReadKifuString because a successful read resets the path to "".
			SetCurrFilePath(path);

			// A successful read that yields no positions still gets a fresh Kyokumen. On failure
			// everything is cleared, an unknown type is stored as CSA, and only an unrecognized
			// format beeps; invalid content has already alerted inside ReadKifuString.
			if (isOpenKifuSuccess) {
				if (kyokumenList.Count == 0) {
					kyokumen = new Kyokumen();
					SetTebanLabelString(true);
					SetTebanLabel();
				}
			} else {
				ClearAllInfo();
				kyokumen = new Kyokumen();
				SetTebanLabelString(true);
				SetTebanLabel();
				if (currKifuType == KifuType.Unknown) {
					currKifuType = KifuType.CSA;
				}
				if (kifuType == KifuType.Unknown) {
					AppKit.AppKitFramework.NSBeep();
				}
			}

			SetCurrentKifuInfoList(0, false, false, 0, 0);

			// When enabled, scores in comments become the graph and CSA PVs in comments are
			// converted.
			if (isOpenKifuSuccess && kyokumenList.Count > 0) {
				if (viewPref.MakeGraphFromComment) {
					string scoreListStr = GetScoreListStrInComment();
					if (!string.IsNullOrEmpty(scoreListStr)) {
						graphView.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
					}
				}

				if (viewPref.ConvertPvFormatInComment) {
					ConvertCSAPvInComment();
				}
			}

			// The first row is selected when there are moves. Otherwise the board is drawn
			// directly.
			if (kifuMoveTimeList.Count > 0) {
				kifuTableView.SelectRow(0, false);
				kifuTableView.ScrollRowToVisible(0);
			} else {
				boardView.DrawCurrentImage();
			}

			EnableControls();
		}

		/// <summary>
		/// Detects the format from the content only. ignoreNoData is true, so input without data
		/// beeps and fails. On failure the method returns without touching the current game.
		/// </summary>
		public void OpenKifuString(string kifuStr)
		{
			KifuType kifuType = KifuUtil.GetKifuType(kifuStr);
			bool isOpenKifuSuccess = false;
			if (kifuType != KifuType.Unknown) {
				var ignoreNoData = true;
				isOpenKifuSuccess = ReadKifuString(kifuType, kifuStr, ignoreNoData);
			}

			if (isOpenKifuSuccess) {
				if (kyokumenList.Count == 0) {
					kyokumen = new Kyokumen();
					SetTebanLabelString(true);
					SetTebanLabel();
				}
			} else {
				if (kifuType == KifuType.Unknown) {
					AppKit.AppKitFramework.NSBeep();
				}
				return;
			}

			SetCurrentKifuInfoList(0, false, false, 0, 0);

			if (kifuMoveTimeList.Count > 0) {
				kifuTableView.SelectRow(0, false);
				kifuTableView.ScrollRowToVisible(0);
			} else {
				boardView.DrawCurrentImage();
			}

			EnableControls();
		}

		/// <summary>
		/// Overload for callers that do not need the KI2 flag.
		/// </summary>
		private bool ReadKifuString(KifuType kifuType, string kifuStr, bool ignoreNoData)
		{
			bool isKI2;
			return ReadKifuString(kifuType, kifuStr, ignoreNoData, out isKI2);
		}

		/// <summary>
		/// Parses with the reader for the given type. Unknown types fail. Nothing is cleared unless
		/// parsing succeeds and the content is valid.
		/// </summary>
		bool ReadKifuString(KifuType kifuType, string kifuStr, bool ignoreNoData, out bool isKI2)
		{
			isKI2 = false;
			var kif = new Kifu();

			if (kifuType == KifuType.CSA) {
				kif.ReadCSAString(kifuStr);
			} else if (kifuType == KifuType.KIF || kifuType == KifuType.KI2) {
				isKI2 = kif.ReadKIFString(kifuStr);
			} else if (kifuType == KifuType.PSN) {
				kif.ReadPSNString(kifuStr);
			} else if (kifuType == KifuType.SFEN) {
				kif.ReadSFENString(kifuStr);
			} else {
				return false;
			}

			if (ignoreNoData && !kif.HasData()) {
				AppKit.AppKitFramework.NSBeep();
				return false;
			}

			// An invalid kifu alerts in changeable modes and is stored as the problem result in
			// problem mode. The current state is kept either way.
			string invalidReason = kif.InvalidReason();
			if (invalidReason != null) {
				if (IsChangeableMode()) {
					AlertUtil.ShowStop(Properties.Resources.Stop, invalidReason);
				} else if (boardMode == BoardMode.Problem) {
					problemInfo.ResultMessage = invalidReason;
				}
				return false;
			}

			// 読み込みできる場合
			ClearAllInfo();
			SetCurrFilePath("");

			string senteName;
			string goteName;
			kif.GetKifuContent(out kifuInfoList, out senteName, out goteName);

			// The first entry of kifuInfoList fills kyokumenList, moveList and timeList.
			kifuInfoList[0].ApplyTo(ref kyokumenList, ref moveList, ref timeList);

			senteNameLabel.StringValue = senteName;
			ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
			goteNameLabel.StringValue = goteName;
			ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);

			UpdateKifuTableView(0); // 分岐ツリー作成
			kifuTableView.ReloadData();

			gameInfo = kif.GetGameInfo();

			if (boardMode == BoardMode.Problem && kyokumenList.Count == 0) {
				problemInfo.ResultMessage = Properties.Resources.FileHasNoContent;
			}

			return true;
		}

		/// <summary>
		/// Match variant that reads SFEN only. It clears just the kifu info and shows no alerts on
		/// failure.
		/// </summary>
		bool ReadSFENStringForMatch(string kifuStr)
		{
			var kif = new Kifu();
			kif.ReadSFENString(kifuStr);

			if (!kif.HasData()) {
				return false;
			}

			if (kif.InvalidReason() != null) {
				return false;
			}

			// 読み込みできる場合
			ClearKifuInfo();

			string senteName;
			string goteName;
			kif.GetKifuContent(out kifuInfoList, out senteName, out goteName);
			kifuInfoList[0].ApplyTo(ref kyokumenList, ref moveList, ref timeList);

			// In increment mode each move's time is replaced by its mover's increment. Even
			// indices belong to the side to move at the start. If Gote is to move first, index 0
			// gets GoteIncrementTime and index 1 gets SenteIncrementTime.
			if (matchInfo.AddTimeType == AddTimeType.Increment) {
				for (int i=0; i<timeList.Count; i++) {
					if (kyokumenList[0].IsTurnSente && i % 2 == 0 ||
						kyokumenList[0].IsTurnGote && i % 2 == 1) {
						timeList[i] = matchInfo.SenteIncrementTime;
					} else {
						timeList[i] = matchInfo.GoteIncrementTime;
					}
				}
			}

			UpdateKifuTableView(0); // 分岐ツリー作成
			kifuTableView.ReloadData();

			return true;
		}

		bool OpenSFENFromList()
		{
			// When turns alternate, even game indices replay the most recently used SFEN with the
			// same position.
			if (matchPref.AlternateTurnInEachPosition && matchInfo.CurrGameIndex % 2 == 0) {
				// 先後入れ替え
				string kifuStr = matchInfo.usedSfenList[matchInfo.usedSfenList.Count-1];
				ReadSFENStringForMatch(kifuStr);
				return true;
			}

			// Once the list is exhausted, the used entries are recycled.
			if (matchInfo.sfenList.Count == 0) {
				matchInfo.sfenList = matchInfo.usedSfenList;
				matchInfo.usedSfenList = new List<string>();
			}

			while (matchInfo.sfenList.Count > 0) {
				int index = 0;

				if (matchPref.RandomOrder) {
					// The random index is the milliseconds since midnight modulo the count.
					// 45,123,456 ms with 7 entries gives index 0.
					index = (int)(DateTime.Now - DateTime.Today).TotalMilliseconds % matchInfo.sfenList.Count;
				}

				string kifuStr = matchInfo.sfenList[index];
				// Entries are removed before parsing. Those that fail to read are never added to
				// usedSfenList, so they are dropped for good. The method returns false when every
				// entry fails.
				matchInfo.sfenList.RemoveAt(index);

				if (ReadSFENStringForMatch(kifuStr)) {
					matchInfo.usedSfenList.Add(kifuStr);
					return true;
				}
			}

			return false;
		}

		public void OpenKifuAndScore(string kifuStr, string scoreListStr)
		{
			OpenKifuString(kifuStr);

			// The graph is drawn only if the kifu produced positions and a score list was given.
			if (kyokumenList.Count > 0 && !string.IsNullOrEmpty(scoreListStr)) {
				graphView.ShowGraph(kyokumenList[0].Turn, moveList, scoreListStr, true);
			}
		}

		/// <summary>
		/// Builds a comma-separated score per real move from comments that start with "* " or "**
		/// ". The second word is parsed as an int and negated when that position has IsTurnSente.
		/// Other moves contribute "0". Positions 1..count must exist in kyokumenList.
		/// </summary>
		public string GetScoreListStrInComment()
		{
			string scoreListStr = "";
			bool hasScore = false;
			int countRealMove = MoveUtil.CountRealMoves(kifuInfoList[0].MoveList);

			for (int i=1; i<=countRealMove; i++) {
				var k = kyokumenList[i];
				string comment = k.Comment;
				if (comment.StartsWith("** ") || comment.StartsWith("* ")) {
					string[] words = comment.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length >= 2 && int.TryParse(words[1], out var score)) {
						if (k.IsTurnSente) {
							score *= -1;
						}
						if (!string.Empty.Equals(scoreListStr)) {
							scoreListStr += ", ";
						}
						scoreListStr += score.ToString();
						hasScore = true;
					} else {
						if (!string.Empty.Equals(scoreListStr)) {
							scoreListStr += ", ";
						}
						scoreListStr += "0";
					}
				} else {
					if (!string.Empty.Equals(scoreListStr)) {
						scoreListStr += ", ";
					}
					scoreListStr += "0";
				}
			}

			// Returns "" when no comment held a score, so a graph made only of zeros is never
			// built. If position 1 has Gote to move with "* 120" and position 2 has no comment,
			// the result is "120, 0".
			if (!hasScore) {
				return "";
			}

			return scoreListStr;
		}
	}
}
