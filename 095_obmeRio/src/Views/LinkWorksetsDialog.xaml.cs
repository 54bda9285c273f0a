/*
 * Window for the link worksets dialog: it styles and localizes its resources and sets a localized
 * title. OK sets a true DialogResult, which closes a window shown as a dialog.
 */
using obmeRio.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using System.Windows;

namespace obmeRio.Views;

public partial class LinkWorksetsDialog : ModPlusWindow
{
    public LinkWorksetsDialog()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        Title = ModPlusAPI.Language.GetItem("linkWorksetsTitle");
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
