/*
 * Window for the rewrite paths dialog, styled and localized like the other dialogs. On OK it calls
 * FlushPendingUpdate on a bound RewritePathsDialogContext before it sets DialogResult, which
 * closes the window.
 */
using obmeRio.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Windows.Helpers;
using ModPlusStyle.Controls;
using System.Windows;

namespace obmeRio.Views;

public partial class RewritePathsDialog : ModPlusWindow
{
    public RewritePathsDialog()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources);
        ModPlusAPI.Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        Title = ModPlusAPI.Language.GetItem("rewritePathText");
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is RewritePathsDialogContext context)
            context.FlushPendingUpdate();

        DialogResult = true;
    }
}
