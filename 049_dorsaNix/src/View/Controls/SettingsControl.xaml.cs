using System;
using System.Windows.Controls;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// ModPlus settings control
    /// </summary>
    public partial class SettingsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsControl"/> class.
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
#if !DEBUG
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
#endif
        }

        private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.OriginalSource is ScrollViewer scrollViewer && Math.Abs(e.ExtentHeightChange) > 0)
            {
                // When the ExtentHeight increases, the vertical offset does not automatically get updated, so we need to do this:
                scrollViewer.ScrollToBottom();
            }
        }
    }
}
