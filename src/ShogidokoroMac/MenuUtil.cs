/*
 * Reshapes the app's main menu after launch and the context menus of text views. It also keeps
 * references to the board-view menu items so they can later be enabled or disabled together.
 * CustomizeMenuItems finds menus by their position in the main menu and items by their English
 * titles or action names. SetBoardViewMenuEnable works only after CustomizeMenuItems has stored
 * the items; before that, the static fields are null.
 */
using System;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace ShogidokoroMac {
	static class MenuUtil {
		private static NSMenuItem rotateBoardMenuItem;
		private static NSMenuItem boardScale100PercentMenuItem, boardScale150PercentMenuItem, boardScale200PercentMenuItem, boardScale300PercentMenuItem, boardScale400PercentMenuItem;

		public static void CustomizeMenuItems() {
			/* Shogidokoroメニュー */
			foreach (NSMenuItem menu in NSApplication.SharedApplication.MainMenu.ItemAt(0).Submenu.Items) {
				if ((menu.Action != null) && menu.Action.Name.Equals("terminate:")) {
					// Sends Quit to the app's own quitApp: action instead of the standard
					// terminate:, so the app can run its own shutdown steps.
					menu.Action = new Selector("quitApp:");
				}
			}
			/* fileメニュー */
			NSMenu fileMenu = NSApplication.SharedApplication.MainMenu.ItemAt(1).Submenu;
			foreach (NSMenuItem menu in fileMenu.Items) {
				// Items are matched by their English titles, so these removals take effect only
				// when the menu titles appear in English.
				if (menu.Title.Equals("New") || menu.Title.Equals("Open Recent") || menu.Title.Equals("Close") || menu.Title.Equals("Revert to Saved") || menu.Title.Equals("Page Setup…") || menu.Title.Equals("Print…")) {
					fileMenu.RemoveItem(menu);
				}
			}
			/* Editメニュー */
			NSMenu editMenu = NSApplication.SharedApplication.MainMenu.ItemAt(2).Submenu;
			foreach (NSMenuItem menu in editMenu.Items) {
				if (menu.Title.Equals("Paste and Match Style") || menu.Title.Equals("Find") || menu.Title.Equals("Spelling and Grammar") || menu.Title.Equals("Substitutions") || menu.Title.Equals("Transformations") || menu.Title.Equals("Speech")) {
					editMenu.RemoveItem(menu);
				}
			}
			/* Viewメニュー */
			NSMenu viewMenu = NSApplication.SharedApplication.MainMenu.ItemAt(6).Submenu;
			foreach (NSMenuItem menu in viewMenu.Items) {
				if (menu.Title.Equals("Show Toolbar") || menu.Title.Equals("Customize Toolbar…")) {
					viewMenu.RemoveItem(menu);
				}
			}
			// These positions are read after the toolbar items above have been removed, so item 0
			// is taken as the rotate item and items 5 to 9 as the five scale items.
			rotateBoardMenuItem = viewMenu.ItemAt(0);
			boardScale100PercentMenuItem = viewMenu.ItemAt(5);
			boardScale150PercentMenuItem = viewMenu.ItemAt(6);
			boardScale200PercentMenuItem = viewMenu.ItemAt(7);
			boardScale300PercentMenuItem = viewMenu.ItemAt(8);
			boardScale400PercentMenuItem = viewMenu.ItemAt(9);
			/* Helpメニュー */
			NSMenu helpMenu = NSApplication.SharedApplication.MainMenu.ItemAt(8).Submenu;
			foreach (NSMenuItem menu in helpMenu.Items) {
				if (menu.Title.Equals("Shogidokoro Help")) {
					helpMenu.RemoveItem(menu);
				}
			}
			/* Windowメニュー */
			NSApplication.SharedApplication.MainMenu.RemoveItemAt(3);
			/* 音声入力と絵文字入力を削除 */
			NSUserDefaults userDefaults = NSUserDefaults.StandardUserDefaults;
			// These user default keys turn off the Start Dictation and Emoji & Symbols items that
			// the system adds to the Edit menu.
			userDefaults.SetValueForKey(NSNumber.FromBoolean(true), new NSString("NSDisabledDictationMenuItem"));
			userDefaults.SetValueForKey(NSNumber.FromBoolean(true), new NSString("NSDisabledCharacterPaletteMenuItem"));
		}

		public static void CustomizeTextMenuItems(NSText text) {
			NSMenu menu = text.Menu;
			foreach (NSMenuItem menuItem in menu.Items) {
				// Only cut, copy and paste remain, plus any item without an action, such as
				// separators.
				if ((menuItem.Action != null) && (!menuItem.Action.Name.Equals("cut:") && !menuItem.Action.Name.Equals("copy:") && !menuItem.Action.Name.Equals("paste:"))) {
					menu.RemoveItem(menuItem);
				}
			}
		}

		public static void SetBoardViewMenuEnable(bool enable) {
			rotateBoardMenuItem.Enabled = enable;
			boardScale100PercentMenuItem.Enabled = enable;
			boardScale150PercentMenuItem.Enabled = enable;
			boardScale200PercentMenuItem.Enabled = enable;
			boardScale300PercentMenuItem.Enabled = enable;
			boardScale400PercentMenuItem.Enabled = enable;
		}

	}
}
