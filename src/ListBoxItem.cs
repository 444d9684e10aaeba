/*
 * Carries a dragged list-box entry as its source ListBox plus the item's index there, both fixed
 * at construction, so the receiving side can find the original item.
 */
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// リストボックス間でドラッグする項目
    /// </summary>
    public class ListBoxItem
    {
        /// <summary>
        /// ドラッグ元のリストボックス
        /// </summary>
        public ListBox SrcListBox { get; private set; }

        /// <summary>
        /// ドラッグ元のリストボックスでのインデックス
        /// </summary>
        public int Index { get; private set; }

        public ListBoxItem(ListBox srcListBox, int index)
        {
            SrcListBox = srcListBox;
            Index = index;
        }
    }
}
