// Stand-in for MaterialDesignThemes.Wpf (not served here): a light or dark base theme set as brushes.
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme { Light, Dark }

    public enum PrimaryColor { DeepPurple }

    public enum SecondaryColor { Lime }

    public interface ITheme
    {
        BaseTheme Base { get; }
        void SetBaseTheme(BaseTheme baseTheme);
    }

    public class Theme : ITheme
    {
        public static BaseTheme Light => BaseTheme.Light;
        public static BaseTheme Dark => BaseTheme.Dark;
        public BaseTheme Base { get; private set; }
        public void SetBaseTheme(BaseTheme baseTheme) => Base = baseTheme;
    }

    /// <summary>
    /// Holds the theme's brushes: MaterialDesignPaper, MaterialDesignBody, PrimaryHueMidBrush, SecondaryHueMidBrush.
    /// </summary>
    public class BundledTheme : ResourceDictionary
    {
        private BaseTheme baseTheme;

        public BaseTheme BaseTheme
        {
            get => baseTheme;
            set
            {
                baseTheme = value;
                // Only two brushes are set, unlike the library, which swaps its whole light or
                // dark resource set.
                this["MaterialDesignPaper"] = new SolidColorBrush(value == BaseTheme.Dark ? Color.FromRgb(0x30, 0x30, 0x30) : Colors.White);
                this["MaterialDesignBody"] = new SolidColorBrush(value == BaseTheme.Dark ? Colors.White : Color.FromRgb(0x21, 0x21, 0x21));
            }
        }

        /// <summary>
        /// The given color is ignored and one fixed brush is stored, unlike the library's full hue
        /// palette.
        /// </summary>
        public PrimaryColor PrimaryColor { set => this["PrimaryHueMidBrush"] = new SolidColorBrush(Color.FromRgb(0x67, 0x3A, 0xB7)); }

        public SecondaryColor SecondaryColor { set => this["SecondaryHueMidBrush"] = new SolidColorBrush(Color.FromRgb(0xCD, 0xDC, 0x39)); }
    }

    public class PaletteHelper
    {
        private static BundledTheme Bundled => Application.Current.Resources.MergedDictionaries.OfType<BundledTheme>().First();

        public ITheme GetTheme()
        {
            var theme = new Theme();
            theme.SetBaseTheme(Bundled.BaseTheme);
            return theme;
        }

        public void SetTheme(ITheme theme) => Bundled.BaseTheme = theme.Base;
    }
}
