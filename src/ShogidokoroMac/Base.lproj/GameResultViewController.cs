/*
 * Runs a modal dialog that lists saved game results and lets the user open one game's record,
 * delete selected results or clear them all. Init hands in the caller's List<GameResult> and
 * ViewPref; SetupView turns each result into a dictionary row in the array controller, which sorts
 * the rows by Date and Moves. The table stays hidden until the first ViewWillAppear restores the
 * saved window frame. Opening a row copies its record and score strings for GetKifuAndScore and
 * ends the modal session with code 1; closing ends it with code 2, and both store the current sort
 * order back into ViewPref.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
	[Register ("GameResultViewController")]
	public class GameResultViewController : NSViewController
	{
		/// <summary>
		/// The caller's list, held by reference, so removals made here are seen by whoever passed
		/// it to Init.
		/// </summary>
		List<GameResult> gameResultList;
		ViewPref viewPref;
		/// <summary>
		/// Filled only by SelectKifu and read back through GetKifuAndScore after the modal session
		/// ends; stays empty until a game is opened.
		/// </summary>
		string kifuStr = "";
		string scoreListStr = "";
		/// <summary>
		/// Horizontal space in the view not taken by columns, measured once at first layout and
		/// then kept constant while the columns stretch.
		/// </summary>
		int margin;
		/// <summary>
		/// Per-key sort directions used to build the sort descriptors in SetupView; Init seeds both
		/// from the single saved direction, and SaveSortDescriptor later sets them separately.
		/// </summary>
		bool sortDateAscend;
		bool sortMovesAscend;
		/// <summary>
		/// firstAppear limits the setup in ViewWillAppear to one run until ResetFirstAppear is
		/// called; firstLayout marks the first ViewDidLayout, which only records widths.
		/// </summary>
		bool firstAppear = true;
		bool firstLayout = true;
		/// <summary>
		/// Widths of columns 1, 2 and 3 at first layout; the stretching in ViewDidLayout always
		/// starts from these, not from the current widths.
		/// </summary>
		int[] orgWidth = new int[3];

		#region Constructors

		// Called when created from unmanaged code
		public GameResultViewController (IntPtr handle) : base (handle)
		{
		}

		#endregion

		[Outlet]
		NSArrayController arrayController { get; set; }

		[Outlet]
		NSButton clearAllButton { get; set; }

		[Outlet]
		NSButton clearButton { get; set; }

		[Outlet]
		NSTextField gameCountLabel { get; set; }

		[Outlet]
		NSTableView gameResultTableView { get; set; }

		[Outlet]
		NSButton openButton { get; set; }

		/// <summary>
		/// Must run before SetupView and before the view appears, because it supplies the list,
		/// preferences and sort directions they use. It also hooks the double-click handler with
		/// +=, so a second call adds it twice.
		/// </summary>
		public void Init (ViewPref pref, List<GameResult> list)
		{
			gameResultList = list;
			gameResultTableView.Delegate = new GameResultTableViewDelegate (this);
			gameResultTableView.DoubleClick += gameResultTableView_DoubleClick;

			viewPref = pref;
			sortDateAscend = viewPref.IsGameResultAscend;
			sortMovesAscend = viewPref.IsGameResultAscend;
		}

		public void ResetFirstAppear ()
		{
			firstAppear = true;
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			// Only the first appearance after construction or after ResetFirstAppear restores the
			// window frame and reveals the table that SetupView hid.
			if (firstAppear) {
				firstAppear = false;
			} else {
				return;
			}

			View.Window.SetFrame (viewPref.GameResultWindowFrame, true);

			if (gameResultTableView.Hidden) {
				gameResultTableView.Hidden = false;
			}
		}

		public override void ViewDidLayout ()
		{
			base.ViewDidLayout ();

			var columns = gameResultTableView.TableColumns ();

			// The first pass only records the designed widths and the margin: a 600-wide view
			// whose columns sum to 560 gives a margin of 40.
			if (firstLayout) {
				firstLayout = false;
				orgWidth [0] = (int)columns [1].Width;
				orgWidth [1] = (int)columns [2].Width;
				orgWidth [2] = (int)columns [3].Width;

				int sumWidth = 0;

				for (int i = 0; i < columns.Length; i++) {
					sumWidth += (int)columns [i].Width;
				}

				margin = (int)View.Frame.Width - sumWidth;

				return;
			}

			// Columns 0, 4 and 5 keep their widths; whatever view width is left after them, the
			// margin and the recorded widths is shared among columns 1 to 3.
			int width = (int)columns [0].Width + (int)columns [4].Width + (int)columns [5].Width;
			int extendedWidth = (int)View.Frame.Width - margin - width - (orgWidth [0] + orgWidth [1] + orgWidth [2]);
			int extend = extendedWidth / 3;
			// The remainder of the split goes to column 3 first, then to column 2. Extra 10 gives
			// 3, 3 and 4 to columns 1, 2 and 3; extra 11 gives 3, 4 and 4, so the shares add up to
			// the full amount.
			int extendLast = extend + ((extendedWidth % 3 == 2) ? 1 : 0);
			int extendFirst = extend + ((extendedWidth % 3 == 0) ? 0 : 1);

			columns [1].Width = (nfloat)(orgWidth [0] + extend);
			columns [2].Width = (nfloat)(orgWidth [1] + extendLast);
			columns [3].Width = (nfloat)(orgWidth [2] + extendFirst);
		}

		public override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();

			// The window frame is stored only when no modal window is active at this point.
			if (NSApplication.SharedApplication.ModalWindow != null) {
				return;
			}

			viewPref.GameResultWindowFrame = View.Window.Frame;
		}

		/// <summary>
		/// Rebuilds the array controller's rows from gameResultList and resets the buttons, because
		/// no row is selected afterwards.
		/// </summary>
		public void SetupView ()
		{
			ClearList ();
			gameCountLabel.StringValue = gameResultList.Count.ToString () + Resources.Games;
			clearAllButton.Enabled = (gameResultList.Count > 0);
			openButton.Enabled = false;
			clearButton.Enabled = false;

			foreach (var result in gameResultList) {
				// Each row is a dictionary keyed by column identifier. The zero-padded 24-hour
				// date string sorts chronologically as plain text.
				var dic = NSMutableDictionary.FromObjectAndKey ((NSString)result.Date.ToString ("yyyy/MM/dd HH:mm:ss"), (NSString)"Date");

				dic.Add ((NSString)"Sente", (NSString)result.Sente);
				dic.Add ((NSString)"Gote", (NSString)result.Gote);

				var winStr = "";

				// Win text is built from the winner's name. Draw and Interrupt use fixed strings,
				// and any other status leaves the cell empty.
				if (result.Status == EndStatus.WinSente) {
					winStr = KomaochiUtil.GetGameResultWinString (result.IsKomaochi, result.Status, result.Sente);
				} else if (result.Status == EndStatus.WinGote) {
					winStr = KomaochiUtil.GetGameResultWinString (result.IsKomaochi, result.Status, result.Gote);
				} else if (result.Status == EndStatus.Draw) {
					winStr = Resources.EndStatusDraw;
				} else if (result.Status == EndStatus.Interrupt) {
					winStr = Resources.EndStatusInterrupt;
				}

				dic.Add ((NSString)"Result", (NSString)winStr);
				// Stored as a number so that the Moves sort descriptor orders numerically, putting
				// 9 before 10.
				dic.Add ((NSString)"Moves", (NSNumber)result.Tesu);

				var comment = "";

				if (result.Reason == EndReason.Sennichite) {
					comment = Resources.EndReasonSennichite;
				} else if (result.Reason == EndReason.OuteSennichite) {
					comment = Resources.EndReasonOuteSennichite;
				} else if (result.Reason == EndReason.Timeup) {
					comment = Resources.EndReasonTimeup;
				} else if (result.Reason == EndReason.IllegalMove) {
					comment = Resources.EndReasonIllegalMove;
				} else if (result.Reason == EndReason.Jishogi) {
					// Jishogi is labelled by outcome: a draw shows the adjudicated-draw text, and
					// a win shows the entering-king text.
					if (result.Status == EndStatus.Draw) {
						comment = Resources.EndReasonAdjudicatedDraw;
					} else {
						comment = Resources.EndReasonEnteringKing;
					}
				} else if (result.Reason == EndReason.IllegalAction) {
					comment = Resources.EndReasonIllegalAction;
				} else if (result.Reason == EndReason.EnteringKing) {
					comment = Resources.EndReasonEnteringKing;
				}

				dic.Add ((NSString)"Comment", (NSString)comment);

				// Keeps the GameResult itself in the row so that the selection and delete handlers
				// can get back to it.
				dic.Add ((NSString)"ResultObject", result);

				arrayController.AddObject (dic);
			}

			var nsSortDescriptorDate = new NSSortDescriptor ("Date", sortDateAscend);
			var nsSortDescriptorMoves = new NSSortDescriptor ("Moves", sortMovesAscend);
			// SortColumn 0 puts Date first with Moves as the tie-breaker; any other value puts
			// Moves first.
			var nsSortDescriptor1st = (viewPref.SortColumn == 0) ? nsSortDescriptorDate : nsSortDescriptorMoves;
			var nsSortDescriptor2nd = (viewPref.SortColumn == 0) ? nsSortDescriptorMoves : nsSortDescriptorDate;
			var nsSortDescriptors = new NSSortDescriptor[]{nsSortDescriptor1st, nsSortDescriptor2nd};

			arrayController.SortDescriptors = nsSortDescriptors;

			arrayController.RearrangeObjects ();
			// Shown again by ViewWillAppear, but only on the first appearance after
			// ResetFirstAppear.
			gameResultTableView.Hidden = true;
		}

		public void ClearList ()
		{
			// Removes every arranged row through the index range 0 to count; an empty controller
			// gives an empty range.
			var nsRange = new NSRange (0, (int)arrayController.ArrangedObjects ().Length);
			var nsIndexSet = NSIndexSet.FromNSRange (nsRange);

			arrayController.Remove (nsIndexSet);
		}

		public void GetKifuAndScore (out string kifu, out string scoreList)
		{
			kifu = kifuStr;
			scoreList = scoreListStr;
		}

		void SelectKifu ()
		{
			// Exactly one row must be selected; with none or several, nothing is opened and the
			// dialog stays up.
			if (gameResultTableView.SelectedRowCount != 1) {
				return;
			}

			var result = (GameResult)arrayController.SelectedObjects [0].ValueForKey ((NSString)"ResultObject");

			kifuStr = result.KifuStr;
			scoreListStr = result.ScoreListStr;

			SaveSortDescriptor ();
			NSApplication.SharedApplication.StopModalWithCode (1);
		}

		void gameResultTableView_DoubleClick (object sender, EventArgs e)
		{
			// Ignores a double-click on empty space (ClickedRow -1) and, when one row is selected,
			// a double-click on any other row.
			if ((gameResultTableView.ClickedRow == -1) ||
				((gameResultTableView.SelectedRowCount == 1) && (gameResultTableView.ClickedRow != gameResultTableView.SelectedRow))) {
				return;
			}

			SelectKifu ();
		}

		public void GameResultSelectionDidChange ()
		{
			// Open needs exactly one selected row, while Clear works on one or more.
			openButton.Enabled = gameResultTableView.SelectedRowCount == 1;
			clearButton.Enabled = gameResultTableView.SelectedRowCount > 0;
		}

		void SaveSortDescriptor ()
		{
			var nsSortDescriptor1st = (NSSortDescriptor)arrayController.SortDescriptors [0];
			var nsSortDescriptor2nd = (NSSortDescriptor)arrayController.SortDescriptors [1];

			// Records which key sorts first, as 0 for Date or 4 for Moves, and its direction, then
			// keeps each key's own direction for the next SetupView. It reads two descriptors, as
			// SetupView installs them.
			viewPref.SortColumn = (nsSortDescriptor1st.Key.Equals ("Date")) ? 0 : 4;
			viewPref.IsGameResultAscend = nsSortDescriptor1st.Ascending;
			sortDateAscend = (viewPref.SortColumn == 0) ? nsSortDescriptor1st.Ascending : nsSortDescriptor2nd.Ascending;
			sortMovesAscend = (viewPref.SortColumn == 4) ? nsSortDescriptor1st.Ascending : nsSortDescriptor2nd.Ascending;
		}

		[Action ("clearAllButton_Click:")]
		void clearAllButton_Click (NSObject sender)
		{
			// Clears only when ShowQuestion returns NSAlertButtonReturn.Second, with the labels
			// passed as No then Yes; both the table rows and the shared list are emptied.
			if ((long)AlertUtil.ShowQuestion (Resources.Confirm, Resources.WantToClearAllGames, Resources.No, Resources.Yes) == (long)NSAlertButtonReturn.Second) {
				ClearList ();
				gameResultList.Clear ();
				gameCountLabel.StringValue = gameResultList.Count.ToString () + Resources.Games;
				clearAllButton.Enabled = false;
			}
		}

		[Action ("clearButton_Click:")]
		void clearButton_Click (NSObject sender)
		{
			// Each selected row's GameResult is removed from the shared list before the rows
			// themselves are dropped from the controller.
			foreach (var item in arrayController.SelectedObjects) {
				var result = (GameResult)item.ValueForKey ((NSString)"ResultObject");
				gameResultList.Remove (result);
			}

			arrayController.Remove (arrayController.SelectedObjects);
			gameCountLabel.StringValue = gameResultList.Count.ToString () + Resources.Games;
			clearAllButton.Enabled = (gameResultList.Count > 0);
			gameResultTableView.DeselectAll (this);
		}

		[Action ("closeButton_Click:")]
		void closeButton_Click (NSObject sender)
		{
			SaveSortDescriptor ();
			// Code 2 tells the caller that nothing was opened; SelectKifu uses 1.
			NSApplication.SharedApplication.StopModalWithCode (2);
		}

		[Action ("openButton_Click:")]
		void openButton_Click (NSObject sender)
		{
			SelectKifu ();
		}

		/// <summary>
		/// Disposes each outlet and sets it to null; the null checks make a second call do nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (arrayController != null) {
				arrayController.Dispose ();
				arrayController = null;
			}

			if (clearAllButton != null) {
				clearAllButton.Dispose ();
				clearAllButton = null;
			}

			if (clearButton != null) {
				clearButton.Dispose ();
				clearButton = null;
			}

			if (gameCountLabel != null) {
				gameCountLabel.Dispose ();
				gameCountLabel = null;
			}

			if (gameResultTableView != null) {
				gameResultTableView.Dispose ();
				gameResultTableView = null;
			}

			if (openButton != null) {
				openButton.Dispose ();
				openButton = null;
			}
		}
	}
}
