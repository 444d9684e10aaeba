/*
 * Builds win and end-of-game messages that name the winning side. When the resource language is
 * Japanese and the game is a handicap one, it uses 下手 and 上手 instead of the Sente and Gote
 * resources.
 */
using Shogidokoro.Properties;

namespace Shogidokoro {
    static class KomaochiUtil {
        public static bool IsKomaochi(Kyokumen kyokumen) {
            Teaiwari t = kyokumen.GetTeaiwari();
            // Any recognised setup other than Hirate counts as a handicap; Unknown does not.
            return (t != Teaiwari.Hirate && t != Teaiwari.Unknown);
        }

        public static string GetWinString(Kyokumen kyokumen, EndStatus status) {
            // Only EndStatus.WinSente names the first player; every other status names the second.
            string name = status == EndStatus.WinSente ? Resources.Sente : Resources.Gote;
            if (Resources.Language.Equals("Japanese") && KomaochiUtil.IsKomaochi(kyokumen)) {
                name = status == EndStatus.WinSente ? "下手" : "上手";
            }
            return string.Format(Resources.SenteGoteWins, name);
        }

        public static string GetEndCommentCheckRepeat(Kyokumen kyokumen, EndStatus status) {
            string name = status == EndStatus.WinSente ? Resources.Sente : Resources.Gote;
            if (Resources.Language.Equals("Japanese") && KomaochiUtil.IsKomaochi(kyokumen)) {
                name = status == EndStatus.WinSente ? "下手" : "上手";
            }
            return string.Format(Resources.EndCommentCheckRepeat, name);
        }

        public static string GetGameResultWinString(bool isKomaochi, EndStatus status, string name) {
            string s = (status == EndStatus.WinSente) ? Resources.Sente : Resources.Gote;
            // Here the caller supplies the handicap flag instead of a position.
            if (Resources.Language.Equals("Japanese") & isKomaochi) {
                s = (status == EndStatus.WinSente) ? "下手" : "上手";
            }

            return string.Format(Resources.EndStatusWinSenteGote, s, name);
        }
    }
}
