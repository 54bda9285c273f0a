/*
 * Groups notes under a name. The Notes collection is created once in the constructor and has no
 * setter, so bindings to it never see the reference replaced, only its contents changing.
 */
using System.Collections.ObjectModel;
using ModPlusAPI.Mvvm;

namespace BelroLia.Models
{
    public class Section : ObservableObject
    {
        private string _name;
        /// <summary>
        /// Sections start visible, like notes.
        /// </summary>
        private bool _isVisible = true;

        public Section(string name)
        {
            Name = name;
            Notes = new ObservableCollection<Note>();
        }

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

        public ObservableCollection<Note> Notes { get; }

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
