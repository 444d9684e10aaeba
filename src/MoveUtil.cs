/*
 * Static helpers over lists of Te moves. They test membership in a candidate array, find the last
 * move and check whether it is a null (special) move, and count moves without a trailing null
 * move. They also format a move as SFEN, Japanese or PSN text through KifuUtil, and compare two
 * lists by their common leading moves. Every comparison goes through Te.Equals.
 */
using System;
using System.Collections.Generic;

namespace Shogidokoro {
    /// <summary>
    /// 指し手ユーティリティクラス
    /// </summary>
    internal static class MoveUtil {
        /// <summary>
        /// moveが指し手リストに含まれているかを判定する
        /// </summary>
        /// <param name="te">指し手</param>
        /// <param name="possibleMoveArray">指し手の配列</param>
        /// <param name="possibleMoves">配列の要素数</param>
        /// <returns>指し手が候補リストに含まれていればtrue</returns>
        public static bool IsMoveValid(Te te, Te[] possibleMoveArray, int possibleMoves) {
            // A null move to check is never valid, even if the array holds a null slot.
            if (te == null) {
                return false;
            }

            // Only the first possibleMoves entries are scanned, so the array may be longer than
            // its filled part; a count past the array length would throw.
            for (int i = 0; i < possibleMoves; i++) {
                if (te.Equals(possibleMoveArray[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 最後の指し手を返す
        /// 指し手が無い場合はnull
        /// </summary>
        /// <param name="moveList">指し手リスト</param>
        /// <returns>最後の指し手</returns>
        public static Te GetLastMove(List<Te> moveList) {
            Te te = null;
            // An empty list yields null rather than throwing.
            if (moveList.Count > 0) {
                te = moveList[moveList.Count - 1];
            }
            return te;
        }

        /// <summary>
        /// 最後の指し手が特殊な手かを判定する
        /// </summary>
        /// <param name="moveList">指し手リスト</param>
        /// <returns>最後の指し手が特殊な手ならtrue</returns>
        public static bool IsNullMoveLast(List<Te> moveList) {
            Te te = GetLastMove(moveList);
            return te != null && te.IsNullMove;
        }

        /// <summary>
        /// 最後の特殊な手を除いた、本来の指し手数を数える
        /// </summary>
        /// <param name="moveList">指し手リスト</param>
        /// <returns>本来の指し手数</returns>
        public static int CountRealMoves(List<Te> moveList) {
            int movesCount = moveList.Count;

            // Only one trailing null move is discounted: [a, b, resign] counts 2, and an empty
            // list counts 0.
            if (IsNullMoveLast(moveList)) {
                movesCount--;
            }

            return movesCount;
        }

        /// <summary>
        /// index is the number of moves already played, so the move looked at is moveList[index -
        /// 1]. If that is a null move, the one before it is used: for [a, b, resign] and index 3
        /// the result is b in SFEN. Index 0, or a null move with no usable move before it, gives an
        /// empty string.
        /// </summary>
        public static string GetSFENMoveString(List<Te> moveList, int index) {
            string sfenMove = "";

            if (index > 0) {
                Te te = moveList[index - 1];
                if (te.IsNullMove && index > 1) {
                    te = moveList[index - 2];
                }
                if (!te.IsNullMove) {
                    sfenMove = KifuUtil.MoveToSFENString(te);
                }
            }

            return sfenMove;
        }

        /// <summary>
        /// 棋譜出力、または表示用の指し手の文字列を取得する
        /// </summary>
        /// <param name="moveList">指し手リスト</param>
        /// <param name="index">指し手リストの取得位置</param>
        /// <param name="isJapanese">日本語で取得か</param>
        /// <param name="isNullMove">特殊な手(投了、中断)か</param>
        /// <returns>指し手の文字列</returns>
        public static string GetMoveString(List<Te> moveList, int index, bool isJapanese, out bool isNullMove) {
            Te currTe = moveList[index];

            // The previous move is passed only to the Japanese form; the first move has none.
            Te prevTe = null;
            if (index > 0) {
                prevTe = moveList[index - 1];
            }

            string moveStr;
            if (isJapanese) {
                moveStr = KifuUtil.MoveToString(currTe, prevTe, out _);
            } else {
                moveStr = KifuUtil.MoveToPSNString(currTe);
            }

            isNullMove = currTe.IsNullMove;

            return moveStr;
        }

        /// <summary>
        /// 2つのリストの同一と判定される指し手の数を返す
        /// </summary>
        /// <param name="moveList1">比較したい指し手リスト1</param>
        /// <param name="moveList2">比較したい指し手リスト2</param>
        /// <returns>同一と判定される指し手の数</returns>
        public static int CountSameMoves(List<Te> moveList1, List<Te> moveList2) {
            // Starts from the shorter length and cuts it at the first mismatch, which yields the
            // length of the common prefix: [a, b, c] and [a, x] give 1.
            int compareLen = Math.Min(moveList1.Count, moveList2.Count);

            //最初の指し手から比較
            for (int index = 0; index < compareLen; index++) {
                if (!moveList1[index].Equals(moveList2[index])) {
                    compareLen = index;
                    break;
                }
            }
            return compareLen;
        }

        /// <summary>
        /// 2つの指し手リストが等しいかの判定
        /// </summary>
        /// <param name="moveList1">比較する指し手リスト1</param>
        /// <param name="moveList2">比較する指し手リスト2</param>
        /// <returns>2つの指し手リストが等しいならtrue</returns>
        public static bool IsMoveListSame(List<Te> moveList1, List<Te> moveList2) {
            // Length is compared first because the prefix count alone would call [a] and [a, b]
            // the same.
            if (moveList1.Count != moveList2.Count) {
                return false;
            }

            //同一と判定される指し手を数える
            int compareLen = CountSameMoves(moveList1, moveList2);

            return moveList1.Count == compareLen;
        }
    }
}
