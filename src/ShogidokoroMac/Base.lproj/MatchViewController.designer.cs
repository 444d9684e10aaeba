using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	partial class MatchViewController
	{
		[Outlet]
		AppKit.NSButton alternateEachPositionCheckBox { get; set; }

		[Outlet]
		AppKit.NSView autoSaveContainer { get; set; }

		[Outlet]
		AppKit.NSButton beginningRadioButton { get; set; }

		[Outlet]
		AppKit.NSButton currentRadioButton { get; set; }

		[Outlet]
		AppKit.NSTextField fileUsedLabel { get; set; }

		[Outlet]
		AppKit.NSView goteHumanEngineContainer { get; set; }

		[Outlet]
		AppKit.NSView matchOptionContainer { get; set; }

		[Outlet]
		AppKit.NSTextField orderLabel { get; set; }

		[Outlet]
		AppKit.NSButton pathButton { get; set; }

		[Outlet]
		AppKit.NSTextField positionsPathTextField { get; set; }

		[Outlet]
		AppKit.NSButton randomRadioButton { get; set; }

		[Outlet]
		AppKit.NSButton resetRadioButton { get; set; }

		[Outlet]
		AppKit.NSButton selectPositionRadioButton { get; set; }

		[Outlet]
		AppKit.NSView senteHumanEngineContainer { get; set; }

		[Outlet]
		AppKit.NSView seriesContainer { get; set; }

		[Outlet]
		AppKit.NSPopUpButton teaiwariPopUpButton { get; set; }

		[Outlet]
		AppKit.NSView timeContainer { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (alternateEachPositionCheckBox != null) {
				alternateEachPositionCheckBox.Dispose ();
				alternateEachPositionCheckBox = null;
			}

			if (autoSaveContainer != null) {
				autoSaveContainer.Dispose ();
				autoSaveContainer = null;
			}

			if (beginningRadioButton != null) {
				beginningRadioButton.Dispose ();
				beginningRadioButton = null;
			}

			if (currentRadioButton != null) {
				currentRadioButton.Dispose ();
				currentRadioButton = null;
			}

			if (fileUsedLabel != null) {
				fileUsedLabel.Dispose ();
				fileUsedLabel = null;
			}

			if (goteHumanEngineContainer != null) {
				goteHumanEngineContainer.Dispose ();
				goteHumanEngineContainer = null;
			}

			if (matchOptionContainer != null) {
				matchOptionContainer.Dispose ();
				matchOptionContainer = null;
			}

			if (pathButton != null) {
				pathButton.Dispose ();
				pathButton = null;
			}

			if (positionsPathTextField != null) {
				positionsPathTextField.Dispose ();
				positionsPathTextField = null;
			}

			if (randomRadioButton != null) {
				randomRadioButton.Dispose ();
				randomRadioButton = null;
			}

			if (resetRadioButton != null) {
				resetRadioButton.Dispose ();
				resetRadioButton = null;
			}

			if (selectPositionRadioButton != null) {
				selectPositionRadioButton.Dispose ();
				selectPositionRadioButton = null;
			}

			if (senteHumanEngineContainer != null) {
				senteHumanEngineContainer.Dispose ();
				senteHumanEngineContainer = null;
			}

			if (seriesContainer != null) {
				seriesContainer.Dispose ();
				seriesContainer = null;
			}

			if (teaiwariPopUpButton != null) {
				teaiwariPopUpButton.Dispose ();
				teaiwariPopUpButton = null;
			}

			if (timeContainer != null) {
				timeContainer.Dispose ();
				timeContainer = null;
			}

			if (orderLabel != null) {
				orderLabel.Dispose ();
				orderLabel = null;
			}
		}
	}
}
