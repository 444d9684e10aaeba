/*
 * Runs a modal dialog that edits one flag of a MakeGamePref. Init copies MakeBranch into the
 * checkbox. OK writes the checkbox state back into that same object and stops the modal session
 * with the OK response. Cancel stops it with code 2 and leaves the preference unchanged.
 */
using System;
using Foundation;
using AppKit;
namespace ShogidokoroMac.Base.lproj
{
    [Register("MakeGameViewController")]
    public class MakeGameViewController : NSViewController
    {
        MakeGamePref makeGamePref;

        bool firstAppear = true;

        public MakeGameViewController(nint handle) : base(handle)
        {
        }

        /// <summary>
        /// Keeps the preference by reference, so okButton_Click changes the caller's object in
        /// place. The checkbox outlet must already be connected when this runs.
        /// </summary>
        public void Init(MakeGamePref pref)
        {
            makeGamePref = pref;
            makeBranchCheckBox.State = pref.MakeBranch ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The window is centered only on the first appearance, so a window the user has moved
            // is not re-centered later.
            if (firstAppear)
                firstAppear = false;
            else
                return;

            View.Window.Center();
        }

        [Outlet]
        NSButton makeBranchCheckBox { get; set; }

        [Action("cancelButton_Click:")]
        void cancelButton_Click(NSObject sender)
        {
            NSApplication.SharedApplication.StopModalWithCode(2);
        }

        [Action("okButton_Click:")]
        void okButton_Click(NSObject sender)
        {
            makeGamePref.MakeBranch = makeBranchCheckBox.State == NSCellStateValue.On;

            NSApplication.SharedApplication.StopModalWithCode((int)NSModalResponse.OK);
        }

        void ReleaseDesignerOutlets()
        {
            if (makeBranchCheckBox != null)
            {
                makeBranchCheckBox.Dispose();
                makeBranchCheckBox = null;
            }
        }
    }
}
