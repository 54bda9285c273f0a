namespace mprMEPAlign.Models
{
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Угол, на который можно поворачивать трассу при множественном выравнивании
    /// </summary>
    public class AngleItem : ObservableObject
    {
        private double _angle;
        private bool _isChecked = true;

        /// <summary>
        /// Угол в градусах
        /// </summary>
        public double Angle
        {
            get => _angle;
            set
            {
                if (value.Equals(_angle))
                    return;
                _angle = value;
                OnPropertyChanged(nameof(Angle));
            }
        }

        /// <summary>
        /// Угол используется
        /// </summary>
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
