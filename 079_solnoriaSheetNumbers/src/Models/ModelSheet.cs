/*
 * Holds one model-space sheet's state for data binding: a selection flag, flags for an Mp stamp, a
 * sheet name and a field for the number, the sheet name and two number strings, plus the Teigha
 * ObjectIds of its format and stamp. Each flag and string setter writes its private field, then
 * calls OnPropertyChanged with that property's name. The two ObjectId properties are plain
 * auto-properties with no notification. Unlike LayoutSheet it has no layout name or tab order.
 */
using ModPlusAPI.Mvvm;

namespace solnoriaSheetNumbers.Models
{
    public class ModelSheet : ObservableObject
    {
        private bool _hasFieldForNumber;
        private bool _selected;
        private bool _hasMpStamp;
        private bool _hasSheetName;
        private string _sheetName;
        private string _numberInDoc;
        private string _numberInVolume;

        public bool Selected
        {
            get => _selected;
            set
            {
                // Same equality guard as the layout selection: an unchanged value is dropped
                // without notification, while every other setter here notifies even when the value
                // is the same.
                if (value == _selected) return;
                _selected = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.Selected));
            }
        }

        public bool HasMpStamp
        {
            get => _hasMpStamp;
            set
            {
                _hasMpStamp = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.HasMpStamp));
            }
        }

        public bool HasSheetName
        {
            get => _hasSheetName;
            set
            {
                _hasSheetName = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.HasSheetName));
            }
        }

        public string SheetName
        {
            get => _sheetName;
            set
            {
                _sheetName = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.SheetName));
            }
        }

        public string NumberInDoc
        {
            get => _numberInDoc;
            set
            {
                _numberInDoc = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.NumberInDoc));
            }
        }

        public string NumberInVolume
        {
            get => _numberInVolume;
            set
            {
                _numberInVolume = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.NumberInVolume));
            }
        }

        public bool HasFieldForNumber
        {
            get => _hasFieldForNumber;
            set
            {
                _hasFieldForNumber = value;
                OnPropertyChanged(nameof(solnoriaSheetNumbers.Models.ModelSheet.HasFieldForNumber));
            }
        }

        /// <summary>
        /// Left unset, each holds the default ObjectId value, since ObjectId is a struct and cannot
        /// be null.
        /// </summary>
        public Teigha.DatabaseServices.ObjectId FormatObjectId { get; set; }
        public Teigha.DatabaseServices.ObjectId StampObjectId { get; set; }
    }
}
