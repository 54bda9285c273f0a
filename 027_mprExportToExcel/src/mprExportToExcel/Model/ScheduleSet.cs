/*
 * A named group of schedule names. The HashSet drops duplicates, and Name raises PropertyChanged
 * only when it actually changes. SetStorage fills and replaces the names.
 */
using System.Collections.Generic;
using ModPlusAPI.Mvvm;

namespace mprExportToExcel.Model
{
    /// <summary>
    /// Набор данных
    /// </summary>
    public class ScheduleSet : ObservableObject
    {
        private string _name;
        
        public ScheduleSet()
        {
            // Starts empty, so callers can add names without a null check.
            ScheduleNames = new HashSet<string>();
        }

        /// <summary>
        /// Имя набора
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public HashSet<string> ScheduleNames { get; set; }
    }
}
