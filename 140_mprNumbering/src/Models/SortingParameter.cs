/*
 * Describes one entry of the additional sorting: an XML-ignored ExtParameter, its persisted name,
 * and a sort direction that defaults to ascending. Each setter notifies only when the value
 * differs. Assigning a non-null Parameter copies its name into ParameterName, while assigning null
 * leaves the name, so NumberingConfiguration.SelectParameters can resolve the parameter again from
 * that name.
 */
namespace mprNumbering.Models
{
    using System.Xml.Serialization;
    using ModPlusAPI.Mvvm;
    using Enums;

    /// <summary>
    /// Параметр сортировки
    /// </summary>
    public class SortingParameter : ObservableObject
    {
        private ExtParameter _parameter;
        private string _parameterName;
        private OrderDirection _orderDirection = OrderDirection.Ascending;

        /// <summary>
        /// Параметр
        /// </summary>
        [XmlIgnore]
        public ExtParameter Parameter
        {
            get => _parameter;
            set
            {
                // The comparison is by reference, so a different ExtParameter object with the same
                // name still replaces the current one and raises a notification.
                if (ReferenceEquals(_parameter, value))
                    return;
                _parameter = value;
                if (value != null)
                    ParameterName = value.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public string ParameterName
        {
            get => _parameterName;
            set
            {
                if (_parameterName == value)
                    return;
                _parameterName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Направление сортировки для этого параметра
        /// </summary>
        public OrderDirection OrderDirection
        {
            get => _orderDirection;
            set
            {
                if (_orderDirection == value)
                    return;
                _orderDirection = value;
                OnPropertyChanged();
            }
        }
    }
}
