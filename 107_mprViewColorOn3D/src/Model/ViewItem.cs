/*
 * Wraps a Revit view for binding to a list. The constructor copies the view's title, type and id
 * once. The IsChecked and Color setters raise a change notification only when the new value
 * differs from the stored one.
 */
using System.Windows.Media;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprViewColorOn3D.Model
{
    public class ViewItem : ObservableObject
    {
        private bool _isChecked;
        private Color _color;

        public ViewItem(View view)
        {
            this.Title = view.Title;
            this.View = view;
            this.ViewType = view.ViewType;
            this.Id = view.Id;
        }

        public string Title { get;}
        public View View { get;}
        /// <summary>
        /// Unlike the other members, ShapeId has a setter, and the constructor leaves it unset.
        /// </summary>
        public ElementId ShapeId { get; set; }
        public ViewType ViewType { get; }
        public ElementId Id { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The equality check keeps repeated assignments of the same value silent.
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
