/*
 * Keeps one line of play as three parallel lists: positions from the start (one more than the
 * moves), moves, and per-move times. A variation points to the line it branched from and the move
 * number where it begins, and the branching constructor seeds it with the parent's shared prefix.
 * Ancestor queries walk the ParentKifuInfo chain up to the root, whose parent is null. ApplyTo and
 * GetListFrom hand over list references rather than copies, so both sides then edit the same
 * lists.
 */
using System;
using System.Collections.Generic;

namespace Shogidokoro
{
    /// <summary>
    /// 棋譜情報。開始局面から一つの変化の最後までの局面・指し手・消費時間を持つ。
    /// 変化の場合は、親の棋譜情報と、変化が始まる手数（StartIndex）を持つ。
    /// </summary>
    public class KifuInfo
    {
        /// <summary>局面リスト（[0]が開始局面、[n]がn手目を指した後の局面）</summary>
        public List<Kyokumen> KyokumenList { get; private set; }

        /// <summary>指し手リスト（[n - 1]がn手目）</summary>
        public List<Te> MoveList { get; private set; }

        /// <summary>消費時間リスト（[n - 1]がn手目）</summary>
        public List<int> TimeList { get; private set; }

        /// <summary>分岐元の棋譜情報。本譜ならnull</summary>
        public KifuInfo ParentKifuInfo { get; set; }

        /// <summary>変化が始まる手数。本譜なら0</summary>
        public int StartIndex { get; set; }

        public KifuInfo()
        {
            KyokumenList = new List<Kyokumen>();
            MoveList = new List<Te>();
            TimeList = new List<int>();
            ParentKifuInfo = null;
            StartIndex = 0;
        }

        /// <summary>
        /// The three lists are new List objects, but their elements are the same Kyokumen and Te
        /// references as in org, and the parent link is shared too.
        /// </summary>
        public KifuInfo(KifuInfo org)
        {
            KyokumenList = new List<Kyokumen>(org.KyokumenList);
            MoveList = new List<Te>(org.MoveList);
            TimeList = new List<int>(org.TimeList);
            ParentKifuInfo = org.ParentKifuInfo;
            StartIndex = org.StartIndex;
        }

        /// <summary>
        /// parentのstartIndex手目から分岐する変化を作る。startIndex - 1手目までの局面・指し手・消費時間を写す。
        /// </summary>
        public KifuInfo(KifuInfo parent, int startIndex) : this()
        {
            ParentKifuInfo = parent;
            StartIndex = startIndex;
            if (parent == null)
            {
                return;
            }
            // Copies positions 0 to startIndex - 1; with startIndex 5 that is five positions here
            // and four moves below, keeping positions one ahead of moves. Each position goes
            // through new Kyokumen(...).
            for (int i = 0; i < startIndex && i < parent.KyokumenList.Count; i++)
            {
                KyokumenList.Add(new Kyokumen(parent.KyokumenList[i]));
            }
            // The parent's TimeList is read under the MoveList bound only, so it must be at least
            // as long as MoveList here.
            for (int i = 0; i < startIndex - 1 && i < parent.MoveList.Count; i++)
            {
                MoveList.Add(parent.MoveList[i]);
                TimeList.Add(parent.TimeList[i]);
            }
        }

        /// <summary>この棋譜情報のリストを現在のリストにする</summary>
        public void ApplyTo(ref List<Kyokumen> kyokumenList, ref List<Te> moveList, ref List<int> timeList)
        {
            // Only references are assigned; afterwards the caller's variables and these properties
            // name the same List objects.
            kyokumenList = KyokumenList;
            moveList = MoveList;
            timeList = TimeList;
        }

        /// <summary>リストを受け取る</summary>
        public void GetListFrom(List<Kyokumen> kyokumenList, List<Te> moveList, List<int> timeList)
        {
            // Takes the given lists as they are, without copying.
            KyokumenList = kyokumenList;
            MoveList = moveList;
            TimeList = timeList;
        }

        /// <summary>他の棋譜情報のリストを受け取る</summary>
        public void GetListFrom(KifuInfo kifuInfo)
        {
            GetListFrom(kifuInfo.KyokumenList, kifuInfo.MoveList, kifuInfo.TimeList);
        }

        /// <summary>index手目の局面を持っている棋譜情報を、自分から親へたどって返す</summary>
        public KifuInfo FindAncestorKifuInfo(int index)
        {
            KifuInfo info = this;
            // Walks up while this level starts after index. Example: a variation with StartIndex
            // 10 under the main line returns itself for index 10 and the main line for index 7.
            // The root is returned whenever the chain ends.
            while (info.ParentKifuInfo != null && info.StartIndex > index)
            {
                info = info.ParentKifuInfo;
            }
            return info;
        }

        /// <summary>kifuInfo（自分自身を含む）の子孫であるか</summary>
        public bool IsDescendantOf(KifuInfo kifuInfo)
        {
            int startIndex = 0;
            return IsDescendantOf(kifuInfo, ref startIndex);
        }

        /// <summary>
        /// kifuInfo（自分自身を含む）の子孫であるか。子孫なら、kifuInfoから分岐した手数をstartIndexに返す（自分自身なら変えない）。
        /// </summary>
        public bool IsDescendantOf(KifuInfo kifuInfo, ref int startIndex)
        {
            // startIndex is overwritten with each StartIndex passed before the match, so on
            // success it holds the StartIndex of the line directly below kifuInfo; on failure it
            // is still overwritten and ends with the root's value.
            for (KifuInfo info = this; info != null; info = info.ParentKifuInfo)
            {
                if (info == kifuInfo)
                {
                    return true;
                }
                startIndex = info.StartIndex;
            }
            return false;
        }

        /// <summary>kifuInfoの局面のコメントを、count局面目まで写す</summary>
        public void AdoptComment(KifuInfo kifuInfo, int count)
        {
            // Stops at the smallest of count and both position list lengths, so lists of different
            // length are tolerated.
            for (int i = 0; i < count && i < KyokumenList.Count && i < kifuInfo.KyokumenList.Count; i++)
            {
                KyokumenList[i].Comment = kifuInfo.KyokumenList[i].Comment;
            }
        }

        /// <summary>kifuInfoの消費時間を、指し手が重なる分だけ写す</summary>
        public void AdoptTimeListFrom(KifuInfo kifuInfo)
        {
            // Copies only the common prefix; extra entries on either side keep their values.
            for (int i = 0; i < TimeList.Count && i < kifuInfo.TimeList.Count; i++)
            {
                TimeList[i] = kifuInfo.TimeList[i];
            }
        }
    }
}
