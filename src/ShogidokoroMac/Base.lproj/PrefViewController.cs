/*
 * Shows the view preferences dialog for a ViewPref passed in through Init, and writes the edited
 * values back to that same object only when OK is clicked. Init must run before the view first
 * appears, because ViewWillAppear reads the preference object and the image arrays. On first
 * appearance it fills every control once, creates three UpDownViewController helpers for the
 * numeric fields, and wires the koma and board pop-ups to redraw a sample image. OK copies each
 * control into the preferences and ends the modal session with code 1. Cancel ends it with code 2
 * and leaves the preferences untouched.
 */
using System;
using System.IO;
using CoreGraphics;
using Foundation;
using AppKit;
using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, so the storyboard can
    /// instantiate it.
    /// </summary>
    [Register("PrefViewController")]
    public class PrefViewController : NSViewController
    {
        #region private メンバー変数

        /// <summary>
        /// The instance the caller passed to Init; ViewWillAppear reads it and okButton_Click
        /// overwrites its properties in place.
        /// </summary>
        private ViewPref viewPref;

        /// <summary>
        /// Sound file paths indexed by the komaoto pop-up's selected index, so it needs an entry
        /// for every item in that pop-up.
        /// </summary>
        private string[] komaotoTempPath;

        /// <summary>
        /// Board images indexed by the board pop-up's selected index when the sample is drawn.
        /// </summary>
        private NSImage[] boardImages;

        /// <summary>
        /// Koma images laid out in blocks of 32 per koma set; MakeSampleView computes the index
        /// into it.
        /// </summary>
        private NSImage[] komaImages;

        /// <summary>
        /// The three up-down helpers are created on first appearance, each hosted inside its
        /// container outlet, and are read back with GetValue on OK.
        /// </summary>
        private UpDownViewController gamesLimitController;

        private UpDownViewController floodgateTimeController;

        private UpDownViewController floodgateIncController;

        /// <summary>
        /// Guards ViewWillAppear so the controls are filled only once; a second pass would append
        /// the encoding items again and replace the up-down helpers, losing their current values.
        /// </summary>
        private bool firstAppear = true;

        #endregion

        #region アウトレット

        /// <summary>
        /// Outlets are connected by the storyboard when the view loads and are null before that;
        /// ReleaseDesignerOutlets disposes them.
        /// </summary>
        [Outlet]
        private NSButton animateCheckBox { get; set; }

        [Outlet]
        private NSImageView boardImageView { get; set; }

        [Outlet]
        private NSPopUpButton boardPopUpButton { get; set; }

        [Outlet]
        private NSButton convertPvFormatCheckBox { get; set; }

        [Outlet]
        private NSPopUpButton digitGroupPopUpButton { get; set; }

        /// <summary>
        /// ViewWillAppear appends the items: Shift_JIS first when it is offered, then UTF-8.
        /// </summary>
        [Outlet]
        private NSPopUpButton encodePopUpButton { get; set; }

        [Outlet]
        private NSView floodgateIncContainer { get; set; }

        [Outlet]
        private NSView floodgateTimeContainer { get; set; }

        [Outlet]
        private NSView gamesLimitContainer { get; set; }

        [Outlet]
        private NSButton hideCheckBox { get; set; }

        [Outlet]
        private NSButton highlightCheckBox { get; set; }

        [Outlet]
        private NSPopUpButton infoLocationPopUpButton { get; set; }

        /// <summary>
        /// Its value is stored as ReplaySpeed after truncation to int.
        /// </summary>
        [Outlet]
        private NSSlider kifuSpeedSlider { get; set; }

        [Outlet]
        private NSPopUpButton kifuTypePopUpButton { get; set; }

        [Outlet]
        private NSButton komaotoButton { get; set; }

        [Outlet]
        private NSButton komaotoCheckBox { get; set; }

        [Outlet]
        private NSPopUpButton komaotoPopUpButton { get; set; }

        [Outlet]
        private NSPopUpButton komaPopUpButton { get; set; }

        [Outlet]
        private NSButton makeGraphCheckBox { get; set; }

        [Outlet]
        private NSButton reverseGoteScoreCheckBox { get; set; }

        [Outlet]
        private NSButton saveAsCommentCheckBox { get; set; }

        [Outlet]
        private NSPopUpButton scoreRangePopUpButton { get; set; }

        [Outlet]
        private NSButton voiceCheckBox { get; set; }

        #endregion

        #region 構築・破棄

        /// <summary>
        /// Used by the runtime when the controller is created from the storyboard; the data arrives
        /// later through Init.
        /// </summary>
        public PrefViewController(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Stores references only and touches no control, so it can run before the view is loaded;
        /// it must run before ViewWillAppear.
        /// </summary>
        public void Init(
            ViewPref pref,
            string[] tempPath,
            NSImage[] board,
            NSImage[] koma)
        {
            viewPref = pref;
            komaotoTempPath = tempPath;
            boardImages = board;
            komaImages = koma;
        }

        #endregion

        #region その他の public メソッド オーバーライド

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Later appearances return at once, keeping whatever the user has already changed in
            // the controls.
            if (firstAppear)
            {
                firstAppear = false;
            }
            else
            {
                return;
            }

            // 最初の1回
            gamesLimitController = StoryboardUtil.GetUpDownViewController();
            floodgateTimeController = StoryboardUtil.GetUpDownViewController();
            floodgateIncController = StoryboardUtil.GetUpDownViewController();
            // Pop-up indices are one less than the KifuType value, e.g. value 1 selects item 0;
            // okButton_Click adds the 1 back.
            kifuTypePopUpButton.SelectItem((int)viewPref.KifuType - 1);
            // Given the container outlet, the stored count and the numbers 0 and 10000.
            gamesLimitController.Init(
                gamesLimitContainer,
                viewPref.GameResultLimitCount,
                0,
                10000);
            // Each check box mirrors one bool preference: On for true, Off for false.
            highlightCheckBox.State = viewPref.HighlightLastMove ? NSCellStateValue.On : NSCellStateValue.Off;
            animateCheckBox.State = viewPref.AnimateMove ? NSCellStateValue.On : NSCellStateValue.Off;
            hideCheckBox.State = viewPref.HideEngineInfo ? NSCellStateValue.On : NSCellStateValue.Off;
            saveAsCommentCheckBox.State = viewPref.SaveScoreAndPvAsComment ? NSCellStateValue.On : NSCellStateValue.Off;
            reverseGoteScoreCheckBox.State = viewPref.ReverseGoteScore ? NSCellStateValue.On : NSCellStateValue.Off;
            // Only 1000, 2000, 3000, 5000 and 10000 have items; any other stored value shows the
            // first item, so pressing OK turns it into 1000.
            switch (viewPref.ScoreRange)
            {
                case 1000:
                    scoreRangePopUpButton.SelectItem(0);
                    break;

                case 2000:
                    scoreRangePopUpButton.SelectItem(1);
                    break;

                case 3000:
                    scoreRangePopUpButton.SelectItem(2);
                    break;

                case 5000:
                    scoreRangePopUpButton.SelectItem(3);
                    break;

                case 10000:
                    scoreRangePopUpButton.SelectItem(4);
                    break;

                default:
                    scoreRangePopUpButton.SelectItem(0);
                    break;
            }

            // The enum's numeric value is used directly as the item index.
            infoLocationPopUpButton.SelectItem((int)viewPref.InfoViewLocation);
            // A stored 3 selects item 1, 4 selects item 2 and anything else item 0; okButton_Click
            // maps back the same way, so e.g. a stored 5 is saved as 0.
            digitGroupPopUpButton.SelectItem(
                viewPref.DigitGroup == 3
                ? 1
                : viewPref.DigitGroup == 4
                ? 2
                : 0);
            makeGraphCheckBox.State = viewPref.MakeGraphFromComment ? NSCellStateValue.On : NSCellStateValue.Off;
            convertPvFormatCheckBox.State = viewPref.ConvertPvFormatInComment ? NSCellStateValue.On : NSCellStateValue.Off;
            // Both floodgate helpers are given 0 and 999 after the stored value.
            floodgateTimeController.Init(
                floodgateTimeContainer,
                viewPref.FloodgateNormalTime,
                0,
                999);
            floodgateIncController.Init(
                floodgateIncContainer,
                viewPref.FloodgateNormalIncrement,
                0,
                999);
            komaotoCheckBox.State = viewPref.PlayKomaoto ? NSCellStateValue.On : NSCellStateValue.Off;
            komaotoPopUpButton.SelectItem(viewPref.KomaotoNum);
            // The sound choice and its preview button are usable only while komaoto is on, the
            // same rule komaotoCheckBox_CheckedChanged applies later.
            komaotoPopUpButton.Enabled = viewPref.PlayKomaoto;
            komaotoButton.Enabled = viewPref.PlayKomaoto;
            voiceCheckBox.State = viewPref.PlayByoyomiVoice ? NSCellStateValue.On : NSCellStateValue.Off;
            komaPopUpButton.SelectItem((int)viewPref.KomaType);
            boardPopUpButton.SelectItem(viewPref.BoardNum);
            // Both pop-ups share one selector, so changing either redraws the sample.
            komaPopUpButton.Action = new ObjCRuntime.Selector("komaBoardPopUpButton_SelectedIndexChanged:");
            komaPopUpButton.Target = this;
            boardPopUpButton.Action = new ObjCRuntime.Selector("komaBoardPopUpButton_SelectedIndexChanged:");
            boardPopUpButton.Target = this;

            // Runs after the koma and board pop-ups are set, because it reads their selected
            // indices.
            MakeSampleView();
            kifuSpeedSlider.DoubleValue = viewPref.ReplaySpeed;
            // Shift_JIS is offered when the UI language is Japanese or the saved encoding already
            // is Shift_JIS; UTF-8 is always added last.
            var useShiftJIS =
                string.Equals(viewPref.SavedFileEncoding.WebName, "shift_jis");
            if (
                string.Equals(Resources.Language, "Japanese")
                ||
                useShiftJIS)
            {
                encodePopUpButton.AddItem("Shift_JIS");
            }

            encodePopUpButton.AddItem("UTF-8");
            // With one item, that item is UTF-8; with two, index 0 is Shift_JIS and index 1 is
            // UTF-8. E.g. a Japanese UI with UTF-8 saved gives two items and selects 1.
            if ((encodePopUpButton.ItemCount == 1) || useShiftJIS)
            {
                encodePopUpButton.SelectItem(0);
            }
            else
            {
                encodePopUpButton.SelectItem(1);
            }

            // Done once, after every control is filled.
            View.Window.Center();
        }

        #endregion

        #region private メソッド

        /// <summary>
        /// Renders a preview into a new image the size of boardImageView: a black frame, the
        /// selected board inside it and one piece from the selected koma set at (1,1). The result
        /// replaces the image view's image.
        /// </summary>
        private void MakeSampleView()
        {
            var image = new NSImage(boardImageView.Bounds.Size);
            // Inset by 1 so the board does not cover the frame stroked on the full rectangle.
            var boardRect = image.AlignmentRect.Inset(1, 1);
            // The piece size is taken from the image at index 1 and used for whichever piece is
            // drawn.
            var komaRect = new CGRect(CGPoint.Empty, komaImages[1].Size);
            var komaDrawRect = new CGRect(new CGPoint(1, 1), komaRect.Size);
            var path = new NSBezierPath();
            path.AppendPathWithRect(image.AlignmentRect);
            // Drawing calls up to UnlockFocus go into image instead of the screen.
            image.LockFocus();

            NSColor.Black.Set();
            path.Stroke();
            // The same rectangle is used as the source, so the board image is drawn unscaled at
            // those coordinates instead of being fitted.
            boardImages[boardPopUpButton.IndexOfSelectedItem].Draw(
                boardRect,
                boardRect,
                NSCompositingOperation.SourceOver,
                1);
            // Each koma set spans 32 entries, and the offset GinNari - Gin within the set picks
            // the piece shown; e.g. set index 2 starts at entry 64.
            komaImages[
                (komaPopUpButton.IndexOfSelectedItem * 32) +
                (int)KomaNum.GinNari -
                (int)KomaNum.Gin]
                .Draw(
                komaDrawRect,
                komaRect,
                NSCompositingOperation.SourceOver,
                1);
            image.UnlockFocus();

            boardImageView.Image = image;
        }

        #endregion

        #region イベント ハンドラ

        /// <summary>
        /// Target of both pop-ups' Action set in ViewWillAppear; the argument is not used.
        /// </summary>
        [Export("komaBoardPopUpButton_SelectedIndexChanged:")]
        private void komaBoardPopUpButton_SelectedIndexChanged(NSNotification notification)
        {
            this.MakeSampleView();
        }

        #endregion

        #region private メソッド

        /// <summary>
        /// キャンセルボタンがクリックされた。
        /// </summary>
        [Action("cancelButton_Click:")]
        private void cancelButton_Click(NSObject sender)
        {
            // Code 2 is what the modal session returns, so its caller can tell Cancel from OK;
            // viewPref is left as it was.
            NSApplication.SharedApplication.StopModalWithCode(2);
        }

        [Action("komaotoButton_Click:")]
        private void komaotoButton_Click(NSObject sender)
        {
            // Plays nothing if the file for the selected item does not exist; a new NSSound is
            // created on each click.
            if (File.Exists(komaotoTempPath[komaotoPopUpButton.IndexOfSelectedItem]))
            {
                new NSSound(komaotoTempPath[komaotoPopUpButton.IndexOfSelectedItem], false).Play();
            }
        }

        [Action("komaotoCheckBox_CheckedChanged:")]
        private void komaotoCheckBox_CheckedChanged(NSObject sender)
        {
            // Both controls follow the check box and are enabled only while it is On.
            komaotoPopUpButton.Enabled = komaotoCheckBox.State == NSCellStateValue.On;
            komaotoButton.Enabled = komaotoCheckBox.State == NSCellStateValue.On;
        }

        /// <summary>
        /// OK ボタンがクリックされた。
        /// </summary>
        [Action("okButton_Click:")]
        private void okButton_Click(NSObject sender)
        {
            // Adds 1 back to the pop-up index, the inverse of ViewWillAppear.
            viewPref.KifuType = (KifuType)(int)(kifuTypePopUpButton.IndexOfSelectedItem + 1);
            viewPref.GameResultLimitCount = (int)gamesLimitController.GetValue();
            viewPref.HighlightLastMove = highlightCheckBox.State == NSCellStateValue.On;
            viewPref.AnimateMove = animateCheckBox.State == NSCellStateValue.On;
            viewPref.HideEngineInfo = hideCheckBox.State == NSCellStateValue.On;
            viewPref.SaveScoreAndPvAsComment = saveAsCommentCheckBox.State == NSCellStateValue.On;
            viewPref.ReverseGoteScore = reverseGoteScoreCheckBox.State == NSCellStateValue.On;
            // There is no default case: if nothing is selected (index -1), ScoreRange keeps its
            // old value.
            var index = (long)scoreRangePopUpButton.IndexOfSelectedItem;
            switch (index)
            {
                case 0:
                    viewPref.ScoreRange = 1000;
                    break;

                case 1:
                    viewPref.ScoreRange = 2000;
                    break;

                case 2:
                    viewPref.ScoreRange = 3000;
                    break;

                case 3:
                    viewPref.ScoreRange = 5000;
                    break;

                case 4:
                    viewPref.ScoreRange = 10000;
                    break;
            }

            viewPref.InfoViewLocation = (InfoViewLocation)(int)infoLocationPopUpButton.IndexOfSelectedItem;
            // Inverse of the mapping in ViewWillAppear: item 1 gives 3, item 2 gives 4, anything
            // else 0.
            viewPref.DigitGroup =
                digitGroupPopUpButton.IndexOfSelectedItem == 1
                ? 3
                : digitGroupPopUpButton.IndexOfSelectedItem == 2
                ? 4
                : 0;
            viewPref.MakeGraphFromComment = makeGraphCheckBox.State == NSCellStateValue.On;
            viewPref.ConvertPvFormatInComment = convertPvFormatCheckBox.State == NSCellStateValue.On;
            viewPref.FloodgateNormalTime = (int)floodgateTimeController.GetValue();
            viewPref.FloodgateNormalIncrement = (int)floodgateIncController.GetValue();
            viewPref.PlayKomaoto = komaotoCheckBox.State == NSCellStateValue.On;
            // Stored as the index later used to pick from the sound paths.
            viewPref.KomaotoNum = (int)komaotoPopUpButton.IndexOfSelectedItem;
            viewPref.PlayByoyomiVoice = voiceCheckBox.State == NSCellStateValue.On;
            viewPref.KomaType = (KomaType)(int)komaPopUpButton.IndexOfSelectedItem;
            viewPref.BoardNum = (int)boardPopUpButton.IndexOfSelectedItem;
            // The cast truncates, e.g. a slider value of 2.7 is saved as 2.
            viewPref.ReplaySpeed = (int)kifuSpeedSlider.DoubleValue;
            // Mirrors the item layout built in ViewWillAppear: a lone item or index 1 is UTF-8,
            // and index 0 of two items is Shift_JIS.
            if ((encodePopUpButton.ItemCount == 1) || (encodePopUpButton.IndexOfSelectedItem == 1))
            {
                viewPref.SavedFileEncoding = Portable.Text.Encoding.UTF8;
            }
            else
            {
                viewPref.SavedFileEncoding = Portable.Text.Encoding.GetEncoding("shift_jis");
            }

            // Code 1 signals OK and is sent only after every value has been written.
            NSApplication.SharedApplication.StopModalWithCode(1);
        }

        /// <summary>
        /// Disposes each outlet that is set and clears it, so a repeated call skips outlets already
        /// released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (animateCheckBox != null)
            {
                animateCheckBox.Dispose();
                animateCheckBox = null;
            }

            if (boardImageView != null)
            {
                boardImageView.Dispose();
                boardImageView = null;
            }

            if (boardPopUpButton != null)
            {
                boardPopUpButton.Dispose();
                boardPopUpButton = null;
            }

            if (convertPvFormatCheckBox != null)
            {
                convertPvFormatCheckBox.Dispose();
                convertPvFormatCheckBox = null;
            }

            if (digitGroupPopUpButton != null)
            {
                digitGroupPopUpButton.Dispose();
                digitGroupPopUpButton = null;
            }

            if (encodePopUpButton != null)
            {
                encodePopUpButton.Dispose();
                encodePopUpButton = null;
            }

            if (floodgateIncContainer != null)
            {
                floodgateIncContainer.Dispose();
                floodgateIncContainer = null;
            }

            if (floodgateTimeContainer != null)
            {
                floodgateTimeContainer.Dispose();
                floodgateTimeContainer = null;
            }

            if (gamesLimitContainer != null)
            {
                gamesLimitContainer.Dispose();
                gamesLimitContainer = null;
            }

            if (hideCheckBox != null)
            {
                hideCheckBox.Dispose();
                hideCheckBox = null;
            }

            if (highlightCheckBox != null)
            {
                highlightCheckBox.Dispose();
                highlightCheckBox = null;
            }

            if (infoLocationPopUpButton != null)
            {
                infoLocationPopUpButton.Dispose();
                infoLocationPopUpButton = null;
            }

            if (kifuSpeedSlider != null)
            {
                kifuSpeedSlider.Dispose();
                kifuSpeedSlider = null;
            }

            if (kifuTypePopUpButton != null)
            {
                kifuTypePopUpButton.Dispose();
                kifuTypePopUpButton = null;
            }

            if (komaotoButton != null)
            {
                komaotoButton.Dispose();
                komaotoButton = null;
            }

            if (komaotoCheckBox != null)
            {
                komaotoCheckBox.Dispose();
                komaotoCheckBox = null;
            }

            if (komaotoPopUpButton != null)
            {
                komaotoPopUpButton.Dispose();
                komaotoPopUpButton = null;
            }

            if (komaPopUpButton != null)
            {
                komaPopUpButton.Dispose();
                komaPopUpButton = null;
            }

            if (makeGraphCheckBox != null)
            {
                makeGraphCheckBox.Dispose();
                makeGraphCheckBox = null;
            }

            if (reverseGoteScoreCheckBox != null)
            {
                reverseGoteScoreCheckBox.Dispose();
                reverseGoteScoreCheckBox = null;
            }

            if (saveAsCommentCheckBox != null)
            {
                saveAsCommentCheckBox.Dispose();
                saveAsCommentCheckBox = null;
            }

            if (scoreRangePopUpButton != null)
            {
                scoreRangePopUpButton.Dispose();
                scoreRangePopUpButton = null;
            }

            if (voiceCheckBox != null)
            {
                voiceCheckBox.Dispose();
                voiceCheckBox = null;
            }
        }

        #endregion
    }
}
