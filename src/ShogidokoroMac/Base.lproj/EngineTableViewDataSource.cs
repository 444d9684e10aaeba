/*
 * Reports the row count straight from the list it was given, which is the controller's own list,
 * so additions and removals show up on the next ReloadData.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// TableViewを管理するクラス
	/// </summary>
	public class EngineTableViewDataSource : NSTableViewDataSource
	{
		// TableViewの配列
		public List<Engine> engineList;

		/// <summary>
		/// TableViewの配列を記憶する
		/// </summary>
		/// <param name="list">List.</param>
		public EngineTableViewDataSource(List<Engine> list)
		{
			engineList = list;
		}

		// Tableの行数
		public override nint GetRowCount(NSTableView tableView)
		{
			return engineList.Count;
		}
	}
}
