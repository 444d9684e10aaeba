using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	partial class EngineManageViewController
	{
		[Outlet]
		AppKit.NSButton addButton { get; set; }

		[Outlet]
		AppKit.NSButton cancelButton { get; set; }

		[Outlet]
		AppKit.NSButton configureButton { get; set; }

		[Outlet]
		AppKit.NSButton deleteButton { get; set; }

		[Outlet]
		AppKit.NSButton duplicateButton { get; set; }

		[Outlet]
		AppKit.NSTableView engineTableView { get; set; }

		[Outlet]
		AppKit.NSTextField registerLabel { get; set; }

		[Outlet]
		AppKit.NSButton suffixButton { get; set; }

		[Outlet]
		AppKit.NSTextField suffixLabel { get; set; }

		[Outlet]
		AppKit.NSTextField timerLabel { get; set; }

		[Action("addButton_Click:")]
		partial void addButton_Click(Foundation.NSObject sender);

		[Action("cancelButton_Click:")]
		partial void cancelButton_Click(Foundation.NSObject sender);

		[Action("closeButton_Click:")]
		partial void closeButton_Click(Foundation.NSObject sender);

		[Action("configureButton_Click:")]
		partial void configureButton_Click(Foundation.NSObject sender);

		[Action("deleteButton_Click:")]
		partial void deleteButton_Click(Foundation.NSObject sender);

		[Action("duplicateButton_Click:")]
		partial void duplicateButton_Click(Foundation.NSObject sender);

		[Action("suffixButton_Click:")]
		partial void suffixButton_Click(Foundation.NSObject sender);

		void ReleaseDesignerOutlets()
		{
			if (addButton != null) {
				addButton.Dispose();
				addButton = null;
			}

			if (cancelButton != null) {
				cancelButton.Dispose();
				cancelButton = null;
			}

			if (configureButton != null) {
				configureButton.Dispose();
				configureButton = null;
			}

			if (deleteButton != null) {
				deleteButton.Dispose();
				deleteButton = null;
			}

			if (engineTableView != null) {
				engineTableView.Dispose();
				engineTableView = null;
			}

			if (registerLabel != null) {
				registerLabel.Dispose();
				registerLabel = null;
			}

			if (suffixButton != null) {
				suffixButton.Dispose();
				suffixButton = null;
			}

			if (suffixLabel != null) {
				suffixLabel.Dispose();
				suffixLabel = null;
			}

			if (timerLabel != null) {
				timerLabel.Dispose();
				timerLabel = null;
			}

			if (duplicateButton != null) {
				duplicateButton.Dispose();
				duplicateButton = null;
			}
		}
	}
}
