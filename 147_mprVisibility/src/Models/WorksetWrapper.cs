namespace mprVisibility.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Рабочий набор в списке: его видимость на текущем виде и видимость на видах до скрытия
    /// </summary>
    internal class WorksetWrapper : BaseVisItem
    {
        private WorksetVisibility _visibilityOnCurrentView;

        public WorksetWrapper(Workset workset)
            : base(workset.Name)
        {
            Id = workset.Id;
        }

        public WorksetId Id { get; }

        /// <summary>
        /// Видимость рабочего набора на текущем виде
        /// </summary>
        public WorksetVisibility VisibilityOnCurrentView
        {
            get => _visibilityOnCurrentView;
            set
            {
                if (_visibilityOnCurrentView == value)
                    return;
                _visibilityOnCurrentView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Видимость на виде (по идентификатору вида) до скрытия, чтобы показ ее вернул
        /// </summary>
        public Dictionary<ElementId, WorksetVisibility> VisibilityCache { get; } = new Dictionary<ElementId, WorksetVisibility>();
    }
}
