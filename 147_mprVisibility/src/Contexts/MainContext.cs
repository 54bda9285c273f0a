/*
 * Holds the single plugin-wide state for the dockable panel: the settings, the registration
 * checker and a fixed list of tab contexts, at most one of them selected. It subscribes to Revit's
 * view-activated and document-changed events and to the theme-changed event. Between calls it
 * remembers the document hash, view type and view template id, and it forwards each change to the
 * selected tab so that tab can rebuild or refresh. A timer rechecks registration every five
 * minutes on the UI dispatcher while a non-empty tab is selected and the pane is shown. The first
 * read of Instance creates the object and attaches all these handlers.
 */
using Autodesk.Windows;

namespace mprVisibility.Contexts;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;
using UI;
using static RenbeRia.ModPlus;

/// <summary>Основной контекст плагина</summary>
internal class MainContext : ObservableObject
{
    /// <summary>
    /// Built on BuiltInCategory.INVALID and used to select the modified ids that IsEmptyElement
    /// then tests.
    /// </summary>
    private readonly ElementCategoryFilter _noCategoryFilter;
    private readonly DockablePaneId _dockablePaneId;
    private readonly System.Timers.Timer _registrationCheckTimer;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Hash of the last processed document, 0 when there was none; a different value makes
    /// ProcessView report a new document.
    /// </summary>
    private int _currentDocHash;
    /// <summary>
    /// Updated on every document change, so ApplicationOnDocumentChanged always compares against
    /// the template it saw last.
    /// </summary>
    private ElementId _currentViewTemplateId;
    private ViewType _currentViewType;
    private static MainContext _instance;
    private BasePartContext _partContext;
    private string _currentViewName;

    /// <summary>Initializes a new instance of the <see cref="MainContext"/> class.</summary>
    private MainContext()
    {
        _dockablePaneId = new DockablePaneId(PanelRegistration.PanelGuid);
        // Revit's main window dispatcher is preferred so that timer callbacks can be marshalled to
        // the UI thread; otherwise the constructing thread's dispatcher is used, and
        // Dispatcher.FromThread returns null when that thread has none.
        _dispatcher = HwndSource.FromHwnd(ComponentManager.ApplicationWindow)?.Dispatcher
                      ?? Dispatcher.FromThread(Thread.CurrentThread);
        _currentDocHash = UiApplication.ActiveUIDocument?.Document?.GetHashCode() ?? 0;
        _currentViewType = UiApplication.ActiveUIDocument?.ActiveGraphicalView?.ViewType ?? ViewType.Undefined;

        SettingsContext = new SettingsContext();

        // Order matters: First() below selects EmptyPartContext, so the panel starts with no
        // active tab and sends no registration check or statistic.
        PartContexts = new List<BasePartContext>(6)
        {
            new EmptyPartContext(),
            new CategoriesPartContext(),
            new LinksPartContext(),
            new CadLinksPartContext(),
            new WorksetsPartContext(),
            new PointCloudsPartContext()
        };
        UiApplication.ViewActivated += UiApplicationOnViewActivated;
        UiApplication.Application.DocumentChanged += ApplicationOnDocumentChanged;
        ThemeChanged += ModPlusOnThemeChanged;
        _noCategoryFilter = new ElementCategoryFilter(BuiltInCategory.INVALID);
        CurrentViewName = UiApplication.ActiveUIDocument?.ActiveGraphicalView?.Name;
        RegistrationContext = new RegistrationContext();

        _registrationCheckTimer = new System.Timers.Timer();
        _registrationCheckTimer.AutoReset = true;
        // 5 × 60 × 1000 = 300000 ms; with AutoReset the timer keeps firing on thread-pool threads,
        // which is why CheckIsFullVersion goes through the dispatcher.
        _registrationCheckTimer.Interval = 5 * 60 * 1000; // 5 min
        _registrationCheckTimer.Elapsed += RegistrationCheckTimerOnElapsed;
        _registrationCheckTimer.Start();
        PartContext = PartContexts.First();
    }

    /// <summary>
    /// Created lazily on first access, without locking.
    /// </summary>
    public static MainContext Instance => _instance ?? (_instance = new MainContext());

    public RegistrationContext RegistrationContext { get; }

    public SettingsContext SettingsContext { get; }

    public List<BasePartContext> PartContexts { get; }

    public BasePartContext PartContext
    {
        get => _partContext;
        set
        {
            // Reselecting the current tab does nothing, so neither the slide nor the registration
            // check is repeated.
            if (_partContext == value)
                return;
            _partContext = value;
            OnPropertyChanged();

            // Только один часть контекста может быть выбранным
            foreach (var context in PartContexts)
            {
                if (context == value)
                    continue;
                context.IsSelected = false;
            }

            if (value != null)
            {
                value.IsSelected = true;
                // Calls SlideOut on the new tab's control, except when that control is
                // WorksetsControl.
                if (value.Control is IPartControl control && control is not WorksetsControl)
                    control.SlideOut();
            }

            // Проверяем регистрацию и отправляем статистику, если выбрана не пустая вкладка
            if (!IsEmptyContext(value))
            {
                RegistrationContext.CheckRegistration();
                Statistic.SendCommandStarting(ModPlusConnector.Instance);
            }
        }
    }

    public string CurrentViewName
    {
        get => _currentViewName;
        set
        {
            if (_currentViewName == value)
                return;
            _currentViewName = value;
            OnPropertyChanged();
        }
    }

    public ICommand RefreshCurrentPartContextCommand
    {
        get
        {
            // CanExecute is false while no tab is selected.
            return new RelayCommand(
                () => SafeExecute.Execute(() => PartContext.Refresh()),
                _ => PartContext != null);
        }
    }

    public ICommand EditSettingsCommand
    {
        get
        {
            return new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    // The behaviour is captured before the modal dialog so the tab is refreshed
                    // only when that setting actually changed.
                    var oldBehaviorValue = SettingsContext.ViewWithTemplateBehavior;

                    var settingsWindow = new SettingsWindow
                    {
                        DataContext = SettingsContext
                    };
                    ShowModal(settingsWindow);

                    if (oldBehaviorValue != SettingsContext.ViewWithTemplateBehavior
                        && PartContext is { } partContext)
                        partContext.Refresh();
                }));
        }
    }

    public void SlideOutCurrentControl()
    {
        if (PartContext is { } partContext
            && partContext.Control is IPartControl control)
            control.SlideOut();
    }

    public void ProcessView(View view)
    {
        // Nothing happens until a tab is selected, or when no view is given.
        if (PartContext == null)
            return;

        if (view == null)
            return;

        CurrentViewName = view.Name;
        // Documents are compared by GetHashCode; a view without a document gives 0, the same as
        // the startup value when no document is open.
        int currentDocHash = view.Document?.GetHashCode() ?? 0;
        var isNewDoc = _currentDocHash != currentDocHash;
        _currentDocHash = currentDocHash;
        _currentViewTemplateId = view.ViewTemplateId;
        // The old view type is compared before it is overwritten at the end, so the selected tab
        // learns whether the type changed.
        var viewTypeChanged = _currentViewType != view.ViewType;
        // The tab is found by its IsSelected flag, which the PartContext setter keeps in step with
        // PartContext.
        var context = PartContexts.FirstOrDefault(c => c.IsSelected);
        context?.OnViewChanged(isNewDoc, viewTypeChanged);
        _currentViewType = view.ViewType;
    }

    private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        ProcessView(e.CurrentActiveView);
    }

    private void ApplicationOnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
    {
        // Stops at the first modified element that counts as empty; the flag then makes the tab
        // refresh visibility.
        var hasEmptyElement = false;
        foreach (var elementId in e.GetModifiedElementIds(_noCategoryFilter))
        {
            if (IsEmptyElement(UiApplication.ActiveUIDocument.Document.GetElement(elementId)))
            {
                hasEmptyElement = true;
                break;
            }
        }

        // Доп. категория для отслеживания: виды (для шаблонов)
        ElementCategoryFilter catSource = new ElementCategoryFilter(BuiltInCategory.OST_Views);

        // Any modified view element is treated as template-related and is passed on together with
        // the template comparison.
        var sourceChanged = e.GetModifiedElementIds(catSource).Count > 0;

        // Проверяем не был ли изменен шаблон вида
        // Механизм выбира таков, что приходится делать через переменную _currentViewTemplateId 
        // (при любом изменении документа это сравнение производится)
        // т.к. изменения в шаблоне не являются изменениями в текущем виде
        var viewTemplateChanged = _currentViewTemplateId !=
                                  UiApplication.ActiveUIDocument.ActiveGraphicalView.ViewTemplateId;
        _currentViewTemplateId = UiApplication.ActiveUIDocument.ActiveGraphicalView.ViewTemplateId;

        // Only the current tab is notified.
        if (PartContext is { } partContext)
        {
            partContext.OnDocumentModified(e, hasEmptyElement, viewTemplateChanged || sourceChanged);
        }
    }

    private bool IsEmptyElement(Element element)
    {
        try
        {
            // An element counts as empty only when it has no category, location, level, owner view
            // or name; if reading any of these throws, it counts as not empty.
            if (element.Category == null && element.Location == null && element.LevelId == ElementId.InvalidElementId &&
                element.OwnerViewId == ElementId.InvalidElementId && string.IsNullOrEmpty(element.Name))
                return true;
            return false;
        }
        catch
        {
            return false;
        }
    }

    private void RegistrationCheckTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        CheckIsFullVersion();
    }

    /// <summary>Проверяет регистрацию, если панель плагина отображается</summary>
    private void CheckIsFullVersion()
    {
        try
        {
            // Skipped while the empty tab is selected; this test runs on the timer thread, and the
            // pane test runs on the UI dispatcher.
            if (IsEmptyContext())
                return;
            _dispatcher.Invoke(() =>
            {
                // The pane is looked up and tested through the dispatcher; any exception,
                // including one from Invoke, is swallowed, so the timer keeps firing.
                if (UiApplication.GetDockablePane(_dockablePaneId) is { } pane &&
                    pane.IsShown())
                    RegistrationContext.CheckRegistration();
            });
        }
        catch (Exception)
        {
            // do nothing
        }
    }

    private void ModPlusOnThemeChanged(object sender, EventArgs e)
    {
        // Every tab is restyled, not just the selected one.
        foreach (var partContext in PartContexts)
        {
            partContext.ChangeTheme();
        }
    }

    /// <summary>
    /// Проверяет является ли текущий контекст - пустым.
    /// Используется для определения необходимости запуска функций,
    /// связанных с обновлением или сбором других данных.
    /// </summary>
    /// <returns>Результат проверки</returns>
    private bool IsEmptyContext()
    {
        // Compares Name with the literal "EmptyPartContext", so any tab whose Name returns that
        // string counts as empty.
        return PartContext == null
               || PartContext.Name == nameof(EmptyPartContext);
    }

    /// <summary>
    /// Проверяет является ли текущий контекст - пустым.
    /// Используется для определения необходимости запуска функций,
    /// связанных с обновлением или сбором других данных.
    /// </summary>
    /// <returns>Результат проверки</returns>
    private bool IsEmptyContext(BasePartContext partContext)
    {
        // Same test as the parameterless overload, applied to the context passed in, which the
        // PartContext setter uses on the new value.
        return partContext == null
               || partContext.Name == nameof(EmptyPartContext);
    }
}
