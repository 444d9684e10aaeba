/*
 * Renders a shogi position into this view's layer and turns mouse and modifier-key input into
 * moves, edits and promotion choices. It also animates moves during match and replay. Drawing uses
 * offscreen images kept in step: baseImage holds board, komadai and grid, currentImage adds the
 * pieces, and movingBackImage is currentImage with a carried piece's source cleared. DrawLayer
 * either copies currentImage whole or, while moveKomaInfo.RedrawInvalidRect is set, paints
 * movingBackImage plus the carried piece inside a small invalid rectangle. Geometry for each scale
 * is built once in Init into BoardScaleInfo objects held by the controller. The mouse handlers,
 * FlagsChanged and the animation timer all share moveKomaInfo.
 */
using System;
using System.Collections.Generic;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
    /// <summary>
    /// Registered with the Objective-C runtime as BoardView, so the Cocoa runtime can create the
    /// view from the interface file through the handle constructor.
    /// </summary>
    [Register ("BoardView")]
    public class BoardView : NSView
    {
        /// <summary>
        /// Supplies the position, the move list, the preferences and the table of BoardScaleInfo
        /// objects. It is set only by Init, so any member that uses it needs Init to have run
        /// first.
        /// </summary>
        private MainViewController mainViewController;
        /// <summary>
        /// Read through to the controller on every access, so each handler sees the mode that is
        /// current at that moment.
        /// </summary>
        public BoardMode boardMode
        {
            get {
                return mainViewController.BoardMode;
            }
        }

        bool isJapanese;
        /// <summary>
        /// Board textures, one for each ViewPref.BoardNum value from 0 to 3. MakeBaseImage samples
        /// the chosen texture from its origin at scale-0 sizes and stretches that part into the
        /// current rectangles.
        /// </summary>
        NSImage[] boardImages = new NSImage[4];
        /// <summary>
        /// Grid overlays. Index 1 is the 150 percent drawing, and index 0 is stretched for every
        /// other scale. rotatedMasuImages holds the same pair for the turned-around board.
        /// </summary>
        NSImage[] masuImages = new NSImage [2];
        NSImage[] rotatedMasuImages = new NSImage [2];
        /// <summary>
        /// highlightImage marks the destination of the last move, and its size is taken as the
        /// scale-0 koma size. baseImage is the background without pieces and currentImage is the
        /// full position; both are the size of Bounds.
        /// </summary>
        NSImage highlightImage, baseImage, currentImage;
		/// <summary>
		/// Images for a carried piece: the piece itself, its count when several are carried in edit
		/// mode, and the position with the carried piece's source cleared.
		/// </summary>
		NSImage movingKomaImage, movingKomaCountImage, movingBackImage;
        /// <summary>
        /// Order of the fourteen hand-piece kinds; GetMochigomaRect turns a kind's index into a
        /// komadai row. Indexes 0-6 fill one komadai and 7-13 fill the other in reverse order. As a
        /// result a kind and its S_ counterpart get the same row number: FU and S_FU are both dan
        /// 1, HISHA and S_HISHA both dan 7.
        /// </summary>
        byte[] mochigomaKindArray = new byte[] { Koma.FU, Koma.KYO, Koma.KEI, Koma.GIN, Koma.KIN, Koma.KAKU, Koma.HISHA,
            Koma.S_HISHA, Koma.S_KAKU, Koma.S_KIN, Koma.S_GIN, Koma.S_KEI, Koma.S_KYO, Koma.S_FU };
        /// <summary>
        /// Shared state of the piece being carried or animated: source, rectangles, count, modifier
        /// flags and redraw flags. The mouse handlers, FlagsChanged and the timer write it, and
        /// DrawLayer reads it.
        /// </summary>
        MoveKomaInfo moveKomaInfo;
        /// <summary>
        /// Geometry and images of the active scale. Every rectangle and image lookup reads it, so
        /// SetCurrentBoardScaleInfo must have set it before the first draw.
        /// </summary>
        BoardScaleInfo currBoardScaleInfo;
        /// <summary>
        /// When true the board is drawn turned around: suji and dan are mirrored, the two komadai
        /// and the two king stands swap owners, and piece images swap sides.
        /// </summary>
        bool isBoardViewRotated;

        /// <summary>
        /// Holds the step counter and endpoints of the current animation; animationTimer_Tick
        /// advances it and the replay code resets it.
        /// </summary>
        AnimationInfo animationInfo;
        NSTimer animationTimer;
        NSMenu pieceMenu;

        /// <summary>
        /// Created by the runtime from the interface file. Images and geometry are loaded later in
        /// Init, once the controller is known.
        /// </summary>
        public BoardView (nint handle) : base (handle)
        {
            // Makes this a layer-backed view that redraws only when SetNeedsDisplay is called.
            // That is why each drawing change below ends with Layer.SetNeedsDisplay or
            // SetNeedsDisplayInRect.
            this.WantsLayer = true;
            this.LayerContentsRedrawPolicy = NSViewLayerContentsRedrawPolicy.OnSetNeedsDisplay;
            isJapanese = Properties.Resources.Language.Equals("Japanese");
            // Both info objects exist from construction, so the handlers can read them before any
            // move or animation starts.
            moveKomaInfo = new MoveKomaInfo();
            animationInfo = new AnimationInfo();
        }

        /// <summary>
        /// Supplies the backing layer: a pale yellow background with a one-point border.
        /// </summary>
        public override CALayer MakeBackingLayer()
        {
            var layer = new CALayer();
            layer.BackgroundColor = new CGColor(1.0f, 1.0f, 0.88f);
            layer.BorderWidth = 1;
            return layer;
        }

        /// <summary>
        /// Accepting first responder lets the view receive key events, including FlagsChanged and
        /// KeyDown.
        /// </summary>
        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        /// <summary>
        /// The order of these calls matters. GetResourcesFromBundle fills the scale table.
        /// MakeScaleInfo derives geometry from those images and the current Bounds, then asks the
        /// controller to pick the current scale. SetBoardParts and MakeBaseImage read
        /// currBoardScaleInfo. MakeSizedKomaImageIfNeeded then fills the missing scales for the
        /// chosen koma design.
        /// </summary>
        public void Init(MainViewController controller, NSMenu menu)
        {
            this.mainViewController = controller;
            this.pieceMenu = menu;
            GetResourcesFromBundle();
            MakeScaleInfo();
            SetBoardParts();
            MakeBaseImage();
            MakeSizedKomaImageIfNeeded();
        }

        public bool IsKomaMovingWithMouse()
        {
            // True in click-to-carry mode (MovingNow, where the piece follows MouseMoved) and in
            // drag mode (DraggingNow).
            return moveKomaInfo.MovingNow || moveKomaInfo.DraggingNow;
        }

        /// <summary>
        /// Clears only the carry flags and repaints nothing. MovingKomaCount, MochigomaErased and
        /// RedrawInvalidRect keep their values.
        /// </summary>
        public void StopMovingKomaWithMouse()
        {
            moveKomaInfo.MovingNow = false;
            moveKomaInfo.DraggingNow = false;
            moveKomaInfo.IsPositionValid = false;
        }

        /// <summary>
        /// Keeps a single tracking area over the whole bounds by removing the first existing area
        /// before adding a new one. Its MouseMoved option is what delivers MouseMoved events for
        /// click-to-carry mode, and ActiveAlways keeps those events coming while the window is
        /// inactive.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            if (TrackingAreas().Length > 0)
            {
                RemoveTrackingArea(TrackingAreas()[0]);
            }
            var tArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved |
                NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect,
                this, null);
            AddTrackingArea(tArea);
            base.UpdateTrackingAreas();
        }

        /// <summary>
        /// Loads the bundle images. Each entry of the controller's scale array is replaced by a
        /// fresh BoardScaleInfo. Later methods read these objects through new GetBoardScaleInfos
        /// calls, so those calls have to return this same array.
        /// </summary>
        void GetResourcesFromBundle()
        {
            BoardScaleInfo[] boardScaleInfoArray = mainViewController.GetBoardScaleInfos();
            for (int i = 0; i < boardScaleInfoArray.Length; i++)
            {
                boardScaleInfoArray[i] = new BoardScaleInfo();
            }

            NSBundle bundle = NSBundle.MainBundle;

            // Board textures are ban, ban1, ban2 and ban3. The first file of each set has no
            // number suffix, and the masu and koma sets below follow the same rule.
            for (int i = 0; i < 4; i++)
            {
                var num = i > 0 ? i.ToString() : "";
                boardImages[i] = new NSImage(bundle.PathForResource("images/ban" + num, "png"));
            }
            // isJapanese picks between the plain grid files and the ones with the E suffix.
            if (isJapanese)
            {
                masuImages[0] = new NSImage(bundle.PathForResource("images/masu", "png"));
                rotatedMasuImages[0] = new NSImage(bundle.PathForResource("images/rotatedMasu", "png"));
                masuImages[1] = new NSImage(bundle.PathForResource("images/masu150", "png"));
                rotatedMasuImages[1] = new NSImage(bundle.PathForResource("images/rotatedMasu150", "png"));
            }
            else
            {
                masuImages[0] = new NSImage(bundle.PathForResource("images/masuE", "png"));
                rotatedMasuImages[0] = new NSImage(bundle.PathForResource("images/rotatedMasuE", "png"));
                masuImages[1] = new NSImage(bundle.PathForResource("images/masu150E", "png"));
                rotatedMasuImages[1] = new NSImage(bundle.PathForResource("images/rotatedMasu150E", "png"));
            }
            highlightImage = new NSImage(bundle.PathForResource("images/highlightRed", "png"));

            // Loads five koma designs, numbered by i. Designs 0-3 are stored only in scale 0 and
            // design 4 only in scale 4. MakeSizedKomaImageIfNeeded later resizes whichever scale
            // holds a design into the other scales.
            for (int i = 0; i < 5; i++)
            {
                var num = i > 0 ? i.ToString() : "";
                int num2 = i < 4 ? 0 : 4;

                // Slot = design * 32 + koma - 16, so each design owns a block of 32 slots in
                // KomaImages.
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.FU - 16] = new NSImage(bundle.PathForResource("images/senteFu" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.KYO - 16] = new NSImage(bundle.PathForResource("images/senteKyo" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.KEI - 16] = new NSImage(bundle.PathForResource("images/senteKei" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.GIN - 16] = new NSImage(bundle.PathForResource("images/senteGin" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.KIN - 16] = new NSImage(bundle.PathForResource("images/senteKin" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.KAKU - 16] = new NSImage(bundle.PathForResource("images/senteKaku" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.HISHA - 16] = new NSImage(bundle.PathForResource("images/senteHisha" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.OU - 16] = new NSImage(bundle.PathForResource("images/senteGyoku" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.TO - 16] = new NSImage(bundle.PathForResource("images/senteTo" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.NARI_KYO - 16] = new NSImage(bundle.PathForResource("images/senteNKyo" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.NARI_KEI - 16] = new NSImage(bundle.PathForResource("images/senteNKei" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.NARI_GIN - 16] = new NSImage(bundle.PathForResource("images/senteNGin" + num, "png"));
                // The slot at KIN + 8 (and S_KIN + 8 for gote) holds a second king picture for
                // each side. GetKomaImage uses it for the opposite king when the board is rotated.
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.KIN + 8 - 16] = new NSImage(bundle.PathForResource("images/senteOu" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.UMA - 16] = new NSImage(bundle.PathForResource("images/senteUma" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.RYU - 16] = new NSImage(bundle.PathForResource("images/senteRyu" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_FU - 16] = new NSImage(bundle.PathForResource("images/goteFu" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_KYO - 16] = new NSImage(bundle.PathForResource("images/goteKyo" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_KEI - 16] = new NSImage(bundle.PathForResource("images/goteKei" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_GIN - 16] = new NSImage(bundle.PathForResource("images/goteGin" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_KIN - 16] = new NSImage(bundle.PathForResource("images/goteKin" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_KAKU - 16] = new NSImage(bundle.PathForResource("images/goteKaku" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_HISHA - 16] = new NSImage(bundle.PathForResource("images/goteHisha" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_OU - 16] = new NSImage(bundle.PathForResource("images/goteOu" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_TO - 16] = new NSImage(bundle.PathForResource("images/goteTo" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_NARI_KYO - 16] = new NSImage(bundle.PathForResource("images/goteNKyo" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_NARI_KEI - 16] = new NSImage(bundle.PathForResource("images/goteNKei" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_NARI_GIN - 16] = new NSImage(bundle.PathForResource("images/goteNGin" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_KIN + 8 - 16] = new NSImage(bundle.PathForResource("images/goteGyoku" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_UMA - 16] = new NSImage(bundle.PathForResource("images/goteUma" + num, "png"));
                boardScaleInfoArray[num2].KomaImages[i * 32 + Koma.S_RYU - 16] = new NSImage(bundle.PathForResource("images/goteRyu" + num, "png"));
            }
        }

        /// <summary>
        /// Computes the layout of every scale. Scale 0 copies the sizes and label frames the view
        /// and labels have now. Scale 1 (150 percent) uses its own grid image and fixed margins of
        /// 17 and 16. Scales 2-4 multiply scale 0 by percent / 100. Komadai, board, king stands and
        /// labels are then placed from these sizes, and finally the controller is asked to choose
        /// the current scale.
        /// </summary>
        void MakeScaleInfo()
        {
            BoardScaleInfo[] boardScaleInfoArray = mainViewController.GetBoardScaleInfos();
            NSTextField modeLabel = mainViewController.GetModeLabel();
            NSTextField tebanLabel = mainViewController.GetTebanLabel();

            int percent = 0;
            int komadaiGap = 0;
            int kingLabelAdjustX = 0;
            float modeLabelPointSize = 0;

            for (int i = 0; i < boardScaleInfoArray.Length; i++)
            {
                // Scale index to percent: 0 is 100, 1 is 150, 2 is 200, 3 is 300 and 4 is 400. The
                // variables live outside the loop, so an index past 4 would reuse the values of
                // the previous pass.
                switch (i)
                {
                    case 0:
                        percent = 100;
                        boardScaleInfoArray[i].KingLabelFontSize = 11;
                        break;
                    case 1:
                        percent = 150;
                        modeLabelPointSize = 26;
                        kingLabelAdjustX = isJapanese ? -9 : -8;
                        boardScaleInfoArray[i].KingLabelFontSize = isJapanese ? 18 : 16;
                        break;
                    case 2:
                        percent = 200;
                        modeLabelPointSize = 36;
                        kingLabelAdjustX = isJapanese ? -11 : -10;
                        boardScaleInfoArray[i].KingLabelFontSize = isJapanese ? 24 : 22;
                        break;
                    case 3:
                        percent = 300;
                        modeLabelPointSize = 56;
                        kingLabelAdjustX = isJapanese ? -13 : -13;
                        boardScaleInfoArray[i].KingLabelFontSize = isJapanese ? 36 : 33;
                        break;
                    case 4:
                        percent = 400;
                        modeLabelPointSize = 76;
                        kingLabelAdjustX = isJapanese ? -16 : -17;
                        boardScaleInfoArray[i].KingLabelFontSize = isJapanese ? 48 : 44;
                        break;
                }
                boardScaleInfoArray[i].Percent = percent;
                boardScaleInfoArray[i].MochigomaNumWidth = Const.MochigomaCountWidth * percent / 100;
                komadaiGap = Const.BoardKomadaiGap * percent / 100;
                // At 150 percent the count width and komadai gap are scaled by 150 / 100 in
                // integer arithmetic, and the hand-piece font becomes 18 * 150 / 100 = 27 points.
                boardScaleInfoArray[i].MochigomaFontSize = 18 * percent / 100;

                // Scale 0 takes the window minimum, margins, grid size, koma size (from
                // highlightImage), bounds and label frames as they are measured now. Init
                // therefore has to run while the view still has its scale-0 size.
                if (i == 0)
                {
                    boardScaleInfoArray[i].WindowMinSize = Window.MinSize;
                    boardScaleInfoArray[i].BoardMarginV = Const.BoardMarginV;
                    boardScaleInfoArray[i].BoardMarginH = Const.BoardMarginH;
                    boardScaleInfoArray[i].BoardImageSize = masuImages[0].Size;
                    boardScaleInfoArray[i].KomaSize = highlightImage.Size;
                    boardScaleInfoArray[i].BoardViewSize = Bounds.Size;
                    boardScaleInfoArray[i].ModeLabelBounds = modeLabel.Frame;
                    boardScaleInfoArray[i].TebanLabelBounds = tebanLabel.Frame;
                    boardScaleInfoArray[i].ModeLabelFont = modeLabel.Font;
                    boardScaleInfoArray[i].SplitterDefaultDistance = mainViewController.GetOrgGraphSplitUpperHeight();
                }
                else
                {
                    if (i == 1)
                    {
                        boardScaleInfoArray[i].BoardMarginV = 17;
                        boardScaleInfoArray[i].BoardMarginH = 16;
                        boardScaleInfoArray[i].BoardImageSize = masuImages[1].Size;
                        // At 150 percent the koma size starts from the base width less one. A 40
                        // by 44 base gives 58.5 by 66.
                        CGSize komaSize = new CGSize((boardScaleInfoArray[0].KomaSize.Width - 1) * percent / 100,
                            boardScaleInfoArray[0].KomaSize.Height * percent / 100);
                        boardScaleInfoArray[i].KomaSize = komaSize;
                        // View width is the grid width plus twice the sum of koma width, count
                        // width, komadai gap and edge gap. That is one komadai with its count
                        // column on each side of the grid.
                        var width = (int)boardScaleInfoArray[i].BoardImageSize.Width + 2 * ((int)komaSize.Width + boardScaleInfoArray[i].MochigomaNumWidth + komadaiGap + Const.EdgeGap);
                        var height = (int)boardScaleInfoArray[i].BoardImageSize.Height + 2 * Const.EdgeGap;
                        boardScaleInfoArray[i].BoardViewSize= new CGSize(width, height);
                    }
                    else
                    {
                        // percent / 100 is integer division, giving exact factors of 2, 3 and 4
                        // here. 150 would truncate to 1, which is why scale 1 has its own branch
                        // above.
                        boardScaleInfoArray[i].BoardMarginV = Const.BoardMarginV * percent / 100;
                        boardScaleInfoArray[i].BoardMarginH = Const.BoardMarginH * percent / 100;
                        boardScaleInfoArray[i].BoardImageSize = new CGSize(boardScaleInfoArray[0].BoardImageSize.Width * (percent / 100),
                            boardScaleInfoArray[0].BoardImageSize.Height * (percent / 100));
                        boardScaleInfoArray[i].KomaSize = new CGSize(boardScaleInfoArray[0].KomaSize.Width * (percent / 100),
                            boardScaleInfoArray[0].KomaSize.Height * (percent / 100));
                        // The view size scales the area inside the edge gaps and adds the gaps
                        // back. For example, a 700-wide Bounds with an edge gap of 10 at factor 3
                        // gives (700 - 20) * 3 + 20 = 2060.
                        int marginWidth = (int)Bounds.Width - 2 * Const.EdgeGap;
                        int marginHeight = (int)Bounds.Height - 2 * Const.EdgeGap;
                        var width = marginWidth * (percent / 100) + 2 * Const.EdgeGap;
                        var height = marginHeight * (percent / 100) + 2 * Const.EdgeGap;
                        boardScaleInfoArray[i].BoardViewSize = new CGSize(width, height);
                    }
                    // The window minimum grows by exactly as much as this scale's view is larger
                    // than the current Bounds.
                    boardScaleInfoArray[i].WindowMinSize = new CGSize(Window.MinSize.Width + (boardScaleInfoArray[i].BoardViewSize.Width - Bounds.Width),
                        Window.MinSize.Height + (boardScaleInfoArray[i].BoardViewSize.Height - Bounds.Height));

                    var defaultDistance = boardScaleInfoArray[0].SplitterDefaultDistance - 80;  // height of mode label area + GoteMochigoma
                    // Worked case for i = 3: the scale-0 distance minus 80, minus a further 80 *
                    // 2, plus the growth in view height, i.e. base - 240 + (h3 - h0).
                    boardScaleInfoArray[i].SplitterDefaultDistance = defaultDistance + (int)boardScaleInfoArray[i].BoardViewSize.Height -
                        (int)boardScaleInfoArray[0].BoardViewSize.Height - 80 * (i - 1);    // 80 because goteMochigomaView height in Normal mode is increased by 80
                }
                CGSize cgs = boardScaleInfoArray[i].KomaSize;
                // A komadai is one koma wide plus the count column, and seven koma tall plus the
                // vertical margin, giving one row per hand-piece kind.
                CGSize komadaiSize = new CGSize(cgs.Width + boardScaleInfoArray[i].MochigomaNumWidth, cgs.Height * 7 + boardScaleInfoArray[i].BoardMarginV);
                // The gote komadai sits at the left edge, with its maximum y equal to the board's
                // maximum y (EdgeGap + board height). The board follows after komadaiGap, and then
                // the sente komadai, which starts at y = EdgeGap.
                boardScaleInfoArray[i].GoteKomadaiRect = new CGRect(Const.EdgeGap, Const.EdgeGap +
                    boardScaleInfoArray[i].BoardImageSize.Height - komadaiSize.Height, komadaiSize.Width, komadaiSize.Height);
                boardScaleInfoArray[i].BoardRect = new CGRect(boardScaleInfoArray[i].GoteKomadaiRect.Right +
                    komadaiGap, Const.EdgeGap, boardScaleInfoArray[i].BoardImageSize.Width, boardScaleInfoArray[i].BoardImageSize.Height);
                boardScaleInfoArray[i].SenteKomadaiRect = new CGRect(boardScaleInfoArray[i].BoardRect.Right +
                    komadaiGap, Const.EdgeGap, komadaiSize.Width, komadaiSize.Height);

                // Both king stands are one koma in size and share the gote komadai's left edge.
                // They are stacked below its minimum y, each one koma height plus one point lower,
                // with the gote stand first.
                boardScaleInfoArray[i].GoteKingKomadaiRect = new CGRect(boardScaleInfoArray[i].GoteKomadaiRect.Left,
                    boardScaleInfoArray[i].GoteKomadaiRect.Top - (cgs.Height + 1), cgs.Width, cgs.Height);
                boardScaleInfoArray[i].SenteKingKomadaiRect = new CGRect(boardScaleInfoArray[i].GoteKomadaiRect.Left,
                    boardScaleInfoArray[i].GoteKingKomadaiRect.Top - (cgs.Height + 1), cgs.Width, cgs.Height);

                // Scales above 0 derive the mode label font at the point size set in the switch.
                // The mode label is placed right of the board near the view's maximum y, and the
                // teban label one koma height below it.
                if (i > 0)
                {
                    boardScaleInfoArray[i].ModeLabelFont = NSFont.FromFontName(modeLabel.Font.FontName, modeLabelPointSize);
                    boardScaleInfoArray[i].ModeLabelBounds = new CGRect(boardScaleInfoArray[i].BoardRect.Right + 1, boardScaleInfoArray[i].BoardViewSize.Height -
                        (boardScaleInfoArray[i].BoardMarginV + cgs.Height), boardScaleInfoArray[i].BoardViewSize.Width -
                        (boardScaleInfoArray[i].BoardRect.Right + 2), cgs.Height);
                    // kingLabelAdjustX is negative, so subtracting it moves the teban label to the
                    // right of the sente komadai's left edge. At 150 percent in Japanese it starts
                    // 9 points in.
                    boardScaleInfoArray[i].TebanLabelBounds = new CGRect(boardScaleInfoArray[i].SenteKomadaiRect.Left - kingLabelAdjustX,
                        boardScaleInfoArray[i].ModeLabelBounds.Top - cgs.Height, boardScaleInfoArray[i].BoardViewSize.Width -
                        (boardScaleInfoArray[i].BoardRect.Right + kingLabelAdjustX), cgs.Height);
                }
            }
            // Replaces scale 0's image at index 136 with the scale-4 image at the same index,
            // resized to scale 0's koma size.
            int normalSenteFu = 136;
            boardScaleInfoArray[0].KomaImages[normalSenteFu] = ImageUtil.MakeSizedImage(boardScaleInfoArray[4].KomaImages[normalSenteFu], boardScaleInfoArray[0].KomaSize);
            mainViewController.SetCurrentBoardScaleInfo();
        }

        /// <summary>
        /// Applies the current scale. It moves and resizes both labels, allocates new currentImage
        /// and movingBackImage at the current Bounds size, and allocates a count image at koma
        /// size. The new images stay blank until MakeBaseImage and DrawCurrentImage run.
        /// </summary>
        public void SetBoardParts()
        {
            NSTextField modeLabel = mainViewController.GetModeLabel();
            NSTextField tebanLabel = mainViewController.GetTebanLabel();
            modeLabel.Frame = currBoardScaleInfo.ModeLabelBounds;
            modeLabel.Font = currBoardScaleInfo.ModeLabelFont;
            tebanLabel.Frame = currBoardScaleInfo.TebanLabelBounds;
            tebanLabel.Font = currBoardScaleInfo.ModeLabelFont;
            currentImage = new NSImage(Bounds.Size);
		    movingBackImage = new NSImage(Bounds.Size);
            movingKomaCountImage = new NSImage(currBoardScaleInfo.KomaSize);
        }

        /// <summary>
        /// Only stores the reference. Nothing is laid out or redrawn until SetBoardParts and the
        /// image builders run again.
        /// </summary>
        public void SetCurrentBoardScaleInfo(BoardScaleInfo info)
        {
            this.currBoardScaleInfo = info;
        }

        public NSImage[] GetBoardImages()
        {
            return boardImages;
        }

        /// <summary>
        /// Fills the other scales for the koma design chosen in ViewPref. It does so only when
        /// scale 1 lacks that design's FU image, so once a design has been resized, later calls do
        /// nothing.
        /// </summary>
        public void MakeSizedKomaImageIfNeeded()
        {
            BoardScaleInfo[] boardScaleInfoArray = mainViewController.GetBoardScaleInfos();
            ViewPref viewPref = mainViewController.GetViewPref();
            // Slot of sente FU for the chosen design. The copy loop walks every slot from here up
            // to the design's S_RYU slot.
            int normalSenteFu = (int)viewPref.KomaType * 32 + Koma.FU - 16;
            bool needsToMake = (boardScaleInfoArray[1].KomaImages[normalSenteFu] == null);
            if (needsToMake)
            {
                int fromScale = 0;
                int fromScaleIndex = 1;
                int toScaleIndex = 4;
                // Ichimoji2 is read from scale 4 and copied to scales 0-3. Every other design is
                // read from scale 0 and copied to scales 1-4.
                if (viewPref.KomaType == KomaType.Ichimoji2)
                {
                    fromScale = 4;
                    fromScaleIndex = 0;
                    toScaleIndex = 3;
                }
                int normalGoteRyu = (int)viewPref.KomaType * 32 + Koma.S_RYU - 16;
                for (int j = fromScaleIndex; j <= toScaleIndex; j++)
                {
                    for (int i = normalSenteFu; i <= normalGoteRyu; i++)
                    {
                        // Slots with no source image are skipped and stay empty.
                        if (boardScaleInfoArray[fromScale].KomaImages[i] != null)
                        {
                            boardScaleInfoArray[j].KomaImages[i] = ImageUtil.MakeSizedImage(boardScaleInfoArray[fromScale].KomaImages[i], boardScaleInfoArray[j].KomaSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds baseImage for the current scale, board texture, rotation and mode. The texture
        /// is sampled from its origin at scale-0 sizes and stretched into each rectangle, so every
        /// scale shows the same part of it.
        /// </summary>
        public void MakeBaseImage()
        {
            BoardScaleInfo[] boardScaleInfoArray = mainViewController.GetBoardScaleInfos();
            ViewPref viewPref = mainViewController.GetViewPref();
            baseImage = new NSImage(Bounds.Size);
            CGRect fromRectKomadai = new CGRect(CGPoint.Empty, boardScaleInfoArray[0].GoteKomadaiRect.Size);
            CGRect fromRectBoard = new CGRect(CGPoint.Empty, boardScaleInfoArray[0].BoardImageSize);

            baseImage.LockFocus();
            boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.GoteKomadaiRect, fromRectKomadai, NSCompositingOperation.SourceOver, 1.0f);
            boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.SenteKomadaiRect, fromRectKomadai, NSCompositingOperation.SourceOver, 1.0f);
            boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.BoardRect, fromRectBoard, NSCompositingOperation.SourceOver, 1.0f);
            // Grid overlay choice: the 150 percent image at scale 1, otherwise the base image
            // stretched into BoardRect. The rotated variant replaces it when the board is turned
            // around.
            int index = (mainViewController.boardScaleNum == 1) ? 1 : 0;
            CGRect fromRectMasu = new CGRect(CGPoint.Empty, boardScaleInfoArray[index].BoardImageSize);
            NSImage masuImage = isBoardViewRotated ? rotatedMasuImages[index] : masuImages[index];
            masuImage.Draw(currBoardScaleInfo.BoardRect, fromRectMasu, NSCompositingOperation.SourceOver, 1.0f);

            // Edit mode adds the two king stands and their captions to the background. A switch
            // into or out of edit mode therefore needs a new baseImage.
            if (boardMode == BoardMode.Edit)
            {
                CGRect fromRectSmallKyokumen = new CGRect(CGPoint.Empty, boardScaleInfoArray[0].KomaSize);
                boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.SenteKingKomadaiRect, fromRectSmallKyokumen, NSCompositingOperation.SourceOver, 1.0f);
                boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.GoteKingKomadaiRect, fromRectSmallKyokumen, NSCompositingOperation.SourceOver, 1.0f);
                DrawKingName(true);
                DrawKingName(false);
            }
            baseImage.UnlockFocus();
        }

        /// <summary>
        /// Flipping changes the grid image and every mapping for squares, komadai and king stands,
        /// so both images are rebuilt. DrawCurrentImage then requests a full layer redraw.
        /// </summary>
        public void RotateBoardView()
        {
            this.isBoardViewRotated = !this.isBoardViewRotated;
			MakeBaseImage();
            DrawCurrentImage();
        }

        public bool IsBoardViewRotated()
        {
            return isBoardViewRotated;
        }

        public NSImage GetCurrentImage()
        {
            return currentImage;
        }

        public CGColor GetBackgroundColor()
        {
            return Layer.BackgroundColor;
        }

        public void RedrawCurrentImage()
        {
            MakeBaseImage();
            DrawCurrentImage();
        }

        // Draw currentImage from current Kyokumen and Te
        public void DrawCurrentImage()
        {
            // Uses the controller's current position and current move, and always requests a full
            // layer redraw.
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            Te te = mainViewController.GetCurrentTe();
            DrawCurrentImage(kyokumen, te, true);
        }

        /// <summary>
        /// Rebuilds currentImage for the previous position without requesting a redraw. It returns
        /// the highlight rectangle it drew, which backward replay uses.
        /// </summary>
        CGRect MakeCurrentImageForReverse()
        {
            Kyokumen kyokumen = mainViewController.GetPrevKyokumen();
            Te te = mainViewController.GetPrevTe();
            return DrawCurrentImage(kyokumen, te, false);
        }

        // Draw currentImage from specified Kyokumen and Te
        public CGRect DrawCurrentImage(Kyokumen kyokumen, Te te, bool redraw)
        {
            // Full rebuild, drawn in this order: a copy of baseImage over the whole bounds, the
            // highlight, the pieces on the board, the hand pieces and, in edit mode, any king not
            // on the board. Returns the highlighted square, or Empty when no highlight was drawn.
            currentImage.LockFocus();
            // The Copy operation replaces every pixel, so nothing from the previous position
            // survives.
            baseImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1.0f);
            ViewPref viewPref = mainViewController.GetViewPref();
            CGRect lastMoveRect = CGRect.Empty;

            // highlight last move masu
			if (viewPref.HighlightLastMove && te != null && !te.IsNullMove)
            {
                // Only the destination square is highlighted. A null te or a null move leaves no
                // highlight.
                lastMoveRect = GetMasuRect(te.ToSuji, te.ToDan);
                highlightImage.Draw(lastMoveRect);
            }
            // draw koma on board
            for (byte suji = 1; suji <= 9; suji++)
            {
                for (byte dan = 1; dan <= 9; dan++)
                {
                    byte koma = kyokumen.GetKoma(suji, dan);
                    if (koma == Koma.EMPTY)
                    {
                        continue;
                    }
                    CGRect komaRect = GetMasuRect(suji, dan);
                    NSImage komaImage = GetKomaImage(koma);
                    komaImage.Draw(komaRect);
                }
            }
            // draw koma on stand
            foreach (byte koma in mochigomaKindArray)
            {
                int komaCount = kyokumen.CountMochigoma(koma);
                if (komaCount == 0)
                {
                    continue;
                }
                // While several pieces of this kind are carried in edit mode, their komadai row
                // stays empty. MouseUp and RightMouseUp reset the count to 0 before rebuilding, so
                // the row reappears.
                if (boardMode == BoardMode.Edit && koma == moveKomaInfo.MovingKoma && moveKomaInfo.MovingKomaCount >= 2)
                {
                    continue;
                }
                DrawMochigoma(koma, komaCount);
            }
            // A king that is not on the board is shown on its stand. When rotated the two stands
            // swap owners, matching GetKomaPosition and UpdateCurrentImage.
            if (boardMode == BoardMode.Edit) // Sente King & Gote King
            {
                CGRect kingSenteRect = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CGRect kingGoteRect = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;
                if (!kyokumen.KomaOnBoard(Koma.S_OU))
                {
                    NSImage komaImage = GetKomaImage(Koma.S_OU);
                    komaImage.Draw(kingGoteRect);
                }
                if (!kyokumen.KomaOnBoard(Koma.OU))
                {
                    NSImage komaImage = GetKomaImage(Koma.OU);
                    komaImage.Draw(kingSenteRect);
                }
            }
            currentImage.UnlockFocus();
            // Passing false for redraw lets callers add more work before they request the layer
            // paint themselves.
            if (redraw)
            {
                Layer.SetNeedsDisplay();
            }
            return lastMoveRect;
        }

        // Draw updated masus on currentImage based on specified Te
        public void UpdateCurrentImage(Te te)
        {
            // Incremental counterpart of DrawCurrentImage for one move already applied to the
            // position. It repaints only the source, the destination, the earlier highlight and
            // the captured piece's komadai row.
            byte capturedKoma = te.CaptureToAddedKoma();    // convert i.e. S_KYO to KYO
            UpdateCurrentImage(te.From, te.To, te.Piece, capturedKoma);
        }

        /// <summary>
        /// from and to are packed as suji * 16 + dan. Suji 1-9 is a board square, 0 and 10 are the
        /// komadai, and 11 is the king stands (dan 1 sente, dan 2 gote). For example, 118 decodes
        /// to suji 7, dan 6, and 163 to suji 10, dan 3.
        /// </summary>
        void UpdateCurrentImage(int from, int to, byte koma, byte addedKoma)
        {
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            // Every draw below lands in currentImage between this LockFocus and the UnlockFocus at
            // the end. No layer redraw is requested here.
            currentImage.LockFocus();
            MakeGamePref makeGamePref = mainViewController.GetMakeGamePref();
            int tesu = mainViewController.GetTesu();
            // Erase highlightedImage of last last move
            if (boardMode == BoardMode.Match || (boardMode == BoardMode.MakeGame && !makeGamePref.MakeBranch))
            {
                // The move two plies back carried the highlight before this move. Its square is
                // repainted without the highlight unless this move lands on the same square; tesu
                // > 1 guarantees that index tesu - 2 exists.
                if (tesu > 1)
                {
                    Te lastLastMove = mainViewController.GetMoveList()[tesu - 2];
                    if (lastLastMove.To != to)
                    {
                        CGRect lastMoveRect = GetMasuRect(lastLastMove.ToSuji, lastLastMove.ToDan);
                        baseImage.Draw(lastMoveRect, lastMoveRect, NSCompositingOperation.SourceOver, 1.0f);
                        // The piece is read from the position as it stands after the move.
                        byte lastLastMoveKoma = kyokumen.GetKoma(lastLastMove.To);
                        NSImage komaImage = GetKomaImage(lastLastMoveKoma);
                        komaImage.Draw(lastMoveRect);
                    }
                }
            }

            int fromSuji = from / 16;
            int fromDan = from % 16;

            // Source handling. A board square goes back to bare background. A komadai row is
            // redrawn with its new count, unless an edit carry of several pieces of this kind
            // keeps it empty. A king stand is cleared for the king that left it.
            if (fromSuji >= 1 && fromSuji <= 9)
            {
                CGRect rectFrom = GetMasuRect(fromSuji, fromDan);
                baseImage.Draw(rectFrom, rectFrom, NSCompositingOperation.SourceOver, 1.0f);
            }
            else if (fromSuji == 0 || fromSuji == 10)
            {
                if (boardMode != BoardMode.Edit || koma != moveKomaInfo.MovingKoma || moveKomaInfo.MovingKomaCount < 2)
                {
                    var kif = kyokumen.CountMochigoma(koma);
                    DrawMochigoma(koma, kif);
                }
            }
            else if (fromSuji == 11)
            {
                CGRect rectSenteKing = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CGRect rectGoteKing = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;
                if (fromDan == 1)
                {
                    baseImage.Draw(rectSenteKing, rectSenteKing, NSCompositingOperation.SourceOver, 1.0f);
                }
                else if (fromDan == 2)
                {
                    baseImage.Draw(rectGoteKing, rectGoteKing, NSCompositingOperation.SourceOver, 1.0f);
                }
            }

            int toSuji = to / 16;
            int toDan = to % 16;
            if (toSuji >= 1 && toSuji <= 9)
            {
                // The destination is repainted from the updated position, so a promotion or
                // capture shows as it stands now. The highlight is drawn under the piece, and only
                // in Match and MakeGame.
                byte toKoma = kyokumen.GetKoma(toSuji, toDan);
                NSImage komaImage = GetKomaImage(toKoma);
                CGRect rectTo = GetMasuRect(toSuji, toDan);
                baseImage.Draw(rectTo, rectTo, NSCompositingOperation.SourceOver, 1.0f);

                ViewPref viewPref = mainViewController.GetViewPref();
                if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame)
                {
                    if (viewPref.HighlightLastMove)
                    {
                        highlightImage.Draw(rectTo);
                    }
                }
                komaImage.Draw(rectTo);
            }
            else if (toSuji == 0 || toSuji == 10)
            {
                // A piece moved onto a komadai in edit mode: kings draw nothing here, and any
                // other piece is shown as its unpromoted kind with the side flag chosen by toSuji.
                switch (koma)
                {
                    case Koma.OU:
                    case Koma.S_OU:
                        break;
                    default:
                        byte normalKoma = Koma.KomaKindNormal(koma);
                        normalKoma |= (toSuji == 0) ? Koma.GOTE_MOTI : Koma.SENTE_MOTI;  // 16 : 32
                        int mochigomaCount = kyokumen.CountMochigoma(normalKoma);
                        DrawMochigoma(normalKoma, mochigomaCount);
                        break;
                }
            }
            else if (toSuji == 11)
            {
                CGRect rectSenteKing = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CGRect rectGoteKing = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;
                if (toDan == 1)
                {
                    NSImage gyoku = GetKomaImage(Koma.OU);
                    gyoku.Draw(rectSenteKing);
                }
                else if (toDan == 2)
                {
                    NSImage gyoku = GetKomaImage(Koma.S_OU);
                    gyoku.Draw(rectGoteKing);
                }
            }
            // addedKoma is the captured piece converted to a hand piece. Its row is redrawn with
            // the new count.
            if (addedKoma != Koma.EMPTY)
            {
                int mochigomaCount = kyokumen.CountMochigoma(addedKoma);
                DrawMochigoma(addedKoma, mochigomaCount);
            }
            currentImage.UnlockFocus();
        }

        /// <summary>
        /// Looks up a piece image in the current scale for the chosen design. Unrotated, the slot
        /// is design * 32 + koma - 16. Rotated, the sides' pictures are swapped: sente pieces read
        /// 16 slots higher, all others 16 lower, and the two kings use the KIN + 8 and S_KIN + 8
        /// slots.
        /// </summary>
        NSImage GetKomaImage(byte koma)
        {
            ViewPref viewPref = mainViewController.GetViewPref();
            if (!isBoardViewRotated)
            {
                return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + koma - 16];
            }
            else
            {
                if (koma == Koma.OU)
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + Koma.S_KIN + 8 - 16];
                }
                else if (koma == Koma.S_OU)
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + Koma.KIN + 8 - 16];
                }
                else if (Koma.IsSente(koma))
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + koma];
                }
                else
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + koma - 32];
                }
            }
        }

        /// <summary>
        /// Renders the carried count in blue, centred, in a new koma-sized image. DrawLayer places
        /// this image just right of the carried piece.
        /// </summary>
        void MakeMovingKomaCountImage()
        {
            movingKomaCountImage = new NSImage(currBoardScaleInfo.KomaSize);
            movingKomaCountImage.LockFocus();
			CGRect rect;
            NSAttributedString countString = StringUtil.MakeString(moveKomaInfo.MovingKomaCount.ToString(), "Arial", currBoardScaleInfo.MochigomaFontSize, NSColor.Blue, NSTextAlignment.Center, movingKomaCountImage.AlignmentRect, out rect);
            countString.DrawString(rect);
            movingKomaCountImage.UnlockFocus();
        }

        /// <summary>
        /// Snapshot for carrying: copies currentImage into movingBackImage and clears the source
        /// there. A komadai row is redrawn with one piece fewer, or empty when multiKoma is set;
        /// for example, 3 pieces are shown as 2. Returns the cleared rectangle, which callers store
        /// as MovingKomaPrevRect so the first invalid rectangle covers it.
        /// </summary>
        CGRect MakeMovingBackImage(int suji, int dan, byte koma, bool multiKoma)
        {
		    movingBackImage.LockFocus();
		    currentImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1.0f);

		    CGRect rectFrom = CGRect.Empty;
		    if (suji >= 1 && suji <= 9)
		    {
			    rectFrom = GetMasuRect(suji, dan);
			    baseImage.Draw(rectFrom, rectFrom, NSCompositingOperation.SourceOver, 1.0f);
		    }
		    else if (suji == 0 || suji == 10)
		    {
			    int kombaCount = mainViewController.GetKyokumen().CountMochigoma(koma);
			    rectFrom = DrawMochigoma(koma, multiKoma ? 0 : kombaCount - 1);
		    }
		    else if (suji == 11)
		    {
                // A king stand is mapped to its owner as in GetKomaPosition: dan 1 is the sente
                // king's stand rectangle unless the board is rotated.
                if (dan == 1 && !isBoardViewRotated || dan == 2 && isBoardViewRotated)
                {
                    rectFrom = currBoardScaleInfo.SenteKingKomadaiRect;
                }
                else if (dan == 2 && !isBoardViewRotated || dan == 1 && isBoardViewRotated)
                {
                    rectFrom = currBoardScaleInfo.GoteKingKomadaiRect;
                }
			    baseImage.Draw(rectFrom, rectFrom, NSCompositingOperation.SourceOver, 1.0f);
		    }
		    movingBackImage.UnlockFocus();
		    return rectFrom;
        }

        /// <summary>
        /// Backward-replay snapshot. It rebuilds currentImage for the previous position, copies it
        /// into movingBackImage, and clears the square given by suji and dan (or redraws a komadai
        /// row with the current count). The previous position's highlight is invalidated so it
        /// shows during the move.
        /// </summary>
        CGRect MakeMovingBackImageForReverse(int suji, int dan, byte koma)
        {
            CGRect lastMovedRect = MakeCurrentImageForReverse();
		    movingBackImage.LockFocus();
		    currentImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1.0f);
            CGRect rect = GetMasuRect(suji, dan);
		    if (suji >= 1 && suji <= 9)
		    {
			    baseImage.Draw(rect, rect, NSCompositingOperation.SourceOver, 1.0f);
		    }
		    else
		    {
                int count = mainViewController.GetKyokumen().CountMochigoma(koma);
			    rect = DrawMochigoma(koma, count);
		    }
		    movingBackImage.UnlockFocus();
            if (!lastMovedRect.IsEmpty)
            {
                Layer.SetNeedsDisplayInRect(lastMovedRect);
            }
            return rect;
        }

        /// <summary>
        /// Chooses the image for the variant OppositePromoteKoma returns under the current Shift
        /// and Control state. With redraw set, it repaints the carried piece in place through
        /// DrawLayer's partial path.
        /// </summary>
        void ChangeMovingKomaImageWithKey(bool redraw)
        {
            byte newKoma = Koma.OppositePromoteKoma(moveKomaInfo.MovingKoma, moveKomaInfo.IsShiftDown, moveKomaInfo.IsControlDown);
            movingKomaImage = GetKomaImage(newKoma);
            if (redraw)
            {
                moveKomaInfo.RedrawInvalidRect = true;
                Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
            }
        }

        /// <summary>
        /// Maps suji and dan to a square rectangle. Suji 0 and 10 map to komadai rows (dan 1-7),
        /// and any other value gives Empty. Unrotated, suji 1 dan 1 lies at x = BoardRect.Right -
        /// marginH - kw and y = BoardRect.Top + marginV + 8 * kh; rotated, the same square uses 9 *
        /// kw and 0 * kh.
        /// </summary>
        CGRect GetMasuRect(int suji, int dan)
        {
            CGRect rect = CGRect.Empty;
		    if (suji >= 1 && suji <= 9)
		    {
			    int sujiVariable = isBoardViewRotated ? 10 - suji : suji;
                int danVariable = isBoardViewRotated ? dan - 1 : 9 - dan;

                rect = new CGRect(currBoardScaleInfo.BoardRect.Right - currBoardScaleInfo.BoardMarginH - currBoardScaleInfo.KomaSize.Width *
                    sujiVariable, currBoardScaleInfo.BoardRect.Top + currBoardScaleInfo.BoardMarginV +
                    currBoardScaleInfo.KomaSize.Height * danVariable, currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
		    }
		    else if (!isBoardViewRotated && suji == 0 || isBoardViewRotated && suji == 10)
		    {
                // Sente komadai rows rise in y from its Top plus the margin, so row 1 is the
                // lowest.
                rect = new CGRect(currBoardScaleInfo.SenteKomadaiRect.Left, currBoardScaleInfo.SenteKomadaiRect.Top +
                    currBoardScaleInfo.BoardMarginV + currBoardScaleInfo.KomaSize.Height * (dan - 1),
                    currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
		    }
		    else if (!isBoardViewRotated && suji == 10 || isBoardViewRotated && suji == 0)
		    {
                // Gote komadai rows run the other way: row 7 sits at its Top and row 1 is six koma
                // higher.
                rect = new CGRect(currBoardScaleInfo.GoteKomadaiRect.Left, currBoardScaleInfo.GoteKomadaiRect.Top +
                    currBoardScaleInfo.KomaSize.Height * (7 - dan), currBoardScaleInfo.KomaSize.Width,
                    currBoardScaleInfo.KomaSize.Height);
		    }
		    return rect;
	    }

		/// <summary>
		/// Inverse of GetMasuRect, used for hit testing. Returns true with suji 1-9 for a board
		/// square, suji 0 or 10 with dan 1-7 for a komadai row, or, in edit mode only, suji 11 with
		/// dan 1 or 2 for a king stand. includeNumSpace false limits komadai hits to the koma
		/// column.
		/// </summary>
		bool GetKomaPosition(CGPoint mousePt, bool includeNumSpace, out int suji, out int dan)
        {
		    suji = 0;
		    dan = 0;
		    bool ret = false;

            // boardX and boardY are distances from the board's maximum-x and maximum-y grid edges.
            // With a koma width of 40, boardX 85 gives suji 85 / 40 + 1 = 3.
            var boardX = (int)currBoardScaleInfo.BoardRect.Right - (currBoardScaleInfo.BoardMarginH + 1) - (int)mousePt.X;
            var boardY = (int)currBoardScaleInfo.BoardRect.Bottom - currBoardScaleInfo.BoardMarginV - (int)mousePt.Y;
            if (boardX >= 0 && boardY >= 0)
            {
                suji = boardX / (int)currBoardScaleInfo.KomaSize.Width + 1;
                dan = boardY / (int)currBoardScaleInfo.KomaSize.Height + 1;
                if (suji >= 1 && suji <= 9 && dan >= 1 && dan <= 9)
                {
                    // Rotation mirrors both coordinates, so suji 3 dan 2 becomes suji 7 dan 8.
                    if (isBoardViewRotated)
                    {
                        suji = 10 - suji;
                        dan = 10 - dan;
                    }
                    ret = true;
                }
                else
                {
                    suji = 0;
                    dan = 0;
                }
            }
            if (!ret)
            {
                CGRect senteRect = currBoardScaleInfo.SenteKomadaiRect;
                CGRect goteRect = currBoardScaleInfo.GoteKomadaiRect;
                // Without the count column, each komadai hit area is one koma wide and seven koma
                // tall. The sente area starts after the margin at its low-y end, and the gote area
                // starts at its origin.
                if (!includeNumSpace)
                {
                    senteRect = new CGRect(currBoardScaleInfo.SenteKomadaiRect.Left, currBoardScaleInfo.SenteKomadaiRect.Top +
                        currBoardScaleInfo.BoardMarginV, currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height * 7);
                    goteRect = new CGRect(currBoardScaleInfo.GoteKomadaiRect.Location, new CGSize(
                        currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height * 7));
                }
		        if (senteRect.Contains(mousePt))
		        {
                    suji = isBoardViewRotated ? 10 : 0;
                    // Sente komadai rows count up from its Top plus the margin. Rows beyond 7 are
                    // refused.
                    dan = ((int)mousePt.Y - ((int)currBoardScaleInfo.SenteKomadaiRect.Top + currBoardScaleInfo.BoardMarginV)) / (int)currBoardScaleInfo.KomaSize.Height + 1;
                    if (dan <= 7)
                    {
                        ret = true;
                    }
		        }
		        else if (goteRect.Contains(mousePt))
		        {
                    suji = isBoardViewRotated ? 0 : 10;
                    // The gote komadai's maximum y equals the board's, so boardY also gives its
                    // row number counted from that edge.
                    dan = boardY / (int)currBoardScaleInfo.KomaSize.Height + 1;
                    if (dan <= 7)
                    {
                        ret = true;
                    }
                }
                else if (boardMode == BoardMode.Edit)
                {
                    // King stands are hit only in edit mode. Dan 1 means the sente king's stand,
                    // which is the gote-side rectangle when rotated.
                    if (currBoardScaleInfo.SenteKingKomadaiRect.Contains(mousePt) && !isBoardViewRotated ||
                        currBoardScaleInfo.GoteKingKomadaiRect.Contains(mousePt) && isBoardViewRotated)
                    {
                        suji = 11;
                        dan = 1;
                        ret = true;
                    }
                    else if (currBoardScaleInfo.GoteKingKomadaiRect.Contains(mousePt) && !isBoardViewRotated ||
                        currBoardScaleInfo.SenteKingKomadaiRect.Contains(mousePt) && isBoardViewRotated)
                    {
                        suji = 11;
                        dan = 2;
                        ret = true;
                    }
                }
            }
            return ret;
	    }

        /// <summary>
        /// Writes a side's king caption between its king stand and the board, centred in a strip
        /// one koma high; when rotated the captions swap stands. It is called only inside
        /// MakeBaseImage's focus on baseImage.
        /// </summary>
        void DrawKingName(bool isSente)
        {
            string label = isSente ? Properties.Resources.SenteKing : Properties.Resources.GoteKing;
            CGRect rect;
            if (isSente && !isBoardViewRotated || !isSente && isBoardViewRotated)
            {
                rect = new CGRect(new CGPoint(currBoardScaleInfo.SenteKingKomadaiRect.Right, currBoardScaleInfo.SenteKingKomadaiRect.Top),
                    new CGSize(currBoardScaleInfo.BoardRect.Left - currBoardScaleInfo.SenteKingKomadaiRect.Right, currBoardScaleInfo.KomaSize.Height));
            }
            else
            {
                rect = new CGRect(new CGPoint(currBoardScaleInfo.GoteKingKomadaiRect.Right, currBoardScaleInfo.GoteKingKomadaiRect.Top),
                    new CGSize(currBoardScaleInfo.BoardRect.Left - currBoardScaleInfo.GoteKingKomadaiRect.Right, currBoardScaleInfo.KomaSize.Height));
            }
            CGRect textRect;
            NSAttributedString kingLabel = StringUtil.MakeString(label, "Arial", currBoardScaleInfo.KingLabelFontSize, NSColor.Black, NSTextAlignment.Center, rect, out textRect);
            kingLabel.DrawString(textRect);          
        }

        /// <summary>
        /// Draws one komadai row, a piece plus its right-aligned count, into whichever image
        /// currently has focus, after restoring that row from baseImage. A komaCount of 0 leaves
        /// the row empty. The count column is narrowed by Percent / 50, plus 2 above 100 percent: 2
        /// at 100, 5 at 150, 10 at 400. Returns the repainted rectangle.
        /// </summary>
        CGRect DrawMochigoma(byte koma, int komaCount)
        {
            CGRect komaRect = GetMochigomaRect(koma);
            if (komaRect == CGRect.Empty)
            {
                return komaRect;
            }
            int adjust = currBoardScaleInfo.Percent / 50 + (currBoardScaleInfo.Percent > 100 ? 2 : 0);
            CGRect countRect = new CGRect(komaRect.Right, komaRect.Top, currBoardScaleInfo.MochigomaNumWidth - adjust, komaRect.Height);
            CGRect rect = CGRect.Union(komaRect, countRect);
            baseImage.Draw(rect, rect, NSCompositingOperation.SourceOver, 1.0f);

            if (komaCount > 0)
            {
                NSImage komaImage = GetKomaImage(koma);
                komaImage.Draw(komaRect);
                CGRect textRect;
                NSAttributedString countString = StringUtil.MakeString(komaCount.ToString(), "Arial", currBoardScaleInfo.MochigomaFontSize, NSColor.Black, NSTextAlignment.Right, countRect, out textRect);
                countString.DrawString(textRect);
            }
            return rect;
        }

        /// <summary>
        /// Clears a komadai row, including the full-width count column, directly in currentImage.
        /// Unlike DrawMochigoma, it locks focus itself.
        /// </summary>
        void EraseMochigoma(byte koma)
        {
            CGRect komaRect = GetMochigomaRect(koma);
            CGRect countRect = new CGRect(komaRect.Right, komaRect.Top, currBoardScaleInfo.MochigomaNumWidth, komaRect.Height);
            CGRect rect = CGRect.Union(komaRect, countRect);
            currentImage.LockFocus();
            baseImage.Draw(rect, rect, NSCompositingOperation.SourceOver, 1.0f);
            currentImage.UnlockFocus();
        }

        /// <summary>
        /// The kind's index in mochigomaKindArray picks the komadai and row. Unrotated, indexes 0-6
        /// use the sente komadai at row index; rotated, they use the gote komadai at row 6 - index.
        /// Indexes 7-13 go the opposite way. A koma not in the array ends the scan at index 14.
        /// </summary>
        CGRect GetMochigomaRect(byte koma)
        {
            int index = 0;
            foreach (byte kind in mochigomaKindArray)
            {
                if (kind == koma) break;
                index++;
            }
            CGRect komaRect = CGRect.Empty;
            if (index < 7 && !isBoardViewRotated || index >= 7 && isBoardViewRotated)
            {
                int komaIndex = index < 7 ? index : 13 - index;
                komaRect = new CGRect(currBoardScaleInfo.SenteKomadaiRect.Left, currBoardScaleInfo.SenteKomadaiRect.Top +
                    currBoardScaleInfo.BoardMarginV + currBoardScaleInfo.KomaSize.Height * komaIndex, currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }
            else if (index < 7 && isBoardViewRotated || index >= 7 && !isBoardViewRotated)
            {
                int komaIndex = index < 7 ? 6 - index : index - 7;
                komaRect = new CGRect(currBoardScaleInfo.GoteKomadaiRect.Left, currBoardScaleInfo.GoteKomadaiRect.Top +
                    currBoardScaleInfo.KomaSize.Height * komaIndex, currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }
            return komaRect;
        }

        /// <summary>
        /// Layer delegate entry point. It wraps the CGContext in an NSGraphicsContext so NSImage
        /// drawing works, then paints either the whole currentImage or one carry frame.
        /// </summary>
        [Export("drawLayer:inContext:")]
        public void DrawLayer(CALayer layer, CGContext context) 
        {
            NSGraphicsContext.GlobalSaveGraphicsState();
            NSGraphicsContext.CurrentContext = NSGraphicsContext.FromGraphicsPort(context, true);
            // Carry frame: the invalid rectangle, grown by one point on each side, is restored
            // from movingBackImage, and the carried piece is drawn at MovingKomaRect. On the first
            // frame after a pick-up, currentImage is painted underneath first. Clearing
            // RedrawInvalidRect here releases the throttle in MouseMoved and MouseDragged.
            if (moveKomaInfo.RedrawInvalidRect)
            {
                if (moveKomaInfo.RedrawCurrentImageWithInvalidRect)
                {
                    currentImage.Draw(currentImage.AlignmentRect, currentImage.AlignmentRect, NSCompositingOperation.SourceOver, 1.0f);
                    moveKomaInfo.RedrawCurrentImageWithInvalidRect = false;
                }
                var invalidRectHalf = moveKomaInfo.InvalidRect.Inset(-1, -1);
                movingBackImage.Draw(invalidRectHalf, invalidRectHalf, NSCompositingOperation.SourceOver, 1.0f);
                movingKomaImage.Draw(moveKomaInfo.MovingKomaRect, movingKomaImage.AlignmentRect, NSCompositingOperation.SourceOver, 1.0f);
                // The count image sits one koma to the right, inside the double-width invalid
                // rectangles built while several pieces are carried.
                if (boardMode == BoardMode.Edit && moveKomaInfo.MovingKomaCount > 1)
                {
                    CGRect countRect = new CGRect(new CGPoint(moveKomaInfo.MovingKomaRect.Right, moveKomaInfo.MovingKomaRect.Top), currBoardScaleInfo.KomaSize);
                    movingKomaCountImage.Draw(countRect, movingKomaCountImage.AlignmentRect, NSCompositingOperation.SourceOver, 1.0f);
                }
                moveKomaInfo.RedrawInvalidRect = false;
            }
            else
            {
                currentImage.Draw(currentImage.AlignmentRect, currentImage.AlignmentRect, NSCompositingOperation.SourceOver, 1.0f);
            }
            NSGraphicsContext.GlobalRestoreGraphicsState();
        }

        /// <summary>
        /// Begins a pick-up, or returns early. It returns in other modes, when it is not a human's
        /// turn in a match, when analysis forbids changes, while a piece is already carried, or
        /// when the click misses every piece area. Carrying itself starts in MouseDragged for a
        /// drag or in MouseUp for a click.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
			if (boardMode != BoardMode.Match && boardMode != BoardMode.Edit && boardMode != BoardMode.MakeGame && boardMode != BoardMode.Analyze)
			{
                return;
			}
			Kyokumen kyokumen = mainViewController.GetKyokumen();
			if (boardMode == BoardMode.Match)
			{
				MatchInfo matchInfo = mainViewController.MatchInfo;
                // Clicks are ignored in engine or network games with no local human mover, and
                // while waiting for the engine. In network play they are also ignored unless the
                // game is playing and, outside P2P, the resign button is enabled.
                if (matchInfo.MatchType == MatchType.EngineToEngine ||
                    matchInfo.MatchType == MatchType.EngineToNetwork ||
                    mainViewController.IsWaiting() && matchInfo.MatchType == MatchType.HumanToEngine ||
                    mainViewController.GetNetworkStatus() != NetworkStatus.Playing && matchInfo.MatchType == MatchType.HumanToNetwork ||
                    !matchInfo.IsP2P && !mainViewController.ResignButtonEnabled() && matchInfo.MatchType == MatchType.HumanToNetwork)
                {
                    return;
                }
                if (kyokumen.IsTurnSente && matchInfo.SentePlayerType != PlayerType.Human ||
                    kyokumen.IsTurnGote && matchInfo.GotePlayerType != PlayerType.Human)
                {
                    return;
                }
			}
            if (boardMode == BoardMode.Analyze && !mainViewController.IsAnalyzePositionChangeable())
			{
                return;
			}
            if (IsKomaMovingWithMouse())
            {
                return;
            }
            if (!currBoardScaleInfo.BoardRect.Contains(mousePt) && !currBoardScaleInfo.SenteKomadaiRect.Contains(mousePt) &&
                !currBoardScaleInfo.GoteKomadaiRect.Contains(mousePt) && !currBoardScaleInfo.SenteKingKomadaiRect.Contains(mousePt) && !currBoardScaleInfo.GoteKingKomadaiRect.Contains(mousePt))
            {
                return;
            }
            int suji, dan;
            // The count column is excluded here, so clicking a count picks nothing up.
            bool ret = GetKomaPosition(mousePt, false, out suji, out dan);
            if (!ret)
            {
                return;
            }
            byte koma;
            if (1 <= suji && suji <= 9)	// on board case
	        {
		        koma = kyokumen.GetKoma(suji, dan);
                if (koma == Koma.EMPTY)
                {
                    return;
                }
	        }
            else if (suji == 0 || suji == 10)   // in koma on stand case
            {
                // On a komadai the row number serves as the piece kind, OR-ed with the side flag
                // chosen by suji. An empty row starts nothing.
                koma = (byte)(dan | (suji == 0 ? Koma.GOTE_MOTI : Koma.SENTE_MOTI));
                int completelyNormalKoma = kyokumen.CountMochigoma(koma);   // completelyNormalKoma: not 'si-FU' etc.
                if (completelyNormalKoma == 0)
                {
                    return;
                }
            }
            else    // king case
            {
                // King stand: dan 1 is OU and dan 2 is S_OU. A king already on the board cannot be
                // taken from its stand.
                koma = (dan == 1) ? Koma.OU : Koma.S_OU;
                if (kyokumen.KomaOnBoard(koma))
                {
                    return;
                }
            }
            // in match or analyze mode moving postion must be a masu of the trun-takign player what it does not matter in edit mode
            if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
            {
                // A piece that shares no bit with kyokumen.Turn is rejected. Edit mode skips this
                // test and may pick up either side's pieces.
                if ((koma & kyokumen.Turn) == 0)  // none of the target koma
                {
                    return;
                }
            }

            moveKomaInfo.MovingKoma = koma;
            moveKomaInfo.IsPositionValid = true;
            // The background snapshot is taken now, before any movement, and its source rectangle
            // becomes the first previous rectangle.
            moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(suji, dan, koma, false);
            moveKomaInfo.FromSuji = suji;
            moveKomaInfo.FromDan = dan;
            moveKomaInfo.MouseDownPt = mousePt;
            moveKomaInfo.IsMouseDown = true;
            moveKomaInfo.MovingKomaCount = 1;
            moveKomaInfo.MochigomaErased = false;
            moveKomaInfo.IsShiftDown = false;
            moveKomaInfo.IsControlDown = false;
            // Each pick-up starts with a count of 1 and cleared modifier flags. The first carry
            // frame will paint the full currentImage first.
            moveKomaInfo.RedrawCurrentImageWithInvalidRect = true;
            // The image matches the piece as picked up. Shift or Control later swap it through
            // ChangeMovingKomaImageWithKey.
            movingKomaImage = GetKomaImage(moveKomaInfo.MovingKoma);
        }

        /// <summary>
        /// Click-to-carry mode: the piece follows the pointer. Events that arrive while a frame is
        /// still pending are dropped, so at most one partial redraw is queued.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            if (!moveKomaInfo.MovingNow)
            {
                return;
            }
            if (moveKomaInfo.RedrawInvalidRect)
            {
                return;
            }
            CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
            // The piece is centred on the pointer.
            moveKomaInfo.MovingKomaRect = new CGRect(mousePt.X - currBoardScaleInfo.KomaSize.Width / 2, mousePt.Y - currBoardScaleInfo.KomaSize.Height / 2,
                currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            // The invalid rectangle joins the old and new piece positions. With two or more
            // pieces, each rectangle is widened to two koma to include the count image on the
            // right.
            if (moveKomaInfo.MovingKomaCount < 2)
            {
                moveKomaInfo.InvalidRect = CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
            }
            else
            {
                CGRect prevRect41 = new CGRect(moveKomaInfo.MovingKomaPrevRect.Location, new CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                CGRect newRect41  = new CGRect(moveKomaInfo.MovingKomaRect.Location, new CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                moveKomaInfo.InvalidRect = CGRect.Union(prevRect41, newRect41);
            }
            moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;

		    // When the area lies wholly outside the view, no redraw is requested, but the previous
		    // rectangle has already been moved on.
		    CGRect rectIntersect = CGRect.Intersect(moveKomaInfo.InvalidRect, Bounds);
		    if (rectIntersect.Width <= 0 || rectIntersect.Height <= 0)
		    {
                return;
            }
            moveKomaInfo.RedrawInvalidRect = true;
            Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
        }

        /// <summary>
        /// Drag mode: the first drag after a valid MouseDown switches to DraggingNow, reading Shift
        /// and Control in edit mode. After that it updates exactly as MouseMoved does.
        /// </summary>
        public override void MouseDragged(NSEvent theEvent)
        {
            CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
            if (moveKomaInfo.IsMouseDown && moveKomaInfo.IsPositionValid && !moveKomaInfo.DraggingNow)
            {
				// Modifiers are read here only when no click-carry is active. A drag that begins
				// during a click-carry keeps its earlier modifier state.
				if (boardMode == BoardMode.Edit && !moveKomaInfo.MovingNow)
				{
					if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask))
					{
						moveKomaInfo.IsShiftDown = true;
					}
					if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
					{
						moveKomaInfo.IsControlDown = true;
					}
					if (moveKomaInfo.IsShiftDown || moveKomaInfo.IsControlDown)
					{
						ChangeMovingKomaImageWithKey(false);
					}
				}
				moveKomaInfo.MovingNow = false;
				moveKomaInfo.DraggingNow = true;
			}
            if (!moveKomaInfo.DraggingNow)
            {
                return;
            }
            // The same throttle as MouseMoved: skip until DrawLayer has painted the pending frame.
            if (moveKomaInfo.RedrawInvalidRect)
            {
                return;
            }

            moveKomaInfo.MovingKomaRect = new CGRect(new CGPoint(mousePt.X - currBoardScaleInfo.KomaSize.Width / 2, mousePt.Y - currBoardScaleInfo.KomaSize.Height / 2), currBoardScaleInfo.KomaSize);
            if (moveKomaInfo.MovingKomaCount < 2)
            {
                moveKomaInfo.InvalidRect = CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
            }
            else
            {
                CGRect prevRect41 = new CGRect(moveKomaInfo.MovingKomaPrevRect.Location, new CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                CGRect newRect41 = new CGRect(moveKomaInfo.MovingKomaRect.Location, new CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                moveKomaInfo.InvalidRect = CGRect.Union(prevRect41, newRect41);
            }
            moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
            CGRect rectIntersect = CGRect.Intersect(moveKomaInfo.InvalidRect, Bounds);
            if (rectIntersect.Width <= 0 || rectIntersect.Height <= 0)
            {
                return;
            }
            moveKomaInfo.RedrawInvalidRect = true;
            Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
        }

        /// <summary>
        /// Finishes a carry, or starts click-to-carry when the click had no drag. A release with no
        /// valid pick-up does nothing.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            if (!moveKomaInfo.IsPositionValid)
            {
                return;
            }

            if (IsKomaMovingWithMouse())
            {
                // While more than one piece is carried, IsMouseDown stays set so MouseDragged can
                // still turn the next click into a drag, because MouseDown ignores clicks during a
                // carry.
                moveKomaInfo.IsMouseDown = moveKomaInfo.MovingKomaCount > 1;
                moveKomaInfo.MovingNow = false;
                moveKomaInfo.DraggingNow = false;

                bool isProposeMove = false;
                bool isNormalMove = false;
                bool needsRedisplayPaired = false;
                int suji, dan;
                // The drop point may include the count column. A release outside every piece area
                // leaves the position unchanged and only repaints.
                if (GetKomaPosition(mousePt, true, out suji, out dan))    // moved inside view
                {
                    // Uses the suji * 16 + dan packing that UpdateCurrentImage decodes.
                    int from = moveKomaInfo.FromSuji * 16 + moveKomaInfo.FromDan;
                    int to = suji * 16 + dan;
                    byte capture = Koma.EMPTY;
                    bool needsToRebuildAndRedrawCurrentImage = false;
                    if (boardMode == BoardMode.Edit)
                    {
                        bool canEdit = true;
						// When a move record exists, an edit needs CanMove to allow it and the
						// user to agree to clearing the record. After clearing, the incremental
						// repaint no longer fits, so the whole image is rebuilt.
						if (mainViewController.GetKyokumenListCount() > 0)
						{
							if (!kyokumen.CanMove(from, to) || !mainViewController.ConfirmClearKifuList())
							{
								canEdit = false;
							}
							else
							{
								mainViewController.ClearAllInfo(false);
								mainViewController.SetCurrFilePath("");
								needsToRebuildAndRedrawCurrentImage = true;
								mainViewController.EnableControls();
							}
						}
                        if (canEdit)
                        {
                            // last starts true for a single piece, and Edit may change it. Only
                            // when the edit redrew and last is still true is one carried piece
                            // counted as placed.
                            bool last = moveKomaInfo.MovingKomaCount < 2;
                            bool redraw =
                                kyokumen.Edit(from, to, moveKomaInfo.IsShiftDown, moveKomaInfo.IsControlDown, ref last);
                            if (redraw)
                            {
                                if (needsToRebuildAndRedrawCurrentImage)
                                {
                                    DrawCurrentImage();
                                }
                                else
                                {
                                    UpdateCurrentImage(from, to, moveKomaInfo.MovingKoma, capture);
                                }
                            }
                            if (redraw && last)
                            {
                                moveKomaInfo.MovingKomaCount--;
                                needsRedisplayPaired = true;
                                // After a full rebuild with pieces still carried, the modifier
                                // state and pointer position are read again. The invalid rectangle
                                // is widened to two koma to cover the count image.
                                if (needsToRebuildAndRedrawCurrentImage && moveKomaInfo.MovingKomaCount > 0)
                                {
                                    bool afterShift = NSEvent.CurrentModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask);
                                    bool afterControl = NSEvent.CurrentModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask);
                                    if (moveKomaInfo.IsShiftDown != afterShift || moveKomaInfo.IsControlDown != afterControl)
                                    {
                                        moveKomaInfo.IsShiftDown = afterShift;
                                        moveKomaInfo.IsControlDown = afterControl;
                                        ChangeMovingKomaImageWithKey(false);
                                    }
                                    CGPoint newMousePt = ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null);
                                    // can't use mousePt because it is not always updated after drag such that new polieces can't be placed
                                    moveKomaInfo.MovingKomaRect = new CGRect(newMousePt.X - currBoardScaleInfo.KomaSize.Width / 2, newMousePt.Y -
                                        currBoardScaleInfo.KomaSize.Height / 2, currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
                                    CGRect prevRect = new CGRect(moveKomaInfo.MovingKomaPrevRect.Location, new CGSize(
                                        currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                                    CGRect newRect  = new CGRect(moveKomaInfo.MovingKomaRect.Location, new CGSize(
                                        currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                                    moveKomaInfo.InvalidRect = CGRect.Union(prevRect, newRect);
                                }
                            }
                        }
                    }
                    else if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
                    {
                        // In the play modes only board destinations count. A drop from a komadai
                        // is matched with a source of 0.
                        if (1 <= suji && suji <= 9) // to a masu on board case
                        {
                            int movingFrom = from;
                            if (moveKomaInfo.FromSuji == 0 || moveKomaInfo.FromSuji == 10)  // from koma on stand case
                            {
                                movingFrom = 0;
                            }
                            byte capKoma = kyokumen.GetKoma(suji, dan);
                            Te outMove = null;
                            isProposeMove = IsMoveValid(movingFrom, to, moveKomaInfo.MovingKoma, capKoma, ref outMove);
                            if (isProposeMove)
                            {
                                // AddMoveWithMouse may report a capture and whether the move was
                                // normal. The capture is then passed on to UpdateCurrentImage, so
                                // the captured piece's row is redrawn.
                                mainViewController.AddMoveWithMouse(outMove, ref capture, ref isNormalMove);
                                if (!isNormalMove)
                                {
                                    int tesu = mainViewController.GetTesu();
                                    MakeGamePref makeGamePref = mainViewController.GetMakeGamePref();
                                    List<Te> moveList = mainViewController.GetMoveList();
                                    // normal case: display from-masu in redraw processing and masu moved to in DrawCurrentImage() -> UpdateCurrentImage()
                                    // it creates wrong display in following 3 cases so create correct display again in 3 cases below
                                    if (boardMode == BoardMode.Match && !MoveUtil.IsNullMoveLast(moveList) ||
                                        boardMode == BoardMode.MakeGame && !makeGamePref.MakeBranch &&
                                            tesu == moveList.Count && tesu > 0 && !moveList[tesu - 1].IsNullMove)
                                    {
                                        UpdateCurrentImage(from, to, moveKomaInfo.MovingKoma, capture);
                                    }
                                    if (mainViewController.GetViewPref().PlayKomaoto)
                                    {
                                        mainViewController.PlayKomaoto();
                                    }
                                }
                                else
                                {
                                    if (mainViewController.MatchInfo.MatchType == MatchType.HumanToNetwork)
                                    {
                                        mainViewController.DisableTwoButtons();
                                    }
                                }
                            }
                        }
                    }
                }
                // The carry frame is over, so later paints show currentImage.
                moveKomaInfo.RedrawInvalidRect = false;
                // When a whole row was lifted with Shift and nothing remains to place, the count
                // is zeroed so DrawCurrentImage stops skipping that kind. The position is then
                // rebuilt without a highlight, and the edit-mode redraw below paints it.
                if (moveKomaInfo.MochigomaErased && !needsRedisplayPaired)
                {
                    moveKomaInfo.MovingKomaCount = 0;
                    DrawCurrentImage(kyokumen, null, false);    // for the case of coming out of masu
                }
                int tesu2 = mainViewController.GetTesu();
				List<Te> moveList2 = mainViewController.GetMoveList();
                // Edit mode always gets a full redisplay. The play modes get one only in the
                // listed cases, for example Analyze after a refused move.
                if (boardMode == BoardMode.Edit ||
                    boardMode == BoardMode.Match && !isNormalMove && !MoveUtil.IsNullMoveLast(moveList2) ||
                    boardMode == BoardMode.MakeGame && (!isProposeMove || tesu2 == moveList2.Count && tesu2 > 0 && !moveList2[tesu2 - 1].IsNullMove) ||
                    boardMode == BoardMode.Analyze && !isProposeMove)
                {
                    Layer.SetNeedsDisplay();
                }
                moveKomaInfo.IsPositionValid = false;

                // Pieces still to place in edit mode: the carry is re-armed in click mode from the
                // same source. It gets a fresh snapshot whose komadai row shows none of the
                // carried pieces, plus a count image when two or more remain.
                if (boardMode == BoardMode.Edit && needsRedisplayPaired && moveKomaInfo.MovingKomaCount > 0)
                {
                    moveKomaInfo.IsPositionValid = true;    // allow releasing mouse otuside of masu to keep paired display
                    moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(moveKomaInfo.FromSuji, moveKomaInfo.FromDan, moveKomaInfo.MovingKoma, true);
                    if (moveKomaInfo.MovingKomaCount > 1)
                    {
                        MakeMovingKomaCountImage();
                    }
                    moveKomaInfo.MovingNow = true;
                    moveKomaInfo.RedrawInvalidRect = true;
                    moveKomaInfo.RedrawCurrentImageWithInvalidRect = true;
                }
            }
            else
            {
                // Click without a drag: switch to click-to-carry and draw the piece at the pointer
                // at once through MouseMoved.
                moveKomaInfo.MovingNow = true;
                if (boardMode == BoardMode.Edit)
                {
                    bool isShift = theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ShiftKeyMask);
                    // A Shift-click on a komadai row lifts every piece of that kind when there are
                    // at least two. The row is erased from currentImage and the count image
                    // follows the pointer.
                    if ((moveKomaInfo.FromSuji == 0 || moveKomaInfo.FromSuji == 10) && isShift)
                    {
                        moveKomaInfo.MovingKomaCount = kyokumen.CountMochigoma(moveKomaInfo.MovingKoma);
                        if (moveKomaInfo.MovingKomaCount > 1)
                        {
                            moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(moveKomaInfo.FromSuji, moveKomaInfo.FromDan, moveKomaInfo.MovingKoma, true);
                            MakeMovingKomaCountImage();
                            EraseMochigoma(moveKomaInfo.MovingKoma);
                            moveKomaInfo.MochigomaErased = true;
                        }
                    }
                    if (isShift)
                    {
                        moveKomaInfo.IsShiftDown = true;
                    }
                    if (theEvent.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
                    {
                        moveKomaInfo.IsControlDown = true;
                    }
                    if (moveKomaInfo.IsShiftDown || moveKomaInfo.IsControlDown)
                    {
                        ChangeMovingKomaImageWithKey(false);
                    }
                }
                MouseMoved(theEvent);
            }
        }

        /// <summary>
        /// Edit-mode right click. On a board square it gives the piece to the other side through
        /// TurnKoma, except for kings. On a komadai it passes the event to the base class. King
        /// stands and empty squares are ignored.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            if (boardMode != BoardMode.Edit)
            {
                return;
            }
            if (IsKomaMovingWithMouse())
            {
                return;
            }
            CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
            int suji, dan;
            bool ret = GetKomaPosition(mousePt, false, out suji, out dan);
            if (ret)
            {
                if (suji == 11) // king on king stand case
                {
                    return;
                }
            }
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            if (currBoardScaleInfo.BoardRect.Contains(mousePt))
            {
                if (!ret)
                {
                    return;
				}
                byte koma = kyokumen.GetKoma(suji, dan);
                if (koma == Koma.EMPTY)
                {
                    return;
                }
                if (koma == Koma.OU || koma == Koma.S_OU)   // no turn processing for king because same phase is looked same
                {
                    return;
                }
                // When a move record exists, the user must agree to clear it. After clearing, the
                // whole image is rebuilt instead of one square.
                bool needsToRebuildAndRedrawCurrentImage = false;
                if (mainViewController.GetKyokumenListCount() > 0)
                {
                    if (!mainViewController.ConfirmClearKifuList())
                    {
                        return;
                    }
                    mainViewController.ClearAllInfo(false);
                    mainViewController.SetCurrFilePath("");
                    needsToRebuildAndRedrawCurrentImage = true;
                    mainViewController.EnableControls();
                }
                kyokumen.TurnKoma(suji, dan);
                byte newKoma = kyokumen.GetKoma(suji, dan);     // although flip it first, may not be fliped by TurnKoma(),
				                                                // so check and get a value newly
                if (needsToRebuildAndRedrawCurrentImage)
                {
                    DrawCurrentImage();
                }
                else
                {
                    // With no record to clear, only the one square is repainted and invalidated.
                    currentImage.LockFocus();
                    CGRect rectTo = GetMasuRect(suji, dan);
                    baseImage.Draw(rectTo, rectTo, NSCompositingOperation.SourceOver, 1.0f);
                    NSImage komaImage = GetKomaImage(newKoma);
                    komaImage.Draw(rectTo);
                    currentImage.UnlockFocus();
                    Layer.SetNeedsDisplayInRect(rectTo);
                }
            }
            else if (currBoardScaleInfo.SenteKomadaiRect.Contains(mousePt) || currBoardScaleInfo.GoteKomadaiRect.Contains(mousePt))
            {
                base.RightMouseDown(theEvent);
            }
        }

        // SetMenu() doesn't work well for right click due to error or my fault
        public void SetPieceMenu(NSEvent theEvent)
        {
            // Rebuilds pieceMenu for a right click on a komadai in edit mode and leaves it empty
            // in every other case. On a row with n pieces it offers moving 1 to n of them to the
            // other side, and then an item that moves all hand pieces of that side.
            pieceMenu.RemoveAllItems();
            if (boardMode != BoardMode.Edit)
            {
                return;
            }
            if (IsKomaMovingWithMouse())
            {
                return;
            }
            CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
            CGRect senteRect = currBoardScaleInfo.SenteKomadaiRect;
            CGRect goteRect = currBoardScaleInfo.GoteKomadaiRect;
            if (!senteRect.Contains(mousePt) && !goteRect.Contains(mousePt))
            {
                return;
            }
            string teban;
            byte sentePiece;
            bool hasMochigoma;
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            int suji, dan;
            bool ret = GetKomaPosition(mousePt, false, out suji, out dan);
            if (ret)    // there is movable koma
            {
                // The same row-to-kind rule as MouseDown. teban names the side chosen by suji.
                byte koma = (byte)(dan | (suji == 0 ? Koma.GOTE_MOTI : Koma.SENTE_MOTI));
                int completelyNormalKoma = kyokumen.CountMochigoma(koma);
                teban = (suji == 0) ? Properties.Resources.Gote : Properties.Resources.Sente;
                sentePiece = (suji == 0) ? Koma.GOTE_MOTI : Koma.SENTE_MOTI;
                for (int i = 1; i <= completelyNormalKoma; i++)
                {
                    string pieceStr, str;
                    if (isJapanese)
                    {
                        pieceStr = KifuUtil.KomaToKIFName((byte)dan);
                        string count = KifuUtil.GetZenkakuArabicNumberString(i);
                        str = string.Format(Properties.Resources.MovePiecesToOpposite, count, pieceStr, "", teban);
                    }
                    else
                    {
                        pieceStr = KifuUtil.KomaToEnglishName((byte)dan);
                        // English text uses "a" and no plural ending for one piece, and the number
                        // plus "s" for more.
                        if (i > 1)
                        {
                            str = string.Format(Properties.Resources.MovePiecesToOpposite, i, pieceStr, "s", teban);
                        }
                        else
                        {
                            str = string.Format(Properties.Resources.MovePiecesToOpposite, "a", pieceStr, "", teban);
                        }
                    }
                    var mi = new NSMenuItem(str, pieceMenuItem_Click);
                    // Tag packs count and kind as 100 * count + koma: two pieces of kind k give
                    // 200 + k, which pieceMenuItem_Click splits with / and %. The split is exact
                    // only while koma codes stay below 100.
                    mi.Tag = 100 * i + koma;
                    pieceMenu.AddItem(mi);
                }
                hasMochigoma = kyokumen.HasOtherMochigoma(koma);
                // A separator is added only when both kinds of item follow. The single & evaluates
                // both sides, which is harmless for two bools.
                if (completelyNormalKoma > 0 & hasMochigoma)
                {
                    pieceMenu.AddItem(NSMenuItem.SeparatorItem);
                }
            }
            else
            {
                // The click was outside a piece row, so the side is chosen from which komadai was
                // hit, swapped when rotated.
                if (senteRect.Contains(mousePt) && !isBoardViewRotated || goteRect.Contains(mousePt) && isBoardViewRotated)
                {
                    sentePiece = Koma.GOTE_MOTI;
                    teban = Properties.Resources.Gote;
                }
                else
                {
                    sentePiece = Koma.SENTE_MOTI;
                    teban = Properties.Resources.Sente;
                }
                hasMochigoma = kyokumen.HasMochigoma(sentePiece);
            }

            if (hasMochigoma)
            {
                var mi = new NSMenuItem(string.Format(Properties.Resources.MoveAllPiecesToOpposite, teban), pieceMenuItem_Click);
                // Tag is the bare side flag. The click handler tells it apart from packed tags
                // because it is 100 or less.
                mi.Tag = sentePiece;
                pieceMenu.AddItem(mi);
            }
        }

        /// <summary>
        /// Applies a piece-menu choice after the usual confirmation to clear the move record, then
        /// rebuilds and redraws the whole image.
        /// </summary>
        void pieceMenuItem_Click(object sender, EventArgs e)
        {
            NSMenuItem item = (NSMenuItem)sender;
            if (mainViewController.GetKyokumenListCount() > 0)
            {
                if (!mainViewController.ConfirmClearKifuList())
                {
                    return;
                }
                mainViewController.ClearAllInfo(false);
                mainViewController.SetCurrFilePath("");
                mainViewController.EnableControls();
            }
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            if ((int)item.Tag > 100)    // multiple koma case
            {
                // Reverses the packing from SetPieceMenu: 300 + k gives kind k and count 3.
                byte komaKind = (byte)((int)item.Tag % 100);
                int count = (int)item.Tag / 100;
                kyokumen.MoveMochigoma(komaKind, count);
            }
            else    // all koma case
            {
                kyokumen.MoveAllMochigoma((byte)item.Tag);
            }
            DrawCurrentImage();
        }

        /// <summary>
        /// A right-button release during a carry cancels it. All carry state is reset and the
        /// current position is redrawn in full, which puts any lifted piece back.
        /// </summary>
        public override void RightMouseUp(NSEvent theEvent)
        {
            if (moveKomaInfo.IsMouseDown || IsKomaMovingWithMouse())
            {
                moveKomaInfo.IsMouseDown = false;
                moveKomaInfo.MovingNow = false;
                moveKomaInfo.DraggingNow = false;
                moveKomaInfo.IsPositionValid = false;
                moveKomaInfo.RedrawInvalidRect = false;
                // The count is set to 0 so DrawCurrentImage draws the row of any lifted pieces
                // again.
                moveKomaInfo.MovingKomaCount = 0;

                Te te = mainViewController.GetCurrentTe();
                DrawCurrentImage(mainViewController.GetKyokumen(), te, false);
                Layer.SetNeedsDisplay();
            }
        }

        /// <summary>
        /// While carrying in edit mode, each event changes at most one modifier flag. The checks
        /// run in this order: Shift press, Control press, Shift release, Control release. An
        /// unchanged state draws nothing.
        /// </summary>
        public override void FlagsChanged(NSEvent theEvent)
        {
            if (!IsKomaMovingWithMouse())
            {
                return;
            }
            if (boardMode != BoardMode.Edit)
            {
                return;
            }
		    if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) != 0 && !moveKomaInfo.IsShiftDown)
		    {
			    moveKomaInfo.IsShiftDown = true;
            }
		    else if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) != 0 && !moveKomaInfo.IsControlDown)
		    {
			    moveKomaInfo.IsControlDown = true;
		    }
		    else if (!((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) != 0) && moveKomaInfo.IsShiftDown)
		    {
			    moveKomaInfo.IsShiftDown = false;
		    }
		    else if (!((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) != 0) && moveKomaInfo.IsControlDown)
		    {
			    moveKomaInfo.IsControlDown = false;
		    }
		    else
		    {
                return;
            }
            ChangeMovingKomaImageWithKey(true);
        }

        /// <summary>
        /// Empty body, so key presses are not handed to the base NSView implementation.
        /// </summary>
        public override void KeyDown(NSEvent theEvent)
        {
        }

        /// <summary>
        /// Checks a mouse move against the controller's legal move list. If both the plain and the
        /// promoting version are legal, a modal dialog beside the square asks which one, and a
        /// result of 1 means promote. Otherwise the single legal version is used. Returns false
        /// when neither is legal, and also in edit mode even after te has been set.
        /// </summary>
        bool IsMoveValid(int from, int to, byte koma, byte capture, ref Te te)
        {
            Te notPromoteTe = new Te(from, to, koma, capture, false);
            Te promoteTe = new Te(from, to, koma, capture, true);
            bool notPromoting = false;
            bool promoting = false;

            // In the case a piece can move to the masu
            int count = mainViewController.GetPossibleMoves();
            // Only the first count entries are scanned, whatever the array's length.
            Te[] array = mainViewController.GetPossibleMoveArray();
            for (int i = 0; i < count; i++)
            {
                if (!notPromoting && notPromoteTe.Equals(array[i]))
                {
                    notPromoting = true;
                }
                if (!promoting && promoteTe.Equals(array[i]))
                {
                    promoting = true;
                }
            }
            if (notPromoting && promoting)
            {
                NSImage image = GetKomaImage(notPromoteTe.Piece);
                NSImage promotedImage = GetKomaImage(Koma.Promote(notPromoteTe.Piece));
                CGRect masuRect = GetMasuRect(notPromoteTe.ToSuji, notPromoteTe.ToDan);
                // Dialog anchor, half a square left of the square. For dan 1-4 unrotated (6-9
                // rotated) it sits at the square's low-y edge with above false; otherwise it sits
                // at the high-y edge with above true. Dan 5 takes the second branch in both
                // orientations.
                int x = (int)(masuRect.Left) - (int)masuRect.Width / 2;
                bool above;
                int y;
                if (!isBoardViewRotated && notPromoteTe.ToDan < 5 || isBoardViewRotated && notPromoteTe.ToDan > 5)
                {
                    y = (int)masuRect.Top;
                    above = false;
                }
                else
                {
                    y = (int)masuRect.Bottom;
                    above = true;
                }
                CGPoint point = new CGPoint(x, y);
                // The anchor is converted from view to content-view to screen coordinates for the
                // dialog.
                point = LayoutUtil.ConvertPointToView(point, this, Window.ContentView);
                point = Window.ConvertPointToScreen(point);
                using (var windowController = StoryboardUtil.GetWindowController("Promote"))
                {
                    var window = windowController.Window;
                    var promoteViewController = window.ContentViewController as PromoteViewController;
                    promoteViewController.Init(point, above, masuRect.Size, currBoardScaleInfo.Percent);
                    var promoteView = promoteViewController.View as PromoteView;
                    ViewPref viewPref = mainViewController.GetViewPref();
                    promoteView.Init(boardImages[viewPref.BoardNum], promotedImage, image, highlightImage, currBoardScaleInfo.Percent);
                    nint modalResult = NSApplication.SharedApplication.RunModalForWindow(window);
                    window.Close();
                    if (modalResult == 1)
                    {
                        te = promoteTe;
                    }
                    else
                    {
                        te = notPromoteTe;
                    }
                }
            }
            else if (notPromoting && !promoting)
            {
                te = notPromoteTe;
            }
            else if (!notPromoting && promoting)
            {
                te = promoteTe;
            }
            else if (!notPromoting && !promoting)
            {
                return false;
            }
            if (boardMode == BoardMode.Edit)
            {
                return false;
            }
            return true;
        }

        public void SetAnimationInfo(AnimationInfo info)
        {
            this.animationInfo = info;
        }

        /// <summary>
        /// Restarts the repeating tick at 0.033 seconds, about 30 frames a second.
        /// </summary>
        public void StartAnimationTimer()
        {
            TimerUtil.Stop(ref animationTimer);
            TimerUtil.Start(ref animationTimer, true, 0.033, animationTimer_Tick);
        }

        public bool IsAnimationTimerValid()
        {
            return TimerUtil.IsValid(animationTimer);
        }

        /// <summary>
        /// One animation step. Count 0 prepares the snapshot and piece image. Counts 1 to
        /// DivAllCount move the piece. Later counts end the move in Match, or wait and chain to the
        /// next move in Replay.
        /// </summary>
        void animationTimer_Tick(NSTimer timer)
        {
            if (boardMode == BoardMode.Match)
            {
		        if (animationInfo.Count == 0)
		        {
			        byte koma = animationInfo.Te.Piece;
			        moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(animationInfo.FromSuji, animationInfo.FromDan, koma, false);
			        this.movingKomaImage = GetKomaImage(koma);
			        animationInfo.Count++;
			        return;
                }
                if (animationInfo.Count <= animationInfo.DivAllCount)
                {
                    CGRect start = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                    CGRect end = GetMasuRect(animationInfo.ToSuji, animationInfo.ToDan);

                    // Linear path from the source centre, in integers: x = start centre +
                    // (end.Left - start.Left) * Count / DivAllCount. With start Left 100 and width
                    // 40, end Left 200, DivAllCount 10 and Count 5, this gives 120 + 100 * 5 / 10
                    // = 170.
                    int x = ((int)start.Left + (int)start.Right) / 2 + ((int)end.Left - (int)start.Left) * animationInfo.Count / animationInfo.DivAllCount;
			        int y = ((int)start.Top + (int)start.Bottom) / 2 + ((int)end.Top - (int)start.Top) * animationInfo.Count / animationInfo.DivAllCount;
                    moveKomaInfo.MovingKomaRect = new CGRect(x - currBoardScaleInfo.KomaSize.Width / 2, y - currBoardScaleInfo.KomaSize.Height / 2,
                        currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
			        moveKomaInfo.InvalidRect = CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
			        moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
			        moveKomaInfo.RedrawInvalidRect = true;
			        Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
			        animationInfo.Count++;
			        return;
		        }
		        // After the last step the timer stops and the carry frame ends before the
		        // controller is told.
		        TimerUtil.Stop(ref animationTimer);
		        moveKomaInfo.RedrawInvalidRect = false;
		        mainViewController.AnimationFinished();

            }
            else if (boardMode == BoardMode.Replay)
            {
		        if (animationInfo.Count == 0)
		        {
			        bool forward = mainViewController.IsKifuReplayForward();
			        // Forward replay animates the next move. Backward replay animates the current
			        // one, after MakeMovingBackImageForReverse rebuilds the previous position.
			        Te te = forward ? mainViewController.GetNextTe() : mainViewController.GetCurrentTe();
                    animationInfo.SetReplayInfo(te, forward, mainViewController.GetViewPref().ReplaySpeed);
			        // A null move has no piece to draw, but the counter still runs so its time
			        // passes.
			        if (!animationInfo.Te.IsNullMove)
			        {
				        byte koma = animationInfo.Te.Piece;
				        if (forward)
				        {
					        moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(animationInfo.FromSuji, animationInfo.FromDan, koma, false);
				        }
				        else
				        {
					        moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImageForReverse(animationInfo.ToSuji, animationInfo.ToDan, koma);
					        CGRect rect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
					        Layer.SetNeedsDisplayInRect(rect);
					        mainViewController.ToggleTebanLabel();
				        }
				        this.movingKomaImage = GetKomaImage(koma);
			        }
			        animationInfo.Count++;
			        return;
                }
                if (animationInfo.Count <= animationInfo.DivAllCount)
                {
                    if (!animationInfo.Te.IsNullMove)
                    {
				        CGRect start = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                        CGRect end = GetMasuRect(animationInfo.ToSuji, animationInfo.ToDan);

                        int x = ((int)start.Left + (int)start.Right) / 2 + ((int)end.Left - (int)start.Left) * animationInfo.Count / animationInfo.DivAllCount;
				        int y = ((int)start.Top + (int)start.Bottom) / 2 + ((int)end.Top - (int)start.Top) * animationInfo.Count / animationInfo.DivAllCount;
                        moveKomaInfo.MovingKomaRect = new CGRect(x - currBoardScaleInfo.KomaSize.Width / 2, y - currBoardScaleInfo.KomaSize.Height / 2,
                            currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
				        moveKomaInfo.InvalidRect = CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
				        moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
				        moveKomaInfo.RedrawInvalidRect = true;
				        Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
			        }
			        animationInfo.Count++;
			        return;
		        }
		        // Count is not advanced here, so every later tick returns here again until
		        // something else advances it, as StartNextMoveAnimation does.
		        if (animationInfo.Count == animationInfo.DivAllCount + 1)	// the last display is to wait the time of a move
                {
			        mainViewController.AnimationFinished();
			        return;
		        }
		        // Once past the wait, a pending stop ends replay. Otherwise the info is reset for
		        // the position now reached and the fast timer restarts.
		        if (animationInfo.IsStopPressed)
                {
			        StopAnimation();
			        return;
		        }
		        animationInfo.Init(mainViewController.GetTesu());
		        StartAnimationTimer();
	        }
        }

        /// <summary>
        /// Waits SleepTime milliseconds before the next tick and moves Count past the DivAllCount +
        /// 1 wait step.
        /// </summary>
        public void StartNextMoveAnimation()
        {
	        TimerUtil.Stop(ref animationTimer);
	        TimerUtil.Start(ref animationTimer, true, animationInfo.SleepTime / 1000d, animationTimer_Tick);
			animationInfo.Count++;
		}

        /// <summary>
        /// Stops the timer, clears the carry frame and the stop request, and returns the board to
        /// Normal mode.
        /// </summary>
        public void StopAnimation()
        {
	        TimerUtil.Stop(ref animationTimer);
            moveKomaInfo.RedrawInvalidRect = false;
	        animationInfo.AnimatingNow = false;
	        animationInfo.IsStopPressed = false;
	        mainViewController.SetBoardMode(BoardMode.Normal);
        }

        private void ReleaseDesignerOutlets()
        {
        }
	}
}
