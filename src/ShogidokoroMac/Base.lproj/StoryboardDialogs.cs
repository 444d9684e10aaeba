/*
 * Backs three storyboard dialog panes and a menu delegate: match-series settings, auto-save
 * preferences, and the score range of an evaluation graph. The series and auto-save controllers
 * get their starting values through Init, fill their controls once on the first ViewWillAppear,
 * and then report the user's choices through getters or Adopt. The series pane keeps the
 * alternate-turn check box in step with the series check box and the hirate flag. The graph
 * controller passes range picks to the main view controller, and the menu delegate ticks the
 * matching item each time the menu opens.
 */
using System;
using System.IO;

using Foundation;
using AppKit;

using ShogidokoroMac.Properties;

namespace ShogidokoroMac.Base.lproj
{
    [Register("SeriesViewController")]
    public class SeriesViewController : NSViewController
    {
        /// <summary>
        /// ViewWillAppear can run more than once. Only the first run fills the controls, so later
        /// appearances keep what the user has already edited.
        /// </summary>
        bool firstAppear = true;

        /// <summary>
        /// Starting values copied by Init. isHirate is also changed by SetAlternate and read by the
        /// check-box handler.
        /// </summary>
        bool isCheckBoxOn;
        int seriesGames;
        bool isAlternate;
        bool isHirate;
        bool isP2PMatch;
        UpDownViewController seriesController;

        [Outlet]
        NSButton alternateCheckBox { get; set; }

        [Outlet]
        NSButton seriesCheckBox { get; set; }

        [Outlet]
        NSView seriesContainer { get; set; }

        [Outlet]
        NSTextField seriesLabel { get; set; }

        public SeriesViewController(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Call this before the view first appears, because ViewWillAppear reads these fields only
        /// on that first run.
        /// </summary>
        public void Init(bool isOn, int games, bool alter, bool hirate, bool isP2P)
        {
            this.isCheckBoxOn = isOn;
            this.seriesGames = games;
            this.isAlternate = alter;
            this.isHirate = hirate;
            this.isP2PMatch = isP2P;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (this.firstAppear) { this.firstAppear = false; }
            else { return; }

            this.seriesCheckBox.State = this.isCheckBoxOn ? NSCellStateValue.On : NSCellStateValue.Off;

            // The stepper for the game count starts at seriesGames, is limited to 1 through 9999,
            // and is editable only while the series box is on.
            this.seriesController = StoryboardUtil.GetUpDownViewController();
            this.seriesController.Init(this.seriesContainer, this.seriesGames, 1, 9999);
            this.seriesController.SetEnable(this.isCheckBoxOn);

            // In a P2P match the alternate box is hidden. The other methods test Hidden before
            // touching it.
            if (!this.isP2PMatch)
            {
                // The box is ticked only when both alter and hirate were passed in, and it is
                // usable only when the series box is on and hirate holds.
                this.alternateCheckBox.State = (this.isAlternate && this.isHirate) ? NSCellStateValue.On : NSCellStateValue.Off;
                this.alternateCheckBox.Enabled = this.isCheckBoxOn & this.isHirate;
            }
            else { this.alternateCheckBox.Hidden = true; }
        }

        /// <summary>
        /// Disabling also forces the series box off and runs the change handler, so the stepper and
        /// the alternate box follow. The handler is skipped while seriesController is null, which
        /// is the case before the first appearance.
        /// </summary>
        public void EnableSeriesCheckBox(bool enable)
        {
            this.seriesCheckBox.Enabled = enable;
            if (!this.alternateCheckBox.Hidden) { this.alternateCheckBox.Enabled = this.seriesCheckBox.State == NSCellStateValue.On & enable; }
            this.seriesLabel.TextColor = enable ? NSColor.Label : NSColor.DisabledControlText;

            if (enable == false)
            {
                this.seriesCheckBox.State = NSCellStateValue.Off;
                if (this.seriesController != null) { this.seriesCheckBox_CheckedChanged(this.seriesCheckBox); }
            }
        }

        public bool IsSeriesChecked() { return this.seriesCheckBox.State == NSCellStateValue.On; }

        /// <summary>
        /// Needs the box checked and more than one game. For example, checked with 1 game gives
        /// false. Relies on seriesController, which exists only after the first appearance.
        /// </summary>
        public bool IsSeriesMatch() { return this.seriesCheckBox.State == NSCellStateValue.On && this.seriesController.GetValue() > 1; }

        public int GetGames() { return (int)this.seriesController.GetValue(); }

        public bool AlternateTurn() { return this.alternateCheckBox.State == NSCellStateValue.On; }

        /// <summary>
        /// Returns early when the flag is unchanged, so a repeated call does not override the
        /// user's choice. Switching to hirate ticks the alternate box and enables it only if the
        /// series box is on. Switching away unticks it and disables it.
        /// </summary>
        public void SetAlternate(bool hirate)
        {
            if (hirate == this.isHirate) { return; }

            if (hirate)
            {
                this.alternateCheckBox.State = NSCellStateValue.On;
                this.alternateCheckBox.Enabled = this.seriesCheckBox.State == NSCellStateValue.On;
            }
            else
            {
                this.alternateCheckBox.State = NSCellStateValue.Off;
                this.alternateCheckBox.Enabled = false;
            }

            this.isHirate = hirate;
        }

        /// <summary>
        /// Wired to the series box and also called directly by EnableSeriesCheckBox.
        /// </summary>
        [Action("seriesCheckBox_CheckedChanged:")]
        void seriesCheckBox_CheckedChanged(NSObject sender)
        {
            this.seriesController.SetEnable(this.seriesCheckBox.State == NSCellStateValue.On);
            if (!this.alternateCheckBox.Hidden) { this.alternateCheckBox.Enabled = (this.seriesCheckBox.State == NSCellStateValue.On && this.isHirate); }
        }

        void ReleaseDesignerOutlets()
        {
            if (this.alternateCheckBox != null) { this.alternateCheckBox.Dispose(); this.alternateCheckBox = null; }
            if (this.seriesCheckBox != null) { this.seriesCheckBox.Dispose(); this.seriesCheckBox = null; }
            if (this.seriesContainer != null) { this.seriesContainer.Dispose(); this.seriesContainer = null; }
            if (this.seriesLabel != null) { this.seriesLabel.Dispose(); this.seriesLabel = null; }
        }
    }

    [Register("AutoSaveViewController")]
    public class AutoSaveViewController : NSViewController
    {
        /// <summary>
        /// Supplied by Init. ViewWillAppear reads it, and Adopt writes the edited values back into
        /// it.
        /// </summary>
        AutoSavePref autoSavePref;

        bool firstAppear = true;

        [Outlet]
        NSButton autoSaveCheckBox { get; set; }

        [Outlet]
        NSPopUpButton kifuTypePopUpButton { get; set; }

        [Outlet]
        NSButton pathButton { get; set; }

        [Outlet]
        NSTextField pathTextField { get; set; }

        public AutoSaveViewController(IntPtr handle) : base(handle) { }

        public void Init(AutoSavePref pref) { this.autoSavePref = pref; }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            if (this.firstAppear) { this.firstAppear = false; }
            else { return; }

            this.autoSaveCheckBox.State = this.autoSavePref.IsAutoSave ? NSCellStateValue.On : NSCellStateValue.Off;
            this.pathTextField.StringValue = this.autoSavePref.Path;

            // Maps the kifu type to a pop-up index: CSA is 0, KIF is 1, PSN is 2. Any other type
            // falls back to index 0.
            int index = 0;
            if (this.autoSavePref.KifuType == KifuType.CSA) { index = 0; }
            else if (this.autoSavePref.KifuType == KifuType.KIF) { index = 1; }
            else if (this.autoSavePref.KifuType == KifuType.PSN) { index = 2; }
            this.kifuTypePopUpButton.SelectItem(index);

            // The format pop-up and the path button are usable only while auto save is on.
            this.kifuTypePopUpButton.Enabled = this.autoSavePref.IsAutoSave;
            this.pathButton.Enabled = this.autoSavePref.IsAutoSave;
        }

        /// <summary>
        /// Fails and warns only when auto save is on and the folder in the text field does not
        /// exist. With auto save off, any path passes.
        /// </summary>
        public bool IsValid()
        {
            if (this.autoSaveCheckBox.State == NSCellStateValue.On && !Directory.Exists(this.pathTextField.StringValue))
            {
                AlertUtil.ShowWarning(Resources.Warning, Resources.NoSaveLocation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The flag is always stored, but the path and format are stored only when auto save is on,
        /// so turning it off keeps the earlier path and format. A selected index outside 0 to 2
        /// leaves KifuType unchanged.
        /// </summary>
        public void Adopt()
        {
            this.autoSavePref.IsAutoSave = this.autoSaveCheckBox.State == NSCellStateValue.On;
            if (this.autoSaveCheckBox.State == NSCellStateValue.On)
            {
                this.autoSavePref.Path = this.pathTextField.StringValue;

                if (this.kifuTypePopUpButton.IndexOfSelectedItem == 0) { this.autoSavePref.KifuType = KifuType.CSA; }
                else if (this.kifuTypePopUpButton.IndexOfSelectedItem == 1) { this.autoSavePref.KifuType = KifuType.KIF; }
                else if (this.kifuTypePopUpButton.IndexOfSelectedItem == 2) { this.autoSavePref.KifuType = KifuType.PSN; }
            }
        }

        [Action("autoSaveCheckBox_CheckedChanged:")]
        void autoSaveCheckBox_CheckedChanged(NSObject sender)
        {
            this.kifuTypePopUpButton.Enabled = this.autoSaveCheckBox.State == NSCellStateValue.On;
            this.pathButton.Enabled = this.autoSaveCheckBox.State == NSCellStateValue.On;
        }

        [Action("pathButton_Click:")]
        void pathButton_Click(NSObject sender)
        {
            // The panel starts in the folder currently typed, if that folder exists. Only OK
            // copies the chosen path back, and the using block disposes the panel.
            using (var savePanel = PanelUtil.GetFolderPanel(Resources.ChooseSaveLocation, "OK"))
            {
                savePanel.CanCreateDirectories = true;

                if (Directory.Exists(this.pathTextField.StringValue)) { savePanel.DirectoryUrl = NSUrl.CreateFileUrl(this.pathTextField.StringValue, null); }

                if (savePanel.RunModal() == (long)NSModalResponse.OK) { this.pathTextField.StringValue = savePanel.Url.Path; }
            }
        }

        void ReleaseDesignerOutlets()
        {
            if (this.autoSaveCheckBox != null) { this.autoSaveCheckBox.Dispose(); this.autoSaveCheckBox = null; }
            if (this.kifuTypePopUpButton != null) { this.kifuTypePopUpButton.Dispose(); this.kifuTypePopUpButton = null; }
            if (this.pathButton != null) { this.pathButton.Dispose(); this.pathButton = null; }
            if (this.pathTextField != null) { this.pathTextField.Dispose(); this.pathTextField = null; }
        }
    }

    [Register("GraphViewController")]
    public class GraphViewController : NSViewController
    {
        /// <summary>
        /// Set by Init. The menu actions read its viewPref and call its SetScoreRange.
        /// </summary>
        MainViewController mainViewController;

        [Outlet]
        NSMenu scoreRangeMenu { get; set; }

        public GraphViewController(IntPtr handle) : base(handle) { }

        /// <summary>
        /// The storyboard outlet must already be loaded, because this installs the delegate on
        /// scoreRangeMenu.
        /// </summary>
        public void Init(MainViewController viewController)
        {
            this.mainViewController = viewController;
            scoreRangeMenu.Delegate = new ScoreRangeMenuDelegate(viewController.viewPref);
        }

        public override void ViewDidLayout()
        {
            base.ViewDidLayout();

            // && binds tighter than ||, so layout is skipped while the window delegate reports
            // zooming or when the view has no positive width or height. The casts assume a
            // MainWindowDelegate window delegate and a GraphView view.
            var delegat = (MainWindowDelegate)View.Window.Delegate;
            if (delegat != null && delegat.ZoomingWindowNow() || View.Frame.Width <= 0 || View.Frame.Height <= 0) { return; }
            var g = (GraphView)View;
            g.ChangeGraphWidth();
        }

        /// <summary>
        /// Each range item calls SetScoreRange only when the value differs, so picking the current
        /// range does nothing.
        /// </summary>
        [Action("fiveKMenuItem_Click:")]
        void fiveKMenuItem_Click(NSObject sender) { if (this.mainViewController.viewPref.ScoreRange != 5000) { this.mainViewController.SetScoreRange(5000); } }

        [Action("oneKMenuItem_Click:")]
        void oneKMenuItem_Click(NSObject sender) { if (this.mainViewController.viewPref.ScoreRange != 1000) { this.mainViewController.SetScoreRange(1000); } }

        [Action("tenKMenuItem_Click:")]
        void tenKMenuItem_Click(NSObject sender) { if (this.mainViewController.viewPref.ScoreRange != 10000) { this.mainViewController.SetScoreRange(10000); } }

        [Action("threeKMenuItem_Click:")]
        void threeKMenuItem_Click(NSObject sender) { if (this.mainViewController.viewPref.ScoreRange != 3000) { this.mainViewController.SetScoreRange(3000); } }

        [Action("twoKMenuItem_Click:")]
        void twoKMenuItem_Click(NSObject sender) { if (this.mainViewController.viewPref.ScoreRange != 2000) { this.mainViewController.SetScoreRange(2000); } }

        void ReleaseDesignerOutlets()
        {
            if (this.scoreRangeMenu != null) { this.scoreRangeMenu.Dispose(); this.scoreRangeMenu = null; }
        }
    }

    public class ScoreRangeMenuDelegate : NSMenuDelegate
    {
        ViewPref viewPref;

        public ScoreRangeMenuDelegate(ViewPref pref) { this.viewPref = pref; }

        /// <summary>
        /// Items 0 to 4 stand for 1000, 2000, 3000, 5000 and 10000. For example, ScoreRange 3000
        /// ticks only item 2, and a value outside the list leaves every item unticked.
        /// </summary>
        public override void MenuWillOpen(NSMenu menu)
        {
            menu.ItemAt(0).State = this.viewPref.ScoreRange == 1000 ? NSCellStateValue.On : NSCellStateValue.Off;
            menu.ItemAt(1).State = this.viewPref.ScoreRange == 2000 ? NSCellStateValue.On : NSCellStateValue.Off;
            menu.ItemAt(2).State = this.viewPref.ScoreRange == 3000 ? NSCellStateValue.On : NSCellStateValue.Off;
            menu.ItemAt(3).State = this.viewPref.ScoreRange == 5000 ? NSCellStateValue.On : NSCellStateValue.Off;
            menu.ItemAt(4).State = this.viewPref.ScoreRange == 10000 ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        /// <summary>
        /// Deliberately empty override, so highlighting an item does nothing.
        /// </summary>
        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item) { }
    }
}
