/*
 * Wraps one Revit schedule view for the selection list. It copies the view's Id and Name at
 * construction and keeps check and visibility flags that raise PropertyChanged. Each wrapper owns
 * a new ScheduleExportInfo whose SheetName is filled by ExportOptions. CreatePath later attaches
 * the output file info built from the settings.
 */
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using LanleTro.BigDataExcelExporter;

namespace mprExportToExcel.Model
{
    /// <summary>
    /// Обертка для вида спецификации
    /// </summary>
    public class ScheduleWrapper : ObservableObject
    {
        private bool _isChecked;
        private bool _isVisible = true;

        internal ScheduleWrapper(ViewSchedule viewSchedule)
        {
            ExportInfo = new ScheduleExportInfo();
            Id = viewSchedule.Id;
            Name = viewSchedule.Name;
            // Computed once using the current culture; Name is read-only, so the copy never goes
            // stale.
            NameUpper = Name.ToUpper();
        }

        public ElementId Id { get; }

        public ScheduleExportInfo ExportInfo { get; private set; }

        public string Name { get; }

        public string NameUpper { get; }

        internal string SheetName => ExportInfo.SheetName;

        internal ScheduleFileInfo ScheduleFileInfo { get; private set; }

        /// <summary>
        /// Флаг, который вычисляет видимость записи в окне или нет. Используется для поиска
        /// </summary>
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

        /// <summary>
        /// Флаг того, что элемент отмечен в списке
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        internal void CreatePath(GeneralSettings settings, string name)
        {
            // A null or empty prefix becomes an empty string before ScheduleFileInfo measures and
            // cleans the name.
            ScheduleFileInfo = new ScheduleFileInfo(
                settings.ExportPath, 
                name, 
                !string.IsNullOrEmpty(settings.FileNamePrefix) ? settings.FileNamePrefix : string.Empty);
        }
    }
}
