/*
 * Edits a MatchOptionPref with a draw-adjudication check box plus a move-limit stepper, and a
 * timeout-loss check box. Init supplies the preference, and ViewWillAppear fills the controls
 * once, creating the move-limit UpDownViewController inside its container. IsValid tests whether a
 * match can start from the current moves and clock usage under the settings shown on screen, and
 * Adopt copies those settings back into the preference.
 */
using System;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
    [Register("MatchOptionViewController")]
    public class MatchOptionViewController : NSViewController
    {
        private MatchOptionPref matchOptionPref;
        private UpDownViewController drawMovesController;

        private bool firstAppear = true;

        public MatchOptionViewController(IntPtr handle) : base(handle)
        {	
        }	

        public void Init(MatchOptionPref pref)
        {
            matchOptionPref = pref;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (firstAppear)
            {
                firstAppear = false;
            }
            else
            {
                return;
            }

            // 持将棋成立手数と投了規定負けの 初期化
            adjudicateDrawCheckBox.State = (matchOptionPref.AdjudicateDraw ? NSCellStateValue.On : NSCellStateValue.Off);
            drawMovesController = StoryboardUtil.GetUpDownViewController();
            // The move limit ranges from 1 to 9999, and its stepper is enabled only while
            // adjudication is checked.
            drawMovesController.Init(drawMovesContainer, matchOptionPref.DrawMoves, 1L, 9999L);
            drawMovesController.SetEnable(matchOptionPref.AdjudicateDraw);
            loseTimeoutCheckBox.State = (matchOptionPref.LoseTimeout ? NSCellStateValue.On : NSCellStateValue.Off);
        }

        public bool IsValid(int playedMoves, int senteSpentTime, int goteSpentTime,
                          bool isSenteFirst,
                          int senteAvailableTime, int goteAvailableTime,
                          int senteIncrementTime, int goteIncrementTime,
                          bool isByoyomi)
        {
            int drawMoves = (int)drawMovesController.GetValue();

            // 持将棋成立
            if (adjudicateDrawCheckBox.State == NSCellStateValue.On && playedMoves >= drawMoves)
            {
                AlertUtil.ShowWarning(Properties.Resources.Warning, String.Format(Properties.Resources.CannotStartBecauseOfAdjudication, drawMoves));
                return false;
            }
            // 投了規定負け
            else if (loseTimeoutCheckBox.State == NSCellStateValue.On && !isByoyomi)
            {
                int senteIncrementedTime, goteIncrementedTime;
                // Gets how much time each side has gained from increments over the moves already
                // played.
                TimeUtil.GetTotalIncrementedTime(playedMoves, isSenteFirst,
                                                senteIncrementTime, goteIncrementTime,
                                                out senteIncrementedTime, out goteIncrementedTime);

                // If the sente increment is zero, either side having used its whole main time
                // fails. Otherwise a side fails only past main time plus gained increment: with
                // 600 available, 50 gained and 651 spent, 651 > 650 fails.
                if (((senteIncrementTime == 0) && ((senteSpentTime >= senteAvailableTime) || (goteSpentTime >= goteAvailableTime))) ||
                    ((senteSpentTime > (senteAvailableTime + senteIncrementedTime)) || (goteSpentTime > (goteAvailableTime + goteIncrementedTime))))
                {
                    AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.CannotStartBecauseOfTime);
                    return false;
                }
            }

            return true;
        }

        public void Adopt()
        {
            matchOptionPref.AdjudicateDraw = (adjudicateDrawCheckBox.State == NSCellStateValue.On);
            // With adjudication off, the stored move limit is left as it was rather than replaced.
            if (matchOptionPref.AdjudicateDraw)
            {
                matchOptionPref.DrawMoves = (int)drawMovesController.GetValue();
            }
            matchOptionPref.LoseTimeout = (loseTimeoutCheckBox.State == NSCellStateValue.On);
        }

        [Outlet]
        private NSButton adjudicateDrawCheckBox { get; set; }

        [Outlet]
        private NSView drawMovesContainer { get; set; }

        [Outlet]
        private NSButton loseTimeoutCheckBox { get; set; }

        [Action("adjudicateDrawCheckBox_CheckedChanged:")]
        private void adjudicateDrawCheckBox_CheckedChanged(NSObject sender)
        {
            drawMovesController.SetEnable(adjudicateDrawCheckBox.State == NSCellStateValue.On);
        }

        private void ReleaseDesignerOutlets()
        {
            if (adjudicateDrawCheckBox != null)
            {
                adjudicateDrawCheckBox.Dispose();
                adjudicateDrawCheckBox = null;
            }

            if (drawMovesContainer != null)
            {
                drawMovesContainer.Dispose();
                drawMovesContainer = null;
            }

            if (loseTimeoutCheckBox != null)
            {
                loseTimeoutCheckBox.Dispose();
                loseTimeoutCheckBox = null;
            }
        }
    }
}
