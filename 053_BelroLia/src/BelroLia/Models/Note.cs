/*
 * Bindable note model for the notes lists: it holds the note text plus visibility and selection
 * flags. Each setter raises PropertyChanged only when the new value differs from the stored one,
 * so assigning the same value again triggers no view update.
 */
using System.Diagnostics;
using ModPlusAPI.Mvvm;

namespace BelroLia.Models
{
    /// <summary>Заметка пользователя</summary>
    public class Note : ObservableObject
    {
        /// <summary>Содержимое заметки пользователя</summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _content;

        /// <summary>
        /// Starts true, so a newly created note is shown until code sets it to false; selection
        /// starts false.
        /// </summary>
        private bool _isVisible = true;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isSelected;

        /// <summary>Содержимое заметки пользователя</summary>
        public string Content
        {
            get => _content; 
            set
            {
                if (_content == value)
                    return;

                _content = value;
                OnPropertyChanged(nameof(Content)); 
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
                OnPropertyChanged(nameof(IsVisible)); 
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
                OnPropertyChanged(nameof(IsSelected)); 
            }
        }
    }
}
