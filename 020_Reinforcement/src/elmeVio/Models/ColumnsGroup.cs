using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ModPlusAPI.Mvvm;
using elmeVio.Enums;
using elmeVio.Models.ReinforcementAdvancedData;

namespace elmeVio.Models
{
    /// <inheritdoc />
    public class ColumnsGroup : ObservableObject
    {
        /// <summary>
        /// A new empty group starts as selected.
        /// </summary>
        private bool? _selected = true;
        private readonly ObservableCollection<AdvancedColumn> _advancedColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnsGroup"/> class
        /// </summary>
        /// <param name="columnGeometry">Информация о размере и типе семейства</param>
        /// <param name="defaultReinforcementData">Стандартные данные для армирования колонн - используется для группы</param>
        public ColumnsGroup(
            AdvancedColumnGeometry columnGeometry, 
            ColumnReinforcementData defaultReinforcementData)
        {
            ColumnProfileType = columnGeometry.ProfileType;
            DisplaySize = columnGeometry.DisplaySize;
            ReinforcementData = new ColumnReinforcementData();
            // Group data is a copy filled from the defaults, adjusted for this geometry, so groups
            // do not share the default instance.
            ReinforcementData.SetFrom(defaultReinforcementData, columnGeometry);
            _advancedColumns = new ObservableCollection<AdvancedColumn>();
            AdvancedColumns = new ReadOnlyObservableCollection<AdvancedColumn>(_advancedColumns);
        }

        /// <summary>
        /// Выбрана ли группа
        /// </summary>
        public bool? Selected
        {
            get => _selected;
            set
            {
                // A null value coming from the UI (for example, a three-state checkbox) is treated
                // as false. Only a child column change can put the group into the indeterminate
                // null state.
                if (value is null)
                    value = false;
                if (Equals(value, _selected))
                    return;
                _selected = value;
                OnPropertyChanged();
                foreach (var advancedColumn in _advancedColumns)
                {
                    // The handler is detached while each column is set. This stops the column's
                    // change event from recomputing the group state in the middle of the loop.
                    advancedColumn.PropertyChanged -= AdvancedColumnOnPropertyChanged;
                    advancedColumn.Selected = value.Value;
                    advancedColumn.PropertyChanged += AdvancedColumnOnPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets a list of levels of the group columns
        /// </summary>
        public List<string> Levels => AdvancedColumns
            .Select(c => c.Level)
            .Distinct()
            .ToList();

        /// <summary>
        /// Gets a list of heights of the group columns
        /// </summary>
        public List<int> Heights => AdvancedColumns
            .Select(c => c.Geometry.Height)
            .Distinct()
            .ToList();

        /// <summary>
        /// Gets the columns of the group
        /// </summary>
        public ReadOnlyObservableCollection<AdvancedColumn> AdvancedColumns { get; }

        /// <summary>
        /// Gets a column profile type
        /// </summary>
        public ColumnProfileType ColumnProfileType { get; }

        /// <summary>
        /// Gets a column size
        /// </summary>
        public string DisplaySize { get; }

        /// <summary>
        /// Gets parameter value
        /// </summary>
        public string GroupParameterValue => AdvancedColumns.FirstOrDefault()?.GroupParameterValue;

        /// <summary>
        /// Данные о необходимом армировании
        /// </summary>
        public ColumnReinforcementData ReinforcementData { get; }

        /// <summary>
        /// Добавление колонны в группу
        /// </summary>
        /// <param name="advancedColumn">Колонна</param>
        public void AddColumn(AdvancedColumn advancedColumn)
        {
            // All columns in the group share this single data instance, so a change made through
            // any one column applies to the whole group.
            advancedColumn.ReinforcementData = ReinforcementData;
            advancedColumn.PropertyChanged += AdvancedColumnOnPropertyChanged;
            _advancedColumns.Add(advancedColumn);
            // Levels and Heights are computed on each read, so they must be announced whenever a
            // column is added.
            OnPropertyChanged(nameof(Levels));
            OnPropertyChanged(nameof(Heights));
        }

        private void AdvancedColumnOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AdvancedColumn.Selected))
            {
                // All selected gives true, none selected gives false, and a mix gives null. The
                // backing field is set directly to avoid the setter pushing the value back down to
                // the columns. An empty group becomes true.
                if (_advancedColumns.All(b => b.Selected))
                    _selected = true;
                else if (_advancedColumns.All(b => !b.Selected))
                    _selected = false;
                else
                    _selected = null;
                OnPropertyChanged(nameof(Selected));
            }
        }
    }
}
