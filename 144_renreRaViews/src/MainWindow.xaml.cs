/*
 * Code-behind for the main window. It sets the title from the plugin's localized name and opens,
 * toggles and closes popups from button clicks, except that picking a base is sent to the view
 * model's command while no links are loaded.
 */
using renreRa.ViewModels;

namespace renreRa.Views;

using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusStyle.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Models;

/// <summary>
/// Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// Инициализация нового экземпляра класса <see cref="MainWindow"/>.
    /// </summary>
    public MainWindow()
    {
        this.InitializeComponent();
        this.Title = Language.GetPluginLocalName(ModPlusConnector.Instance);
    }

    private void ButtonCreate_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
            return;
        // The handler dispatches on the button's Name, and any name other than these two has no
        // effect.
        switch (button.Name)
        {
            case "BtCreate":
                this.PopupCreate.IsOpen = !this.PopupCreate.IsOpen;
                break;
            case "BtUpdate":
                this.PopupUpdateParameters.IsOpen = !this.PopupUpdateParameters.IsOpen;
                break;
        }
    }

    private void BtClosePopup_OnClick(object? sender, RoutedEventArgs e)
    {
        // Both popups are closed without checking which one is open.
        this.PopupCreate.IsOpen = false;
        this.PopupUpdateParameters.IsOpen = false;
    }

    private void BtPickBase_OnClick(object? sender, RoutedEventArgs e)
    {
        // The popup comes from the button's Tag, so one handler serves several buttons; a button
        // without a Popup in its Tag is ignored.
        if (sender is not Button { Tag: Popup popup } button)
            return;
        // While the view model reports no loaded links, the command runs with the button's
        // DataContext instead of opening the popup. In every other case, including a DataContext
        // that is not a MainViewModel, the popup toggles.
        if (DataContext is MainViewModel viewModel && !viewModel.HasLoadedLinks())
            viewModel.PickBaseCommand.Execute(button.DataContext);
        else
            popup.IsOpen = !popup.IsOpen;
    }

    private void BtClosePickBasePopup_OnClick(object? sender, RoutedEventArgs e)
    {
        // Находим ближайший Popup вверх по логическому дереву
        DependencyObject? start = sender as DependencyObject;
        // Walks up through logical parents until it reaches a Popup or runs out, and nothing
        // closes if no Popup is found.
        while (start != null && start is not Popup)
            start = LogicalTreeHelper.GetParent(start);

        if (start is Popup popup)
            popup.IsOpen = false;
    }

    private void BtAddNewCondition_OnClick(object sender, RoutedEventArgs e)
    {
        // The count check avoids indexing an empty list; otherwise the last entry is scrolled into
        // view.
        if (this.LbConditions.Items.Count > 0)
            this.LbConditions.ScrollIntoView(this.LbConditions.Items[this.LbConditions.Items.Count - 1]!);
    }
}
