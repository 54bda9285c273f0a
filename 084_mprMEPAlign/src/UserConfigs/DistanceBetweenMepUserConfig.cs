/*
 * Bindable settings for the distance-between-curves dialog. Three boolean fields carry the state.
 * IsRelativeVertical and IsFromAxis are inverse views of two of them, so each pair of opposite
 * options drives a single field. Distance starts at 100. SelectDistanceCommand can replace
 * Distance and then announces the change itself.
 */
namespace mprMEPAlign.UserConfigs
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using ModPlusAPI.Mvvm;

    public class DistanceBetweenMepUserConfig : ObservableObject
    {
        private bool _isWithEdges;
        private bool _isRelativeHorisont; // true : расстояние по горизонтали, false - по вертикали
        private bool _isWhithInsulation;

        /// <summary>
        /// С изоляцией
        /// </summary>
        public bool IsWhithInsulation
        {
            get => _isWhithInsulation;
            set
            {
                // Returning early means a binding that writes back an unchanged value raises no
                // change notification.
                if (value == _isWhithInsulation)
                    return;

                _isWhithInsulation = value;
                OnPropertyChanged(nameof(IsWhithInsulation));
            }
        }

        /// <summary>
        /// Использовать расстояние по горизонтали
        /// </summary>
        public bool IsRelativeHorisont
        {
            get => _isRelativeHorisont;
            set
            {
                if (value == _isRelativeHorisont)
                    return;

                _isRelativeHorisont = value;
                OnPropertyChanged(nameof(IsRelativeHorisont));
            }
        }

        /// <summary>
        /// Использовать расстояние по вертикали
        /// </summary>
        public bool IsRelativeVertical
        {
            // Writes through IsRelativeHorisont. Only the name IsRelativeHorisont is announced as
            // changed, never IsRelativeVertical.
            get => !_isRelativeHorisont;
            set => IsRelativeHorisont = !value;
        }

        public bool IsWithEdges
        {
            get => _isWithEdges;
            set
            {
                if (value == _isWithEdges)
                    return;

                _isWithEdges = value;
                OnPropertyChanged(nameof(IsWithEdges));
            }
        }

        public bool IsFromAxis
        {
            // Inverse of IsWithEdges. Setting it to true stores false in _isWithEdges.
            get => !_isWithEdges;
            set => IsWithEdges = !value;
        }

        public bool IsCycle { get; set; }

        /// <summary>
        /// A plain auto-property, so assigning it directly raises no notification.
        /// </summary>
        public double Distance { get; set; } = 100;

        /// <summary>
        /// Each read builds a new command object. The handler assigns the chosen value and then
        /// raises the notification that the Distance setter does not.
        /// </summary>
        public ICommand SelectDistanceCommand => new RelayCommand<double>(
            d =>
            {
                Distance = d;
                OnPropertyChanged(nameof(Distance));
            });

        public ObservableCollection<double> LastUsedDistances { get; set; } = new ObservableCollection<double>();
    }
}
