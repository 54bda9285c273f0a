using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace mprMEPRotate.UserConfigs
{
    /// <summary>
    /// Settings of the rotation about a connection, kept between runs
    /// </summary>
    public class MepRotateUserConfig : ObservableObject
    {
        private double _angle = 90;
        private bool _isRotateAllConnectedElements = true;
        private bool _isRotateConnectedlongitudinalElements;

        /// <summary>
        /// Angle of one turn, degrees
        /// </summary>
        public double Angle
        {
            get => _angle;
            set
            {
                _angle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rotate the elements connected to the other ends of the fitting too
        /// </summary>
        public bool IsRotateAllConnectedElements
        {
            get => _isRotateAllConnectedElements;
            set
            {
                _isRotateAllConnectedElements = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rotate the elements connected along the axis too
        /// </summary>
        public bool IsRotateConnectedlongitudinalElements
        {
            get => _isRotateConnectedlongitudinalElements;
            set
            {
                _isRotateConnectedlongitudinalElements = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The fitting has elements along the axis (the option above is shown), taken from the model each run
        /// </summary>
        [XmlIgnore]
        public bool HaslongitudinalConnection { get; set; }
    }
}
