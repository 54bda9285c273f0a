/*
 * Connects a context-sensitive selection filter to Revit's startup, ribbon and document lifecycle.
 * OnStartup creates the logger and edit-mode monitor and subscribes to Idling and to the document
 * open, sync and close events. The first Idling that carries a UIApplication initializes interop,
 * may start the filter, and begins watching selection. A selection of several elements then starts
 * a 100 ms timer that places a window-mode button beside Revit's selection filter button, trying
 * at most 20 times. Document events toggle static busy and closing flags, which
 * IsRevitApiAvailable combines, and a one-shot Idling handler clears these flags if the closing
 * event never arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using RenbeRia.Abstractions;
using RenbeRia.App;
using RenbeRia.Models;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprContextFilter.Services;
using mprContextFilter.Utils;
using mprContextFilter.ViewModels;
using mprContextFilter_2026.Properties;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using RenbeRia;
using RibbonButton = Autodesk.Windows.RibbonButton;

namespace mprContextFilter
{
    /// <inheritdoc />
    public class App : IApplicationEntryPoint
    {
       
        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the dispatcher of the thread that constructs App,
        /// so the ribbon timer built later raises its ticks on that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
		
        /// <summary>
        /// Limits the number of counted insertion ticks. When the limit is reached the selection
        /// handler is detached even if no button was added, so no further attempts happen in this
        /// session.
        /// </summary>
        private const int MaxAddRibbonButtonAttempts = 20;

        /// <summary>
        /// Every setting property below reads and writes through this one static helper, using the
        /// property's own name as the key.
        /// </summary>
        private static readonly UserConfigFileUtils UserConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
        /// <summary>
        /// Holds the single filter window. A non-null value is what IsStarted reports, and the
        /// window's Closed handler sets it back to null.
        /// </summary>
        private static BackgroundWindow _backgroundWindow;

        private UIControlledApplication _application;
        private DispatcherTimer _addRibbonButtonTimer;
        /// <summary>
        /// Counts only ticks that actually tried an insertion, because ticks skipped while the
        /// document is busy return before the increment. The counter is never reset.
        /// </summary>
        private int _addRibbonButtonAttempts;
        /// <summary>
        /// These flags make subscribing and unsubscribing idempotent, so handlers are never
        /// attached twice even when several paths call the same helper.
        /// </summary>
        private bool _isSelectionMonitorSubscribed;
        private bool _isResetDocumentBusyOnIdlingSubscribed;

        /// <summary>
        /// These are static so the static IsDocumentBusy, IsDocumentClosing and IsRevitApiAvailable
        /// can read them, although only the instance event handlers write them.
        /// </summary>
        private static bool _isDocumentBusy;
        private static bool _isDocumentClosing;
        private static DateTime _documentBusySinceUtc;

        /// <summary>Журнал работы плагина</summary>
        public static LoggerService Logger { get; private set; }

        /// <summary>Монитор режима редактирования документа</summary>
        public static EditModeMonitor EditModeMonitor { get; private set; }

        /// <summary>Запускать фильтр при старте Revit</summary>
        public static bool StartupOnRevitLoad
        {
            // Reads false when no value has been stored yet.
            get => UserConfigFileUtils.GetValue(false, nameof(StartupOnRevitLoad));
            set => UserConfigFileUtils.SetValue(value, nameof(StartupOnRevitLoad));
        }

        /// <summary>Использовать активацию фильтра при одновременном нажатии клавиши CTRL и кнопки мыши</summary>
        public static bool UseCtrlAndMouse
        {
            get => UserConfigFileUtils.GetValue(false, nameof(UseCtrlAndMouse));
            set => UserConfigFileUtils.SetValue(value, nameof(UseCtrlAndMouse));
        }

        /// <summary>Активация фильтра многократным нажатием одной клавиши</summary>
        public static bool UseKeySequence
        {
            // Reads true by default. Of the three activation modes, this is the only one enabled
            // before the user changes settings.
            get => UserConfigFileUtils.GetValue(true, nameof(UseKeySequence));
            set => UserConfigFileUtils.SetValue(value, nameof(UseKeySequence));
        }

        /// <summary>Не закрывать контекстную панель фильтра после выполнения действия</summary>
        public static bool NotCloseAfterAction
        {
            get => UserConfigFileUtils.GetValue(false, nameof(NotCloseAfterAction));
            set => UserConfigFileUtils.SetValue(value, nameof(NotCloseAfterAction));
        }

        /// <summary>Последовательность клавиш для активации</summary>
        public static string KeqSequence
        {
            get
            {
                // An empty or whitespace stored value falls back to "F,F" on every read. Clearing
                // the setting therefore brings the default back, while the setter still stores
                // whatever it is given.
                var keqSequence = UserConfigFileUtils.GetValue(nameof(KeqSequence));
                if (string.IsNullOrWhiteSpace(keqSequence))
                    keqSequence = "F,F";
                return keqSequence;
            }
            set => UserConfigFileUtils.SetValue(value, nameof(KeqSequence));
        }

        /// <summary>Комбинация клавиш (например Ctrl+E, Shift+F, Ctrl+Shift+G) будет работать только на вкладке Главная</summary> 
        public static bool UseKeyCombination
        {
            get => UserConfigFileUtils.GetValue(false, nameof(UseKeyCombination));
            set => UserConfigFileUtils.SetValue(value, nameof(UseKeyCombination));
        }

        /// <summary>Комбинация клавиш для активации</summary>
        public static string KeyCombination
        {
            get
            {
                // Uses the same fallback as KeqSequence: a blank stored value reads as "Shift+F".
                var keyCombination = UserConfigFileUtils.GetValue(nameof(KeyCombination));
                if (string.IsNullOrWhiteSpace(keyCombination))
                    keyCombination = "Shift+F";
                return keyCombination;
            }
            set => UserConfigFileUtils.SetValue(value, nameof(KeyCombination));
        }

        /// <summary>Проверка запущен ли фильтр</summary>
        public static bool IsStarted => _backgroundWindow != null;

        /// <summary>Признак длительной синхронной операции в текущем документе</summary>
        public static bool IsDocumentBusy => _isDocumentBusy;

        /// <summary>Признак закрытия текущего документа</summary>
        public static bool IsDocumentClosing => _isDocumentClosing;

        /// <summary>Проверяет, можно ли безопасно читать данные документа/UI API</summary>
        public static bool IsRevitApiAvailable => !_isDocumentBusy && !_isDocumentClosing && RevitInterop.IsDocumentAvailable;

        /// <summary>Запуск фильтра на основе контекста</summary>
        public static void Start()
        {
            try
            {
                // While a window exists, further Start calls only log a warning, which keeps a
                // single filter window.
                if (_backgroundWindow != null)
                {
                    Logger?.LogWarning("Пропущен запуск фильтра: фильтр уже запущен", nameof(Start));
                    return;
                }

                _backgroundWindow = new BackgroundWindow();
                // Whether Stop or something else closes the window, the field returns to null, so
                // IsStarted becomes false and a later Start can build a new window.
                _backgroundWindow.Closed += (_, _) => _backgroundWindow = null;
                // The handle of Revit's main window is looked up and set as the owner of the WPF
                // window. The resolved handle is also stored on the window.
                var winHandle = new WindowHandleSearch(RevitInterop.UiApplication.MainWindowHandle);
                winHandle.SetAsOwner(_backgroundWindow);
                _backgroundWindow.OwnerWindowHandle = winHandle.Handle;
                // EditModeMonitor is created in OnStartup, so Start relies on OnStartup having run
                // first. Stop stops the monitor again.
                EditModeMonitor.Start();
                Logger?.LogInfo(
                    $"Фильтр запущен. Ctrl и мышь: {UseCtrlAndMouse}, последовательность клавиш: {UseKeySequence} ({KeqSequence}), комбинация клавиш: {UseKeyCombination} ({KeyCombination})",
                    nameof(Start));
            }
            catch (Exception exception)
            {
                // Errors are both logged and shown to the user, and they do not propagate to the
                // caller.
                Logger?.Log(exception, ResultItemType.Error, nameof(Start));
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        /// <summary>Завершение плагина</summary>
        public static void Stop()
        {
            try
            {
                // Close raises the window's Closed handler, which clears _backgroundWindow. When
                // the filter is not running, only the stop message is logged.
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

        // Запуск
        /// <inheritdoc />
        public void OnStartup(UIControlledApplication application)
        {
            SafeExecute.Execute(() =>
            {
                Logger = new LoggerService(ModPlusConnector.Instance.Name);
                Logger.LogInfo("Плагин загружен. Revit 2026", nameof(OnStartup));
                _application = application;
                // OnStartup receives no UIApplication, so the setup that needs one waits for the
                // first Idling, whose sender supplies it.
                _application.Idling += ApplicationOnIdling;

                var controlledApplication = _application.ControlledApplication;
                // Opening and Opened, and Synchronizing and Synchronized, each bracket a busy
                // period through SetDocumentBusy. Closing and Closed bracket the closing flag.
                controlledApplication.DocumentOpening += ControlledApplicationOnDocumentOpening;
                controlledApplication.DocumentOpened += ControlledApplicationOnDocumentOpened;
                controlledApplication.DocumentSynchronizingWithCentral += ControlledApplicationOnDocumentSynchronizingWithCentral;
                controlledApplication.DocumentSynchronizedWithCentral += ControlledApplicationOnDocumentSynchronizedWithCentral;
                controlledApplication.DocumentClosing += ControlledApplicationOnDocumentClosing;
                controlledApplication.DocumentClosed += ControlledApplicationOnDocumentClosed;

                // Created last. Start and Stop use it only after startup has finished.
                EditModeMonitor = new EditModeMonitor();
            });
        }

        /// <inheritdoc />
        public void OnShutdown(UIControlledApplication application)
        {
            SafeExecute.Execute(() =>
            {
                // Setting the closing flag first makes IsRevitApiAvailable report false for the
                // rest of the teardown.
                _isDocumentClosing = true;
                UnsubscribeSelectionMonitor();
                UnsubscribeResetDocumentBusyOnIdling();
                // Detaching and stopping the timer keeps a pending tick from touching the ribbon
                // after shutdown.
                if (_addRibbonButtonTimer != null)
                {
                    _addRibbonButtonTimer.Tick -= AddRibbonButtonTimerOnTick;
                    _addRibbonButtonTimer.Stop();
                    _addRibbonButtonTimer = null;
                }

                // Unsubscribes from the events of the application passed in, which are the same
                // handlers attached in OnStartup.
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
        }

        /// <summary>Сокрытие контекстной панели</summary>
        public static void Hide()
        {
            // This only acts when the window's DataContext is a ContextModeViewModel. When the
            // filter is not started, it does nothing.
            if (_backgroundWindow?.DataContext is ContextModeViewModel contextModeViewModel)
            {
                // Если панель скрывается принудительно, то следует обнулить запланированное для неё действие
                contextModeViewModel.IsShowed = false;
            }
        }

        private static void NotifyFiltersAboutClosedDocument()
        {
            // Both the context window and the window-mode window may carry a FilterViewModel. Each
            // one is notified on its own, and a window that is missing is skipped.
            if (_backgroundWindow?.DataContext is FilterViewModel filterViewModel)
                filterViewModel.OnDocumentClosed();

            if (WindowModeCommand.Win?.DataContext is FilterViewModel windowModeFilterViewModel)
                windowModeFilterViewModel.OnDocumentClosed();
        }

        /// <summary>
        /// Starting a busy period records a UTC timestamp and arms the Idling fallback. Ending one
        /// computes the duration only if the flag is still set. Example: if Opened arrives 12.3 s
        /// after Opening, the log shows "12.3". If Idling already cleared the flag, the log shows
        /// "0.0".
        /// </summary>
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
                var duration = _isDocumentBusy ? DateTime.UtcNow - _documentBusySinceUtc : TimeSpan.Zero;
                _isDocumentBusy = false;
                UnsubscribeResetDocumentBusyOnIdling();
                Logger?.LogInfo($"Окончание длительной операции: {reason}. Длительность {duration.TotalSeconds:F1} с", nameof(SetDocumentBusy));
            }
        }

        // Событие окончания операции может не прийти, поэтому следующий Idling сбрасывает признаки
        // занятости и закрытия документа.
        private void SubscribeResetDocumentBusyOnIdling()
        {
            // Does nothing before OnStartup has stored the application, and does nothing when
            // already subscribed.
            if (_isResetDocumentBusyOnIdlingSubscribed || _application == null)
                return;

            _isResetDocumentBusyOnIdlingSubscribed = true;
            _application.Idling += ResetDocumentBusyOnIdling;
        }

        private void UnsubscribeResetDocumentBusyOnIdling()
        {
            // The mirror guard. Because of it, the Closed and busy-end paths can both call this
            // method without an error.
            if (!_isResetDocumentBusyOnIdlingSubscribed || _application == null)
                return;

            _isResetDocumentBusyOnIdlingSubscribed = false;
            _application.Idling -= ResetDocumentBusyOnIdling;
        }

        /// <summary>
        /// A one-shot handler: it removes itself first, so it runs for only one Idling after being
        /// armed.
        /// </summary>
        private void ResetDocumentBusyOnIdling(object sender, IdlingEventArgs e)
        {
            UnsubscribeResetDocumentBusyOnIdling();
            // The closing flag is always cleared here. The busy flag is cleared, with a warning,
            // only if it is still set.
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

        /// <summary>Удаляет кнопку из стандартной вкладки ленты Revit</summary>
        private static void RemoveButtonFromStandardPanel()
        {
            // Clears any earlier copy of the window-mode button from every panel of every tab
            // before each insertion, so repeated ticks do not leave duplicates.
            SafeExecute.Execute(() =>
            {
                var ribbonControl = ComponentManager.Ribbon;
                foreach (var ribbonTab in ribbonControl.Tabs)
                {
                    foreach (var ribbonPanel in ribbonTab.Panels)
                    {
                        // ToList takes a snapshot, so buttons can be removed from Items while
                        // looping without breaking the enumeration.
                        foreach (var btn in ribbonPanel.Source.Items.OfType<RibbonButton>().ToList())
                        {
                            if (btn.Id == "MODPLUS_FILTER_WINDOW_MODE")
                                ribbonPanel.Source.Items.Remove(btn);
                        }
                    }
                }
            });
        }

        /// <summary>Определяет, включена ли тёмная тема Revit</summary>
        private static bool IsDarkTheme()
        {
            // The theme is checked when the button is built. A theme change after insertion does
            // not swap the icons.
            return UIThemeManager.CurrentTheme == UITheme.Dark;
        }

        /// <summary>
        /// A pack URI base into this assembly's Resources folder. The icon paths append a resource
        /// property name plus ".png", so those names must match the image file names.
        /// </summary>
        private static string GetIconBaseUri() => "pack://application:,,,/mprContextFilter_2026;component/Resources/";
        
        /// <summary>Добавляет кнопку запуска фильтра в панель Стандартные вкладки Изменение</summary>
        /// <returns>Признак добавления кнопки в панель Revit</returns>
        private bool AddButtonToRibbonStandardPanel()
        {
            // Captured by the lambda. It becomes true only after a button has been added to the
            // ribbon.
            var isAdded = false;
            SafeExecute.Execute(() =>
            {
                var ribbonControl = ComponentManager.Ribbon;
                foreach (var ribbonTab in ribbonControl.Tabs)
                {
                    foreach (var ribbonPanel in ribbonTab.Panels)
                    {
                        // The target panel is identified by containing Revit's selection filter
                        // button id, not by tab or panel caption.
                        var isSelectionPanel = false;
                        foreach (var ribbonItem in ribbonPanel.Source.Items.OfType<RibbonButton>())
                        {
                            if (ribbonItem.Id == "ID_BTN_FILTER_SELECTION")
                            {
                                isSelectionPanel = true;
                                break;
                            }
                        }

                        if (!isSelectionPanel)
                            continue;

                        // Определяем тему Revit и выбираем соответствующую иконку
                        var iconUri = IsDarkTheme()
                            ? $"{GetIconBaseUri()}{nameof(Resources.mprContextFilterWindowMode_16x16_dark)}.png"
                            : $"{GetIconBaseUri()}{nameof(Resources.mprContextFilterWindowMode_16x16)}.png";

                        var largeIconUri = IsDarkTheme()
                            ? $"{GetIconBaseUri()}{nameof(Resources.mprContextFilterWindowMode_32x32_dark)}.png"
                            : $"{GetIconBaseUri()}{nameof(Resources.mprContextFilterWindowMode_32x32)}.png";

                        // The id must match the one RemoveButtonFromStandardPanel searches for, or
                        // the removal and re-add cycle would duplicate buttons.
                        var buttonData = new RibbonButton
                        {
                            Id = "MODPLUS_FILTER_WINDOW_MODE",
                            Orientation = System.Windows.Controls.Orientation.Vertical,
                            Size = RibbonItemSize.Large,
                            ShowImage = true,
                            ShowText = true,
                            Text = RibbonBuilder.ConvertLName(Language.GetItem("h44")),
                            CommandHandler = new WindowModeCommandHandler(),
                            ToolTip = new RibbonToolTip
                            {
                                Title = RibbonBuilder.ConvertLName(Language.GetItem("h44")),
                                Content = Language.GetPluginShortDescription(ModPlusConnector.Instance.Name, 1),
                                IsHelpEnabled = false
                            },
                            Image = new BitmapImage(new Uri(iconUri, UriKind.RelativeOrAbsolute)),
                            LargeImage = new BitmapImage(new Uri(largeIconUri, UriKind.RelativeOrAbsolute))
                        };
                        // The button goes at the end of the first matching panel. The following
                        // return ends the whole lambda, so at most one panel receives it.
                        ribbonPanel.Source.Items.Add(buttonData);
                        isAdded = true;
                        return;
                    }
                }
            });

            // Returns false when no panel contains the selection filter button, and that case
            // leads to another attempt on the next selection.
            return isAdded;
        }

        private void ApplicationOnIdling(object sender, IdlingEventArgs e)
        {
            // If the sender is not a UIApplication, the handler stays subscribed and tries again
            // on the next Idling.
            if (sender is UIApplication uiApplication)
            {
                RevitInterop.Init(uiApplication);

                // Removing the handler right after initialization makes interop setup, optional
                // autostart and the selection subscription happen only once.
                _application.Idling -= ApplicationOnIdling;
                if (StartupOnRevitLoad)
                    Start();

                // Ribbon insertion is put off until a multi-element selection occurs, and this
                // subscription is what triggers it.
                ModPlus.SelectionMonitor.OnSelectionChanged += SelectionMonitorOnOnSelectionChanged;
                _isSelectionMonitorSubscribed = true;
            }
        }

        private void ControlledApplicationOnDocumentOpening(object sender, DocumentOpeningEventArgs e)
        {
            // The document path is written into the busy reason for the log.
            SetDocumentBusy(true, $"открытие документа {e.PathName}");
        }

        private void ControlledApplicationOnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            SetDocumentBusy(false, $"документ открыт, статус {e.Status}");
        }

        private void ControlledApplicationOnDocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
        {
            SetDocumentBusy(true, "синхронизация с центральным файлом");
        }

        private void ControlledApplicationOnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs e)
        {
            SetDocumentBusy(false, $"синхронизация завершена, статус {e.Status}");
        }

        private void ControlledApplicationOnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // The closing flag is set and the Idling fallback is armed in case Closed does not
            // arrive. Hide clears any action scheduled for the context panel.
            _isDocumentClosing = true;
            SubscribeResetDocumentBusyOnIdling();
            Logger?.LogInfo($"Начало закрытия документа {GetDocumentTitle(e)}", nameof(ControlledApplicationOnDocumentClosing));
            Hide();
        }

        private void ControlledApplicationOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // The fallback is disarmed only when the document is not busy. Otherwise it stays
            // armed, so the next Idling can still clear a busy flag left set.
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
                // Reading the title is wrapped because the value is used only for logging. Any
                // exception yields an empty string instead of interrupting the close.
                return e.Document?.Title;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void SelectionMonitorOnOnSelectionChanged(object sender, ElementSelectionChangedEventArgs e)
        {
            // Selections of zero or one element are ignored, so only a selection of several
            // elements can lead to button insertion.
            if (e.SelectedElementIds.Count <= 1)
                return;

            // Пока документ занят длительной операцией, кнопку в ленту не добавляем
            if (IsDocumentBusy)
                return;

            // The timer is created once and reused for all later attempts.
            _addRibbonButtonTimer ??= CreateAddRibbonButtonTimer();
            // A running timer is not restarted, so selection changes within the 100 ms window do
            // not queue extra attempts.
            if (_addRibbonButtonTimer.IsEnabled)
                return;

            _addRibbonButtonTimer.Start();
        }

        private DispatcherTimer CreateAddRibbonButtonTimer()
        {
            var timer = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };

            timer.Tick += AddRibbonButtonTimerOnTick;
            return timer;
        }

        private void AddRibbonButtonTimerOnTick(object sender, EventArgs e)
        {
            // Each start produces a single tick. Stopping first means the next attempt requires
            // another selection of several elements.
            _addRibbonButtonTimer.Stop();

            // Открытие и синхронизация могут завершиться после первого Idling, поэтому пока документ занят,
            // работа с лентой не выполняется.
            if (IsDocumentBusy)
                return;

            // Example: if no matching panel is ever found, the 20th counted tick reaches the limit
            // and detaches the selection handler for good.
            _addRibbonButtonAttempts++;
            RemoveButtonFromStandardPanel();
            var isAdded = AddButtonToRibbonStandardPanel();
            // Success also detaches the handler, so after this point neither outcome leads to
            // further ribbon work.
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
            // The flag keeps this safe to call from both the tick handler and OnShutdown.
            if (!_isSelectionMonitorSubscribed)
                return;

            _isSelectionMonitorSubscribed = false;
            ModPlus.SelectionMonitor.OnSelectionChanged -= SelectionMonitorOnOnSelectionChanged;
        }

        /// <summary>Запуск фильтра из ленты</summary>
        private class WindowModeCommandHandler : ICommand
        {
            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <inheritdoc />
            public void Execute(object parameter)
            {
                // The parameter is ignored. The stored ModPlus.UiApplication is passed to
                // WindowModeCommand.Start through RenbeRiaEvent.Run.
                RenbeRiaEvent.Run(() => WindowModeCommand.Start(ModPlus.UiApplication));
            }
        }
    }
}
