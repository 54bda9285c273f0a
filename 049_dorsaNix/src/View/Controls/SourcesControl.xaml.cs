using System.Windows;
using dorsaNix.Contexts.Parts;
using dorsaNix.Models;

namespace dorsaNix.View.Controls
{
    /// <summary>
    /// Interaction logic for SourcesControl.xaml
    /// </summary>
    public partial class SourcesControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourcesControl"/> class.
        /// </summary>
        public SourcesControl()
        {
            InitializeComponent();
            ModPlusAPI.Windows.Helpers.WindowHelpers.ChangeStyleForResourceDictionary(Resources);
#if !DEBUG
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
#endif
        }

        private void RoomMatrix_CheckAllEntries_OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((SourcesContext)DataContext).MainContext.Configuration.CurrentRoomMatrix.Entries)
            {
                entry.IsChecked = true;
            }
        }

        private void FlatTypes_CheckAllEntries_OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((SourcesContext)DataContext).MainContext.Configuration.CurrentFlatTypeTable.Entries)
            {
                entry.IsChecked = true;
            }
        }

        private void TypicalFloors_CheckAllEntries_OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((SourcesContext)DataContext).MainContext.Configuration.CurrentTypicalFloorTable.Entries)
            {
                entry.IsChecked = true;
            }
        }

        private void RoomMatrix_UncheckAllEntries_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (RoomMatrixEntry entry in ((SourcesContext)DataContext).MainContext.Configuration.CurrentRoomMatrix.Entries)
            {
                entry.IsChecked = false;
            }
        }

        private void FlatTypes_UncheckAllEntries_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((SourcesContext)DataContext).MainContext.Configuration.CurrentFlatTypeTable.Entries)
            {
                entry.IsChecked = false;
            }
        }

        private void TypicalFloors_UncheckAllEntries_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((SourcesContext)DataContext).MainContext.Configuration.CurrentTypicalFloorTable.Entries)
            {
                entry.IsChecked = false;
            }
        }
    }
}
