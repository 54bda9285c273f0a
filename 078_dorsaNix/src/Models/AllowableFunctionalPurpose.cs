using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace dorsaNix.Models
{
    /// <summary>
    /// Допустимое функциональное назначение
    /// </summary>
    public class AllowableFunctionalPurpose : ObservableObject, ICloneable<AllowableFunctionalPurpose>
    {
        private string _value = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowableFunctionalPurpose"/> class.
        /// </summary>
        public AllowableFunctionalPurpose()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AllowableFunctionalPurpose"/> class.
        /// </summary>
        /// <param name="value">Значение</param>
        public AllowableFunctionalPurpose(string value)
        {
            // Only this constructor trims; the Value setter stores input as given. A null value
            // throws here.
            _value = value.Trim();
        }

        /// <summary>
        /// Значение
        /// </summary>
        public string Value
        {
            get => _value;
            set
            {
                // No change notification when the value is unchanged.
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>Clone object</summary>
        /// <returns>Cloned object</returns>
        public AllowableFunctionalPurpose Clone()
        {
            // Value goes through the setter, so an untrimmed value is copied as is.
            return new AllowableFunctionalPurpose
            {
                Value = Value
            };
        }
    }
}
