/*
 * Holds one shogi position and all state derived from it. The base state is a padded 16-column
 * byte board whose border cells are WALL, hand counts indexed by piece code, and the side to move.
 * The derived state is an XOR hash of board and hand, the two king squares, and a per-cell attack
 * bitmask for each side. The constructors and Init compute the derived state from board and hand.
 * The editing, parsing, rotating and TempMove methods change only board, hand or turn, so Init has
 * to run after them before the hash or masks are used. Move updates everything incrementally;
 * MakeLegalMoves reads the masks, king squares and pin data to list moves or check evasions; other
 * methods validate positions, read and write CSA, KIF and SFEN text, and match fixed starting
 * layouts.
 */
using System;

namespace Shogidokoro
{
    public class Kyokumen
    {
        /// <summary>
        /// A piece code is a side bit (16 or 32) OR-ed with a kind. EMPTY is 0, and the ray walks
        /// stop at the first cell that is not 0. WALL is 48, which carries both side bits, and
        /// fills every array cell outside the 9x9 area.
        /// </summary>
        private const byte EMPTY = 0;
        private const byte BLACK = 16;
        private const byte WHITE = 32;
        private const byte WALL = 48;
        /// <summary>
        /// OR-ing PROMOTE into an unpromoted code gives its promoted code, e.g. FU 17 | 8 = TOKIN
        /// 25. Move uses this directly when te.Promote is set.
        /// </summary>
        private const byte PROMOTE = 8;

        /// <summary>
        /// Kinds 1..7 (pawn to rook) are added to a side bit to index the hand. HasMochigoma,
        /// MoveAllMochigoma, PutTo and the drop loops walk them that way.
        /// </summary>
        private const byte KIND_FU = 1;
        private const byte KIND_KY = 2;
        private const byte KIND_KE = 3;
        private const byte KIND_GI = 4;
        private const byte KIND_KI = 5;
        private const byte KIND_KA = 6;
        private const byte KIND_HI = 7;
        private const byte KIND_OU = 8;

        /// <summary>
        /// Sente codes are 17..24, and their promoted forms are 25..31. Gold and king have no
        /// promoted code, so 29 is not defined.
        /// </summary>
        private const byte FU = 17;
        private const byte KY = 18;
        private const byte KE = 19;
        private const byte GIN = 20;
        private const byte KIN = 21;
        private const byte KAKU = 22;
        private const byte HI = 23;
        private const byte SOU = 24;
        private const byte TOKIN = 25;
        private const byte NKY = 26;
        private const byte NKE = 27;
        private const byte NGIN = 28;
        private const byte RYUMA = 30;
        private const byte RYUO = 31;

        /// <summary>
        /// Gote codes are the sente codes plus 16, e.g. GFU 33 and GYOKU 40.
        /// </summary>
        private const byte GFU = 33;
        private const byte GKY = 34;
        private const byte GKE = 35;
        private const byte GGIN = 36;
        private const byte GKIN = 37;
        private const byte GKAKU = 38;
        private const byte GHI = 39;
        private const byte GYOKU = 40;
        private const byte GTOKIN = 41;
        private const byte GNKY = 42;
        private const byte GNKE = 43;
        private const byte GNGIN = 44;
        private const byte GRYUMA = 46;
        private const byte GRYUO = 47;

        /// <summary>
        /// Every board access adds PAD, so position pos (high nibble 1..9 times 16 plus low nibble
        /// 1..9) lands at index pos + 16. The extra leading row means a step such as 17 - 18 = -1
        /// reads index 15, a WALL cell, instead of a negative index.
        /// </summary>
        private byte PAD = 16;
        /// <summary>
        /// The board has 12 rows of 16 cells. Only cells whose position has both nibbles in 1..9
        /// hold pieces; all others stay WALL, so neighbour lookups and ray walks stop without
        /// bounds checks. The low nibble is the axis pawns advance along: sente pawns decrease it
        /// (AddMoves uses -1) toward promotion rows 1..3.
        /// </summary>
        private byte[] ban = new byte[(10 + 2) * 16];
        /// <summary>
        /// Bit i (1 &lt;&lt; i) of a sente mask cell means a sente piece at pos - Direction[i]
        /// steps onto that cell. Bit 16 + i means a sente slider reaches it along Direction[i] with
        /// nothing in between. Each bit has at most one source piece, which lets Move clear and set
        /// bits piece by piece. Occupied and WALL cells are marked as well.
        /// </summary>
        private uint[] controlS = new uint[(10 + 2) * 16];
        /// <summary>
        /// The same layout as controlS, but for gote pieces.
        /// </summary>
        private uint[] controlG = new uint[(10 + 2) * 16];
        /// <summary>
        /// Counts in hand are indexed by unpromoted piece code: sente uses 17..23 and gote uses
        /// 33..39.
        /// </summary>
        private int[] hand = new int[40];
        /// <summary>
        /// Each king's position, or 0 when that king is not on the board. The constructors, Init,
        /// IsPositionValid and Move keep them current; the check tests, Utifudume and
        /// IsWinByNyugyoku read them.
        /// </summary>
        private int kingS = 0;
        private int kingG = 0;
        /// <summary>
        /// The XOR of HashSeed[code, pos] over all 81 squares, with empty squares included as
        /// HashSeed[EMPTY, pos]. Because of this, Move swaps an EMPTY seed in or out whenever a
        /// square changes between empty and occupied.
        /// </summary>
        private ulong kyokumenHashValue = 0;
        /// <summary>
        /// The XOR of HandHashSeed[code, n] for n = 1..count of each held code. Going from 2 to 3
        /// pawns XORs in only HandHashSeed[FU, 3], and going back XORs that same entry out.
        /// </summary>
        private ulong handHashValue = 0;
        /// <summary>
        /// The constructors, Init and Move keep this equal to kyokumenHashValue ^ handHashValue.
        /// The public setter can change it on its own.
        /// </summary>
        public ulong HashValue { get; set; }
        /// <summary>
        /// Holds BLACK (16) or WHITE (32). IsTurnSente, IsTurnGote, the writers and the move
        /// generators compare against these exact values.
        /// </summary>
        public byte Turn { get; set; }
        public String Comment { get; set; }

        /// <summary>
        /// The even starting layout with empty hands and sente to move. GetTeaiwari compares
        /// against this instance to recognise the even game.
        /// </summary>
        public Kyokumen() : this(Haichi.Hirate, Haichi.NoMochigoma, BLACK)
        {
        }

        /// <summary>
        /// Starts with empty hands.
        /// </summary>
        public Kyokumen(byte[,] board, byte which) : this(board, Haichi.NoMochigoma, which)
        {
        }

        /// <summary>
        /// The board array is read as board[low nibble - 1, 9 - high nibble]. mochigoma must have
        /// at least 40 entries, indexed by piece code.
        /// </summary>
        public Kyokumen(byte[,] board, int[] mochigoma, byte which)
        {
            // All 192 cells become WALL first; the loop below then overwrites only the 81 playing
            // cells, leaving the border that ray walks depend on.
            for (int i = 0; i < ban.Length; i++)
            {
                ban[i] = WALL;
            }

            kingS = 0;
            kingG = 0;

            kyokumenHashValue = 0;
            handHashValue = 0;
            HashValue = 0;

            Turn = which;
            Comment = "";
            for (int suji = 1; suji <= 9; suji++)
            {
                for (int dan = 1 * 16; dan <= 9 * 16; dan += 16)
                {
                    // Here dan steps through high-nibble values 16..144 and suji through low
                    // nibbles. For example, board[0, 0] lands on pos 9*16 + 1 = 145, and board[8,
                    // 8] lands on pos 1*16 + 9 = 25.
                    ban[PAD + dan + suji] = board[suji - 1, (9 - dan / 16)];
                    // Every square's seed is XORed in, empty squares included, so this hash
                    // matches the one Move maintains incrementally.
                    kyokumenHashValue ^= HashUtil.HashSeed[ban[PAD + dan + suji], dan + suji];

                    // If a side has several kings, the last one scanned is the one recorded.
                    if (ban[PAD + dan + suji] == SOU)
                    {
                        kingS = (byte)(dan + suji);
                    }
                    if (ban[PAD + dan + suji] == GYOKU)
                    {
                        kingG = (byte)(dan + suji);
                    }
                }
            }
            // One HandHashSeed entry is XORed in per piece held, numbered 1..count, matching the
            // incremental updates in Move.
            for (byte koma = 0; koma <= 39; koma++)
            {
                hand[koma] = mochigoma[koma];
                for (int mai = 1; mai <= hand[koma]; mai++)
                {
                    handHashValue ^= HashUtil.HandHashSeed[koma, mai];
                }
            }
            HashValue = kyokumenHashValue ^ handHashValue;
            // The masks are built last because InitControl reads the finished board.
            InitControl();
        }

        /// <summary>
        /// Copies every element into this instance's own arrays, so moves on the copy leave org's
        /// board, hand and masks untouched. No recomputation is needed because the hashes, king
        /// squares and masks are copied as they stand.
        /// </summary>
        public Kyokumen(Kyokumen org)
        {
            for (int i = 0; i < ban.Length; i++)
            {
                ban[i] = org.ban[i];
                controlS[i] = org.controlS[i];
                controlG[i] = org.controlG[i];
            }
            for (int i = 0; i < hand.Length; i++)
            {
                hand[i] = org.hand[i];
            }
            kingS = org.kingS;
            kingG = org.kingG;

            kyokumenHashValue = org.kyokumenHashValue;
            handHashValue = org.handHashValue;
            HashValue = org.HashValue;

            Turn = org.Turn;
            Comment = org.Comment;
        }

        /// <summary>
        /// Clears both mask arrays, then adds each piece's attacks to its side's mask. For a
        /// sliding direction i, bit 16 + i is set on each cell along Direction[i], up to and
        /// including the first non-empty cell (own piece, enemy or WALL). Otherwise bit i is set on
        /// the one neighbouring cell if the piece can step there.
        /// </summary>
        private void InitControl()
        {
            for (int i = 0; i < controlS.Length; i++)
            {
                controlS[i] = 0;
                controlG[i] = 0;
            }
            for (int dan = 1 * 16; dan <= 9 * 16; dan += 16)
            {
                for (int suji = 1; suji <= 9; suji++)
                {
                    if (Koma.IsGote(ban[PAD + dan + suji]))
                    {
                        // shift and jumpshift hold bit i and bit 16 + i together as i runs over
                        // the 12 directions. The jump test comes first, so one piece never marks
                        // the same direction both ways.
                        for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
                        {
                            if (KomaMoves.CanJump[i, ban[PAD + suji + dan]])
                            {
                                int pos = suji + dan;
                                // The do-while marks a cell before testing it, so the blocking
                                // piece or WALL cell at the end of the ray also counts as
                                // attacked.
                                do
                                {
                                    pos += KomaMoves.Direction[i];
                                    controlG[PAD + pos] |= jumpshift;
                                }
                                while (ban[PAD + pos] == EMPTY);
                            }
                            else if (KomaMoves.CanMove[i, ban[PAD + suji + dan]])
                            {
                                controlG[PAD + suji + dan + KomaMoves.Direction[i]] |= shift;
                            }
                        }
                    }
                    else if (Koma.IsSente(ban[PAD + dan + suji]))
                    {
                        for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
                        {
                            if (KomaMoves.CanJump[i, ban[PAD + suji + dan]])
                            {
                                int pos = suji + dan;
                                do
                                {
                                    pos += KomaMoves.Direction[i];
                                    controlS[PAD + pos] |= jumpshift;
                                }
                                while (ban[PAD + pos] == EMPTY);
                            }
                            else if (KomaMoves.CanMove[i, ban[PAD + suji + dan]])
                            {
                                controlS[PAD + suji + dan + KomaMoves.Direction[i]] |= shift;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the king squares, both hashes and both masks from the current board and hand,
        /// leaving those unchanged. It is needed after Edit, TurnKoma, the Parse methods,
        /// RotatePosition or TempMove, which write ban, hand or Turn directly.
        /// </summary>
        public void Init()
        {
            kingS = 0;
            kingG = 0;

            kyokumenHashValue = 0;
            handHashValue = 0;
            HashValue = 0;

            for (int suji = 1; suji <= 9; suji++)
            {
                for (int dan = 1 * 16; dan <= 9 * 16; dan += 16)
                {
                    kyokumenHashValue ^= HashUtil.HashSeed[ban[PAD + dan + suji], dan + suji];

                    if (ban[PAD + dan + suji] == SOU)
                    {
                        kingS = (byte)(dan + suji);
                    }
                    if (ban[PAD + dan + suji] == GYOKU)
                    {
                        kingG = (byte)(dan + suji);
                    }
                }
            }
            for (byte koma = 0; koma <= 39; koma++)
            {
                for (int mai = 1; mai <= hand[koma]; mai++)
                {
                    handHashValue ^= HashUtil.HandHashSeed[koma, mai];
                }
            }
            HashValue = kyokumenHashValue ^ handHashValue;
            InitControl();
        }

        public bool IsTurnSente { get { return Turn == BLACK; } }
        public bool IsTurnGote { get { return Turn == WHITE; } }

        /// <summary>
        /// Checks only the side to move, by reading the opponent's mask on that side's king square.
        /// </summary>
        public bool IsCheck { get { return IsTurnSente ? IsSenteKingInCheck() : IsGoteKingInCheck(); } }

        /// <summary>
        /// Any non-zero gote mask value on sente's king square is check. A kingS of 0 means no
        /// king, which reports false.
        /// </summary>
        private bool IsSenteKingInCheck()
        {
            return (kingS != 0 && controlG[PAD + kingS] != 0);
        }

        private bool IsGoteKingInCheck()
        {
            return (kingG != 0 && controlS[PAD + kingG] != 0);
        }

        /// <summary>
        /// Compares every cell, including the WALL border, then every hand count, then the side to
        /// move. Hashes and Comment are not compared. This is an overload taking Kyokumen, not an
        /// override of object.Equals.
        /// </summary>
        public bool Equals(Kyokumen cmp)
        {
            for (int i = 0; i < ban.Length; i++)
            {
                if (ban[i] != cmp.ban[i])
                {
                    return false;
                }
            }
            for (int i = 0; i < hand.Length; i++)
            {
                if (hand[i] != cmp.hand[i])
                {
                    return false;
                }
            }
            if (Turn != cmp.Turn)
            {
                return false;
            }
            return true;
        }

        public void ToggleTurn()
        {
            Turn = Koma.ToggleTurn(Turn);
        }

        /// <summary>
        /// The index is suji * 16 + dan, so here suji is the high nibble and dan the low one.
        /// Callers keep both in 1..9 to read a playing square.
        /// </summary>
        public byte GetKoma(int suji, int dan)
        {
            return ban[PAD + suji * 16 + dan];
        }

        /// <summary>
        /// pos is the combined position without PAD, e.g. 145 for high nibble 9 and low nibble 1.
        /// </summary>
        public byte GetKoma(int pos)
        {
            return ban[PAD + pos];
        }

        /// <summary>
        /// Applies one editing step between encoded locations: 17..153 are board cells; high nibble
        /// 0 (pos &lt; 16) is sente's hand and 10 is gote's hand, with the kind in the low nibble;
        /// high nibble 11 is the king box, slot 1 for SOU and 2 for GYOKU. Returns whether anything
        /// changed. Hashes, masks and king squares are not touched, so Init is needed afterwards.
        /// singleKoma is set by a drop from hand and later chooses between moving one piece or a
        /// whole stack between hands.
        /// </summary>
        public bool Edit(int from, int to, bool toggleOpposite, bool togglePromote, ref bool singleKoma)
        {
            bool modified = false;
            if ((from >= 1 * 16 + 1 && from <= 9 * 16 + 9) && (to >= 1 * 16 + 1 && to <= 9 * 16 + 9))
            {
                if (from != to)
                {
                    // A piece is only placed on an empty cell, so nothing is overwritten; from ==
                    // to changes nothing.
                    if (ban[PAD + to] == 0)
                    {
                        byte koma = ban[PAD + from];
                        // Depending on the two flags, OppositePromoteKoma may switch the piece's
                        // side, its promotion, or both, on the way.
                        byte komaOpp = Koma.OppositePromoteKoma(koma, toggleOpposite, togglePromote);
                        ban[PAD + to] = komaOpp;
                        ban[PAD + from] = (byte)0;
                        modified = true;
                    }
                }
            }
            else if ((from >= 1 * 16 + 1 && from <= 9 * 16 + 9) && (to / 16 == 0 || to / 16 == 10))
            {
                byte koma = ban[PAD + from];
                if (koma != GYOKU && koma != SOU)
                {
                    byte addWhich = to < 16 ? BLACK : WHITE;
                    byte addKoma = (byte)(Koma.KomaKindNormal(koma) | addWhich);
                    hand[addKoma]++;
                    ban[PAD + from] = (byte)0;
                    modified = true;
                }
            }
            else if ((from / 16 == 0 || from / 16 == 10) && (to >= 1 * 16 + 1 && to <= 9 * 16 + 9))
            {
                if (ban[PAD + to] == 0)
                {
                    byte which = from < 16 ? BLACK : WHITE;
                    byte koma = (byte)((from % 16) | which);
                    byte komaOpp = Koma.OppositePromoteKoma(koma, toggleOpposite, togglePromote);
                    ban[PAD + to] = komaOpp;
                    hand[koma]--;
                    // Records that a single piece came out of hand, so the hand-to-hand branch
                    // below moves one piece rather than the whole stack.
                    singleKoma = true;
                    modified = true;
                }
            }
            else if ((from / 16 == 0 || from / 16 == 10) && (to / 16 == 0 || to / 16 == 10))
            {
                byte whichFrom = from < 16 ? BLACK : WHITE;
                byte whichTo = to < 16 ? BLACK : WHITE;
                if (whichFrom != whichTo)
                {
                    byte komaKind = (byte)(from % 16);
                    byte komaFrom = (byte)(komaKind | whichFrom);
                    byte komaTo = (byte)(komaKind | whichTo);
                    if (singleKoma)
                    {
                        hand[komaFrom]--;
                        hand[komaTo]++;
                    }
                    else
                    {
                        hand[komaTo] += hand[komaFrom];
                        hand[komaFrom] = 0;
                    }
                    modified = true;
                }
            }
            else if ((from >= 1 * 16 + 1 && from <= 9 * 16 + 9) && (to / 16 == 11))
            {
                byte koma = ban[PAD + from];
                if ((koma == SOU && to % 16 == 1) || (koma == GYOKU && to % 16 == 2))
                {
                    ban[PAD + from] = (byte)0;
                    modified = true;
                }
            }
            else if ((from / 16 == 11) && (to >= 1 * 16 + 1 && to <= 9 * 16 + 9))
            {
                if (ban[PAD + to] == 0)
                {
                    // Slot 1 gives SOU and any other slot gives GYOKU.
                    ban[PAD + to] = (byte)(from % 16 == 1 ? SOU : GYOKU);
                    modified = true;
                }
            }
            return modified;
        }

        /// <summary>
        /// Steps the piece at index suji*16 + dan to another form in place. Empty squares and kings
        /// are left alone, golds only change side, an unpromoted piece is promoted, and a promoted
        /// piece goes through OppositeKomaNormal. Hashes and masks are not updated.
        /// </summary>
        public void TurnKoma(int suji, int dan)
        {
            byte koma = ban[PAD + suji * 16 + dan];
            if (koma == 0)
            {
                return;
            }
            if (koma == GYOKU || koma == SOU)
            {
                return;
            }
            else if (koma == KIN || koma == GKIN)
            {
                koma = Koma.OppositeKoma(koma);
            }
            else if (!Koma.IsPromoted(koma))
            {
                koma = Koma.Promote(koma);
            }
            else
            {
                koma = Koma.OppositeKomaNormal(koma);
            }
            ban[PAD + suji * 16 + dan] = koma;
        }

        /// <summary>
        /// koma is a hand index, i.e. an unpromoted piece code such as 17 or 33.
        /// </summary>
        public int CountMochigoma(byte koma)
        {
            return hand[koma];
        }

        /// <summary>
        /// which is BLACK or WHITE, and kinds 1..7 are added to it, so WHITE checks
        /// hand[33]..hand[39].
        /// </summary>
        public bool HasMochigoma(byte which)
        {
            int base_ = KIND_FU + which;
            for (int i = 0; i < 7; i++)
            {
                if (hand[base_ + i] > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for any held kind on koma's side other than koma itself. With only sente pawns
        /// held, HasOtherMochigoma(KY) is true but HasOtherMochigoma(FU) is false.
        /// </summary>
        public bool HasOtherMochigoma(byte koma)
        {
            int base_ = KIND_FU + Koma.Which(koma);
            for (int i = 0; i < 7; i++)
            {
                if ((base_ + i) != koma && hand[base_ + i] > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves count pieces to the same kind on the other side, via OppositeKoma. Callers keep
        /// count within hand[koma], since the result is not checked.
        /// </summary>
        public void MoveMochigoma(byte koma, int count)
        {
            hand[koma] -= count;
            hand[Koma.OppositeKoma(koma)] += count;
        }

        /// <summary>
        /// Empties every kind 1..7 of which's hand into the other side's hand; for example, 3 sente
        /// pawns add 3 to hand[33].
        /// </summary>
        public void MoveAllMochigoma(byte which)
        {
            int fromBase = KIND_FU + which;
            int toBase = KIND_FU + Koma.ToggleTurn(which);
            for (int i = 0; i < 7; i++)
            {
                int count = hand[fromBase + i];
                if (count > 0)
                {
                    hand[fromBase + i] -= count;
                    hand[toBase + i] += count;
                }
            }
        }

        /// <summary>
        /// Matches the exact code over the 81 squares, so a promoted piece does not match its
        /// unpromoted code.
        /// </summary>
        public bool KomaOnBoard(byte koma)
        {
            for (int dan = 1 * 16; dan <= 9 * 16; dan += 16)
            {
                for (int suji = 1; suji <= 9; suji++)
                {
                    if (ban[PAD + dan + suji] == koma)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a formatted message for the first rule broken, or null when the position passes.
        /// As side effects it resets both king squares and, once the piece rules pass, calls Init
        /// so the hashes and masks match the board before the check test.
        /// </summary>
        public String IsPositionValid(BoardMode boardMode)
        {
            kingS = 0;
            kingG = 0;
            // Here dan is the high nibble, so each pass covers one file along which pawns move. It
            // counts sente FU and gote GFU separately (tokinCnt counts GFU), and a second pawn of
            // either side in the file returns DoublePawn with that file's number.
            for (int dan = 1; dan <= 9; dan++)
            {
                int fuCnt = 0;
                int tokinCnt = 0;
                for (int suji = 1; suji <= 9; suji++)
                {
                    int pos = dan * 16 + suji;
                    if (ban[PAD + pos] == FU)
                    {
                        fuCnt++;
                        if (fuCnt > 1)
                        {
                            return String.Format(Properties.Resources.DoublePawn, dan);
                        }
                    }
                    if (ban[PAD + pos] == GFU)
                    {
                        tokinCnt++;
                        if (tokinCnt > 1)
                        {
                            return String.Format(Properties.Resources.DoublePawn, dan);
                        }
                    }

                    // These checks reject pieces with no further move. Sente pawns and lances may
                    // not stand on low nibble 1, nor sente knights on 1 or 2. The mirror rule
                    // keeps gote knights off 8 and gote pawns, lances and knights off 9.
                    if (suji == 1)
                    {
                        if (ban[PAD + pos] == FU || ban[PAD + pos] == KY || ban[PAD + pos] == KE)
                        {
                            return String.Format(Properties.Resources.NoLegalMove, dan);
                        }
                    }
                    if (suji == 2)
                    {
                        if (ban[PAD + pos] == KE)
                        {
                            return String.Format(Properties.Resources.NoLegalMove, dan);
                        }
                    }
                    if (suji == 9 - 1)
                    {
                        if (ban[PAD + pos] == GKE)
                        {
                            return String.Format(Properties.Resources.NoLegalMove, dan);
                        }
                    }
                    if (suji == 9)
                    {
                        if (ban[PAD + pos] == GFU || ban[PAD + pos] == GKY || ban[PAD + pos] == GKE)
                        {
                            return String.Format(Properties.Resources.NoLegalMove, dan);
                        }
                    }
                    if (ban[PAD + pos] == SOU)
                    {
                        kingS = pos;
                    }
                    if (ban[PAD + pos] == GYOKU)
                    {
                        kingG = pos;
                    }
                }
            }
            // Match needs both kings. Problem needs only the king of the side not to move, the one
            // being attacked. Other modes skip the king checks.
            if (boardMode == BoardMode.Match)
            {
                if (kingS == 0 && kingG == 0)
                {
                    return Properties.Resources.NoKing;
                }
                if (kingS == 0 || kingG == 0)
                {
                    return Properties.Resources.OnlySingleKing;
                }
            }
            else if (boardMode == BoardMode.Problem)
            {
                if (kingS == 0 && (Turn == WHITE))
                {
                    return Properties.Resources.GoteTurnThoughNoSenteKing;
                }
                if (kingG == 0 && (Turn == BLACK))
                {
                    return Properties.Resources.SenteTurnThoughNoGoteKing;
                }
            }

            // Init rebuilds the masks from this board so the test below can see whether the side
            // to move already attacks the opponent's king.
            Init();
            if (Turn == BLACK && IsGoteKingInCheck())
            {
                return Properties.Resources.GoteKingInCheck;
            }

            if (Turn == WHITE && IsSenteKingInCheck())
            {
                return Properties.Resources.SenteKingInCheck;
            }

            return null;
        }

        /// <summary>
        /// Counts each kind over the board (both sides, promoted forms together with their base
        /// kind) plus both hands. It reports the first limit exceeded in the order king, rook,
        /// bishop, gold, silver, knight, lance, pawn. The limits are one king per side and 2, 2, 4,
        /// 4, 4, 4 and 18 for the others. For example, 17 pawns on the board plus 2 in hand give
        /// fuCnt 19 and the PiecePawn message.
        /// </summary>
        public String IsKomaCountValid()
        {
            int gyokuCnt = 0;
            int gokuCnt = 0;
            int hiCnt = 0;
            int kakuCnt = 0;
            int kinCnt = 0;
            int ginCnt = 0;
            int keiCnt = 0;
            int kyoCnt = 0;
            int fuCnt = 0;

            // board
            for (int dan = 1; dan <= 9; dan++)
            {
                for (int suji = 1; suji <= 9; suji++)
                {
                    int pos = dan * 16 + suji;
                    if (ban[PAD + pos] == SOU)
                    {
                        gyokuCnt++;
                    }
                    else if (ban[PAD + pos] == GYOKU)
                    {
                        gokuCnt++;
                    }
                    else if (ban[PAD + pos] == HI || ban[PAD + pos] == GHI ||
                        ban[PAD + pos] == RYUO || ban[PAD + pos] == GRYUO)
                    {
                        hiCnt++;
                    }
                    else if (ban[PAD + pos] == KAKU || ban[PAD + pos] == GKAKU ||
                        ban[PAD + pos] == RYUMA || ban[PAD + pos] == GRYUMA)
                    {
                        kakuCnt++;
                    }
                    else if (ban[PAD + pos] == KIN || ban[PAD + pos] == GKIN)
                    {
                        kinCnt++;
                    }
                    else if (ban[PAD + pos] == GIN || ban[PAD + pos] == GGIN ||
                        ban[PAD + pos] == NGIN || ban[PAD + pos] == GNGIN)
                    {
                        ginCnt++;
                    }
                    else if (ban[PAD + pos] == KE || ban[PAD + pos] == GKE ||
                        ban[PAD + pos] == NKE || ban[PAD + pos] == GNKE)
                    {
                        keiCnt++;
                    }
                    else if (ban[PAD + pos] == KY || ban[PAD + pos] == GKY ||
                        ban[PAD + pos] == NKY || ban[PAD + pos] == GNKY)
                    {
                        kyoCnt++;
                    }
                    else if (ban[PAD + pos] == FU || ban[PAD + pos] == GFU ||
                        ban[PAD + pos] == TOKIN || ban[PAD + pos] == GTOKIN)
                    {
                        fuCnt++;
                    }
                }
            }

            // mochigoma
            hiCnt += hand[HI] + hand[GHI];
            kakuCnt += hand[KAKU] + hand[GKAKU];
            kinCnt += hand[KIN] + hand[GKIN];
            ginCnt += hand[GIN] + hand[GGIN];
            keiCnt += hand[KE] + hand[GKE];
            kyoCnt += hand[KY] + hand[GKY];
            fuCnt += hand[FU] + hand[GFU];

            String valueText = null;
            if (gyokuCnt > 1 || gokuCnt > 1)
            {
                valueText = Properties.Resources.PieceKing;
            }
            else if (hiCnt > 2)
            {
                valueText = Properties.Resources.PieceRook;
            }
            else if (kakuCnt > 2)
            {
                valueText = Properties.Resources.PieceBishop;
            }
            else if (kinCnt > 4)
            {
                valueText = Properties.Resources.PieceGold;
            }
            else if (ginCnt > 4)
            {
                valueText = Properties.Resources.PieceSilver;
            }
            else if (keiCnt > 4)
            {
                valueText = Properties.Resources.PieceKnight;
            }
            else if (kyoCnt > 4)
            {
                valueText = Properties.Resources.PieceLance;
            }
            else if (fuCnt > 18)
            {
                valueText = Properties.Resources.PiecePawn;
            }

            if (valueText != null)
            {
                return String.Format(Properties.Resources.TooManyPieces, valueText);
            }

            return null;
        }

        /* 手合割判定用のため局面が正しいか判定しないバージョン */
        public void TempMove(int fromSuji, int fromDan, int toSuji, int toDan, bool promote)
        {
            // Moves the piece at fromSuji*16 + fromDan, promoted if requested, and flips the turn.
            // Whatever stood on the target is overwritten rather than added to a hand. Hashes,
            // masks and king squares are not updated.
            byte koma = ban[PAD + fromSuji * 16 + fromDan];

            if (promote)
            {
                koma = Koma.Promote(koma);
            }
            ban[PAD + toSuji * 16 + toDan] = koma;
            ban[PAD + fromSuji * 16 + fromDan] = EMPTY; ToggleTurn();
        }

        /// <summary>
        /// Writes koma onto the square and flips the turn without reducing the hand count.
        /// </summary>
        public void TempMove(byte koma, int toSuji, int toDan)
        {
            ban[PAD + toSuji * 16 + toDan] = koma;
            ToggleTurn();
        }

        /// <summary>
        /// Turns the board 180 degrees and swaps sides. Cell (dan, suji) receives the side-flipped
        /// piece from (10 - dan, 10 - suji), e.g. a sente piece at pos 17 ends at pos 153 as a gote
        /// code. New arrays replace ban and hand. Turn, hashes, masks and king squares are left as
        /// they were.
        /// </summary>
        public void RotatePosition()
        {
            byte[] banDup = new byte[(10 + 2) * 16];
            int[] handDup = new int[40];
            for (int i = 0; i < banDup.Length; i++)
            {
                banDup[i] = WALL;
            }
            for (int dan = 1; dan <= 9; dan++)
            {
                for (int suji = 1; suji <= 9; suji++)
                {
                    byte koma = ban[PAD + (10 - dan) * 16 + (10 - suji)];
                    if (koma != 0)
                    {
                        banDup[PAD + dan * 16 + suji] = Koma.OppositeKoma(koma);
                    }
                    else
                    {
                        banDup[PAD + dan * 16 + suji] = 0;
                    }
                }
            }
            // Walks codes 17..39, skipping promoted codes and SOU. A sente code k takes the gote
            // count hand[k + 16], and a gote code takes hand[k - 16], so 2 sente pawns become
            // handDup[33] = 2.
            for (byte koma = FU; koma <= GHI; koma++)
            {
                if (!Koma.IsPromoted(koma) && (koma != SOU))
                {
                    if (Koma.IsSente(koma))
                    {
                        handDup[koma] = hand[koma + 16];
                    }
                    else
                    {
                        handDup[koma] = hand[koma - 16];
                    }
                }
            }
            ban = banDup;
            hand = handDup;
        }

        /// <summary>
        /// Here dan is the low nibble. The row is "P" and its number, followed by the nine cells
        /// from high nibble 9 down to 1, so row 1 starts with the cell at pos 145.
        /// </summary>
        private String GetCSADanString(int dan)
        {
            String txt = "P";
            txt += dan.ToString();
            for (int suji = 9; suji >= 1; suji--)
            {
                txt += KifuUtil.KomaToCSANameWithWhich(ban[PAD + suji * 16 + dan]);
            }
            return txt;
        }

        /// <summary>
        /// Writes "00" plus the CSA name once per piece held, from rook down to pawn: a rook and 2
        /// pawns give three such pairs, the rook first. end is the king code minus 1, so kings
        /// never appear.
        /// </summary>
        private String GetCSAMochigomaString(byte which)
        {
            String txt = "";
            byte start = (byte)((which == BLACK) ? FU : GFU);
            byte end = (byte)(((which == BLACK) ? SOU : GYOKU) - 1);
            for (byte koma = end; koma >= start; koma--)
            {
                for (int i = 0; i < hand[koma]; i++)
                {
                    txt += "00";
                    txt += KifuUtil.KomaToCSAName(Koma.KomaKind(koma));
                }
            }
            return txt;
        }

        /// <summary>
        /// Writes the nine rows for low nibble 1..9, then sente's hand after "P+" and gote's after
        /// "P-" (each line written even when that hand is empty), then "+" or "-" for the side to
        /// move.
        /// </summary>
        public String GetCSAString()
        {
            String posStr = "";
            String mochiStr;
            for (int dan = 1; dan <= 9; dan++)
            {
                posStr += GetCSADanString(dan) + Environment.NewLine;
            }
            mochiStr = GetCSAMochigomaString(BLACK);
            if (!String.IsNullOrEmpty(posStr))
            {
                posStr += "P+" + mochiStr + Environment.NewLine;
            }
            mochiStr = GetCSAMochigomaString(WHITE);
            if (!String.IsNullOrEmpty(posStr))
            {
                posStr += "P-" + mochiStr + Environment.NewLine;
            }
            posStr += (IsTurnSente ? "+" : "-") + Environment.NewLine;
            return posStr;
        }

        /// <summary>
        /// Writes the nine cells from high nibble 9 to 1 between two "|" characters, followed by
        /// the row number in kanji.
        /// </summary>
        private String GetKIFDanString(int dan)
        {
            String txt = "|";
            for (int suji = 9; suji >= 1; suji--)
            {
                txt += KifuUtil.KomaToKIFNameWithWhich(ban[PAD + suji * 16 + dan]);
            }
            txt += "|";
            txt += KifuUtil.ValueToKanjiNumberStr(dan);
            return txt;
        }

        /// <summary>
        /// Lists kinds from rook down to pawn, separated by an ideographic space, with a kanji
        /// count only when more than one is held. An empty hand gives the fixed word set at the
        /// end.
        /// </summary>
        private String GetKIFMochigomaString(byte which)
        {
            String txt = "";
            byte start = (byte)((which == BLACK) ? FU : GFU);
            byte end = (byte)(((which == BLACK) ? SOU : GYOKU) - 1);
            for (byte koma = end; koma >= start; koma--)
            {
                if (hand[koma] > 0)
                {
                    if (!txt.Equals(""))
                    {
                        txt += "　";
                    }
                    txt += KifuUtil.KomaToKIFName(Koma.KomaKind(koma));
                    if (hand[koma] > 1)
                    {
                        txt += KifuUtil.ValueToKanjiNumberStr(hand[koma]);
                    }
                }
            }
            if (txt.Equals(""))
            {
                txt = "なし";
            }
            return txt;
        }

        /// <summary>
        /// Writes gote's hand, the column header and frame, nine rows, then sente's hand. With
        /// isKomaochi one of the two handicap turn labels is always written; otherwise a turn line
        /// appears only when gote is to move.
        /// </summary>
        public String GetKIFString(bool isKomaochi)
        {
            String posStr = "";
            posStr += "後手の持駒：" + GetKIFMochigomaString(WHITE) + Environment.NewLine;
            posStr += "  ９ ８ ７ ６ ５ ４ ３ ２ １" + Environment.NewLine;
            posStr += "+---------------------------+" + Environment.NewLine;
            for (int dan = 1; dan <= 9; dan++)
            {
                posStr += GetKIFDanString(dan) + Environment.NewLine;
            }
            posStr += "+---------------------------+" + Environment.NewLine;
            posStr += "先手の持駒：" + GetKIFMochigomaString(BLACK) + Environment.NewLine;
            if (isKomaochi)
            {
                posStr += (Turn == WHITE) ? "上手番" + Environment.NewLine : "下手番" + Environment.NewLine;
            }
            else if (Turn == WHITE)
            {
                posStr += "後手番" + Environment.NewLine;
            }
            return posStr;
        }

        /// <summary>
        /// Rows run over low nibble 1..9 and cells over high nibble 9..1. A name of " " counts as a
        /// blank, and runs of blanks become a digit. For example, a piece, seven blanks and a piece
        /// give piece + "7" + piece, and an empty row gives "9". Rows are joined by "/".
        /// </summary>
        private String GetSFENBoardString()
        {
            String positionStr = "";
            for (int dan = 1; dan <= 9; dan++)
            {
                String line = "";
                int wsCnt = 0;
                for (int suji = 9; suji >= 1; suji--)
                {
                    string s = KifuUtil.KomaToSFENNameWithWhich(ban[PAD + suji * 16 + dan]);
                    if (s.Equals(" "))
                    {
                        wsCnt++;
                    }
                    else
                    {
                        if (wsCnt > 0)
                        {
                            line += wsCnt.ToString();
                            wsCnt = 0;
                        }
                        line += s;
                    }
                }
                if (wsCnt > 0)
                {
                    line += wsCnt.ToString();
                }
                positionStr += line;
                if (dan < 9)
                {
                    positionStr += "/";
                }
            }
            return positionStr;
        }

        /// <summary>
        /// Lists sente codes 23 down to 17, then gote codes 39 down to 33, with a count prefix only
        /// above 1. A sente knight and 2 pawns give knight + "2" + pawn. When neither side holds
        /// anything the result is "-".
        /// </summary>
        private String GetSFENMochigomaString()
        {
            String positionStr = "";
            for (byte koma = 23; koma >= 17; koma--)
            {
                if (hand[koma] > 0)
                {
                    if (hand[koma] > 1)
                    {
                        positionStr += hand[koma].ToString();
                    }
                    positionStr += KifuUtil.KomaToSFENNameWithWhich(koma);
                }
            }
            for (byte koma = 39; koma >= 33; koma--)
            {
                if (hand[koma] > 0)
                {
                    if (hand[koma] > 1)
                    {
                        positionStr += hand[koma].ToString();
                    }
                    positionStr += KifuUtil.KomaToSFENNameWithWhich(koma);
                }
            }
            if (positionStr.Equals(""))
            {
                positionStr = "-";
            }
            return positionStr;
        }

        /// <summary>
        /// Writes the board, "b" or "w", and the hands, separated by single spaces; no leading
        /// "sfen" token or move number is written. ParseSFEN reads back the same three fields.
        /// </summary>
        public String GetSFENString()
        {
            String turnStr = IsTurnSente ? "b" : "w";
            return GetSFENBoardString() + " " + turnStr + " " + GetSFENMochigomaString();
        }

        /*
         * CSA形式の初期局面部分文字列から盤面情報をクリアする。
         * ex.) PI82HI33KA43KI44OU...
         */
        public bool ParseInitialKyokumenCSA(String line)
        {
            // Reads 4-character groups from index 2: a high-nibble digit, a low-nibble digit, and
            // a two-letter name that is skipped; each named square is emptied. "PI82HI22KA"
            // empties pos 130 and pos 34. A non-digit or a 0 returns false, but squares cleared
            // before it stay cleared. A trailing group shorter than 4 characters is ignored.
            bool cleared = false;
            for (int i = 2; i + 4 <= line.Length; i += 4)
            {
                String sujiStr = line.Substring(i + 0, 1);
                String danStr = line.Substring(i + 1, 1);
                int suji;
                int dan;
                if (int.TryParse(sujiStr, out suji) && int.TryParse(danStr, out dan))
                {
                    if (suji >= 1 && suji <= 9 && dan >= 1 && dan <= 9)
                    {
                        ban[PAD + (suji * 16 + dan)] = EMPTY;
                        cleared = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            // Gote is set to move only when at least one square was cleared; a bare "PI" leaves
            // Turn as it was.
            if (cleared)
            {
                Turn = WHITE;
            }
            return true;
        }

        /*
         * CSA形式の持駒部分文字列から持駒情報を取得する。
         * ex.) +FU0011KY0006KE0002HI0004FU
         */
        public void ParseMochigomaCSA(String line, byte which)
        {
            // Scans two-character tokens from index 2, skipping "00". Any other token that names a
            // piece for which adds one to that count, so "P+00FU00FU" adds 2 pawns on top of
            // whatever was already held. The hand hash is not updated.
            for (int i = 2; i + 2 <= line.Length; i += 2)
            {
                String komaStr = line.Substring(i, 2);
                if (!komaStr.Equals("00"))
                {
                    byte koma = KifuUtil.CSAKomaNameToValue(komaStr, which);
                    if (koma != EMPTY)
                    {
                        hand[koma]++;
                    }
                }
            }
        }

        /*
         * CSA形式の段情報文字列から盤面情報を取得する。
         * ex.) P1*KY*KE*GI*KI*OU
         */
        public void ParseDanCSA(String line)
        {
            // A row needs 29 characters: "P", the row digit, and nine 3-character cells. The digit
            // is the low nibble, and cell i at index 3*i + 2 goes to high nibble 9 - i, so the
            // first cell of row 1 lands on pos 145. A row number that is 0 or not a digit leaves
            // the board unchanged.
            if (line.Length < 29)
            {
                return;
            }
            int dan;
            if (int.TryParse(line.Substring(1, 1), out dan))
            {
                if (dan == 0)
                {
                    return;
                }
                for (int i = 0; i < 9; i++)
                {
                    int suji = 9 - i;
                    byte koma = KifuUtil.CSAKomaNameWithWhichToValue(line.Substring(3 * i + 2, 3));
                    ban[PAD + suji * 16 + dan] = koma;
                }
            }
        }

        /*
         * KIF形式の持駒部分文字列から持駒情報を取得する。
         * ex.) 先手の持駒：飛　角　歩　九
         */
        public void ParseMochigomaKIF(String line, byte which)
        {
            // Skips the 6-character label, then splits on ideographic and ASCII spaces. Each
            // item's first character is looked up as a kind and the rest, if any, as a kanji
            // count. Only codes FU..HI of which are accepted, anything else is skipped, and the
            // count replaces rather than adds to the held number.
            foreach (String item in line.Substring(6).Split(new char[] { '\u3000', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                byte koma = KifuUtil.KIFKomaNameToValue(item.Substring(0, 1), which);
                if (koma >= (KIND_FU | which) && koma <= (KIND_HI | which))
                {
                    int count = 1;
                    if (item.Length > 1)
                    {
                        count = KifuUtil.KanjiNumberStrToValue(item.Substring(1));
                    }
                    hand[koma] = count;
                }
            }
        }

        /*
         * KIF形式の段情報文字列から盤面情報を取得する。
         * ex.) |v飛 ・ ・ ・ ・ ・ ・ ・ ・|一
         */
        public void ParseDanKIF(String line)
        {
            // A row is "|", nine 2-character cells (side mark then piece), "|" and the row kanji,
            // 21 characters in all. The kanji at index 20 gives the low nibble, and cell i at
            // index 2*i + 1 goes to high nibble 9 - i. A row number of 0 returns before any cell
            // is written.
            int LINE_SIZE = 21;
            if (line.Length < LINE_SIZE)
            {
                return;
            }
            for (int i = 0; i < 9; i++)
            {
                int dan = KifuUtil.KanjiNumberStrToValue(line.Substring(LINE_SIZE - 1, 1));
                if (dan == 0)
                {
                    return;
                }
                int suji = 9 - i;
                byte koma = KifuUtil.KIFKomaNameWithWhichToValue(line.Substring(2 * i + 1, 2));
                ban[PAD + suji * 16 + dan] = koma;
            }
        }

        /*
         * SFEN形式の文字列から局面情報を取得する。
         * ex.) sfen lnsgkgsnl/1r1b3b1/pppppp1pp/6p2/9/2P6/PP1PPPPPP/7R1/LNSGKGSNL b - 1
         */
        public bool ParseSFEN(String line)
        {
            // Board, turn and hands are the first three space-separated fields, so any leading
            // "sfen" token is removed by the caller, and a move number after them is ignored. On
            // malformed input it returns false, but squares and hand counts written before the
            // failure stay written. Hashes and masks are left for Init.
            String[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
            {
                return false;
            }
            if (!parts[1].Equals("b") && !parts[1].Equals("w"))
            {
                return false;
            }
            String piecesStr = parts[0];
            String[] lines = piecesStr.Split(new char[] { '/' });
            if (lines.Length < 9)
            {
                return false;
            }
            // dan counts rows as the low nibble, and suji starts at 10 and steps down once per
            // cell, so a row ends after nine cells and any extra characters are ignored. For
            // example, "1r1b3b1" blanks high nibble 9, puts r on 8, blanks 7, puts b on 6, blanks
            // 5..3, puts b on 2 and blanks 1.
            int dan = 0;
            foreach (String lineStr in lines)
            {
                dan++;
                int nCount = 0;
                int suji = 10;
                while (suji > 1)
                {
                    // Running out of characters before nine cells are filled fails the whole
                    // parse.
                    if (nCount >= lineStr.Length)
                    {
                        return false;
                    }
                    String koma1Str = lineStr.Substring(nCount, 1);
                    char koma1 = lineStr[nCount];
                    if (koma1 >= '1' && koma1 <= '9')
                    {
                        int blankCnt = int.Parse(koma1Str);
                        for (int bCnt = 0; bCnt < blankCnt; bCnt++)
                        {
                            suji--;
                            // A digit that would run past the first cell of the row also fails.
                            if (suji < 1)
                            {
                                return false;
                            }
                            ban[PAD + (suji * 16 + dan)] = EMPTY;
                        }
                    }
                    else if (koma1.Equals('+'))
                    {
                        suji--;
                        if (suji < 1)
                        {
                            return false;
                        }
                        nCount++;
                        if (nCount >= lineStr.Length)
                        {
                            return false;
                        }
                        koma1Str = lineStr.Substring(nCount, 1);
                        byte koma = KifuUtil.SFENKomaNameWithWhichToValue(koma1Str);
                        if (koma == 0)
                        {
                            return false;
                        }
                        ban[PAD + (suji * 16 + dan)] = Koma.Promote(koma);
                    }
                    else
                    {
                        suji--;
                        if (suji < 1)
                        {
                            return false;
                        }
                        byte koma = KifuUtil.SFENKomaNameWithWhichToValue(koma1Str);
                        if (koma == 0)
                        {
                            return false;
                        }
                        ban[PAD + (suji * 16 + dan)] = koma;
                    }
                    nCount++;
                }
            }
            // parts[1] has already been checked to be "b" or "w".
            piecesStr = parts[1];
            if (piecesStr.Equals("b"))
            {
                Turn = BLACK;
            }
            else
            {
                Turn = WHITE;
            }
            /* ex. " b 2PNpb2p" */
            piecesStr = parts[2];
            // A count is one or two digits in front of the letter, and it replaces the held number
            // for that code. "2PN" sets the P code to 2 and the N code to 1. Kinds not mentioned,
            // and every kind when the field is "-", keep their earlier counts.
            if (!piecesStr.Equals("-"))
            {
                for (int i = 0; i < piecesStr.Length; i++)
                {
                    char komaN = piecesStr[i];
                    int komaCnt = 1;
                    if (komaN >= '1' && komaN <= '9')
                    {
                        i++;
                        if (i >= piecesStr.Length)
                        {
                            return false;
                        }
                        char komaS = piecesStr[i];
                        if (komaS >= '0' && komaS <= '9')
                        {
                            // komaN is 1..9 and komaS is 0..9, so a two-digit count runs 10..99;
                            // the index then moves on to the letter.
                            komaCnt = int.Parse(piecesStr.Substring(i - 1, 2));
                            i++;
                            if (i >= piecesStr.Length)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            komaCnt = int.Parse(piecesStr.Substring(i - 1, 1));
                        }
                        byte koma = KifuUtil.SFENKomaNameWithWhichToValue(piecesStr.Substring(i, 1));
                        if (koma == 0)
                        {
                            return false;
                        }
                        hand[koma] = komaCnt;
                    }
                    else
                    {
                        byte koma = KifuUtil.SFENKomaNameWithWhichToValue(piecesStr.Substring(i, 1));
                        if (koma == 0)
                        {
                            return false;
                        }
                        hand[koma] = komaCnt;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Joins lines with Environment.NewLine; the first line replaces a null or empty Comment.
        /// </summary>
        public void AppendComment(String line)
        {
            if (String.IsNullOrEmpty(Comment))
            {
                Comment = line;
                return;
            }
            Comment += Environment.NewLine;
            Comment += line;
        }

        /// <summary>
        /// Declaration-win test for the side to move. Its king must not be in check and must stand
        /// in the three rows nearest the opponent (low nibble 1..3 for sente, 7..9 for gote), with
        /// at least 10 other own pieces there. Points must reach 28 for sente or 27 for gote,
        /// counting rooks and bishops (promoted too) as 5 and any other piece as 1. For example, 10
        /// zone pieces including one dragon score 14; adding a rook and 9 pawns in hand (14)
        /// reaches 28.
        /// </summary>
        public bool IsWinByNyugyoku()
        {
            if (Turn == BLACK)
            {
                if (IsSenteKingInCheck())
                {
                    return false;
                }
                if (kingS % 16 > 3)
                {
                    return false;
                }
                int okuCnt = 0;
                int tensuu = 0;
                for (int dan = 1; dan <= 9; dan++)
                {
                    // Here dan is the high nibble and suji the low nibble, so suji 1..3 spans all
                    // nine files of sente's promotion rows.
                    for (int suji = 1; suji <= 3; suji++)
                    {
                        byte koma = ban[PAD + (dan * 16 + suji)];
                        if (Koma.IsSente(koma) && (koma != SOU))
                        {
                            okuCnt++;
                            if (koma == HI || koma == KAKU || koma == RYUO || koma == RYUMA)
                            {
                                tensuu += 5;
                            }
                            else
                            {
                                tensuu += 1;
                            }
                        }
                    }
                }
                if (okuCnt < 10)
                {
                    return false;
                }
                // FU..HI covers codes 17..23, and HI and KAKU add 5 per piece held.
                for (byte koma = FU; koma <= HI; koma++)
                {
                    if (koma == HI || koma == KAKU)
                    {
                        tensuu += hand[koma] * 5;
                    }
                    else
                    {
                        tensuu += hand[koma];
                    }
                }
                if (tensuu < 28)
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (IsGoteKingInCheck())
                {
                    return false;
                }
                if (kingG % 16 < 7)
                {
                    return false;
                }
                int okuCnt = 0;
                int tensuu = 0;
                for (int dan = 1; dan <= 9; dan++)
                {
                    // Mirror scan for gote: low nibbles 7..9, matching gote's promotion rows in
                    // AddMove.
                    for (int suji = 7; suji <= 9; suji++)
                    {
                        byte koma = ban[PAD + (dan * 16 + suji)];
                        if (Koma.IsGote(koma) && (koma != GYOKU))
                        {
                            okuCnt++;
                            if (koma == GHI || koma == GKAKU || koma == GRYUO || koma == GRYUMA)
                            {
                                tensuu += 5;
                            }
                            else
                            {
                                tensuu += 1;
                            }
                        }
                    }
                }
                if (okuCnt < 10)
                {
                    return false;
                }
                // GFU..GHI covers codes 33..39.
                for (byte koma = GFU; koma <= GHI; koma++)
                {
                    if (koma == GHI || koma == GKAKU)
                    {
                        tensuu += hand[koma] * 5;
                    }
                    else
                    {
                        tensuu += hand[koma];
                    }
                }
                if (tensuu < 27)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds each reference layout and compares it with Equals, so board, hands and turn must
        /// all match: the even layout with sente to move, or each handicap layout with gote to
        /// move. Anything else, including a handicap layout with sente to move, gives Unknown.
        /// </summary>
        public Teaiwari GetTeaiwari()
        {
            Teaiwari ret;
            if (Equals(new Kyokumen()))
            {
                ret = Teaiwari.Hirate;
            }
            else if (Equals(new Kyokumen(Haichi.Kyoochi, WHITE)))
            {
                ret = Teaiwari.Kyoochi;
            }
            else if (Equals(new Kyokumen(Haichi.Kakuochi, WHITE)))
            {
                ret = Teaiwari.Kakuochi;
            }
            else if (Equals(new Kyokumen(Haichi.Hishaochi, WHITE)))
            {
                ret = Teaiwari.Hishaochi;
            }
            else if (Equals(new Kyokumen(Haichi.Hikyoochi, WHITE)))
            {
                ret = Teaiwari.Hikyoochi;
            }
            else if (Equals(new Kyokumen(Haichi.Nimaiochi, WHITE)))
            {
                ret = Teaiwari.Nimaiochi;
            }
            else if (Equals(new Kyokumen(Haichi.Yonmaiochi, WHITE)))
            {
                ret = Teaiwari.Yonmaiochi;
            }
            else if (Equals(new Kyokumen(Haichi.Rokumaiochi, WHITE)))
            {
                ret = Teaiwari.Rokumaiochi;
            }
            else if (Equals(new Kyokumen(Haichi.Hachimaiochi, WHITE)))
            {
                ret = Teaiwari.Hachimaiochi;
            }
            else if (Equals(new Kyokumen(Haichi.Jumaiochi, WHITE)))
            {
                ret = Teaiwari.Jumaiochi;
            }
            else
            {
                ret = Teaiwari.Unknown;
            }
            return ret;
        }

        /// <summary>
        /// Steps from pos in direction dir until it reaches a non-empty cell and returns that
        /// position, which holds a piece or WALL. The WALL border ends every walk, and the starting
        /// cell itself is never examined.
        /// </summary>
        private int Search(int pos, int dir)
        {
            do
            {
                pos += dir;
            }
            while (ban[PAD + pos] == EMPTY);
            return pos;
        }

        /// <summary>
        /// Tells whether a piece with exactly code koma could reach to. It looks from to at the
        /// cells where such a piece would have to stand: reversed step offsets for stepping kinds,
        /// or a Search in each reversed direction for lance, bishop and rook, where the first piece
        /// met must be koma. Any other kind returns false.
        /// </summary>
        public bool HasKiki(byte koma, int to)
        {
            int pos = 0;

            byte kind = Koma.KomaKind(koma);

            // A sente lance moves by -1, so its attacker is found by searching from to in the +1
            // direction; gote is the reverse.
            if (kind == KIND_KY)
            {
                if (Koma.IsSente(koma))
                {
                    pos = Search(to, 1);
                }
                else
                {
                    pos = Search(to, -1);
                }
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
            }
            else if (kind == KIND_KE)
            {
                if (Koma.IsSente(koma))
                {
                    // A sente knight moves by +14 or -18 (see AddMoves), so it reaches to from to
                    // - 14 or to + 18.
                    if ((ban[PAD + (to + 18)] == koma) || (ban[PAD + (to - 14)] == koma))
                    {
                        return true;
                    }
                }
                else
                {
                    if ((ban[PAD + (to + 14)] == koma) || (ban[PAD + (to - 18)] == koma))
                    {
                        return true;
                    }
                }
            }
            else if (kind == KIND_GI)
            {
                // A silver reaches to from all four diagonals. Its straight step is -1 for sente,
                // so a sente silver can also sit at to + 1.
                if ((ban[PAD + (to + 17)] == koma) ||
                    (ban[PAD + (to - 15)] == koma) ||
                    (ban[PAD + (to + 15)] == koma) ||
                    (ban[PAD + (to - 17)] == koma))
                {
                    return true;
                }
                if (Koma.IsSente(koma))
                {
                    if (ban[PAD + (to + 1)] == koma)
                    {
                        return true;
                    }
                }
                else
                {
                    if (ban[PAD + (to - 1)] == koma)
                    {
                        return true;
                    }
                }
            }
            else if (kind == KIND_KI)
            {
                // A gold reaches to from all four orthogonal neighbours. It also has two forward
                // diagonals, which lie on the to + 17 and to - 15 side for sente.
                if ((ban[PAD + (to + 1)] == koma) ||
                    (ban[PAD + (to + 16)] == koma) ||
                    (ban[PAD + (to - 16)] == koma) ||
                    (ban[PAD + (to - 1)] == koma))
                {
                    return true;
                }
                if (Koma.IsSente(koma))
                {
                    if ((ban[PAD + (to + 17)] == koma) || (ban[PAD + (to - 15)] == koma))
                    {
                        return true;
                    }
                }
                else
                {
                    if ((ban[PAD + (to + 15)] == koma) || (ban[PAD + (to - 17)] == koma))
                    {
                        return true;
                    }
                }
            }
            else if (kind == KIND_KA)
            {
                // Each diagonal is searched up to its first occupant, which must be this exact
                // bishop code.
                pos = Search(to, 17);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
                pos = Search(to, -15);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
                pos = Search(to, 15);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
                pos = Search(to, -17);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
            }
            else if (kind == KIND_HI)
            {
                // Each orthogonal line is searched up to its first occupant, which must be this
                // exact rook code.
                pos = Search(to, 1);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
                pos = Search(to, 16);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
                pos = Search(to, -16);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
                pos = Search(to, -1);
                if (ban[PAD + pos] == koma)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests whether dropping which's pawn on to would be checkmate by pawn drop. It applies
        /// only to the cell in front of the enemy king (kingG + 1 for sente, kingS - 1 for gote,
        /// since sente pawns move by -1). It writes the pawn temporarily and clears the cell again
        /// on every return path, because ban is shared with the caller's generation loop.
        /// </summary>
        private bool Utifudume(byte which, int to, int[] pin)
        {
            if (which == BLACK)
            {
                if (kingG + 1 != to)
                {
                    return false;
                }
            }
            else
            {
                if (kingS - 1 != to)
                {
                    return false;
                }
            }
            ban[PAD + to] = (byte)(KIND_FU | which);
            if (which == BLACK)
            {
                // The pawn must be defended by sente, so it cannot be taken by the king. CountMove
                // must return exactly 2, bit 1 alone, meaning the only gote piece able to take it
                // is the adjacent one in direction index 1. The escape loop then looks for a king
                // neighbour that holds no gote piece and is not attacked by sente. CountControlS
                // reads the board, so the trial pawn's own attack is included.
                if ((controlS[PAD + to] != 0) && (CountMove(WHITE, to, pin) == 2))
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if ((!Koma.IsGote(ban[PAD + kingG + KomaMoves.Direction[i]])) && NoSenteKiki(kingG + KomaMoves.Direction[i]))
                        {
                            ban[PAD + to] = (byte)0;
                            return false;
                        }
                    }
                    ban[PAD + to] = (byte)0;
                    return true;
                }
                ban[PAD + to] = (byte)0;
                return false;
            }
            else
            {
                // Mirror test for a gote drop: the value must be exactly 64 (bit 6 alone), and
                // escapes are judged against gote attacks.
                if ((controlG[PAD + to] != 0) && (CountMove(BLACK, to, pin) == 64))
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if ((!Koma.IsSente(ban[PAD + kingS + KomaMoves.Direction[i]])) && NoGoteKiki(kingS + KomaMoves.Direction[i]))
                        {
                            ban[PAD + to] = (byte)0;
                            return false;
                        }
                    }
                    ban[PAD + to] = (byte)0;
                    return true;
                }
                ban[PAD + to] = (byte)0;
                return false;
            }
        }

        /// <summary>
        /// Adds king steps for which from kingS or kingG rather than a from argument. kiki is the
        /// check mask on the king, 0 for ordinary generation. The lowest stepping-check bit, if
        /// any, is tried first as dir; that step lands on the attacker's cell, king -
        /// Direction[dir], and captures it.
        /// </summary>
        private void MoveKing(byte which, ref int teNum, Te[] teTop, uint kiki)
        {
            int dir = -1;
            for (int i = 0; i < 8; i++)
            {
                if ((kiki & (1 << i)) != 0)
                {
                    dir = i;
                    break;
                }
            }

            if (dir >= 0)
            {
                if (which == BLACK)
                {
                    byte koma = ban[PAD + (kingS - KomaMoves.Direction[dir])];
                    if ((koma == EMPTY) || Koma.IsGote(koma))
                    {
                        // A step needs a target that is empty or enemy and not WALL (48 carries
                        // both side bits), and no enemy attack on the target as computed from the
                        // board. Because the king still stands on its square during that
                        // computation, a slider's ray stops at it; the test on bit 23 - i of kiki,
                        // paired with step i, covers that line.
                        if ((koma != WALL) && NoGoteKiki(kingS - KomaMoves.Direction[dir]) && ((kiki & (1 << (23 - dir))) == 0))
                        {
                            AddMove(which, ref teNum, teTop, kingS, (-1) * KomaMoves.Direction[dir], 0);
                        }
                    }
                }
                else
                {
                    byte koma = ban[PAD + (kingG - KomaMoves.Direction[dir])];
                    if ((koma == EMPTY) || Koma.IsSente(koma))
                    {
                        if ((koma != WALL) && NoSenteKiki(kingG - KomaMoves.Direction[dir]) && ((kiki & (1 << (23 - dir))) == 0))
                        {
                            AddMove(which, ref teNum, teTop, kingG, (-1) * KomaMoves.Direction[dir], 0);
                        }
                    }
                }
            }
            // The remaining steps follow, skipping dir, which was already tried.
            for (int i = 0; i < 8; i++)
            {
                if (i != dir)
                {
                    if (which == BLACK)
                    {
                        byte koma = ban[PAD + (kingS - KomaMoves.Direction[i])];
                        if ((koma == EMPTY) || Koma.IsGote(koma))
                        {
                            if ((koma != WALL) && NoGoteKiki(kingS - KomaMoves.Direction[i]) && ((kiki & (1 << (23 - i))) == 0))
                            {
                                AddMove(which, ref teNum, teTop, kingS, (-1) * KomaMoves.Direction[i], 0);
                            }
                        }
                    }
                    else
                    {
                        byte koma = ban[PAD + (kingG - KomaMoves.Direction[i])];
                        if ((koma == EMPTY) || Koma.IsSente(koma))
                        {
                            if ((koma != WALL) && NoSenteKiki(kingG - KomaMoves.Direction[i]) && ((kiki & (1 << (23 - i))) == 0))
                            {
                                AddMove(which, ref teNum, teTop, kingG, (-1) * KomaMoves.Direction[i], 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds moves by which's non-king pieces onto to, to capture a checker or block a check.
        /// For each direction i it looks at to - Direction[i]. If that cell is empty, the first
        /// piece further back is added when it slides along i; otherwise the adjacent piece is
        /// added when it steps or slides along i. Kings are left to MoveKing, which checks the
        /// target's safety, and the pins are passed on so AddMove drops moves off a pin line.
        /// </summary>
        private void MoveTo(byte which, ref int teNum, Te[] teTop, int to, int[] pin)
        {
            for (int i = 0; i < 12; i++)
            {
                byte koma = ban[PAD + (to - KomaMoves.Direction[i])];
                if (koma == EMPTY)
                {
                    int from = Search(to, (-1) * KomaMoves.Direction[i]);
                    if (Koma.IsWhich(ban[PAD + from], which) && KomaMoves.CanJump[i, ban[PAD + from]])
                    {
                        AddMove(which, ref teNum, teTop, from, to - from, pin[PAD + from]);
                    }
                }
                else
                {
                    if ((Koma.KomaKind(koma) != KIND_OU) && Koma.IsWhich(koma, which))
                    {
                        if (KomaMoves.CanMove[i, koma] || KomaMoves.CanJump[i, koma])
                        {
                            AddMove(which, ref teNum, teTop, (byte)(to - KomaMoves.Direction[i]), KomaMoves.Direction[i], pin[PAD + (to - KomaMoves.Direction[i])]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds drops onto the empty cell to, for blocking a sliding check.
        /// </summary>
        private void PutTo(byte which, ref int teNum, Te[] teTop, byte to, int[] pin)
        {
            // columnNum is the low nibble seen from which's side (10 - x for gote). Pawns and
            // lances need it above 1 and knights above 2, so the drop is not onto a row where the
            // piece could never move.
            int columnNum = to & 15;
            if (which == WHITE)
            {
                columnNum = 10 - columnNum;
            }
            if (hand[which | KIND_FU] > 0 && columnNum > 1)
            {
                // to & 0xF0 keeps the high nibble, so the j loop scans to's whole file for an own
                // unpromoted pawn before a pawn drop is allowed.
                int k = to & 0xF0;
                bool nifu = false;
                for (int j = 1; j <= 9; j++)
                {
                    if (ban[PAD + (k + j)] == (which | KIND_FU))
                    {
                        nifu = true;
                        break;
                    }
                }
                if (!nifu)
                {
                    if (!Utifudume(which, to, pin))
                    {
                        teTop[teNum++] = new Te(0, to, (byte)(which | KIND_FU), EMPTY, false);
                    }
                }
            }
            if (hand[which | KIND_KY] > 0 && columnNum > 1)
            {
                teTop[teNum++] = new Te(0, to, (byte)(which | KIND_KY), EMPTY, false);
            }
            if (hand[which | KIND_KE] > 0 && columnNum > 2)
            {
                teTop[teNum++] = new Te(0, to, (byte)(which | KIND_KE), EMPTY, false);
            }
            // Kinds 4..7 (silver, gold, bishop, rook) can be dropped on any empty cell.
            for (int koma = KIND_GI; koma <= KIND_HI; koma++)
            {
                if (hand[which | koma] > 0)
                {
                    teTop[teNum++] = new Te(0, to, (byte)(which | koma), EMPTY, false);
                }
            }
        }

        /// <summary>
        /// Rebuilds sente's attack mask for pos from the board, independent of controlS. Bit i is
        /// set for a sente piece stepping from pos - Direction[i]; otherwise bit 16 + i is set for
        /// the first sente piece behind pos along -Direction[i] that slides along i. It is used
        /// where controlS cannot be read, such as after Utifudume places its trial pawn.
        /// </summary>
        private uint CountControlS(int pos)
        {
            uint ret = 0;
            for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
            {
                byte koma1 = ban[PAD + (pos - KomaMoves.Direction[i])];
                byte koma2 = ban[PAD + Search(pos, (-1) * KomaMoves.Direction[i])];
                if (KomaMoves.CanMove[i, koma1] && Koma.IsSente(koma1))
                {
                    ret |= shift;
                }
                else if (KomaMoves.CanJump[i, koma2] && Koma.IsSente(koma2))
                {
                    ret |= jumpshift;
                }
            }
            return ret;
        }

        /// <summary>
        /// The gote counterpart of CountControlS.
        /// </summary>
        private uint CountControlG(int pos)
        {
            uint ret = 0;
            for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
            {
                byte koma1 = ban[PAD + (pos - KomaMoves.Direction[i])];
                byte koma2 = ban[PAD + Search(pos, (-1) * KomaMoves.Direction[i])];
                if (KomaMoves.CanMove[i, koma1] && Koma.IsGote(koma1))
                {
                    ret |= shift;
                }
                else if (KomaMoves.CanJump[i, koma2] && Koma.IsGote(koma2))
                {
                    ret |= jumpshift;
                }
            }
            return ret;
        }

        private bool NoSenteKiki(int pos)
        {
            return (CountControlS(pos) == 0);
        }

        private bool NoGoteKiki(int pos)
        {
            return (CountControlG(pos) == 0);
        }

        /// <summary>
        /// Works like CountControlS for either side, but a piece counts only when its pin is 0 or
        /// lies along ±Direction[i]. When a pinned adjacent piece fails this, the sliding test
        /// still runs for that direction. The result is a bitmask, not a count, and Utifudume
        /// compares it with single bits.
        /// </summary>
        private uint CountMove(byte which, int pos, int[] pin)
        {
            uint ret = 0;
            for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
            {
                byte koma1 = ban[PAD + (pos - KomaMoves.Direction[i])];
                int pin1 = pin[PAD + (pos - KomaMoves.Direction[i])];
                byte koma2 = ban[PAD + Search(pos, (-1) * KomaMoves.Direction[i])];
                int pin2 = pin[PAD + Search(pos, (-1) * KomaMoves.Direction[i])];

                if (KomaMoves.CanMove[i, koma1] && Koma.IsWhich(koma1, which))
                {
                    if (pin1 == 0 || pin1 == KomaMoves.Direction[i] || pin1 == (-1) * KomaMoves.Direction[i])
                    {
                        ret |= shift;
                        continue;
                    }
                }
                if (KomaMoves.CanJump[i, koma2] && Koma.IsWhich(koma2, which))
                {
                    if (pin2 == 0 || pin2 == KomaMoves.Direction[i] || pin2 == (-1) * KomaMoves.Direction[i])
                    {
                        ret |= jumpshift;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Dispatches on the piece code at from and lists its step offsets (AddMove) and sliding
        /// directions (AddStraight). -1 is forward for sente and +1 for gote, ±16 is sideways, and
        /// knights use ±14 and ±18. Dragon and horse add the four missing single steps to their
        /// slides. Kings go to MoveKing with an empty check mask.
        /// </summary>
        private void AddMoves(byte which, ref int teNum, Te[] teBuf, byte from, int pin)
        {
            switch (ban[PAD + from])
            {
                default:
                    break;
                case FU:
                    AddMove(which, ref teNum, teBuf, from, -1, pin);
                    break;
                case GFU:
                    AddMove(which, ref teNum, teBuf, from, 1, pin);
                    break;
                case KY:
                    AddStraight(which, ref teNum, teBuf, from, -1, pin);
                    break;
                case GKY:
                    AddStraight(which, ref teNum, teBuf, from, 1, pin);
                    break;
                case KE:
                    AddMove(which, ref teNum, teBuf, from, 14, pin);
                    AddMove(which, ref teNum, teBuf, from, -18, pin);
                    break;
                case GKE:
                    AddMove(which, ref teNum, teBuf, from, -14, pin);
                    AddMove(which, ref teNum, teBuf, from, 18, pin);
                    break;
                case GIN:
                    AddMove(which, ref teNum, teBuf, from, -1, pin);
                    AddMove(which, ref teNum, teBuf, from, -17, pin);
                    AddMove(which, ref teNum, teBuf, from, 15, pin);
                    AddMove(which, ref teNum, teBuf, from, 17, pin);
                    AddMove(which, ref teNum, teBuf, from, -15, pin);
                    break;
                case GGIN:
                    AddMove(which, ref teNum, teBuf, from, 1, pin);
                    AddMove(which, ref teNum, teBuf, from, 17, pin);
                    AddMove(which, ref teNum, teBuf, from, -15, pin);
                    AddMove(which, ref teNum, teBuf, from, -17, pin);
                    AddMove(which, ref teNum, teBuf, from, 15, pin);
                    break;
                case KIN:
                case TOKIN:
                case NKY:
                case NKE:
                case NGIN:
                    AddMove(which, ref teNum, teBuf, from, -1, pin);
                    AddMove(which, ref teNum, teBuf, from, -17, pin);
                    AddMove(which, ref teNum, teBuf, from, 15, pin);
                    AddMove(which, ref teNum, teBuf, from, 1, pin);
                    AddMove(which, ref teNum, teBuf, from, -16, pin);
                    AddMove(which, ref teNum, teBuf, from, 16, pin);
                    break;
                case GKIN:
                case GTOKIN:
                case GNKY:
                case GNKE:
                case GNGIN:
                    AddMove(which, ref teNum, teBuf, from, 1, pin);
                    AddMove(which, ref teNum, teBuf, from, 17, pin);
                    AddMove(which, ref teNum, teBuf, from, -15, pin);
                    AddMove(which, ref teNum, teBuf, from, -1, pin);
                    AddMove(which, ref teNum, teBuf, from, -16, pin);
                    AddMove(which, ref teNum, teBuf, from, 16, pin);
                    break;
                case KAKU:
                case GKAKU:
                    AddStraight(which, ref teNum, teBuf, from, 17, pin);
                    AddStraight(which, ref teNum, teBuf, from, -17, pin);
                    AddStraight(which, ref teNum, teBuf, from, 15, pin);
                    AddStraight(which, ref teNum, teBuf, from, -15, pin);
                    break;
                case RYUMA:
                case GRYUMA:
                    AddMove(which, ref teNum, teBuf, from, 1, pin);
                    AddMove(which, ref teNum, teBuf, from, 16, pin);
                    AddMove(which, ref teNum, teBuf, from, -16, pin);
                    AddMove(which, ref teNum, teBuf, from, -1, pin);
                    AddStraight(which, ref teNum, teBuf, from, 17, pin);
                    AddStraight(which, ref teNum, teBuf, from, -17, pin);
                    AddStraight(which, ref teNum, teBuf, from, 15, pin);
                    AddStraight(which, ref teNum, teBuf, from, -15, pin);
                    break;
                case HI:
                case GHI:
                    AddStraight(which, ref teNum, teBuf, from, 1, pin);
                    AddStraight(which, ref teNum, teBuf, from, -1, pin);
                    AddStraight(which, ref teNum, teBuf, from, -16, pin);
                    AddStraight(which, ref teNum, teBuf, from, 16, pin);
                    break;
                case RYUO:
                case GRYUO:
                    AddMove(which, ref teNum, teBuf, from, 17, pin);
                    AddMove(which, ref teNum, teBuf, from, -15, pin);
                    AddMove(which, ref teNum, teBuf, from, -17, pin);
                    AddMove(which, ref teNum, teBuf, from, 15, pin);
                    AddStraight(which, ref teNum, teBuf, from, 1, pin);
                    AddStraight(which, ref teNum, teBuf, from, -1, pin);
                    AddStraight(which, ref teNum, teBuf, from, -16, pin);
                    AddStraight(which, ref teNum, teBuf, from, 16, pin);
                    break;
                case SOU:
                case GYOKU:
                    MoveKing(which, ref teNum, teBuf, 0x0);
                    break;
            }
        }

        /// <summary>
        /// Skips the whole line unless the pin allows dir. Otherwise it adds every empty cell along
        /// dir (to is an offset from from, not a square) and then the first occupied cell unless it
        /// holds an own piece. The pin has already been tested, so 0 is passed on.
        /// </summary>
        private void AddStraight(byte which, ref int teNum, Te[] teBuf, byte from, int dir, int pin)
        {
            if (pin == 0 || pin == dir || pin == (-1) * dir)
            {
                int to = dir;
                while (ban[PAD + (from + to)] == EMPTY)
                {
                    AddMove(which, ref teNum, teBuf, from, to, 0);
                    to += dir;
                }
                if (!Koma.IsWhich(ban[PAD + (from + to)], which))
                {
                    AddMove(which, ref teNum, teBuf, from, to, 0);
                }
            }
        }

        /// <summary>
        /// Adds the step from from to from + diff when the pin allows diff and the target holds no
        /// own piece. Pieces that could not move again get only the promoting move: a sente knight
        /// on low nibble 2 or less, a sente pawn or lance on 1, and the gote mirror at 8 or more
        /// and 9. Otherwise, a move starting or ending in the mover's promotion rows (3 or less for
        /// sente, 7 or more for gote) adds a promoting Te when CanPromote allows, then the plain
        /// Te. A sente silver moving from 4 to 3 yields both.
        /// </summary>
        private void AddMove(byte which, ref int teNum, Te[] teBuf, int from, int diff, int pin)
        {
            int to = from + diff;
            int toPos = to & 15;
            int fromPos = from & 15;

            if (pin == 0 || pin == diff || pin == (-1) * diff)
            {
                if (!Koma.IsWhich(ban[PAD + to], which))
                {
                    if (ban[PAD + from] == KE && toPos <= 2)
                    {
                        teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], true);
                        return;
                    }
                    if (ban[PAD + from] == FU || ban[PAD + from] == KY)
                    {
                        if (toPos <= 1)
                        {
                            teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], true);
                            return;
                        }
                    }
                    if (ban[PAD + from] == GKE && toPos >= 8)
                    {
                        teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], true);
                        return;
                    }
                    if (ban[PAD + from] == GFU || ban[PAD + from] == GKY)
                    {
                        if (toPos >= 9)
                        {
                            teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], true);
                            return;
                        }
                    }
                    if (which == BLACK)
                    {
                        if ((fromPos <= 3) || (toPos <= 3))
                        {
                            if (KomaMoves.CanPromote[ban[PAD + from]])
                            {
                                teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], true);
                            }
                        }
                    }
                    else if (which == WHITE)
                    {
                        if ((fromPos >= 7) || (toPos >= 7))
                        {
                            if (KomaMoves.CanPromote[ban[PAD + from]])
                            {
                                teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], true);
                            }
                        }
                    }
                    teBuf[teNum++] = new Te(from, (byte)to, ban[PAD + from], ban[PAD + to], false);
                }
            }
        }

        /// <summary>
        /// For each king and each of the first 8 directions, finds the first piece outward from the
        /// king (Search along -Direction[i]). If it is the king's own piece and the opponent's mask
        /// there has sliding bit 16 + i, an enemy slider would reach the king through it. pin[pos]
        /// is then set to Direction[i], and that piece may move only along ±Direction[i]. Both
        /// kings share one array, and unwritten entries stay 0.
        /// </summary>
        private void MakePinInf(int[] pin)
        {
            if (kingS != 0)
            {
                for (int i = 0; i < 8; i++)
                {
                    int pos = Search(kingS, (-1) * KomaMoves.Direction[i]);
                    if ((ban[PAD + pos] != WALL) && Koma.IsSente(ban[PAD + pos]))
                    {
                        if ((controlG[PAD + pos] & ((uint)65536 << i)) != 0)
                        {
                            pin[PAD + pos] = KomaMoves.Direction[i];
                        }
                    }
                }
            }
            if (kingG != 0)
            {
                for (int i = 0; i < 8; i++)
                {
                    int pos = Search(kingG, (-1) * KomaMoves.Direction[i]);
                    if ((ban[PAD + pos] != WALL) && Koma.IsGote(ban[PAD + pos]))
                    {
                        if ((controlS[PAD + pos] & ((uint)65536 << i)) != 0)
                        {
                            pin[PAD + pos] = KomaMoves.Direction[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates replies to a check, given kiki, the attack mask on the king. Two or more set
        /// bits (kiki &amp; (kiki - 1) != 0) mean a double check, which only king steps can answer.
        /// </summary>
        private int AntiCheck(byte which, Te[] teBuf, int[] pin, uint kiki)
        {
            int teNum = 0;
            if ((kiki & (kiki - 1)) != 0)
            {
                MoveKing(which, ref teNum, teBuf, kiki);
            }
            else
            {
                int kingPos = which == BLACK ? kingS : kingG;
                int dir = 0;
                // dir becomes the index of the single set bit, e.g. kiki = 65536 << 2 gives 18, a
                // slider along direction index 2.
                for (; dir <= 31; dir++)
                {
                    if (kiki == (((uint)1) << dir))
                    {
                        break;
                    }
                }
                int to;
                // Below 16 the checker stands next to the king at king - Direction[dir]; otherwise
                // it slides along direction dir - 16 and is found with Search from the king.
                if (dir < 16)
                {
                    to = (byte)(kingPos - KomaMoves.Direction[dir]);
                }
                else
                {
                    to = Search(kingPos, (-1) * KomaMoves.Direction[dir - 16]);
                }
                // Captures of the checker come first, then king steps.
                MoveTo(which, ref teNum, teBuf, to, pin);
                MoveKing(which, ref teNum, teBuf, kiki);
                // Against a slider, pieces can also move onto, or be dropped on, each empty cell
                // between king and checker; the walk stops at the checker.
                if (dir >= 16)
                {
                    for (int i = kingPos - KomaMoves.Direction[dir - 16]; ban[PAD + i] == EMPTY; i -= KomaMoves.Direction[dir - 16])
                    {
                        MoveTo(which, ref teNum, teBuf, (byte)i, pin);
                    }
                    for (int i = kingPos - KomaMoves.Direction[dir - 16]; ban[PAD + i] == EMPTY; i -= KomaMoves.Direction[dir - 16])
                    {
                        PutTo(which, ref teNum, teBuf, (byte)i, pin);
                    }
                }
            }
            return teNum;
        }

        /// <summary>
        /// Fills teBuf from index 0 for the side to move and returns how many entries were written.
        /// The caller sizes teBuf. The masks and king squares must be current, which holds after a
        /// constructor, Init or Move.
        /// </summary>
        public int MakeLegalMoves(Te[] teBuf)
        {
            return MakeLegalMoves(Turn, teBuf, null);
        }

        /// <summary>
        /// Builds pin data when none is given. A king in check is answered only through AntiCheck;
        /// otherwise all board moves are added, followed by drops.
        /// </summary>
        private int MakeLegalMoves(byte which, Te[] teBuf, int[] pin)
        {
            int[] pinLocal = new int[(10 + 2) * 16];
            int teNum = 0;

            if (pin == null)
            {
                MakePinInf(pinLocal);
                pin = pinLocal;
            }
            if (which == BLACK && IsSenteKingInCheck())
            {
                return AntiCheck(which, teBuf, pin, controlG[PAD + kingS]);
            }
            if (which == WHITE && IsGoteKingInCheck())
            {
                return AntiCheck(which, teBuf, pin, controlS[PAD + kingG]);
            }

            // Here dan is the high nibble (16..144) and suji the low nibble.
            for (byte dan = 1 * 16; dan <= 9 * 16; dan += 16)
            {
                for (byte suji = 1; suji <= 9; suji++)
                {
                    if (Koma.IsWhich(ban[PAD + dan + suji], which))
                    {
                        AddMoves(which, ref teNum, teBuf, (byte)(dan + suji), pin[PAD + dan + suji]);
                    }
                }
            }
            // Pawns go into files with no own unpromoted pawn, on low nibbles 2..9 for sente or
            // 1..8 for gote, skipping any drop that Utifudume reports as checkmate.
            if (hand[which | KIND_FU] > 0)
            {
                for (byte dan = 1 * 16; dan <= 9 * 16; dan += 16)
                {
                    bool nifu = false;
                    for (byte j = 1; j <= 9; j++)
                    {
                        if (ban[PAD + (dan + j)] == (which | KIND_FU))
                        {
                            nifu = true;
                            break;
                        }
                    }
                    if (!nifu)
                    {
                        byte from, to;
                        if (which == BLACK)
                        {
                            from = 2;
                            to = 9;
                        }
                        else
                        {
                            from = 1;
                            to = 9 - 1;
                        }
                        for (byte suji = from; suji <= to; suji++)
                        {
                            if (ban[PAD + (suji + dan)] == EMPTY)
                            {
                                if (!Utifudume(which, suji + dan, pin))
                                {
                                    teBuf[teNum++] = new Te(0, (byte)(dan + suji), (byte)(which | KIND_FU), EMPTY, false);
                                }
                            }
                        }
                    }
                }
            }
            // Lances use the same rows as pawns, but with no file restriction.
            if (hand[which | KIND_KY] > 0)
            {
                for (byte dan = 1 * 16; dan <= 9 * 16; dan += 16)
                {
                    byte from, to;
                    if (which == BLACK)
                    {
                        from = 2;
                        to = 9;
                    }
                    else
                    {
                        from = 1;
                        to = 9 - 1;
                    }
                    for (byte suji = from; suji <= to; suji++)
                    {
                        if (ban[PAD + (suji + dan)] == EMPTY)
                        {
                            teBuf[teNum++] = new Te(0, (byte)(dan + suji), (byte)(which | KIND_KY), EMPTY, false);
                        }
                    }
                }
            }
            // Knights need two rows ahead, so sente uses low nibbles 3..9 and gote 1..7.
            if (hand[which | KIND_KE] > 0)
            {
                for (byte dan = 1 * 16; dan <= 9 * 16; dan += 16)
                {
                    byte from, to;
                    if (which == BLACK)
                    {
                        from = 3;
                        to = 9;
                    }
                    else
                    {
                        from = 1;
                        to = 9 - 2;
                    }
                    for (byte suji = from; suji <= to; suji++)
                    {
                        if (ban[PAD + (suji + dan)] == EMPTY)
                        {
                            teBuf[teNum++] = new Te(0, (byte)(dan + suji), (byte)(which | KIND_KE), EMPTY, false);
                        }
                    }
                }
            }

            // Kinds 4..7 may be dropped on every empty square.
            for (int koma = KIND_GI; koma <= KIND_HI; koma++)
            {
                if (hand[which | koma] > 0)
                {
                    for (byte dan = 1 * 16; dan <= 9 * 16; dan += 16)
                    {
                        for (byte suji = 1; suji <= 9; suji++)
                        {
                            if (ban[PAD + (suji + dan)] == EMPTY)
                            {
                                teBuf[teNum++] = new Te(0, (byte)(dan + suji), (byte)(which | koma), EMPTY, false);
                            }
                        }
                    }
                }
            }
            return teNum;
        }

        /// <summary>
        /// Plays te incrementally. Comment is cleared and the turn flips first, while which stays
        /// the mover's side. The steps run in a fixed order: the piece's attacks leave From, From
        /// is emptied and sliders through it are extended, or a dropped piece leaves the hand. Then
        /// a captured piece goes to hand and its attacks are removed, or sliders through the newly
        /// filled To are cut. Finally the piece is placed, promoted if requested, and its attacks
        /// are added. te is not validated against the position.
        /// </summary>
        public void Move(Te te)
        {
            Comment = "";
            ToggleTurn();
            byte which = te.Which;

            if (!te.IsMochigoma)
            {
                // Bit i is cleared on all 12 neighbours without asking whether the piece steps
                // there. Only the piece on From can be the source of bit i at From + Direction[i],
                // so nothing else is removed.
                for (int i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
                {
                    if (which == BLACK)
                    {
                        controlS[PAD + te.From + KomaMoves.Direction[i]] &= ~((uint)shift);
                    }
                    else
                    {
                        controlG[PAD + te.From + KomaMoves.Direction[i]] &= ~((uint)shift);
                    }
                    // The piece's sliding bits are cleared along each ray up to the first occupied
                    // cell, the same cells it marked when placed.
                    if (KomaMoves.CanJump[i, te.Piece])
                    {
                        int pos = te.From;
                        do
                        {
                            pos += KomaMoves.Direction[i];
                            if (which == BLACK)
                            {
                                controlS[PAD + pos] &= ~((uint)jumpshift);
                            }
                            else
                            {
                                controlG[PAD + pos] &= ~((uint)jumpshift);
                            }
                        }
                        while (ban[PAD + pos] == EMPTY);
                    }
                }
                ban[PAD + te.From] = 0;
                // The hash counts empty squares too, so the piece's seed is XORed out and the
                // EMPTY seed XORed in.
                kyokumenHashValue ^= HashUtil.HashSeed[te.Piece, te.From]; // clear From
                kyokumenHashValue ^= HashUtil.HashSeed[EMPTY, te.From];

                // From is now empty, so any slider whose ray stopped at From, shown by sliding bit
                // i set on From, continues past it to the next occupied cell, for both sides. This
                // comes before To is handled, so if the extended ray crosses an empty To, the
                // blocking step below cuts it back.
                for (uint i = 0, jumpshift = 65536; i < 8; i++, jumpshift <<= 1)
                {
                    int dir = KomaMoves.Direction[i];
                    if ((controlS[PAD + te.From] & jumpshift) != 0)
                    {
                        int pos = te.From;
                        do
                        {
                            pos += dir;
                            controlS[PAD + pos] |= jumpshift;
                        }
                        while (ban[PAD + pos] == EMPTY);
                    }
                    if ((controlG[PAD + te.From] & jumpshift) != 0)
                    {
                        int pos = te.From;

                        do
                        {
                            pos += dir;
                            controlG[PAD + pos] |= jumpshift;
                        }
                        while (ban[PAD + pos] == EMPTY);
                    }
                }
            }
            else
            {
                // The hand hash holds one entry per piece numbered 1..count, so the entry for the
                // current count is XORed out before the decrement; holding 3 removes
                // HandHashSeed[code, 3].
                handHashValue ^= HashUtil.HandHashSeed[te.Piece, hand[te.Piece]];
                hand[te.Piece]--;
            }
            if (ban[PAD + te.To] != EMPTY)
            {
                /* 駒が取られた */
                byte gotten = (byte)(which | Koma.KomaKindNormal(ban[PAD + te.To]));
                // The captured piece joins the mover's hand as KomaKindNormal of its code OR-ed
                // with the mover's side. The hash gains the entry for the new count, so a third
                // pawn XORs in HandHashSeed[code, 3].
                hand[gotten]++;
                handHashValue ^= HashUtil.HandHashSeed[gotten, hand[gotten]];
                // Removes the captured piece's attacks from its owner's mask: rays for sliding
                // directions, bit i on each neighbour otherwise. Slider lines through To need no
                // change because To stays occupied.
                for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
                {
                    int dir = KomaMoves.Direction[i];
                    if (KomaMoves.CanJump[i, ban[PAD + te.To]])
                    {
                        int pos = te.To;
                        do
                        {
                            pos += dir;
                            if (which == BLACK)
                            {
                                controlG[PAD + pos] &= ~((uint)jumpshift);
                            }
                            else
                            {
                                controlS[PAD + pos] &= ~((uint)jumpshift);
                            }
                        }
                        while (ban[PAD + pos] == EMPTY);
                    }
                    else
                    {
                        int pos = te.To + dir;
                        if (which == BLACK)
                        {
                            controlG[PAD + pos] &= ~((uint)shift);
                        }
                        else
                        {
                            controlS[PAD + pos] &= ~((uint)shift);
                        }
                    }
                }
            }
            else
            {
                /* 空に動いたので駒が取られてない */
                for (uint i = 0, jumpshift = 65536; i < 8; i++, jumpshift <<= 1)
                {
                    // To was empty and is now being filled, so slider rays that passed through it,
                    // shown by their bit on To itself, are cut beyond To for both sides. To keeps
                    // its own bits because it is still attacked.
                    int dir = KomaMoves.Direction[i];
                    if ((controlS[PAD + te.To] & jumpshift) != 0)
                    {
                        int pos = te.To;
                        do
                        {
                            pos += dir;
                            controlS[PAD + pos] &= ~((uint)jumpshift);
                        }
                        while (ban[PAD + pos] == EMPTY);
                    }
                    if ((controlG[PAD + te.To] & jumpshift) != 0)
                    {
                        int pos = te.To;

                        do
                        {
                            pos += dir;
                            controlG[PAD + pos] &= ~((uint)jumpshift);
                        }
                        while (ban[PAD + pos] == EMPTY);
                    }
                }
            }
            // XORs out whatever stood on To, the captured piece or EMPTY, before the placed piece
            // is XORed in.
            kyokumenHashValue ^= HashUtil.HashSeed[ban[PAD + te.To], te.To]; // clear To
            if (te.Promote)
            {
                // Promotion sets the PROMOTE bit on the moving code, e.g. FU 17 becomes 25.
                ban[PAD + te.To] = (byte)(te.Piece | PROMOTE);
            }
            else
            {
                ban[PAD + te.To] = te.Piece;
            }
            kyokumenHashValue ^= HashUtil.HashSeed[ban[PAD + te.To], te.To]; // set piece to To

            // The placed piece's attacks are added the same way InitControl adds them, into the
            // mover's mask.
            for (uint i = 0, shift = 1, jumpshift = 65536; i < 12; i++, shift <<= 1, jumpshift <<= 1)
            {
                if (KomaMoves.CanJump[i, ban[PAD + te.To]])
                {
                    int pos = te.To;
                    do
                    {
                        pos += KomaMoves.Direction[i];
                        if (which == BLACK)
                        {
                            controlS[PAD + pos] |= jumpshift;
                        }
                        else
                        {
                            controlG[PAD + pos] |= jumpshift;
                        }
                    }
                    while (ban[PAD + pos] == EMPTY);
                }
                else if (KomaMoves.CanMove[i, ban[PAD + te.To]])
                {
                    if (which == BLACK)
                    {
                        controlS[PAD + te.To + KomaMoves.Direction[i]] |= shift;
                    }
                    else
                    {
                        controlG[PAD + te.To + KomaMoves.Direction[i]] |= shift;
                    }
                }
            }
            // te.Piece is the code before promotion, and kings never promote, so this moves kingS
            // or kingG to the king's new square.
            if (te.Piece == SOU)
            {
                kingS = te.To;
            }
            if (te.Piece == GYOKU)
            {
                kingG = te.To;
            }
            // The combined hash is set last, after both partial hashes have their final values.
            HashValue = kyokumenHashValue ^ handHashValue;
        }
    }
}
