using Foundation;
using System.CodeDom.Compiler;

namespace ShogidokoroMac {
	[Register ("UpdateViewController")]
	partial class UpdateViewController {
		[Outlet]
		AppKit.NSButton cancelButton { get; set; }

		[Outlet]
		AppKit.NSTextField changesLinkLabel { get; set; }

		[Outlet]
		AppKit.NSTextField currentVersionLabel { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator downloadProgressIndicator { get; set; }

		[Outlet]
		AppKit.NSTextField infoLabel { get; set; }

		[Outlet]
		AppKit.NSButton okButton { get; set; }

		[Action ("cancelButton_Click:")]
		partial void cancelButton_Click (Foundation.NSObject sender);

		[Action ("okButton_Click:")]
		partial void okButton_Click (Foundation.NSObject sender);
		
		void ReleaseDesignerOutlets () {
			if (currentVersionLabel != null) {
				currentVersionLabel.Dispose ();
				currentVersionLabel = null;
			}

			if (infoLabel != null) {
				infoLabel.Dispose ();
				infoLabel = null;
			}

			if (changesLinkLabel != null) {
				changesLinkLabel.Dispose ();
				changesLinkLabel = null;
			}

			if (okButton != null) {
				okButton.Dispose ();
				okButton = null;
			}

			if (cancelButton != null) {
				cancelButton.Dispose ();
				cancelButton = null;
			}

			if (downloadProgressIndicator != null) {
				downloadProgressIndicator.Dispose ();
				downloadProgressIndicator = null;
			}
		}
	}
}
