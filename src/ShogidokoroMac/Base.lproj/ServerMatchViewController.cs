/*
 * Runs the modal dialog that sets up a match against a network server, played by a human or by a
 * local engine, with a time-control section shown only in floodgate mode. Init records the
 * preferences, the engine list and the mode flags in a fresh MatchInfo. The first ViewWillAppear
 * builds the host list for the mode and embeds the HumanEngine and AutoSave child controllers. It
 * also loads every field from ServerMatchPref, and it either creates the hour, minute and
 * byoyomi/increment up-down controllers or hides the floodgate-only controls and shrinks the
 * window. OK runs IsValid; Adopt then writes the controls back into the preferences and child
 * controllers and fills matchInfo through ServerMatchPref.SetToMatchInfo before the modal session
 * stops.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using ShogidokoroMac.Properties;
namespace ShogidokoroMac.Base.lproj
{
    [Register("ServerMatchViewController")]
    public class ServerMatchViewController : NSViewController
    {
        /// <summary>
        /// Created in Init, which also sets IsFloodgate and IsDenryu, and completed by Adopt; the
        /// caller reads it after the dialog returns OK.
        /// </summary>
        public MatchInfo matchInfo;

        ServerMatchPref serverMatchPref;
        List<Engine> engineList;
        AutoSavePref autoSavePref;
        ViewPref viewPref;

        HumanEngineViewController humanEngineControl;
        AutoSaveViewController autoSaveControl;

        /// <summary>
        /// The host radio button last handled by hostNameRadioButton_CheckedChanged. It starts
        /// null, so the first call, made from ViewWillAppear, always applies.
        /// </summary>
        NSButton hostNameRadioButton;
        UpDownViewController hourController;
        UpDownViewController minuteController;
        UpDownViewController byoIncController;
        /// <summary>
        /// Same role as hostNameRadioButton, but for the time radio buttons. It is only set in
        /// floodgate mode.
        /// </summary>
        NSButton timeCheckedRadioButton;

        bool firstAppear = true;

        public ServerMatchViewController(nint handle) : base(handle)
        {
        }

        /// <summary>
        /// Stores references only; Adopt later mutates pref, savePref and the engine entries in
        /// place. If both flags are true, ViewWillAppear and Adopt treat the match as floodgate,
        /// because IsFloodgate is tested first.
        /// </summary>
        public void Init(ServerMatchPref pref, AutoSavePref savePref, ViewPref vPref, List<Engine> list, bool isFloodgate, bool isDenryu)
        {
            matchInfo = new MatchInfo();

            serverMatchPref = pref;
            autoSavePref = savePref;
            viewPref = vPref;
            engineList = list;
            matchInfo.IsFloodgate = isFloodgate;
            matchInfo.IsDenryu = isDenryu;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Setup runs only once; repeating it would add duplicate pop-up items and embed the
            // child views a second time.
            if (firstAppear)
                firstAppear = false;
            else
                return;

            hostNameTextField.Delegate = new TextFieldDelegate(hostNameTextField);

            List<string> hostNameList = new List<string>();

            // Each mode offers its own fixed host list, and the loop below matches the stored host
            // name against it.
            if (matchInfo.IsFloodgate)
            {
                View.Window.Title += " (floodgate)";

                hostNameList.Add("wdoor.c.u-tokyo.ac.jp");
                hostNameList.Add("gserver.denryu-sen.jp");
            }
            else if (matchInfo.IsDenryu)
            {
                View.Window.Title += string.Format(" ({0})", Resources.Denryusen);

                hostNameList.Add("gserver.denryu-sen.jp");
            }
            else
            {
                hostNameList.Add("wdoor.c.u-tokyo.ac.jp");
                hostNameList.Add("gserver.computer-shogi.org");
            }

            // Stays -1 when the stored host name is not in the list.
            var hostNameIndex = -1;

            for (int i = 0; i < hostNameList.Count; i++)
            {
                hostNamePopUpButton.AddItem(hostNameList[i]);

                if (hostNameList[i].Equals(serverMatchPref.HostName))
                    hostNameIndex = i;
            }

            // A listed host, or an empty stored name, selects list mode; Math.Max turns the empty
            // case's -1 into the first item. Any other stored name goes into the free-text field
            // instead. The handler is called directly because setting State in code does not send
            // the button's action.
            if (hostNameIndex >= 0 || serverMatchPref.HostName.Equals(""))
            {
                hostNamePopUpButton.SelectItem(Math.Max(hostNameIndex, 0));
                hostNameListRadioButton.State = NSCellStateValue.On;
                hostNameRadioButton_CheckedChanged(hostNameListRadioButton);
            }
            else
            {
                hostNameTextField.StringValue = serverMatchPref.HostName;
                hostNameTextRadioButton.State = NSCellStateValue.On;
                hostNameRadioButton_CheckedChanged(hostNameTextRadioButton);
            }

            // The HumanEngineChanged callback lets the child notify this dialog when the player
            // choice changes.
            humanEngineControl = StoryboardUtil.GetViewController("HumanEngine") as HumanEngineViewController;

            humanEngineControl.Init(Resources.ThisSidePlayer, serverMatchPref.HumanEngine, engineList, HumanEngineChanged);

            humanEngineContainer.AddSubview(humanEngineControl.View);

            loginNameTextField.StringValue = serverMatchPref.LoginName;

            // The plain and secure password fields share one frame, so
            // showPasswordCharCheckBox_CheckedChanged can swap their visibility in place.
            passwordPlainTextField.Frame = passwordSecureTextField.Frame;

            // The stored password is loaded only when saving was enabled; otherwise both fields
            // keep their initial contents.
            if (serverMatchPref.SavePassword)
            {
                passwordPlainTextField.StringValue = serverMatchPref.Password;
                passwordSecureTextField.StringValue = serverMatchPref.Password;
            }

            savePasswordCheckBox.State = serverMatchPref.SavePassword ? NSCellStateValue.On : NSCellStateValue.Off;
            showPasswordCharCheckBox.State = serverMatchPref.ShowPasswordChar ? NSCellStateValue.On : NSCellStateValue.Off;

            // Called with null because the handler ignores sender. It shows the field that matches
            // the checkbox and copies the text into it.
            showPasswordCharCheckBox_CheckedChanged(null);

            if (matchInfo.IsFloodgate)
            {
                logoutCheckBox.State = serverMatchPref.FloodgateLogoutWhenRejected ? NSCellStateValue.On : NSCellStateValue.Off;
                reLoginCheckBox.State = serverMatchPref.FloodgateReLogin ? NSCellStateValue.On : NSCellStateValue.Off;

                normalTimeRadioButton.Title = string.Format(Resources.FloodgateNormalTime, viewPref.FloodgateNormalTime, viewPref.FloodgateNormalIncrement);

                // FloodgateAvailableTime is in seconds. For example, 5400 gives TotalHours 1.5,
                // which the cast truncates to 1 hour, and Minutes 30.
                var time = new TimeSpan(0, 0, serverMatchPref.FloodgateAvailableTime);

                hourController = StoryboardUtil.GetUpDownViewController();
                minuteController = StoryboardUtil.GetUpDownViewController();
                byoIncController = StoryboardUtil.GetUpDownViewController();

                hourController.Init(hourContainer, (long)time.TotalHours, 0, 99);
                minuteController.Init(minuteContainer, time.Minutes, 0, 59);
                byoIncController.Init(byoIncContainer, serverMatchPref.FloodgateByoIncTime, 0, 999);

                // Index 0 stands for FloodgateUseByoyomi true and 1 for false; Adopt reads the
                // index back with the same mapping.
                byoIncPopUpButton.SelectItem(serverMatchPref.FloodgateUseByoyomi ? 0 : 1);

                // The handler is invoked directly so the up-down controls' enabled state and
                // timeCheckedRadioButton match the loaded choice.
                if (serverMatchPref.FloodgateUseNormalTime)
                {
                    normalTimeRadioButton.State = NSCellStateValue.On;
                    timeRadioButton_CheckedChanged(normalTimeRadioButton);
                }
                else
                {
                    optionalTimeRadioButton.State = NSCellStateValue.On;
                    timeRadioButton_CheckedChanged(optionalTimeRadioButton);
                }
            }
            else
            {
                // Outside floodgate mode, the window is shortened by the gap between the bottoms
                // of the logout checkbox and the auto-save container, less 2. For example, bottoms
                // of 300 and 120 remove 178 points. The floodgate-only controls are then hidden,
                // and the up-down controllers are never created.
                var rect = View.Window.Frame;

                var subHeight = (int)logoutCheckBox.Frame.Bottom - (int)autoSaveContainer.Frame.Bottom - 2;

                rect.Height -= subHeight;

                View.Window.SetFrame(rect, true);

                logoutCheckBox.Hidden = true;
                reLoginCheckBox.Hidden = true;
                timeBox.Hidden = true;
            }

            autoSaveControl = StoryboardUtil.GetViewController("AutoSave") as AutoSaveViewController;

            autoSaveControl.Init(autoSavePref);

            autoSaveContainer.AddSubview(autoSaveControl.View);

            EnableControls();

            // Centering comes last, after any window resize above.
            View.Window.Center();
        }

        void EnableControls()
        {
        }

        void HumanEngineChanged()
        {
            EnableControls();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. A missing engine makes the child
        /// delete the current entry and return false without a warning here. Each other failure
        /// shows a warning, and the password check looks only at the field currently visible.
        /// </summary>
        bool IsValid()
        {
            if (!humanEngineControl.ExistCurrentEngine())
            {
                var engineIndex = humanEngineControl.GetCurrentEngineIndex();

                humanEngineControl.DeleteEngine(engineIndex, true);

                return false;
            }

            if (hostNameTextRadioButton.State == NSCellStateValue.On &&
                string.IsNullOrEmpty(hostNameTextField.StringValue))
            {
                AlertUtil.ShowWarning(Resources.Warning, Resources.EnterHostName);
                return false;
            }

            if (string.IsNullOrEmpty(loginNameTextField.StringValue))
            {
                AlertUtil.ShowWarning(Resources.Warning, Resources.EnterLoginName);
                return false;
            }

            if ((showPasswordCharCheckBox.State == NSCellStateValue.On && string.IsNullOrEmpty(passwordPlainTextField.StringValue)) ||
                (showPasswordCharCheckBox.State == NSCellStateValue.Off && string.IsNullOrEmpty(passwordSecureTextField.StringValue)))
            {
                AlertUtil.ShowWarning(Resources.Warning, Resources.EnterPassword);
                return false;
            }

            if (!autoSaveControl.IsValid())
                return false;

            return true;
        }

        /// <summary>
        /// Runs only after IsValid has succeeded in okButton_Click. The host name comes from
        /// whichever host radio button is on, and the password from the field that is visible.
        /// </summary>
        void Adopt()
        {
            humanEngineControl.Adopt();

            if (hostNameListRadioButton.State == NSCellStateValue.On)
                serverMatchPref.HostName = hostNamePopUpButton.ItemTitle(hostNamePopUpButton.IndexOfSelectedItem);
            else
                serverMatchPref.HostName = hostNameTextField.StringValue;

            serverMatchPref.LoginName = loginNameTextField.StringValue;
            serverMatchPref.Password = (showPasswordCharCheckBox.State == NSCellStateValue.On) ? passwordPlainTextField.StringValue : passwordSecureTextField.StringValue;
            serverMatchPref.SavePassword = savePasswordCheckBox.State == NSCellStateValue.On;
            serverMatchPref.ShowPasswordChar = (showPasswordCharCheckBox.State == NSCellStateValue.On) ? true : false;

            if (matchInfo.IsFloodgate)
            {
                serverMatchPref.FloodgateLogoutWhenRejected = logoutCheckBox.State == NSCellStateValue.On;
                serverMatchPref.FloodgateReLogin = reLoginCheckBox.State == NSCellStateValue.On;
                serverMatchPref.FloodgateUseNormalTime = normalTimeRadioButton.State == NSCellStateValue.On;

                // Custom time values are stored only when the optional radio button is on.
                // Choosing normal time keeps the earlier custom values; for example, 1 hour and 30
                // minutes becomes 5400 seconds.
                if (optionalTimeRadioButton.State == NSCellStateValue.On)
                {
                    var time = new TimeSpan((int)hourController.GetValue(), (int)minuteController.GetValue(), 0);

                    serverMatchPref.FloodgateAvailableTime = (int)time.TotalSeconds;
                    serverMatchPref.FloodgateByoIncTime = (int)byoIncController.GetValue();
                    serverMatchPref.FloodgateUseByoyomi = byoIncPopUpButton.IndexOfSelectedItem == 0;
                }
            }

            autoSaveControl.Adopt();

            // Must follow the assignments above, because SetToMatchInfo reads the updated
            // preferences.
            serverMatchPref.SetToMatchInfo(matchInfo, viewPref);

            matchInfo.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Returns early while the application still reports a modal window. The child's engine
        /// process is killed only once no modal window remains.
        /// </summary>
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            if (NSApplication.SharedApplication.ModalWindow != null)
                return;

            humanEngineControl.KillProcessIfAlive();
        }

        [Outlet]
        NSView autoSaveContainer { get; set; }

        [Outlet]
        NSView byoIncContainer { get; set; }

        [Outlet]
        NSPopUpButton byoIncPopUpButton { get; set; }

        [Outlet]
        NSButton hostNameListRadioButton { get; set; }

        [Outlet]
        NSPopUpButton hostNamePopUpButton { get; set; }

        [Outlet]
        NSTextField hostNameTextField { get; set; }

        [Outlet]
        NSButton hostNameTextRadioButton { get; set; }

        [Outlet]
        NSView hourContainer { get; set; }

        [Outlet]
        NSView humanEngineContainer { get; set; }

        [Outlet]
        NSTextField loginNameTextField { get; set; }

        [Outlet]
        NSButton logoutCheckBox { get; set; }

        [Outlet]
        NSView minuteContainer { get; set; }

        [Outlet]
        NSButton normalTimeRadioButton { get; set; }

        [Outlet]
        NSButton optionalTimeRadioButton { get; set; }

        [Outlet]
        NSTextField passwordPlainTextField { get; set; }

        [Outlet]
        NSSecureTextField passwordSecureTextField { get; set; }

        [Outlet]
        NSButton reLoginCheckBox { get; set; }

        [Outlet]
        NSButton savePasswordCheckBox { get; set; }

        [Outlet]
        NSButton showPasswordCharCheckBox { get; set; }

        [Outlet]
        NSBox timeBox { get; set; }

        /// <summary>
        /// Stops the modal session with 2 rather than OK; nothing is written to the preferences or
        /// to matchInfo.
        /// </summary>
        [Action("cancelButton_Click:")]
        void cancelButton_Click(NSObject sender)
        {
            NSApplication.SharedApplication.StopModalWithCode(2);
        }

        /// <summary>
        /// Both host radio buttons share this action, which enables the pop-up or the text field to
        /// match the selection. Remembering the sender makes a click on the already-selected button
        /// do nothing.
        /// </summary>
        [Action("hostNameRadioButton_CheckedChanged:")]
        void hostNameRadioButton_CheckedChanged(NSButton sender)
        {
            if (sender == hostNameRadioButton)
                return;

            hostNamePopUpButton.Enabled = hostNameListRadioButton.State == NSCellStateValue.On;
            hostNameTextField.Enabled = hostNameTextRadioButton.State == NSCellStateValue.On;

            hostNameRadioButton = sender;
        }

        [Action("okButton_Click:")]
        void okButton_Click(NSObject sender)
        {
            if (!IsValid())
                return;

            Adopt();

            NSApplication.SharedApplication.StopModalWithCode((int)NSModalResponse.OK);
        }

        /// <summary>
        /// Copies the text from the field about to be hidden into the one being shown, so the typed
        /// password survives each toggle.
        /// </summary>
        [Action("showPasswordCharCheckBox_CheckedChanged:")]
        void showPasswordCharCheckBox_CheckedChanged(NSObject sender)
        {
            if (showPasswordCharCheckBox.State == NSCellStateValue.On)
            {
                passwordPlainTextField.StringValue = passwordSecureTextField.StringValue;

                passwordPlainTextField.Hidden = false;
                passwordSecureTextField.Hidden = true;
            }
            else
            {
                passwordSecureTextField.StringValue = passwordPlainTextField.StringValue;

                passwordPlainTextField.Hidden = true;
                passwordSecureTextField.Hidden = false;
            }
        }

        /// <summary>
        /// Both time radio buttons share this action. Only the optional choice enables the hour,
        /// minute and byoyomi/increment controls; a repeat click on the current choice returns
        /// early.
        /// </summary>
        [Action("timeRadioButton_CheckedChanged:")]
        void timeRadioButton_CheckedChanged(NSButton sender)
        {
            if (sender == timeCheckedRadioButton)
                return;

            hourController.SetEnable(sender == optionalTimeRadioButton);
            minuteController.SetEnable(sender == optionalTimeRadioButton);
            byoIncController.SetEnable(sender == optionalTimeRadioButton);
            byoIncPopUpButton.Enabled = sender == optionalTimeRadioButton;

            timeCheckedRadioButton = sender;
        }

        /// <summary>
        /// Disposes each connected outlet and sets it to null; outlets that are already null are
        /// skipped.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (autoSaveContainer != null)
            {
                autoSaveContainer.Dispose();
                autoSaveContainer = null;
            }

            if (byoIncContainer != null)
            {
                byoIncContainer.Dispose();
                byoIncContainer = null;
            }

            if (byoIncPopUpButton != null)
            {
                byoIncPopUpButton.Dispose();
                byoIncPopUpButton = null;
            }

            if (hostNameListRadioButton != null)
            {
                hostNameListRadioButton.Dispose();
                hostNameListRadioButton = null;
            }

            if (hostNamePopUpButton != null)
            {
                hostNamePopUpButton.Dispose();
                hostNamePopUpButton = null;
            }

            if (hostNameTextField != null)
            {
                hostNameTextField.Dispose();
                hostNameTextField = null;
            }

            if (hostNameTextRadioButton != null)
            {
                hostNameTextRadioButton.Dispose();
                hostNameTextRadioButton = null;
            }

            if (hourContainer != null)
            {
                hourContainer.Dispose();
                hourContainer = null;
            }

            if (humanEngineContainer != null)
            {
                humanEngineContainer.Dispose();
                humanEngineContainer = null;
            }

            if (loginNameTextField != null)
            {
                loginNameTextField.Dispose();
                loginNameTextField = null;
            }

            if (logoutCheckBox != null)
            {
                logoutCheckBox.Dispose();
                logoutCheckBox = null;
            }

            if (minuteContainer != null)
            {
                minuteContainer.Dispose();
                minuteContainer = null;
            }

            if (normalTimeRadioButton != null)
            {
                normalTimeRadioButton.Dispose();
                normalTimeRadioButton = null;
            }

            if (optionalTimeRadioButton != null)
            {
                optionalTimeRadioButton.Dispose();
                optionalTimeRadioButton = null;
            }

            if (passwordPlainTextField != null)
            {
                passwordPlainTextField.Dispose();
                passwordPlainTextField = null;
            }

            if (passwordSecureTextField != null)
            {
                passwordSecureTextField.Dispose();
                passwordSecureTextField = null;
            }

            if (reLoginCheckBox != null)
            {
                reLoginCheckBox.Dispose();
                reLoginCheckBox = null;
            }

            if (savePasswordCheckBox != null)
            {
                savePasswordCheckBox.Dispose();
                savePasswordCheckBox = null;
            }

            if (timeBox != null)
            {
                timeBox.Dispose();
                timeBox = null;
            }

            if (showPasswordCharCheckBox != null)
            {
                showPasswordCharCheckBox.Dispose();
                showPasswordCharCheckBox = null;
            }
        }
    }

    /// <summary>
    /// Holds server-match preferences with the defaults set in the constructor. SetToMatchInfo
    /// converts them into MatchInfo settings.
    /// </summary>
    public class ServerMatchPref
    {
        public HumanEngine HumanEngine { get; set; }
        public string HostName { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        public bool SavePassword { get; set; }
        public bool ShowPasswordChar { get; set; }
        public bool FloodgateLogoutWhenRejected { get; set; }
        public bool FloodgateReLogin { get; set; }
        public bool FloodgateUseNormalTime { get; set; }
        /// <summary>
        /// Counted in seconds, as ViewWillAppear and Adopt convert it through TimeSpan.
        /// </summary>
        public int FloodgateAvailableTime { get; set; }
        public int FloodgateByoIncTime { get; set; }
        public bool FloodgateUseByoyomi { get; set; }

        public ServerMatchPref()
        {
            HumanEngine = new HumanEngine();
            HostName = "";
            LoginName = "";
            Password = "";
            SavePassword = true;
            ShowPasswordChar = false;
            FloodgateLogoutWhenRejected = true;
            FloodgateReLogin = true;
            FloodgateUseNormalTime = true;
            FloodgateAvailableTime = 0;
            FloodgateByoIncTime = 0;
            FloodgateUseByoyomi = true;
        }

        /// <summary>
        /// A Human player gives HumanToNetwork and leaves HumanEngines untouched. Any other player
        /// type gives EngineToNetwork and stores the engine at HumanEngines[0].
        /// FloodgateGameCommand is set only in floodgate mode.
        /// </summary>
        public void SetToMatchInfo(MatchInfo matchInfo, ViewPref viewPref)
        {
            if (HumanEngine.PlayerType == PlayerType.Human)
                matchInfo.MatchType = MatchType.HumanToNetwork;
            else
            {
                matchInfo.MatchType = MatchType.EngineToNetwork;
                matchInfo.HumanEngines[0] = HumanEngine;
            }

            if (matchInfo.IsFloodgate)
            {
                if (FloodgateUseNormalTime)
                {
                    // The normal-time value from viewPref is multiplied by 60, and the F suffix is
                    // always added. For example, 10 and 10 give "%%GAME floodgate-600-10F *".
                    matchInfo.FloodgateGameCommand = string.Format("%%GAME floodgate-{0}-{1}F *",
                        viewPref.FloodgateNormalTime * 60, viewPref.FloodgateNormalIncrement);
                }
                else
                {
                    // The custom time uses the stored seconds directly, and F is appended only
                    // when byoyomi is off. For example, 5400 and 30 with byoyomi on give "%%GAME
                    // floodgate-5400-30 *".
                    matchInfo.FloodgateGameCommand = string.Format("%%GAME floodgate-{0}-{1}{2} *",
                        FloodgateAvailableTime, FloodgateByoIncTime, FloodgateUseByoyomi ? "" : "F");
                }
            }
        }
    }
}
