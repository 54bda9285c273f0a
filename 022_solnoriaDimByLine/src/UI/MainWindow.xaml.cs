/*
 * Dialog window for choosing the plugin configuration. It binds the window to a new MainContext
 * and moves the mouse onto the OK button once the content is shown. Pressing OK closes it with a
 * true DialogResult, after which the caller reads SelectedConfiguration.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using ModPlusStyle.Controls;
using solnoriaDimByLine.Configurations;
using Application = System.Windows.Application;

namespace solnoriaDimByLine.UI;

/// <summary>
/// Логика взаимодействия для MainWindow.xaml
/// </summary>
public partial class MainWindow : ModPlusWindow
{
    private readonly MainContext _mainContext;
    
    /// <inheritdoc />
    public MainWindow()
    {
        InitializeComponent();
        Title = ModPlusAPI.Language.GetPluginLocalName(ModPlusConnector.Instance);
        _mainContext = new MainContext(this, false, true);
        DataContext = _mainContext;
        ContentRendered += OnContentRendered;
    }
    
    public Configuration SelectedConfiguration => _mainContext.Configuration;

    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    private void OnContentRendered(object sender, EventArgs e)
    {
        // Расположить курсор мыши на кнопке "OK"
        Point p = new Point(BtOk.ActualWidth / 2, BtOk.ActualHeight / 2);
        // PointToScreen turns the button's centre into screen coordinates, which is what
        // SetCursorPos expects.
        p = BtOk.PointToScreen(p);
        SetCursorPos((int)p.X, (int)p.Y);
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        // A true DialogResult tells the caller of ShowDialog that the choice was accepted.
        DialogResult = true;
        Close();
    }
}
