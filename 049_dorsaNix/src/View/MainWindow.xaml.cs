/*
 * Code-behind for the main window that swaps the content area according to the selected menu item.
 * Each menu index's control is created once and cached, then its DataContext is set to the
 * matching part of MainContext. A change of menu item and a change of configuration both run the
 * same path. Closing the window runs MainContext's closing command.
 */
namespace dorsaNix.View
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Contexts;
    using ModPlusAPI;

    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Cached controls keyed by menu index; they are reused for the window's lifetime, so each
        /// keeps its visual state between switches.
        /// </summary>
        private readonly Dictionary<int, UserControl> _controls;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainWindow"/>
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _controls = new Dictionary<int, UserControl>();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
            // This cast relies on DataContext being a MainContext, which Command assigns right
            // after constructing the window.
            Closing += (_, _) => ((MainContext)DataContext).OnClosingCommand.Execute(null);
        }

        private void PartContextMenu_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox lb && DataContext is MainContext mc)
            {
                SetControlAndContext(lb.SelectedIndex, mc);
            }
        }

        /// <summary>
        /// Changing the configuration re-applies the currently selected menu index, so the shown
        /// part is rebound to MainContext's current values.
        /// </summary>
        private void CbConfiguration_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is MainContext mc)
            {
                SetControlAndContext(LbMainMenu.SelectedIndex, mc);
            }
        }

        private void SetControlAndContext(int menuIndex, MainContext mainContext)
        {
            // A value of -1 means no menu selection. With a null Configuration nothing is bound,
            // and the current content stays as it is.
            if (menuIndex == -1 || mainContext.Configuration == null) return;
            if (!_controls.TryGetValue(menuIndex, out var partControl))
            {
                // An index outside 0–9 produces null, which is cached and leaves the content area
                // empty.
                partControl = CreatePartControl(menuIndex);
                _controls[menuIndex] = partControl;
            }

            PartContextControl.Content = partControl;
            SetDataContext(menuIndex, mainContext);
        }

        private UserControl CreatePartControl(int index)
        {
            return index switch
            {
                0 => new Controls.SettingsControl(),
                1 => new Controls.ParametersControl(),
                2 => new Controls.SourcesControl(),
                3 => new Controls.InitialCheckPartControl(),
                4 => new Controls.LockedFlatsControl(),
                5 => new Controls.FlatsCollectorControl(),
                6 => new Controls.FlatsComputeControl(),
                7 => new Controls.FlatEditorControl(),
                8 => new Controls.NumerateControl(),
                9 => new Controls.ClassificationControl(),
                _ => null
            };
        }

        private void SetDataContext(int index, MainContext mainContext)
        {
            // Index 0 binds to the configuration object itself, and the other indices bind to part
            // contexts. The index order must match CreatePartControl and the menu order.
            if (index == 0) PartContextControl.DataContext = mainContext.Configuration;
            if (index == 1) PartContextControl.DataContext = mainContext.ParametersPartContext;
            if (index == 2) PartContextControl.DataContext = mainContext.SourcesContext;
            if (index == 3) PartContextControl.DataContext = mainContext.InitialCheckPartContext;
            if (index == 4) PartContextControl.DataContext = mainContext.LockedFlatsContext;
            if (index == 5) PartContextControl.DataContext = mainContext.FlatsCollectorContext;
            if (index == 6) PartContextControl.DataContext = mainContext.FlatsComputeContext;
            if (index == 7) PartContextControl.DataContext = mainContext.FlatEditorContext;
            if (index == 8) PartContextControl.DataContext = mainContext.NumerateContext;
            if (index == 9) PartContextControl.DataContext = mainContext.ClassificationContext;
        }
    }
}
