using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ModPlusAPI;
using renreRa.ViewModels;

namespace renreRa.Views
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Form
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The title comes from the localized plug-in name, not from XAML.
            Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
        }

        private void ButtonCreate_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // Активация попапов для ввода новых параметров
                switch (button.Name)
                {
                    case nameof(BtCreate):
                        PopupCreate.IsOpen = !PopupCreate.IsOpen;
                        break;
                    case nameof(BtUpdate):
                        PopupUpdateParameters.IsOpen = !PopupUpdateParameters.IsOpen;
                        break;
                }
            }
        }

        // Закрыть попап
        private void BtClosePopup_OnClick(object sender, RoutedEventArgs e)
        {
            // Both popups close, because this handler is shared by the close buttons of each.
            PopupCreate.IsOpen = false;
            PopupUpdateParameters.IsOpen = false;
        }

        private void BtPickBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold the popup to open; without it the click does nothing.
            if (sender is Button button && button.Tag is Popup popup)
            {
                // Without loaded links there is only one model to pick from, so picking starts at
                // once; the button's DataContext is passed as the target item.
                if (DataContext is MainViewModel vm && !vm.HasLoadedLinks())
                {
                    vm.PickBaseCommand.Execute(button.DataContext);
                }
                else
                    popup.IsOpen = !popup.IsOpen;
            }
        }

        /// <summary>
        /// Runs the command held in the field's Tag with the field's item, for the fields whose edits a command
        /// follows (a floor's offset, a part's height, the search among base types).
        /// </summary>
        private void RunTagCommand_OnEvent(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement { Tag: ICommand command } element && command.CanExecute(element.DataContext))
                command.Execute(element.DataContext);
        }

        private void BtClosePickBasePopup_OnClick(object sender, RoutedEventArgs e)
        {
            var parent = sender as DependencyObject;
            // Walks up the logical tree to the enclosing popup, so one handler serves close
            // buttons in any pick-base popup.
            while (parent != null && !(parent is Popup))
                parent = LogicalTreeHelper.GetParent(parent);
            Popup popup = parent as Popup;
            if (popup != null) popup.IsOpen = false;
        }

        /// <summary>
        /// Scrolls to the last item, assuming the new condition is appended at the end before this
        /// runs.
        /// </summary>
        private void BtAddNewCondition_OnClick(object sender, RoutedEventArgs e)
        {
            // Прокручиваем вниз список, только если в нём есть элементы
            if (LbConditions.Items.Count > 0)
                LbConditions.ScrollIntoView(LbConditions.Items[LbConditions.Items.Count - 1]);
        }
    }
}
