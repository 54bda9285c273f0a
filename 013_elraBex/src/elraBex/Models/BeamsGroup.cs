namespace elraBex.Models
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using Enums;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Группа/семейство исходных балок
    /// </summary>
    public class BeamsGroup : ObservableObject
    {
        private readonly ObservableCollection<AdvancedBeam> _advancedBeams;
        /// <summary>
        /// Starts selected; null means some but not all child beams are selected.
        /// </summary>
        private bool? _selected = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeamsGroup"/> class.
        /// </summary>
        /// <param name="beamGeometry">Геометрия, имя семейства и типоразмера исходной балки</param>
        /// <param name="defaultReinforcementData">Шаблонные значения для взаимодействия с вкладкой "Данные группы исходных балок" главного окна плагина</param>
        public BeamsGroup(AdvancedBeamGeometry beamGeometry, ReinforcementAdvancedData.BeamReinforcementData defaultReinforcementData)
        {
            BeamProfileType = beamGeometry.ProfileType;
            DisplaySize = beamGeometry.DisplaySize;
            ReinforcementData = new ReinforcementAdvancedData.BeamReinforcementData();
            ReinforcementData.SetFrom(defaultReinforcementData, beamGeometry);
            _advancedBeams = new ObservableCollection<AdvancedBeam>();
            AdvancedBeams = new ReadOnlyObservableCollection<AdvancedBeam>(_advancedBeams);
        }

        /// <summary>Признак выбраны все дочерние балки</summary>
        public bool? Selected
        {
            get => _selected;
            set
            {
                // A null assignment from the tri-state checkbox is treated as false, so the user
                // can only choose all or none.
                if (!value.HasValue)
                    value = false;
                if (Equals(value, _selected)) return;

                _selected = value;
                OnPropertyChanged(nameof(Selected));

                foreach (var beam in _advancedBeams)
                {
                    // The handler is detached while each beam is set so that its recalculation of
                    // the group state does not fire for every beam.
                    beam.PropertyChanged -= AdvancedBeamOnPropertyChanged;
                    beam.Selected = value.Value;
                    beam.PropertyChanged += AdvancedBeamOnPropertyChanged;
                }
            }
        }

        /// <summary>Уровни, на которых встречаются дочерние балки</summary>
        public List<string> Levels => AdvancedBeams.Select(c => c.Level).Distinct().ToList();

        /// <summary>Коллекция дочерних балок</summary>
        public ReadOnlyObservableCollection<AdvancedBeam> AdvancedBeams { get; }

        /// <summary>Тип семейства балок</summary>
        public BeamProfileType BeamProfileType { get; }

        /// <summary>Строка с типоразмерами дочерних исходных балок</summary>
        public string DisplaySize { get; }

        /// <summary>Значение параметра группы первой балки. Если балок несколько, то берется первый параметр.</summary>
        public string? GroupParameterValue => AdvancedBeams.FirstOrDefault()?.GroupParameterValue;

        /// <summary>Локальный объект данных армирования. Содержит индивидуальные значения для данной группы</summary>
        public ReinforcementAdvancedData.BeamReinforcementData ReinforcementData { get; }

        /// <summary>
        /// Метод добавляет вновь созданную расширенную исходную балку в данную группу
        /// </summary>
        /// <param name="advancedBeam">Расширенная исходная балка</param>
        public void AddBeam(AdvancedBeam advancedBeam)
        {
            // All beams of the group share one reinforcement data object, so editing it changes
            // every beam.
            advancedBeam.ReinforcementData = ReinforcementData;
            advancedBeam.PropertyChanged += AdvancedBeamOnPropertyChanged;
            _advancedBeams.Add(advancedBeam);
            // Levels is computed on demand, so its change is raised manually when a beam is added.
            OnPropertyChanged(nameof(Levels));
        }

        private void AdvancedBeamOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AdvancedBeam.Selected))
            {
                // Writes the field directly so the setter does not push the value back to the
                // beams; with no beams All returns true and the group counts as selected.
                if (_advancedBeams.All(b => b.Selected))
                    _selected = true;
                else if (_advancedBeams.All(b => !b.Selected))
                    _selected = false;
                else _selected = null;

                OnPropertyChanged(nameof(Selected));
            }
        }
    }
}
