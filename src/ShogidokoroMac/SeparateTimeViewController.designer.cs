using Foundation;
using System.CodeDom.Compiler;

namespace ShogidokoroMac {
	[Register ("SeparateTimeViewController")]
	partial class SeparateTimeViewController {
		[Outlet]
		AppKit.NSButton bothByoyomiCheckBox { get; set; }

		[Outlet]
		AppKit.NSButton bothIncrementCheckBox { get; set; }

		[Outlet]
		AppKit.NSButton bothTimeCheckBox { get; set; }

		[Outlet]
		AppKit.NSButton byoyomiRadioButton { get; set; }

		[Outlet]
		AppKit.NSView goteByoyomiContainer { get; set; }

		[Outlet]
		AppKit.NSTextField goteByoyomiLabel { get; set; }

		[Outlet]
		AppKit.NSTextField goteByoyomiSecondLabel { get; set; }

		[Outlet]
		AppKit.NSView goteHourContainer { get; set; }

		[Outlet]
		AppKit.NSTextField goteHourLabel { get; set; }

		[Outlet]
		AppKit.NSView goteIncrementContainer { get; set; }

		[Outlet]
		AppKit.NSTextField goteIncrementLabel { get; set; }

		[Outlet]
		AppKit.NSTextField goteIncrementSecondLabel { get; set; }

		[Outlet]
		AppKit.NSView goteMinuteContainer { get; set; }

		[Outlet]
		AppKit.NSTextField goteMinuteLabel { get; set; }

		[Outlet]
		AppKit.NSTextField goteTimeLabel { get; set; }

		[Outlet]
		AppKit.NSButton incrementRadioButton { get; set; }

		[Outlet]
		AppKit.NSButton noAddTimeRadioButton { get; set; }

		[Outlet]
		AppKit.NSView senteByoyomiContainer { get; set; }

		[Outlet]
		AppKit.NSTextField senteByoyomiLabel { get; set; }

		[Outlet]
		AppKit.NSTextField senteByoyomiSecondLabel { get; set; }

		[Outlet]
		AppKit.NSView senteHourContainer { get; set; }

		[Outlet]
		AppKit.NSView senteIncrementContainer { get; set; }

		[Outlet]
		AppKit.NSTextField senteIncrementLabel { get; set; }

		[Outlet]
		AppKit.NSTextField senteIncrementSecondLabel { get; set; }

		[Outlet]
		AppKit.NSView senteMinuteContainer { get; set; }

		[Outlet]
		AppKit.NSTextField senteTimeLabel { get; set; }

		[Action ("bothByoyomiCheckBox_CheckedChanged:")]
		partial void bothByoyomiCheckBox_CheckedChanged (Foundation.NSObject sender);

		[Action ("bothIncrementCheckBox_CheckedChanged:")]
		partial void bothIncrementCheckBox_CheckedChanged (Foundation.NSObject sender);

		[Action ("bothTimeCheckBox_CheckedChanged:")]
		partial void bothTimeCheckBox_CheckedChanged (Foundation.NSObject sender);

		[Action ("radioButtons_CheckedChanged:")]
		partial void radioButtons_CheckedChanged (AppKit.NSButton sender);
		
		void ReleaseDesignerOutlets () {
			if (bothByoyomiCheckBox != null) {
				bothByoyomiCheckBox.Dispose ();
				bothByoyomiCheckBox = null;
			}

			if (bothIncrementCheckBox != null) {
				bothIncrementCheckBox.Dispose ();
				bothIncrementCheckBox = null;
			}

			if (bothTimeCheckBox != null) {
				bothTimeCheckBox.Dispose ();
				bothTimeCheckBox = null;
			}

			if (byoyomiRadioButton != null) {
				byoyomiRadioButton.Dispose ();
				byoyomiRadioButton = null;
			}

			if (goteByoyomiContainer != null) {
				goteByoyomiContainer.Dispose ();
				goteByoyomiContainer = null;
			}

			if (goteByoyomiLabel != null) {
				goteByoyomiLabel.Dispose ();
				goteByoyomiLabel = null;
			}

			if (goteByoyomiSecondLabel != null) {
				goteByoyomiSecondLabel.Dispose ();
				goteByoyomiSecondLabel = null;
			}

			if (goteHourContainer != null) {
				goteHourContainer.Dispose ();
				goteHourContainer = null;
			}

			if (goteHourLabel != null) {
				goteHourLabel.Dispose ();
				goteHourLabel = null;
			}

			if (goteIncrementContainer != null) {
				goteIncrementContainer.Dispose ();
				goteIncrementContainer = null;
			}

			if (goteIncrementLabel != null) {
				goteIncrementLabel.Dispose ();
				goteIncrementLabel = null;
			}

			if (goteIncrementSecondLabel != null) {
				goteIncrementSecondLabel.Dispose ();
				goteIncrementSecondLabel = null;
			}

			if (goteMinuteContainer != null) {
				goteMinuteContainer.Dispose ();
				goteMinuteContainer = null;
			}

			if (goteMinuteLabel != null) {
				goteMinuteLabel.Dispose ();
				goteMinuteLabel = null;
			}

			if (goteTimeLabel != null) {
				goteTimeLabel.Dispose ();
				goteTimeLabel = null;
			}

			if (incrementRadioButton != null) {
				incrementRadioButton.Dispose ();
				incrementRadioButton = null;
			}

			if (noAddTimeRadioButton != null) {
				noAddTimeRadioButton.Dispose ();
				noAddTimeRadioButton = null;
			}

			if (senteByoyomiContainer != null) {
				senteByoyomiContainer.Dispose ();
				senteByoyomiContainer = null;
			}

			if (senteByoyomiLabel != null) {
				senteByoyomiLabel.Dispose ();
				senteByoyomiLabel = null;
			}

			if (senteByoyomiSecondLabel != null) {
				senteByoyomiSecondLabel.Dispose ();
				senteByoyomiSecondLabel = null;
			}

			if (senteHourContainer != null) {
				senteHourContainer.Dispose ();
				senteHourContainer = null;
			}

			if (senteIncrementContainer != null) {
				senteIncrementContainer.Dispose ();
				senteIncrementContainer = null;
			}

			if (senteIncrementLabel != null) {
				senteIncrementLabel.Dispose ();
				senteIncrementLabel = null;
			}

			if (senteIncrementSecondLabel != null) {
				senteIncrementSecondLabel.Dispose ();
				senteIncrementSecondLabel = null;
			}

			if (senteMinuteContainer != null) {
				senteMinuteContainer.Dispose ();
				senteMinuteContainer = null;
			}

			if (senteTimeLabel != null) {
				senteTimeLabel.Dispose ();
				senteTimeLabel = null;
			}
		}
	}
}
