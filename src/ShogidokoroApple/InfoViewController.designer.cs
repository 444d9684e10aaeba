using Foundation;
using AppKit;

namespace ShogidokoroApple {
    [Register("InfoViewController")]
    partial class InfoViewController {
        [Outlet]
        NSMenuItem addPvToBranchMenuItem { get; set; }

        [Outlet]
        NSTextField currMoveLabel { get; set; }

        [Outlet]
        NSTextField depthLabel { get; set; }

        [Outlet]
        NSTextField hashFullLabel { get; set; }

        [Outlet]
        NSTableView infoTableView { get; set; }

        [Outlet]
        NSTextField nameLabel { get; set; }

        [Outlet]
        NSTextField nodesLabel { get; set; }

        [Outlet]
        NSTextField npsLabel { get; set; }

        [Outlet]
        NSTextField ponderLabel { get; set; }

        [Outlet]
        NSMenuItem pvCopyMenuItem { get; set; }

        [Outlet]
        NSMenu pvMenu { get; set; }

        [Action("addPvToBranchMenuItem_Click:")]
        partial void addPvToBranchMenuItem_Click(NSObject sender);

        [Action("pvCopyAllMenuItem_Click:")]
        partial void pvCopyAllMenuItem_Click(NSObject sender);

        [Action("pvCopyMenuItem_Click:")]
        partial void pvCopyMenuItem_Click(NSObject sender);

        void ReleaseDesignerOutlets() {
            if (addPvToBranchMenuItem != null) {
                addPvToBranchMenuItem.Dispose();
                addPvToBranchMenuItem = null;
            }

            if (currMoveLabel != null) {
                currMoveLabel.Dispose();
                currMoveLabel = null;
            }

            if (depthLabel != null) {
                depthLabel.Dispose();
                depthLabel = null;
            }

            if (hashFullLabel != null) {
                hashFullLabel.Dispose();
                hashFullLabel = null;
            }

            if (infoTableView != null) {
                infoTableView.Dispose();
                infoTableView = null;
            }

            if (nameLabel != null) {
                nameLabel.Dispose();
                nameLabel = null;
            }

            if (nodesLabel != null) {
                nodesLabel.Dispose();
                nodesLabel = null;
            }

            if (npsLabel != null) {
                npsLabel.Dispose();
                npsLabel = null;
            }

            if (ponderLabel != null) {
                ponderLabel.Dispose();
                ponderLabel = null;
            }

            if (pvMenu != null) {
                pvMenu.Dispose();
                pvMenu = null;
            }

            if (pvCopyMenuItem != null) {
                pvCopyMenuItem.Dispose();
                pvCopyMenuItem = null;
            }
        }
    }
}
