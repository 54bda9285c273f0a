/*
 * Window that lists license server checks as a two-column grid. Each AddStatus call adds one row
 * with a header cell and a status cell coloured by outcome. SetNoServer fills a separate text
 * instead. _row carries the next free row between calls.
 */
using System.Windows;
using ModPlusStyle.Controls;

namespace ModPlusAPI.Windows;

internal partial class WebLicenseServerStatusWindow : ModPlusWindow
{
    /// <summary>
    /// Starts at 0 and grows by one per AddStatus call, so rows appear in call order: the third
    /// call fills row 2.
    /// </summary>
    private int _row;
    public WebLicenseServerStatusWindow()
    {
        InitializeComponent();
        Title = Language.GetItem("LanleTroAPI", "h36");
    }

    public void SetNoServer(string message)
    {
        TbNoServer.Text = message;
    }

    public void AddStatus(string header, string status, bool isSuccess)
    {
        var tbHeader = new System.Windows.Controls.TextBlock
        {
            Text = header,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        DensityAssist.SetMargin(tbHeader, 1);
        System.Windows.Controls.Grid.SetColumn(tbHeader, 0);
        System.Windows.Controls.Grid.SetRow(tbHeader, _row);
        StatusGrid.Children.Add(tbHeader);
        // Bold, unwrapped status text that takes the success or error brush from the window's
        // resources.
        var tbStatus = new System.Windows.Controls.TextBlock
        {
            Text = status,
            TextWrapping = TextWrapping.NoWrap,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeights.Bold,
            Foreground = isSuccess
                ? (System.Windows.Media.Brush)Resources["LanleTro.Brushes.Success"]
                : (System.Windows.Media.Brush)Resources["LanleTro.Brushes.Error"]
        };
        DensityAssist.SetMargin(tbStatus, 1);
        System.Windows.Controls.Grid.SetColumn(tbStatus, 1);
        System.Windows.Controls.Grid.SetRow(tbStatus, _row);
        StatusGrid.Children.Add(tbStatus);
        // Incremented only after both cells are placed, so the header and status share one row.
        _row++;
    }

    private void BtClose_OnClick(object sender, RoutedEventArgs e) =>
        Close();
}
