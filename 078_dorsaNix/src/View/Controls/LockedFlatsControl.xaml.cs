/*
 * Code-behind for a locked-flats list that prepares its resources with the ModPlus helpers and
 * enables the unlock button only while flats are selected.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;

    /// <inheritdoc cref="UserControl" />
    public partial class LockedFlatsControl
    {
        /// <summary>
        /// The <see cref="LockedFlatsControl"/> constructor
        /// </summary>
        public LockedFlatsControl()
        {
            InitializeComponent();
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);

            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With zero selected rows the unlock button is disabled.
            BtUnlockFlats.IsEnabled = DgFlats.SelectedItems.Count > 0;
        }
    }
}
