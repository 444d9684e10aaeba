/*
 * Draws a borderless, layer-backed toolbar button that supplies its own mouse feedback: a grey
 * background and 1-point border while the pointer is over it, a bluish background while pressed,
 * and a blue border that SetBorderBlue can switch on. Init loads the normal image, an optional
 * inverted copy and an optional alternate image with its inverted copy. ShowAlternateImage
 * switches between normal and alternate, and UpdateLayer picks the image and colors for the
 * current light or dark appearance. The mouseEntered flag is shared by the mouse handlers, the
 * Enabled setter and SetBorderBlue so each can restore the right highlight. A short timer clears
 * the highlight after the button is disabled.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
    [Register("ToolButton")]
    public class ToolButton : NSButton
    {
        #region private メンバー変数

        /// <summary>
        /// Both colors are assigned in UpdateLayer from the current appearance and stay null until
        /// it first runs.
        /// </summary>
        private CGColor mouseDownColor;

        private CGColor hoverColor;

        /// <summary>
        /// True while the pointer is inside the tracking area, even while the button is disabled.
        /// </summary>
        private bool mouseEntered;

        /// <summary>
        /// Set by SetBorderBlue; it picks the border color in UpdateLayer and keeps a 1-point
        /// border after the pointer leaves.
        /// </summary>
        private bool borderBlue;

        private AppKit.NSImage normalImage;

        /// <summary>
        /// Set only when Init is asked for it; dark mode falls back to normalImage otherwise.
        /// </summary>
        private AppKit.NSImage invertedImage;

        private AppKit.NSImage alternateImage;

        private AppKit.NSImage alternateInvertedImage;

        private bool alternateImageMode;

        /// <summary>
        /// Pending one-shot clearing of the highlight, started when the button is disabled.
        /// </summary>
        private Foundation.NSTimer dimTimer;

        #endregion

        #region 構築・破棄

        public ToolButton(IntPtr handle)
            : base(handle)
        {
            // A layer is required because all highlighting is done through Layer properties.
            this.WantsLayer = true;
            this.Bordered = false;
        }

        #endregion

        #region public メソッド

        public void Init(string path, string alternatePath, bool createInvertedImage)
        {
            // path names a png resource in the main bundle, given without its extension.
            normalImage = new NSImage(NSBundle.MainBundle.PathForResource(path, "png"));
            if (createInvertedImage)
            {
                invertedImage = ImageUtil.CreateInvertedImage(normalImage);
            }

            if (alternatePath != null)
            {
                alternateImage = new NSImage(NSBundle.MainBundle.PathForResource(alternatePath, "png"));
                alternateInvertedImage = ImageUtil.CreateInvertedImage(alternateImage);
            }
        }

        public override void UpdateTrackingAreas()
        {
            // Adds the area only while at most one tracking area exists, so repeated calls do not
            // stack areas; InVisibleRect lets it follow the visible rect without being rebuilt on
            // resize.
            if (this.TrackingAreas().Length <= 1)
            {
                var area = new NSTrackingArea(
                    this.Bounds,
                    NSTrackingAreaOptions.ActiveAlways |
                    NSTrackingAreaOptions.InVisibleRect |
                    NSTrackingAreaOptions.MouseEnteredAndExited,
                    this,
                    null);
                this.AddTrackingArea(area);
            }

            base.UpdateTrackingAreas();
        }

        #endregion

        #region プロパティ オーバーライド

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                // Disabling while highlighted defers clearing to dimTimer_Tick after 0.01 s,
                // because MouseExited ignores a disabled button and would leave the highlight on.
                if (!value && (this.Layer.BorderWidth != 0))
                {
                    TimerUtil.Start(ref dimTimer, false, 0.01, dimTimer_Tick);
                }
                else if (value && mouseEntered)
                {
                    // Re-enabling with the pointer inside restores the hover look and cancels a
                    // pending dim, so the timer cannot clear it afterwards.
                    this.Layer.BackgroundColor = hoverColor;
                    this.Layer.BorderWidth = 1;
                    if (TimerUtil.IsValid(dimTimer))
                    {
                        TimerUtil.Stop(ref dimTimer);
                    }
                }

                base.Enabled = value;
            }
        }

        #endregion

        #region その他の public メソッド オーバーライド

        public override void UpdateLayer()
        {
            base.UpdateLayer();

            // Dark mode uses inverted images where available and its own hover and press colors;
            // the border color is reapplied in either mode.
            if (OSUtil.IsDarkMode())
            {
                this.Image = !alternateImageMode
                    ? (invertedImage ?? normalImage)
                    : alternateInvertedImage;
                hoverColor = new CGColor(0.5f, 0.5f, 0.5f);
                mouseDownColor = new CGColor(0.3f, 0.3f, 0.75f);
            }
            else
            {
                this.Image = !alternateImageMode
                    ? normalImage
                    : alternateImage;
                hoverColor = new CGColor(0.75f, 0.75f, 0.75f);
                mouseDownColor = new CGColor(0.5f, 0.5f, 0.9f);
            }

            this.Layer.BorderColor = borderBlue
                ? NSColor.Blue.CGColor
                : NSColor.Label.CGColor;
        }

        #endregion

        #region public メソッド

        public void ShowAlternateImage(bool alternate)
        {
            alternateImageMode = alternate;
            // Only marks the view for display; the image itself is chosen in UpdateLayer.
            this.SetNeedsDisplay();
        }

        #endregion

        #region イベント ハンドラ

        private void dimTimer_Tick(NSTimer timer)
        {
            // Stops the timer first so the clearing happens once.
            TimerUtil.Stop(ref dimTimer);
            this.Layer.BackgroundColor = null;
            this.Layer.BorderWidth = 0;
        }

        #endregion

        #region public メソッド

        public void SetBorderBlue(bool isBlue)
        {
            this.borderBlue = isBlue;
            // A blue border always shows; otherwise the border stays only while the pointer is
            // over the button.
            if (borderBlue)
            {
                this.Layer.BorderColor = NSColor.Blue.CGColor;
                this.Layer.BorderWidth = 1;
            }
            else
            {
                this.Layer.BorderColor = NSColor.Label.CGColor;
                this.Layer.BorderWidth = mouseEntered ? 1 : 0;
            }
        }

        #endregion

        #region その他の public メソッド オーバーライド

        public override void MouseEntered(NSEvent theEvent)
        {
            mouseEntered = true;
            // The flag is recorded before the check so the Enabled setter can restore the hover
            // look later.
            if (!this.Enabled)
            {
                return;
            }

            this.Layer.BackgroundColor = hoverColor;
            this.Layer.BorderWidth = 1;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            mouseEntered = false;
            if (!this.Enabled)
            {
                return;
            }

            this.Layer.BackgroundColor = null;
            this.Layer.BorderWidth = borderBlue ? 1 : 0;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (!this.Enabled)
            {
                return;
            }

            this.Layer.BackgroundColor = mouseDownColor;

            // NSButton's MouseDown tracks the press until release, so the lines after it run on
            // mouse-up and restore hover or clear the look, depending on where the pointer is.
            base.MouseDown(theEvent);

            if (mouseEntered)
            {
                this.Layer.BackgroundColor = hoverColor;
                this.Layer.BorderWidth = 1;
            }
            else
            {
                this.Layer.BackgroundColor = null;
                this.Layer.BorderWidth = 0;
            }
        }

        #endregion
    }
}
