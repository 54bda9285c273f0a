/*
 * Holds one note for data binding: its text plus flags for whether it is shown in the table and
 * whether it is selected. Every setter compares the new value with the stored one and returns
 * early when they match, so change notification fires only on a real change and repeated
 * assignments from bindings stay quiet.
 */
using ModPlusAPI.Mvvm;

namespace BelroLia.Models
{
    /// <inheritdoc />
    /// <summary>
    /// Заметка
    /// </summary>
    public class Note : ObservableObject
    {
        #region Private fields

        private string _content;
        /// <summary>
        /// Starts as true, so a new note is visible until some code sets it to false.
        /// </summary>
        private bool _isVisible = true;
        private bool _isSelected;

        #endregion

        /// <summary>
        /// Содержимое заметки
        /// </summary>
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

        /// <summary>
        /// Видимость в таблице
        /// </summary>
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

        /// <summary>
        /// Выбранная заметка
        /// </summary>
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
