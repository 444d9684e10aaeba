/*
 * Converts AppKit's bottom-up view coordinates to a top-down layout, and provides a flipped root
 * view that accepts dropped files and forwards drag events to its controller. SetViewController
 * must run before any drag arrives, since both drag handlers use the controller through the
 * null-forgiving operator.
 */
using System.Collections.Immutable;
using AppKit;
using CoreFoundation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System.Net.Sockets;

#nullable enable

namespace ShogidokoroApple
{
    internal static class LayoutUtil
    {
        public static void FlipSubviewsCoordinate(NSView parentView)
        {
            foreach (var subView in parentView.Subviews)
            {
                // Mirrors the vertical position: a subview at Y 300 with height 50 in a 400-high
                // parent has Bottom 350, so its new Y is 50.
                var newOrigin = new CGPoint(subView.Frame.Left, parentView.Frame.Height - subView.Frame.Bottom);
                subView.SetFrameOrigin(newOrigin);
                // Moves the flexible margin from MinY to MaxY to match the mirrored origin.
                subView.AutoresizingMask = (subView.AutoresizingMask & ~NSViewResizingMask.MinYMargin) | NSViewResizingMask.MaxYMargin;
            }
        }

        public static CGPoint ConvertPointToView(CGPoint point, NSView subView, NSView parentView)
        {
            // Truncated to int; with parent 400 and subview bottom 350, point Y 10 becomes 60.
            int bottomMargin = (int)(parentView.Frame.Height - subView.Frame.Bottom);
            return new CGPoint(point.X, point.Y + (nfloat)bottomMargin);
        }
    }

    [Register("MainView")]
    public class MainView : NSView
    {
        public override bool IsFlipped => true;

        MainViewController? mainViewController;

        public MainView(IntPtr handle) : base(handle)
        {
            // Only file URL drags reach the drag handlers.
            RegisterForDraggedTypes(new string[] { NSPasteboard.NSPasteboardTypeFileUrl });
        }

        public void SetViewController(MainViewController viewController)
        {
            this.mainViewController = viewController;
        }

        public override NSDragOperation DraggingEntered(INSDraggingInfo sender)
        {
            return mainViewController!.DraggingEntered(sender, RegisteredDragTypes());
        }

        public override bool PerformDragOperation(INSDraggingInfo sender)
        {
            return mainViewController!.PerformDragOperation(sender);
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
