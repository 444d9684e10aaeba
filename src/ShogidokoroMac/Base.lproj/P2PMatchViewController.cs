/*
 * A modal dialog for setting up a peer-to-peer game. The user picks the server or client role, the
 * player or engine, time, match options, series and autosave; each section is a child view
 * controller loaded from the storyboard into a container view. Init must run before the view
 * appears, because ViewWillAppear builds the children from the preference objects given to it. OK
 * validates with IsValid, writes the controls back to the prefs and matchInfo through Adopt, and
 * stops the modal session with code 1; Cancel stops it with code 2.
 * roleRadioButtons_CheckedChanged enables and colours the server-only controls (turn, alternate,
 * time) and the client-only ones (host, login, password).
 */
using System;
using System.Collections.Generic;

using Foundation;
using CoreGraphics;
using AppKit;

using ShogidokoroMac.Base.lproj;

namespace ShogidokoroMac.Base.lproj
{
	[Register("P2PMatchViewController")]
	public class P2PMatchViewController : NSViewController
	{
        /// <summary>
        /// Filled by Adopt when OK is accepted; Init replaces it with a fresh instance.
        /// </summary>
        public MatchInfo matchInfo;
        P2PMatchPref p2pMatchPref;
        TimePref timePref;
        MatchOptionPref matchOptionPref;
        List<Engine> engineList;
        AutoSavePref autoSavePref;

		bool firstAppear = true;
		
		HumanEngineViewController humanEngineControl;
		TimeViewController timeControl;
		MatchOptionViewController matchOptionControl;
		SeriesViewController seriesControl;
		AutoSaveViewController autoSaveControl;

        /// <summary>
        /// The role button last handled, so a repeated report for the same button is skipped. It
        /// starts null, so the first call from ViewWillAppear always runs.
        /// </summary>
        NSButton roleCheckedRadioButton;

		public P2PMatchViewController (IntPtr handle) : base (handle)
		{
		}
		
		/// <summary>
		/// Only stores references; Adopt later changes these pref objects in place.
		/// </summary>
		public void Init(P2PMatchPref pref, TimePref tPref, MatchOptionPref oPref, AutoSavePref savePref, List<Engine> list)
		{
            matchInfo = new MatchInfo();
			p2pMatchPref = pref;
			timePref = tPref;
			matchOptionPref = oPref;
			autoSavePref = savePref;
			engineList = list;
		}
		
		public override void ViewWillAppear()
		{
			base.ViewWillAppear ();
			
			// Setup runs once; later appearances keep the existing child controllers and control
			// states.
			if (!firstAppear)
			{
				return;
			}
			firstAppear = false;
			
			// adjust views
			humanEngineControl = StoryboardUtil.GetViewController("HumanEngine") as HumanEngineViewController;
			// HumanEngineChanged is passed as the callback, so changing the engine selection
			// re-evaluates the controls that depend on it.
			humanEngineControl.Init(Properties.Resources.ThisSidePlayer, p2pMatchPref.HumanEngine, engineList, this.HumanEngineChanged, null);
			humanEngineContainer.AddSubview(humanEngineControl.View);

			timeControl = StoryboardUtil.GetViewController("Time") as TimeViewController;
			timeControl.Init(timePref);
			timeContainer.AddSubview(timeControl.View);

            hostNameTextField.Delegate = ( INSTextFieldDelegate ) new TextFieldDelegate(hostNameTextField, null);
            loginNameTextField.Delegate = (INSTextFieldDelegate)new TextFieldDelegate(loginNameTextField, null);
            passwordTextField.Delegate = (INSTextFieldDelegate)new TextFieldDelegate(passwordTextField, null);
            
			// The saved side is applied to the radio buttons. Setting State from code does not
			// send the action, so the handler is called directly.
			if (p2pMatchPref.IsFirstSente)
			{
				senteRadioButton.State = NSCellStateValue.On;
                tebanRadioButtons_CheckedChanged(senteRadioButton);
			}
			else
			{
				goteRadioButton.State = NSCellStateValue.On;
                tebanRadioButtons_CheckedChanged(goteRadioButton);
			}
			alternateCheckBox.State = p2pMatchPref.AlternateTurn ? NSCellStateValue.On : NSCellStateValue.Off;
			
			// roleRadioButtons_CheckedChanged uses timeControl and humanEngineControl, so both
			// must be created above before this call.
			if (p2pMatchPref.IsServer)
			{
				serverRadioButton.State = NSCellStateValue.On;
                roleRadioButtons_CheckedChanged(serverRadioButton);
			}
			else
			{
				clientRadioButton.State = NSCellStateValue.On;
                roleRadioButtons_CheckedChanged(clientRadioButton);
			}
			hostNameTextField.StringValue = p2pMatchPref.HostName;
			loginNameTextField.StringValue = p2pMatchPref.LoginName;
			// The role handler read useEngineNameCheckBox before its saved state is set on the
			// next line. The saved flag is applied here so the login field is also disabled when
			// the engine name is used.
			loginNameTextField.Enabled = loginNameTextField.Enabled && !p2pMatchPref.UseEngineNameAsLoginName;
			useEngineNameCheckBox.State = p2pMatchPref.UseEngineNameAsLoginName ? NSCellStateValue.On : NSCellStateValue.Off;

			matchOptionControl = StoryboardUtil.GetViewController("MatchOption") as MatchOptionViewController;
			matchOptionControl.Init(matchOptionPref);
			matchOptionContainer.AddSubview(matchOptionControl.View);

			seriesControl = StoryboardUtil.GetViewController("Series") as SeriesViewController;
			seriesControl.Init(p2pMatchPref.IsSeries, p2pMatchPref.SeriesGames, true, true, true);
			// Sizes the series view to fill its container.
			seriesControl.View.SetFrameSize(seriesContainer.Bounds.Size);
			seriesContainer.AddSubview(seriesControl.View);

			autoSaveControl = StoryboardUtil.GetViewController("AutoSave") as AutoSaveViewController;
			autoSaveControl.Init(autoSavePref);
			autoSaveContainer.AddSubview(autoSaveControl.View);

            View.Window.Center();
        }
		
		/// <summary>
		/// Re-derives the controls that depend on whether an engine is selected.
		/// </summary>
		void EnableControls()
		{
            // Callbacks can arrive before ViewWillAppear creates the child controllers, so nothing
            // is done until they exist.
            if (humanEngineControl == null)
            {
                return;
            }
            bool isEngineSelected = humanEngineControl.IsEngineSelected();
			
			// Using the engine name as the login only makes sense for a client with an engine
			// selected.
			useEngineNameCheckBox.Enabled = isEngineSelected && (clientRadioButton.State == NSCellStateValue.On);
			if (!isEngineSelected)
			{
				useEngineNameCheckBox.State = NSCellStateValue.Off;
                // When there is no engine, the box is forced off and the handler re-enables the
                // login field if the client role is on. The null sender is fine because the
                // handler ignores it.
                useEngineNameCheckBox_CheckedChanged(null);
			}
			
			seriesControl.EnableSeriesCheckBox(isEngineSelected);
		}

		void HumanEngineChanged()
		{
			EnableControls();
		}
		
		/// <summary>
		/// Checks run in order and the first failure returns false. Host and login failures show a
		/// warning here; the other checks leave any feedback to the child controllers.
		/// </summary>
		bool IsValid()
		{
			if (!humanEngineControl.ExistCurrentEngine())
			{
				// If the selected engine no longer exists, it is deleted from the list and
				// validation fails, so the dialog stays open on the updated list.
				var index = humanEngineControl.GetCurrentEngineIndex();
				humanEngineControl.DeleteEngine(index, true);
				return false;
			}

			// Time settings are only checked for the server role; for a client they are disabled.
			if (serverRadioButton.State == NSCellStateValue.On && !timeControl.IsValid())
			{
				return false;
			}
			
			if (clientRadioButton.State == NSCellStateValue.On && string.IsNullOrEmpty(hostNameTextField.StringValue))
			{
				AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.EnterHostName);
				return false;
			}
			
			// A login name is required for a client unless the engine name is used instead.
			if (clientRadioButton.State == NSCellStateValue.On && (useEngineNameCheckBox.State == NSCellStateValue.Off) && string.IsNullOrEmpty(loginNameTextField.StringValue))
			{
				AlertUtil.ShowWarning(Properties.Resources.Warning, Properties.Resources.EnterLoginName);
				return false;
			}
			
			if (!autoSaveControl.IsValid())
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Writes the control values back into the prefs and matchInfo. The order matters:
		/// p2pMatchPref.SetToMatchInfo runs last, after every pref field it might read has been
		/// updated.
		/// </summary>
		void Adopt()
		{
			humanEngineControl.Adopt();
			p2pMatchPref.IsServer = (serverRadioButton.State == NSCellStateValue.On);
			// Server-only settings are saved only in the server role and client-only ones only in
			// the client role, so the other role's saved values stay as they were.
			if (serverRadioButton.State == NSCellStateValue.On)
			{
				timeControl.Adopt();
				// timeControl.Adopt runs first, so the time values copied into matchInfo are the
				// ones just entered.
				timePref.SetToMatchInfo(matchInfo);
				p2pMatchPref.IsFirstSente = (senteRadioButton.State == NSCellStateValue.On);
				p2pMatchPref.AlternateTurn = (alternateCheckBox.State == NSCellStateValue.On);
			}
			else if (clientRadioButton.State == NSCellStateValue.On)
			{
				p2pMatchPref.HostName = hostNameTextField.StringValue;
				p2pMatchPref.LoginName = loginNameTextField.StringValue;
				p2pMatchPref.UseEngineNameAsLoginName = (useEngineNameCheckBox.State == NSCellStateValue.On);
                p2pMatchPref.Password = passwordTextField.StringValue;
            }
			
			matchOptionControl.Adopt();
			p2pMatchPref.IsSeries = seriesControl.IsSeriesChecked();
			// The game count is updated only when series is checked, so the previous count is kept
			// otherwise.
			if (p2pMatchPref.IsSeries)
			{
				p2pMatchPref.SeriesGames = seriesControl.GetGames();
			}
			
			autoSaveControl.Adopt();

			p2pMatchPref.SetToMatchInfo(matchInfo);
			matchInfo.StartTime = DateTime.Now;
		}

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            // While a modal window is still active, the engine process is left running. Otherwise
            // humanEngineControl kills it if it is alive.
            if ( NSApplication.SharedApplication.ModalWindow != null )
            {
                return;
            }

			humanEngineControl.KillProcessIfAlive();
        }

		#region アウトレット
		[Outlet]
		NSButton alternateCheckBox { get; set; }

		[Outlet]
		NSView autoSaveContainer { get; set; }

		[Outlet]
		NSButton clientRadioButton { get; set; }

		[Outlet]
		NSTextField connectBoxLabel { get; set; }

		[Outlet]
		NSButton goteRadioButton { get; set; }

		[Outlet]
		NSTextField hostNameLabel { get; set; }

		[Outlet]
		NSTextField hostNameTextField { get; set; }

		[Outlet]
		NSView humanEngineContainer { get; set; }

		[Outlet]
		NSTextField loginNameLabel { get; set; }

		[Outlet]
		NSTextField loginNameTextField { get; set; }

		[Outlet]
		NSView matchOptionContainer { get; set; }

		[Outlet]
		NSTextField passwordLabel { get; set; }

		[Outlet]
		NSSecureTextField passwordTextField { get; set; }

		[Outlet]
		NSButton senteRadioButton { get; set; }

		[Outlet]
		NSView seriesContainer { get; set; }

		[Outlet]
		NSButton serverRadioButton { get; set; }

		[Outlet]
		NSView timeContainer { get; set; }

		[Outlet]
		NSTextField turnBoxLabel { get; set; }

		[Outlet]
		NSButton useEngineNameCheckBox { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (passwordTextField != null)
			{
				passwordTextField.Dispose();
				passwordTextField = null;
			}

			if (alternateCheckBox != null)
			{
				alternateCheckBox.Dispose();
				alternateCheckBox = null;
			}

			if (autoSaveContainer != null)
			{
				autoSaveContainer.Dispose();
				autoSaveContainer = null;
			}

			if (clientRadioButton != null)
			{
				clientRadioButton.Dispose();
				clientRadioButton = null;
			}

			if (connectBoxLabel != null)
			{
				connectBoxLabel.Dispose();
				connectBoxLabel = null;
			}

			if (goteRadioButton != null)
			{
				goteRadioButton.Dispose();
				goteRadioButton = null;
			}

			if (hostNameLabel != null)
			{
				hostNameLabel.Dispose();
				hostNameLabel = null;
			}

			if (hostNameTextField != null)
			{
				hostNameTextField.Dispose();
				hostNameTextField = null;
			}

			if (humanEngineContainer != null)
			{
				humanEngineContainer.Dispose();
				humanEngineContainer = null;
			}

			if (loginNameLabel != null)
			{
				loginNameLabel.Dispose();
				loginNameLabel = null;
			}

			if (loginNameTextField != null)
			{
				loginNameTextField.Dispose();
				loginNameTextField = null;
			}

			if (matchOptionContainer != null)
			{
				matchOptionContainer.Dispose();
				matchOptionContainer = null;
			}

			if (passwordLabel != null)
			{
				passwordLabel.Dispose();
				passwordLabel = null;
			}

			if (senteRadioButton != null)
			{
				senteRadioButton.Dispose();
				senteRadioButton = null;
			}

			if (seriesContainer != null)
			{
				seriesContainer.Dispose();
				seriesContainer = null;
			}

			if (serverRadioButton != null)
			{
				serverRadioButton.Dispose();
				serverRadioButton = null;
			}

			if (timeContainer != null)
			{
				timeContainer.Dispose();
				timeContainer = null;
			}

			if (turnBoxLabel != null)
			{
				turnBoxLabel.Dispose();
				turnBoxLabel = null;
			}

			if (useEngineNameCheckBox != null)
			{
				useEngineNameCheckBox.Dispose();
				useEngineNameCheckBox = null;
			}
		}
		#endregion
		
		#region イベント処理
		[Action("cancelButton_Click:")]
		void cancelButton_Click(NSObject sender)
		{
            // Code 2 marks the dialog as cancelled; the prefs and matchInfo are left untouched.
            NSApplication.SharedApplication.StopModalWithCode( 2 );
		}
		
		[Action("okButton_Click:")]
		void okButton_Click(NSObject sender)
		{
			// Invalid input keeps the dialog open; code 1 is returned only after Adopt has stored
			// everything.
			if (!IsValid())
			{
				return;
			}
			Adopt();
			
			NSApplication.SharedApplication.StopModalWithCode( 1 );
		}
		
		[Action("roleRadioButtons_CheckedChanged:")]
		void roleRadioButtons_CheckedChanged (NSButton sender)
		{
            // A report for the button already handled, such as a click on the selected role,
            // changes nothing.
            if (sender == roleCheckedRadioButton)
            {
                return;
            }
			timeControl.SetEnabled(sender == serverRadioButton);
			senteRadioButton.Enabled = (sender == serverRadioButton);
			goteRadioButton.Enabled = (sender == serverRadioButton);
			alternateCheckBox.Enabled = (sender == serverRadioButton);
			hostNameTextField.Enabled = (sender == clientRadioButton);
			// The login field needs the client role and the engine-name box unchecked, the same
			// rule as useEngineNameCheckBox_CheckedChanged.
			loginNameTextField.Enabled = ((sender == clientRadioButton) && (useEngineNameCheckBox.State == NSCellStateValue.Off));
            passwordTextField.Enabled = (sender == clientRadioButton);
            // Matches EnableControls: the box also requires an engine to be selected.
            useEngineNameCheckBox.Enabled = (sender == clientRadioButton) && humanEngineControl.IsEngineSelected();
            var activeColor = NSColor.Label;
            var inactiveColor = NSColor.DisabledControlText;
            // Labels for the inactive role are greyed to match their disabled controls.
            var serverColor = (sender == serverRadioButton) ? activeColor : inactiveColor;
            var clientColor = (sender == clientRadioButton) ? activeColor : inactiveColor;
            turnBoxLabel.TextColor = serverColor;
            connectBoxLabel.TextColor = clientColor;
            hostNameLabel.TextColor = clientColor;
            loginNameLabel.TextColor = clientColor;
            passwordLabel.TextColor = clientColor;
            roleCheckedRadioButton = sender;
        }
		
		[Action("tebanRadioButtons_CheckedChanged:")]
		void tebanRadioButtons_CheckedChanged (NSButton sender)
		{
		}

		[Action("useEngineNameCheckBox_CheckedChanged:")]
		void useEngineNameCheckBox_CheckedChanged(NSObject sender)
		{
			// The sender is not used and the state comes only from the controls, so EnableControls
			// can call this with null.
			loginNameTextField.Enabled = (clientRadioButton.State == NSCellStateValue.On) && (useEngineNameCheckBox.State == NSCellStateValue.Off);
		}
		#endregion
	}
}
