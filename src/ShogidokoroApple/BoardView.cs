/*
 * Draws a shogi board, both piece stands and, in edit mode, two king stands into a layer-backed
 * AppKit view, and turns mouse and modifier-key input into moves or position edits. MakeScaleInfo
 * computes the layout for five zoom levels once, into the controller's BoardScaleInfo array, and
 * every drawing method reads the entry held in currBoardScaleInfo. Drawing happens offscreen:
 * baseImage holds the empty board, currentImage the whole position, and movingBackImage the
 * position minus a lifted piece. DrawLayer copies those images to the layer and overlays the
 * carried piece. The mouse handlers, the animation timer and DrawLayer share state through
 * moveKomaInfo, and Init must run before any drawing or input.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using Foundation;
using ObjCRuntime;
using System.Runtime.InteropServices;

namespace ShogidokoroApple
{
    /// <summary>
    /// The Register attribute exposes the class to the Objective-C runtime as "BoardView", so a
    /// storyboard or nib can create it through the IntPtr constructor.
    /// </summary>
    [Register("BoardView")]
    public class BoardView : NSView
    {
        /// <summary>
        /// Set only by Init; the boardMode property and nearly every method dereference it, so the
        /// view must not draw or handle events before Init runs.
        /// </summary>
        private MainViewController mainViewController = null;
        private bool isJapanese;
        /// <summary>
        /// Board textures loaded from images/ban, ban1, ban2 and ban3 and indexed by
        /// ViewPref.BoardNum; the same texture also fills the piece stands and king stands.
        /// </summary>
        private NSImage[] boardImages = new NSImage[4];
        /// <summary>
        /// Square-grid overlays; slot 1 is drawn only at scale 1 and slot 0 at every other scale,
        /// where it is stretched to BoardRect.
        /// </summary>
        private NSImage[] masuImages = new NSImage[2];
        /// <summary>
        /// Grid overlays used in place of masuImages while the board is rotated.
        /// </summary>
        private NSImage[] rotatedMasuImages = new NSImage[2];
        /// <summary>
        /// Marks the last move's destination square, and its pixel size sets the 100% square size
        /// (KomaSize of scale 0) in MakeScaleInfo.
        /// </summary>
        private NSImage highlightImage;
        /// <summary>
        /// Board, stands, grid and, in edit mode, king stands and labels, with no pieces; other
        /// images copy rectangles from it to erase a square or a stand slot.
        /// </summary>
        private NSImage baseImage;
        /// <summary>
        /// Full composite of the position that DrawLayer shows when no piece is being carried; it
        /// is updated in full by DrawCurrentImage or one rect at a time by UpdateCurrentImage.
        /// </summary>
        private NSImage currentImage;
        /// <summary>
        /// Image drawn at MovingKomaRect while a piece follows the mouse or is animated; with Shift
        /// or Control held in edit mode it can show a different piece than moveKomaInfo.MovingKoma.
        /// </summary>
        private NSImage movingKomaImage;
        /// <summary>
        /// Blue count shown beside the carried piece when several stand pieces of one kind are
        /// carried together in edit mode.
        /// </summary>
        private NSImage movingKomaCountImage;
        /// <summary>
        /// Copy of currentImage with the lifted piece erased; DrawLayer restores the area under the
        /// carried piece from it on every frame.
        /// </summary>
        private NSImage movingBackImage;
        private BoardScaleInfo currBoardScaleInfo;
        /// <summary>
        /// Flips the mapping between suji/dan and screen position in GetMasuRect, GetKomaPosition
        /// and GetMochigomaRect, and swaps piece colours in GetKomaImage.
        /// </summary>
        private bool isBoardViewRotated = false;
        private NSTimer animationTimer;
        /// <summary>
        /// Fixes the stand slot order: the first seven are the values whose images load from the
        /// sente files (17..23), then the gote values from 39 down to 33. GetMochigomaRect uses the
        /// position in this array, so 17 takes sente slot 0 and 39 takes gote slot 0.
        /// </summary>
        private byte[] mochigomaKindArray = { 17, 18, 19, 20, 21, 22, 23, 39, 38, 37, 36, 35, 34, 33 };
        /// <summary>
        /// Drag and click-move state shared by the mouse handlers, FlagsChanged, the animation
        /// timer and DrawLayer.
        /// </summary>
        private MoveKomaInfo moveKomaInfo = new MoveKomaInfo();
        /// <summary>
        /// Replaced through SetAnimationInfo; its Count field is the frame counter that
        /// animationTimer_Tick advances.
        /// </summary>
        private AnimationInfo animationInfo = new AnimationInfo();
        /// <summary>
        /// Context menu for the piece stands; SetPieceMenu empties and refills it each time.
        /// </summary>
        private NSMenu pieceMenu;

        /// <summary>
        /// Reads the mode from the controller on every access, so a mode change takes effect
        /// without notifying this view.
        /// </summary>
        public BoardMode boardMode
        {
            get { return mainViewController.BoardMode; }
        }

        public BoardView(IntPtr handle) : base(handle)
        {
            // Makes the view layer-backed; MakeBackingLayer supplies the layer, and DrawLayer
            // paints it.
            WantsLayer = true;
            // The layer redraws only when SetNeedsDisplay or SetNeedsDisplayInRect is called,
            // which is how the code limits repainting to the region around a moving piece.
            LayerContentsRedrawPolicy = NSViewLayerContentsRedrawPolicy.OnSetNeedsDisplay;
            // Chooses the Japanese or English grid images, label offsets, king font sizes and menu
            // wording.
            isJapanese = Properties.Resources.Language.Equals("Japanese");
        }

        /// <summary>
        /// Gives the backing layer a pale yellow background (RGB 1, 1, 0.88) and a one-point
        /// border; these show wherever the offscreen images leave pixels undrawn.
        /// </summary>
        public override CALayer MakeBackingLayer()
        {
            return new CALayer()
            {
                BackgroundColor = new CoreGraphics.CGColor(1, 1, 0.88f),
                BorderWidth = 1.0f
            };
        }

        /// <summary>
        /// Returning true lets the view become first responder, so it receives the FlagsChanged and
        /// KeyDown events that edit mode relies on.
        /// </summary>
        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        /// <summary>
        /// Order matters: resources are loaded before the layout that measures them, the layout
        /// before the parts that read currBoardScaleInfo, and the base image before any
        /// DrawCurrentImage call.
        /// </summary>
        public void Init(MainViewController controller, NSMenu menu)
        {
            mainViewController = controller;
            pieceMenu = menu;
            GetResourcesFromBundle();
            // Needs masuImages and highlightImage from the previous step, and rebuilds the sizes
            // for every scale entry.
            MakeScaleInfo();
            // Reads currBoardScaleInfo, so the call to SetCurrentBoardScaleInfo at the end of
            // MakeScaleInfo must have delivered an entry by now.
            SetBoardParts();
            MakeBaseImage();
            MakeSizedKomaImageIfNeeded();
        }

        /// <summary>
        /// True in both carry modes: MovingNow after a click with no drag, and DraggingNow while
        /// the button is held and moved.
        /// </summary>
        public bool IsKomaMovingWithMouse()
        {
            return moveKomaInfo.MovingNow || moveKomaInfo.DraggingNow;
        }

        /// <summary>
        /// Clears only the carry flags; it requests no repaint and does not reset MovingKomaCount
        /// or RedrawInvalidRect.
        /// </summary>
        public void StopMovingKomaWithMouse()
        {
            moveKomaInfo.MovingNow = false;
            moveKomaInfo.DraggingNow = false;
            moveKomaInfo.IsPositionValid = false;
        }

        /// <summary>
        /// Replaces the tracking area whenever AppKit asks, so MouseMoved keeps arriving for the
        /// view's current bounds after a resize or zoom.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            NSTrackingArea[] areas = TrackingAreas();

            // Only the first existing area is removed; the code assumes this method is the only
            // one that adds areas to the view.
            if (areas.Length != 0)
            {
                RemoveTrackingArea(areas[0]);
            }

            // MouseMoved tracking is required for click-to-move mode, in which the piece follows
            // the cursor with no button held; ActiveAlways delivers the events even when the
            // window is not key.
            NSTrackingArea trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways |
                                                             NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.MouseEnteredAndExited, this, null);

            AddTrackingArea(trackingArea);
            base.UpdateTrackingAreas();
        }
    #region DrawingMethods

        /// <summary>
        /// Loads every bundle image and resets the controller's BoardScaleInfo array; piece images
        /// are stored unscaled and resized later by MakeSizedKomaImageIfNeeded.
        /// </summary>
        private void GetResourcesFromBundle()
        {
            BoardScaleInfo[] boardScaleInfos = mainViewController.GetBoardScaleInfos();

            // Every entry is replaced with a new BoardScaleInfo, so any earlier content of the
            // shared array is discarded.
            for (int i = 0; i < boardScaleInfos.Length; i++)
            {
                boardScaleInfos[i] = new BoardScaleInfo();
            }

            NSBundle bundle = NSBundle.MainBundle;

            for (int i = 0; i < 4; i++)
            {
                // The loop builds the resource names images/ban, images/ban1, images/ban2 and
                // images/ban3.
                string str = (i > 0) ? i.ToString() : "";

                boardImages[i] = new NSImage(bundle.PathForResource("images/ban" + str, "png"));
            }

            // The English set uses the same names with an E suffix; slot 1 in each array is the
            // 150% variant.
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

            // The Red highlight image is also the size reference for a square at 100%.
            highlightImage = new NSImage(bundle.PathForResource("images/highlightRed", "png"));

            // 各サイズの駒画像をすべて作っておくと、駒の形式を切り替える際に、
            // 大きすぎるサイズの駒画像を見ることになってしまうので、一旦配列に元の駒画像だけ登録しておいて、
            // 駒画像が必要な時点で、その時のサイズの駒画像を作るようにする
            for (int j = 0; j < 5; j++)
            {
                // Style j loads files with suffix j, with no suffix for style 0; for example, j ==
                // 2 loads images/senteFu2.
                string str = (j > 0) ? j.ToString() : "";
                // Styles 0 to 3 store their originals in scale entry 0 and style 4 in scale entry
                // 4; MakeSizedKomaImageIfNeeded scales from whichever entry holds the originals.
                int index = (j < 4) ? 0 : 4;

                // Slot index is style * 32 + piece value - 16, so each style owns 32 slots; sente
                // Fu (17) of style 1 goes to slot 1 * 32 + 1 = 33.
                boardScaleInfos[index].KomaImages[j * 32 + 17 - 16] = new NSImage(bundle.PathForResource("images/senteFu" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 18 - 16] = new NSImage(bundle.PathForResource("images/senteKyo" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 19 - 16] = new NSImage(bundle.PathForResource("images/senteKei" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 20 - 16] = new NSImage(bundle.PathForResource("images/senteGin" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 21 - 16] = new NSImage(bundle.PathForResource("images/senteKin" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 22 - 16] = new NSImage(bundle.PathForResource("images/senteKaku" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 23 - 16] = new NSImage(bundle.PathForResource("images/senteHisha" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 24 - 16] = new NSImage(bundle.PathForResource("images/senteGyoku" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 25 - 16] = new NSImage(bundle.PathForResource("images/senteTo" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 26 - 16] = new NSImage(bundle.PathForResource("images/senteNKyo" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 27 - 16] = new NSImage(bundle.PathForResource("images/senteNKei" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 28 - 16] = new NSImage(bundle.PathForResource("images/senteNGin" + str, "png"));
                // The second sente king image takes offset 29 (21 + 8), apart from Gyoku at 24 -
                // 16; GetKomaImage uses it for the value 40 when the board is rotated.
                boardScaleInfos[index].KomaImages[j * 32 + 21 + 8 - 16] = new NSImage(bundle.PathForResource("images/senteOu" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 30 - 16] = new NSImage(bundle.PathForResource("images/senteUma" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 31 - 16] = new NSImage(bundle.PathForResource("images/senteRyu" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 33 - 16] = new NSImage(bundle.PathForResource("images/goteFu" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 34 - 16] = new NSImage(bundle.PathForResource("images/goteKyo" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 35 - 16] = new NSImage(bundle.PathForResource("images/goteKei" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 36 - 16] = new NSImage(bundle.PathForResource("images/goteGin" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 37 - 16] = new NSImage(bundle.PathForResource("images/goteKin" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 38 - 16] = new NSImage(bundle.PathForResource("images/goteKaku" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 39 - 16] = new NSImage(bundle.PathForResource("images/goteHisha" + str, "png"));
                // Gote value 40 uses the Ou image, which GetKomaImage returns for the unrotated
                // gote king.
                boardScaleInfos[index].KomaImages[j * 32 + 40 - 16] = new NSImage(bundle.PathForResource("images/goteOu" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 41 - 16] = new NSImage(bundle.PathForResource("images/goteTo" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 42 - 16] = new NSImage(bundle.PathForResource("images/goteNKyo" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 43 - 16] = new NSImage(bundle.PathForResource("images/goteNKei" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 44 - 16] = new NSImage(bundle.PathForResource("images/goteNGin" + str, "png"));
                // The second gote king image sits at offset 45 - 16 and is returned for the sente
                // king (24) when the board is rotated.
                boardScaleInfos[index].KomaImages[j * 32 + 37 + 8 - 16] = new NSImage(bundle.PathForResource("images/goteGyoku" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 46 - 16] = new NSImage(bundle.PathForResource("images/goteUma" + str, "png"));
                boardScaleInfos[index].KomaImages[j * 32 + 47 - 16] = new NSImage(bundle.PathForResource("images/goteRyu" + str, "png"));
            }
        }

        /// <summary>
        /// 各倍率のBoardScaleInfoを作成する。
        /// </summary>
        private void MakeScaleInfo()
        {
            // Each pass of the loop fills one scale entry: index 0 is measured from the live view
            // at 100%, index 1 at 150% uses its own grid image, and indices 2 to 4 multiply the
            // 100% values.
            BoardScaleInfo[] boardScaleInfos = mainViewController.GetBoardScaleInfos();
            NSTextField modeLabel = mainViewController.GetModeLabel();
            NSTextField tebanLabel = mainViewController.GetTebanLabel();

            int percent = 0;
            int gap = 0;
            int gapForLabel = 0;
            float fontSize = 0;

            for (int i = 0; i < boardScaleInfos.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        percent = 100;
                        // Case 0 leaves fontSize and gapForLabel unset, because the label geometry
                        // that uses them is only computed when i > 0.
                        boardScaleInfos[i].KingLabelFontSize = 11;
                        break;
                    case 1:
                        percent = 150;
                        fontSize = 26;
                        gapForLabel = isJapanese ? -9 : -8;
                        boardScaleInfos[i].KingLabelFontSize = isJapanese ? 18 : 16;
                        break;
                    case 2:
                        percent = 200;
                        fontSize = 36;
                        gapForLabel = isJapanese ? -11 : -10;
                        boardScaleInfos[i].KingLabelFontSize = isJapanese ? 24 : 22;
                        break;
                    case 3:
                        percent = 300;
                        fontSize = 56;
                        gapForLabel = isJapanese ? -13 : -13;
                        boardScaleInfos[i].KingLabelFontSize = isJapanese ? 36 : 33;
                        break;
                    case 4:
                        percent = 400;
                        fontSize = 76;
                        gapForLabel = isJapanese ? -16 : -17;
                        boardScaleInfos[i].KingLabelFontSize = isJapanese ? 48 : 44;
                        break;
                }

                boardScaleInfos[i].Percent = percent;
                // Integer arithmetic scales the constants, so at 150% a value of 15 becomes 22 and
                // the fraction is dropped.
                boardScaleInfos[i].MochigomaNumWidth = Const.MochigomaCountWidth * percent / 100;
                gap = Const.BoardKomadaiGap * percent / 100;
                // Stand count font sizes: 18 at 100%, 27 at 150%, 36 at 200%, 54 at 300% and 72 at
                // 400%.
                boardScaleInfos[i].MochigomaFontSize = 18 * percent / 100;

                // Scale 0 copies the current window, view and label geometry, so MakeScaleInfo has
                // to run while the view still has its 100% layout.
                if (i == 0)
                {
                    boardScaleInfos[i].WindowMinSize = Window.MinSize;
                    boardScaleInfos[i].BoardMarginV = Const.BoardMarginV;
                    boardScaleInfos[i].BoardMarginH = Const.BoardMarginH;
                    boardScaleInfos[i].BoardImageSize = masuImages[0].Size;
                    // The 100% square size equals the highlight image's size, so the image's
                    // dimensions decide the board pitch.
                    boardScaleInfos[i].KomaSize = highlightImage.Size;

                    boardScaleInfos[i].BoardViewSize = Bounds.Size;
                    boardScaleInfos[i].ModeLabelBounds = modeLabel.Frame;
                    boardScaleInfos[i].TebanLabelBounds = tebanLabel.Frame;
                    boardScaleInfos[i].ModeLabelFont = modeLabel.Font;
                    // The original splitter position is kept here; the other scales derive their
                    // splitter distance from it.
                    boardScaleInfos[i].SplitterDefaultDistance = mainViewController.GetOrgGraphSplitUpperHeight();
                }
                else
                {
                    // The 150% entry needs its own branch because percent / 100 is integer
                    // division and would give 1 instead of 1.5; it also uses the dedicated masu150
                    // grid image.
                    if (i == 1)
                    {
                        boardScaleInfos[i].BoardMarginV = 17;
                        boardScaleInfos[i].BoardMarginH = 16;
                        boardScaleInfos[i].BoardImageSize = masuImages[1].Size;
                        // The square is (base width - 1) * 1.5 by base height * 1.5; for a 40x44
                        // base square this gives 58.5x66.
                        CoreGraphics.CGSize komaSize = new CoreGraphics.CGSize((boardScaleInfos[0].KomaSize.Width - 1) * (NFloat)percent / 100, (boardScaleInfos[0].KomaSize.Height ) * (NFloat)percent / 100);
                        boardScaleInfos[i].KomaSize = komaSize;

                        // The view is the grid width plus, on each side, a square, the count
                        // column, the board-to-stand gap and the edge gap; the height is the grid
                        // plus two edge gaps.
                        int w = (int)boardScaleInfos[i].BoardImageSize.Width + 2 * ((int)komaSize.Width + boardScaleInfos[i].MochigomaNumWidth + gap + Const.EdgeGap);
                        int h = (int)boardScaleInfos[i].BoardImageSize.Height + 2 * Const.EdgeGap;

                        boardScaleInfos[i].BoardViewSize = new CoreGraphics.CGSize(w, h);
                    }
                    else
                    {
                        // At 200, 300 and 400 percent, percent / 100 is exactly 2, 3 and 4, so the
                        // integer factor scales the margins, grid, squares and view size without
                        // loss.
                        boardScaleInfos[i].BoardMarginV = Const.BoardMarginV * percent / 100;
                        boardScaleInfos[i].BoardMarginH = Const.BoardMarginH * percent / 100;
                        boardScaleInfos[i].BoardImageSize = new CoreGraphics.CGSize(boardScaleInfos[0].BoardImageSize.Width * (percent / 100), boardScaleInfos[0].BoardImageSize.Height * (percent / 100));
                        boardScaleInfos[i].KomaSize = new CoreGraphics.CGSize(boardScaleInfos[0].KomaSize.Width * (percent / 100), boardScaleInfos[0].KomaSize.Height * (percent / 100));

                        // Only the content inside the edge gaps is scaled. With a 600-point wide
                        // view and an edge gap of 10, 200% gives 580 * 2 + 20 = 1180.
                        int orgW = (int)Bounds.Width - 2 * Const.EdgeGap;
                        int orgH = (int)Bounds.Height - 2 * Const.EdgeGap;
                        int w = orgW * (percent / 100) + 2 * Const.EdgeGap;
                        int h = orgH * (percent / 100) + 2 * Const.EdgeGap;

                        boardScaleInfos[i].BoardViewSize = new CoreGraphics.CGSize(w, h);
                    }

                    // The window's minimum size grows by as much as the board view grows, so the
                    // enlarged board always fits.
                    boardScaleInfos[i].WindowMinSize = new CoreGraphics.CGSize(Window.MinSize.Width + (boardScaleInfos[i].BoardViewSize.Width - Bounds.Width),
                                                            Window.MinSize.Height + (boardScaleInfos[i].BoardViewSize.Height - Bounds.Height));
                    int orgGraphSplit = boardScaleInfos[0].SplitterDefaultDistance - 80;
                    // The splitter distance is the scale 0 distance minus 80, plus the extra board
                    // height, minus a further 80 for each step above scale 1; scale 2 therefore
                    // ends at base - 160 + growth.
                    boardScaleInfos[i].SplitterDefaultDistance = orgGraphSplit + (int)boardScaleInfos[i].BoardViewSize.Height - (int)boardScaleInfos[0].BoardViewSize.Height - 80 * (i - 1);
                }

                // Despite the name this is one square's size; each stand is one square plus the
                // count column wide and seven squares plus the vertical margin tall.
                CoreGraphics.CGSize boardSize = boardScaleInfos[i].KomaSize;
                CoreGraphics.CGSize komadaiSize = new CoreGraphics.CGSize(boardSize.Width + (NFloat)boardScaleInfos[i].MochigomaNumWidth, boardSize.Height * 7 + (NFloat)boardScaleInfos[i].BoardMarginV);


                // The gote stand sits at the left edge and ends where the board's grid ends
                // (EdgeGap + grid height), so its far edge lines up with BoardRect's bottom edge;
                // GetKomaPosition relies on this when it measures gote stand rows from
                // BoardRect.Bottom.
                boardScaleInfos[i].GoteKomadaiRect = new CoreGraphics.CGRect(Const.EdgeGap, Const.EdgeGap + boardScaleInfos[i].BoardImageSize.Height - komadaiSize.Height, komadaiSize.Width, komadaiSize.Height);
                // From left to right the layout is gote stand, gap, board, gap, sente stand; the
                // board and sente stand both start at EdgeGap vertically.
                boardScaleInfos[i].BoardRect = new CoreGraphics.CGRect(boardScaleInfos[i].GoteKomadaiRect.Right + gap, Const.EdgeGap, boardScaleInfos[i].BoardImageSize.Width, boardScaleInfos[i].BoardImageSize.Height);
                boardScaleInfos[i].SenteKomadaiRect = new CoreGraphics.CGRect(boardScaleInfos[i].BoardRect.Right + gap, Const.EdgeGap, komadaiSize.Width, komadaiSize.Height);
                // The two king stands are one square each, stacked from the gote stand's Top in
                // steps of one square height plus one point, gote king stand first.
                boardScaleInfos[i].GoteKingKomadaiRect = new CoreGraphics.CGRect(boardScaleInfos[i].GoteKomadaiRect.Left, boardScaleInfos[i].GoteKomadaiRect.Top - (boardSize.Height + 1), boardSize.Width, boardSize.Height);
                boardScaleInfos[i].SenteKingKomadaiRect = new CoreGraphics.CGRect(boardScaleInfos[i].GoteKomadaiRect.Left, boardScaleInfos[i].GoteKingKomadaiRect.Top - (boardSize.Height + 1), boardSize.Width, boardSize.Height);

                if (i > 0)
                {
                    // Zoomed labels keep the mode label's font face at the per-scale size, and sit
                    // right of the board, one square high.
                    boardScaleInfos[i].ModeLabelFont = NSFont.FromFontName(modeLabel.Font.FontName, fontSize);
                    boardScaleInfos[i].ModeLabelBounds = new CoreGraphics.CGRect(boardScaleInfos[i].BoardRect.Right + 1, boardScaleInfos[i].BoardViewSize.Height - (boardScaleInfos[i].BoardMarginV + boardSize.Height),
                                                                                  boardScaleInfos[i].BoardViewSize.Width - (boardScaleInfos[i].BoardRect.Right + 2), boardSize.Height);
                    // The turn label sits one square below the mode label; its x offset from the
                    // sente stand is gapForLabel, which is negative for every scale above 0, so
                    // the label starts to the right of the stand's left edge.
                    boardScaleInfos[i].TebanLabelBounds = new CoreGraphics.CGRect(boardScaleInfos[i].SenteKomadaiRect.Left - gapForLabel, boardScaleInfos[i].ModeLabelBounds.Top - boardSize.Height,
                                                                                   boardScaleInfos[i].BoardViewSize.Width - (boardScaleInfos[i].BoardRect.Right + gapForLabel), boardSize.Height);
                }
            }

            // 4 * 32 + 24 - 16 = 136 is the style 4 sente king slot; only this image is scaled
            // into entry 0 here, since the loader put style 4 originals only in entry 4.
            int komaIndex = 4 * 32 + 24 - 16;

            boardScaleInfos[0].KomaImages[komaIndex] = ImageUtil.MakeSizedImage(boardScaleInfos[4].KomaImages[komaIndex], boardScaleInfos[0].KomaSize);
            // The controller picks the active entry and passes it back through
            // SetCurrentBoardScaleInfo, which SetBoardParts then relies on.
            mainViewController.SetCurrentBoardScaleInfo();
        }

        /// <summary>
        /// Applies the active scale to the two labels and reallocates the images whose size depends
        /// on the view; call it after any scale change and before drawing.
        /// </summary>
        public void SetBoardParts()
        {
            NSTextField modeLabel = mainViewController.GetModeLabel();
            NSTextField tebanLabel = mainViewController.GetTebanLabel();

            modeLabel.Frame = currBoardScaleInfo.ModeLabelBounds;
            modeLabel.Font = currBoardScaleInfo.ModeLabelFont;
            tebanLabel.Frame = currBoardScaleInfo.TebanLabelBounds;
            tebanLabel.Font = currBoardScaleInfo.ModeLabelFont;

            // New blank images sized to the current Bounds, so a resized view is not drawn from
            // stale sizes; they stay blank until DrawCurrentImage and MakeMovingBackImage fill
            // them.
            currentImage = new NSImage(Bounds.Size);
            movingBackImage = new NSImage(Bounds.Size);
            movingKomaCountImage = new NSImage(currBoardScaleInfo.KomaSize);
        }

        public void SetCurrentBoardScaleInfo(BoardScaleInfo info)
        {
            currBoardScaleInfo = info;
        }

        public NSImage[] GetBoardImages()
        {
            return boardImages;
        }

        /// <summary>
        /// Builds scaled copies of the selected style's pieces for every scale the first time that
        /// style is used, so switching styles does not show oversized originals.
        /// </summary>
        public void MakeSizedKomaImageIfNeeded()
        {
            BoardScaleInfo[] boardScaleInfos = mainViewController.GetBoardScaleInfos();
            ViewPref viewPref = mainViewController.GetViewPref();
            // The range covers the style's offsets 1 to 31; for style 2 that is slots 65 to 95.
            int komaIndex = (int)viewPref.KomaType * 32 + 17 - 16;
            int komaIndexEnd = (int)viewPref.KomaType * 32 + 47 - 16;

            // Scale entry 1 acts as the marker: while its first slot for this style is empty, the
            // style has not been scaled yet.
            if (boardScaleInfos[1].KomaImages[komaIndex] == null)
            {
                int srcBoardScaleInfoIndex = 0;
                int startBoardScaleInfoIndex = 1;
                int endBoardScaleInfoIndex = 4;

                // For Ichimoji2 the originals come from entry 4 and are scaled into entries 0 to
                // 3; every other style is scaled from entry 0 into entries 1 to 4.
                if (viewPref.KomaType == KomaType.Ichimoji2)
                {
                    srcBoardScaleInfoIndex = 4;
                    startBoardScaleInfoIndex = 0;
                    endBoardScaleInfoIndex = 3;
                }

                for (int i = startBoardScaleInfoIndex; i <= endBoardScaleInfoIndex; i++)
                {
                    for (int j = komaIndex; j <= komaIndexEnd; j++)
                    {
                        // Empty slots in the range, such as offset 16 which no image occupies, are
                        // skipped.
                        if (boardScaleInfos[srcBoardScaleInfoIndex].KomaImages[j] != null)
                            boardScaleInfos[i].KomaImages[j] = ImageUtil.MakeSizedImage(boardScaleInfos[srcBoardScaleInfoIndex].KomaImages[j], boardScaleInfos[i].KomaSize);
                    }
                }

            }
        }

        /// <summary>
        /// Rebuilds the pieceless background at the current Bounds size; call it again after
        /// rotation, a scale change, a board or grid change, or a board-mode change, because edit
        /// mode adds the king stands.
        /// </summary>
        public void MakeBaseImage()
        {
            BoardScaleInfo[] boardScaleInfos = mainViewController.GetBoardScaleInfos();
            ViewPref viewPref = mainViewController.GetViewPref();
            CoreGraphics.CGRect src;

            baseImage = new NSImage(Bounds.Size);
            // The source rects take the top-left part of the board texture at 100% stand and grid
            // size, so zoomed layouts stretch the texture rather than tiling it.
            src = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, boardScaleInfos[0].GoteKomadaiRect.Size);
            CoreGraphics.CGRect src2 = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, boardScaleInfos[0].BoardImageSize);

            baseImage.LockFocus();

            // ボード、駒台、マス目の順に描く
            boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.GoteKomadaiRect, src, NSCompositingOperation.SourceOver, 1);
            boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.SenteKomadaiRect, src, NSCompositingOperation.SourceOver, 1);
            boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.BoardRect, src2, NSCompositingOperation.SourceOver, 1);

            // Only scale number 1 uses the 150% grid; all other scales stretch the 100% grid to
            // BoardRect.
            int masuIndex = (mainViewController.boardScaleNum == 1) ? 1 : 0;
            CoreGraphics.CGRect masu = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, boardScaleInfos[masuIndex].BoardImageSize);
            (isBoardViewRotated ? rotatedMasuImages[masuIndex] : masuImages[masuIndex]).Draw(currBoardScaleInfo.BoardRect, masu, NSCompositingOperation.SourceOver, 1);

            // 盤面編集モードの場合は玉台も描く
            if (boardMode == BoardMode.Edit)
            {
                // Each king stand is filled with a square-sized part of the same board texture,
                // then both king-name labels are drawn beside them.
                src = new CoreGraphics.CGRect(CoreGraphics.CGPoint.Empty, boardScaleInfos[0].KomaSize);
                boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.SenteKingKomadaiRect, src, NSCompositingOperation.SourceOver, 1);
                boardImages[viewPref.BoardNum].Draw(currBoardScaleInfo.GoteKingKomadaiRect, src, NSCompositingOperation.SourceOver, 1);

                DrawKingName(true);
                DrawKingName(false);
            }

            // Unlocking focus ends drawing into baseImage; the code between LockFocus and
            // UnlockFocus draws into it.
            baseImage.UnlockFocus();
        }

        /// <summary>
        /// Rotation changes every square position, so both the background (its grid image) and the
        /// full position are redrawn.
        /// </summary>
        public void RotateBoardView()
        {
            isBoardViewRotated = !isBoardViewRotated;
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

        public CoreGraphics.CGColor GetBackgroundColor()
        {
            return Layer.BackgroundColor;
        }

        /// <summary>
        /// Use this when the background itself changed; DrawCurrentImage alone keeps the old
        /// baseImage.
        /// </summary>
        public void RedrawCurrentImage()
        {
            MakeBaseImage();
            DrawCurrentImage();
        }

        /// <summary>
        /// Draws the controller's current position and last move and repaints the whole layer.
        /// </summary>
        public void DrawCurrentImage()
        {
            Kyokumen kyokumen = mainViewController.GetKyokumen();
            Te te = mainViewController.GetCurrentTe();

            DrawCurrentImage(kyokumen, te, true);
        }

        /// <summary>
        /// Draws the previous position into currentImage without repainting, and returns the
        /// previous move's highlight rect so the caller can invalidate it.
        /// </summary>
        private CoreGraphics.CGRect MakeCurrentImageForReverse()
        {
            Kyokumen prevKyokumen = mainViewController.GetPrevKyokumen();
            Te prevTe = mainViewController.GetPrevTe();

            return DrawCurrentImage(prevKyokumen, prevTe, false);
        }

        /// <summary>
        /// Recomposes currentImage from scratch: background, highlight, all 81 squares, stand
        /// pieces and, in edit mode, kings not on the board. It returns the highlighted rect, or
        /// Empty when nothing was highlighted.
        /// </summary>
        public CoreGraphics.CGRect DrawCurrentImage(Kyokumen kyokumen, Te te, bool redraw)
        {
            currentImage.LockFocus();

            // Copy mode replaces every pixel, so nothing from the previous composite survives.
            baseImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1);

            ViewPref viewPref = mainViewController.GetViewPref();
            CoreGraphics.CGRect invalidRect = CoreGraphics.CGRect.Empty;

            // The highlight is drawn before the pieces so the piece on the destination square
            // covers it; null moves have no square to mark.
            if (viewPref.HighlightLastMove && te != null && !te.IsNullMove)
            {
                invalidRect = GetMasuRect(te.ToSuji, te.ToDan);
                highlightImage.Draw(invalidRect);
            }

            for (byte suji = 1; suji <= 9; suji++)
            {
                for (byte dan = 1; dan <= 9; dan++)
                {
                    byte koma = kyokumen.GetKoma(suji, dan);

                    if (koma != 0)
                    {
                        CoreGraphics.CGRect komaRect = GetMasuRect(suji, dan);
                        GetKomaImage(koma).Draw(komaRect);
                    }
                }
            }

            foreach (byte koma in mochigomaKindArray)
            {
                int count = kyokumen.CountMochigoma(koma);

                if (count > 0)
                {
                    // In edit mode a kind carried as a stack (count 2 or more) is left off its
                    // stand so the stack seems to be lifted in full.
                    if (boardMode != BoardMode.Edit || koma != moveKomaInfo.MovingKoma || moveKomaInfo.MovingKomaCount < 2)
                    {
                        DrawMochigoma(koma, count);
                    }
                }
            }

            if (boardMode == BoardMode.Edit)
            {
                // When rotated, each side's king is drawn in the other stand's rect, so the stand
                // nearest a player still holds that player's king.
                CoreGraphics.CGRect senteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CoreGraphics.CGRect goteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;

                // A king goes onto its stand only while it is absent from the board; 40 and 24 are
                // the values the code treats as the two kings.
                if (!kyokumen.KomaOnBoard(40))
                {
                    GetKomaImage(40).Draw(goteKingKomadaiRect);
                }

                if (!kyokumen.KomaOnBoard(24))
                {
                    GetKomaImage(24).Draw(senteKingKomadaiRect);
                }
            }

            currentImage.UnlockFocus();

            // With redraw false the caller must invalidate the changed area itself, as
            // MakeMovingBackImageForReverse does.
            if (redraw)
            {
                Layer.SetNeedsDisplay();
            }

            return invalidRect;
        }

        /// <summary>
        /// Applies a move that the position already holds; CaptureToAddedKoma gives the stand piece
        /// the capture added, if any, so its slot is refreshed too.
        /// </summary>
        public void UpdateCurrentImage(Te te)
        {
            byte addedKoma = te.CaptureToAddedKoma();

            UpdateCurrentImage(te.From, te.To, te.Piece, addedKoma);
        }

        /// <summary>
        /// Incremental version of DrawCurrentImage: it redraws only the squares and stand slots the
        /// move touched, reading piece values and counts from the already-updated position, so call
        /// it after the position changes.
        /// </summary>
        private void UpdateCurrentImage(int from, int to, byte koma, byte addedKoma)
        {
            Kyokumen kyokumen = mainViewController.GetKyokumen();

            currentImage.LockFocus();

            #region Erase old image
            MakeGamePref makeGamePref = mainViewController.GetMakeGamePref();
            int tesu = mainViewController.GetTesu();

            // Only in match mode, or in game-making mode without branching, is the old last-move
            // highlight removed, because the new move's highlight is added below.
            if (boardMode == BoardMode.Match || (boardMode == BoardMode.MakeGame && !makeGamePref.MakeBranch))
            {
                if (tesu > 1)
                {
                    // The move before the current one (index tesu - 1) is at tesu - 2; its
                    // destination is redrawn from the background and its piece to clear the
                    // highlight.
                    Te lastMove = mainViewController.GetMoveList()[tesu - 2];

                    // Skipped when both moves end on the same square, since that square is redrawn
                    // later in this method anyway.
                    if (lastMove.To != to)
                    {
                        CoreGraphics.CGRect lastMasuRect = GetMasuRect(lastMove.ToSuji, lastMove.ToDan);
                        baseImage.Draw(lastMasuRect, lastMasuRect, NSCompositingOperation.SourceOver, 1);

                        byte lastKoma = kyokumen.GetKoma(lastMove.To);
                        GetKomaImage(lastKoma).Draw(lastMasuRect);
                    }
                }
            }

            // Locations are packed as suji * 16 + dan; for example 0x76 (118) gives suji 7, dan 6.
            // Suji 0 and 10 are the stands and suji 11 the king stands.
            int fromSuji = from / 16;
            int fromDan = from % 16;

            // 着手した駒の移動前位置を消す
            if (fromSuji >= 1 && fromSuji <= 9)
            {
                // The square the piece left is reset to the background.
                CoreGraphics.CGRect movingFromRect = GetMasuRect(fromSuji, fromDan);
                baseImage.Draw(movingFromRect, movingFromRect, NSCompositingOperation.SourceOver, 1);
            }
            else if (fromSuji == 0 || fromSuji == 10)
            {
                // A stand slot is redrawn with its new count, or cleared when the count is 0,
                // unless in edit mode the kind is still carried as a stack.
                if (boardMode != BoardMode.Edit || koma != moveKomaInfo.MovingKoma || moveKomaInfo.MovingKomaCount < 2)
                {
                    int count = kyokumen.CountMochigoma(koma);
                    DrawMochigoma(koma, count);
                }
            }
            else if (fromSuji == 11)
            {
                // King stand dan 1 is the sente king and dan 2 the gote king; both rects swap when
                // the board is rotated.
                CoreGraphics.CGRect senteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CoreGraphics.CGRect goteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;

                if (fromDan == 1)
                {
                    baseImage.Draw(senteKingKomadaiRect, senteKingKomadaiRect, NSCompositingOperation.SourceOver, 1);
                }
                else if (fromDan == 2)
                {
                    baseImage.Draw(goteKingKomadaiRect, goteKingKomadaiRect, NSCompositingOperation.SourceOver, 1);
                }
            }

            int toSuji = to / 16;
            int toDan = to % 16;

            // 移動先を消し、着手した駒を表示する
            if (toSuji >= 1 && toSuji <= 9)
            {
                // The piece is read from the position instead of using koma, so a promotion made
                // by the move shows up.
                byte koma2 = kyokumen.GetKoma(toSuji, toDan);

                CoreGraphics.CGRect movingToRect = GetMasuRect(toSuji, toDan);
                baseImage.Draw(movingToRect, movingToRect, NSCompositingOperation.SourceOver, 1);

                ViewPref viewPref = mainViewController.GetViewPref();

                // The new highlight goes under the piece, the same order DrawCurrentImage uses.
                if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame)
                {
                    if (viewPref.HighlightLastMove)
                    {
                        highlightImage.Draw(movingToRect);
                    }
                }

                GetKomaImage(koma2).Draw(movingToRect);
            }
            else if (toSuji == 0 || toSuji == 10)
            {
                // Kings are never drawn into a piece stand slot.
                if (koma != 24 && koma != 40)
                {
                    byte n = Koma.KomaKindNormal(koma);
                    // The kind is reduced to its unpromoted form and given the side bit of the
                    // target stand: suji 0 gets 16 and suji 10 gets 32, so a promoted piece
                    // dropped on a stand shows as its base kind.
                    n |= (byte)(toSuji == 0 ? 16 : 32);
                    int count = kyokumen.CountMochigoma(n);

                    DrawMochigoma(n, count);
                }
            }
            else if (toSuji == 11)
            {
                CoreGraphics.CGRect senteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CoreGraphics.CGRect goteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;

                if (toDan == 1)
                {
                    GetKomaImage(24).Draw(senteKingKomadaiRect);
                }
                else if (toDan == 2)
                {
                    GetKomaImage(40).Draw(goteKingKomadaiRect);
                }
            }

            // A capture increased the capturing side's stand count, so that slot is refreshed too.
            if (addedKoma != 0)
            {
                int count = kyokumen.CountMochigoma(addedKoma);
                DrawMochigoma(addedKoma, count);
            }
            #endregion

            currentImage.UnlockFocus();
        }

        /// <summary>
        /// The slot is style * 32 + value - 16; for example Fu 17 in style 0 is slot 1, and 34 in
        /// style 1 is slot 50.
        /// </summary>
        private NSImage GetKomaImage(byte koma)
        {
            ViewPref viewPref = mainViewController.GetViewPref();

            if (isBoardViewRotated == false)
            {
                return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + koma - 16];
            }
            else
            {
                // When rotated, the two kings map to the other side's king images (offsets 45 and
                // 29) so each keeps its own king glyph in the flipped colour.
                if (koma == 24)
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + 37 + 8 - 16];
                }
                else if (koma == 40)
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + 21 + 8 - 16];
                }
                else if (Koma.IsSente(koma))
                {
                    // Other rotated pieces take the opposite colour's image of the same kind: a
                    // sente value v uses slot v + 16 - 16 + 16 (the gote image), and a gote value
                    // uses v - 32 (the sente image).
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + koma];
                }
                else
                {
                    return currBoardScaleInfo.KomaImages[(int)viewPref.KomaType * 32 + koma - 32];
                }
            }
        }

        /// <summary>
        /// Draws the carried count centred in blue in a one-square image; DrawLayer puts it just
        /// right of the carried piece.
        /// </summary>
        private void MakeMovingKomaCountImage()
        {
            movingKomaCountImage = new NSImage(currBoardScaleInfo.KomaSize);
            movingKomaCountImage.LockFocus();

            CoreGraphics.CGRect drawingRect;
            var attrStr = StringUtil.MakeString(moveKomaInfo.MovingKomaCount.ToString(), "Arial", currBoardScaleInfo.MochigomaFontSize,
                                                NSColor.Blue, NSTextAlignment.Center, movingKomaCountImage.AlignmentRect, out drawingRect);
            attrStr.DrawString(drawingRect);
            movingKomaCountImage.UnlockFocus();
        }

        /// <summary>
        /// 着手をする前のCurrentImageを元に、駒が移動をしている際に見えてはならない部分を消して新たなImageを作成する。
        /// 消した駒の領域を返す。
        /// </summary>
        /// <param name="suji">駒の筋</param>
        /// <param name="dan">駒の段</param>
        /// <param name="koma">駒の種類</param>
        /// <param name="multiKoma">複数枚の持ち駒をまとめて動かすならtrue</param>
        private CoreGraphics.CGRect MakeMovingBackImage(int suji, int dan, byte koma, bool multiKoma)
        {
            movingBackImage.LockFocus();

            // 複数の駒を動かすのと、駒画像の背景が透明でないものがあるため、一度現在の画像を描画しておく
            currentImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1);

            // Stays Empty if suji is outside every handled range; the caller stores the result as
            // the first previous-position rect.
            CoreGraphics.CGRect rect = CoreGraphics.CGRect.Empty;

            if (suji >= 1 && suji <= 9)
            {
                rect = GetMasuRect(suji, dan);
                baseImage.Draw(rect, rect, NSCompositingOperation.SourceOver, 1);
            }
            else if (suji == 0 || suji == 10)
            {
                int count = mainViewController.GetKyokumen().CountMochigoma(koma);
                // For a single piece the slot is redrawn with one fewer; for a whole stack, count
                // 0 restores only the slot's background. The returned slot-plus-count rect is the
                // area to repaint.
                rect = DrawMochigoma(koma, multiKoma ? 0 : count - 1);
            }
            else if (suji == 11)
            {
                // The lifted king's stand is restored from the background, with the sente and gote
                // rects swapped when rotated.
                CoreGraphics.CGRect senteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.SenteKingKomadaiRect : currBoardScaleInfo.GoteKingKomadaiRect;
                CoreGraphics.CGRect goteKingKomadaiRect = !isBoardViewRotated ? currBoardScaleInfo.GoteKingKomadaiRect : currBoardScaleInfo.SenteKingKomadaiRect;

                if (dan == 1)
                {
                    rect = senteKingKomadaiRect;
                }
                else if (dan == 2)
                {
                    rect = goteKingKomadaiRect;
                }

                baseImage.Draw(rect, rect, NSCompositingOperation.SourceOver, 1);
            }

            movingBackImage.UnlockFocus();

            return rect;
        }

        /// <summary>
        /// For replaying backwards: currentImage is rebuilt for the previous position, then the
        /// piece is erased at the given square; for stands, the slot is redrawn with the previous
        /// position's full count.
        /// </summary>
        private CoreGraphics.CGRect MakeMovingBackImageForReverse(int suji, int dan, byte koma)
        {
            // Rebuilding currentImage here removes the newer move's piece placement before the
            // back image copies it.
            CoreGraphics.CGRect invalidRect = MakeCurrentImageForReverse();

            movingBackImage.LockFocus();

            // 複数の駒を動かすのと、駒画像の背景が透明でないものがあるため、一度現在の画像を描画しておく
            currentImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1);

            CoreGraphics.CGRect rect = GetMasuRect(suji, dan);

            if (suji >= 1 && suji <= 9)
            {
                baseImage.Draw(rect, rect, NSCompositingOperation.SourceOver, 1);
            }
            else
            {
                int count = mainViewController.GetKyokumen().CountMochigoma(koma);
                rect = DrawMochigoma(koma, count);
            }

            movingBackImage.UnlockFocus();

            // The previous move's highlight square changed without a repaint, so it is invalidated
            // separately.
            if (!invalidRect.IsEmpty)
            {
                Layer.SetNeedsDisplayInRect(invalidRect);
            }

            return rect;
        }

        /// <summary>
        /// Shows, while carrying in edit mode, the piece Koma.OppositePromoteKoma derives from the
        /// Shift and Control state; only the image changes, and the edit itself takes the key flags
        /// from moveKomaInfo.
        /// </summary>
        private void ChangeMovingKomaImageWithKey(bool redraw)
        {
            byte koma = Koma.OppositePromoteKoma(moveKomaInfo.MovingKoma, moveKomaInfo.IsShiftDown, moveKomaInfo.IsControlDown);
            movingKomaImage = GetKomaImage(koma);

            if (redraw)
            {
                // Repaints the last invalid rect through DrawLayer's moving-piece path so the new
                // image appears without waiting for the mouse to move.
                moveKomaInfo.RedrawInvalidRect = true;
                Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
            }
        }

        /// <summary>
        /// 盤上の筋、段から描画する位置を取得
        /// </summary>
        /// <param name="suji">筋</param>
        /// <param name="dan">段</param>
        private CoreGraphics.CGRect GetMasuRect(int suji, int dan)
        {
            CoreGraphics.CGRect rect = CoreGraphics.CGRect.Empty;

            if (suji >= 1 && suji <= 9)
            {
                // Unrotated, suji counts leftwards from the grid's right margin and dan 9 is row
                // 0; rotated, suji 1 is at xIndex 9 and dan 1 is row 0.
                int xIndex = isBoardViewRotated ? 10 - suji : suji;
                int yIndex = (isBoardViewRotated) ? dan - 1 : 9 - dan;

                // For example, unrotated suji 1, dan 1 gives x = Right - MarginH - width and y =
                // Top + MarginV + 8 * height.
                rect = new CoreGraphics.CGRect(currBoardScaleInfo.BoardRect.Right - currBoardScaleInfo.BoardMarginH - currBoardScaleInfo.KomaSize.Width * xIndex,
                                               currBoardScaleInfo.BoardRect.Top + currBoardScaleInfo.BoardMarginV + currBoardScaleInfo.KomaSize.Height * yIndex,
                                               currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }
            else if ((!isBoardViewRotated && suji == 0) || (isBoardViewRotated && suji == 10))
            {
                // Suji 0 unrotated, or 10 rotated, maps to the sente stand: dan 1 at the row next
                // to the margin, up to dan 7.
                rect = new CoreGraphics.CGRect(currBoardScaleInfo.SenteKomadaiRect.Left, currBoardScaleInfo.SenteKomadaiRect.Top + currBoardScaleInfo.BoardMarginV + currBoardScaleInfo.KomaSize.Height * (dan - 1),
                                               currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }
            else if ((!isBoardViewRotated && suji == 10) || (isBoardViewRotated && suji == 0))
            {
                // The other stand numbers rows the opposite way, 7 - dan, so dan 7 is at its Top
                // and dan 1 is six rows further.
                rect = new CoreGraphics.CGRect(currBoardScaleInfo.GoteKomadaiRect.Left, currBoardScaleInfo.GoteKomadaiRect.Top + currBoardScaleInfo.KomaSize.Height * (7 - dan),
                                               currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }

            // Any other suji returns Empty.
            return rect;
        }

        /// <summary>
        /// ウィンドウ上のマウスの位置から盤上の筋、段を取得
        /// </summary>
        /// <param name="includeNumSpace">駒台の枚数表示部分も範囲内とするかどうか</param>
        private bool GetKomaPosition(CoreGraphics.CGPoint mousePt, bool includeNumSpace, out int suji, out int dan)
        {
            // Returns suji/dan in the same encoding that GetMasuRect and the move packing use: 1
            // to 9 for the board, 0 or 10 for stands, 11 for king stands in edit mode. Both are
            // reset to 0 when no area matches.
            suji = 0; dan = 0;
            bool result = false;

            // Distances are measured from the grid's right margin and bottom edge, so they grow
            // toward suji 9 and dan 9.
            int X = (int)currBoardScaleInfo.BoardRect.Right - (currBoardScaleInfo.BoardMarginH + 1) - (int)mousePt.X;
            int Y = (int)currBoardScaleInfo.BoardRect.Bottom - currBoardScaleInfo.BoardMarginV - (int)mousePt.Y;

            // Negative offsets are rejected before division, because integer division truncates
            // toward zero and would turn -30 / 40 into 0, which is a valid suji 1.
            if (X >= 0 && Y >= 0)
            {
                // With 40-point squares, X = 95 gives suji 95 / 40 + 1 = 3.
                suji = X / (int)currBoardScaleInfo.KomaSize.Width + 1;
                dan = Y / (int)currBoardScaleInfo.KomaSize.Height + 1;

                if (suji >= 1 && suji <= 9 && dan >= 1 && dan <= 9)
                {
                    // Rotation mirrors both axes, so suji 2, dan 3 on screen becomes 8, 7.
                    if (isBoardViewRotated)
                    {
                        suji = 10 - suji;
                        dan = 10 - dan;
                    }

                    result = true;
                }
            }

            if (!result)
            {
                suji = 0; dan = 0;
                CoreGraphics.CGRect senteRect = currBoardScaleInfo.SenteKomadaiRect;
                CoreGraphics.CGRect goteRect = currBoardScaleInfo.GoteKomadaiRect;

                // Without the count column, hits count only over the column of seven piece slots,
                // not over the count text beside them.
                if (!includeNumSpace)
                {
                    senteRect = new CoreGraphics.CGRect(currBoardScaleInfo.SenteKomadaiRect.Left, currBoardScaleInfo.SenteKomadaiRect.Top + currBoardScaleInfo.BoardMarginV, currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height * 7);
                    goteRect = new CoreGraphics.CGRect(currBoardScaleInfo.GoteKomadaiRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height * 7));
                }

                if (senteRect.Contains(mousePt))
                {
                    suji = (isBoardViewRotated) ? 10 : 0;
                    // Sente stand rows run from Top + MarginV; the row number is the dan, and
                    // values above 7 are rejected.
                    dan = ((int)mousePt.Y - ((int)currBoardScaleInfo.SenteKomadaiRect.Top + currBoardScaleInfo.BoardMarginV)) / (int)currBoardScaleInfo.KomaSize.Height + 1;

                    if (dan <= 7)
                    {
                        result = true;
                    }
                }
                else if (goteRect.Contains(mousePt))
                {
                    suji = (isBoardViewRotated) ? 0 : 10;
                    // Gote stand rows reuse Y, measured from BoardRect.Bottom; this works because
                    // MakeScaleInfo makes that stand's far edge line up with the board's.
                    dan = Y / (int)currBoardScaleInfo.KomaSize.Height + 1;

                    if (dan <= 7)
                    {
                        result = true;
                    }
                }
                else if (boardMode == BoardMode.Edit)
                {
                    // King stands only take hits in edit mode. Dan 1 is the sente king's stand and
                    // dan 2 the gote king's, with the rects swapped when rotated.
                    if ((currBoardScaleInfo.SenteKingKomadaiRect.Contains(mousePt) && !isBoardViewRotated) ||
                         (currBoardScaleInfo.GoteKingKomadaiRect.Contains(mousePt) && isBoardViewRotated))
                    {
                        suji = 11; dan = 1;   // 玉台はsuji 11、dan 1, 2とする
                        result = true;
                    }
                    else if ((currBoardScaleInfo.GoteKingKomadaiRect.Contains(mousePt) && !isBoardViewRotated) ||
                              (currBoardScaleInfo.SenteKingKomadaiRect.Contains(mousePt) && isBoardViewRotated))
                    {
                        suji = 11; dan = 2;
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 先手後手のキング（玉or王将）の名前を描く
        /// </summary>
        private void DrawKingName(bool isSente)
        {
            // The label is drawn into whichever image has focus; MakeBaseImage calls this while
            // drawing baseImage.
            string kingName = (isSente) ? Properties.Resources.SenteKing : Properties.Resources.GoteKing;
            CoreGraphics.CGRect baseRect;

            // The sente label sits beside the sente king stand unless rotated, when the two labels
            // swap places to match the swapped kings.
            if (isSente && !isBoardViewRotated || !isSente && isBoardViewRotated)
            {
                baseRect = new CoreGraphics.CGRect(currBoardScaleInfo.SenteKingKomadaiRect.Right, currBoardScaleInfo.SenteKingKomadaiRect.Top,
                                                   currBoardScaleInfo.BoardRect.Left - currBoardScaleInfo.SenteKingKomadaiRect.Right, currBoardScaleInfo.KomaSize.Height);
            }
            else
            {
                baseRect = new CoreGraphics.CGRect(currBoardScaleInfo.GoteKingKomadaiRect.Right, currBoardScaleInfo.GoteKingKomadaiRect.Top,
                                                     currBoardScaleInfo.BoardRect.Left - currBoardScaleInfo.GoteKingKomadaiRect.Right, currBoardScaleInfo.KomaSize.Height);
            }

            CoreGraphics.CGRect drawingRect;
            var attrStr = StringUtil.MakeString(kingName, "Arial", currBoardScaleInfo.KingLabelFontSize, NSColor.Black, NSTextAlignment.Center, baseRect, out drawingRect);
            attrStr.DrawString(drawingRect);
        }

        /// <summary>
        /// 駒台の駒と持ち駒数を描く
        /// </summary>
        /// <param name="koma">駒の種類</param>
        /// <param name="komaCount">枚数</param>
        /// <returns>描いた領域</returns>
        private CoreGraphics.CGRect DrawMochigoma(byte koma, int komaCount)
        {
            // Draws into the image that currently has focus, so callers must LockFocus first. It
            // returns the slot-plus-count rect, or Empty when the slot rect is Empty.
            CoreGraphics.CGRect komaRect = GetMochigomaRect(koma);

            if (komaRect == CoreGraphics.CGRect.Empty)
            {
                return komaRect;
            }

            int percent = currBoardScaleInfo.Percent;
            // The count column is narrowed by a right inset: 2 at 100%, 3 + 2 = 5 at 150%, 4 + 2 =
            // 6 at 200%, 8 at 300% and 10 at 400%.
            int gap = percent / 50 + (percent > 100 ? 2 : 0);

            CoreGraphics.CGRect numRect = new CoreGraphics.CGRect(komaRect.Right, komaRect.Top, currBoardScaleInfo.MochigomaNumWidth - gap, komaRect.Height);
            CoreGraphics.CGRect union = CoreGraphics.CGRect.Union(komaRect, numRect);
            // The slot and its count are first reset to the background, so a count of 0 leaves an
            // empty slot.
            baseImage.Draw(union, union, NSCompositingOperation.SourceOver, 1);

            if (komaCount > 0)
            {
                GetKomaImage(koma).Draw(komaRect);

                CoreGraphics.CGRect drawingRect;
                var attrStr = StringUtil.MakeString(komaCount.ToString(), "Arial", currBoardScaleInfo.MochigomaFontSize, NSColor.Black, NSTextAlignment.Right, numRect, out drawingRect);
                attrStr.DrawString(drawingRect);
            }

            return union;
        }

        /// <summary>
        /// 駒台の駒と枚数を消して地の背景のみに戻す
        /// </summary>
        /// <param name="koma">駒</param>
        private void EraseMochigoma(byte koma)
        {
            // Unlike DrawMochigoma this locks currentImage itself, and it clears the full count
            // width without the inset.
            CoreGraphics.CGRect rect = GetMochigomaRect(koma);
            CoreGraphics.CGRect numRect = new CoreGraphics.CGRect(rect.Right, rect.Top, currBoardScaleInfo.MochigomaNumWidth, rect.Height);
            CoreGraphics.CGRect union = CoreGraphics.CGRect.Union(rect, numRect);

            currentImage.LockFocus();
            baseImage.Draw(union, union, NSCompositingOperation.SourceOver, 1);
            currentImage.UnlockFocus();
        }

        /// <summary>
        /// 駒台の駒の描画場所を取得
        /// </summary>
        private CoreGraphics.CGRect GetMochigomaRect(byte koma)
        {
            // The array position gives the slot; the loop stops at the first matching value.
            int index = 0;

            foreach (byte mochigomaKind in mochigomaKindArray)
            {
                if (mochigomaKind == koma)
                {
                    break;
                }

                index += 1;
            }

            CoreGraphics.CGRect rect = CoreGraphics.CGRect.Empty;

            // Array positions 0 to 6 are sente kinds. They go to the sente stand rect unless
            // rotated; positions 7 to 13 take the other stand.
            if (index < 7 && !isBoardViewRotated || index >= 7 && isBoardViewRotated)
            {
                // A gote kind on the sente-stand rect (rotated) uses 13 - index, so value 39 at
                // position 7 lands in row 6.
                int num = (index < 7) ? index : 13 - index;
                rect = new CoreGraphics.CGRect(currBoardScaleInfo.SenteKomadaiRect.Left, currBoardScaleInfo.SenteKomadaiRect.Top + currBoardScaleInfo.BoardMarginV + currBoardScaleInfo.KomaSize.Height * num,
                                               currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }
            else if (index < 7 && isBoardViewRotated || index >= 7 && !isBoardViewRotated)
            {
                // For example, unrotated 39 (position 7) takes row 0 of the gote stand, and
                // rotated 17 (position 0) takes row 6.
                int num = (index < 7) ? 6 - index : index - 7;
                rect = new CoreGraphics.CGRect(currBoardScaleInfo.GoteKomadaiRect.Left, currBoardScaleInfo.GoteKomadaiRect.Top + currBoardScaleInfo.KomaSize.Height * num,
                                               currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
            }

            return rect;
        }

    #endregion DrawingMethods

    #region DrawLayerMethods
        /// <summary>
        /// Exported under the CALayer delegate selector; it is called whenever SetNeedsDisplay or
        /// SetNeedsDisplayInRect marks the layer dirty.
        /// </summary>
        [Export("drawLayer:inContext:")]
        public void DrawLayer(CALayer layer, CoreGraphics.CGContext context)
        {
            NSGraphicsContext.GlobalSaveGraphicsState();
            // Wraps the layer's Core Graphics context as the current AppKit context so
            // NSImage.Draw paints into the layer; the global save and restore around it keep the
            // previous context.
            NSGraphicsContext.CurrentContext = NSGraphicsContext.FromGraphicsPort(context, true);

            // A pending moving-piece frame takes this path once; the flag is cleared at the end so
            // the next mouse event can queue another frame.
            if (moveKomaInfo.RedrawInvalidRect)
            {
                // Set when a piece is picked up or an edit drop keeps carrying; the full
                // currentImage is painted once first, and the flag is cleared so later frames skip
                // this step.
                if (moveKomaInfo.RedrawCurrentImageWithInvalidRect)
                {
                    currentImage.Draw(currentImage.AlignmentRect, currentImage.AlignmentRect, NSCompositingOperation.SourceOver, 1);
                    moveKomaInfo.RedrawCurrentImageWithInvalidRect = false;
                }

                // Inset by -1 grows the rect by one point on each side before the background under
                // the old and new piece positions is restored.
                CoreGraphics.CGRect invalidRect = moveKomaInfo.InvalidRect.Inset(-1, -1);

                movingBackImage.Draw(invalidRect, invalidRect, NSCompositingOperation.SourceOver, 1);
                // The carried piece is drawn at MovingKomaRect over the restored background; it is
                // not written into any offscreen image.
                movingKomaImage.Draw(moveKomaInfo.MovingKomaRect, movingKomaImage.AlignmentRect, NSCompositingOperation.SourceOver, 1);

                // For an edit-mode stack, the count image is drawn one square to the right of the
                // carried piece, matching the double-width invalid rect the mouse handlers
                // compute.
                if (boardMode == BoardMode.Edit && moveKomaInfo.MovingKomaCount > 1)
                {
                    CoreGraphics.CGRect destRect = new CoreGraphics.CGRect(new CoreGraphics.CGPoint(moveKomaInfo.MovingKomaRect.Right, moveKomaInfo.MovingKomaRect.Top), currBoardScaleInfo.KomaSize);
                    movingKomaCountImage.Draw(destRect, movingKomaCountImage.AlignmentRect, NSCompositingOperation.SourceOver, 1);
                }

                moveKomaInfo.RedrawInvalidRect = false;
            }
            else
            {
                // With no pending moving-piece frame, the whole composite is copied.
                currentImage.Draw(currentImage.AlignmentRect, currentImage.AlignmentRect, NSCompositingOperation.SourceOver, 1);
            }

            NSGraphicsContext.GlobalRestoreGraphicsState();
        }
    #endregion DrawLayerMethods

        /// <summary>
        /// Picks up a piece: it checks the mode, whose turn it is and the hit area, then records
        /// the source in moveKomaInfo and builds the back image. Carrying starts only once
        /// MouseDragged or MouseUp follows.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            CoreGraphics.CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);

            // トップ画面などではボードが出ていないので
            if (boardMode != BoardMode.Match && boardMode != BoardMode.Edit && boardMode != BoardMode.MakeGame && boardMode != BoardMode.Analyze)
            {
                return;
            }

            Kyokumen kyokumen = mainViewController.GetKyokumen();

            if (boardMode == BoardMode.Match)
            {
                MatchInfo matchInfo = mainViewController.MatchInfo;

                // 人間の手番でない場合は駒を動かしてはならない
                if (matchInfo.MatchType == MatchType.EngineToEngine || matchInfo.MatchType == MatchType.EngineToNetwork ||
                    (matchInfo.MatchType == MatchType.HumanToEngine && mainViewController.IsWaiting()) ||
                    (matchInfo.MatchType == MatchType.HumanToNetwork && mainViewController.GetNetworkStatus() != NetworkStatus.Playing) ||
                    (matchInfo.MatchType == MatchType.HumanToNetwork && !matchInfo.IsP2P && !mainViewController.ResignButtonEnabled()))
                {
                    return;
                }

                // A human may only move for the side to move, and only if that side's player type
                // is Human.
                if ((kyokumen.IsTurnSente && matchInfo.SentePlayerType != PlayerType.Human) || (kyokumen.IsTurnGote && matchInfo.GotePlayerType != PlayerType.Human))
                {
                    return;
                }


            }

            if (boardMode == BoardMode.Analyze)
            {
                // In analysis mode the controller decides whether the position may be changed now.
                if (!mainViewController.IsAnalyzePositionChangeable())
                {
                    return;
                }
            }

            // A second click during click-to-move is ignored here; MouseUp handles the drop.
            if (IsKomaMovingWithMouse())
            {
                return;
            }

            // 将棋盤・先後の駒台・玉台のいずれでもなければ駒を動かせない
            if (!currBoardScaleInfo.BoardRect.Contains(mousePt) && !currBoardScaleInfo.SenteKomadaiRect.Contains(mousePt) && !currBoardScaleInfo.GoteKomadaiRect.Contains(mousePt) &&
                !currBoardScaleInfo.SenteKingKomadaiRect.Contains(mousePt) && !currBoardScaleInfo.GoteKingKomadaiRect.Contains(mousePt))
            {
                return;
            }

            int suji, dan;
            byte koma;

            // The count column is excluded, so clicking a stand's number does not pick up a piece.
            if (GetKomaPosition(mousePt, false, out suji, out dan))
            {
                if (1 <= suji && suji <= 9)
                {
                    // 盤上に駒がなければ何も起こらない
                    koma = kyokumen.GetKoma(suji, dan);

                    if (koma == 0)
                    {
                        return;
                    }
                }
                else if (suji == 0 || suji == 10)
                {
                    // 持ち駒が0であれば何も起こらない
                    koma = (byte)(dan | (suji == 0 ? 16 : 32));

                    // The stand piece value is built from its row and stand: row 2 of suji 0 gives
                    // 2 | 16 = 18.
                    if (kyokumen.CountMochigoma(koma) == 0)
                    {
                        return;
                    }
                }
                else // suji == 11
                {
                    // 玉が盤上にあれば何も起こらない
                    koma = (byte)(dan == 1 ? 24 : 40);

                    // The king stand offers its king only while that king is not on the board.
                    if (kyokumen.KomaOnBoard(koma))
                    {
                        return;
                    }
                }

                // 局面編集では手番は関係なし
                if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
                {
                    // The piece's side bit must share a bit with kyokumen.Turn; for example a
                    // value in 33 to 47 has bit 32 set.
                    if ((koma & kyokumen.Turn) == 0) //手番と合わないならだめ
                    {
                        return;
                    }
                }

                moveKomaInfo.MovingKoma = koma;
                moveKomaInfo.IsPositionValid = true;
                // The back image erases the lifted piece, and its rect becomes the first previous
                // position, so the first frame repaints the origin.
                moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(suji, dan, koma, false);
                moveKomaInfo.FromSuji = suji;
                moveKomaInfo.FromDan = dan;
                moveKomaInfo.MouseDownPt = mousePt;
                moveKomaInfo.IsMouseDown = true;
                // Starts as a single piece; MouseUp can raise this when Shift picks up a whole
                // stand stack in edit mode.
                moveKomaInfo.MovingKomaCount = 1;
                moveKomaInfo.MochigomaErased = false;
                moveKomaInfo.IsShiftDown = false;
                moveKomaInfo.IsControlDown = false;
                // The next DrawLayer frame first paints the full current image before overlaying
                // the carried piece.
                moveKomaInfo.RedrawCurrentImageWithInvalidRect = true;

                movingKomaImage = GetKomaImage(moveKomaInfo.MovingKoma);
            }
        }

        /// <summary>
        /// Moves the carried piece in click-to-move mode; dragging goes through MouseDragged
        /// instead.
        /// </summary>
        public override void MouseMoved(NSEvent theEvent)
        {
            if (!moveKomaInfo.MovingNow)
            {
                return;
            }

            // Mouse events are dropped while the previous frame has not been painted, so at most
            // one moving-piece repaint is queued.
            if (moveKomaInfo.RedrawInvalidRect)
            {
                return;
            }

            CoreGraphics.CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);

            // マウスの現在位置を駒の中央にする
            moveKomaInfo.MovingKomaRect = new CoreGraphics.CGRect(mousePt.X - currBoardScaleInfo.KomaSize.Width / 2, mousePt.Y - currBoardScaleInfo.KomaSize.Height / 2,
                                                                    currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);

            // The invalid rect covers the old and new piece positions so both are repainted in one
            // pass.
            if (moveKomaInfo.MovingKomaCount < 2)
            {
                moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
            }
            else
            {
                // With a stack, both rects are two squares wide to include the count drawn to the
                // right of the piece.
                CoreGraphics.CGRect rect1 = new CoreGraphics.CGRect(moveKomaInfo.MovingKomaPrevRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                CoreGraphics.CGRect rect2 = new CoreGraphics.CGRect(moveKomaInfo.MovingKomaRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));

                moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(rect1, rect2);
            }

            // The new position becomes the previous one for the next event.
            moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
            CoreGraphics.CGRect clientRect = CoreGraphics.CGRect.Intersect(moveKomaInfo.InvalidRect, Bounds);

            // 駒がビューの外に出てしまった時は再描画しない
            if (clientRect.Width <= 0 || clientRect.Height <= 0)
            {
                return;
            }

            moveKomaInfo.RedrawInvalidRect = true;
            Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
        }

        /// <summary>
        /// The first drag after a valid pickup switches to drag mode and, in edit mode, latches
        /// Shift or Control; later drags reposition the piece exactly like MouseMoved.
        /// </summary>
        public override void MouseDragged(NSEvent theEvent)
        {
            CoreGraphics.CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);

            // Runs once per pickup: after DraggingNow is set this block is skipped.
            if (moveKomaInfo.IsMouseDown && moveKomaInfo.IsPositionValid && !moveKomaInfo.DraggingNow)
            {
                if (boardMode == BoardMode.Edit && !moveKomaInfo.MovingNow && ((NSEventModifierMask)theEvent.ModifierFlags).HasFlag(NSEventModifierMask.ShiftKeyMask))
                {
                    moveKomaInfo.IsShiftDown = true;
                }

                if (boardMode == BoardMode.Edit && !moveKomaInfo.MovingNow && ((NSEventModifierMask)theEvent.ModifierFlags).HasFlag(NSEventModifierMask.ControlKeyMask))
                {
                    moveKomaInfo.IsControlDown = true;
                }

                if (boardMode == BoardMode.Edit && !moveKomaInfo.MovingNow && (moveKomaInfo.IsShiftDown || moveKomaInfo.IsControlDown))
                {
                    ChangeMovingKomaImageWithKey(false);
                }

                // Setting DraggingNow means that on release MouseUp takes the drop path instead of
                // entering click-to-move.
                moveKomaInfo.MovingNow = false;
                moveKomaInfo.DraggingNow = true;
            }

            if (!moveKomaInfo.DraggingNow)
            {
                return;
            }

            // As in MouseMoved, a frame still waiting to be painted blocks further updates.
            if (moveKomaInfo.RedrawInvalidRect)
            {
                return;
            }

            // マウスの現在位置を駒の中央にする
            moveKomaInfo.MovingKomaRect = new CoreGraphics.CGRect(new CoreGraphics.CGPoint(mousePt.X - currBoardScaleInfo.KomaSize.Width / 2, mousePt.Y - currBoardScaleInfo.KomaSize.Height / 2), currBoardScaleInfo.KomaSize);

            // Same invalid-rect rules as MouseMoved: one square normally, two squares wide for a
            // stack.
            if (moveKomaInfo.MovingKomaCount < 2)
            {
                moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
            }
            else
            {
                CoreGraphics.CGRect rect1 = new CoreGraphics.CGRect(moveKomaInfo.MovingKomaPrevRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                CoreGraphics.CGRect rect2 = new CoreGraphics.CGRect(moveKomaInfo.MovingKomaRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));

                moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(rect1, rect2);
            }

            moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
            CoreGraphics.CGRect clientRect = CoreGraphics.CGRect.Intersect(moveKomaInfo.InvalidRect, Bounds);

            // 駒がビューの外に出てしまった時は再描画しない
            if (clientRect.Width <= 0 || clientRect.Height <= 0)
            {
                return;
            }

            moveKomaInfo.RedrawInvalidRect = true;
            Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
        }

        /// <summary>
        /// Ends a drag or a click-move with a drop, or turns a plain click into click-to-move. In
        /// edit mode, a drop that leaves pieces in the carried stack keeps carrying the rest.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            CoreGraphics.CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);
            Kyokumen kyokumen = mainViewController.GetKyokumen();

            // Returns when nothing valid was picked up, such as a click on an empty square.
            if (!moveKomaInfo.IsPositionValid)
            {
                return;
            }

            // A release with no drag begins click-to-move: MovingNow makes the piece follow
            // MouseMoved until the next click.
            if (!IsKomaMovingWithMouse())
            {
                moveKomaInfo.MovingNow = true;

                if (boardMode == BoardMode.Edit)
                {
                    bool isShiftDown = ((NSEventModifierMask)theEvent.ModifierFlags).HasFlag(NSEventModifierMask.ShiftKeyMask);

                    // Shift-clicking a stand in edit mode picks up the whole stack of that kind at
                    // once.
                    if ((moveKomaInfo.FromSuji == 0 || moveKomaInfo.FromSuji == 10) && isShiftDown)
                    {
                        moveKomaInfo.MovingKomaCount = kyokumen.CountMochigoma(moveKomaInfo.MovingKoma);

                        if (moveKomaInfo.MovingKomaCount > 1)
                        {
                            // The back image is rebuilt with the stack removed, and the slot is
                            // also erased in currentImage, so the stand shows no pieces of that
                            // kind while they are carried.
                            moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(moveKomaInfo.FromSuji, moveKomaInfo.FromDan, moveKomaInfo.MovingKoma, true);
                            MakeMovingKomaCountImage();
                            EraseMochigoma(moveKomaInfo.MovingKoma);

                            moveKomaInfo.MochigomaErased = true;
                        }
                    }

                    if (isShiftDown)
                    {
                        moveKomaInfo.IsShiftDown = true;
                    }

                    if (((NSEventModifierMask)theEvent.ModifierFlags).HasFlag(NSEventModifierMask.ControlKeyMask))
                    {
                        moveKomaInfo.IsControlDown = true;
                    }

                    if (moveKomaInfo.IsShiftDown || moveKomaInfo.IsControlDown)
                    {
                        ChangeMovingKomaImageWithKey(false);
                    }
                }

                // Draws the piece under the cursor at once instead of waiting for the first
                // movement.
                MouseMoved(theEvent);
                return;
            }

            // IsMouseDown stays true only while a stack is carried, which lets RightMouseUp cancel
            // a partly placed stack.
            moveKomaInfo.IsMouseDown = (moveKomaInfo.MovingKomaCount > 1);
            moveKomaInfo.MovingNow = false;
            moveKomaInfo.DraggingNow = false;

            bool made = false;          // 駒を動かしたかどうか
            bool setPossibleMoves = false;
            bool eraseMochigomaWithDrag = false;

            int suji, dan;

            if (GetKomaPosition(mousePt, true, out suji, out dan))
            {
                // Source and target use the suji * 16 + dan packing; a drop from sente stand row 3
                // to 5-5 is from 3, to 85.
                int from = moveKomaInfo.FromSuji * 16 + moveKomaInfo.FromDan;
                int to = suji * 16 + dan;
                byte capture = 0;
                bool drawn = false;

                if (boardMode == BoardMode.Edit)
                {
                    bool canEdit = true;

                    // Editing a position that has a game record first asks to clear it; if the
                    // user refuses, or the edit is not possible, nothing changes.
                    if (mainViewController.GetKyokumenListCount() > 0)
                    {
                        // 棋譜が残っていた場合に消すかどうか表示し、
                        // 消さない場合は編集しない
                        if (!kyokumen.CanMove(from, to) || !mainViewController.ConfirmClearKifuList())
                        {
                            canEdit = false;
                        }
                        else
                        {
                            // 上のメッセージで消すことにした場合はDrawCurrentImageを使用する
                            mainViewController.ClearAllInfo(false);
                            mainViewController.SetCurrFilePath("");
                            // After clearing the record, a full redraw replaces the incremental
                            // update.
                            drawn = true;

                            mainViewController.EnableControls();
                        }
                    }

                    if (canEdit)
                    {
                        //局面編集
                        bool komaMoved = moveKomaInfo.MovingKomaCount < 2;
                        // komaMoved enters true only for a single piece; Edit updates it through
                        // ref, and the code counts one placed piece only when it comes back true.
                        bool edited = kyokumen.Edit(from, to, moveKomaInfo.IsShiftDown, moveKomaInfo.IsControlDown, ref komaMoved);

                        if (edited)
                        {
                            if (drawn)
                            {
                                DrawCurrentImage();
                            }
                            else
                            {
                                UpdateCurrentImage(from, to, moveKomaInfo.MovingKoma, capture);
                            }
                        }

                        // Each successful placement takes one piece off the carried stack.
                        if (edited && komaMoved)
                        {
                            moveKomaInfo.MovingKomaCount--;
                            made = true;

                            // After a full redraw with pieces still carried, the modifier state
                            // and cursor position are read directly, because no event supplied
                            // them.
                            if (drawn && moveKomaInfo.MovingKomaCount > 0)
                            {
                                bool isShiftDown = ((NSEventModifierMask)NSEvent.CurrentModifierFlags).HasFlag(NSEventModifierMask.ShiftKeyMask);
                                bool isControlDown = ((NSEventModifierMask)NSEvent.CurrentModifierFlags).HasFlag(NSEventModifierMask.ControlKeyMask);

                                if (moveKomaInfo.IsShiftDown != isShiftDown || moveKomaInfo.IsControlDown != isControlDown)
                                {
                                    moveKomaInfo.IsShiftDown = isShiftDown;
                                    moveKomaInfo.IsControlDown = isControlDown;
                                    ChangeMovingKomaImageWithKey(false);
                                }

                                CoreGraphics.CGPoint p = ConvertPointFromView(Window.MouseLocationOutsideOfEventStream, null);
                                moveKomaInfo.MovingKomaRect = new CoreGraphics.CGRect(p.X - currBoardScaleInfo.KomaSize.Width / 2, p.Y - currBoardScaleInfo.KomaSize.Height / 2,
                                                                                    currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);

                                CoreGraphics.CGRect rect1 = new CoreGraphics.CGRect(moveKomaInfo.MovingKomaPrevRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));
                                CoreGraphics.CGRect rect2 = new CoreGraphics.CGRect(moveKomaInfo.MovingKomaRect.Location, new CoreGraphics.CGSize(currBoardScaleInfo.KomaSize.Width * 2, currBoardScaleInfo.KomaSize.Height));

                                // The stored invalid rect covers the double-width area around the
                                // previous and current positions for the next frame.
                                moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(rect1, rect2);
                            }
                        }
                    }
                }
                // 対局等ではドラッグで着手する
                else if (boardMode == BoardMode.Match || boardMode == BoardMode.MakeGame || boardMode == BoardMode.Analyze)
                {
                    // 盤面の中に入った場合のみ着手可能
                    if (suji >= 1 && suji <= 9)
                    {
                        // Stand drops are passed with from = 0, the form in which the move list
                        // gives drops.
                        int reviceFrom;     // もしFromが持ち駒なら0にしておく

                        if (moveKomaInfo.FromSuji == 0 || moveKomaInfo.FromSuji == 10)
                        {
                            reviceFrom = 0;
                        }
                        else
                        {
                            reviceFrom = from;
                        }

                        byte target = kyokumen.GetKoma(suji, dan);
                        Te te = null;

                        //着手が指せたら
                        bool isValid = IsMoveValid(reviceFrom, to, moveKomaInfo.MovingKoma, target, ref te);
                        // A legal move marks the position as changing, which the repaint rule
                        // below uses in game-making and analysis modes.
                        setPossibleMoves = isValid;

                        if (isValid)
                        {
                            // The controller applies the move and reports through ref the captured
                            // piece and whether it handled the redraw itself; when it did, the
                            // view skips the incremental update.
                            mainViewController.AddMoveWithMouse(te, ref capture, ref eraseMochigomaWithDrag);

                            if (!eraseMochigomaWithDrag)
                            {
                                int tesu = mainViewController.GetTesu();
                                MakeGamePref makeGamePref = mainViewController.GetMakeGamePref();
                                List<Te> moveList = mainViewController.GetMoveList();

                                // Incremental redraw is done only for a normal match move, or in
                                // game-making at the end of a non-branching record whose last move
                                // is not a null move.
                                if ((boardMode == BoardMode.Match && !MoveUtil.IsNullMoveLast(moveList)) ||
                                    (boardMode == BoardMode.MakeGame && !makeGamePref.MakeBranch && tesu == moveList.Count && tesu > 0 && !moveList[tesu - 1].IsNullMove))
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
                                // In network play the controller's redraw path also disables two
                                // buttons while the opponent's reply is awaited.
                                if (mainViewController.MatchInfo.MatchType == MatchType.HumanToNetwork)
                                {
                                    mainViewController.DisableTwoButtons();
                                }
                            }
                        }
                    }
                }
            }

            // Cancels any queued moving-piece frame; a full repaint follows when needed.
            moveKomaInfo.RedrawInvalidRect = false;

            // A stack was taken off its stand but no piece was placed, so the position is redrawn
            // with the stack back in place and no highlight.
            if (moveKomaInfo.MochigomaErased && !made)
            {
                moveKomaInfo.MovingKomaCount = 0;
                DrawCurrentImage(kyokumen, null, false);
            }

            int tesu2 = mainViewController.GetTesu();
            List<Te> moveList2 = mainViewController.GetMoveList();

            // A full repaint is requested unless another path already repaints: edit always
            // repaints, while in the other modes the conditions mirror the incremental-update
            // cases above.
            if (boardMode == BoardMode.Edit ||
                (boardMode == BoardMode.Match && !eraseMochigomaWithDrag && !MoveUtil.IsNullMoveLast(moveList2)) ||
                (boardMode == BoardMode.MakeGame && (!setPossibleMoves || tesu2 == moveList2.Count && tesu2 > 0 && !moveList2[tesu2 - 1].IsNullMove)) ||
                (boardMode == BoardMode.Analyze && !setPossibleMoves))
            {
                Layer.SetNeedsDisplay();
            }

            moveKomaInfo.IsPositionValid = false;

            // In edit mode, leftover stack pieces stay attached to the cursor in click-move mode,
            // with a new back image and count image and a queued full frame.
            if (boardMode == BoardMode.Edit)
            {
                if (made && moveKomaInfo.MovingKomaCount > 0)
                {
                    moveKomaInfo.IsPositionValid = true;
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
        }

        /// <summary>
        /// Edit mode only: right-clicking a piece on the board flips it with TurnKoma and redraws
        /// that square, while a right-click on a stand is handed to the base class.
        /// </summary>
        public override void RightMouseDown(NSEvent theEvent)
        {
            CoreGraphics.CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);

            // 局面編集モードでない場合は右ボタンでは何も起こらない
            if (boardMode != BoardMode.Edit)
            {
                return;
            }

            if (IsKomaMovingWithMouse())
            {
                return;
            }

            int suji, dan;
            // King stands do not react to right-clicks.
            bool getKoma = GetKomaPosition(mousePt, false, out suji, out dan);

            // 玉台なら何も起こらない
            if (getKoma && suji == 11)
            {
                return;
            }

            Kyokumen kyokumen = mainViewController.GetKyokumen();

            // (以下、マウスを押したのが盤上の場合）
            if (currBoardScaleInfo.BoardRect.Contains(mousePt))
            {
                // 駒のない場所の場合は何も起きない
                if (!getKoma)
                {
                    return;
                }

                // Empty squares and the two kings (24 and 40) cannot be flipped.
                byte koma = kyokumen.GetKoma(suji, dan);

                if (koma == 0)
                {
                    return;
                }

                // 先手玉後手玉を成らせることは不可
                if (koma == 24 || koma == 40)
                {
                    return;
                }

                bool drawn = false;

                // As with drops, a position with a game record asks to clear it before it is
                // changed.
                if (mainViewController.GetKyokumenListCount() > 0)
                {
                    // 棋譜が残っていた場合に消すかどうか表示し、
                    // 消さない場合はDrawCurrentImageしない
                    if (!mainViewController.ConfirmClearKifuList())
                    {
                        return;
                    }

                    // 上のメッセージで消すことにした場合はDrawCurrentImageを使用する
                    mainViewController.ClearAllInfo(false);
                    mainViewController.SetCurrFilePath("");
                    drawn = true;

                    mainViewController.EnableControls();
                }

                // TurnKoma changes the piece in place, so the new value is read back before
                // drawing.
                kyokumen.TurnKoma(suji, dan);

                byte kouho = kyokumen.GetKoma(suji, dan);

                if (drawn)
                {
                    DrawCurrentImage();
                }
                else
                {
                    // Only the one square is redrawn into currentImage and repainted, avoiding a
                    // full recomposition.
                    currentImage.LockFocus();

                    CoreGraphics.CGRect masuRect = GetMasuRect(suji, dan);
                    baseImage.Draw(masuRect, masuRect, NSCompositingOperation.SourceOver, 1);

                    GetKomaImage(kouho).Draw(masuRect);

                    currentImage.UnlockFocus();
                    Layer.SetNeedsDisplayInRect(masuRect);
                }
            }
            // 駒台なら基底クラスの処理に任せる
            else if (currBoardScaleInfo.SenteKomadaiRect.Contains(mousePt) || currBoardScaleInfo.GoteKomadaiRect.Contains(mousePt))
            {
                // Stand right-clicks go to the base NSView implementation.
                base.RightMouseDown(theEvent);
            }
        }

        /// <summary>
        /// Rebuilds the stand context menu for the clicked point. The menu is always emptied first,
        /// so it stays empty outside edit mode or while a piece is carried.
        /// </summary>
        public void SetPieceMenu(NSEvent theEvent)
        {
            pieceMenu.RemoveAllItems();

            // 局面編集モードでない場合はメニューを出さない
            if (boardMode != BoardMode.Edit)
            {
                return;
            }

            if (IsKomaMovingWithMouse())
            {
                return;
            }

            CoreGraphics.CGPoint mousePt = ConvertPointFromView(theEvent.LocationInWindow, null);

            if (currBoardScaleInfo.SenteKomadaiRect.Contains(mousePt) || currBoardScaleInfo.GoteKomadaiRect.Contains(mousePt))
            {
                int suji, dan;
                string komaSide;
                byte komaSideValue;
                bool hasMochigoma;

                Kyokumen kyokumen = mainViewController.GetKyokumen();

                // 持ち駒の上にカーソルがあればその駒を移すメニューを作る
                if (GetKomaPosition(mousePt, false, out suji, out dan))
                {
                    // The stand row gives the piece kind and the stand gives the side bit, so dan
                    // 3 on suji 10 is 35.
                    byte koma = (byte)(dan | (suji == 0 ? 16 : 32));
                    int count = kyokumen.CountMochigoma(koma);

                    // Items move pieces to the opposite side, so a sente stand (suji 0) is
                    // labelled with the gote name.
                    komaSide = (suji == 0) ? Properties.Resources.Gote : Properties.Resources.Sente;
                    komaSideValue = (byte)((suji == 0) ? 16 : 32);

                    // One item per possible amount, from 1 to the current count; a count of 0 adds
                    // none.
                    for (int i = 1; i <= count; i++)
                    {
                        string menuText;

                        if (isJapanese)
                        {
                            string komaName = KifuUtil.KomaToKIFName((byte)dan);
                            string numStr = KifuUtil.GetZenkakuArabicNumberString(i);
                            menuText = string.Format(Properties.Resources.MovePiecesToOpposite, numStr, komaName, "", komaSide);
                        }
                        else
                        {
                            var komaName = KifuUtil.KomaToEnglishName((byte)dan);
                            if (i > 1)
                            {
                                menuText = string.Format(Properties.Resources.MovePiecesToOpposite, i, komaName, "s", komaSide);
                            }
                            else
                            {
                                menuText = string.Format(Properties.Resources.MovePiecesToOpposite, "a", komaName, "", komaSide);
                            }
                        }

                        // The tag packs amount and piece value as 100 * i + koma; the third item
                        // for 18 gets 318.
                        var item = new NSMenuItem(menuText, pieceMenuItem_Click)
                        {
                            Tag = 100 * i + koma
                        };

                        pieceMenu.AddItem(item);
                    }

                    // The separator goes in only when both per-piece items and the move-all item
                    // will appear.
                    hasMochigoma = kyokumen.HasOtherMochigoma(koma);

                    if (count > 0 & hasMochigoma)
                    {
                        pieceMenu.AddItem(NSMenuItem.SeparatorItem);
                    }
                }
                else
                {
                    // Clicking empty stand space offers moving every stand piece of the side that
                    // owns the clicked stand to the other side.
                    if (currBoardScaleInfo.SenteKomadaiRect.Contains(mousePt) && !isBoardViewRotated || currBoardScaleInfo.GoteKomadaiRect.Contains(mousePt) && isBoardViewRotated)
                    {
                        komaSideValue = 16;
                        komaSide = Properties.Resources.Gote;
                    }
                    else
                    {
                        komaSideValue = 32;
                        komaSide = Properties.Resources.Sente;
                    }

                    hasMochigoma = kyokumen.HasMochigoma(komaSideValue);
                }

                if (hasMochigoma)
                {
                    // The move-all item's tag is the side bit, 16 or 32.
                    var item2 = new NSMenuItem(string.Format(Properties.Resources.MoveAllPiecesToOpposite, komaSide), pieceMenuItem_Click)
                    {
                        Tag = komaSideValue
                    };

                    pieceMenu.AddItem(item2);
                }

            }
        }

        /// <summary>
        /// Runs a stand menu choice after clearing the game record if one exists, then redraws the
        /// whole position.
        /// </summary>
        private void pieceMenuItem_Click(object sender, EventArgs e)
        {
            NSMenuItem item = (NSMenuItem)sender;

            if (mainViewController.GetKyokumenListCount() > 0)
            {
                // 棋譜が残っていた場合に消すかどうか表示し、
                // 消さない場合は何もしない
                if (!mainViewController.ConfirmClearKifuList())
                {
                    return;
                }

                mainViewController.ClearAllInfo(false);
                mainViewController.SetCurrFilePath("");
                mainViewController.EnableControls();
            }

            Kyokumen kyokumen = mainViewController.GetKyokumen();

            // Tags over 100 are per-piece items, since the smallest is 100 + 17; for 318, 318 %
            // 100 = 18 and 318 / 100 = 3. Smaller tags are the move-all side bit.
            if (item.Tag > 100)
            {
                byte koma = (byte)(item.Tag % 100);
                int num = (int)item.Tag / 100;

                kyokumen.MoveMochigoma(koma, num);
            }
            else
            {
                kyokumen.MoveAllMochigoma((byte)item.Tag);
            }

            DrawCurrentImage();
        }
        /// <summary>
        /// A right-button release while carrying cancels the move, including a partly placed stack,
        /// and redraws the unchanged position.
        /// </summary>
        public override void RightMouseUp(NSEvent theEvent)
        {
            // 駒を動かしている途中なら移動を取り消す
            if (moveKomaInfo.IsMouseDown || IsKomaMovingWithMouse())
            {
                moveKomaInfo.IsMouseDown = false;
                moveKomaInfo.MovingNow = false;
                moveKomaInfo.DraggingNow = false;
                moveKomaInfo.IsPositionValid = false;
                moveKomaInfo.RedrawInvalidRect = false;
                moveKomaInfo.MovingKomaCount = 0;

                Te te = mainViewController.GetCurrentTe();
                // DrawCurrentImage rebuilds currentImage from the position, which restores any
                // stand slots that were erased while the piece was carried.
                DrawCurrentImage(mainViewController.GetKyokumen(), te, false);
                Layer.SetNeedsDisplay();
            }
        }

        /// <summary>
        /// 局面編集で駒を動かしている間、Shift、Ctrlキーの状態に応じて動かしている駒の表示を変える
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

            // Only one change is applied per event, in this order: Shift down, Control down, Shift
            // up, Control up; events with no change return without redrawing.
            if (((long)theEvent.ModifierFlags & (long)NSEventModifierMask.ShiftKeyMask) != 0 && !moveKomaInfo.IsShiftDown)
            {
                moveKomaInfo.IsShiftDown = true;
            }
            else if (((long)theEvent.ModifierFlags & (long)NSEventModifierMask.ControlKeyMask) != 0 && !moveKomaInfo.IsControlDown)
            {
                moveKomaInfo.IsControlDown = true;
            }
            else if (((long)theEvent.ModifierFlags & (long)NSEventModifierMask.ShiftKeyMask) == 0 && moveKomaInfo.IsShiftDown)
            {
                moveKomaInfo.IsShiftDown = false;
            }
            else if (((long)theEvent.ModifierFlags & (long)NSEventModifierMask.ControlKeyMask) == 0 && moveKomaInfo.IsControlDown)
            {
                moveKomaInfo.IsControlDown = false;
            }
            else
            {
                return;
            }

            // The carried image is swapped and the area around the piece repainted at once.
            ChangeMovingKomaImageWithKey(true);
        }

        /// <summary>
        /// The empty override means key presses that reach this view are handled here and not
        /// passed to the base implementation.
        /// </summary>
        public override void KeyDown(NSEvent theEvent)
        {
        }

        /// <summary>
        /// Checks the move against the controller's list of legal moves in both unpromoted and
        /// promoted forms, asks the user when both are legal, and returns the chosen move through
        /// te.
        /// </summary>
        private bool IsMoveValid(int from, int to, byte koma, byte capture, ref Te te)
        {
            Te te1 = new Te(from, to, koma, capture, false);
            Te te2 = new Te(from, to, koma, capture, true);

            bool isValid1 = false;
            bool isValid2 = false;
            int possibleMoves = mainViewController.GetPossibleMoves();
            Te[] possibleMoveArray = mainViewController.GetPossibleMoveArray();

            // Only the first GetPossibleMoves entries are searched, and the loop stops once both
            // forms are found.
            for (int i = 0; i < possibleMoves && (!isValid1 || !isValid2); i++)
            {
                if (!isValid1 && te1.Equals(possibleMoveArray[i]))
                {
                    isValid1 = true;
                }

                if (!isValid2 && te2.Equals(possibleMoveArray[i]))
                {
                    isValid2 = true;
                }
            }

            // Both forms are legal, so a modal promotion picker offers the promoted and unpromoted
            // images.
            if (isValid1 & isValid2) // 成りと不成のどちらもできる場合
            {
                NSImage komaImage = GetKomaImage(te1.Piece);
                NSImage nariKomaImage = GetKomaImage(Koma.Promote(te1.Piece));

                CoreGraphics.CGRect rect = GetMasuRect(te1.ToSuji, te1.ToDan);
                // The picker is placed half a square left of the destination square.
                int x = (int)rect.Left - (int)rect.Width / 2;

                bool isMenueOpen = false;
                int y;

                // On the upper half of the board (dan below 5 unrotated, above 5 rotated), the
                // picker is anchored at the square's Top; otherwise at its Bottom, with
                // isMenueOpen set for the picker.
                if ((!isBoardViewRotated && te1.ToDan < 5) || (isBoardViewRotated && te1.ToDan > 5))
                {
                    y = (int)rect.Top;
                }
                else
                {
                    y = (int)rect.Bottom;
                    isMenueOpen = true;
                }

                CoreGraphics.CGPoint point = new CoreGraphics.CGPoint(x, y);
                // The point is converted from view to content-view coordinates and then to screen
                // coordinates for the picker window.
                point = LayoutUtil.ConvertPointToView(point, this, Window.ContentView);
                point = Window.ConvertPointToScreen(point);

                using NSWindowController promoteWindowController = StoryboardUtil.GetWindowController("Promote");
                NSWindow window = promoteWindowController.Window;
                PromoteViewController promoteVC = window.ContentViewController as PromoteViewController;

                promoteVC.Init(point, isMenueOpen, rect.Size, currBoardScaleInfo.Percent);

                PromoteView promoteView = promoteVC.View as PromoteView;
                ViewPref viewPref = mainViewController.GetViewPref();

                promoteView.Init(boardImages[viewPref.BoardNum], nariKomaImage, komaImage, highlightImage, currBoardScaleInfo.Percent);

                // RunModalForWindow blocks until the picker stops the modal session; its code
                // picks the move.
                int result = (int)NSApplication.SharedApplication.RunModalForWindow(window);
                
                window.Close();

                // A result of 1 selects the promoted move; any other result selects the unpromoted
                // one.
                if (result == 1) // 成る場合はte2、不成はte1
                {
                    te = te2;
                }
                else
                {
                    te = te1;
                }
            }
            else if (isValid1 && !isValid2) // 不成のみ
            {
                te = te1;
            }
            else if (!isValid1 && isValid2) // 成りのみ
            {
                te = te2;
            }
            else if (!isValid1 && !isValid2) // 成不成どちらもない＝指せない手
            {
                return false;
            }

            // Checked after any modal prompt: a board mode of Normal at this point rejects the
            // move even though it was legal.
            if (boardMode == BoardMode.Normal)
            {
                return false;
            }

            return true;
        }

        public void SetAnimationInfo(AnimationInfo info)
        {
            animationInfo = info;
        }

        /// <summary>
        /// Restarts the frame timer at 0.033 seconds, about 30 frames per second; the previous
        /// timer is stopped first so two never run.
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
        /// One animation frame. Count 0 lifts the piece, counts 1 to DivAllCount move it in equal
        /// steps, and later counts finish the move in match mode or chain the next move in replay
        /// mode.
        /// </summary>
        private void animationTimer_Tick(NSTimer timer)
        {
            if (boardMode == BoardMode.Match)
            {
                if (animationInfo.Count == 0)
                {
                    byte koma = animationInfo.Te.Piece;
                    // The first frame builds the back image without the moving piece, and its rect
                    // starts the repaint chain.
                    moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(animationInfo.FromSuji, animationInfo.FromDan, koma, false);
                    movingKomaImage = GetKomaImage(koma);

                    animationInfo.Count += 1;
                }
                else if (animationInfo.Count <= animationInfo.DivAllCount)
                {
                    CoreGraphics.CGRect fromMasuRect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                    CoreGraphics.CGRect toMasuRect = GetMasuRect(animationInfo.ToSuji, animationInfo.ToDan);

                    // The piece centre starts at the source square's centre and moves by the
                    // offset between the two squares' origins times Count / DivAllCount. With
                    // source left 100, width 40, target left 300 and 10 steps, step 5 gives 120 +
                    // 200 * 5 / 10 = 220.
                    int left = ((int)fromMasuRect.Left + (int)fromMasuRect.Right) / 2 + ((int)toMasuRect.Left - (int)fromMasuRect.Left) * animationInfo.Count / animationInfo.DivAllCount;
                    int top = ((int)fromMasuRect.Top + (int)fromMasuRect.Bottom) / 2 + ((int)toMasuRect.Top - (int)fromMasuRect.Top) * animationInfo.Count / animationInfo.DivAllCount;

                    moveKomaInfo.MovingKomaRect = new CoreGraphics.CGRect(left - currBoardScaleInfo.KomaSize.Width / 2, top - currBoardScaleInfo.KomaSize.Height / 2,
                                                                            currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
                    // Each frame repaints the union of the previous and new piece rects through
                    // DrawLayer's moving-piece path.
                    moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
                    moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
                    moveKomaInfo.RedrawInvalidRect = true;
                    Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);

                    animationInfo.Count += 1;
                }
                else
                {
                    // After the last step the timer stops and the controller applies the move.
                    TimerUtil.Stop(ref animationTimer);

                    moveKomaInfo.RedrawInvalidRect = false;
                    mainViewController.AnimationFinished();
                }
            }
            else if (boardMode == BoardMode.Replay)
            {
                // Replay mode reads direction and speed per move; a null move still runs through
                // the frame count but draws nothing.
                if (animationInfo.Count == 0)
                {
                    bool forward = mainViewController.IsKifuReplayForward();

                    // Forward animates the next move; backward animates the current move being
                    // undone.
                    Te te = forward ? mainViewController.GetNextTe() : mainViewController.GetCurrentTe();

                    animationInfo.SetReplayInfo(te, forward, mainViewController.GetViewPref().ReplaySpeed);

                    if (!animationInfo.Te.IsNullMove)
                    {
                        byte koma = animationInfo.Te.Piece;

                        if (forward)
                        {
                            moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImage(animationInfo.FromSuji, animationInfo.FromDan, koma, false);
                        }
                        else
                        {
                            // Backward replay rebuilds currentImage for the previous position and
                            // erases the piece from the animation's ToSuji/ToDan square. It also
                            // repaints the FromSuji/FromDan square and switches the turn label at
                            // once.
                            moveKomaInfo.MovingKomaPrevRect = MakeMovingBackImageForReverse(animationInfo.ToSuji, animationInfo.ToDan, koma);

                            CoreGraphics.CGRect invalidRect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                            Layer.SetNeedsDisplayInRect(invalidRect);
                            mainViewController.ToggleTebanLabel();
                        }

                        movingKomaImage = GetKomaImage(koma);
                    }

                    animationInfo.Count += 1;
                }
                else if (animationInfo.Count <= animationInfo.DivAllCount)
                {
                    if (!animationInfo.Te.IsNullMove)
                    {
                        CoreGraphics.CGRect fromMasuRect = GetMasuRect(animationInfo.FromSuji, animationInfo.FromDan);
                        CoreGraphics.CGRect toMasuRect = GetMasuRect(animationInfo.ToSuji, animationInfo.ToDan);

                        int left = ((int)fromMasuRect.Left + (int)fromMasuRect.Right) / 2 + ((int)toMasuRect.Left - (int)fromMasuRect.Left) * animationInfo.Count / animationInfo.DivAllCount;
                        int top = ((int)fromMasuRect.Top + (int)fromMasuRect.Bottom) / 2 + ((int)toMasuRect.Top - (int)fromMasuRect.Top) * animationInfo.Count / animationInfo.DivAllCount;

                        moveKomaInfo.MovingKomaRect = new CoreGraphics.CGRect(left - currBoardScaleInfo.KomaSize.Width / 2, top - currBoardScaleInfo.KomaSize.Height / 2,
                                                                                currBoardScaleInfo.KomaSize.Width, currBoardScaleInfo.KomaSize.Height);
                        moveKomaInfo.InvalidRect = CoreGraphics.CGRect.Union(moveKomaInfo.MovingKomaPrevRect, moveKomaInfo.MovingKomaRect);
                        moveKomaInfo.MovingKomaPrevRect = moveKomaInfo.MovingKomaRect;
                        moveKomaInfo.RedrawInvalidRect = true;
                        Layer.SetNeedsDisplayInRect(moveKomaInfo.InvalidRect);
                    }

                    animationInfo.Count += 1;
                }
                else if (animationInfo.Count == animationInfo.DivAllCount + 1)
                {
                    // The controller is notified, but Count is not advanced in this branch; it
                    // moves past this point only after StartNextMoveAnimation increments it.
                    mainViewController.AnimationFinished();
                }
                else
                {
                    // After the pause, a pending stop ends the replay; otherwise the animation
                    // resets for the next move and the frame timer restarts.
                    if (animationInfo.IsStopPressed)
                    {
                        StopAnimation();
                        return;
                    }

                    animationInfo.Init(mainViewController.GetTesu());
                    StartAnimationTimer();
                }
            }
        }

        /// <summary>
        /// Rearms the timer with the replay pause (SleepTime in milliseconds) and moves Count past
        /// the finished state, so the next tick either stops or starts the next move.
        /// </summary>
        public void StartNextMoveAnimation()
        {
            TimerUtil.Stop(ref animationTimer);

            TimerUtil.Start(ref animationTimer, true, animationInfo.SleepTime / 1000.0, animationTimer_Tick);
            animationInfo.Count += 1;
        }

        /// <summary>
        /// Besides stopping the timer and dropping any queued frame, this switches the board mode
        /// to Normal.
        /// </summary>
        public void StopAnimation()
        {
            TimerUtil.Stop(ref animationTimer);
            moveKomaInfo.RedrawInvalidRect = false;
            animationInfo.AnimatingNow = false;
            animationInfo.IsStopPressed = false;
            mainViewController.SetBoardMode(BoardMode.Normal);
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
