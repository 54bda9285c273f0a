  /*
   * Main plugin window that binds to a MainContext and takes progress updates from any thread. The
   * constructor links the window and the view model both ways. SetProgressValue, SetProgressTitle
   * and SetProgressText each marshal their value to the window's dispatcher through delegates
   * bound to the SetValue methods of the progress controls. The result service and warning
   * suppressor are handed to the view model later, through SetResultServiceAndWarningSuppressor.
   */
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Threading;
  using ModPlusAPI;
  using ModPlusAPI.Abstractions;
  using ModPlusAPI.Services;
  using ModPlusStyle.Controls;
  using mideDor.Services.Impl.Common;
  using mideDor.UI.ViewModels;

  namespace mideDor.UI.Windows
  {
      /// <summary>
      /// Логика взаимодействия для MainWindow.xaml
      /// </summary>
      public partial class MainWindow : ModPlusWindow
      {
          private readonly MainContext _vm;
          private readonly UpdateProgressBarDelegate _updateProgressValueDelegate;
          private readonly UpdateProgressTitleDelegate _updateProgressTitleDelegate;
          private readonly UpdateProgressTextDelegate _updateProgressTextDelegate;

          /// <summary>
          /// Инициализирует новый экземпляр класса <see cref="MainWindow"/>.
          /// </summary>
          public MainWindow(MainContext vm, ModPlusConnector modPlusConnector)
          {
              _vm = vm;
              // Gives the view model a reference back to this window, set before the XAML is
              // loaded and before DataContext is assigned.
              vm.MainWindow = this;
              InitializeComponent();

              Title = ModPlusAPI.Language.GetPluginLocalName(modPlusConnector);

              DataContext = vm;

              // These delegates are created only after InitializeComponent, because the named
              // controls are assigned there. Each delegate targets one control's SetValue so the
              // call can be queued on the dispatcher.
              _updateProgressTextDelegate = TbProgressText.SetValue;
              _updateProgressTitleDelegate = TbProressTitle.SetValue;
              _updateProgressValueDelegate = Progress.SetValue;
          }

          /// <summary>
          /// Установить значение для индикатора процесса
          /// </summary>
          /// <param name="value">Значение</param>
          public void SetProgressValue(double value)
          {
              // Invoke waits until the update has run on the UI thread. Background priority places
              // it below rendering and input in the dispatcher queue, so that pending work runs
              // first.
              Dispatcher.Invoke(
                  _updateProgressValueDelegate, DispatcherPriority.Background,
                  RangeBase.ValueProperty, value);
          }

          /// <summary>
          /// Установить значение заголовка
          /// </summary>
          /// <param name="value">Значение</param>
          public void SetProgressTitle(string value)
          {
              Dispatcher.Invoke(
                  _updateProgressTitleDelegate, DispatcherPriority.Background,
                  TextBlock.TextProperty, value);
          }

          /// <summary>
          /// Установить значение для текста индикатора процесса
          /// </summary>
          /// <param name="value">Значение</param>
          public void SetProgressText(string value)
          {
              Dispatcher.Invoke(
                  _updateProgressTextDelegate, DispatcherPriority.Background,
                  TextBlock.TextProperty, value);
          }

          /// <summary>
          /// The three delegate types share one signature, which matches
          /// DependencyObject.SetValue(DependencyProperty, object).
          /// </summary>
          private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);

          private delegate void UpdateProgressTextDelegate(DependencyProperty dp, object value);

          private delegate void UpdateProgressTitleDelegate(DependencyProperty dp, object value);

          private void BtClose_OnClick(object sender, RoutedEventArgs e) => Close();

          /// <summary>
          /// Both services are stored on the view model, not on the window, and replace any values
          /// set there before.
          /// </summary>
          internal void SetResultServiceAndWarningSuppressor(ResultService resultService, WarningSuppressor warningSuppressor)
          {
              _vm.ResultService = resultService;
              _vm.WarningSuppressor = warningSuppressor;
          }
      }
  }
