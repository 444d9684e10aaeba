/*
 * Checks legal-move generation in Kyokumen and the reading of KIF text into Kifu and KifuInfo.
 * Small positions are built from (suji, dan, piece) triples. Their legal moves are rendered as
 * short hex strings. A perft count walks the move tree from the standard start. The KIF tests read
 * a board diagram and a game with one variation, then inspect the first position, the piece stands
 * and how the branch KifuInfo links back to the main line.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Shogidokoro.Tests
{
    /// <summary>指し手生成（Kyokumen）と局面図・変化の読み込み（Kifu, KifuInfo）</summary>
    public class KifuRulesTests
    {
        // 盤上の駒 (筋, 段, 駒) と持駒から局面を作る
        private static Kyokumen Pos(int[] hand, params (int suji, int dan, byte koma)[] pieces)
        {
            // The board is indexed [dan - 1, 9 - suji], so suji 9 lands in column 0 and suji 1 in
            // column 8; for example (5, 9) goes to board[8, 4].
            byte[,] board = new byte[9, 9];
            foreach (var p in pieces)
            {
                board[p.dan - 1, 9 - p.suji] = p.koma;
            }
            // A null hand falls back to Haichi.NoMochigoma, and every position built here has
            // sente to move.
            return new Kyokumen(board, hand ?? Haichi.NoMochigoma, Koma.SENTE);
        }

        private static int[] Hand(byte koma, int count)
        {
            // The array is indexed by piece code, so only the one given kind gets a count and
            // every other entry stays zero.
            int[] hand = new int[40];
            hand[koma] = count;
            return hand;
        }

        // 指し手を "5453+"（移動元・移動先の筋段と成り）、"P*12"（歩打ち）などの文字列にする
        private static List<string> Moves(Kyokumen k)
        {
            // MakeLegalMoves fills this buffer and returns how many slots it used; only that many
            // are read.
            Te[] buf = new Te[600];
            int n = k.MakeLegalMoves(buf);
            // A square is suji*16+dan, so hex formatting prints suji then dan, e.g. 5*16+4 prints
            // "54". From 0 marks a drop, whose letter comes from KomaKind minus one as an index
            // into "PLNSGBR", so kind 1 prints "P".
            return buf.Take(n).Select(te => te.From == 0
                ? "PLNSGBR"[Koma.KomaKind(te.Piece) - 1] + "*" + te.To.ToString("x")
                : te.From.ToString("x") + te.To.ToString("x") + (te.Promote ? "+" : "")).ToList();
        }

        private static long Perft(Kyokumen k, int depth)
        {
            Te[] buf = new Te[600];
            int n = k.MakeLegalMoves(buf);
            // At depth 1 the legal moves are counted without being made; the recursion ends only
            // there, so depth must be at least 1.
            if (depth == 1)
            {
                return n;
            }
            long sum = 0;
            for (int i = 0; i < n; i++)
            {
                // Each move is made on a copy so the parent position stays unchanged for the next
                // sibling move.
                Kyokumen next = new Kyokumen(k);
                next.Move(buf[i]);
                sum += Perft(next, depth - 1);
            }
            return sum;
        }

        [Fact]
        public void HiratePerftDepth3()
        {
            // 25470 is the leaf count of all three-ply lines from the standard starting position.
            Assert.Equal(25470, Perft(new Kyokumen(), 3));
        }

        [Fact]
        public void PawnDropsSkipOwnPawnFileAndFirstRank()
        {
            var moves = Moves(Pos(Hand(Koma.SFU, 1), (5, 9, Koma.SOU), (5, 1, Koma.GOU), (7, 7, Koma.SFU)));
            var drops = moves.Where(m => m.StartsWith("P*")).ToList();
            Assert.Equal(8 * 8 - 1, drops.Count); // ７筋（二歩）と一段目を除き、５九の玉のマスを除く
            // In "P*fd", m[2] is the file digit and m[3] the rank digit.
            Assert.DoesNotContain(drops, m => m[2] == '7' || m[3] == '1');
        }

        [Fact]
        public void PawnDropMateIsIllegal()
        {
            // ▲１二歩打は、玉が取れず（２四桂）逃げられない（３二金）ので打ち歩詰め
            var mate = Pos(Hand(Koma.SFU, 1), (1, 1, Koma.GOU), (2, 4, Koma.SKE), (3, 2, Koma.SKI), (5, 9, Koma.SOU));
            // A drop on 1-3 gives no check, so it shows that pawn drops are allowed here and only
            // the mating square is refused.
            Assert.DoesNotContain("P*12", Moves(mate));
            Assert.Contains("P*13", Moves(mate));

            // 金がなければ玉が逃げられるので打てる
            var escape = Pos(Hand(Koma.SFU, 1), (1, 1, Koma.GOU), (2, 4, Koma.SKE), (5, 9, Koma.SOU));
            // Without the gold on 3-2 the king has a flight square, so the same drop is only a
            // check and stays legal.
            Assert.Contains("P*12", Moves(escape));
        }

        [Fact]
        public void PromotionIsForcedWhereThePieceCouldNotMoveAgain()
        {
            // Gote's king on 9-1 keeps the knights' landing squares on rank 1 empty. The two pawns
            // and two knights stand at different distances from the last ranks.
            var moves = Moves(Pos(null, (5, 9, Koma.SOU), (9, 1, Koma.GOU), (5, 4, Koma.SFU), (2, 2, Koma.SFU), (7, 3, Koma.SKE), (3, 5, Koma.SKE)));
            // A pawn entering rank 3 can still move afterwards, so both the plain and the
            // promoting move appear; ordinal sorting puts "5453" first.
            Assert.Equal(new[] { "5453", "5453+" }, moves.Where(m => m.StartsWith("54")).OrderBy(m => m));
            // A pawn reaching rank 1 could never move again, so only the promoting move is
            // generated.
            Assert.Equal(new[] { "2221+" }, moves.Where(m => m.StartsWith("22")));
            // A knight landing on rank 1 has no further move, so only promotions to 6-1 and 8-1
            // exist.
            Assert.Equal(new[] { "7361+", "7381+" }, moves.Where(m => m.StartsWith("73")).OrderBy(m => m));
            // From 3-5 a knight lands on rank 3, where it could still jump once more, so both
            // forms are listed for 2-3 and 4-3.
            Assert.Equal(new[] { "3523", "3523+", "3543", "3543+" }, moves.Where(m => m.StartsWith("35")).OrderBy(m => m));
        }

        [Fact]
        public void KifBoardDiagramIsRead()
        {
            string bod = string.Join("\n",
                "後手の持駒：飛　歩二",
                "  ９ ８ ７ ６ ５ ４ ３ ２ １",
                "+---------------------------+",
                "| ・ ・ ・ ・ ・ ・ ・v桂v香|一",
                "| ・ ・ ・ ・ ・ ・v金v玉 ・|二",
                "| ・ ・ ・ ・ ・ ・ ・ ・ ・|三",
                "| ・ ・ ・ ・ ・ ・ ・ ・ ・|四",
                "| ・ ・ ・ ・ 龍 ・ ・ ・ ・|五",
                "| ・ ・v馬 ・ ・ ・ ・ ・ ・|六",
                "| ・ ・ ・ ・ ・ ・ ・ ・ ・|七",
                "| ・ ・ ・ ・ ・ ・ ・ ・ ・|八",
                "| ・ ・ ・ ・ 玉 ・ ・ ・ ・|九",
                "+---------------------------+",
                "先手の持駒：金　銀",
                "後手番");
            Kifu kifu = new Kifu();
            kifu.ReadKIFString(bod);
            // A null reason means the reader accepted the diagram.
            Assert.Null(kifu.InvalidReason());
            kifu.GetKifuContent(out List<KifuInfo> infoList, out _, out _);
            // The first KifuInfo holds the main line, and its first Kyokumen is the diagram's
            // position before any move.
            Kyokumen k = infoList[0].KyokumenList[0];

            // GetKoma takes (suji, dan). A "v" before a piece in the diagram makes it gote's, so
            // 1-1 is a gote lance while 5-5 is a sente dragon; 1-2 reads as EMPTY.
            Assert.Equal(new byte[] { Koma.GKY, Koma.GKE, Koma.GOU, Koma.GKI, Koma.SRY, Koma.GUM, Koma.SOU, Koma.EMPTY },
                new[] { k.GetKoma(1, 1), k.GetKoma(2, 1), k.GetKoma(2, 2), k.GetKoma(3, 2), k.GetKoma(5, 5), k.GetKoma(7, 6), k.GetKoma(5, 9), k.GetKoma(1, 2) });
            // Gote's stand line gives one rook and, from "歩二", two pawns. Sente's line gives one
            // gold and one silver and no pawns.
            Assert.Equal(new[] { 1, 2, 1, 1, 0 },
                new[] { k.CountMochigoma(Koma.GHI), k.CountMochigoma(Koma.GFU), k.CountMochigoma(Koma.SKI), k.CountMochigoma(Koma.SGI), k.CountMochigoma(Koma.SFU) });
            // The closing "後手番" line puts gote on move.
            Assert.True(k.IsTurnGote);
        }

        [Fact]
        public void KifVariationBecomesBranchKifuInfo()
        {
            string kif = string.Join("\n",
                "手合割：平手",
                "手数----指手---------消費時間--",
                "   1 ７六歩(77)   ( 0:01/00:00:01)",
                "   2 ３四歩(33)   ( 0:02/00:00:02)",
                "   3 ２六歩(27)   ( 0:03/00:00:04)",
                "",
                "変化：2手",
                "   2 ８四歩(83)   ( 0:05/00:00:05)");
            Kifu kifu = new Kifu();
            kifu.ReadKIFString(kif);
            kifu.GetKifuContent(out List<KifuInfo> infoList, out _, out _);

            // The variation becomes a second KifuInfo next to the main line.
            Assert.Equal(2, infoList.Count);
            KifuInfo main = infoList[0], branch = infoList[1];
            Assert.Equal(3, main.MoveList.Count);
            Assert.Same(main, branch.ParentKifuInfo);
            // StartIndex is the move number named in the "変化：2手" header.
            Assert.Equal(2, branch.StartIndex);
            // The branch keeps move 1's time from the main line (1 second) and adds its own move 2
            // (5 seconds).
            Assert.Equal(new[] { 1, 5 }, branch.TimeList);
            // Move 1 is shared with the main line, so it compares equal to main's first move.
            Assert.True(branch.MoveList[0].Equals(main.MoveList[0]));
            // 0x84 is suji 8, dan 4 in the suji*16+dan encoding.
            Assert.Equal(0x84, branch.MoveList[1].To);
            // KyokumenList[2] is the position after two moves, with gote's pawn now on 8-4.
            Assert.Equal(Koma.GFU, branch.KyokumenList[2].GetKoma(8, 4));
            // Move 2 is owned by the branch itself, while move 1 is found in its parent.
            Assert.Same(branch, branch.FindAncestorKifuInfo(2));
            Assert.Same(main, branch.FindAncestorKifuInfo(1));
        }
    }
}
