/*
 * Controls the graph pane. It hands the main controller to a menu delegate that checks the current
 * score range, rebuilds the graph's width and images after each layout unless the window is
 * zooming or the view has no size, and routes the five score-range menu items to
 * MainViewController.SetScoreRange. Each item acts only when the preference differs from its
 * value. Init must run before any menu action, because each action uses mainViewController.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using ObjCRuntime;

namespace ShogidokoroApple;

[Register("GraphViewController")]
public class GraphViewController : NSViewController
{
	MainViewController mainViewController;

	// initWithCoder に該当
	public GraphViewController(IntPtr handle) : base(handle)
	{
	}

	public void Init(MainViewController viewController)
	{
		mainViewController = viewController;
		scoreRangeMenu.Delegate = new ScoreRangeMenuDelegate(viewController.viewPref);
	}

	// NSViewControllerにKVOによる監視機能がないため
	public override void ViewDidLayout()
	{
		base.ViewDidLayout();
		// ウィンドウ全体のリサイズ中
		MainWindowDelegate mainWindowDelegate = (MainWindowDelegate)View.Window.Delegate;
		// A null delegate does not stop the rebuild, but a zero or negative width or height does.
		if (mainWindowDelegate != null && mainWindowDelegate.ZoomingWindowNow() ||
			View.Frame.Width <= 0 || View.Frame.Height <= 0)
			return;
		((GraphView)View).ChangeGraphWidth();
	}

	[Outlet]
	NSMenu scoreRangeMenu { get; set; }

	[Action("fiveKMenuItem_Click:")]
	void fiveKMenuItem_Click(NSObject sender)
	{
		if (mainViewController.viewPref.ScoreRange != 5000)
			mainViewController.SetScoreRange(5000);
	}

	[Action("oneKMenuItem_Click:")]
	void oneKMenuItem_Click(NSObject sender)
	{
		if (mainViewController.viewPref.ScoreRange != 1000)
			mainViewController.SetScoreRange(1000);
	}

	[Action("tenKMenuItem_Click:")]
	void tenKMenuItem_Click(NSObject sender)
	{
		if (mainViewController.viewPref.ScoreRange != 10000)
			mainViewController.SetScoreRange(10000);
	}

	[Action("threeKMenuItem_Click:")]
	void threeKMenuItem_Click(NSObject sender)
	{
		if (mainViewController.viewPref.ScoreRange != 3000)
			mainViewController.SetScoreRange(3000);
	}

	[Action("twoKMenuItem_Click:")]
	void twoKMenuItem_Click(NSObject sender)
	{
		if (mainViewController.viewPref.ScoreRange != 2000)
			mainViewController.SetScoreRange(2000);
	}

	void ReleaseDesignerOutlets()
	{
		if (scoreRangeMenu != null)
		{
			scoreRangeMenu.Dispose();
			scoreRangeMenu = null;
		}
	}
}

/// <summary>
/// Reads the range from the shared ViewPref each time the menu opens, so the checkmark follows
/// changes made elsewhere.
/// </summary>
public class ScoreRangeMenuDelegate : NSMenuDelegate
{
	ViewPref viewPref;

	public ScoreRangeMenuDelegate(ViewPref pref)
	{
		viewPref = pref;
	}

	public override void MenuWillOpen(NSMenu menu)
	{
		// Item order is fixed: indices 0 to 4 are 1000, 2000, 3000, 5000 and 10000, and only the
		// item that matches is checked.
		menu.ItemAt(0).State = viewPref.ScoreRange == 1000 ? NSCellStateValue.On : NSCellStateValue.Off;
		menu.ItemAt(1).State = viewPref.ScoreRange == 2000 ? NSCellStateValue.On : NSCellStateValue.Off;
		menu.ItemAt(2).State = viewPref.ScoreRange == 3000 ? NSCellStateValue.On : NSCellStateValue.Off;
		menu.ItemAt(3).State = viewPref.ScoreRange == 5000 ? NSCellStateValue.On : NSCellStateValue.Off;
		menu.ItemAt(4).State = viewPref.ScoreRange == 10000 ? NSCellStateValue.On : NSCellStateValue.Off;
	}

	// Xcode8で数値入力テキストフィールドのスピンを閉じる時に例外が起こる
	public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
	{
	}
}
