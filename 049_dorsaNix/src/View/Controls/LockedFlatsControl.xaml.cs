/*
 * Code-behind for a control with a grid of flats: after applying ModPlus styling, it enables the
 * unlock button only while rows are selected.
 */
using System.Windows.Controls;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для LockedFlatsControl.xaml
    /// </summary>
    public partial class LockedFlatsControl
    {
        public LockedFlatsControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void DgFlats_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection of one or more rows enables the button; an empty selection disables
            // it.
            BtUnlockFlats.IsEnabled = DgFlats.SelectedItems.Count > 0;
        }
    }
}
