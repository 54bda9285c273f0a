/*
 * Tracks how a parameter stands against a shared parameter file and shows that status as text and
 * as a brush taken from the current window's resources. Setting StatusBySpf raises change
 * notifications for itself and for both derived display properties, so bound views refresh
 * together.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using dalnoRex.Enums;
using dalnoRex.Extensions;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;

namespace dalnoRex.Models.ParameterModels
{
    public abstract class BaseParameterWithStatusBySpf : ObservableObject
    {
        private StatusBySpf _statusBySpf;

        public StatusBySpf StatusBySpf
        {
            get => _statusBySpf;
            set
            {
                // Returning early on an unchanged value keeps the three notifications below from
                // firing for nothing.
                if (value == _statusBySpf) return;
                _statusBySpf = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StatusBySpfString));
                OnPropertyChanged(nameof(StatusBySpfBrush));
            }
        }

        public string StatusBySpfString => StatusBySpf.GetMessage();

        [SuppressMessage("ReSharper", "HeuristicUnreachableCode", Justification = "try-catch")]
        public SolidColorBrush StatusBySpfBrush
        {
            get
            {
                // The window is fetched and cast before the try block, so only the resource
                // lookups and brush casts below fall back to BlackBrush.
                var window = (ModPlusWindow)Interop.GetCurrentWindow();
                try
                {
                    if (StatusBySpf == StatusBySpf.Found)
                        return (SolidColorBrush)window.Resources["SuccessBrush"];
                    if (StatusBySpf == StatusBySpf.NotFound)
                        return (SolidColorBrush)window.Resources["ErrorBrush"];
                    // Any status other than Found and NotFound gets a fixed dark orange brush
                    // rather than a themed resource.
                    return Brushes.DarkOrange;
                }
                catch (Exception)
                {
                    return (SolidColorBrush)window.Resources["BlackBrush"];
                }
            }
        }
    }
}
