/*
 * Connects the move-and-time table and its branch menu to MainViewController. The table view turns
 * vertical wheel scrolling into a controller call, and the data source reports the row count from
 * a shared string list. The delegate fills MoveTime cells from that same list and forwards
 * selection changes. The menu delegate notifies the controller as the menu opens. Init must run
 * before any wheel event, since mainViewController is null until then.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

namespace ShogidokoroApple
{
	[Register ("KifuTableView")]
	/// <summary>
	/// 棋譜欄クラス
	/// </summary>
	public class KifuTableView : NSTableView
	{
		public KifuTableView (IntPtr handle) : base (handle)
		{
		}

		private MainViewController mainViewController;

		public void Init (MainViewController viewController)
		{
			mainViewController = viewController;
		}

		/// <summary>
		/// マウスホイールのスクロール
		/// </summary>
		/// <param name="theEvent"></param>
		public override void ScrollWheel (NSEvent theEvent)
		{
			// Events with zero DeltaY are ignored; a positive delta passes true and a negative one
			// passes false.
			if (theEvent.DeltaY != 0) {
				mainViewController.KifuMoveTimeScrollWheel (theEvent.DeltaY > 0);
			}
		}

		private void ReleaseDesignerOutlets ()
		{
		}
	}

	/// <summary>
	/// 棋譜欄のデータ源
	/// </summary>
	public class KifuTableViewDataSource : NSTableViewDataSource
	{
		/// <summary>
		/// Row count and cell text both read this list, so they stay in step only while it is not
		/// replaced.
		/// </summary>
		public List<string> kifuMoveTimeList;

		public KifuTableViewDataSource (List<string> list)
		{
			kifuMoveTimeList = list;
		}

		public override nint GetRowCount (NSTableView tableView)
		{
			return kifuMoveTimeList.Count;
		}
	}

	/// <summary>
	/// 棋譜欄のデリゲート
	/// </summary>
	public class KifuTableViewDelegate : NSTableViewDelegate
	{
		private KifuTableViewDataSource dataSource;
		private MainViewController mainViewController;

		public KifuTableViewDelegate (KifuTableViewDataSource source, MainViewController controller)
		{
			dataSource = source;
			mainViewController = controller;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Reuses or creates the view registered under the column's identifier; the cast
			// assumes it is an NSTableCellView.
			var cell = (NSTableCellView)tableView.MakeView (tableColumn.Identifier, this);
			if (tableColumn.Identifier == "MoveTime") {
				cell.TextField.StringValue = dataSource.kifuMoveTimeList[(int)row];
				cell.TextField.Font = FontUtil.KifuMoveTimeFont;
				return cell;
			}
			// Any column other than MoveTime gets no view.
			return null;
		}

		/// <summary>
		/// 棋譜のセレクション通知
		/// </summary>
		/// <param name="notification"></param>
		public override void SelectionDidChange (NSNotification notification)
		{
			mainViewController.KifuSelectionDidChange ();
		}
	}

	/// <summary>
	/// 分岐メニュー
	/// </summary>
	public class BranchMenuDelegate : NSMenuDelegate
	{
		private MainViewController mainViewController;

		public BranchMenuDelegate (MainViewController viewController)
		{
			mainViewController = viewController;
		}

		public override void MenuWillOpen (NSMenu menu)
		{
			// Runs before the menu is shown, so the controller can update its state first.
			mainViewController.KifuTableViewRightClick ();
		}

		public override void MenuWillHighlightItem (NSMenu menu, NSMenuItem item)
		{
		}
	}
}
