/*
 * Dialog that lets the user choose a sort mode, direction and style, saves the choice in
 * App.Settings and starts the matching command. The constructor fills the three combo boxes with
 * label and enum value pairs, then preselects the items that match the saved settings. The sort
 * button writes the selection back and sends a command name built from the three values to the
 * active drawing.
 */
namespace mpTableSort.UI
{
    using System.Windows;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using ModPlusAPI;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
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

            // Each Value is a boxed enum of the type its combo box stands for, and
            // SetCurrentSettings and BtSort_OnClick cast it back without checks.
            CbType.Items.Add(new ComboBoxItem(Language.GetCommonItem("rows"), 
                mpTableSort.Enums.SortMode.SortColumnsCells));
            CbType.Items.Add(new ComboBoxItem(Language.GetItem("h4"), 
                mpTableSort.Enums.SortMode.SortRowsCells));
            CbType.Items.Add(new ComboBoxItem(Language.GetItem("h7"), 
                mpTableSort.Enums.SortMode.SortRows));
            CbType.Items.Add(new ComboBoxItem(Language.GetItem("h8"), 
                mpTableSort.Enums.SortMode.SortColumns));

            CbDirection.Items.Add(new ComboBoxItem(Language.GetCommonItem("ascending"), 
                mpTableSort.Enums.SortDirection.Ascending));
            CbDirection.Items.Add(new ComboBoxItem(Language.GetCommonItem("descending"), 
                mpTableSort.Enums.SortDirection.Descending));

            CbStyle.Items.Add(new ComboBoxItem(Language.GetItem("h5"), 
                mpTableSort.Enums.SortStyle.None));
            CbStyle.Items.Add(new ComboBoxItem(Language.GetItem("h6"), 
                mpTableSort.Enums.SortStyle.WithStyles));

            SetCurrentSettings();
        }

        private void SetCurrentSettings()
        {
            // Items are matched by value, not by label; if no item matches a saved value, the
            // combo box is left without a selection.
            foreach (ComboBoxItem cbItem in CbType.Items)
            {
                if ((mpTableSort.Enums.SortMode)cbItem.Value == App.Settings.SortMode)
                {
                    CbType.SelectedItem = cbItem;
                    break;
                }
            }

            foreach (ComboBoxItem cbItem in CbDirection.Items)
            {
                if ((mpTableSort.Enums.SortDirection)cbItem.Value == App.Settings.SortDirection)
                {
                    CbDirection.SelectedItem = cbItem;
                    break;
                }
            }

            foreach (ComboBoxItem cbItem in CbStyle.Items)
            {
                if ((mpTableSort.Enums.SortStyle)cbItem.Value == App.Settings.SortStyle)
                {
                    CbStyle.SelectedItem = cbItem;
                    break;
                }
            }
        }

        private void BtSort_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty selection leaves its setting unchanged, so the command still uses the value
            // saved earlier.
            if (CbType.SelectedItem is ComboBoxItem selected)
            {
                App.Settings.SortMode = (mpTableSort.Enums.SortMode)selected.Value;
            }

            if (CbDirection.SelectedItem is ComboBoxItem selectedDirection)
            {
                App.Settings.SortDirection = (mpTableSort.Enums.SortDirection)selectedDirection.Value;
            }

            if (CbStyle.SelectedItem is ComboBoxItem selectedStyle)
            {
                App.Settings.SortStyle = (mpTableSort.Enums.SortStyle)selectedStyle.Value;
            }

            // None adds nothing to the name: SortRowsCells, Ascending and WithStyles give
            // mpTableSortSortRowsCellsAscendingWithStyles, while None gives
            // mpTableSortSortRowsCellsAscending, both names registered in App.
            var styleName = App.Settings.SortStyle == mpTableSort.Enums.SortStyle.None
                ? string.Empty
                : App.Settings.SortStyle.ToString();
            var commandSortMode = "mpTableSort"
                                + App.Settings.SortMode.ToString()
                                + App.Settings.SortDirection.ToString()
                                + styleName;
            // The _. prefix calls the global, non-redefined command name, the trailing space acts
            // as Enter, and the string is queued for the document's command line rather than run
            // inside this handler.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument
                .SendStringToExecute($"_.{commandSortMode} ", true, false, false);
            Close();
        }
    }
    
    /// <summary>
    /// Pairs a display label with a boxed enum value for the combo boxes; both are fixed at
    /// construction.
    /// </summary>
    internal class ComboBoxItem
    {
        public ComboBoxItem(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
