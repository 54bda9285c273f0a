/*
 * Wraps a sheet's title block as a checkable, showable list entry whose property setters raise
 * change notifications only when the value actually differs. The display name joins the sheet
 * title and the title block's name, and each new entry starts checked and visible.
 */
using System.Diagnostics;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

namespace mprAlignViews.Models
{
    public class BrowserTitleBlock : ObservableObject, IBrowserItem
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isChecked;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isVisible;
        private ElementId _titleBlockTypeId;

        public BrowserTitleBlock(Element titleBlock, ViewSheet sheet)
        {
            Sheet = sheet;
            // Seeded from the passed element's own Id; the setter below can replace it later and
            // notifies listeners when it does.
            _titleBlockTypeId = titleBlock.Id;
            Name = $"{sheet.Title} - {titleBlock.Name}";
            IsChecked = true;
            IsVisible = true;
        }

        public string Name { get; }
        public ViewSheet Sheet { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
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
        
        public ElementId TitleBlockTypeId
        {
            get => _titleBlockTypeId;
            set
            {
                // Assigning the same id again is ignored, so repeated bindings do not raise
                // redundant notifications.
                if (!(_titleBlockTypeId != value))
                    return;
                _titleBlockTypeId = value;
                OnPropertyChanged(nameof(TitleBlockTypeId));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, unlike the flags above; the constructor
        /// leaves it at zero.
        /// </summary>
        public long TitleBlockCount { get; set; }
    }
}
