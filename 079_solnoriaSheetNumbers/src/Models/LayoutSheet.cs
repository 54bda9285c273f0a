/*
 * Holds one layout's state for data binding: a selection flag, the layout's name and tab position,
 * flags for whether an Mp stamp, an Mp format and a sheet name exist, and the sheet name with two
 * number strings. Each bindable property writes its private field and then calls the base class's
 * OnPropertyChanged with its own name, so listeners read the new value. The layout name and tab
 * order are plain auto-properties and raise nothing.
 */
using ModPlusAPI.Mvvm;

namespace solnoriaSheetNumbers.Models
{
    public class LayoutSheet : ObservableObject
    {
        private bool _selected;
        private bool _hasMpStamp;
        private bool _hasMpFormat;
        private bool _hasSheetName;
        private string _sheetName;
        private string _numberInDoc;
        private string _numberInVolume;

        public bool Selected
        {
            get => _selected;
            set
            {
                // The early return when the value is unchanged means setting the same selection
                // twice raises no notification, unlike the setters below, which notify on every
                // assignment.
                if (value == _selected) return;
                _selected = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.Selected));
            }
        }

        /// <summary>
        /// Changing these two after binding raises no change event, so a bound view keeps showing
        /// the old value.
        /// </summary>
        public string LayoutName { get; set; }
        public int LayoutTabOrder { get; set; }

        public bool HasMpStamp
        {
            get => _hasMpStamp;
            set
            {
                _hasMpStamp = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.HasMpStamp));
            }
        }

        public bool HasMpFormat
        {
            get => _hasMpFormat;
            set
            {
                _hasMpFormat = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.HasMpFormat));
            }
        }

        public bool HasSheetName
        {
            get => _hasSheetName;
            set
            {
                _hasSheetName = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.HasSheetName));
            }
        }

        public string SheetName
        {
            get => _sheetName;
            set
            {
                _sheetName = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.SheetName));
            }
        }

        public string NumberInDoc
        {
            get => _numberInDoc;
            set
            {
                _numberInDoc = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.NumberInDoc));
            }
        }

        public string NumberInVolume
        {
            get => _numberInVolume;
            set
            {
                _numberInVolume = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.LayoutSheet.NumberInVolume));
            }
        }
    }
}
