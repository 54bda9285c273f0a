/*
 * Merges equal parameters from several categories into one tree node, using the first parameter
 * given as the reference for SameTo matching. On a selection status change it fills each member
 * parameter's values and groups them across members by kind and display text. Only the values
 * found in every member are kept. Checking this node pushes its state to those merged values,
 * skipping NoParameter values when checking, and each merged value pushes it on to the
 * per-category values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using mprContextFilter.Enums;
using ModPlusAPI;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Параметр, связывающий все одинаковые параметры всех категорий
    /// </summary>
    public class SameRevitParameter : BaseTreeItem
    {
        private readonly RevitParameter _commonRevitParameter;
        private readonly ObservableCollection<RevitParameter> _parameters;

        private Visibility _checkBoxVisibility = Visibility.Hidden;

        public SameRevitParameter(RevitParameter commonRevitParameter)
        {
            _commonRevitParameter = commonRevitParameter;
            // The list starts with the reference parameter, so GetCount includes it.
            _parameters = new ObservableCollection<RevitParameter>(new List<RevitParameter> { commonRevitParameter });
            ParameterValues = new ObservableCollection<SameRevitParameterValue>();
            ParameterName = commonRevitParameter.ParameterName;
            IsShared = commonRevitParameter.IsShared;
            FromType = commonRevitParameter.FromType;
            OnSelectedStatusChanged += (_, _) => FillParameterValues();
            OnCheckedStatusChanged += OnOnCheckedStatusChanged;
            OnParameterValuesFilled += (_, _) =>
            {
                if (IsSelected)
                    IsExpanded = true;
            };
        }

        public event EventHandler OnParameterValuesFilled;

        public string ParameterName { get; }
        public bool IsShared { get; }
        public bool FromType { get; }

        public Visibility CheckBoxVisibility
        {
            get => _checkBoxVisibility;
            set
            {
                if (value == _checkBoxVisibility)
                    return;
                _checkBoxVisibility = value;
                OnPropertyChanged("CheckBoxVisibility");
            }
        }

        public ObservableCollection<SameRevitParameterValue> ParameterValues { get; }

        public string ParameterValuesCount { get; private set; }

        public bool TryAdd(RevitParameter revitParameter)
        {
            // Every candidate is compared with the reference parameter only, not with later
            // members.
            if (_commonRevitParameter.SameTo(revitParameter))
            {
                _parameters.Add(revitParameter);
                return true;
            }

            return false;
        }

        public int GetCount()
        {
            return _parameters.Count;
        }

        private void FillParameterValues() => SafeExecute.Execute(() =>
        {
            // Already filled: values are not rebuilt, so members added after the first fill are
            // not reflected.
            if (ParameterValues.Any())
            {
                OnParameterValuesFilled?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (!_parameters.Any())
                return;

            var commonValues = new List<SameRevitParameterValue>();
            foreach (var parameter in _parameters)
            {
                // Makes sure each member's values exist before grouping; a member that is already
                // filled only raises its filled event.
                parameter.FillParameterValues();
                foreach (var parameterValue in parameter.ParameterValues)
                {
                    var add = false;
                    foreach (var sameParameterValue in commonValues)
                    {
                        if (sameParameterValue.TryAdd(parameterValue))
                        {
                            add = true;
                            break;
                        }
                    }

                    if (!add)
                        commonValues.Add(new SameRevitParameterValue(parameterValue));
                }
            }

            foreach (var value in commonValues)
            {
                // Keeps a merged value only when every member contributed to it, e.g. with two
                // members a value present in both has count 2 and is kept, while one present in a
                // single member is dropped.
                if (_parameters.Count == value.GetCount())
                    ParameterValues.Add(value);
            }

            OnParameterValuesFilled?.Invoke(this, EventArgs.Empty);
            // The count text is set after the filled event, e.g. three common values give "3".
            ParameterValuesCount = ParameterValues.Count.ToString();
            OnPropertyChanged("ParameterValuesCount");
        });

        private void OnOnCheckedStatusChanged(object sender, bool? e)
        {
            foreach (var value in ParameterValues)
            {
                // When checking, values of kind NoParameter are skipped; unchecking or an
                // indeterminate state reaches all of them.
                if (e.GetValueOrDefault() && value.Kind == ParameterValueKind.NoParameter)
                    continue;
                value.IsChecked = e;
            }
        }
    }
}
