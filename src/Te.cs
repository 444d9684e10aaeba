/*
 * Represents one shogi move: a source and target square, the moving piece, any captured piece and
 * whether it promotes. It can instead hold a special move such as resignation, whose only other
 * data is the side that made it. Each square packs suji and dan into one integer, and a source of
 * 0 marks a drop. Derived properties decode those squares and, through Koma, the side and kind of
 * the piece, and the direction tests combine both to describe a move relative to the mover's side.
 */
using System.Windows.Forms;

namespace Shogidokoro
{
    /// <summary>
    /// 指し手クラス
    /// </summary>
    public class Te
    {
        /// <summary>
        /// 移動元の升(持ち駒の場合は0)
        /// </summary>
        public int From
        {
            get;
            set;
        }

        /// <summary>
        /// 移動先の升
        /// </summary>
        public int To
        {
            get;
            set;
        }

        /// <summary>
        /// 指し手の駒
        /// </summary>
        public byte Piece
        {
            get;
            set;
        }

        /// <summary>
        /// どの駒を取るか
        /// </summary>
        public byte Captured
        {
            get;
            set;
        }

        /// <summary>
        /// 成るかどうか
        /// </summary>
        public bool Promote
        {
            get;
            set;
        }

        /// <summary>
        /// 投了などの、特殊な「指し手」の種類
        /// </summary>
        public NullMoveType NullMoveType
        {
            get;
            set;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Te()
        {
            From = 0;
            To = 0;
            Piece = 0;
            Captured = 0;
            Promote = false;
            NullMoveType = NullMoveType.NotNullMove;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="from">移動元</param>
        /// <param name="to">移動先</param>
        /// <param name="piece">駒</param>
        /// <param name="captured">取る駒</param>
        /// <param name="promote">成るかどうか</param>
        public Te(int from, int to, byte piece, byte captured, bool promote)
        {
            From = from;
            To = to;
            Piece = piece;
            Captured = captured;
            Promote = promote;
            NullMoveType = NullMoveType.NotNullMove;
        }

        /// <summary>
        /// 指し手が特殊なもの（投了など）のためのコンストラクタ
        /// </summary>
        /// <param name="type">特殊な指し手の種類</param>
        /// <param name="which">どちらの手番か（投了時用）</param>
        public Te(NullMoveType type, byte which)
        {
            // For a special move, Piece holds the side that made it rather than a piece; From, To,
            // Captured and Promote keep their default zero or false.
            Piece = which; //この場合の意味：「「手番が持ち時間が足りなくなった(若しくは投了した)」という指し手」を「どちらから出されたか」
            NullMoveType = type;
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="orgTe">コピーする元の指し手</param>
        public Te(Te orgTe)
        {
            // A special move copies only Piece and its type, so the copy's squares stay zero.
            if (!orgTe.IsNullMove)
            {
                From = orgTe.From;
                To = orgTe.To;
                Piece = orgTe.Piece;
                Captured = orgTe.Captured;
                Promote = orgTe.Promote;
                NullMoveType = NullMoveType.NotNullMove;
            }
            else
            {
                Piece = orgTe.Piece;
                NullMoveType = orgTe.NullMoveType;
            }
        }

        /// <summary>
        /// Two ordinary moves match when From, To, Piece and Promote agree; Captured is not
        /// compared. Two special moves match on their type alone, and an ordinary move never
        /// matches a special one.
        /// </summary>
        public bool Equals(Te comp)
        {
            if(!comp.IsNullMove && !IsNullMove)
            {
                if(comp.From == this.From && comp.To == this.To && comp.Piece == this.Piece && comp.Promote == this.Promote)
                    return true;
            }
            else if(comp.IsNullMove && IsNullMove)
            {
                return comp.NullMoveType == NullMoveType;
            }

            return false;
        }

        /// <summary>
        /// 通常の駒の移動でない、特殊な指し手かどうか
        /// </summary>
        public bool IsNullMove
        {
            get { return NullMoveType != NullMoveType.NotNullMove; }
        }

        /// <summary>
        /// 持ち駒の移動か
        /// </summary>
        public bool IsMochigoma
        {
            get
            {
                // A source of 0 marks a drop from the hand, so the direction tests below return
                // false for it.
                return From == 0;
            }
        }

        /// <summary>
        /// 先手の手か
        /// </summary>
        public bool IsSente
        {
            get { return Koma.IsSente(Piece); }
        }

        /// <summary>
        /// 後手の手か
        /// </summary>
        public bool IsGote
        {
            get { return Koma.IsGote(Piece); }
        }

        /// <summary>
        /// どちらの手か
        /// </summary>
        public byte Which
        {
            get { return Koma.Which(Piece); }
        }

        /// <summary>
        /// 駒種
        /// </summary>
        public byte KomaKind
        {
            get { return Koma.KomaKind(Piece); }
        }

        /// <summary>
        /// 移動元の筋
        /// </summary>
        public int FromSuji
        {
            get
            {
                // Square values pack suji * 16 + dan; e.g. 0x53 (83) gives suji 5 and dan 3.
                return From / 16;
            }
        }

        /// <summary>
        /// 移動元の段
        /// </summary>
        public int FromDan
        {
            get
            {
                return From % 16;
            }
        }

        /// <summary>
        /// 移動先の筋
        /// </summary>
        public int ToSuji
        {
            get
            {
                return To / 16;
            }
        }

        /// <summary>
        /// 移動先の段
        /// </summary>
        public int ToDan
        {
            get
            {
                return To % 16;
            }
        }

        /// <summary>
        /// どちらの駒を動かすかを決定する、上下方向の動き
        /// </summary>
        public bool IsVertical
        {
            get { return FromSuji == ToSuji; }
        }

        /// <summary>
        /// どちらの駒を動かすかを決定する、左右方向の動き
        /// </summary>
        public bool IsHorizontal
        {
            // A drop's source decodes to suji 0 and dan 0, so these two tests compare the target
            // against that origin.
            get { return FromDan == ToDan; }
        }

        /// <summary>
        /// 右へ動いたか
        /// </summary>
        public bool IsFromRight
        {
            get
            {
                if(IsMochigoma) return false;

                // Direction is judged from the mover's side. For sente, a move from suji 3 to suji
                // 5 counts; for gote, the comparison is reversed.
                if( (IsSente && FromSuji < ToSuji) || (IsGote && FromSuji > ToSuji) )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// 左へ動いたか
        /// </summary>
        public bool IsFromLeft
        {
            get
            {
                if(IsMochigoma) return false;

                if( (IsSente && FromSuji > ToSuji) || (IsGote && FromSuji < ToSuji) )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// あがったか
        /// </summary>
        public bool IsUp
        {
            get
            {
                if(IsMochigoma) return false;

                // Sente moves up as dan decreases, e.g. from dan 7 to dan 6; gote moves up as dan
                // increases.
                if( (IsSente && FromDan > ToDan) || (IsGote && FromDan < ToDan) )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// 下がったか
        /// </summary>
        public bool IsDown
        {
            get
            {
                if(IsMochigoma) return false;

                if( (IsSente && FromDan < ToDan) || (IsGote && FromDan > ToDan) )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// 比較した指し手より右にあるかどうか
        /// </summary>
        /// <param name="comp">比較対象の指し手</param>
        /// <returns>比較対象の指し手より右にあるかどうか</returns>
        public bool IsFromRighter(Te comp)
        {
            // Compares only the source sujis, using the same side-dependent rule as IsFromRight.
            // Unlike those properties, it does not exclude drops, whose suji is 0.
            if( (IsSente && FromSuji < comp.FromSuji) || (IsGote && FromSuji > comp.FromSuji) )
                return true;

            return false;
        }

        /// <summary>
        /// 駒を成ることが出来るならtrueを返す
        /// </summary>
        /// <returns>成れるかどうか</returns>
        public bool CanPromote()
        {
            if (IsMochigoma) return false;

            byte koma = KomaKind;

            // Only kinds 1, 2, 3, 4, 6 and 7 can promote, and only when the source or target dan
            // is 3 or less for sente, or 7 or more for gote. E.g. a sente move from dan 5 to dan 3
            // qualifies, as does one from dan 2 to dan 5.
            if ( (koma == 1 || koma == 2 || koma == 3 || koma == 4 || koma == 6 || koma == 7)
                && ((IsSente && (ToDan <= 3 || FromDan <= 3)) || (IsGote && (ToDan >= 7 || FromDan >= 7))))
                return true;

            return false;
        }
        
        /// <summary>
        /// CSA形式の手番記号を返す
        /// </summary>
        /// <returns>CSA形式の手番記号</returns>
        public string CSATebanSign()
        {
            // Returns + when Koma reports a sente piece and - in every other case.
            string turn = IsSente ? "+" : "-";
            return turn;
        }

        /// <summary>
        /// 持ち駒に足す駒を取得する
        /// </summary>
        /// <returns>持ち駒に足す駒</returns>
        public byte CaptureToAddedKoma()
        {
            // Returns 0 when nothing was captured; otherwise it converts the captured piece with
            // Koma.OppositeKomaNormal for adding to the hand.
            byte addedKoma = 0;

            //取る駒があるならば
            if (Captured != 0)
                addedKoma = Koma.OppositeKomaNormal(Captured); //成りをはずす

            return addedKoma;
        }
    }
}
