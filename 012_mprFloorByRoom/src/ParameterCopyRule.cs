using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

namespace mprFloorByRoom
{
    /// <summary>
    /// Правило копирования значения параметра помещения в параметр созданного пола
    /// </summary>
    public class ParameterCopyRule : ObservableObject
    {
        private string _from;
        private string _to;

        /// <summary>
        /// Имя параметра помещения
        /// </summary>
        public string From
        {
            get => _from;
            set
            {
                if (_from == value)
                    return;
                _from = value;
                OnPropertyChanged(nameof(From));
                OnPropertyChanged(nameof(Valid));
            }
        }

        /// <summary>
        /// Имя параметра пола
        /// </summary>
        public string To
        {
            get => _to;
            set
            {
                if (_to == value)
                    return;
                _to = value;
                OnPropertyChanged(nameof(To));
                OnPropertyChanged(nameof(Valid));
            }
        }

        /// <summary>
        /// Заданы оба параметра
        /// </summary>
        [XmlIgnore]
        public bool Valid => !string.IsNullOrEmpty(From) && !string.IsNullOrEmpty(To);
    }
}
