using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI.Windows.Helpers;
using mprFilterSelection.Models;

namespace mprFilterSelection
{
    /// <summary>
    /// Provides access to ModPlus resource styles and brushes for UI controls.
    /// </summary>
    internal static class Interop
    {
        /// <summary>
        /// The special value for the standard background (see <see cref="Models.ColorizeBackgroundItem"/>).
        /// </summary>
        public const string StandardBrushName = "Standard";

        /// <summary>
        /// Built lazily, and the panel replaces it with its own themed resources.
        /// </summary>
        private static ResourceDictionary? _resources;

        static Interop()
        {
            // Order is display order; the standard item must stay first.
            ColorizeBackgroundItems = new List<ColorizeBackgroundItem>(11)
            {
                new(StandardBrushName),
                new("LightRedBrush"),
                new("LightGreenBrush"),
                new("LightBlueBrush"),
                new("LightYellowBrush"),
                new("LightOrangeBrush"),
                new("LightPurpleBrush"),
                new("LightBrownBrush"),
                new("LightGrayBrush"),
                new("LightTealBrush"),
                new("LightBurgundyBrush"),
            };
        }

        /// <summary>
        /// Gets the resource dictionary with control styles and brushes.
        /// </summary>
        public static ResourceDictionary Resources
        {
            get => _resources ?? (_resources = CreateResources());
            set => _resources = value;
        }

        /// <summary>
        /// Predefined colors for filter rows (brush resource keys in <see cref="Resources"/>), in display order:
        /// the standard background first, then the highlight colors.
        /// </summary>
        public static List<ColorizeBackgroundItem> ColorizeBackgroundItems { get; }

        /// <summary>
        /// Gets a brush by resource key; for <see cref="StandardBrushName"/> or empty — <c>LightBlackBrush</c>.
        /// </summary>
        public static SolidColorBrush? GetBrush(string brushName)
        {
            try
            {
                if (string.IsNullOrEmpty(brushName) || brushName == StandardBrushName)
                    return Resources["LightBlackBrush"] as SolidColorBrush;

                // Unknown keys fall back to the standard brush rather than returning null.
                return Resources[brushName] as SolidColorBrush
                       ?? Resources["LightBlackBrush"] as SolidColorBrush;
            }
            catch
            {
                // Returns null when resources cannot be loaded or the lookup throws.
                return null;
            }
        }

        /// <summary>
        /// Creates a resource dictionary with ModPlusStyle styles and brushes.
        /// </summary>
        private static ResourceDictionary CreateResources()
        {
            var result = new ResourceDictionary();

            result.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri(
                    "pack://application:,,,/ModPlusStyle;component/Styles/Controls.xaml",
                    UriKind.Absolute)
            });

            // Applies the current ModPlus theme to the new dictionary, so brushes match the theme.
            WindowHelpers.ChangeStyleForResourceDictionary(result);

            return result;
        }
    }
}
