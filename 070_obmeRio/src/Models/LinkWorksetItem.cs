using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace obmeRio.Models
{
    /// <summary>
    /// Item workset
    /// </summary>
    public class LinkWorksetItem : ObservableObject
    {
        private bool _isOpen;

        /// <summary>
        /// Создание нового экземпляра класса <see cref="LinkWorksetItem"/>
        /// </summary>
        /// <param name="id">Идентификатор рабочего набора</param>
        /// <param name="name">Имя рабочего набора</param>
        public LinkWorksetItem(WorksetId id, string name)
        {
            // Id and Name are fixed at construction. Only IsOpen notifies bound views.
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Id workset
        /// </summary>
        public WorksetId Id { get; }

        /// <summary>
        /// Workset name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Является ли рабочий набор открытым (Open, IsEditable)
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                // IsStateKnown below is a plain property that raises no notification. Only IsOpen
                // updates bound views.
                if (_isOpen == value)
                    return;
                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }

        /// <summary>Состояние рабочего набора определено</summary>
        public bool IsStateKnown { get; set; }
    }
}
