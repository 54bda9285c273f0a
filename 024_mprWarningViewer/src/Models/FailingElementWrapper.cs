namespace mprWarningViewer.Models
{
    using Autodesk.Revit.DB;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Элемент предупреждения
    /// </summary>
    public class FailingElementWrapper : ObservableObject
    {
        private bool _isDeleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="FailingElementWrapper"/> class.
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="failureMessage">Предупреждение</param>
        public FailingElementWrapper(Element element, FailureMessageWrapper failureMessage)
        {
            Id = element.Id;
            FailureMessage = failureMessage;
            var category = element.Category?.Name;
            Name = string.IsNullOrEmpty(category) ? $"{element.Name} [{element.Id}]" : $"{category}: {element.Name} [{element.Id}]";
        }

        /// <summary>Id элемента</summary>
        public ElementId Id { get; }

        /// <summary>Категория, имя и id элемента</summary>
        public string Name { get; }

        /// <summary>Предупреждение элемента</summary>
        public FailureMessageWrapper FailureMessage { get; }

        /// <summary>Элемент удален</summary>
        public bool IsDeleted
        {
            get => _isDeleted;
            private set
            {
                if (_isDeleted == value)
                    return;
                _isDeleted = value;
                OnPropertyChanged(nameof(IsDeleted));
            }
        }

        /// <summary>
        /// Элемент удален из модели: он уходит из предупреждения
        /// </summary>
        public void RemoveElement()
        {
            IsDeleted = true;
            FailureMessage?.Elements.Remove(this);
        }
    }
}
