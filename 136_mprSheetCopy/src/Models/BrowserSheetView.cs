using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

#pragma warning disable 1591

namespace mprSheetCopy.Models
{
    /// <summary>
    /// View
    /// </summary>
    public class BrowserSheetView : ObservableObject, IBrowserItem
    {
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="BrowserSheetView"/>
        /// </summary>
        public BrowserSheetView(View view)
        {
            Name = view.Title;
            Id = view.Id;
        }
        
        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="BrowserSheetView"/>
        /// </summary>
        public BrowserSheetView(ScheduleSheetInstance scheduleSheetInstance)
        {
            // For a schedule, the title comes from its ViewSchedule, but the Id is that of the
            // instance placed on the sheet, not of the schedule itself. This Id is what CopyView
            // compares against.
            Name = ((ViewSchedule)scheduleSheetInstance.Document.GetElement(scheduleSheetInstance.ScheduleId)).Title;
            Id = scheduleSheetInstance.Id;
        }

        /// <inheritdoc />
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// View Id
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Every placed view starts checked, so by default all of a sheet's views are copied.
        /// </summary>
        private bool _isChecked = true;

        /// <inheritdoc />
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value == _isChecked)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }
}
