/*
 * Builds the cells for the engine table and passes selection changes back to the controller. Each
 * row shows the engine's NameWithSuffix, with its path as the tooltip.
 */
using System;
using AppKit;
using Foundation;

namespace ShogidokoroMac.Base.lproj
{
	/// <summary>
	/// delegateクラス
	/// </summary>
	public class EngineTableViewDelegate : NSTableViewDelegate
	{
		// データソース
		EngineTableViewDataSource dataSource;

		// コントローラー
		EngineManageViewController engineManageViewController;

		/// <summary>
		/// データソースとコントローラーを記憶する
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="controller">Controller.</param>
		public EngineTableViewDelegate(EngineTableViewDataSource source, EngineManageViewController controller)
		{
			dataSource = source;
			engineManageViewController = controller;

		}

		/// <summary>
		///  表示するセルをIDから実体に結び付けているメソッド
		/// </summary>
		/// <returns>The view for item.</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="tableColumn">Table column.</param>
		/// <param name="row">Row.</param>
		public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTableCellView view = (NSTableCellView)tableView.MakeView(tableColumn.Identifier, this);
			// Only the "EngineName" column is handled; any other identifier fails a debug
			// assertion and gets no view.
			if (tableColumn.Identifier == "EngineName") {
				view.TextField.StringValue = dataSource.engineList[(int)row].NameWithSuffix;
				view.ToolTip = dataSource.engineList[(int)row].Path;
				return view;
			} else {
				System.Diagnostics.Debug.Fail("Unknown column");
				return null;
			}
		}

		// TableViewの選択が変わったとき
		// http://developer.xamarin.com/guides/mac/advanced_mac/using_appkit/tables/
		public override void SelectionDidChange(NSNotification notification)
		{
			// The controller then updates the button states and the suffix label for the new
			// selection.
			engineManageViewController.EngineSelectionDidChange();
		}
	}
}
