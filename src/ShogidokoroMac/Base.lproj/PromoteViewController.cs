/*
 * Shows a modal choice between two images. The controller sizes and places its window at a board
 * location and moves the cursor onto the left image. PromoteView draws promoteKomaImage and
 * normalKomaImage over a board image, with a highlight behind the current choice. Choosing the
 * left side ends the modal session with DialogResult.OK, and the right side ends it with
 * DialogResult.Other.
 */
using System;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;

namespace ShogidokoroMac.Base.lproj {

	[Register ("PromoteViewController")]
	public class PromoteViewController : NSViewController {

		public PromoteViewController (IntPtr handle) : base (handle) {
		}

		#region Variable

		private CGPoint newLocation;
		private bool upper;
		private CGSize komaSize;
		private int percent;
		private bool firstAppear = true;

		#endregion


		#region Initialize

		public void Init (CGPoint loc, bool up, CGSize size, int perc) {
			newLocation = loc;
			upper = up;
			komaSize = size;
			percent = perc;
		}

		public override void ViewWillAppear () {
			base.ViewWillAppear ();
			if (firstAppear)
				firstAppear = false;
			else
				return;
			// percent / 100 is integer division, so any percent from 100 to 199 gives 1. For
			// example, a 40x44 komaSize yields a 78x44 view: two images side by side, less their
			// overlap, plus a 2-point margin.
			var viewSize = new CGSize (komaSize.Width * 2 - 4 * (percent / 100) + 2 , komaSize.Height - 2 * (percent / 100) + 2);
			var size = new CGSize (viewSize.Width, viewSize.Height + Const.TitleBarHeight);
			// When upper is false, the frame drops by the title bar plus one komaSize height, so
			// the window opens below the given point.
			if (! upper)
				newLocation.Y -= Const.TitleBarHeight + komaSize.Height;
			CGRect frame = new CGRect (newLocation, size);
			View.Window.SetFrame (frame, true);
			// CGDisplay.MoveCursor uses a top-left origin, so the AppKit y value is flipped
			// against the first screen's height. The cursor lands half a komaSize inside the left
			// image.
			int y = (int)NSScreen.Screens [0].Frame.Height - (int)(View.Window.Frame.Top + komaSize.Height / 2);
			CGPoint p = new CGPoint (View.Window.Frame.Left + komaSize.Width / 2, y);
			CGDisplay.MoveCursor (0, p);
		}

		#endregion

		private void ReleaseDesignerOutlets () {
		}
	}


	[Register ("PromoteView")]
	public class PromoteView : NSView {

		#region Variables

		private NSImage boardImage;
		private NSImage promoteKomaImage;
		private NSImage normalKomaImage;
		private NSImage highlightImage;
		private int percent;

		/// <summary>
		/// Defaults to true, so the left (promote) image starts highlighted; KeyDown toggles it.
		/// </summary>
		public bool isPromoted = true;

		#endregion

		#region Constructor
		
		public PromoteView (IntPtr handle) : base (handle) {
			WantsLayer = true;
			// With this policy the layer redraws only on SetNeedsDisplay, which KeyDown calls
			// after it changes the selection.
			LayerContentsRedrawPolicy = NSViewLayerContentsRedrawPolicy.OnSetNeedsDisplay;
		}

		
		public override CALayer MakeBackingLayer () {
			return new CALayer () { BorderWidth = 1 };
		}
		
		public override bool AcceptsFirstResponder () {
			return true;
		}

		#endregion

		public void Init (NSImage board, NSImage promote, NSImage normal, NSImage highlight, int perc) {
			boardImage = board;
			promoteKomaImage = promote;
			normalKomaImage = normal;
			highlightImage = highlight;
			percent = perc;

		}

		[Export ("drawLayer:inContext:")]
		public void DrawLayer (CALayer layer, CGContext context) {
			NSGraphicsContext.GlobalSaveGraphicsState ();
			NSGraphicsContext.CurrentContext = NSGraphicsContext.FromGraphicsPort (context , true);
			var p = percent / 100;
			var frame = new CGRect (CGPoint.Empty, Frame.Size);
			// With percent 200, p is 2: promoteFrame starts at (-1,-1), and normalFrame starts 4
			// points left of promoteFrame's right edge, so the two images overlap.
			var promoteFrame = new CGRect (new CGPoint (-(p - 1) , -(p - 1)), promoteKomaImage.Size);
			var normalFrame = new CGRect (new CGPoint (promoteFrame.Right - 2 * p, -(p - 1)), normalKomaImage.Size);

			boardImage.Draw (frame, frame, NSCompositingOperation.SourceOver, 1f);
			highlightImage.Draw (isPromoted? promoteFrame: normalFrame, highlightImage.AlignmentRect, NSCompositingOperation.SourceOver, 1f);
			promoteKomaImage.Draw (promoteFrame, promoteKomaImage.AlignmentRect, NSCompositingOperation.SourceOver, 1f);
			normalKomaImage.Draw (normalFrame, normalKomaImage.AlignmentRect, NSCompositingOperation.SourceOver, 1f);
			NSGraphicsContext.GlobalRestoreGraphicsState ();
		}

		public override void MouseDown (NSEvent theEvent) {
			CGPoint mp = this.ConvertPointFromView(theEvent.LocationInWindow, null);
			var result = mp.X < Frame.Width / 2 ? DialogResult.OK : DialogResult.Other;
			NSApplication.SharedApplication.StopModalWithCode ((int)result);
		}

		public override void KeyDown (NSEvent theEvent) {
			// Key codes 36 and 76 are Return and keypad Enter, and they confirm the highlighted
			// choice. 123 and 124 are the left and right arrow keys, and they change the choice
			// only when it differs.
			if (theEvent.KeyCode == 36 || theEvent.KeyCode == 76) {
				var result = isPromoted ? DialogResult.OK : DialogResult.Other;
			    NSApplication.SharedApplication.StopModalWithCode ((int)result);
			} else if (theEvent.KeyCode == 123 && !isPromoted) {
				isPromoted = true;
				Layer.SetNeedsDisplay ();
			} else if (theEvent.KeyCode == 124 && isPromoted) {
				isPromoted = false;
				Layer.SetNeedsDisplay ();
			}			
		}

		private void ReleaseDesignerOutlets () {
		}
	}
}
