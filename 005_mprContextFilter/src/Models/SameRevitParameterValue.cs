/*
 * Links values with the same kind and display text from different categories' parameters. Checking
 * the merged value sets every linked RevitParameterValue to the same state, and the merged value
 * becomes unchecked once all linked values are unchecked.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using mprContextFilter.Enums;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Отображает параметр со всех категорий
    /// </summary>
    public class SameRevitParameterValue : BaseTreeItem
    {
        private readonly List<RevitParameterValue> _values;

        public SameRevitParameterValue(RevitParameterValue commonRevitParameterValue)
        {
            commonRevitParameterValue.PropertyChanged += SubRevitParameterValueOnPropertyChanged;
            _values = new List<RevitParameterValue> { commonRevitParameterValue };
            DisplayValue = commonRevitParameterValue.DisplayValue;
            Kind = commonRevitParameterValue.Kind;
            OnCheckedStatusChanged += OnOnCheckedStatusChanged;
        }

        public string DisplayValue { get; }

        public ParameterValueKind Kind { get; }
        
        /// <summary>
        /// An added value is also watched for IsChecked changes.
        /// </summary>
        public bool TryAdd(RevitParameterValue value)
        {
            if (Kind == value.Kind && DisplayValue == value.DisplayValue)
            {
                value.PropertyChanged += SubRevitParameterValueOnPropertyChanged;
                _values.Add(value);
                return true;
            }

            return false;
        }

        public int GetCount()
        {
            return _values.Count;
        }

        private void OnOnCheckedStatusChanged(object sender, bool? e)
        {
            foreach (var value in _values)
            {
                // Copies this node's own IsChecked to every linked value.
                value.IsChecked = IsChecked;
            }
        }

        private void SubRevitParameterValueOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                // Only the all-unchecked case flows upward: with two linked values, unchecking one
                // leaves this node as it is, and unchecking both sets it to false.
                if (_values.All(v => v.IsChecked == false))
                    IsChecked = false;
            }
        }
    }
}
