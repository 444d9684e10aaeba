/*
 * Makes new NSImage copies of an existing image. One copy is redrawn at a new size, and the other
 * has its colors inverted through Core Image.
 */
using CoreGraphics;
using CoreImage;
using AppKit;
using Foundation;

namespace ShogidokoroMac {
	static class ImageUtil {
		public static NSImage MakeSizedImage(NSImage image, CGSize size) {
			NSImage sizedImage = new NSImage(size);
			sizedImage.LockFocus();
			// Draws the whole source alignment rect into the whole target rect, so the image is
			// stretched or shrunk to the requested size, and its aspect ratio is not kept.
			image.Draw(sizedImage.AlignmentRect, image.AlignmentRect, NSCompositingOperation.Copy, 1.0f);
			sizedImage.UnlockFocus();
			return sizedImage;
		}

		public static NSImage CreateInvertedImage(NSImage image) {
			using (CIImage img = new CIImage(image.CGImage)) {
				using (CIFilter invertFilter = CIFilter.FromName("CIColorInvert")) {
					invertFilter.SetValueForKey(img, new NSString("inputImage"));
					CIContext context = CIContext.Create();
					// Renders only the area of the source's alignment rect, and the result's pixel
					// width and height become the new image's size.
					var invertedCgImage = context.CreateCGImage(invertFilter.OutputImage, image.AlignmentRect);
					return new NSImage(invertedCgImage, new CGSize((float)invertedCgImage.Width, (float)invertedCgImage.Height));
				}
			}
		}
	}
}
