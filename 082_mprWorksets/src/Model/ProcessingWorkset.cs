namespace mprWorksets.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Рабочий набор пользователя в списке: его элементы и видимость на активном виде
    /// </summary>
    public class ProcessingWorkset : ObservableObject
    {
        private readonly Workset _workset;
        private string _isVisibilityString;

        public ProcessingWorkset(Workset workset)
        {
            _workset = workset;
            Count = GetAllElements().Count();
            SetWorksetVisible();
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public WorksetId Id => _workset.Id;

        /// <summary>
        /// Имя
        /// </summary>
        public string Name => _workset.Name;

        /// <summary>
        /// Рабочий набор по умолчанию (его нельзя удалить)
        /// </summary>
        public bool IsDefaultWorkset => _workset.IsDefaultWorkset;

        /// <summary>
        /// Количество элементов
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Видимость на активном виде (да/нет)
        /// </summary>
        public string IsVisibilityString
        {
            get => _isVisibilityString;
            set
            {
                _isVisibilityString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Элементы рабочего набора в модели
        /// </summary>
        public IEnumerable<Element> GetAllElements() =>
            new FilteredElementCollector(Document)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementWorksetFilter(Id));

        /// <summary>
        /// Элементы рабочего набора на активном виде
        /// </summary>
        public IEnumerable<ElementId> GetElementIdsOnView() =>
            new FilteredElementCollector(Document, ActiveView.Id)
                .WhereElementIsNotElementType()
                .WherePasses(new ElementWorksetFilter(Id))
                .ToElementIds();

        /// <summary>
        /// Прочитать видимость на активном виде: своя настройка вида или видимость по умолчанию
        /// </summary>
        public void SetWorksetVisible()
        {
            var visibility = ActiveView.GetWorksetVisibility(Id);
            var isVisible = visibility == WorksetVisibility.Visible ||
                            (visibility == WorksetVisibility.UseGlobalSetting && _workset.IsVisibleByDefault);
            IsVisibilityString = Language.GetCommonItem(isVisible ? "yes" : "no");
        }

        private static Document Document => RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;

        private static View ActiveView => RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
    }
}
