/*
 * Wraps a Revit category for a selectable list by copying its name and an integer key, and raises
 * change notification only when the selection flag actually changes.
 */
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
// ReSharper disable CheckNamespace

namespace mprTypeManager.Models
{
    public class CategoryItem : ObservableObject
    {
        private bool _isSelected;

        public CategoryItem(Category category)
        {
            Name = category.Name;
            // The key is the hash code of the category id, not the id value itself.
            Id = category.Id.GetHashCode();
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }
    }
}
