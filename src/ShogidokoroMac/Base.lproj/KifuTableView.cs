/*
 * Connects the move and time list and its branch menu to MainViewController. The view sends
 * vertical wheel scrolls to the controller. The data source holds the list of strings, and the
 * delegate reads that same list to fill cells. The delegate also reports selection changes. The
 * menu delegate tells the controller just before the branch menu opens. Init must be called before
 * any wheel event reaches the view.
 */
using System;
using System.Collections.Generic;

using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj{
	[Register ("KifuTableView")]
	public partial class KifuTableView : NSTableView {
		private MainViewController mainViewController;

		public KifuTableView (IntPtr handle) : base (handle)
		{
		}

		public void Init(MainViewController viewController){
			mainViewController = viewController;
		}

		/// <summary>
		/// Base ScrollWheel is not called, so the controller decides what a wheel step does. A
		/// purely horizontal scroll (DeltaY 0) is ignored, and a positive DeltaY passes true.
		/// </summary>
		public override void ScrollWheel (NSEvent theEvent)
		{
			if(theEvent.DeltaY != 0L){
				mainViewController.KifuMoveTimeScrollWheel(theEvent.DeltaY > 0L);
			}
		}
	}

	public class KifuTableViewDataSource : NSTableViewDataSource{
		/// <summary>
		/// The delegate reads this same list, so the row count and the cell text always come from
		/// one source.
		/// </summary>
		public List<string> kifuMoveTimeList;

		public KifuTableViewDataSource(List<string> list){
			kifuMoveTimeList = list;
		}

		public override nint GetRowCount (NSTableView tableView)
		{
			return kifuMoveTimeList.Count;
		}
	}

	public class KifuTableViewDelegate : NSTableViewDelegate{
		private KifuTableViewDataSource dataSource;
		private MainViewController mainViewController;

		public KifuTableViewDelegate(KifuTableViewDataSource source, MainViewController controller){
			dataSource = source;
			mainViewController = controller;
		}

		/// <summary>
		/// Only the "MoveTime" column gets a cell. Any other column identifier gets null. The row
		/// is cast to int to index the shared list.
		/// </summary>
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView view = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
			if(tableColumn.Identifier == "MoveTime"){
				view.TextField.StringValue = dataSource.kifuMoveTimeList[(int)row];
				view.TextField.Font = FontUtil.KifuMoveTimeFont;
				return view;
			}
			else{
				return null;
			}
		}

		public override void SelectionDidChange (NSNotification notification)
		{
			mainViewController.KifuSelectionDidChange();
		}
	}

	public class BranchMenuDelegate : NSMenuDelegate{
		private MainViewController mainViewController;

		public BranchMenuDelegate(MainViewController viewController){
			mainViewController = viewController;
		}

		/// <summary>
		/// Runs before the menu is shown, so the controller can rebuild the branch items first.
		/// </summary>
		public override void MenuWillOpen (NSMenu menu)
		{
			mainViewController.KifuTableViewRightClick();
		}

		public override void MenuWillHighlightItem (NSMenu menu, NSMenuItem item)
		{
		}
	}
}
