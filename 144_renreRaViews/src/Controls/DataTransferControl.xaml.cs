/*
 * Code-behind for a user control with a button that toggles a data-transfer popup and a button
 * that closes it. After InitializeComponent loads the resources, the constructor applies the
 * ModPlus style and language providers to them.
 */
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace renreRa.Views.Controls;

/// <summary>
/// Логика взаимодействия для DataTransferControl.xaml
/// </summary>
public partial class DataTransferControl
{
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="DataTransferControl"/>.
    /// </summary>
    public DataTransferControl()
    {
        this.InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(this.Resources);
        Language.SetLanguageProviderForResourceDictionary(this.Resources);
        Language.SetLanguageProviderForResourceDictionary(this.Resources, "LangCommon");
    }
    private void ButtonDataTransfer_OnClick(object? sender, RoutedEventArgs e)
    {
        // Only the button named BtDataTransfer toggles the popup, and each click flips its state;
        // other senders of this handler are ignored.
        if (sender is Button { Name: "BtDataTransfer" })
            this.PopupDataTransfer.IsOpen = !this.PopupDataTransfer.IsOpen;
    }

    private void BtClosePopup_OnClick(object? sender, RoutedEventArgs e)
    {
        this.PopupDataTransfer.IsOpen = false;
    }
}
