/*
 * Draws a bar graph of per-move evaluation scores in a layer-backed view and lets the user pick a
 * move by clicking or using the arrow keys. Callers load data with Init, AddScore or ShowGraph,
 * and all three keep scoreList, scoreSetList and moveList in step. InitializeImages and
 * ChangeGraphWidth must run before any drawing, because DrawLayer composites currentImage (the
 * axis and scale labels) and then draws bars, span labels and a red dashed cursor line at move
 * tesu. Horizontal positions all use startX + startMarginX + graphWidth * index /
 * GetSpanMoves(count), so changing startX or graphWidth means rebuilding the images.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace ShogidokoroApple;

[Register("GraphView")]
public class GraphView : NSView
{
	/// <summary>
	/// Side flags compared with whichStart to decide which indices belong to the first mover.
	/// </summary>
	const byte WHO8_SENTE = 16;
	const byte WHO8_GOTE = 32;

	/// <summary>
	/// Default width of the left label column, used when the score range is 1000.
	/// </summary>
	const int MOVE_NUMBER_AREA_WIDTH = 21;

	/// <summary>
	/// baseImage holds the axis, ticks and score labels, and DrawCurrentImage copies it into
	/// currentImage, which DrawLayer paints first.
	/// </summary>
	NSImage baseImage;
	NSImage currentImage;
	/// <summary>
	/// Cached images and text sizes for the five move-number labels along the bottom, rebuilt only
	/// when the span changes.
	/// </summary>
	NSImage[] tesuImages = new NSImage[5];
	CGSize[] spanNumberSizes = new CGSize[5];

	List<int> scoreList = new List<int>();
	/// <summary>
	/// Parallel to scoreList: false marks a placeholder zero rather than an evaluated score.
	/// </summary>
	List<bool> scoreSetList = new List<bool>();
	byte whichStart = WHO8_SENTE;
	List<Te> moveList = new List<Te>();

	/// <summary>
	/// Score that maps to a full half-height bar; larger magnitudes are clamped.
	/// </summary>
	int scoreRange = 1000;
	int startX = MOVE_NUMBER_AREA_WIDTH;
	int startMarginX = 2;
	int endMarginX = 3;

	/// <summary>
	/// Accumulates the dirty strips from AddScore and is reset to empty by DrawLayer.
	/// </summary>
	CGRect invalidRect = CGRect.Empty;

	MainViewController mainViewController;
	AnalyzeGameResultViewController analyzeGameResultViewController;
	bool onMainWindow;

	/// <summary>
	/// tesu is the cursor move; showGraphCount limits how many bars are drawn and how far the
	/// cursor can go.
	/// </summary>
	int tesu;
	int showGraphCount;
	int graphWidth;
	int currSpanMoves;
	
	/// <summary>
	/// Set only while GetImageForCopy runs, so that DrawLayer draws into the focused image without
	/// switching graphics contexts.
	/// </summary>
	bool drawForCopy;

	// initWithFrame は呼ばれない
	public GraphView(IntPtr handle) : base(handle)
	{
		WantsLayer = true;
		LayerContentsRedrawPolicy = NSViewLayerContentsRedrawPolicy.OnSetNeedsDisplay;
		Init(WHO8_SENTE);
		// For a 400-point-wide view: 400 - (21 + 2 + 3) = 374 points of bar area.
		graphWidth = (int)this.Bounds.Width - (startX + startMarginX + endMarginX);
	}

	// レイヤーを作成
	public override CoreAnimation.CALayer MakeBackingLayer()
	{
		return new CoreAnimation.CALayer()
		{
			BackgroundColor = new CGColor(0, 0.75f, 1.0f),
			BorderWidth = 1,
		};
	}

	// firstResponderになるときに必要
	public override bool AcceptsFirstResponder()
	{
		return true;
	}

	public void SetViewController(MainViewController mainView, AnalyzeGameResultViewController analyzeView, bool onMain)
	{
		mainViewController = mainView;
		analyzeGameResultViewController = analyzeView;
		onMainWindow = onMain;
	}

	public void Init(byte which)
	{
		Init(which, null, 0);
	}

	/// <summary>
	/// Creates currTesu unset zero scores and copies the first currTesu moves, so a non-null mList
	/// needs at least that many entries; with a null mList the move list stays empty and
	/// showGraphCount becomes 0.
	/// </summary>
	public void Init(byte which, List<Te> mList, int currTesu)
	{
		whichStart = which;
		scoreList.Clear();
		scoreSetList.Clear();
		moveList.Clear();

		tesu = currTesu;
		for (int i = 0; i < tesu; i++)
		{
			scoreList.Add(0);
			scoreSetList.Add(false);
			if (mList != null)
				moveList.Add(new Te(mList[i]));
		}
		showGraphCount = moveList.Count;
		Layer.SetNeedsDisplay();
	}

	public void SetScoreRange(int range)
	{
		if (range != scoreRange)
		{
			scoreRange = range;
			// Any range other than 1000 widens the label column from 21 to 26, so the graph width
			// and base image are rebuilt.
			startX = (scoreRange == 1000) ? MOVE_NUMBER_AREA_WIDTH : 26;
			ChangeGraphWidth();
			Layer.SetNeedsDisplay();
		}
	}

	// 関連プロパティを初期化
	public void InitializeImages()
	{
		// currentImage starts blank; it is filled from baseImage only when DrawCurrentImage runs,
		// as ChangeGraphWidth does.
		currentImage = new NSImage(Bounds.Size);
		baseImage = new NSImage(Bounds.Size);

		baseImage.LockFocus();
		DrawScaleNumbersAndLines();
		baseImage.UnlockFocus();
	}

	// MainWindowController: copyAsImage
	public NSImage GetImageForCopy()
	{
		// Paints the layer's background colour and a black border first, because the layer's own
		// background and border are not part of the image.
		NSImage cImage = new NSImage(currentImage.Size);

		cImage.LockFocus();
		
		NSBezierPath path = new NSBezierPath();
		path.AppendPathWithRect(cImage.AlignmentRect);
		NSColor.FromCGColor(Layer.BackgroundColor).Set();
		path.Fill();
		NSColor.Black.Set();
		path.Stroke();
		
		drawForCopy = true;
		DrawLayer(null, null);
		drawForCopy = false;

		cImage.UnlockFocus();

		return cImage;
	}
	
	void MakeSpanNumberImages(int spanMoves)
	{
		currSpanMoves = spanMoves;
		for (int i = 0; i < 5; ++i)
		{
			// Labels are fifths of the span: a span of 100 gives 20, 40, 60, 80 and 100.
			int num = currSpanMoves / 5 * (i + 1);

			tesuImages[i] = new NSImage(new CGSize(30, 20));
			tesuImages[i].LockFocus();
			StringUtil.MakeString(num.ToString(), "Arial", 9, NSColor.Red,
				NSTextAlignment.Center, tesuImages[i].AlignmentRect, out CGRect drawingRect, out spanNumberSizes[i]).DrawString(drawingRect);
			tesuImages[i].UnlockFocus();
		}
	}

	void DrawCurrentImage()
	{
		currentImage.LockFocus();
		baseImage.Draw(Bounds, Bounds, NSCompositingOperation.Copy, 1);
		currentImage.UnlockFocus();
		Layer.SetNeedsDisplay();
	}

	public void AddScore(int score, Te te)
	{
		AddScore(score, true, te);
	}

	public void AddScore(int score, bool scoreSet, Te te)
	{
		scoreList.Add(score);
		scoreSetList.Add(scoreSet);
		moveList.Add(new Te(te));
		showGraphCount = moveList.Count;
		tesu = scoreList.Count;

		// Crossing a multiple of 50 rescales every bar: at the 51st score the span changes from 50
		// to 100, so the whole view is redrawn.
		int spanMoves = GetSpanMoves(tesu);
		int prevSpanMoves = GetSpanMoves(tesu - 1);
		if (spanMoves != prevSpanMoves)
		{
			Layer.SetNeedsDisplay();
			return;
		}

		// Otherwise only the strip from one point left of the previous bar's start to the new
		// bar's end is invalidated, unioned with any strip not yet drawn.
		int x1 = startX + startMarginX + (graphWidth * (tesu - 1)) / spanMoves - 1;
		int x2 = startX + startMarginX + (graphWidth * tesu) / spanMoves;
		if (invalidRect.IsEmpty)
			invalidRect = new CGRect(x1, 0, x2 - x1, Bounds.Height);
		else
			invalidRect = CGRect.Union(invalidRect, new CGRect(x1, 0, x2 - x1, Bounds.Height));
		Layer.SetNeedsDisplayInRect(invalidRect);
	}

	public void UndoScore()
	{
		// Removes the last two entries from each list, so each must hold at least two; tesu and
		// showGraphCount are left unchanged.
		scoreList.RemoveRange(scoreList.Count - 2, 2);
		scoreSetList.RemoveRange(scoreSetList.Count - 2, 2);
		moveList.RemoveRange(moveList.Count - 2, 2);
		Layer.SetNeedsDisplay();
	}

	public bool HasScore()
	{
		return scoreList.Count > 0;
	}

	public string GetScoreListStr()
	{
		string sList = "";
		for (int i = 0; i < scoreList.Count; ++i)
		{
			if (!sList.Equals(""))
				sList += ",";

			int score = scoreList[i];
			string sStr = score.ToString();
			// Off the main window, unset zeros are written as "-0" so that ShowGraph can restore
			// them as unset.
			if (!onMainWindow && score == 0 && !scoreSetList[i])
				sStr = "-0";
			sList += sStr;
		}
		return sList;
	}

	public AnnotationSymbol GetAnnotationSymbol(int index)
	{
		// Compares the score at index with the one before it; both must be real evaluations.
		if (index < 2 || index >= scoreList.Count || index >= scoreSetList.Count)
			return AnnotationSymbol.Nothing;

		if (!scoreSetList[index - 1] || !scoreSetList[index])
			return AnnotationSymbol.Nothing;

		int lastScore = scoreList[index - 1];
		int score = scoreList[index];
		int abs = Math.Min(Math.Abs(lastScore), Math.Abs(score));
		int sum, sum2;
		// The long cast keeps the sign test from overflowing. When one score is zero, the product
		// is not positive, so the second branch applies with abs 0.
		if ((long) lastScore * score > 0)
		{
			// 同符号
			sum = Math.Max(-abs / 2 + 500, 400);
			sum2 = Math.Max(-abs / 2 + 300, 240);
		}
		else if (abs < 1000)
		{
			// 異符号
			sum = 3 * abs / 10 + 500;
			sum2 = 18 * abs / 100 + 300;
		}
		else
			return AnnotationSymbol.Nothing;	// 常識的な点数

		// The mover signs alternate, so the sum measures the swing. For 100 then 500, abs is 100,
		// sum is 450 and sum2 is 250, and 600 exceeds 450, giving Blunder.
		if (lastScore + score > sum)
			return AnnotationSymbol.Blunder;
		if (lastScore + score > sum2)
			return AnnotationSymbol.Mistake;
		if (lastScore + score < -sum)
			return AnnotationSymbol.Brilliant;
		if (lastScore + score < -sum2)
			return AnnotationSymbol.Good;

		return AnnotationSymbol.Nothing;
	}

	public void ShowGraph(byte which, List<Te> mList, string scoreListStr, bool onMain)
	{
		// Scores and moves are appended to the current lists, with the length check done against
		// MoveUtil.CountRealMoves(mList).
		int moveCount = MoveUtil.CountRealMoves(mList);

		tesu = 0;
		string[] scoreStr = scoreListStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		if (onMain)
		{
			if (scoreStr.Length != moveCount)
				return;	// ファイルが壊れているため棋譜のロードを中断
		}
		else
		{
			if (scoreStr.Length > moveCount + 1)
				return;	// ファイルが壊れているため棋譜のロードを中断
		}
		whichStart = which;
		foreach (Te te in mList)
			moveList.Add(new Te(te));
		showGraphCount = moveList.Count;
		foreach (string s in scoreStr)
		{
			if (int.TryParse(s, out int score))
			{
				scoreList.Add(score);
				// "-0" parses as 0 but is recorded as unset, which matches GetScoreListStr.
				scoreSetList.Add(!s.Equals("-0"));
			}
			else
			{
				// Any entry that does not parse resets the graph to empty with the first side as
				// the first mover.
				whichStart = WHO8_SENTE;
				scoreList.Clear();
				scoreSetList.Clear();
				moveList.Clear();
				showGraphCount = 0;
				return;
			}
		}
		Layer.SetNeedsDisplay();
	}

	public void ChangeShowMoves(List<Te> mList, int currTesu)
	{
		if (moveList.Count == 0)
			return;
		// When the displayed move list changes, only the count from
		// MoveUtil.CountSameMoves(moveList, mList) is shown, and the cursor is clamped to it.
		int showCount = MoveUtil.CountSameMoves(moveList, mList);
		if (showCount != showGraphCount)
		{
			showGraphCount = showCount;
			if (tesu > showGraphCount)
				tesu = showGraphCount;
			else if (currTesu <= showGraphCount)
				tesu = currTesu;
			Layer.SetNeedsDisplay();
		}
	}

	public int GetShowGraphCount()
	{
		return showGraphCount;
	}

	// 編集メニューのundo, redoが motionでえらばれたときに呼ばれる
	public void SetTesu(int currTesu)
	{
		if (scoreList.Count == 0 || currTesu == tesu)
			return;

		// Clamps to the stored scores and to the shown count, then invalidates the one-point
		// columns at the old and new cursor x so that the dashed line moves.
		currTesu = Math.Min(Math.Min(currTesu, scoreList.Count), showGraphCount);

		int spanMoves = GetSpanMoves(scoreList.Count);
		int x1 = startX + startMarginX + (graphWidth * tesu) / spanMoves - 1;
		int x2 = startX + startMarginX + (graphWidth * currTesu) / spanMoves - 1;
		CGRect clearRect = new CGRect(x1, 0, 1, Bounds.Height);
		CGRect newRect = new CGRect(x2, 0, 1, Bounds.Height);
		Layer.SetNeedsDisplayInRect(clearRect);
		Layer.SetNeedsDisplayInRect(newRect);

		tesu = currTesu;
	}

	/// <summary>
	/// Walks back from the cursor to the first move whose x lies more than invalidRect's width left
	/// of the cursor's x, and returns 0 if no move does.
	/// </summary>
	int StartIndexOfRedrawScore()
	{
		int spanMoves = GetSpanMoves(scoreList.Count);
		int xx = startX + startMarginX + (graphWidth * tesu) / spanMoves;
		int startIndexOfDraw = 0;
		for (int i = tesu - 1; i >= 0; --i)
		{
			int x = startX + startMarginX + (graphWidth * i) / spanMoves - 1;
			if (xx - x > invalidRect.Width)
			{
				startIndexOfDraw = i;
				break;
			}
		}
		return startIndexOfDraw;
	}

	/// <summary>
	/// Rounds up to a multiple of 50 and is never 0: 0 or 50 give 50, 51 gives 100, 120 gives 150.
	/// </summary>
	int GetSpanMoves(int allMoves)
	{
		return ((allMoves - 1) / 50 + 1) * 50;
	}
	
	public void ChangeGraphWidth()
	{
		graphWidth = (int)Bounds.Width - (startX + startMarginX + endMarginX);
		InitializeImages();
		DrawCurrentImage();
	}

	public override void MouseDown(NSEvent theEvent)
	{
		CGPoint clickPoint = ConvertPointFromView(theEvent.LocationInWindow, null);
		if (scoreList.Count > 0 && !mainViewController.IsKomaMovingWithMouse())
		{
			if (mainViewController.IsChangeableMode() || (mainViewController.BoardMode == BoardMode.MakeGame &&
				mainViewController.makeGamePref.MakeBranch) || (mainViewController.BoardMode == BoardMode.Analyze &&
				mainViewController.IsAnalyzePositionChangeable()))
			{
				// 編集、解析中、棋譜作成中
				int tesu = 0;
				// Gives the click offset from the first bar's left edge. Clicks at or left of that
				// edge select move 0.
				int x = (int)clickPoint.X - (startX + startMarginX - 1);
				if (x > 0)
				{
					// For example, with a span of 50, a graphWidth of 300 and x = 30: 50 * 30 /
					// 300 + 1 = 6, which is then capped by the score count and showGraphCount.
					tesu = Math.Min((GetSpanMoves(scoreList.Count) * x) / graphWidth + 1, scoreList.Count);
					tesu = Math.Min(tesu, showGraphCount);
				}
				if (tesu != this.tesu || tesu < mainViewController.GetTesu())
					mainViewController.SetTesu(tesu);
			}
		}
	}

	public override void KeyDown(NSEvent theEvent)
	{
		if (scoreList.Count > 0 && mainViewController.IsChangeableMode())
		{
			if (theEvent.KeyCode == (int)KeyCode.DownArrow || theEvent.KeyCode == (int)KeyCode.RightArrow)
			{
				if (tesu < Math.Min(scoreList.Count, showGraphCount))
					mainViewController.SetTesu(tesu + 1);
			}
			else if (theEvent.KeyCode == (int)KeyCode.UpArrow || theEvent.KeyCode == (int)KeyCode.LeftArrow)
			{
				if (tesu > 0)
				{
					int currTesu = mainViewController.GetTesu();
					// Steps back from whichever is later, the graph cursor or the main
					// controller's move.
					mainViewController.SetTesu(Math.Max(tesu - 1, currTesu - 1));
				}
			}
		}
	}

	public override void ScrollWheel(NSEvent theEvent)
	{
		if (theEvent.DeltaY != 0)
		{
			if (onMainWindow)
				mainViewController.KifuMoveTimeScrollWheel(theEvent.DeltaY > 0);
			else
				analyzeGameResultViewController.InfoScrollWheel(theEvent.DeltaY > 0);
		}
	}

	// context: NSCGContextにキャスト可能

	[Export("drawLayer:inContext:")]
	public void DrawLayer(CoreAnimation.CALayer layer, CGContext context)
	{
		if (!drawForCopy)
		{
			NSGraphicsContext.GlobalSaveGraphicsState();
			NSGraphicsContext.CurrentContext = NSGraphicsContext.FromGraphicsPort(context, true);
		}

		int spanMoves = GetSpanMoves(scoreList.Count);
		// The base scale is composited first so that the bars are drawn over it.
		currentImage.Draw(currentImage.AlignmentRect, currentImage.AlignmentRect, NSCompositingOperation.SourceOver, 1);

		int count = Math.Min(scoreList.Count, showGraphCount);
		for (int i = 0; i <  count; ++i)
			DrawScoreRect(spanMoves, i);
		invalidRect = CGRect.Empty;

		// The span labels and cursor are drawn whenever scores exist, during an engine match on
		// the main window, or in game analysis off it.
		if (scoreList.Count > 0 || (onMainWindow && (mainViewController.BoardMode == BoardMode.Match &&
			mainViewController.IsEngineMatch())) || (!onMainWindow && mainViewController.BoardMode ==
			BoardMode.AnalyzeGame))
		{
			DrawSpanNumbers(spanMoves);
			DrawDashLine(spanMoves);
		}

		if (!drawForCopy)
			NSGraphicsContext.GlobalRestoreGraphicsState();
	}

	void DrawScoreRect(int spanMoves, int index)
	{
		NSColor color = NSColor.Black;
		int score = 0;
		// Scores at the second mover's indices are negated and drawn in white, so that both sides'
		// bars share one sign convention.
		if ((whichStart == WHO8_SENTE && index % 2 == 0) || (whichStart == WHO8_GOTE && index % 2 == 1))
			score = scoreList[index];
		else
		{
			score = -scoreList[index];
			color = NSColor.White;
		}

		int x0 = startX + startMarginX + (graphWidth * index) / spanMoves;
		int x1 = startX + startMarginX + (graphWidth * (index + 1)) / spanMoves;
		int middle = (int)Bounds.Height / 2;
		int maxLength = middle - 1;
		// With a height of 201, middle is 100 and maxLength is 99; a score of 500 at a range of
		// 1000 gives 49 points above the middle.
		int length = maxLength * score / scoreRange;

		CGRect rect = CGRect.Empty;
		if (length >= 0)
		{
			int l = Math.Min(length, maxLength);
			rect = new CGRect(x0, middle + 1, x1 - x0, l);
		}
		else
		{
			int l = Math.Min(-length, maxLength);	// NSRectFillは高さ負で描画できない
			rect = new CGRect(x0, middle - l, x1 - x0, l);
		}
		// Bars narrower than one point (graphWidth smaller than the span) or of zero height are
		// skipped.
		if (rect.Height > 0 && rect.Width > 0)
		{
			NSBezierPath path = new NSBezierPath();
			path.AppendPathWithRect(rect);
			color.Set();
			path.Fill();
		}
	}

	void DrawDashLine(int spanMoves)
	{
		int x = startX + startMarginX + (graphWidth * tesu) / spanMoves - 1;

		nfloat[] dash = { (nfloat)3.0, (nfloat)1.0 };

		NSBezierPath path = new NSBezierPath();
		// The half-point offset centres the one-point line on a pixel column.
		path.MoveTo(new CGPoint(x + 0.5f, 0.0f));
		path.LineTo(new CGPoint(x + 0.5f, Bounds.Height));
		path.SetLineDash(dash, 3);

		NSColor.Red.Set();
		path.Stroke();
	}

	void DrawScaleNumbersAndLines()
	{
		NSBezierPath path = new NSBezierPath();
		path.MoveTo(new CGPoint(startX + 0.5f, 0.0f));
		path.LineTo(new CGPoint(startX + 0.5f, Bounds.Height));
		NSColor.Black.Set();
		path.Stroke();

		// 19 ticks spaced Bounds.Height / 20 apart. Labels run from -scoreRange + step to
		// scoreRange - step, with 0 at tick 10, whose line spans the full width.
		int h = (int)Bounds.Height / 20;
		int score = -scoreRange;
		int scoreStep = scoreRange / 10;
		for (int i = 1; i < 20; ++i)
		{
			// Views shorter than 201 points skip the odd ticks, but the score still advances so
			// that the remaining labels stay correct.
			if (Frame.Height < 201 && i % 2 == 1)
			{
				score += scoreStep;
				continue;
			}
			int hh = h * i;
			score += scoreStep;
			int endX = i == 10 ? (int)Bounds.Width : startX + 2;
			path.MoveTo(new CGPoint(startX - 1, hh + 0.5));
			path.LineTo(new CGPoint(endX, hh + 0.5));
			path.Stroke();

			// Retinaディスプレイでは半Pixelに対応する半Pointに描画されNSDrawBitmapで中途半端なPointにしか
			// 描画しないと2Pixelに及ぶぼやけた線がかかれてしまう。
			CGRect rect = new CGRect(0, hh - h, startX - 1, h * 2);
			// Each label is right-aligned in a box two ticks high centred on its tick, to the left
			// of the axis.
			StringUtil.MakeString(score.ToString(), "Arial", 9, NSColor.Black, NSTextAlignment.Right, rect,
				out CGRect drawingRect).DrawString(drawingRect);
		}
	}

	void DrawSpanNumbers(int spanMoves)
	{
		// currSpanMoves starts at 0, so the first call always builds the label images.
		if (spanMoves != currSpanMoves)
			MakeSpanNumberImages(spanMoves);

		int w = graphWidth + 2;
		for (int i = 0; i < 5; ++i)
		{
			// Each label's right edge sits at a fifth of the widened graph width along the bottom,
			// and the source rect is the text centred in its 30x20 image.
			CGRect drawing = new CGRect(new CGPoint(startX + startMarginX + (w * (i + 1)) / 5 - spanNumberSizes[i].Width,
				0), spanNumberSizes[i]);
			CGRect from = new CGRect(new CGPoint((tesuImages[i].AlignmentRect.Width - spanNumberSizes[i].Width) / 2,
				(tesuImages[i].AlignmentRect.Height - spanNumberSizes[i].Height) / 2), spanNumberSizes[i]);
			tesuImages[i].Draw(drawing, from, NSCompositingOperation.SourceOver, 1);
		}
	}

	void ReleaseDesignerOutlets()
	{
	}
}
