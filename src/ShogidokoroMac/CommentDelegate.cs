/*
 * Serves as the text view delegate for the comment editor. It builds that view's right-click menu
 * and forwards every text change to MainViewController.CommentChanged. Before showing the menu, it
 * asks the controller about the current board mode and about cut, copy and paste. It then appends
 * an item that adds the comment's line of moves to the game tree.
 */
using System;
using AppKit;
using Foundation;
using ShogidokoroMac.Base.lproj;
using ShogidokoroMac.Properties;
using static ShogidokoroMac.Base.lproj.MainViewController;

namespace ShogidokoroMac {
	public class CommentDelegate: NSTextViewDelegate {
		private MainViewController mainViewController;

		public CommentDelegate(MainViewController viewController) {
			mainViewController = viewController;
		}

		/* 右クリックメニューを作成 */
		public override NSMenu MenuForEvent( NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex ) {
			/* 右クリックメニューが有効かどうか調べる */
			BoardMode mode = mainViewController.BoardMode;
			// The menu is shown only in a changeable mode, in Analyze mode, or in MakeGame mode
			// with MakeBranch on. Every other case returns null, so no context menu appears.
			if (!mainViewController.IsChangeableMode() && mode != BoardMode.Analyze) {
				if (mode != BoardMode.MakeGame || !mainViewController.makeGamePref.MakeBranch) {
					return null;
				}
			}

			/* 右クリックメニューのオプションを設定 */
			menu.AllowsContextMenuPlugIns = false;
			// Automatic enabling is turned off so the Enabled values set below stay as set and are
			// not overwritten by menu validation.
			menu.AutoEnablesItems = false;

			/* カット、コピー、ペーストのメニューが有効かどうか調べる */
			foreach (NSMenuItem menuItem in menu.Items) {
				// Items without an action, such as separators, are skipped before their selector
				// name is read.
				if (menuItem.Action != null) {
					if (menuItem.Action.Name.Equals("cut:")) {
						menuItem.Enabled = mainViewController.CanCutComment();

					} else if (menuItem.Action.Name.Equals("copy:")) {
						menuItem.Enabled = mainViewController.CanCopyComment();

					} else if (menuItem.Action.Name.Equals("paste:")) {
						menuItem.Enabled = mainViewController.CanPasteComment();
					}
				}
			}

			/* セパレータを追加 */
			menu.AddItem(NSMenuItem.SeparatorItem);

			/* 本譜に追加を作成 */
			NSMenuItem addPvToBranchMenuItem = new NSMenuItem(Resources.AddPvToBranch, addPvToBranchMenuItem_Click);
			menu.AddItem(addPvToBranchMenuItem);

			// The item is still added when the comment holds no valid line of moves, but it is
			// shown disabled.
			addPvToBranchMenuItem.Enabled = mainViewController.IsCommentPvValid();

			return menu;
		}

		void addPvToBranchMenuItem_Click(object sender, EventArgs e) {
			mainViewController.AddCommentPvToBranch();
		}

		public override void TextDidChange (NSNotification notification) {
			mainViewController.CommentChanged();
		}
	}
}
