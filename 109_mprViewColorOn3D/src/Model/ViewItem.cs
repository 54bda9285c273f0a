/*
 * Wraps a Revit view as a bindable list entry: its title, view type and id are copied from the
 * view once at construction, while the check state and display color can change and notify
 * listeners. ShapeId stays unset until a caller assigns it.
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

        public ElementId ShapeId { get; set; }

        public ViewType ViewType { get; }

        public ElementId Id { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Equal assignments return early, so bound listeners get no PropertyChanged event
                // when the value is unchanged.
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
