/*
 * Runs the warning viewer window. The constructor loads the user's settings and builds the
 * exception, filter and colorize helpers, with the filter sharing the FailureMessages and
 * FailureMessageCategories collections. Refresh refills both collections from the active document
 * and re-applies the filter. It runs from the refresh command, after every added exception and
 * after each deletion. Commands turn a clicked row (an element, a warning or a group) into element
 * ids through GetElementIds. OnClosed saves the settings and may restore the recoloured graphics.
 */
namespace mprWarningViewer.ViewModels
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using mprWarningViewer.Models;
    using mprWarningViewer.Services;
    using RenbeRia;

    /// <summary>
    /// Контекст главного окна: предупреждения модели по группам, их фильтр и исключения, показ, раскраска и
    /// удаление их элементов. Настройки хранятся в настройках плагина пользователя
    /// </summary>
    public class MainContext : ObservableObject
    {
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// The settings are read in the constructor and written back only in OnClosed.
        /// </summary>
        private readonly UserSettingsService _userSettingsService = new UserSettingsService(ModPlusConnector.Instance.Name);

        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="uiApplication">Revit</param>
        public MainContext(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            Settings = _userSettingsService.Get<Settings>();
            ExceptionContext = new ExceptionContext(Settings.ExceptionFilterData);
            // Adding an exception rereads the warnings, so the excluded ones leave the list at
            // once.
            ExceptionContext.ExceptionAdded += (_, _) => Refresh();
            // The filter holds these exact collection instances. Read clears and refills them
            // rather than replacing them, so the filter keeps working on the same objects.
            FilterContext = new FilterContext(FailureMessages, FailureMessageCategories);
            ColorizeService = new ColorizeService(Settings);
        }

        /// <summary>Настройки</summary>
        public Settings Settings { get; }

        /// <summary>Исключения</summary>
        public ExceptionContext ExceptionContext { get; }

        /// <summary>Фильтр по тексту предупреждений</summary>
        public FilterContext FilterContext { get; }

        /// <summary>Раскраска элементов на активном виде</summary>
        public ColorizeService ColorizeService { get; }

        /// <summary>Предупреждения</summary>
        public ObservableCollection<FailureMessageWrapper> FailureMessages { get; } = new ObservableCollection<FailureMessageWrapper>();

        /// <summary>Группы предупреждений</summary>
        public ObservableCollection<FailureMessageCategory> FailureMessageCategories { get; } = new ObservableCollection<FailureMessageCategory>();

        /// <summary>Перечитать предупреждения</summary>
        public ICommand RefreshCommand => new RelayCommand(() => SafeExecute.Execute(Refresh));

        /// <summary>Выбрать и показать элементы (элемента, предупреждения или группы)</summary>
        public ICommand ShowElementsCommand => new RelayCommand<object>(item => SafeExecute.Execute(() =>
        {
            // An item of any other type yields an empty list, and nothing is selected or shown.
            var ids = GetElementIds(item);
            if (ids.Count == 0)
                return;
            _uiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
            _uiApplication.ActiveUIDocument.ShowElements(ids);
        }));

        /// <summary>Раскрасить элементы на активном виде или вернуть их графику</summary>
        public ICommand ColorizeCommand => new RelayCommand<object>(
            item => RenbeRiaEvent.Run(() => SafeExecute.Execute(() => ColorizeService.Toggle(GetElementIds(item)))),
            _ => ColorizeService.IsColorizeAvailable);

        /// <summary>Исключить предупреждения с текстом и видом этого</summary>
        public ICommand AddExceptionCommand => new RelayCommand<FailureMessageWrapper>(message =>
            ExceptionContext.AddExceptionCommand.Execute(new ExceptionItem(message.Description, message.FailureDefinitionId.Guid)));

        /// <summary>Удалить элемент</summary>
        public ICommand DeleteElementCommand => new RelayCommand<FailingElementWrapper>(element => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            var document = _uiApplication.ActiveUIDocument.Document;
            ColorizeService.Forget(document, element.Id);
            DeleteService.Delete(element.Id, document, element);
            // The deleted element changes the model's warnings, so the lists are rebuilt rather
            // than patched.
            Refresh();
        })));

        /// <summary>Удалить выбранные элементы</summary>
        public ICommand DeleteElementsCommand => new RelayCommand<IList>(elements => RenbeRiaEvent.Run(() => SafeExecute.Execute(() =>
        {
            var document = _uiApplication.ActiveUIDocument.Document;
            foreach (var element in elements.OfType<FailingElementWrapper>())
                ColorizeService.Forget(document, element.Id);
            // Every selected item is passed to the delete, while only element wrappers were
            // forgotten by the colorize service above.
            DeleteService.Delete(elements.Cast<object>().ToList(), document);
            Refresh();
        })));

        /// <summary>
        /// Перечитать предупреждения активного документа и применить фильтр
        /// </summary>
        public void Refresh()
        {
            // Read clears both collections first, so wrappers held before this call no longer
            // belong to the lists.
            WarningsService.Read(_uiApplication.ActiveUIDocument.Document, ExceptionContext, FailureMessages, FailureMessageCategories);
            // The lists were rebuilt, so the filters are loaded again before being applied to the
            // new items.
            FilterContext.LoadFilters();
            FilterContext.ApplyFilter();
        }

        /// <summary>
        /// Окно закрыто: сохранить настройки, вернуть графику раскрашенных элементов, если так задано
        /// </summary>
        public void OnClosed()
        {
            _userSettingsService.Set(Settings);
            // Settings are saved in every case, while the graphics are restored only when
            // RestoreOgs is set.
            if (Settings.RestoreOgs)
                RenbeRiaEvent.Run(() => SafeExecute.Execute(ColorizeService.RestoreAll));
        }

        /// <summary>
        /// A group gives only the elements of its visible warnings, each once. For warnings A with
        /// ids {1,2} and B with {2,3}, hiding B gives {1,2}, and showing both gives {1,2,3}. A
        /// warning gives all its elements, which its constructor already made distinct.
        /// </summary>
        private static List<ElementId> GetElementIds(object item) => item switch
        {
            FailingElementWrapper element => new List<ElementId> { element.Id },
            FailureMessageWrapper message => message.Elements.Select(e => e.Id).ToList(),
            FailureMessageCategory category => category.FailureMessageWrappers.Where(m => m.IsVisible).SelectMany(m => m.Elements).Select(e => e.Id).Distinct().ToList(),
            _ => new List<ElementId>()
        };
    }
}
