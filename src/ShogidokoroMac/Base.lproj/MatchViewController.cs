/*
 * Runs the match setup dialog as a modal window. Init must supply the preferences, the engine list
 * and the current game's state before the view appears. The first ViewWillAppear loads child
 * controllers into container views and fills every control from matchPref. On OK, IsValid checks
 * all inputs. Adopt then writes the controls back into the preferences and into matchInfo, and the
 * modal session stops with code 1. Cancel stops it with code 2. When the view disappears and no
 * modal window is left, engine processes held by the two player controls are killed.
 */
using System;
using System.IO;
using System.Collections.Generic;

using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj {
	[Register ("MatchViewController")]
	public partial class MatchViewController : NSViewController {
		/// <summary>
		/// The caller reads this after the modal session ends with code 1. Adopt fills it, and each
		/// Init call replaces it.
		/// </summary>
		public MatchInfo matchInfo;

		private MatchPref matchPref;
		private SeparateTimePref separateTimePref;
		private MatchOptionPref matchOptionPref;
		private List<Engine> engineList;
		private AutoSavePref autoSavePref;

		/// <summary>
		/// The game in progress, used only to check options when the match starts from the current
		/// position.
		/// </summary>
		private int playedMoves;
		private int senteSpentTime, goteSpentTime;
		private bool isSenteFirst;

		private HumanEngineViewController senteHumanEngineControl, goteHumanEngineControl;
		private SeparateTimeViewController separateTimeControl;
		private MatchOptionViewController matchOptionControl;
		private SeriesViewController seriesControl;
		private AutoSaveViewController autoSaveControl;

		/// <summary>
		/// The start-position radio button handled last. A click on the same button again is
		/// ignored.
		/// </summary>
		private NSButton checkedPositionRadioButton;
		private bool firstAppear = true;

		public MatchViewController (IntPtr handle) : base (handle)
		{
			matchInfo = new MatchInfo();
		}

		public void Init(MatchPref pref, SeparateTimePref tPref, MatchOptionPref oPref, AutoSavePref savePref, List<Engine> list,
			int moves, int senteTime, int goteTime, bool isSente){
			matchInfo = new MatchInfo();
			matchPref = pref;
			separateTimePref = tPref;
			matchOptionPref = oPref;
			autoSavePref = savePref;
			engineList = list;
			playedMoves = moves;
			senteSpentTime = senteTime;
			goteSpentTime = goteTime;
			isSenteFirst = isSente;
		}

		public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();

			// Only the first appearance builds the child controllers. A later appearance returns
			// at once, so the user's edits are kept.
			if(firstAppear){
				firstAppear = false;
			}
			else{
				return;
			}

			//teaiwariPopUpButton
			teaiwariPopUpButton.Action = new ObjCRuntime.Selector("popupButton_SelectedIndexChanged:");
			teaiwariPopUpButton.Target = this;

			//senteHumanEngine
			senteHumanEngineControl = StoryboardUtil.GetViewController("HumanEngine") as HumanEngineViewController;
			// Both sides share engineList and the same callbacks. EngineDeleted tells the two
			// controls apart by the one passed in.
			senteHumanEngineControl.Init(Properties.Resources.SenteShitate,
			                             matchPref.SenteHumanEngine, engineList,
			                             new HumanEngineChangedDelegate(HumanEngineChanged),
			                             new EngineDeletedDelegate(EngineDeleted));
			senteHumanEngineContainer.AddSubview(senteHumanEngineControl.View);

			//goteHumanEngine
			goteHumanEngineControl = StoryboardUtil.GetViewController("HumanEngine") as HumanEngineViewController;
			goteHumanEngineControl.Init(Properties.Resources.GoteUwate,
			                            matchPref.GoteHumanEngine, engineList,
			                            new HumanEngineChangedDelegate(HumanEngineChanged),
			                            new EngineDeletedDelegate(EngineDeleted));
			goteHumanEngineContainer.AddSubview(goteHumanEngineControl.View);

			//startingPosition
			if(matchPref.StartingPosition == StartingPosition.Reset){
				resetRadioButton.State = NSCellStateValue.On;
				startingPositionRadioButtons_CheckedChanged(resetRadioButton);
			}
			else if(matchPref.StartingPosition == StartingPosition.Current){
				currentRadioButton.State = NSCellStateValue.On;
				startingPositionRadioButtons_CheckedChanged(currentRadioButton);
			}
			else{
				selectPositionRadioButton.State = NSCellStateValue.On;
				startingPositionRadioButtons_CheckedChanged(selectPositionRadioButton);
			}

			//teaiwari
			teaiwariPopUpButton.SelectItem((nint)(int)matchPref.Teaiwari);

			//positionPath
			positionsPathTextField.StringValue = Path.GetFileName(matchPref.PositionsFilePath);
			positionsPathTextField.ToolTip = matchPref.PositionsFilePath;

			//random
			if(matchPref.RandomOrder){
				randomRadioButton.State = NSCellStateValue.On;
			}
			else{
				beginningRadioButton.State = NSCellStateValue.On;
			}

			//alternateEachPosition
			alternateEachPositionCheckBox.State = (matchPref.AlternateTurnInEachPosition ? NSCellStateValue.On : NSCellStateValue.Off);

			//time
			separateTimeControl = StoryboardUtil.GetViewController("SeparateTime") as SeparateTimeViewController;
			separateTimeControl.Init(separateTimePref);
			timeContainer.AddSubview(separateTimeControl.View);

			//option
			matchOptionControl = StoryboardUtil.GetViewController("MatchOption") as MatchOptionViewController;
			matchOptionControl.Init(matchOptionPref);
			matchOptionContainer.AddSubview(matchOptionControl.View);

			//series
			seriesControl = StoryboardUtil.GetViewController("Series") as SeriesViewController;
			seriesControl.Init(matchPref.IsSeries, matchPref.SeriesGames, matchPref.AlternateTurn,
				matchPref.Teaiwari == Teaiwari.Hirate, false);
			seriesContainer.AddSubview(seriesControl.View);

			//autoSave
			autoSaveControl = StoryboardUtil.GetViewController("AutoSave") as AutoSaveViewController;
			autoSaveControl.Init(autoSavePref);
			autoSaveContainer.AddSubview(autoSaveControl.View);
			
			// Runs only now, because EnableControls does nothing until both engine controls exist.
			EnableControls();
			View.Window.Center();
		}

		[Export("popupButton_SelectedIndexChanged:")]
		private void popupButton_SelectedIndexChanged(NSNotification notification){
			// Tells the series control whether the first handicap item is selected.
			seriesControl.SetAlternate(teaiwariPopUpButton.IndexOfSelectedItem == 0L);
		}

		private void EnableControls(){
			// Guards against a callback that may arrive before both engine controls have been
			// created in ViewWillAppear.
			if(senteHumanEngineControl == null || goteHumanEngineControl == null){
				return;
			}
			bool e1 = senteHumanEngineControl.IsEngineSelected();
			bool e2 = goteHumanEngineControl.IsEngineSelected();

			//alternateEachPosition
			alternateEachPositionCheckBox.Enabled = e1 && e2 && selectPositionRadioButton.State == NSCellStateValue.On;

			//series
			seriesControl.EnableSeriesCheckBox(e1 && e2);
		}

		private void HumanEngineChanged(){
			EnableControls();
		}

		/// <summary>
		/// The engine list is shared, so a deletion on one side is repeated on the other control.
		/// </summary>
		private void EngineDeleted(HumanEngineViewController from, int index){
			if(from == senteHumanEngineControl){
				goteHumanEngineControl.DeleteEngine(index, true);
			}
			else{
				senteHumanEngineControl.DeleteEngine(index, true);
			}
		}

		/// <summary>
		/// When either side's selected engine no longer exists, it is removed from both controls
		/// and the check fails so the user can pick again. When both are missing, the higher index
		/// is removed first so the lower one still points at the right entry. For example, with
		/// i1=2 and i2=5, index 5 is removed and then index 2.
		/// </summary>
		private bool IsValid(){
			bool b1 = senteHumanEngineControl.ExistCurrentEngine();
			bool b2 = goteHumanEngineControl.ExistCurrentEngine();
			if(!b1 || !b2){
				int i1 = senteHumanEngineControl.GetCurrentEngineIndex();
				int i2 = goteHumanEngineControl.GetCurrentEngineIndex();
				// Both sides point at the same missing entry, so it is removed just once.
				if(i1 == i2){
					senteHumanEngineControl.DeleteEngine(i1, false);
					goteHumanEngineControl.DeleteEngine(i1, true);
				}
				else if(!b1 && !b2){
					senteHumanEngineControl.DeleteEngine(Math.Max(i1, i2), false);
					goteHumanEngineControl.DeleteEngine(Math.Max(i1, i2), true);
					senteHumanEngineControl.DeleteEngine(Math.Min(i1, i2), false);
					goteHumanEngineControl.DeleteEngine(Math.Min(i1, i2), true);
				}
				else if(!b1){
					senteHumanEngineControl.DeleteEngine(i1, false);
					goteHumanEngineControl.DeleteEngine(i1, true);
				}
				else if(!b2){
					senteHumanEngineControl.DeleteEngine(i2, false);
					goteHumanEngineControl.DeleteEngine(i2, true);
				}
				return false;
			}
			// A series cannot start from the current position.
			if(currentRadioButton.State == NSCellStateValue.On && seriesControl.IsSeriesMatch()){
				AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.MustInitialPosition);
				return false;
			}
			if(!separateTimeControl.IsValid()){
				return false;
			}
			// Only a start from the current position checks the options against the moves and time
			// already used. The four values come from the time control.
			if(currentRadioButton.State == NSCellStateValue.On){
				int b, bi, w, wi;
				separateTimeControl.GetAvailableAndIncrementTime(out b, out bi, out w, out wi);
				bool byoyomi = separateTimeControl.IsByoyomi();
				if(!matchOptionControl.IsValid(playedMoves, senteSpentTime, goteSpentTime, isSenteFirst,
					b, bi, w, wi, byoyomi)){
					return false;
				}
			}
			else if(selectPositionRadioButton.State == NSCellStateValue.On){
				// The checks go in order: an empty name, a file that is missing on disk, a file
				// with no valid position, then alternating per position in a series of more than
				// one game without alternating turns.
				if(positionsPathTextField.StringValue.Equals("")){
					AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.FileUsedBlank);
					return false;
				}
				string path = positionsPathTextField.ToolTip;
				if(!File.Exists(path)){
					AlertUtil.ShowWarning(Properties.Resources.Warning,
						string.Format(Properties.Resources.FileNotExist, positionsPathTextField.StringValue));
					return false;
				}
				if(!PositionFileUtil.HasValidPosition(path)){
					AlertUtil.ShowWarning(Properties.Resources.Warning,
						string.Format(Properties.Resources.NoValidPosition, positionsPathTextField.StringValue));
					return false;
				}
				if(alternateEachPositionCheckBox.State == NSCellStateValue.On &&
						seriesControl.IsSeriesChecked() && !seriesControl.AlternateTurn() &&
						seriesControl.GetGames() > 1){
					AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.MustCheckAlternateTurn);
					return false;
				}
			}
			if(!autoSaveControl.IsValid()){
				return false;
			}
			return true;
		}

		/// <summary>
		/// The order matters. Each child control adopts its own settings before separateTimePref
		/// and matchPref are copied into matchInfo. The handicap is updated only for a reset start,
		/// and the file settings only for a file start. Otherwise the earlier values are kept.
		/// </summary>
		private void Adopt(){
			//engine
			senteHumanEngineControl.Adopt();
			goteHumanEngineControl.Adopt();

			//startingPosition
			matchPref.StartingPosition = (resetRadioButton.State == NSCellStateValue.On
				? StartingPosition.Reset :
				(currentRadioButton.State == NSCellStateValue.On ?
				StartingPosition.Current : StartingPosition.SelectFromFile));
			if(matchPref.StartingPosition == StartingPosition.Reset){
				matchPref.Teaiwari = (Teaiwari)(int)teaiwariPopUpButton.IndexOfSelectedItem;
			}
			else if(matchPref.StartingPosition == StartingPosition.SelectFromFile){
				matchPref.PositionsFilePath = positionsPathTextField.ToolTip;
				matchPref.RandomOrder = (randomRadioButton.State == NSCellStateValue.On);
				matchPref.AlternateTurnInEachPosition = (alternateEachPositionCheckBox.State == NSCellStateValue.On);
			}

			//time
			separateTimeControl.Adopt();
			separateTimePref.SetToMatchInfo(matchInfo);

			//option
			matchOptionControl.Adopt();

			//series
			matchPref.IsSeries = seriesControl.IsSeriesChecked();
			// When no series is chosen, the stored game count and alternate flag stay as they were
			// for the next time.
			if(matchPref.IsSeries){
				matchPref.SeriesGames = seriesControl.GetGames();
				matchPref.AlternateTurn = seriesControl.AlternateTurn();
			}

			//autoSave
			autoSaveControl.Adopt();

			//matchInfo <- matchPref
			matchPref.SetToMatchInfo(matchInfo);

			//その他
			matchInfo.LeastTimePerMove = 1;
			matchInfo.StartTime = DateTime.Now;
		}

		public override void ViewDidDisappear ()
		{
			base.ViewDidDisappear ();
			// While another modal window is still running, the engine processes are left alive.
			if(NSApplication.SharedApplication.ModalWindow != null){
				return;
			}
			senteHumanEngineControl.KillProcessIfAlive();
			goteHumanEngineControl.KillProcessIfAlive();
		}

		[Action("cancelButton_Click:")]
		private void cancelButton_Click(NSObject sender){
			// Code 2 tells the caller the dialog was cancelled. Code 1 on OK tells it to start the
			// match.
			NSApplication.SharedApplication.StopModalWithCode(2);
		}

		[Action("okButton_Click:")]
		private void okButton_Click(NSObject sender){
			// On invalid input the dialog stays open, and IsValid has already shown any warning.
			if(!IsValid()){
				return;
			}
			Adopt();
			NSApplication.SharedApplication.StopModalWithCode(1);
		}

		[Action("orderRadioButtons_CheckedChanged:")]
		private void orderRadioButtons_CheckedChanged(NSButton sender){
		}

		[Action("pathButton_Click:")]
		private void pathButton_Click(NSObject sender){
			// The panel is disposed when the block ends. It opens in the current file's folder
			// when that file still exists.
			using(NSOpenPanel panel = PanelUtil.GetOpenPanel(true, Properties.Resources.ChooseFile, null, null)){
				string currentPath = positionsPathTextField.ToolTip;
				if(File.Exists(currentPath)){
					panel.DirectoryUrl = NSUrl.CreateFileUrl(Directory.GetParent(currentPath).FullName, (NSUrl)null);
				}
				// A result of 0 means the user cancelled, so the field stays unchanged.
				if(panel.RunModal() == 0){
					return;
				}
				string path = panel.Url.Path;
				// A file without a valid position is refused with a warning, and the old path is
				// kept.
				if(PositionFileUtil.HasValidPosition(path)){
					positionsPathTextField.StringValue = Path.GetFileName(path);
					positionsPathTextField.ToolTip = path;
				}
				else{
					AlertUtil.ShowWarning(Properties.Resources.Warning,
						string.Format(Properties.Resources.NoValidPosition, Path.GetFileName(path)));
				}
			}
		}

		[Action("startingPositionRadioButtons_CheckedChanged:")]
		private void startingPositionRadioButtons_CheckedChanged(NSButton sender){
			// A repeated click on the button already handled does nothing.
			if(sender == checkedPositionRadioButton){
				return;
			}
			// The handicap can be chosen only for a reset start. The file and order controls work
			// only for a file start.
			teaiwariPopUpButton.Enabled = (sender == resetRadioButton);
			if(sender == resetRadioButton || sender == currentRadioButton){
				fileUsedLabel.TextColor = NSColor.DisabledControlText;
				positionsPathTextField.Enabled = false;
				pathButton.Enabled = false;
				orderLabel.TextColor = NSColor.DisabledControlText;
				beginningRadioButton.Enabled = false;
				randomRadioButton.Enabled = false;
				alternateEachPositionCheckBox.Enabled = false;
			}
			else{
				fileUsedLabel.TextColor = NSColor.Label;
				positionsPathTextField.Enabled = true;
				pathButton.Enabled = true;
				orderLabel.TextColor = NSColor.Label;
				beginningRadioButton.Enabled = true;
				randomRadioButton.Enabled = true;
				// Same rule as EnableControls, which also needs engines on both sides.
				alternateEachPositionCheckBox.Enabled = senteHumanEngineControl.IsEngineSelected() &&
					goteHumanEngineControl.IsEngineSelected();
			}
			checkedPositionRadioButton = sender;
		}
	}
}
