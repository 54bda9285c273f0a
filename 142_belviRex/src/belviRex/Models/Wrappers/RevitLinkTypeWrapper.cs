using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace belviRex.Models.Wrappers
{
    /// <summary>Wrapper around RevitLinkType class with added properties for visual display</summary>
    public class RevitLinkTypeWrapper : ObservableObject
    {
        private bool _isChecked;
        private bool _isVisible;

        /// <summary>Init new instance of <see cref="RevitLinkTypeWrapper" /></summary>
        /// <param name="revitLinkType"></param>
        public RevitLinkTypeWrapper(RevitLinkType revitLinkType)
        {
            // New link entries start checked and visible.
            _isChecked = true;
            _isVisible = true;
            Name = revitLinkType.Name;
            Id = revitLinkType.Id;
        }

        /// <summary>Name</summary>
        public string Name { get; }

        /// <summary>Id</summary>
        public ElementId Id { get; }

        /// <summary>Is marked</summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Raising the event only on actual change avoids redundant UI updates.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Is visible for displaying</summary>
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
