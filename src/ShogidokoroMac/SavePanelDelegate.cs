/*
 * Adds the file extension chosen in the save panel's accessory view to the name the user types.
 */
using System;
using AppKit;
using ShogidokoroMac.Base.lproj;

namespace ShogidokoroMac {
	public class SavePanelDelegate: NSOpenSavePanelDelegate {
		private SaveAccessoryViewController accessoryController;

		public SavePanelDelegate(SaveAccessoryViewController viewController) {
			accessoryController = viewController;
		}

		public override string UserEnteredFilename(NSSavePanel panel, string filename, bool confirmed) {
			/* セーブパネルの入力項目が変更された時に呼び出される */
			string suffix = accessoryController.GetCurrentSuffix();
			if (!suffix.Equals("")) {
				// The check ignores case, so with ".kif" chosen, "game.KIF" is left unchanged,
				// while "game" becomes "game.kif".
				if (!filename.EndsWith(suffix, true, null)) {
					filename += suffix;
				}
			}
			return filename;
		}
	}
}
