/*
 * Holds the fixed list of row background colour choices and resolves brush names to
 * SolidColorBrush objects from a resource dictionary. The dictionary is built lazily from the
 * ModPlusStyle controls styles unless PanelControl assigns its own themed resources first.
 * GetBrush falls back to "LightBlackBrush" for the standard, empty or unknown names.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI.Windows.Helpers;
using mprFilterSelection.Models;

namespace mprFilterSelection
{
    internal static class Interop
    {
        /// <summary>
        /// Sentinel name meaning the default brush; GetBrush maps it to LightBlackBrush instead of
        /// looking it up.
        /// </summary>
        public const string StandardBrushName = "Standard";

        private static ResourceDictionary _resources;

        static Interop()
        {
            // The standard entry comes first, followed by ten named light brushes, in a fixed
            // order set once at type initialisation.
            ColorizeBackgroundItems =
            [
                new ColorizeBackgroundItem(StandardBrushName),
                new ColorizeBackgroundItem("LightRedBrush"),
                new ColorizeBackgroundItem("LightGreenBrush"),
                new ColorizeBackgroundItem("LightBlueBrush"),
                new ColorizeBackgroundItem("LightYellowBrush"),
                new ColorizeBackgroundItem("LightOrangeBrush"),
                new ColorizeBackgroundItem("LightPurpleBrush"),
                new ColorizeBackgroundItem("LightBrownBrush"),
                new ColorizeBackgroundItem("LightGrayBrush"),
                new ColorizeBackgroundItem("LightTealBrush"),
                new ColorizeBackgroundItem("LightBurgundyBrush")
            ];
        }

        public static List<ColorizeBackgroundItem> ColorizeBackgroundItems { get; }

        public static ResourceDictionary Resources
        {
            // Built on the first read if nothing was assigned. PanelControl later replaces it with
            // its own dictionary, including after each theme change.
            get => _resources ?? (_resources = CreateResources());
            set => _resources = value;
        }

        public static SolidColorBrush GetBrush(string brushName)
        {
            try
            {
                // For example, "" or "Standard" gives LightBlackBrush, "LightRedBrush" gives that
                // brush, and a key missing from the dictionary yields null from the indexer, so it
                // also falls back to LightBlackBrush.
                if (string.IsNullOrEmpty(brushName) || brushName == StandardBrushName)
                    return Resources["LightBlackBrush"] as SolidColorBrush;

                return Resources[brushName] as SolidColorBrush ?? Resources["LightBlackBrush"] as SolidColorBrush;
            }
            catch
            {
                // ignore
            }

            // Reached only when a lookup throws, which is why ColorizeBackgroundItem.Background is
            // nullable.
            return null;
        }

        private static ResourceDictionary CreateResources()
        {
            var result = new ResourceDictionary();
            result.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new System.Uri(
                    "pack://application:,,,/ModPlusStyle;component/Styles/Controls.xaml",
                    System.UriKind.Absolute)
            });

            // Applies the current theme to the freshly loaded styles.
            result.ChangeStyleForResourceDictionary();

            return result;
        }
    }
}
