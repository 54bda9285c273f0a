/*
 * Code-behind for the sources panel. Paired handlers check or uncheck every entry of the current
 * room matrix, flat type table or typical floor table. They reach these through the SourcesContext
 * held in DataContext and its MainContext.Configuration. A shared click handler for two buttons
 * runs FillFunctionalPurposeByRoomMatrixCommand with an option chosen by the button that was
 * clicked.
 */
namespace dorsaNix.View.Controls
{
    using System.Windows;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Windows.Controls;
    using ModPlusAPI.Windows.Helpers;
    using ModPlusStyle.Controls;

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
            WindowHelpers.ChangeStyleForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
            ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        }

        private void RoomMatrix_CheckAllEntries_OnChecked(object sender, RoutedEventArgs e)
        {
            // The explicit cast throws if DataContext is not a SourcesContext, so this panel needs
            // that context set before any checkbox fires.
            foreach (var entry in ((Contexts.Parts.SourcesContext)DataContext).MainContext.Configuration.CurrentRoomMatrix.Entries)
            {
                entry.IsChecked = true;
            }
        }

        private void FlatTypes_CheckAllEntries_OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((Contexts.Parts.SourcesContext)DataContext).MainContext.Configuration.CurrentFlatTypeTable.Entries)
            {
                entry.IsChecked = true;
            }
        }

        private void TypicalFloors_CheckAllEntries_OnChecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((Contexts.Parts.SourcesContext)DataContext).MainContext.Configuration.CurrentTypicalFloorTable.Entries)
            {
                entry.IsChecked = true;
            }
        }

        /// <summary>
        /// This mirrors the check handler above; both overwrite every entry regardless of its
        /// current state.
        /// </summary>
        private void RoomMatrix_UncheckAllEntries_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((Contexts.Parts.SourcesContext)DataContext).MainContext.Configuration.CurrentRoomMatrix.Entries)
            {
                entry.IsChecked = false;
            }
        }

        private void FlatTypes_UncheckAllEntries_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((Contexts.Parts.SourcesContext)DataContext).MainContext.Configuration.CurrentFlatTypeTable.Entries)
            {
                entry.IsChecked = false;
            }
        }

        private void TypicalFloors_UncheckAllEntries_OnUnchecked(object sender, RoutedEventArgs e)
        {
            foreach (var entry in ((Contexts.Parts.SourcesContext)DataContext).MainContext.Configuration.CurrentTypicalFloorTable.Entries)
            {
                entry.IsChecked = false;
            }
        }

        private void FillFunctionalPurpose_OnClick(object sender, RoutedEventArgs e)
        {
            // BtFillFunctionalPurposeInView maps to Option1, and any other sender maps to Option2.
            // The hosting window is passed with the option as a ModPlusWindow.
            var option = ReferenceEquals(sender, BtFillFunctionalPurposeInView) ? ButtonOption.Option1 : ButtonOption.Option2;
            ((Contexts.Parts.SourcesContext)DataContext).FillFunctionalPurposeByRoomMatrixCommand
                .Execute(new ButtonWithOptionsArgs((ModPlusWindow)Window.GetWindow(this), option));
        }
    }
}
