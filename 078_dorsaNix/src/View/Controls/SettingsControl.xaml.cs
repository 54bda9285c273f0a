/*
 * The settings panel view applies the shared style and language resources when it is built. Its
 * scroll viewers jump to the bottom whenever their content height changes.
 */
namespace dorsaNix.View.Controls
{
    using System;
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsControl"/> class.
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            // The second call also binds the "LangCommon" resource set.
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ExtentHeightChange is non-zero only when the content grows or shrinks. Ordinary user
            // scrolling changes only the offset, so it does not force the view to the bottom.
            if (e.OriginalSource is ScrollViewer sv && Math.Abs(e.ExtentHeightChange) > 0)
            {
                sv.ScrollToBottom();
            }
        }
    }
}
