/*
 * Backs a save panel's accessory view, which offers a file-type pop-up and an add-suffix checkbox.
 * Init stores the panel kind, the initially selected index and the checkbox default. The first
 * ViewWillAppear fills the pop-up with that kind's type list and applies the stored values. The
 * panel's owner then reads back the selected index, the checkbox state and, through
 * GetCurrentSuffix, the extension to append.
 */
using System;
using Foundation;
using AppKit;
namespace ShogidokoroMac.Base.lproj
{
    [Register("SaveAccessoryViewController")]
    public class SaveAccessoryViewController : NSViewController
    {
        SavePanelType savePanelType;
        int defaultIndex;
        bool autoSuffix;

        bool firstAppear = true;

        /// <summary>
        /// GetCurrentSuffix indexes these tables with the pop-up's selected index, so their order
        /// must match the items added in ViewWillAppear.
        /// </summary>
        string[] kifuSuffixes = { "kif", "ki2", "csa", "psn" };
        string[] positionSuffixes = { "kif", "bod", "csa", "psn" };
        string[] imageSuffixes = { "png", "jpg" };

        public SaveAccessoryViewController(nint handle) : base(handle)
        {
        }

        /// <summary>
        /// Only stores the values; the controls are set later in ViewWillAppear, so this has to run
        /// before the view first appears.
        /// </summary>
        public void Init(SavePanelType type, int index, bool auto)
        {
            savePanelType = type;
            defaultIndex = index;
            autoSuffix = auto;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The pop-up is filled once; a second pass would append the same items again.
            if (firstAppear)
                firstAppear = false;
            else
                return;

            if (savePanelType == SavePanelType.Kifu)
                typePopUpButton.AddItems(kifuSuffixes);
            else if (savePanelType == SavePanelType.Position)
                typePopUpButton.AddItems(positionSuffixes);
            else if (savePanelType == SavePanelType.Analysis)
                typePopUpButton.AddItems(new[] { "kfk" });
            else if (savePanelType == SavePanelType.Image)
                typePopUpButton.AddItems(new[] { "png", "jpeg" });

            // defaultIndex refers to whichever list was just added; for example, 2 on a Kifu panel
            // selects csa.
            typePopUpButton.SelectItem(defaultIndex);

            addSuffixCheckBox.State = autoSuffix ? NSCellStateValue.On : NSCellStateValue.Off;
        }

        public int GetTypePopUpIndex()
        {
            return (int)typePopUpButton.IndexOfSelectedItem;
        }

        public bool AutoSuffix()
        {
            return addSuffixCheckBox.State == NSCellStateValue.On;
        }

        /// <summary>
        /// Returns a dot-prefixed extension for the selected item; for example, Position with index
        /// 1 gives ".bod". It returns an empty string when the checkbox is off, or when the panel
        /// type matches none of the four branches.
        /// </summary>
        public string GetCurrentSuffix()
        {
            if (addSuffixCheckBox.State == NSCellStateValue.On)
            {
                if (savePanelType == SavePanelType.Kifu)
                    return "." + kifuSuffixes[typePopUpButton.IndexOfSelectedItem];
                else if (savePanelType == SavePanelType.Position)
                    return "." + positionSuffixes[typePopUpButton.IndexOfSelectedItem];
                else if (savePanelType == SavePanelType.Analysis)
                    return ".kfk";
                else if (savePanelType == SavePanelType.Image)
                    return "." + imageSuffixes[typePopUpButton.IndexOfSelectedItem];
            }

            return "";
        }

        [Outlet]
        NSButton addSuffixCheckBox { get; set; }

        [Outlet]
        NSPopUpButton typePopUpButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (typePopUpButton != null)
            {
                typePopUpButton.Dispose();
                typePopUpButton = null;
            }

            if (addSuffixCheckBox != null)
            {
                addSuffixCheckBox.Dispose();
                addSuffixCheckBox = null;
            }
        }
    }
}
