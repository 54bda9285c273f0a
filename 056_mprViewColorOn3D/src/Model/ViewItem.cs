/*
 * Wraps a Revit view as a bindable list entry: the constructor copies the title, view type and id
 * once, while the checked flag and WPF color notify listeners when changed.
 */
using System.Windows.Media;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using Color = System.Windows.Media.Color;

namespace mprViewColorOn3D.Model
{
    public class ViewItem : ObservableObject
    {
        private bool _isChecked;
        private Color _color;

        public ViewItem(View view)
        {
            Title = view.Title;
            View = view;
            ViewType = view.ViewType;
            Id = view.Id;
        }

        public string Title { get; }

        public View View { get; }

        /// <summary>
        /// This id is not set by the constructor and can be assigned later, with no change
        /// notification.
        /// </summary>
        public ElementId ShapeId { get; set; }

        public ViewType ViewType { get; }

        public ElementId Id { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Assigning the current value returns early, so no redundant change event fires.
                if (value == _isChecked)
                    return;
                _isChecked = value;
                OnPropertyChanged(); 
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (_color == value)
                    return;
                _color = value;
                OnPropertyChanged(); 
            }
        }
    }
}
