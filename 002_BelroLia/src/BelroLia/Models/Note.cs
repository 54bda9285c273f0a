/*
 * Holds one note's text plus the visibility and selection flags a list binds to. Each setter
 * compares against the stored value and raises a change notification only when the value differs,
 * so assigning the same value again triggers no update.
 */
using ModPlusAPI.Mvvm;

namespace BelroLia.Models
{
    public class Note : ObservableObject
    {
        private string _content;
        private bool _isSelected;
        /// <summary>
        /// Notes start visible, so only an explicit false hides them.
        /// </summary>
        private bool _isVisible = true;

        public string Content
        {
            get => _content;
            set
            {
                if (_content == value)
                    return;
                _content = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }
    }
}
