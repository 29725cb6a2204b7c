// Stand-in for the DynamicAero2 theme library, which is not served here (a whole WPF theme is not
// rebuilt). Theme.Color puts one palette's brushes under the SystemColors keys that CyleVia's bar uses;
// Blue takes them out again, so that the system's own colours show.
using System.Windows;
using System.Windows.Media;

namespace DynamicAero2
{
    public enum ThemeColor
    {
        Blue,
        Black,
        White
    }

    public class Theme : ResourceDictionary
    {
        // the bar's rectangles, its window background and its label text
        private static readonly ResourceKey[] BarKeys =
        {
            SystemColors.ControlBrushKey,
            SystemColors.ControlLightBrushKey,
            SystemColors.ControlDarkBrushKey,
            SystemColors.ActiveBorderBrushKey,
            SystemColors.WindowBrushKey,
            SystemColors.ControlTextBrushKey
        };

        private static readonly string[] BlackPalette = { "#2B2B2B", "#404040", "#1A1A1A", "#5A5A5A", "#202020", "#FFFFFF" };
        private static readonly string[] WhitePalette = { "#F3F3F3", "#FFFFFF", "#D0D0D0", "#B4B4B4", "#FFFFFF", "#000000" };

        private ThemeColor color = ThemeColor.Blue;

        public ThemeColor Color
        {
            get => color;
            set
            {
                color = value;
                string[] palette = value == ThemeColor.Black ? BlackPalette : value == ThemeColor.White ? WhitePalette : null;
                BrushConverter converter = new BrushConverter();
                for (int i = 0; i < BarKeys.Length; i++)
                {
                    if (palette == null)
                        Remove(BarKeys[i]);
                    else
                        this[BarKeys[i]] = converter.ConvertFromString(palette[i]);
                }
            }
        }
    }
}
