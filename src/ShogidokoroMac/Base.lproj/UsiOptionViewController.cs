/*
 * Modal dialog that edits the suffix of one entry in a shared engine list, or collects a suffix
 * for an engine about to be added. OK rejects a trailing space, any text that
 * EncodingUtil.CanUseForEngineSuffix flags, and a suffix already used by another entry with the
 * same path. On success it writes the suffix into the list entry or into newSuffix, then ends the
 * modal session with DialogResult.OK.
 */
using System;
using System.Collections.Generic;

using Foundation;
using AppKit;
using CoreGraphics;

namespace ShogidokoroMac.Base.lproj {
	public delegate void EngineDeletedDelegate (HumanEngineViewController from, int index);
	public delegate void EngineDeletedDelegate2 (bool dimOKButton);

	[Register ("EngineSuffixViewController")]
	public class EngineSuffixViewController : NSViewController {

		private List<Engine> engineList = null;
		private int selectedIndex;
		private string duplicatePath;
		/// <summary>
		/// Set only when selectedIndex is negative, so the caller reads it for an engine that is
		/// being added.
		/// </summary>
		public string newSuffix = null;

		private bool firstAppear = true;

		public EngineSuffixViewController (IntPtr handle) : base (handle) {
		}

		public void Init (List<Engine> list, int index, bool add, string path) {
			engineList = list;
			selectedIndex = index;
			// A non-negative index means an existing entry is being edited: the info label is
			// hidden and the field shows the entry's current suffix.
			if (selectedIndex >= 0) {
				infoLabel.Hidden = true;
				suffixTextField.StringValue = engineList [selectedIndex].Suffix;
			} else if (add) {
				infoLabel.StringValue = Properties.Resources.SetSuffixOfEngineToBeAdded;
			}
			duplicatePath = path;
		}

		public override void ViewWillAppear () {
			base.ViewWillAppear ();
			if (firstAppear)
				firstAppear = false;
			else
				return;
			View.Window.Center ();
		}

		#region View Connection

		[Outlet]
		NSTextField infoLabel { get; set; }
		[Outlet]
		NSTextField suffixTextField { get; set; }

		#endregion

		#region Action

		[Action ("cancelButton_Click:")]
		void cancelButton_Click (NSObject sender) {
			NSApplication.SharedApplication.StopModalWithCode ((int)DialogResult.Cancel);
		}

		[Action ("okButton_Click:")]
		void okButton_Click (NSObject sender) {
			if (suffixTextField.StringValue.EndsWith (" ")) {
				AlertUtil.ShowWarning (Properties.Resources.Warning, Properties.Resources.SuffixLastCharCannotBeSpace);
				return;				
			}
			// An empty result means every character is allowed; otherwise the result holds the
			// offending text, which the warning shows.
			var str = EncodingUtil.CanUseForEngineSuffix (suffixTextField.StringValue);
			if (! str.Equals ("")) {
				AlertUtil.ShowWarning (Properties.Resources.Warning, String.Format (Properties.Resources.NotUseForSuffix, str));
				return;
			}
			// Check duplication
			for (int i = 0; i < engineList.Count; i ++) {
				// The edited entry is skipped, so keeping its own suffix is not a clash. For
				// example, adding with path P and suffix "1" fails when another entry already has
				// P and "1".
				if (i != selectedIndex) {
					var engine = engineList [i];
					if (engine.Path.Equals (duplicatePath) && engine.Suffix.Equals (suffixTextField.StringValue)) {
						str = String.Format (Properties.Resources.SuffixAlreadyUsed, suffixTextField.StringValue, duplicatePath);
						AlertUtil.ShowWarning (str, Properties.Resources.Warning);
						return;
					}
				}
			}
			if (selectedIndex >= 0)
				engineList [selectedIndex].Suffix = suffixTextField.StringValue;
			else
				newSuffix = suffixTextField.StringValue;
			NSApplication.SharedApplication.StopModalWithCode ((int)DialogResult.OK);
		}

		#endregion

		private void ReleaseDesignerOutlets () {
			if (suffixTextField != null) {
				suffixTextField.Dispose ();
				suffixTextField = null;
			}
			if (infoLabel != null) {
				infoLabel.Dispose ();
				infoLabel = null;
			}
		}
	}
}
