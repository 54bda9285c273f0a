using System.Linq;
using Autodesk.Revit.UI;
using dalnoRex.Abstractions;
using dalnoRex.Enums;
using dalnoRex.Models.ParameterModels;
using dalnoRex.Models.ParameterModels.Edit;
using dalnoRex.Services;
using dalnoRex.ViewModels;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using RenbeRia;
using System.Windows.Input;

namespace dalnoRex.PartContexts
{
    /// <summary>
    /// Базовый класс для контекста вкладки "Редактирование параметров"
    /// </summary>
    public abstract class BaseEditContext : BasePartContext, IPartContext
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
        /// Инициализация нового экземпляра <see cref="BaseEditContext"/>
        /// </summary>
        /// <param name="mainContext">Основной контекст</param>
        protected BaseEditContext(MainContext mainContext)
            : base(mainContext)
        {
                // The UIApplication is captured once at construction, as in the create context.
                UiApplication = ModPlus.UiApplication;

            // Контекст пресетов
            PresetsContext = new PresetsContext();

            // Заголовки фильтрации
            DataTypeHeaderContext = new HeaderFilterContext(
                Parameters,
                Language.GetItem("t31"),
                "DataTypeLabel",
                "IsVisibleByParameterType",
                false);
            // The filtered property names are strings and must match properties on the edit
            // parameter models.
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
        /// Ссылка на UIApplication
        /// </summary>
        protected UIApplication UiApplication { get; }

        /// <summary>
        /// Контекст для создания действий при редактировании
        /// </summary>
        public EditActionsContext EditActionsContext { get; protected set; }

        /// <summary>
        /// Контекст пресетов
        /// </summary>
        public PresetsContext PresetsContext { get; }

        /// <summary>
        /// Сервис импорта и экспорта из Excel
        /// </summary>
        public ExcelExportImportService ExcelExportImportService { get; protected set; }

        /// <summary>
        /// Сохранить настройки в файл
        /// </summary>
        public ICommand SavePresetCommand =>
           new RelayCommand(() => SafeExecute.Execute(SavePreset), _ => Parameters.Any());

        /// <summary>
        /// Загрузка настроек из файла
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
            new RelayCommand(() => SafeExecute.Execute(ImportFromExcel), _ => Parameters.Any());

        /// <inheritdoc />
        public virtual void Initialize()
        {
        }

        /// <inheritdoc />
        public virtual void Closing()
        {
        }

        /// <summary>
        /// Запомнить состояние фильтров
        /// </summary>
        protected virtual void CacheHeaderFilters()
        {
            // The creation-type filter lives in BasePartContext but is cached here as well. An
            // override that adds filters should call this base method so all four are kept.
            CreationTypeHeaderContext.CacheState();
            DataTypeHeaderContext.CacheState();
            GroupHeaderContext.CacheState();
            InstanceOrTypeHeaderContext.CacheState();
        }

        /// <summary>
        /// Восстановить фильтры из запомненного состояния
        /// </summary>
        protected virtual void RestoreHeaderFilters()
        {
            // Restores the same four filters that CacheHeaderFilters stores, so the two lists must
            // change together.
            CreationTypeHeaderContext.RestoreStateFromCache();
            DataTypeHeaderContext.RestoreStateFromCache();
            GroupHeaderContext.RestoreStateFromCache();
            InstanceOrTypeHeaderContext.RestoreStateFromCache();
        }

        private void ImportFromExcel()
        {
            var resultService = new ResultService();
            // Only EditBaseParameter rows are passed to the import. ExcelExportImportService is
            // assigned by the derived class and must be set before this command can run.
            ExcelExportImportService.ImportEditParameterActions(Parameters.OfType<EditBaseParameter>(), resultService);
            // All import messages are collected first and shown once, joined with "; ", on the
            // current window.
            resultService.Show(Interop.GetCurrentWindow(), null, "; ");
        }
    }
}
