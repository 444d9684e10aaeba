using Foundation;
using AppKit;

namespace ShogidokoroApple {
    [Register("HumanEngineViewController")]
    partial class HumanEngineViewController {
        [Outlet]
        NSTextField boxLabel { get; set; }

        [Outlet]
        NSButton configureButton { get; set; }

        [Outlet]
        NSPopUpButton enginePopUpButton { get; set; }

        [Outlet]
        NSButton engineRadioButton { get; set; }

        [Outlet]
        NSButton humanRadioButton { get; set; }

        [Outlet]
        NSTextField nameLabel { get; set; }

        [Outlet]
        NSTextField nameTextField { get; set; }

        [Action("configureButton_Click:")]
        partial void configureButton_Click(NSObject sender);

        [Action("radioButtons_CheckedChanged:")]
        partial void radioButtons_CheckedChanged(NSButton sender);

        void ReleaseDesignerOutlets() {
            if (nameLabel != null) {
                nameLabel.Dispose();
                nameLabel = null;
            }

            if (boxLabel != null) {
                boxLabel.Dispose();
                boxLabel = null;
            }

            if (enginePopUpButton != null) {
                enginePopUpButton.Dispose();
                enginePopUpButton = null;
            }

            if (engineRadioButton != null) {
                engineRadioButton.Dispose();
                engineRadioButton = null;
            }

            if (humanRadioButton != null) {
                humanRadioButton.Dispose();
                humanRadioButton = null;
            }

            if (nameTextField != null) {
                nameTextField.Dispose();
                nameTextField = null;
            }

            if (configureButton != null) {
                configureButton.Dispose();
                configureButton = null;
            }
        }
    }
}
