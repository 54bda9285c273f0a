namespace mprWarningViewer.Models
{
    using System.Collections.ObjectModel;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Предупреждения с одним текстом
    /// </summary>
    public class FailureMessageCategory : ObservableObject
    {
        private bool _isVisible = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="FailureMessageCategory"/> class.
        /// </summary>
        /// <param name="description">Текст предупреждений</param>
        public FailureMessageCategory(string description)
        {
            Description = description;
        }

        /// <summary>Текст предупреждений</summary>
        public string Description { get; }

        /// <summary>Предупреждения</summary>
        public ObservableCollection<FailureMessageWrapper> FailureMessageWrappers { get; } = new ObservableCollection<FailureMessageWrapper>();

        /// <summary>Показывается (есть показанные предупреждения)</summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }
    }
}
