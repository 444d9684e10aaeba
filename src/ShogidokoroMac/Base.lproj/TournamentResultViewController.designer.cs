using Foundation;

namespace ShogidokoroMac.Base.lproj
{
    partial class TournamentResultViewController
    {
        [Outlet]
        AppKit.NSScrollView gauntletScrollView { get; set; }

        [Outlet]
        AppKit.NSTableView gauntletTableView { get; set; }

        [Outlet]
        AppKit.NSView lowerView { get; set; }

        [Outlet]
        AppKit.NSButton openButton { get; set; }

        [Outlet]
        AppKit.NSSplitView pairResultSplitView { get; set; }

        [Outlet]
        AppKit.NSTableView pairTableView { get; set; }

        [Outlet]
        AppKit.NSTableView resultTableView { get; set; }

        [Outlet]
        AppKit.NSTableView roundTableView { get; set; }

        [Outlet]
        AppKit.NSScrollView standingScrollView { get; set; }

        [Outlet]
        AppKit.NSTableView standingTableView { get; set; }

        [Action("openButton_Click:")]
        partial void openButton_Click(Foundation.NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (gauntletScrollView != null)
            {
                gauntletScrollView.Dispose();
                gauntletScrollView = null;
            }

            if (gauntletTableView != null)
            {
                gauntletTableView.Dispose();
                gauntletTableView = null;
            }

            if (openButton != null)
            {
                openButton.Dispose();
                openButton = null;
            }

            if (pairTableView != null)
            {
                pairTableView.Dispose();
                pairTableView = null;
            }

            if (resultTableView != null)
            {
                resultTableView.Dispose();
                resultTableView = null;
            }

            if (roundTableView != null)
            {
                roundTableView.Dispose();
                roundTableView = null;
            }

            if (standingScrollView != null)
            {
                standingScrollView.Dispose();
                standingScrollView = null;
            }

            if (standingTableView != null)
            {
                standingTableView.Dispose();
                standingTableView = null;
            }

            if (pairResultSplitView != null)
            {
                pairResultSplitView.Dispose();
                pairResultSplitView = null;
            }

            if (lowerView != null)
            {
                lowerView.Dispose();
                lowerView = null;
            }
        }
    }
}
