namespace mideDor.UI.Windows;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ModPlusAPI;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using Services.Impl.Common;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow
{
    private readonly UI.ViewModels.MainContext _vm;
    private readonly UpdateProgressBarDelegate _updateProgressValueDelegate;
    private readonly UpdateProgressTitleDelegate _updateProgressTitleDelegate;
    private readonly UpdateProgressTextDelegate _updateProgressTextDelegate;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="MainWindow"/>.
    /// </summary>
    /// <param name="vm"></param>
    /// <param name="modPlusConnector"></param>
    public MainWindow(UI.ViewModels.MainContext vm, ModPlusConnector modPlusConnector)
    {
        _vm = vm;
        // The view model gets its window reference before the bindings are set up, so it can reach
        // the window as soon as DataContext is assigned.
        vm.MainWindow = this;
        InitializeComponent();
        Title = Language.GetPluginLocalName(modPlusConnector);
        DataContext = vm;
        // Delegates wrap SetValue of the named elements, so progress calls from any thread are
        // marshalled to the UI thread through Dispatcher.Invoke.
        _updateProgressTextDelegate = TbProgressText.SetValue;
        _updateProgressTitleDelegate = TbProressTitle.SetValue;
        _updateProgressValueDelegate = Progress.SetValue;
        // The view model starts (printer, dispatcher, first read) once the window is shown and
        // saves its settings when it closes.
        ContentRendered += (_, _) => vm.OnContentRenderedCommand.Execute(null);
        Closed += (_, _) => vm.OnWindowClosedCommand.Execute(null);
    }

    private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

    private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

    private delegate void UpdateProgressTitleDelegate(DependencyProperty dp, object value);

    /// <summary>
    /// Обновить значение ProgressBar (progress listener)
    /// </summary>
    /// <param name="value">Значение</param>
    public void SetProgressValue(double value)
    {
        // Invoke blocks the caller until the dispatcher runs the update; Background priority lets
        // pending rendering and input go first, so each call waits for the UI to catch up.
        Dispatcher.Invoke(
            _updateProgressValueDelegate,
            DispatcherPriority.Background,
            RangeBase.ValueProperty,
            value);
    }

    /// <summary>
    /// Обновить заголовок ProgressBar (progress listener)
    /// </summary>
    /// <param name="value">Значение</param>
    public void SetProgressTitle(string value)
    {
        Dispatcher.Invoke(
            _updateProgressTitleDelegate,
            DispatcherPriority.Background,
            TextBlock.TextProperty,
            value);
    }

    /// <summary>
    /// Обновить текст ProgressBar (progress listener)
    /// </summary>
    /// <param name="value">Значение</param>
    public void SetProgressText(string value)
    {
        Dispatcher.Invoke(
            _updateProgressTextDelegate,
            DispatcherPriority.Background,
            TextBlock.TextProperty,
            value);
    }

    private void BtClose_OnClick(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Services are stored on the view model, so they must be set before any view model code that
    /// uses them runs.
    /// </summary>
    internal void SetResultServiceAndWarningSuppressor(ResultService resultService, WarningSuppressor warningSuppressor)
    {
        _vm.ResultService = resultService;
        _vm.WarningSuppressor = warningSuppressor;
    }
}
