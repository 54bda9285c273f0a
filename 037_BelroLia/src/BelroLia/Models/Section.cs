/*
 * Represents a named section that owns a list of notes and a visibility flag for the table. The
 * Notes collection is created once in the constructor and has no setter, so bindings keep the same
 * instance and see changes through its own collection events. Name and IsVisible raise property
 * change only when the value really changes.
 */
using System.Collections.ObjectModel;
using ModPlusAPI.Mvvm;

namespace BelroLia.Models
{
    /// <inheritdoc />
    /// <summary>
    /// Раздел
    /// </summary>
    public class Section : ObservableObject
    {
        #region Private fields

        private string _name;
        /// <summary>
        /// True by default, so a new section shows until something hides it.
        /// </summary>
        private bool _isVisible = true;

        #endregion
        
        /// <summary>
        /// Инициализирует новый экземпляр объекта
        /// </summary>
        /// <param name="name">Название</param>
        public Section(string name)
        {
            Name = name;
            Notes = new ObservableCollection<Note>();
        }

        /// <summary>
        /// Название раздела
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name) 
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Заметки
        /// </summary>
        public ObservableCollection<Note> Notes { get; }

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
    }
}
