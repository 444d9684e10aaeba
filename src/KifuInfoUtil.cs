/*
 * Maintains a flat list of game-record variations, where each entry names a ParentKifuInfo and the
 * StartIndex at which it branches from that parent. The helpers find entries by parent and branch
 * point, reorder sibling branches (Swap, using FindLastDescendantNum and the private
 * ChangeParent), delete branches and compute insertion points. They also read mate-search move
 * strings into an entry and merge such an entry into the list, ending with AdoptTsumeTime. Callers
 * pass the index of the entry on display and get back its new index, since edits shift positions.
 */
using System.Collections.Generic;

namespace Shogidokoro {
    /// <summary>
    /// 棋譜情報に関するユーティリティ
    /// </summary>
    static class KifuInfoUtil {

        /// <summary>
        /// 棋譜情報の子供の棋譜情報を返す
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="parentInfo">親棋譜情報</param>
        /// <param name="startIndex">開始局面</param>
        /// <returns>子供の棋譜情報</returns>
        public static KifuInfo FindChildKifuInfo(List<KifuInfo> kifuInfoList, KifuInfo parentInfo, int startIndex) {
            for (int i=0; i<kifuInfoList.Count; ++i) {
                KifuInfo kifuInfo = kifuInfoList[i];
                // Parents are compared by reference, and the first match in list order is
                // returned.
                if (kifuInfo.ParentKifuInfo == parentInfo &&
                    kifuInfo.StartIndex == startIndex) {

                    return kifuInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// 棋譜情報の血縁上の棋譜情報を返す
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="kifuInfo">棋譜情報</param>
        /// <param name="startIndex">開始局面</param>
        /// <returns>血縁上の棋譜情報</returns>
        public static KifuInfo FindAncestorKifuInfo(List<KifuInfo> kifuInfoList, KifuInfo kifuInfo, int startIndex) {
            // The walk starts at kifuInfo itself, so an entry that already has a branch at
            // startIndex is its own answer. Otherwise each parent is tried up to the root, and
            // null means no level has such a branch.
            for (KifuInfo info=kifuInfo; info!=null; info=info.ParentKifuInfo) {
                if (FindChildKifuInfo(kifuInfoList, info, startIndex) != null) {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// 対局情報リスト内での対局情報リストの番号を返す
        /// </summary>
        /// <param name="kifuInfoList">対局情報リスト</param>
        /// <param name="kifuInfo">対局情報</param>
        /// <returns>対局情報リストの番号</returns>
        public static int GetKifuInfoNum(List<KifuInfo> kifuInfoList, KifuInfo kifuInfo) {
            for (int i=0; i<kifuInfoList.Count; ++i) {
                if (kifuInfoList[i]==kifuInfo) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 棋譜情報の順番を入れ替える
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="moveKifuInfo">移動させる棋譜情報</param>
        /// <param name="currKifuInfoNum">現在表示している棋譜情報の番号</param>
        /// <param name="startIndex">開始局面</param>
        /// <param name="up">上に入れ替えるならtrue、下に入れ替えるならfalse</param>
        /// <returns>現在表示している棋譜情報の新しい番号。入れ替えが実行されなかった場合は-1が返される。</returns>
        public static int Swap(List<KifuInfo> kifuInfoList, KifuInfo moveKifuInfo, int currKifuInfoNum, int startIndex, bool up) {
            // The ancestor is the nearest entry, from moveKifuInfo upward, that owns a branch at
            // startIndex. The candidates for the swap are that ancestor and its children branching
            // at startIndex.
            KifuInfo ancestorKifuInfo = KifuInfoUtil.FindAncestorKifuInfo(kifuInfoList, moveKifuInfo, startIndex);
            int kifuInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, moveKifuInfo);
            int upKifuInfoNum = -1;
            int downKifuInfoNum = -1;
            if (up) {
                // Moving up picks the last such candidate standing before moveKifuInfo. Example:
                // in [A, B, C], where B and C are A's branches at startIndex, moving C up gives
                // upKifuInfoNum 1.
                for (int i=0; i<kifuInfoList.Count; ++i) {
                    KifuInfo kifuInfo = kifuInfoList[i];
                    if (kifuInfo == moveKifuInfo) {
                        break;
                    }

                    if (kifuInfo == ancestorKifuInfo ||
                        (kifuInfo.ParentKifuInfo == ancestorKifuInfo && kifuInfo.StartIndex == startIndex)) {

                        upKifuInfoNum = i;
                    }
                }

                if (upKifuInfoNum == -1 || upKifuInfoNum >= kifuInfoNum) {
                    return -1;
                }
            }
            else {
                // Scanning from the end means the last assignment is the nearest child after
                // moveKifuInfo; the ancestor itself never qualifies here.
                for (int i=kifuInfoList.Count-1; i>=0; --i) {
                    KifuInfo kifuInfo = kifuInfoList[i];
                    if (kifuInfo == moveKifuInfo) {
                        break;
                    }

                    if (kifuInfo.ParentKifuInfo == ancestorKifuInfo && kifuInfo.StartIndex == startIndex) {
                        downKifuInfoNum = i;
                    }
                }

                if (downKifuInfoNum == -1 || downKifuInfoNum <= kifuInfoNum) {
                    return -1;
                }
            }

            // The displayed entry is kept as an object so its index can be looked up again after
            // reordering.
            KifuInfo currentKifuInfo = kifuInfoList[currKifuInfoNum];

            int ancestorKifuInfoNum = KifuInfoUtil.GetKifuInfoNum(kifuInfoList, ancestorKifuInfo);
            // This branch runs when one side of the swap is the ancestor itself. The two objects
            // then keep their places and exchange data instead. Moving down from the ancestor
            // pairs it with its nearest child found above.
            if ((up && ancestorKifuInfoNum == upKifuInfoNum) || (!up && ancestorKifuInfoNum == kifuInfoNum)) {
                if (!up) {
                    kifuInfoNum = downKifuInfoNum;
                    moveKifuInfo = kifuInfoList[kifuInfoNum];
                }

                // Because contents are exchanged, the displayed line now lives in the other
                // object.
                if (currentKifuInfo == ancestorKifuInfo) {
                    currentKifuInfo = moveKifuInfo;
                }
                else if (currentKifuInfo == moveKifuInfo) {
                    currentKifuInfo = ancestorKifuInfo;
                }

                // Both copies are made before either GetListFrom call, so the second call is
                // handed the ancestor as it was before the first call.
                KifuInfo newKifuInfo = new KifuInfo(ancestorKifuInfo);
                KifuInfo newMoveKifuInfo = new KifuInfo(moveKifuInfo);
                ancestorKifuInfo.GetListFrom(newMoveKifuInfo);
                moveKifuInfo.GetListFrom(newKifuInfo);

                // Both descendant ranges are measured and copied before ChangeParent and the list
                // edits below change parents and positions.
                int ancestorLastDescendantKifuInfoNum = FindLastDescendantNum(kifuInfoList, ancestorKifuInfo, startIndex);
                int moveLastDescendantKifuInfoNum = FindLastDescendantNum(kifuInfoList, moveKifuInfo, startIndex);
                List<KifuInfo> ancestorDescendantList = kifuInfoList.GetRange(ancestorKifuInfoNum+1, ancestorLastDescendantKifuInfoNum-ancestorKifuInfoNum);
                List<KifuInfo> moveDescendantList = kifuInfoList.GetRange(kifuInfoNum+1, moveLastDescendantKifuInfoNum-kifuInfoNum);

                ChangeParent(kifuInfoList, ancestorKifuInfo, moveKifuInfo, startIndex);

                // The block after moveKifuInfo is replaced first, so the lower indices used in the
                // next two calls are not shifted.
                kifuInfoList.RemoveRange(kifuInfoNum+1, moveLastDescendantKifuInfoNum-kifuInfoNum);
                kifuInfoList.InsertRange(kifuInfoNum+1, ancestorDescendantList);

                kifuInfoList.RemoveRange(ancestorKifuInfoNum+1, ancestorLastDescendantKifuInfoNum-ancestorKifuInfoNum);
                kifuInfoList.InsertRange(ancestorKifuInfoNum+1, moveDescendantList);
            }
            else {
                // For a downward move, the lower sibling becomes the one lifted above
                // moveKifuInfo's position, so both directions come down to moving one block
                // upward.
                if (!up) {
                    upKifuInfoNum = kifuInfoNum;
                    kifuInfoNum = downKifuInfoNum;
                    moveKifuInfo = kifuInfoList[kifuInfoNum];
                }

                int lastDescendantKifuInfoNum = FindLastDescendantNum(kifuInfoList, moveKifuInfo, startIndex);
                List<KifuInfo> moveAndDescendantList = kifuInfoList.GetRange(kifuInfoNum, lastDescendantKifuInfoNum-kifuInfoNum+1);

                // The block is the entry plus its descendants. Since upKifuInfoNum is smaller than
                // kifuInfoNum, removing first leaves the insertion index valid. In the example, if
                // C has no descendants, [C] moves to index 1, giving [A, C, B].
                kifuInfoList.RemoveRange(kifuInfoNum, lastDescendantKifuInfoNum-kifuInfoNum+1);
                kifuInfoList.InsertRange(upKifuInfoNum, moveAndDescendantList);
            }

            return KifuInfoUtil.GetKifuInfoNum(kifuInfoList, currentKifuInfo);
        }

        /// <summary>
        /// 棋譜情報の最後の子孫の棋譜情報の番号を返す
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="moveKifuInfo">棋譜情報</param>
        /// <param name="startIndex">開始局面</param>
        /// <returns>最後の子孫の棋譜情報リストの番号</returns>
        public static int FindLastDescendantNum(List<KifuInfo> kifuInfoList, KifuInfo moveKifuInfo, int startIndex) {
            // Returns the highest index that IsDescendantOf reports as under moveKifuInfo with its
            // out value either 0 or beyond startIndex, or -1 if none.
            for (int i=kifuInfoList.Count-1; i>=0; --i) {
                int startIndex2 = 0;
                if (kifuInfoList[i].IsDescendantOf(moveKifuInfo, ref startIndex2)) {
                    if (startIndex2 == 0 || startIndex2 > startIndex) {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// 親の棋譜情報を変更する
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="parentInfo">親棋譜情報</param>
        public static void ChangeParent(List<KifuInfo> kifuInfoList, KifuInfo parentInfo) {
            // Each child of parentInfo is handed to parentInfo's own parent; every entry is
            // checked once.
            for (int i=0; i<kifuInfoList.Count; ++i) {
                KifuInfo kifuInfo = kifuInfoList[i];
                if (kifuInfo.ParentKifuInfo == parentInfo) {
                    kifuInfo.ParentKifuInfo = parentInfo.ParentKifuInfo;
                }
            }
        }

        /// <summary>
        /// 親の棋譜情報を変更する
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="ancestorInfo">先祖の棋譜情報</param>
        /// <param name="moveKifuInfo">移動する棋譜情報</param>
        /// <param name="startIndex">開始局面</param>
        private static void ChangeParent(List<KifuInfo> kifuInfoList, KifuInfo ancestorInfo, KifuInfo moveKifuInfo, int startIndex) {
            // Only branches later than startIndex move: the ancestor's go to moveKifuInfo, and
            // moveKifuInfo's go to its own parent. The else keeps an entry just given to
            // moveKifuInfo from being sent straight back in the same iteration.
            for (int i=0; i<kifuInfoList.Count; ++i) {
                KifuInfo kifuInfo = kifuInfoList[i];
                if (kifuInfo.ParentKifuInfo == ancestorInfo && kifuInfo.StartIndex > startIndex) {
                    kifuInfo.ParentKifuInfo = moveKifuInfo;
                }
                else if (kifuInfo.ParentKifuInfo == moveKifuInfo && kifuInfo.StartIndex > startIndex) {
                    kifuInfo.ParentKifuInfo = moveKifuInfo.ParentKifuInfo;
                }
            }
        }

        /// <summary>
        /// 分岐点の棋譜情報を削除し、新しい位置を返す
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="currKifuInfoNum">現在表示している棋譜情報の番号</param>
        /// <param name="currIndex">現在の局面</param>
        /// <returns>現在表示している棋譜情報の新しい番号</returns>
        public static int RemoveBranchKifuInfo(List<KifuInfo> kifuInfoList, int currKifuInfoNum, int currIndex) {
            int newKifuInfoNum = currKifuInfoNum;
            KifuInfo kifuInfo = kifuInfoList[currKifuInfoNum];
            kifuInfo = kifuInfo.FindAncestorKifuInfo(currIndex);

            // Walking backward lets RemoveAt run without shifting entries not yet visited. The
            // walk stops at the branch-point owner and returns its index; if it is never met,
            // currKifuInfoNum comes back unchanged.
            for (int i = kifuInfoList.Count - 1; i >= 0; --i) {
                int startIndex = 0;
                KifuInfo info = kifuInfoList[i];
                if (info.IsDescendantOf(kifuInfo, ref startIndex) && startIndex > currIndex) {
                    kifuInfoList.RemoveAt(i);
                }

                if (info == kifuInfo) {
                    newKifuInfoNum = i;
                    break;
                }
            }

            return newKifuInfoNum;
        }

        /// <summary>
        /// 新しい棋譜情報の番号を返す
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="currKifuInfoNum">現在表示している棋譜情報の番号</param>
        /// <param name="startIndex">開始局面</param>
        /// <returns>新しい棋譜情報の番号</returns>
        public static int GetNewKifuInfoNum(List<KifuInfo> kifuInfoList, int currKifuInfoNum, int startIndex) {
            int newKifuInfoNum = currKifuInfoNum + 1;
            KifuInfo kifuInfo = kifuInfoList[currKifuInfoNum];
            kifuInfo = kifuInfo.FindAncestorKifuInfo(startIndex);

            // The first qualifying descendant found from the end is the furthest one, so the new
            // entry goes right after it; with none, it goes right after the current entry.
            // Example: current 2 and qualifying descendants at 3 and 5 give 6.
            for (int i = kifuInfoList.Count - 1; i > currKifuInfoNum; --i) {
                int startIndex2 = 0;
                if (kifuInfoList[i].IsDescendantOf(kifuInfo, ref startIndex2)) {
                    if (startIndex2 >= startIndex) {
                        newKifuInfoNum = i + 1;
                        break;
                    }
                }
            }

            return newKifuInfoNum;
        }

        /// <summary>
        /// 指定した手まで同じ棋譜情報の番号を返す
        /// </summary>
        /// <param name="kifuInfoList">棋譜情報リスト</param>
        /// <param name="currKifuInfo">現在表示している棋譜情報</param>
        /// <param name="startIndex">開始局面</param>
        /// <param name="te">手</param>
        public static int GetSameKifuInfoNum(List<KifuInfo> kifuInfoList, KifuInfo currKifuInfo, int startIndex, Te te) {
            for (int i=0; i<kifuInfoList.Count; ++i) {
                KifuInfo kifuInfo = kifuInfoList[i];
                // startIndex is a move count. With 3, moves 0 and 1 must equal those of
                // currKifuInfo, and then te is compared with move 2, so currKifuInfo needs at
                // least startIndex-1 moves.
                if (kifuInfo.MoveList.Count >= startIndex) {
                    bool b = true;
                    for (int j=0; j<startIndex-1; ++j) {
                        if (!kifuInfo.MoveList[j].Equals(currKifuInfo.MoveList[j])) {
                            b = false;
                            break;
                        }
                    }

                    if (b && te.Equals(kifuInfo.MoveList[startIndex-1])) {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// 詰み手順の文字列を読み込む。失敗したらその手の文字列を返す
        /// </summary>
        public static string ReadCheckmateString(string line, KifuInfo kifuInfo, int thinkTime) {
            // 最後の局面
            Kyokumen kyokumen = new Kyokumen(kifuInfo.KyokumenList[kifuInfo.KyokumenList.Count - 1]);

            // teArray is refilled by MakeLegalMoves after every applied move, and teCount says how
            // many of its entries are valid.
            Te[] teArray = new Te[600];
            int teCount = kyokumen.MakeLegalMoves(teArray);

            foreach (string moveStr in line.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)) {
                // An invalid move stops the loop and is returned, but moves appended before it
                // stay in kifuInfo.
                if (!moveStr.Equals("checkmate")) {
                    Te te = KifuUtil.SFENMoveStringToTe(moveStr, kyokumen);
                    if (!MoveUtil.IsMoveValid(te, teArray, teCount)) {
                        return moveStr;
                    }

                    // The position, the move and a time are appended together, keeping the three
                    // lists the same length.
                    kyokumen.Move(te);
                    kifuInfo.KyokumenList.Add(new Kyokumen(kyokumen));
                    kifuInfo.MoveList.Add(te);
                    kifuInfo.TimeList.Add(thinkTime);

                    // 思考時間は最初の手にだけ付ける
                    if (thinkTime != 0) {
                        thinkTime = 0;
                    }

                    teCount = kyokumen.MakeLegalMoves(teArray);
                }
            }

            return null;
        }

        /// <summary>
        /// 詰将棋用の棋譜情報を追加
        /// </summary>
        public static int AddTsumeInfo(KifuInfo tsumeInfo, List<KifuInfo> kifuInfoList, int currKifuInfoNum, int currIndex) {
            int newKifuInfoNum = currKifuInfoNum;
            KifuInfo kifuInfo = kifuInfoList[currKifuInfoNum];

            // 一番先に表示するべき局面
            int indexInKIL = -1;
            // 一番先に表示するべき局面に一致する棋譜情報のindex
            int idxOfMaxDup = -1;

            // 最も近い親棋譜情報を取得
            KifuInfo ancestorKifuInfo = kifuInfo.FindAncestorKifuInfo(currIndex);
            // Among entries descending from the branch-point owner, this finds the one sharing the
            // most moves with tsumeInfo from currIndex on; idxOfMaxDup is the last shared index.
            // The strict > keeps the earlier entry on ties. Example: shared indices 4 to 7 in
            // entry 2 and 4 to 9 in entry 5 give indexInKIL 5 and idxOfMaxDup 9.
            for (int i = 0; i < kifuInfoList.Count; ++i) {
                KifuInfo kinfo = kifuInfoList[i];
                if (kinfo.IsDescendantOf(ancestorKifuInfo)) {
                    for (int j = currIndex; j < kinfo.MoveList.Count && j < tsumeInfo.MoveList.Count; ++j) {
                        if (!kinfo.MoveList[j].Equals(tsumeInfo.MoveList[j])) {
                            break;
                        }

                        if (indexInKIL == -1 || j > idxOfMaxDup) {
                            indexInKIL = i;
                            idxOfMaxDup = j;
                        }
                    }
                }
            }

            // No entry shares even the move at currIndex. If the current entry ends exactly there,
            // it takes tsumeInfo's lists; otherwise tsumeInfo is inserted after the current
            // entry's later branches.
            if (indexInKIL == -1) {
                // 対応する棋譜情報がない場合
                // この棋譜情報とis-a関係にあるか
                if (kifuInfo.MoveList.Count == currIndex) {
                    // 追加する方がソフトだけの場合
                    kifuInfo.GetListFrom(tsumeInfo);
                }
                else {
                    newKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, currKifuInfoNum, currIndex + 1);
                    kifuInfoList.Insert(newKifuInfoNum, tsumeInfo);
                }
            }
            else {
                KifuInfo duplicatingKifuInfo = kifuInfoList[indexInKIL];  // 重複する棋譜情報
                // Three cases follow. If the best entry ends at the last shared move, it takes
                // tsumeInfo's lists after AdoptComment. If tsumeInfo goes further, it becomes that
                // entry's branch starting at idxOfMaxDup+2. Otherwise only times are copied.
                // Example: 10 moves with idxOfMaxDup 9 is the first case; idxOfMaxDup 7 with a
                // 12-move tsumeInfo is the second.
                if (idxOfMaxDup + 1 == duplicatingKifuInfo.MoveList.Count) {
                    // この棋譜情報と尺が一致する場合
                    tsumeInfo.AdoptComment(duplicatingKifuInfo, duplicatingKifuInfo.KyokumenList.Count);
                    duplicatingKifuInfo.GetListFrom(tsumeInfo);
                    newKifuInfoNum = indexInKIL;
                }
                else if (tsumeInfo.MoveList.Count > idxOfMaxDup + 1) {
                    // 包含関係に無い場合
                    newKifuInfoNum = KifuInfoUtil.GetNewKifuInfoNum(kifuInfoList, indexInKIL, idxOfMaxDup + 2);
                    tsumeInfo.ParentKifuInfo = duplicatingKifuInfo;
                    tsumeInfo.StartIndex = idxOfMaxDup + 2;
                    tsumeInfo.AdoptComment(duplicatingKifuInfo, tsumeInfo.StartIndex);
                    kifuInfoList.Insert(newKifuInfoNum, tsumeInfo);
                }
                else {
                    newKifuInfoNum = indexInKIL;
                    kifuInfoList[newKifuInfoNum].AdoptTimeListFrom(tsumeInfo);
                }

                AdoptTsumeTime(kifuInfoList, newKifuInfoNum, currIndex);
            }
            return newKifuInfoNum;
        }

        /// <summary>
        /// 詰み探索の思考時間を全部の棋譜情報に対応させる
        /// </summary>
        public static void AdoptTsumeTime(List<KifuInfo> kifuInfoList, int currKifuInfoNum, int currIndex) {
            KifuInfo tsumeInfo = kifuInfoList[currKifuInfoNum];

            // For every other entry, times are copied along the moves it shares with tsumeInfo
            // from the start, only from currIndex on; the first differing move ends the copying
            // for that entry.
            for (int i = 0; i < kifuInfoList.Count; ++i) {
                if (i != currKifuInfoNum) {
                    KifuInfo kinfo = kifuInfoList[i];
                    for (int j = 0; j < kinfo.MoveList.Count && j < tsumeInfo.MoveList.Count; ++j) {
                        if (!kinfo.MoveList[j].Equals(tsumeInfo.MoveList[j])) {
                            break;
                        } else if (j >= currIndex) {
                            kinfo.TimeList[j] = tsumeInfo.TimeList[j];
                        }
                    }
                }
            }
        }
    }
}
