/*
 * Modal preview window whose content binds to the DataContext its opener sets; the button closes
 * it.
 */
using ModPlusAPI;
using ModPlusStyle.Controls;

namespace belviRex.View.Windows;

public partial class MatchPreviewWindow
{
    public MatchPreviewWindow()
    {
        InitializeComponent();
        Title = Language.GetItem("t177");
    }

    private void Close_OnClick(object sender, System.Windows.RoutedEventArgs e) => Close();
}
