using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace ShogidokoroApple
{
    /// <summary>
    /// Info table view data source
    /// </summary>
    public class InfoTableViewDataSource : NSTableViewDataSource
    {
        public List<ThinkInfo> thinkInfoList;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list">Thinking information to be used for the table</param>
        public InfoTableViewDataSource(List<ThinkInfo> list)
        {
            // The list is kept by reference, so rows the caller adds to it show up after the table
            // reloads.
            thinkInfoList = list;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return (thinkInfoList.Count);
        }
    }
}
