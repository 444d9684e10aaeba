using Foundation;

namespace ShogidokoroMac.Base.lproj
{
    [Register ("InfoViewController")]
    partial class InfoViewController
    {
        [Outlet]
        AppKit.NSMenuItem addPvToBranchMenuItem { get; set; }

        [Outlet]
        AppKit.NSTextField currMoveLabel { get; set; }

        [Outlet]
        AppKit.NSTextField depthLabel { get; set; }

        [Outlet]
        AppKit.NSTextField hashFullLabel { get; set; }

        [Outlet]
        AppKit.NSTableView infoTableView { get; set; }

        [Outlet]
        AppKit.NSTextField nameLabel { get; set; }

        [Outlet]
        AppKit.NSTextField nodesLabel { get; set; }

        [Outlet]
        AppKit.NSTextField npsLabel { get; set; }

        [Outlet]
        AppKit.NSTextField ponderLabel { get; set; }

        [Outlet]
        AppKit.NSMenuItem pvCopyMenuItem { get; set; }

        [Outlet]
        AppKit.NSMenu pvMenu { get; set; }

        [Action ("addPvToBranchMenuItem_Click:")]
        partial void addPvToBranchMenuItem_Click (Foundation.NSObject sender);

        [Action ("pvCopyAllMenuItem_Click:")]
        partial void pvCopyAllMenuItem_Click (Foundation.NSObject sender);

        [Action ("pvCopyMenuItem_Click:")]
        partial void pvCopyMenuItem_Click (Foundation.NSObject sender);

        void ReleaseDesignerOutlets ()
        {
            if (addPvToBranchMenuItem != null) {
                addPvToBranchMenuItem.Dispose ();
                addPvToBranchMenuItem = null;
            }

            if (currMoveLabel != null) {
                currMoveLabel.Dispose ();
                currMoveLabel = null;
            }

            if (depthLabel != null) {
                depthLabel.Dispose ();
                depthLabel = null;
            }

            if (hashFullLabel != null) {
                hashFullLabel.Dispose ();
                hashFullLabel = null;
            }

            if (infoTableView != null) {
                infoTableView.Dispose ();
                infoTableView = null;
            }

            if (nameLabel != null) {
                nameLabel.Dispose ();
                nameLabel = null;
            }

            if (nodesLabel != null) {
                nodesLabel.Dispose ();
                nodesLabel = null;
            }

            if (npsLabel != null) {
                npsLabel.Dispose ();
                npsLabel = null;
            }

            if (ponderLabel != null) {
                ponderLabel.Dispose ();
                ponderLabel = null;
            }

            if (pvMenu != null) {
                pvMenu.Dispose ();
                pvMenu = null;
            }

            if (pvCopyMenuItem != null) {
                pvCopyMenuItem.Dispose ();
                pvCopyMenuItem = null;
            }
        }
    }
}
