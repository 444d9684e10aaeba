/*
 * Binds a list of ThinkInfo rows to an AppKit table and handles the principal-variation pop-up
 * menu. The delegate reads rows from the data source's thinkInfoList, so that one shared list sets
 * both the row count and each cell's text. PvMenuDelegate passes menu open and close events on to
 * whichever of its two view controllers was supplied.
 */
using System;
using AppKit;
using Foundation;

namespace ShogidokoroApple
{
	public class InfoTableViewDelegate : NSTableViewDelegate
	{
		/// <summary>
		/// Shared with the table's data source, so cell text comes from the same list whose Count
		/// the table uses as its row count.
		/// </summary>
		private InfoTableViewDataSource dataSource;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="source">Data source</param>
		public InfoTableViewDelegate (InfoTableViewDataSource source)
		{
			dataSource = source;
		}

		/// <summary>
		/// Synthesize and return an row item view.
		/// </summary>
		/// <param name="tableView">Table view</param>
		/// <param name="tableColumn">Table column</param>
		/// <param name="row">Row number</param>
		/// <returns>Synthesized view.</returns>
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			// Reuses or creates a cell view registered under the column's identifier; the cast
			// requires that view to be an NSTableCellView.
			NSTableCellView view = (NSTableCellView)tableView.MakeView (tableColumn.Identifier, this);

			//apply mono font to some columns
			if (tableColumn.Identifier.Equals ("Time")
			    || tableColumn.Identifier.Equals ("Depth")
			    || tableColumn.Identifier.Equals ("Nodes")
			    || tableColumn.Identifier.Equals ("Score"))
			{
				// Numeric columns get a monospaced font so digits line up from row to row, and
				// Bound gets its own monospaced font.
				view.TextField.Font = FontUtil.MonoNumberFont;
			}
			else if (tableColumn.Identifier.Equals("Bound"))
			{
				view.TextField.Font = FontUtil.MonoBoundFont;
			}

			// Each known column shows one InfoItem of that row's ThinkInfo; for example the Depth
			// cell of row 2 shows thinkInfoList[2].GetInfoItem(InfoItem.Depth), such as "10/15".
			switch (tableColumn.Identifier)
			{
				case "Time":
					view.TextField.StringValue = dataSource.thinkInfoList [(int)row].GetInfoItem (InfoItem.Time);
					return view;
				case "Depth":
					view.TextField.StringValue = dataSource.thinkInfoList [(int)row].GetInfoItem (InfoItem.Depth);
					return view;
				case "Nodes":
					view.TextField.StringValue = dataSource.thinkInfoList [(int)row].GetInfoItem (InfoItem.Nodes);
					return view;
				case "Score":
					view.TextField.StringValue = dataSource.thinkInfoList [(int)row].GetInfoItem (InfoItem.Score);
					return view;
				case "Bound":
					view.TextField.StringValue = dataSource.thinkInfoList [(int)row].GetInfoItem (InfoItem.Bound);
					return view;
				case "Pv":
					view.TextField.StringValue = dataSource.thinkInfoList [(int)row].GetInfoItem (InfoItem.Pv);
					return view;
			}

			// Columns with any other identifier get no view.
			return null;
		}
	}

    public class PvMenuDelegate : NSMenuDelegate
    {
        private InfoViewController infoViewController;
        private AnalyzeGameResultViewController analyzeGameResultViewController;

        /// <summary>
        /// Either controller may be null; each handler calls only the ones that were given.
        /// </summary>
        public PvMenuDelegate(InfoViewController info, AnalyzeGameResultViewController analyze)
        {
            infoViewController = info;
            analyzeGameResultViewController = analyze;
        }

        //menu will open
        public override void MenuWillOpen(NSMenu menu)
        {
            if (infoViewController != null)
            {
                infoViewController.SetPvMenu();
            }

            if (analyzeGameResultViewController != null)
            {
                analyzeGameResultViewController.SetPvMenu();
            }
        }

        //menu closed
        public override void MenuDidClose(NSMenu menu)
        {
            if (infoViewController != null)
            {
                // Only the info controller hears about the menu closing; the analysis controller
                // gets no close call.
                infoViewController.PvMenuClosed();
            }
        }

        //menu item will be highlighted
        public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
        {
        }
    }
}
