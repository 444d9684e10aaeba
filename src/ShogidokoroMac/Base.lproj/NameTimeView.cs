/*
 * A name-and-time panel whose width the user can drag from a 5-point strip at its right edge.
 * Mouse-move and enter/exit events, tracked over the whole bounds, set changeable and the resize
 * cursor while the pointer is in the strip. A press there starts a drag that sets the new width,
 * clamped between the starting width and the space left in the superview. After a resize the strip
 * is moved to the new right edge and the two name labels get their tooltips refreshed.
 */
using System;

using AppKit;
using CoreGraphics;
using Foundation;

namespace ShogidokoroMac.Base.lproj{
	[Register ("NameTimeView")]
	public partial class NameTimeView : NSView {
		private NSTextField senteNameLabel, goteNameLabel;
		/// <summary>
		/// The 5-point-wide grab strip along the right edge, in view coordinates.
		/// </summary>
		private CGRect dragRect;
		private bool changeable;
		private bool draggingNow;
		private CGRect orgFrame;

		public NameTimeView (IntPtr handle) : base (handle)
		{
			WantsLayer = true;
			Layer.BackgroundColor = NSColor.TextBackground.CGColor;
			Layer.BorderColor = NSColor.Label.CGColor;
			Layer.BorderWidth = 1;

			// orgFrame keeps the width from creation, which MouseDragged uses as the smallest
			// allowed width.
			dragRect = new CGRect(Bounds.Right - 5, 0, 5, Bounds.Height);
			orgFrame = Frame;
		}

		public override void UpdateTrackingAreas ()
		{
			// Only the first tracking area is removed before a new one is added, so tracking
			// follows the current Bounds after each resize.
			if(TrackingAreas().Length > 0){
				RemoveTrackingArea(TrackingAreas()[0]);
			}
			var trackingArea = new NSTrackingArea(Bounds,
				NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInActiveApp |
				NSTrackingAreaOptions.InVisibleRect,
				this, null);
			AddTrackingArea(trackingArea);
			base.UpdateTrackingAreas ();
		}

		public override void UpdateLayer ()
		{
			base.UpdateLayer ();

			// The layer keeps fixed CGColor values, so the dynamic colors are read again here.
			Layer.BackgroundColor = NSColor.TextBackground.CGColor;
			Layer.BorderColor = NSColor.Label.CGColor;
		}

		/// <summary>
		/// Must be called before a resize finishes, because MouseUp and ChangeDragRect refresh
		/// these labels' tooltips.
		/// </summary>
		public void SetLabel(NSTextField sente, NSTextField gote){
			senteNameLabel = sente;
			goteNameLabel = gote;
		}

		public override void MouseDown (NSEvent theEvent)
		{
			// A drag can only start while the pointer is inside the grab strip.
			if(changeable){
				draggingNow = true;
			}
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
			if(!changeable && dragRect.Contains(p)){
				changeable = true;
				AddCursorRect(dragRect, NSCursor.ResizeLeftRightCursor);
			}
			else if(changeable && !dragRect.Contains(p)){
				changeable = false;
				AddCursorRect(dragRect, NSCursor.CurrentCursor);
			}
		}

		public override void MouseDragged (NSEvent theEvent)
		{
			if(draggingNow){
				CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
				// Width is clamped between the original width and the space to the superview's
				// right edge. For example, with an original width of 200, a superview 600 wide and
				// Frame.X at 100, a p.X of 150 gives 200, 700 gives 500, and 300 gives 300.
				double w = Math.Min(Math.Max(p.X, orgFrame.Width), Superview.Frame.Width - Frame.X);
				SetFrameSize(new CGSize(w, Bounds.Height));
			}
		}

		public override void MouseUp (NSEvent theEvent)
		{
			if(draggingNow){
				draggingNow = false;
				// The strip moves to the new right edge, so the next grab is found where the edge
				// now is.
				dragRect = new CGRect(Bounds.Right - 5, 0, 5, Bounds.Height);
				ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
				ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
			}
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			CGPoint p = ConvertPointFromView(theEvent.LocationInWindow, null);
			if(!changeable && dragRect.Contains(p)){
				changeable = true;
				AddCursorRect(dragRect, NSCursor.ResizeLeftRightCursor);
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			// Leaving the view always turns off the resize state, even if MouseMoved missed the
			// exit from the strip.
			if(changeable){
				changeable = false;
				AddCursorRect(dragRect, NSCursor.CurrentCursor);
			}
		}

		public void ChangeDragRect(){//残された余白ができないように
			// Puts the strip back at the right edge after the size is changed from outside a drag.
			dragRect = new CGRect(Bounds.Right - 5, 0, 5, Bounds.Height);
			ToolTipUtil.SetToolTipIfNeeded(senteNameLabel);
			ToolTipUtil.SetToolTipIfNeeded(goteNameLabel);
		}

		public CGRect GetOrgFrame(){
			return orgFrame;
		}
	}
}
