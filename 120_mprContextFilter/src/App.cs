using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Windows;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprContextFilter.Services;
using mprContextFilter.Utils;
using mprContextFilter.ViewModels;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonItemSize = Autodesk.Windows.RibbonItemSize;
using RibbonToolTip = Autodesk.Windows.RibbonToolTip;

namespace mprContextFilter
{
    /// <summary>
    /// Plugin entry point
    /// </summary>
    public class App : RenbeRia.Abstractions.IApplicationEntryPoint
    {
        private readonly System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        private const int MaxAddRibbonButtonAttempts = 20;
        private static readonly UserConfigFileUtils UserConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        private static BackgroundWindow _backgroundWindow;
        private static bool _isDocumentBusy;
        private static bool _isDocumentClosing;
        private static DateTime _documentBusySinceUtc;
        private UIControlledApplication _application;
        private System.Windows.Threading.DispatcherTimer _addRibbonButtonTimer;
        private int _addRibbonButtonAttempts;
        private bool _isSelectionMonitorSubscribed;
        private bool _isResetDocumentBusyOnIdlingSubscribed;

        /// <summary>
        /// Logger
        /// </summary>
        public static LoggerService Logger { get; private set; }

        /// <summary>
        /// Window mode edit mode monitor
        /// </summary>
        public static EditModeMonitor EditModeMonitor { get; private set; }

        /// <summary>
        /// Запуск плагина вместе с запуском Revit
        /// </summary>
        public static bool StartupOnRevitLoad
        {
            get => UserConfigFileUtils.GetValue(false, nameof(StartupOnRevitLoad));
            set => UserConfigFileUtils.SetValue(value, nameof(StartupOnRevitLoad));
        }

        /// <summary>
        /// Ctrl и мышь
        /// </summary>
        public static bool UseCtrlAndMouse
        {
            get => UserConfigFileUtils.GetValue(false, nameof(UseCtrlAndMouse));
            set => UserConfigFileUtils.SetValue(value, nameof(UseCtrlAndMouse));
        }

        /// <summary>
        /// Последовательность клавишь
        /// </summary>
        public static bool UseKeySequence
        {
            get => UserConfigFileUtils.GetValue(true, nameof(UseKeySequence));
            set => UserConfigFileUtils.SetValue(value, nameof(UseKeySequence));
        }

        /// <summary>
        /// Не закрывать фильтр после операции
        /// </summary>
        public static bool NotCloseAfterAction
        {
            get => UserConfigFileUtils.GetValue(false, nameof(NotCloseAfterAction));
            set => UserConfigFileUtils.SetValue(value, nameof(NotCloseAfterAction));
        }

        /// <summary>
        /// Keq sequence
        /// </summary>
        public static string KeqSequence
        {
            get
            {
                var o = UserConfigFileUtils.GetValue(nameof(KeqSequence));
                if (string.IsNullOrWhiteSpace(o))
                    o = "F,F"; // default

                return o;
            }
            set => UserConfigFileUtils.SetValue(value, nameof(KeqSequence));
        }

        /// <summary>
        /// Использовать комбинация клавиш
        /// </summary>
        public static bool UseKeyCombination
        {
            get => UserConfigFileUtils.GetValue(false, nameof(UseKeyCombination));
            set => UserConfigFileUtils.SetValue(value, nameof(UseKeyCombination));
        }

        /// <summary>
        /// Комбинация клавиш
        /// </summary>
        public static string KeyCombination
        {
            get
            {
                var o = UserConfigFileUtils.GetValue(nameof(KeyCombination));
                if (string.IsNullOrWhiteSpace(o))
                    o = "Shift+F"; // default

                return o;
            }
            set => UserConfigFileUtils.SetValue(value, nameof(KeyCombination));
        }

        /// <summary>
        /// A window mode that is running now
        /// </summary>
        public static bool IsStarted => _backgroundWindow != null;

        public static bool IsDocumentBusy => _isDocumentBusy;

        public static bool IsDocumentClosing => _isDocumentClosing;

        public static bool IsRevitApiAvailable =>
            !_isDocumentBusy && !_isDocumentClosing && RevitInterop.IsDocumentAvailable;

        /// <summary>
        /// Start window mode
        /// </summary>
        public static void Start()
        {
            try
            {
                if (_backgroundWindow != null)
                {
                    Logger?.LogWarning("Пропущен запуск фильтра: фильтр уже запущен", nameof(Start));
                    return;
                }

                _backgroundWindow = new BackgroundWindow();

                _backgroundWindow.Closed += (_, _) => _backgroundWindow = null;

                var ws = new WindowHandleSearch(RevitInterop.UiApplication.MainWindowHandle);
                ws.SetAsOwner(_backgroundWindow);
                _backgroundWindow.OwnerWindowHandle = ws.Handle;

                EditModeMonitor.Start();

                Logger?.LogInfo(
                    $"Фильтр запущен. Ctrl и мышь: {UseCtrlAndMouse}, последовательность клавиш: " +
                    $"{UseKeySequence} ({KeqSequence}), комбинация клавиш: {UseKeyCombination} ({KeyCombination})",
                    nameof(Start));
            }
            catch (Exception exception)
            {
                Logger?.Log(exception, ResultItemType.Error, nameof(Start));
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>
        /// Stop window mode
        /// </summary>
        public static void Stop()
        {
            try
            {
                _backgroundWindow?.Close();
                EditModeMonitor?.Stop();
                Logger?.LogInfo("Фильтр остановлен", nameof(Stop));
            }
            catch (Exception exception)
            {
                Logger?.Log(exception, ResultItemType.Error, nameof(Stop));
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <inheritdoc />
        public void OnStartup(UIControlledApplication application) => 
            SafeExecute.Execute(() =>
            {
                Logger = new LoggerService(ModPlusConnector.Instance.Name);
                Logger.LogInfo("Плагин загружен. Revit 2022", nameof(OnStartup));

                _application = application;
                _application.Idling += ApplicationOnIdling;
                
                var controlledApplication = _application.ControlledApplication;
                controlledApplication.DocumentOpening += ControlledApplicationOnDocumentOpening;
                controlledApplication.DocumentOpened += ControlledApplicationOnDocumentOpened;
                controlledApplication.DocumentSynchronizingWithCentral += ControlledApplicationOnDocumentSynchronizingWithCentral;
                controlledApplication.DocumentSynchronizedWithCentral += ControlledApplicationOnDocumentSynchronizedWithCentral;
                controlledApplication.DocumentClosing += ControlledApplicationOnDocumentClosing;
                controlledApplication.DocumentClosed += ControlledApplicationOnDocumentClosed;

                EditModeMonitor = new EditModeMonitor();
            });

        /// <inheritdoc />
        public void OnShutdown(UIControlledApplication application) =>
            SafeExecute.Execute(() =>
            {
                _isDocumentClosing = true;
                UnsubscribeSelectionMonitor();
                UnsubscribeResetDocumentBusyOnIdling();
                if (_addRibbonButtonTimer != null)
                {
                    _addRibbonButtonTimer.Tick -= AddRibbonButtonTimerOnTick;
                    _addRibbonButtonTimer.Stop();
                    _addRibbonButtonTimer = null;
                }

                if (application != null)
                {
                    var controlledApplication = application.ControlledApplication;
                    controlledApplication.DocumentOpening -= ControlledApplicationOnDocumentOpening;
                    controlledApplication.DocumentOpened -= ControlledApplicationOnDocumentOpened;
                    controlledApplication.DocumentSynchronizingWithCentral -= ControlledApplicationOnDocumentSynchronizingWithCentral;
                    controlledApplication.DocumentSynchronizedWithCentral -= ControlledApplicationOnDocumentSynchronizedWithCentral;
                    controlledApplication.DocumentClosing -= ControlledApplicationOnDocumentClosing;
                    controlledApplication.DocumentClosed -= ControlledApplicationOnDocumentClosed;
                }

                EditModeMonitor?.Dispose();
                Logger?.LogInfo("Плагин выгружен", nameof(OnShutdown));
            });

        /// <summary>
        /// Close window mode
        /// </summary>
        public static void Hide()
        {
            if (_backgroundWindow is
                {
                    DataContext: ContextModeViewModel context
                })
            {
                context.IsShowed = false;
            }
        }

        private static void NotifyFiltersAboutClosedDocument()
        {
            if (_backgroundWindow?.DataContext is FilterViewModel contextViewModel)
                contextViewModel.OnDocumentClosed();

            if (WindowModeCommand.Win?.DataContext is FilterViewModel windowViewModel)
                windowViewModel.OnDocumentClosed();
        }

        private void SetDocumentBusy(bool isBusy, string reason)
        {
            if (isBusy)
            {
                _documentBusySinceUtc = DateTime.UtcNow;
                _isDocumentBusy = true;
                SubscribeResetDocumentBusyOnIdling();

                Logger?.LogInfo($"Начало длительной операции: {reason}", nameof(SetDocumentBusy));
            }
            else
            {
                var duration = _isDocumentBusy
                    ? DateTime.UtcNow - _documentBusySinceUtc
                    : TimeSpan.Zero;

                _isDocumentBusy = false;
                UnsubscribeResetDocumentBusyOnIdling();

                Logger?.LogInfo(
                    $"Окончание длительной операции: {reason}. Длительность {duration.TotalSeconds:F1} с",
                    nameof(SetDocumentBusy));
            }
        }

        private void SubscribeResetDocumentBusyOnIdling()
        {
            if (_isResetDocumentBusyOnIdlingSubscribed || _application == null)
                return;

            _isResetDocumentBusyOnIdlingSubscribed = true;
            _application.Idling += ResetDocumentBusyOnIdling;
        }

        private void UnsubscribeResetDocumentBusyOnIdling()
        {
            if (!_isResetDocumentBusyOnIdlingSubscribed || _application == null)
                return;

            _isResetDocumentBusyOnIdlingSubscribed = false;
            _application.Idling -= ResetDocumentBusyOnIdling;
        }

        private void ResetDocumentBusyOnIdling(object sender, IdlingEventArgs e)
        {
            UnsubscribeResetDocumentBusyOnIdling();
            _isDocumentClosing = false;

            if (!_isDocumentBusy)
                return;

            var duration = DateTime.UtcNow - _documentBusySinceUtc;
            _isDocumentBusy = false;

            Logger?.LogWarning(
                "Признак занятости документа сброшен по событию Idling: событие окончания операции не " +
                $"поступило, операция прервана или завершилась ошибкой. Длительность {duration.TotalSeconds:F1} с",
                nameof(ResetDocumentBusyOnIdling));
        }

        private static void RemoveButtonFromStandardPanel()
        {
            SafeExecute.Execute(() =>
            {
                var r = ComponentManager.Ribbon;
                foreach (var rt in r.Tabs)
                {
                    foreach (var panel in rt.Panels)
                    {
                        foreach (var rb in panel.Source.Items.OfType<RibbonButton>().ToList())
                        {
                            if (rb.Id == "MODPLUS_FILTER_WINDOW_MODE")
                                panel.Source.Items.Remove(rb);
                        }
                    }
                }
            });
        }

        private static bool IsDarkTheme()
        {
#if !R2021 && !R2022
            if (Autodesk.Windows.ComponentManager.UIThemeManager != null &&
                Autodesk.Windows.ComponentManager.UIThemeManager.CurrentTheme == Autodesk.Revit.UI.UITheme.Dark)
            {
                return true;
            }
#endif
            return false;
        }

        private static string GetIconBaseUri() =>
            $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/";

        private void ApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            if (sender is UIApplication uiApp)
            {
                RevitInterop.Init(uiApp);

                _application.Idling -= ApplicationOnIdling;

                if (StartupOnRevitLoad)
                    Start();

                RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
                _isSelectionMonitorSubscribed = true;
            }
        }

        private void ControlledApplicationOnDocumentOpening(object sender, DocumentOpeningEventArgs e)
        {
            SetDocumentBusy(true, $"открытие документа {e.PathName}");
        }

        private void ControlledApplicationOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            SetDocumentBusy(false, $"документ открыт, статус {e.Status}");
        }

        private void ControlledApplicationOnDocumentSynchronizingWithCentral(
            object sender,
            DocumentSynchronizingWithCentralEventArgs e)
        {
            SetDocumentBusy(true, "синхронизация с центральным файлом");
        }

        private void ControlledApplicationOnDocumentSynchronizedWithCentral(
            object sender,
            DocumentSynchronizedWithCentralEventArgs e)
        {
            SetDocumentBusy(false, $"синхронизация завершена, статус {e.Status}");
        }

        private void ControlledApplicationOnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            _isDocumentClosing = true;
            SubscribeResetDocumentBusyOnIdling();
            Logger?.LogInfo($"Начало закрытия документа {GetDocumentTitle(e)}", nameof(ControlledApplicationOnDocumentClosing));
            Hide();
        }

        private void ControlledApplicationOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            _isDocumentClosing = false;
            if (!_isDocumentBusy)
                UnsubscribeResetDocumentBusyOnIdling();
            Logger?.LogInfo($"Документ закрыт, статус {e.Status}", nameof(ControlledApplicationOnDocumentClosed));
            NotifyFiltersAboutClosedDocument();
        }

        private static string GetDocumentTitle(DocumentClosingEventArgs e)
        {
            try
            {
                return e.Document?.Title;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void SelectionMonitorOnOnSelectionChanged(object sender, RenbeRia.Models.ElementSelectionChangedEventArgs e)
        {
            if (e.SelectedElementIds.Count <= 1)
                return;

            if (IsDocumentBusy)
                return;

            _addRibbonButtonTimer ??= CreateAddRibbonButtonTimer();

            if (_addRibbonButtonTimer.IsEnabled)
                return;

            _addRibbonButtonTimer.Start();
        }

        private System.Windows.Threading.DispatcherTimer CreateAddRibbonButtonTimer()
        {
            var timer = new System.Windows.Threading.DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Background,
                _dispatcher) { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += AddRibbonButtonTimerOnTick;
            return timer;
        }

        private void AddRibbonButtonTimerOnTick(object sender, EventArgs e)
        {
            _addRibbonButtonTimer.Stop();

            if (IsDocumentBusy)
                return;

            _addRibbonButtonAttempts++;
            RemoveButtonFromStandardPanel();
            var isAdded = AddButtonToRibbonStandardPanel();

            if (isAdded || _addRibbonButtonAttempts >= MaxAddRibbonButtonAttempts)
            {
                UnsubscribeSelectionMonitor();
                Logger?.LogInfo(
                    $"Добавление кнопки в стандартную панель ленты завершено. Кнопка добавлена: {isAdded}. " +
                    $"Количество попыток: {_addRibbonButtonAttempts}",
                    nameof(AddRibbonButtonTimerOnTick));
            }
        }

        private void UnsubscribeSelectionMonitor()
        {
            if (!_isSelectionMonitorSubscribed)
                return;

            _isSelectionMonitorSubscribed = false;
            RenbeRia.ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnOnSelectionChanged;
        }

        private bool AddButtonToRibbonStandardPanel()
        {
            var isAdded = false;

            SafeExecute.Execute(() =>
            {
                var r = ComponentManager.Ribbon;
                foreach (var rt in r.Tabs)
                {
                    foreach (var panel in rt.Panels)
                    {
                        var isExited = false;
                        foreach (var btn in panel.Source.Items.OfType<RibbonButton>())
                        {
                            if (btn.Id == "ID_BTN_FILTER_SELECTION")
                            {
                                isExited = true;
                                break;
                            }
                        }

                        if (!isExited)
                            continue;

                        string smallIconName = IsDarkTheme()
                            ? GetIconBaseUri() + "mprContextFilterWindowMode_16x16_dark.png"
                            : GetIconBaseUri() + "mprContextFilterWindowMode_16x16.png";
                        string largeIconName = IsDarkTheme()
                            ? GetIconBaseUri() + "mprContextFilterWindowMode_32x32_dark.png"
                            : GetIconBaseUri() + "mprContextFilterWindowMode_32x32.png";
                        var btnFilterWindowMode = new RibbonButton
                        {
                            Id = "MODPLUS_FILTER_WINDOW_MODE",
                            Orientation = System.Windows.Controls.Orientation.Vertical,
                            Size = RibbonItemSize.Large,
                            ShowImage = true,
                            ShowText = true,
                            Text = RenbeRia.App.RibbonBuilder.ConvertLName(Language.GetItem("h44")),
                            CommandHandler = new WindowModeCommandHandler(),
                            ToolTip = new RibbonToolTip
                            {
                                Title = RenbeRia.App.RibbonBuilder.ConvertLName(Language.GetItem("h44")),
                                Content = Language.GetPluginShortDescription(
                                    ModPlusConnector.Instance.Name, 1),
                                IsHelpEnabled = false
                            },
                            Image = new BitmapImage(new Uri(smallIconName, UriKind.RelativeOrAbsolute)),
                            LargeImage = new BitmapImage(new Uri(largeIconName, UriKind.RelativeOrAbsolute))
                        };
                        panel.Source.Items.Add(btnFilterWindowMode);
                        isAdded = true;

                        return;
                    }
                }
            });

            return isAdded;
        }

        private class WindowModeCommandHandler : System.Windows.Input.ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter)
            {
                RenbeRia.RenbeRiaEvent.Run(() =>
                    WindowModeCommand.Start(RenbeRia.ModPlus.UiApplication));
            }
        }
    }
}
