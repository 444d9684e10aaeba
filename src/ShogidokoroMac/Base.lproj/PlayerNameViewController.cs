/*
 * Modal dialog for editing two player names: Init fills the two text fields, OK copies their text
 * into private fields and ends the modal session with DialogResult.OK, Cancel ends it with
 * DialogResult.Cancel, and SetLabelText then copies the saved names onto the caller's labels.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace ShogidokoroMac.Base.lproj {

	[Register ("PlayerNameViewController")]
	public class PlayerNameViewController : NSViewController {
		/// <summary>
		/// Written only by okButton_Click, so SetLabelText shows the last names confirmed with OK.
		/// </summary>
		private string senteName, goteName;

		private bool firstAppear = true;

		public PlayerNameViewController (IntPtr handle) : base (handle) {
		}

		/// <summary>
		/// Writes straight into the outlet text fields, so the view must already be loaded when
		/// this is called.
		/// </summary>
		public void Init (string sName, string gName) {
			senteTextField.StringValue = sName;
			goteTextField.StringValue = gName;
		}

		public override void ViewWillAppear () {
			base.ViewWillAppear ();
			// Later appearances return early, so the window is centered only once and a window the
			// user moved stays where it is.
			if (firstAppear)
				firstAppear = false;
			else
				return;
			View.Window.Center ();
		}

		public void SetLabelText (NSTextField senteLabel, NSTextField goteLabel) {
			senteLabel.StringValue = senteName;
			ToolTipUtil.SetToolTipIfNeeded (senteLabel);
			goteLabel.StringValue = goteName;
			ToolTipUtil.SetToolTipIfNeeded (goteLabel);
		}

		#region View Connection

		[Outlet]
		NSTextField goteTextField { get; set; }
		[Outlet]
		NSTextField senteTextField { get; set; }

		#endregion

		#region Action

		[Action ("cancelButton_Click:")]
		void cancelButton_Click (NSObject sender) {
			NSApplication.SharedApplication.StopModalWithCode ((int)DialogResult.Cancel);
		}

		[Action ("okButton_Click:")]
		void okButton_Click (NSObject sender) {
			senteName = senteTextField.StringValue;
			goteName = goteTextField.StringValue;
			NSApplication.SharedApplication.StopModalWithCode ((int)DialogResult.OK);
		}

		#endregion

		private void ReleaseDesignerOutlets () {
			if (senteTextField != null) {
				senteTextField.Dispose ();
				senteTextField = null;
			}
			if (goteTextField != null) {
				goteTextField.Dispose ();
				goteTextField = null;
			}
		}
	}
}
