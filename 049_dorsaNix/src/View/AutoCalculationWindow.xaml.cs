/*
 * Window that shows and toggles App.IsComputeUpdaterOn through a checkbox. When
 * App.FlatComputeUpdater is null, the checkbox and the note are hidden and an error text is shown
 * instead.
 */
namespace dorsaNix.View
{
    using System.Windows;
    using ModPlusAPI;

    /// <summary>
    /// Логика взаимодействия для AutoCalculationWindow.xaml
    /// </summary>
    public partial class AutoCalculationWindow
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AutoCalculationWindow"/>
        /// </summary>
        public AutoCalculationWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1);
            // The checkbox starts from the current flag value, so reopening the window reflects
            // the existing state.
            ChkUpdater.IsChecked = App.IsComputeUpdaterOn;
            if (App.FlatComputeUpdater == null)
            {
                TbNoServiceErrorMessage.Visibility = Visibility.Visible;
                ChkUpdater.Visibility = Visibility.Collapsed;
                TbNote.Visibility = Visibility.Collapsed;
            }
            else
            {
                TbNoServiceErrorMessage.Visibility = Visibility.Collapsed;
            }
        }

        private void ChkUpdater_OnChecked(object sender, RoutedEventArgs e)
        {
            // The flag changes as soon as the box is ticked or cleared, with no confirmation step.
            App.IsComputeUpdaterOn = true;
        }

        private void ChkUpdater_OnUnchecked(object sender, RoutedEventArgs e)
        {
            App.IsComputeUpdaterOn = false;
        }
    }
}
