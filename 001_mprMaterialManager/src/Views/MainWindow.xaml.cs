/*
 * Code-behind that only forwards events to commands of the MainContext set as DataContext.
 * Loading, closing, selection in the materials list and the two search boxes each call one
 * command. The change-material button prepares the change for the material in its Tag, anchors the
 * popup to that button and then opens it.
 */
namespace mprMaterialManager.Views
{
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DataContexts;
    using Models;
    using ModPlusAPI;

    /// <summary>
    /// Главное окно менеджера материалов
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        /// <summary>
        /// Cast on every use, so DataContext must be a MainContext before any handler runs.
        /// </summary>
        private MainContext Context => (MainContext)DataContext;

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e) => Context.LoadedWindowCommand.Execute(null);

        private void MainWindow_OnClosing(object sender, CancelEventArgs e) => Context.OnClosingCommand.Execute(null);

        /// <summary>
        /// Passes a copied list of every currently selected item, not just the items added or
        /// removed by this change.
        /// </summary>
        private void LbMaterials_OnSelectionChanged(object sender, SelectionChangedEventArgs e) =>
            Context.SelectionChangedTableTypesCommand.Execute(LbMaterials.SelectedItems.Cast<object>().ToList());

        private void SearchMaterials_OnTextChanged(object sender, TextChangedEventArgs e) => Context.FilteredMaterialsCommand.Execute(null);

        private void SearchChangeMaterials_OnTextChanged(object sender, TextChangedEventArgs e) =>
            Context.FilteredChangeMaterialsCommand.Execute(null);

        private void ChangeMaterial_OnClick(object sender, RoutedEventArgs e)
        {
            // The Tag arrives as a MaterialWrapper, or as null when the button's Tag holds
            // anything else.
            Context.PrepareChangeMaterials(((FrameworkElement)sender).Tag as MaterialWrapper);
            ChangeMaterialPopup.PlacementTarget = (UIElement)sender;
            Context.IsPopupOpen = true;
        }
    }
}
