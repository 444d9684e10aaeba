/*
 * Holds the auto-save switch, folder and kifu format; defaults are off, an empty path, and KIF
 * under the Japanese resource language or PSN otherwise.
 */
using Shogidokoro.Properties;

namespace Shogidokoro
{
    public class AutoSavePref
    {
        public bool IsAutoSave { get; set; }
        public string Path { get; set; }
        public KifuType KifuType { get; set; }

        public AutoSavePref()
        {
            IsAutoSave = false;
            Path = "";
            KifuType = Resources.Language.Equals("Japanese") ? KifuType.KIF : KifuType.PSN;
        }
    }
}
