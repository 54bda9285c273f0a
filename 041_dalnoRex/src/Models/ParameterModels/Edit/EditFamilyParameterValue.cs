/*
 * Holds a formula and value pair as strings for IFamilyParameterValue; each setter ignores an
 * unchanged value and otherwise stores it and raises a change notification so bound views refresh.
 */
namespace dalnoRex.Models.ParameterModels.Edit
{
    using Abstractions;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Значения параметра для семейства в режиме редактора семейства
    /// </summary>
    public class EditFamilyParameterValue : ObservableObject, IFamilyParameterValue
    {
        private string _formula;
        private string _value;

        /// <inheritdoc />
        public string Formula
        {
            get => _formula;
            set
            {
                // Ordinal string equality, so null and an empty string count as different and
                // switching between them still notifies.
                if (value == _formula)
                    return;
                _formula = value;
                OnPropertyChanged(nameof(Formula));
            }
        }

        /// <inheritdoc />
        public string Value
        {
            get => _value;
            set
            {
                if (value == _value)
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}
