using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using dalnoRex.Abstractions;
using dalnoRex.Extensions;
using dalnoRex.Models;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Create;
using dalnoRex.Services;
using dalnoRex.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using System.Windows.Input;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// Базовый класс для контекста вкладки "Создание параметров"
    /// </summary>
    public abstract class BaseCreateContext : BasePartContext, IPartContext
    {
        /// <summary>
        /// Сохранение настроек в файл
        /// </summary>
        protected abstract void SavePreset();

        /// <summary>
        /// Загрузка настроек из файла
        /// </summary>
        protected abstract void LoadPreset();

        /// <summary>
        /// Экспорт параметров в Excel
        /// </summary>
        protected abstract void ExportToExcel();

        /// <summary>
        /// Импорт параметров из Excel
        /// </summary>
        protected abstract void ImportFromExcel();

        /// <summary>
        /// Инициализация нового экземпляра <see cref="BaseCreateContext"/> класса
        /// </summary>
        /// <param name="mainContext">Основной контекст</param>
        protected BaseCreateContext(MainContext mainContext)
            : base(mainContext)
        {
             // The UIApplication is captured once here. RefillCurrentDocumentParameters later
             // reads the active document through it each time, so it sees whichever document is
             // active at that moment.
             UiApplication = RenbeRia.ModPlus.UiApplication;

            // Контекст пресетов
            PresetsContext = new PresetsContext();

            // The list is created empty and filled only by RefillCurrentDocumentParameters, which
            // Initialize calls, so it stays empty until the tab is initialized.
            CurrentDocumentParameters = new List<ParameterElement>();
            ParameterFactory = new ParameterFactory();
            // Group models are built once per context. GuessGroup can only pick a group that is in
            // this list.
            ParameterGroups = ParameterFactory.GetParameterGroupModels(true).ToList();
            ParameterDataTypes = ParameterFactory.GetParameterDataTypeModels().ToList();

            // Заголовки фильтрации
            SpfGroupHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetItem("t30"),
                "SpfGroupName",
                "IsVisibleBySpfGroup",
                false);
            // Each header filter gets the shared Parameters collection plus two property names as
            // strings: the value shown in the filter and the visibility flag it sets. These
            // strings must stay in step with the property names on the parameter models.
            DataTypeHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetItem("t31"),
                "DataType",
                "IsVisibleByParameterType",
                false);
            GroupHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetItem("t32"),
                "Group",
                "IsVisibleByParameterGroup",
                false);
            InstanceOrTypeHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetItem("t52"),
                "InstanceOrTypeString",
                "IsVisibleByInstanceOrType",
                false);
        }

        /// <summary>
        /// Контекст фильтра группы СПФ
        /// </summary>
        public HeaderFilterContext SpfGroupHeaderContext { get; }

        /// <summary>
        /// Контекст фильтра типа данных
        /// </summary>
        public HeaderFilterContext DataTypeHeaderContext { get; }

        /// <summary>
        /// Контекст фильтра группы параметров
        /// </summary>
        public HeaderFilterContext GroupHeaderContext { get; }

        /// <summary>
        /// Контекст фильтра "создание параметра для экземпляра или типоразмера"
        /// </summary>
        public HeaderFilterContext InstanceOrTypeHeaderContext { get; }

        /// <summary>
        /// Контекст пресетов
        /// </summary>
        public PresetsContext PresetsContext { get; }

        /// <summary>
        /// Параметры в текущем документе
        /// </summary>
        protected List<ParameterElement> CurrentDocumentParameters { get; }
        
        /// <summary>
        /// Экземпляр класса, который отвечает за создание параметров
        /// </summary>
        protected ParameterFactory ParameterFactory { get; }

        /// <summary>
        /// Ссылка на UIApplication
        /// </summary>
        protected UIApplication UiApplication { get; }

        /// <summary>
        /// Модели групп параметров
        /// </summary>
        public List<ParameterGroupModel> ParameterGroups { get; }

        /// <summary>
        /// Доступные типы данных
        /// </summary>
        public List<ParameterDataTypeModel> ParameterDataTypes { get; set; }

        /// <summary>
        /// Добавление параметров из файла общих параметров
        /// </summary>
        public ICommand AddSpfParametersCommand { get; protected set; }

        /// <summary>
        /// Отметить все параметры как создаваемые
        /// </summary>
        public ICommand CheckAllParametersCommand
        {
            get
            {
                // Each read of the property builds a new command. CanExecute keeps it disabled
                // while the table is empty.
                return new RelayCommand(() => SafeExecute.Execute(() =>
                    {
                        // Only rows with CanCreate are touched, so rows that cannot be created
                        // keep their current check state.
                        foreach (var parameter in Parameters.OfType<CreateBaseParameter>().Where(p => p.CanCreate))
                        {
                            parameter.IsChecked = true;
                        }
                    }), _ => Parameters.Any());
            }
        }

        /// <summary>
        /// Снять выбор для всех параметров
        /// </summary>
        public ICommand UncheckAllParametersCommand
        {
            get
            {
                return new RelayCommand(() => SafeExecute.Execute(() =>
                    {
                        // Mirrors CheckAllParametersCommand: rows without CanCreate are left as
                        // they are.
                        foreach (var parameter in Parameters.OfType<CreateBaseParameter>().Where(p => p.CanCreate))
                        {
                            parameter.IsChecked = false;
                        }
                    }), _ => Parameters.Any());
            }
        }

        /// <summary>
        /// Удалить выбранные параметры
        /// </summary>
        public ICommand RemoveSelectedParametersCommand
        {
            get
            {
                // The argument is the grid's current selection. ToList copies it before removal,
                // so removing rows from Parameters cannot change the sequence being enumerated.
                return new RelayCommand<IList<object>>(objects => SafeExecute.Execute(() =>
                    {
                        foreach (var parameter in objects.OfType<CreateBaseParameter>().ToList())
                        {
                            // Each Remove raises a Remove notification, which unsubscribes the row
                            // in BasePartContext.
                            Parameters.Remove(parameter);
                        }
                    }));
            }
        }

        /// <summary>
        /// Удалить все параметры
        /// </summary>
        public ICommand RemoveAllParametersCommand =>
            new RelayCommand(() => SafeExecute.Execute(ClearParameters), _ => Parameters.Any());

        /// <summary>
        /// Действие, когда изменяется свойство IsChecked (переключатель создания параметра)
        /// с помощью комбинации: Ctrl + Shift + Click
        /// </summary>
        public ICommand IsCheckedChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(parameters =>
                    SafeExecute.Execute(() =>
                    {
                        // The multi-binding must supply the clicked row at index 0 and the
                        // selected rows at index 1. Any other order or type makes these casts
                        // throw.
                        var current = (CreateBaseParameter)parameters.Parameters[0];
                        var items = ((IList<object>)parameters.Parameters[1]).OfType<CreateBaseParameter>().ToList();
                        foreach (var parameter in items)
                        {
                            // The clicked row already holds the new value, so it is skipped. Rows
                            // without CanCreate are never checked, even in bulk.
                            if (parameter == current || !parameter.CanCreate)
                                continue;
                            // Each assignment raises the row's own property change, so the base
                            // handler runs once per copied row.
                            parameter.IsChecked = current.IsChecked;
                        }
                    }));
            }
        }

        /// <summary>
        /// Действие, когда изменяется группа параметров с помощью комбинации:
        /// Ctrl + Shift + Click
        /// </summary>
        public ICommand ParameterGroupChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(parameters =>
                    SafeExecute.Execute(() =>
                    {
                        var current = (CreateBaseParameter)parameters.Parameters[0];
                        var items = ((IList<object>)parameters.Parameters[1]).OfType<CreateBaseParameter>().ToList();
                        foreach (var parameter in items)
                        {
                            // Unlike the IsChecked copy, this does not test CanCreate, so the
                            // group is copied to every selected row.
                            if (parameter == current)
                                continue;
                            parameter.Group = current.Group;
                        }
                    }));
            }
        }

        /// <summary>
        /// Действие, когда изменяется тип данных параметра с помощью комбинации:
        /// Ctrl + Shift + Click
        /// </summary>
        public ICommand ParameterDataTypeChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(parameters =>
                    SafeExecute.Execute(() =>
                    {
                        var current = (CreateBaseParameter)parameters.Parameters[0];
                        var items = ((IList<object>)parameters.Parameters[1]).OfType<CreateBaseParameter>().ToList();
                        foreach (var parameter in items)
                        {
                            if (parameter == current)
                                continue;
                            // Setting DataType on each row fires OnParameterPropertyChanged, which
                            // guesses a group for that row after the copy.
                            parameter.DataType = current.DataType;
                        }
                    }));
            }
        }

        /// <summary>
        /// Включение/отключение создания параметра для экземпляра с помощью комбинации:
        /// Ctrl + Shift + Click
        /// </summary>
        public ICommand IsCreateForInstanceChangedCommand
        {
            get
            {
                return new RelayCommand<MultiBindingParameters>(parameters =>
                    SafeExecute.Execute(() =>
                    {
                        var current = (CreateBaseParameter)parameters.Parameters[0];
                        var items = ((IList<object>)parameters.Parameters[1]).OfType<CreateBaseParameter>().ToList();
                        foreach (var parameter in items)
                        {
                            if (parameter == current)
                                continue;
                            parameter.IsCreateForInstance = current.IsCreateForInstance;
                        }
                    }));
            }
        }

        /// <summary>
        /// Сохранить настройки в файл
        /// </summary>
        public ICommand SavePresetCommand =>
            new RelayCommand(() => SafeExecute.Execute(SavePreset), _ => Parameters.Any());

        /// <summary>
        /// Загрузить настройки из файла
        /// </summary>
        public ICommand LoadPresetCommand =>
            new RelayCommand(() => SafeExecute.Execute(LoadPreset));

        /// <summary>
        /// Экспортировать в Excel
        /// </summary>
        public ICommand ExportToExcelCommand =>
            new RelayCommand(() => SafeExecute.Execute(ExportToExcel), _ => Parameters.Any());

        /// <summary>
        /// Импорт из Excel
        /// </summary>
        public ICommand ImportFromExcelCommand =>
            new RelayCommand(() => SafeExecute.Execute(ImportFromExcel));

        /// <summary>
        /// Сформировать список параметров в текущем документе
        /// </summary>
        protected void RefillCurrentDocumentParameters()
        {
            // Cleared first so the list never mixes parameters from a previously active document.
            // With no open document it is left empty.
            CurrentDocumentParameters.Clear();
            var uiDocument = UiApplication.ActiveUIDocument;
            if (uiDocument?.Document is null)
                return;
            // WhereElementIsNotElementType together with OfClass limits the result to
            // ParameterElement instances in the active document.
            foreach (var element in new FilteredElementCollector(UiApplication.ActiveUIDocument.Document)
                .WhereElementIsNotElementType()
                .OfClass(typeof(ParameterElement))
                .OfType<ParameterElement>())
            {
                CurrentDocumentParameters.Add(element);
            }
        }

        /// <summary>
        /// Определить группу для параметра по типу данных
        /// </summary>
        /// <param name="parameter">Параметр</param>
        protected void GuessGroup(CreateBaseParameter parameter)
        {
            // A group is only guessed when the data type can be edited for this row.
            if (parameter.IsEnabledDataType)
            {
                var guessGroup = RevitTypesGuessExtensions.GuessParameterGroup(parameter.DataType.DataType);
                // The guessed group is matched against the prepared group models. If none matches,
                // the current group is kept.
                var parameterGroup = ParameterGroups.FirstOrDefault(g => g.EqualTo(guessGroup));
                // This sets the group without the normal setter, so it does not re-trigger the
                // bulk-copy or guessing paths that a regular Group change would.
                if (parameterGroup is not null)
                    parameter.SetGroupWithoutSetter(parameterGroup);
            }
        }

        /// <inheritdoc />
        protected override void OnParameterPropertyChanged(BaseTableParameter parameter, string propertyName)
        {
            // The base call runs first so a visibility change still refreshes the view.
            base.OnParameterPropertyChanged(parameter, propertyName);
            // Only a DataType change triggers the guess. Changing the group by hand does not, so a
            // user's choice is not overwritten until the data type changes again.
            if (propertyName == nameof(CreateBaseParameter.DataType) && parameter is CreateBaseParameter createParameter)
            {
                GuessGroup(createParameter);
            }
        }

        /// <summary>
        /// Добавление параметра в список параметров с проверкой на существование параметров
        /// с таким же именем
        /// </summary>
        /// <param name="parameter">Параметр, который необходимо добавить в список</param>
        /// <param name="resultService">Сервис результата</param>
        /// <returns>Вернет <c>False</c> если такой параметр уже существует</returns>
        protected bool AddParameterWithCheckDuplicate(CreateBaseParameter parameter, ResultService resultService)
        {
            // Shared parameters are duplicates only when their definition GUIDs are equal, so two
            // shared parameters with the same name are both accepted.
            if (parameter.IsShared)
            {
                var sharedNames = Parameters.OfType<CreateBaseParameter>().Where(p => p.IsShared).ToList();
                if (sharedNames.Count > 0 && sharedNames.Any(p => p.ExternalDefinition.GUID == parameter.ExternalDefinition.GUID))
                {
                    resultService.Add(Language.GetItem("msg3"), parameter.Name, ResultItemType.Error);
                    return false;
                }
            }
            else
            {
                var names = Parameters.OfType<CreateBaseParameter>().Where(p => !p.IsShared).ToList();
                // A non-shared parameter counts as a duplicate only if name, data type and group
                // all match. For example, "Mark" in group A and "Mark" in group B are both added.
                if (names.Count > 0 && names.Any(p =>
                    p.Name == parameter.Name && p.DataType == parameter.DataType && p.Group == parameter.Group))
                {
                    resultService.Add(Language.GetItem("msg4"), parameter.Name, ResultItemType.Error);
                    return false;
                }
            }

            // Adding raises CollectionChanged, which subscribes to the row and sets its
            // shared-parameter-file status in BasePartContext.
            Parameters.Add(parameter);

            return true;
        }

        /// <inheritdoc />
        public virtual void Initialize()
        {
            // Refills the document parameter list each time the tab initializes, so it reflects
            // the document active at that moment.
            RefillCurrentDocumentParameters();
        }

        /// <inheritdoc />
        public virtual void Closing()
        {
        }
    }
}
