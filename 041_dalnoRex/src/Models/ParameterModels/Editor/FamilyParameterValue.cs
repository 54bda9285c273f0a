/*
 * Holds one family parameter's value for one family type, with a separate field for each storage
 * kind plus a display string and a formula. Setting the integer, boolean, double or string value
 * raises its notification and marks ValueChanged so the value is known to need saving.
 * DisplayValue and Formula leave that flag alone. A non-empty Formula makes the cell read-only.
 */
namespace dalnoRex.Models.ParameterModels.Editor
{
    using System;
    using Enums;
    using ModPlusAPI.Mvvm;
    using ViewModels;

    /// <summary>
    /// Значение параметра семейства для типа семейства
    /// </summary>
    public class FamilyParameterValue : ObservableObject
    {
        private string _displayValue;
        private int _integerValue;
        private bool _booleanValue;
        private double _doubleValue;
        private string _stringValue;
        private string _formula;
        private bool _valueChanged;
        /// <summary>
        /// Starts true, so a value counts as supported until something clears it.
        /// </summary>
        private bool _supported = true;

        /// <summary>
        /// Leaves FamilyType and FamilyParameter null, StorageType at its default and
        /// CanAssignFormula false.
        /// </summary>
        public FamilyParameterValue()
        {
        }

        /// <summary>
        /// StorageType and CanAssignFormula are copied once here, so later changes on the wrapper
        /// are not reflected.
        /// </summary>
        public FamilyParameterValue(FamilyTypeWrapper familyType, FamilyParameterWrapper familyParameter)
        {
            FamilyType = familyType;
            FamilyParameter = familyParameter;
            StorageType = familyParameter.StorageType;
            CanAssignFormula = familyParameter.FamilyParameter.CanAssignFormula;
        }

        /// <summary>
        /// Тип семейства
        /// </summary>
        public FamilyTypeWrapper FamilyType { get; }

        /// <summary>
        /// Параметр семейства
        /// </summary>
        public FamilyParameterWrapper FamilyParameter { get; }

        /// <summary>
        /// Тип данных хранилища
        /// </summary>
        public ParameterStorageType StorageType { get; }

        /// <summary>
        /// Поддержиает ли параметр возможность устанавливать формулу
        /// </summary>
        public bool CanAssignFormula { get; }

        /// <summary>
        /// Отображаемое значение (в ячейке таблицы)
        /// </summary>
        public string DisplayValue
        {
            get => _displayValue;
            set
            {
                // Display text is separate from the typed fields and never sets ValueChanged.
                if (_displayValue == value)
                    return;
                _displayValue = value;
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        /// <summary>
        /// Целочисленное значение
        /// </summary>
        public int IntegerValue
        {
            get => _integerValue;
            set
            {
                if (_integerValue == value)
                    return;
                _integerValue = value;
                OnPropertyChanged(nameof(IntegerValue));
                // Set after the notification. Nothing here clears it, so it stays true until
                // ValueChanged is reset from outside, even if the old value is restored.
                ValueChanged = true;
            }
        }

        /// <summary>
        /// Значение bool
        /// </summary>
        public bool BooleanValue
        {
            get => _booleanValue;
            set
            {
                if (_booleanValue == value)
                    return;
                _booleanValue = value;
                OnPropertyChanged(nameof(BooleanValue));
                ValueChanged = true;
            }
        }

        /// <summary>
        /// Числовое значение (double)
        /// </summary>
        public double DoubleValue
        {
            get => _doubleValue;
            set
            {
                // Changes under 0.001 are ignored: with 1.0 stored, 1.0005 is dropped and
                // ValueChanged stays as it is, while 1.002 is stored and marks the value changed.
                if (Math.Abs(_doubleValue - value) < 0.001)
                    return;
                _doubleValue = value;
                OnPropertyChanged(nameof(DoubleValue));
                ValueChanged = true;
            }
        }

        /// <summary>
        /// Строковое значение (в том числе ElementId)
        /// </summary>
        public string StringValue
        {
            get => _stringValue;
            set
            {
                // Ordinal comparison, so null and empty count as different and switching between
                // them marks the value changed.
                if (_stringValue == value)
                    return;
                _stringValue = value;
                OnPropertyChanged(nameof(StringValue));
                ValueChanged = true;
            }
        }

        /// <summary>
        /// Признак того, что ячейка таблицы должна иметь ReadOnly формат
        /// </summary>
        public bool IsReadOnly => !string.IsNullOrEmpty(Formula);

        /// <summary>
        /// Значение формулы
        /// </summary>
        public string Formula
        {
            get => _formula;
            set
            {
                if (_formula == value)
                    return;
                _formula = value;
                OnPropertyChanged(nameof(Formula));
                // IsReadOnly is computed from Formula, so it needs its own notification for the
                // grid cell to update.
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Значение изменилось (необходимо сохранять)
        /// </summary>
        public bool ValueChanged
        {
            get => _valueChanged;
            set
            {
                if (_valueChanged == value)
                    return;
                _valueChanged = value;
                OnPropertyChanged(nameof(ValueChanged));
            }
        }

        /// <summary>
        /// Значение поддерживается
        /// </summary>
        public bool Supported
        {
            get => _supported;
            set
            {
                if (_supported == value)
                    return;
                _supported = value;
                OnPropertyChanged(nameof(Supported));
            }
        }
    }
}
