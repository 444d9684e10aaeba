/*
 * Tracks match timing and match type on the main form. It resets the name, clock and thinking
 * displays, adds up and measures per-move thinking time, and reports what kind of opponent and
 * connection the current match uses. Clock labels come either from matchInfo limits minus the
 * spent seconds held in timeInfo, or from timeList entries summed against moveList. Each call to
 * CalcThinkTime both measures a move and restarts the move timer. Engine output arrives on process
 * event threads and is passed to the UI thread with Invoke, tagged with engine index 0 or 1.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Shogidokoro.Properties;

namespace Shogidokoro
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// In match mode this shows remaining time: available time minus spent time, plus any
		/// increment earned so far. Outside a match it shows zeroed used time and blank byoyomi
		/// labels.
		/// </summary>
		private void ClearNameAndTimeInfo(bool clearName)
		{
			if (clearName)
			{
				senteNameLabel.Text = "";
				goteNameLabel.Text = "";
			}
			if (boardMode == BoardMode.Match)
			{
				timeLabel.Text = Resources.TimeLeft;
				int totalSeconds = matchInfo.AvailableTime - timeInfo.SenteSpentTime;
				int totalSeconds2 = matchInfo.AvailableTime - timeInfo.GoteSpentTime;
				if (matchInfo.IncrementTime > 0)
				{
					// The earned increment depends on the move count and on which side was to move
					// in the first position, kyokumenList[0].
					TimeUtil.GetIncrementedTime(moveList.Count, kyokumenList[0].IsTurnSente, matchInfo.IncrementTime, out var senteTime, out var goteTime);
					totalSeconds += senteTime;
					totalSeconds2 += goteTime;
				}
				if (matchInfo.ByoyomiTime > 0)
				{
					// The clamp applies only under byoyomi. For example, AvailableTime 600 with
					// SenteSpentTime 650 gives -50, which becomes 0 and shows "00:00:00".
					totalSeconds = Math.Max(totalSeconds, 0);
					totalSeconds2 = Math.Max(totalSeconds2, 0);
				}
				senteTimeLabel.Text = new TimeSpan(0, 0, totalSeconds).ToString();
				goteTimeLabel.Text = new TimeSpan(0, 0, totalSeconds2).ToString();
				// When both byoyomi and increment are set, byoyomi wins, and the return skips the
				// increment labels.
				if (matchInfo.ByoyomiTime > 0)
				{
					if (!isJapanese)
					{
						byoyomiLabel.Font = new Font("Microsoft Sans Serif", 14.25f);
					}
					byoyomiLabel.Text = Resources.Byoyomi;
					senteByoyomiLabel.Text = "0/" + matchInfo.ByoyomiTime;
					goteByoyomiLabel.Text = "0/" + matchInfo.ByoyomiTime;
					return;
				}
				if (matchInfo.IncrementTime > 0)
				{
					if (!isJapanese)
					{
						byoyomiLabel.Font = new Font("Microsoft Sans Serif", 12.5f);
					}
					byoyomiLabel.Text = Resources.Increment;
					senteByoyomiLabel.Text = "0/" + matchInfo.IncrementTime;
					goteByoyomiLabel.Text = "0/" + matchInfo.IncrementTime;
				}
				else
				{
					if (!isJapanese)
					{
						byoyomiLabel.Font = new Font("Microsoft Sans Serif", 14.25f);
					}
					byoyomiLabel.Text = Resources.Byoyomi;
					senteByoyomiLabel.Text = Resources.ByoyomiNone;
					goteByoyomiLabel.Text = Resources.ByoyomiNone;
				}
				return;
			}
			timeLabel.Text = Resources.TimeUsed;
			// This chained assignment sets both clock labels to "00:00:00".
			senteTimeLabel.Text = (goteTimeLabel.Text = new TimeSpan(0, 0, 0).ToString());
			byoyomiLabel.Text = "";
			senteByoyomiLabel.Text = "";
			goteByoyomiLabel.Text = "";
		}

		private void ClearThinkAndSeriesInfo()
		{
			graphControl.Init(16);
			infoViewControl[0].ClearAllInfo();
			infoViewControl[1].ClearAllInfo();
			seriesLabel.Text = "";
			analyzeGameResultForm.ClearAllInfo();
		}

		private void ClearAllInfo()
		{
			ClearAllInfo(clearComment: true);
		}

		private void ClearAllInfo(bool clearComment)
		{
			ClearKifuInfo();
			ClearNameAndTimeInfo();
			ClearThinkAndSeriesInfo();
			if (clearComment)
			{
				commentRichTextBox.Text = "";
			}
		}

		private void ShowCurrentSpentTime()
		{
			// Totals only the moves played before position tesu, so stepping back through the
			// record shows the time used up to that point.
			CalcSpentTime(tesu, out var senteSpentTime, out var goteSpentTime);
			senteTimeLabel.Text = new TimeSpan(0, 0, senteSpentTime).ToString();
			goteTimeLabel.Text = new TimeSpan(0, 0, goteSpentTime).ToString();
		}

		/// <summary>
		/// timeList[i] holds the seconds for moveList[i]. An index of 0 leaves both totals at zero,
		/// and the index must not exceed either list's count.
		/// </summary>
		private void CalcSpentTime(int index, out int senteSpentTime, out int goteSpentTime)
		{
			senteSpentTime = 0;
			goteSpentTime = 0;
			for (int i = 0; i < index; i++)
			{
				if (moveList[i].IsSente)
				{
					senteSpentTime += timeList[i];
				}
				else
				{
					goteSpentTime += timeList[i];
				}
			}
		}

		/// <summary>
		/// Whole seconds are truncated. With RoundUpTime one second is then added, so 2.3 s becomes
		/// 2, then 3. A result of 0 is replaced by LeastTimePerMove when that is nonzero.
		/// </summary>
		private int CalcThinkTime()
		{
			DateTime now = DateTime.Now;
			TimeSpan timeSpan;
			if (animationInfo.AnimatingNow)
			{
				// During move animation, time is measured only up to the moment the move was made,
				// so the animation is not charged to the player.
				timeSpan = animationInfo.MovedTime - timeInfo.PrevTime;
			}
			else
			{
				timeSpan = now - timeInfo.PrevTime;
			}
			int num = (int)timeSpan.TotalSeconds;
			if (matchInfo.RoundUpTime)
			{
				num++;
			}
			if (num == 0 && matchInfo.LeastTimePerMove != 0)
			{
				num = matchInfo.LeastTimePerMove;
			}
			// PrevTime is reset on every call, so the next measurement starts from this one.
			timeInfo.PrevTime = now;
			return num;
		}

		/// <summary>
		/// When the side to move has gone below zero main time, its byoyomi counter label goes back
		/// to "0/N".
		/// </summary>
		private void ResetByoyomiZeroIfNeeded()
		{
			if (matchInfo.ByoyomiTime != 0)
			{
				if (kyokumen.IsTurnSente && matchInfo.AvailableTime - timeInfo.SenteSpentTime < 0)
				{
					senteByoyomiLabel.Text = "0/" + matchInfo.ByoyomiTime;
				}
				else if (kyokumen.IsTurnGote && matchInfo.AvailableTime - timeInfo.GoteSpentTime < 0)
				{
					goteByoyomiLabel.Text = "0/" + matchInfo.ByoyomiTime;
				}
			}
		}

		private void StartByoTimer()
		{
			timeInfo.ClearByoCountAndSetPrevTime();
			byoTimer.Start();
		}

		private void SetCurrentTebanTime(int seconds)
		{
			TimeSpan timeSpan = new TimeSpan(0, 0, seconds);
			if (kyokumen.IsTurnSente)
			{
				senteTimeLabel.Text = timeSpan.ToString();
			}
			else
			{
				goteTimeLabel.Text = timeSpan.ToString();
			}
		}

		public bool IsEngineMatch()
		{
			if (matchInfo.MatchType != MatchType.HumanToEngine && matchInfo.MatchType != MatchType.EngineToEngine)
			{
				return matchInfo.MatchType == MatchType.EngineToNetwork;
			}
			return true;
		}

		/// <summary>
		/// Only peer-to-peer games count here. An EngineToNetwork game through a server returns
		/// false.
		/// </summary>
		private bool IsEngineMatchWithoutServer()
		{
			if (matchInfo.MatchType != MatchType.HumanToEngine && matchInfo.MatchType != MatchType.EngineToEngine)
			{
				if (matchInfo.MatchType == MatchType.EngineToNetwork)
				{
					return matchInfo.IsP2P;
				}
				return false;
			}
			return true;
		}

		private bool IsHumanMatchWithoutServer()
		{
			if (matchInfo.MatchType != MatchType.HumanToHuman && matchInfo.MatchType != MatchType.HumanToEngine)
			{
				if (matchInfo.MatchType == MatchType.HumanToNetwork)
				{
					return matchInfo.IsP2P;
				}
				return false;
			}
			return true;
		}

		private bool IsNetworkMatch()
		{
			if (matchInfo.MatchType != MatchType.HumanToNetwork)
			{
				return matchInfo.MatchType == MatchType.EngineToNetwork;
			}
			return true;
		}

		/// <summary>
		/// A server match is a network match that is not peer-to-peer.
		/// </summary>
		private bool IsServerMatch()
		{
			if (IsNetworkMatch())
			{
				return !matchInfo.IsP2P;
			}
			return false;
		}

		/// <summary>
		/// Returns true only when the slot holds a process that has not exited. Any exception, for
		/// example from a bad index, gives false.
		/// </summary>
		public bool IsEngineValid(int num)
		{
			bool result = false;
			try
			{
				if (processInfo[num] != null && processInfo[num].Process != null && !processInfo[num].Process.HasExited)
				{
					result = true;
				}
				return result;
			}
			catch (Exception)
			{
				return result;
			}
		}

		private void KillProcessIfAlive()
		{
			// Covers both engine slots, 0 and 1. A failed Kill is ignored.
			for (int i = 0; i < 2; i++)
			{
				if (IsEngineValid(i))
				{
					try
					{
						processInfo[i].Process.Kill();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		public bool IsNetworkValid()
		{
			// Network validity depends only on whether the writer is present.
			return clientWriter != null;
		}

		private void CloseTCPIfOpen()
		{
			clientReader?.Close();
			clientWriter?.Close();
			// Setting both to null after closing makes IsNetworkValid report false.
			clientReader = null;
			clientWriter = null;
		}

		private void DataReceivedHandler1(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data) && !mainFormClosed)
			{
				// Invoke waits until ReceiveFromProcess has handled the line on the UI thread.
				// Empty lines and output arriving after the form has closed are dropped.
				this.Invoke(new ReceiveFromProcessDelegate(ReceiveFromProcess), e.Data, 0);
			}
		}

		private void DataReceivedHandler2(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data) && !mainFormClosed)
			{
				// Same as the first handler, but tags the output as coming from engine index 1.
				this.Invoke(new ReceiveFromProcessDelegate(ReceiveFromProcess), e.Data, 1);
			}
		}
	}
}
