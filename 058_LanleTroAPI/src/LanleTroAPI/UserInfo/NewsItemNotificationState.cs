/*
 * Pairs a fixed scope id, display name and description with a checked flag. The flag raises a
 * change notification only when its value actually changes. The constructor writes the backing
 * field directly, so the initial state is set without any notification.
 */
namespace ModPlusAPI.UserInfo
{
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Состояние чекбокса типа уведомления в UI настроек уведомлений
    /// </summary>
    internal class NewsItemNotificationState : ObservableObject
    {
        private bool _isChecked;

        public NewsItemNotificationState(int scopeId, string displayName, string description, bool isChecked)
        {
            ScopeId = scopeId;
            DisplayName = displayName;
            Description = description;
            _isChecked = isChecked;
        }

        public int ScopeId { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
