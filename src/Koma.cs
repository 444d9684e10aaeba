/*
 * Packs a shogi piece into one byte: the low three bits give the base kind, bit 3 marks promotion
 * and on its own is the king, and bits 4 and 5 give the side. Both side bits together mark a
 * square off the board. Helpers test, set or flip these bits so callers never need lookup tables.
 */
namespace Shogidokoro
{
	/// <summary>演算速度重視のため、各関数を定数で設定しているところがあります。</summary>
	internal static class Koma
	{
		/// <summary>
		/// Empty is zero, so it has no side bits, and IsSente and IsGote both return false for it.
		/// </summary>
		public const byte EMPTY =  0; // 空き 0b0000_0000
		public const byte EMP   =  0;

		// 成り駒
		public const byte PROMOTED = 0b0000_1000;

		// 駒の種類
		public const byte FU = 0b0000_0001;
		public const byte KY = 0b0000_0010;
		public const byte KE = 0b0000_0011;
		public const byte GI = 0b0000_0100;
		public const byte KI = 0b0000_0101;
		public const byte KA = 0b0000_0110;
		public const byte HI = 0b0000_0111;
		/// <summary>
		/// The king is the promotion bit alone with its kind bits at zero, so IsPromoted has to
		/// exclude SOU and GOU.
		/// </summary>
		public const byte OU = 0b0000_1000;
		/// <summary>
		/// A promoted kind is its base kind plus bit 3. For example, TO is 1|8 = 9 and RY is 7|8 =
		/// 15, and KomaKindNormal clears bit 3 to get the base kind back.
		/// </summary>
		public const byte TO = FU | PROMOTED;
		public const byte NY = KY | PROMOTED;
		public const byte NK = KE | PROMOTED;
		public const byte NG = GI | PROMOTED;
		public const byte UM = KA | PROMOTED;
		public const byte RY = HI | PROMOTED;

		// 先手・後手
		public const byte SENTE = 0b0001_0000; // 先手：16
		public const byte GOTE = 0b0010_0000; // 後手：32

		// 盤外識別
		public const byte WALL = SENTE | GOTE;

		public const byte SFU = SENTE | FU;
		public const byte SKY = SENTE | KY;
		public const byte SKE = SENTE | KE;
		public const byte SGI = SENTE | GI;
		public const byte SKI = SENTE | KI;
		public const byte SKA = SENTE | KA;
		public const byte SHI = SENTE | HI;
		public const byte STO = SENTE | TO;
		public const byte SNY = SENTE | NY;
		public const byte SNK = SENTE | NK;
		public const byte SNG = SENTE | NG;
		public const byte SUM = SENTE | UM;
		public const byte SRY = SENTE | RY;
		public const byte SOU = SENTE | OU;

		public const byte GFU = GOTE | FU;
		public const byte GKY = GOTE | KY;
		public const byte GKE = GOTE | KE;
		public const byte GGI = GOTE | GI;
		public const byte GKI = GOTE | KI;
		public const byte GKA = GOTE | KA;
		public const byte GHI = GOTE | HI;
		public const byte GTO = GOTE | TO;
		public const byte GNY = GOTE | NY;
		public const byte GNK = GOTE | NK;
		public const byte GNG = GOTE | NG;
		public const byte GUM = GOTE | UM;
		public const byte GRY = GOTE | RY;
		public const byte GOU = GOTE | OU;

		/// <summary>駒のwhichが先手であるか判定する</summary>
		public static bool IsSente(byte koma) => (koma & SENTE) != 0;

		/// <summary>駒のwhichが後手であるか判定する</summary>
		public static bool IsGote(byte koma) => (koma & GOTE) != 0;

		/// <summary>駒が成り駒であるか判定する</summary>
		public static bool IsPromoted(byte koma) => (koma & PROMOTED) != 0 && koma != SOU && koma != GOU;
		
		/// <summary>駒を成らせる</summary>
		public static byte Promote(byte koma) => (byte)(koma | PROMOTED);

		/// <summary>駒を成らせる（成り駒なら成り解除）</summary>
		public static byte TogglePromote(byte koma) => IsPromoted(koma) ? (byte)(koma & ~PROMOTED) : Promote(koma);

		/// <summary>駒のwhichを取得する</summary>
		public static byte Which(byte koma) => (byte)(koma & WALL);

		/// <summary>駒が指定したwhichであるか判定する</summary>
		public static bool IsWhich(byte koma, byte which) => (koma & which) != 0;

		/// <summary>駒の種類を取得する</summary>
		public static byte KomaKind(byte koma) => (byte)(koma & ~SENTE & ~GOTE);
		
		/// <summary>成りを除いた駒の種類を取得する</summary>
		public static byte KomaKindNormal(byte koma) => (byte)(koma & ~PROMOTED & ~WALL);
		
		/// <summary>先手なら後手の駒、後手なら先手の駒に反転する</summary>
		public static byte OppositeKoma(byte koma) => (byte)(koma & ~WALL | (WALL - (koma & WALL)));

		/// <summary>先手なら後手の駒、後手なら先手の駒に反転する（非成りの駒のみ）</summary>
		public static byte OppositeKomaNormal(byte koma) => (byte)(koma & ~PROMOTED & ~WALL | (WALL - (koma & WALL)));

		/// <summary>駒の敵味方、成り不成りを反転させる</summary>
		public static byte OppositePromoteKoma(byte koma, bool toggleOpposite, bool togglePromote)
		{
			if (toggleOpposite && koma != SOU && koma != GOU)
			{
				// Keeps the low bits and replaces the side with 48 minus the current side. For
				// example, SFU 17 becomes 1 | (48-16) = 33, which is GFU.
				koma = OppositeKoma(koma);
			}

			// Gold and king have no promoted form. Without this check, SKI 21 would gain bit 3 and
			// become 29, which matches no defined piece.
			if (togglePromote && koma != SOU && koma != GOU && koma != SKI && koma != GKI)
			{
				koma = TogglePromote(koma);
			}

			return koma;
		}

		/// <summary>
		/// Expects SENTE or GOTE: 16 yields 32 and 32 yields 16.
		/// </summary>
		public static byte ToggleTurn(byte turn) => (byte)(WALL - turn);
	}
}
