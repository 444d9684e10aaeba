/*
 * A borderless, layer-backed button that shows either a normal or an alternate image, using
 * inverted copies in dark mode, and paints a hover background and a border of width 1 while the
 * pointer is over it. Mouse enter, exit and down handlers set the layer directly. mouseEntered is
 * updated even while the button is disabled, so enabling it can restore the hover look. After
 * disabling, a short timer clears the highlight. Init must run before the first layer update so
 * the images exist.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using CoreGraphics;
using Foundation;

namespace ShogidokoroApple
{

[Register("ToolButton")]
public class ToolButton : NSButton
{

    private CGColor hoverColor;
    private CGColor mouseDownColor;
    private bool mouseEntered;
    private bool borderBlue;

    private NSImage normalImage;
    private NSImage invertedImage;
    private NSImage alternateImage;
    private NSImage alternateInvertedImage;
    private bool alternateImageMode;

    private NSTimer dimTimer;

    public ToolButton(IntPtr handle) : base(handle)
    {
        WantsLayer = true;

        Bordered = false;
    }

    public void Init(string path, string alternatePath, bool createInvertedImage)
    {
        // Images are loaded as PNG resources from the main bundle, named without the extension.
        normalImage = new NSImage(NSBundle.MainBundle.PathForResource(path, "png"));
        // Without an inverted copy, dark mode falls back to the normal image. An alternate image
        // always gets an inverted copy.
        if (createInvertedImage) {
            invertedImage = ImageUtil.CreateInvertedImage(normalImage);
        }
        if (alternatePath != null) {
            alternateImage = new NSImage(NSBundle.MainBundle.PathForResource(alternatePath, "png"));
            alternateInvertedImage = ImageUtil.CreateInvertedImage(alternateImage);
        }
    }

    public override void UpdateTrackingAreas()
    {
        // Adds its own area only while at most one area is registered, so repeated calls don't
        // stack duplicates; InVisibleRect makes the area follow the visible bounds.
        if (TrackingAreas().Length <= 1)
        {
            const NSTrackingAreaOptions options =
                NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect;
            var trackingArea = new NSTrackingArea(Bounds, options, this, null);
            AddTrackingArea(trackingArea);
        }
        base.UpdateTrackingAreas();
    }

    public override bool Enabled
    {
        get {
            return base.Enabled;
        }
        set {
            // Disabling while the border is visible schedules the highlight to be cleared after
            // 0.01 seconds instead of clearing it at once.
            if (!value && Layer.BorderWidth != 0) {
                TimerUtil.Start(ref dimTimer, false, 0.01, dimTimer_Tick);
            } else if (value && mouseEntered) {
                Layer.BackgroundColor = hoverColor;
                Layer.BorderWidth = 1;
                if (TimerUtil.IsValid(dimTimer)) {
                    TimerUtil.Stop(ref dimTimer);
                }
            }
            base.Enabled = value;
        }
    }

    public override void UpdateLayer()
    {
        base.UpdateLayer();

        // Both colors are recomputed on every layer update, so an appearance change also changes
        // the hover and pressed colors.
        if (OSUtil.IsDarkMode()) {
            Image = (!alternateImageMode) ? invertedImage ?? normalImage : alternateInvertedImage;
            hoverColor = new CGColor(0.5f, 0.5f, 0.5f);
            mouseDownColor = new CGColor(0.3f, 0.3f, 0.75f);
        } else {
            Image = alternateImageMode ? alternateImage : normalImage;
            hoverColor = new CGColor(0.75f, 0.75f, 0.75f);
            mouseDownColor = new CGColor(0.5f, 0.5f, 0.9f);
        }
        Layer.BorderColor = (borderBlue) ? NSColor.Blue.CGColor : NSColor.Label.CGColor;
    }

    public void ShowAlternateImage(bool alternate)
    {
        alternateImageMode = alternate;
        SetNeedsDisplayInRect(Bounds);
    }

    private void dimTimer_Tick(NSTimer timer)
    {
        TimerUtil.Stop(ref dimTimer);
        Layer.BackgroundColor = null;
        Layer.BorderWidth = 0;
    }

    public void SetBorderBlue(bool isBlue)
    {
        borderBlue = isBlue;
        if (borderBlue) {
            Layer.BorderColor = NSColor.Blue.CGColor;
            Layer.BorderWidth = 1;
        } else {
            Layer.BorderColor = NSColor.Label.CGColor;
            // Without the blue border, a border stays only while the pointer is over the button.
            Layer.BorderWidth = (NFloat) ((mouseEntered) ? 1 : 0);
        }
    }

    public override void MouseEntered(NSEvent theEvent)
    {
        mouseEntered = true;
        if (!Enabled) {
            return;
        }

        Layer.BackgroundColor = hoverColor;
        Layer.BorderWidth = 1;
    }

    public override void MouseExited(NSEvent theEvent)
    {
        mouseEntered = false;
        if (!Enabled) {
            return;
        }

        Layer.BackgroundColor = null;
        Layer.BorderWidth = (NFloat) ((borderBlue) ? 1 : 0);
    }

    public override void MouseDown(NSEvent theEvent)
    {
        if (!Enabled) {
            return;
        }

        // The pressed color shows while the base handler runs. Afterwards the look depends on
        // whether the pointer is still inside.
        Layer.BackgroundColor = mouseDownColor;
        base.MouseDown(theEvent);
        if (mouseEntered) {
            Layer.BackgroundColor = hoverColor;
            Layer.BorderWidth = 1;
        } else {
            Layer.BackgroundColor = null;
            Layer.BorderWidth = 0;
        }
    }
}

}
