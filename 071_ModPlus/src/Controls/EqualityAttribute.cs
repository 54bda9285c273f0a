/*
 * A filter condition for attribute values. It is either a leaf holding a name, an equality type
 * and a list of values, or a group holding nested sub-conditions. StringValues gives the values as
 * one comma-joined string for serialization, and splits them back on unescaped commas. Changes to
 * the values string and to the equality type raise property notifications. Clone copies the whole
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using ModPlus.Enums;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;

namespace ModPlus.Controls
{
    /// <summary>
    /// Attribute name equality
    /// </summary>
    public class EqualityAttribute : ObservableObject, ICloneable<EqualityAttribute>
    {
        #region fields

        private ParameterEqualityType _equalityType;

        #endregion

        public EqualityAttribute()
        {
            // Both collections exist from construction on. SubConditions is get-only, so Clone
            // fills it through Add.
            Values = new List<string>();
            SubConditions = new ObservableCollection<EqualityAttribute>();
        }

        public bool IsGroup { get; set; }

        public ObservableCollection<EqualityAttribute> SubConditions { get; }

        public string Name { get; set; }

        public List<string> Values { get; set; }

        /// <summary>
        /// Строковое значение (используется только в сериализации)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string StringValues
        {
            // ["a", "b"] becomes "a,b". The setter clears Values and then refills it, so "a\,b,c"
            // gives ["a\,b", "c"] with the backslash kept, and an empty string gives one empty
            // value.
            get => string.Join(",", Values);
            set
            {
                Values.Clear();
                foreach (var val in SplitIgnoringEscapedCommas(value))
                {
                    Values.Add(val);
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Свойство видимости элементов для ввода значения
        /// </summary>
        public bool IsVisibleValues => EqualityType != ParameterEqualityType.Presence && EqualityType != ParameterEqualityType.Absence;

        public ParameterEqualityType EqualityType
        {
            get => _equalityType;
            set
            {
                if (_equalityType == value)
                    return;
                _equalityType = value;
                OnPropertyChanged();
                // IsVisibleValues depends on EqualityType, so it is notified as well. For Presence
                // and Absence the value inputs are hidden.
                OnPropertyChanged(nameof(IsVisibleValues));
            }
        }

        /// <summary>
        /// A group joins the keys of its sub-conditions recursively. A leaf concatenates name,
        /// equality type and values, so Name "W", type Presence and Values ["1"] give "WPresence1".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal string UniqName => IsGroup
            ? string.Join(",", SubConditions.Select(s => s.UniqName))
            : $"{Name}{EqualityType}{StringValues}";

        /// <summary>
        /// Индекс
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal int Index { get; set; }

        /// <summary>
        /// Добавить подусловие
        /// </summary>
        public ICommand AddSubCondition => new RelayCommand(() => SafeExecute.Execute(() => SubConditions.Add(new EqualityAttribute())));

        /// <summary>
        /// Удалить подусловие
        /// </summary>
        public ICommand RemoveSubCondition => new RelayCommand<EqualityAttribute>(value => SafeExecute.Execute(() => SubConditions.Remove(value)));

        /// <summary>
        /// Разбивка строки по запятым с игнорированием ESC-последовательности
        /// </summary>
        /// <param name="input">Входная строка</param>
        /// <returns></returns>
        private static List<string> SplitIgnoringEscapedCommas(string input)
        {
            // '(?<!\\),' Это регулярное выражение использует негативное 
            // опережающее утверждение (?<!\\), чтобы исключить разделение 
            // в местах, где перед запятой стоит обратный слеш
            return Regex.Split(input, @"(?<!\\),").ToList();
        }

        public EqualityAttribute Clone()
        {
            // Values is copied into a new list, so editing the clone's values leaves this instance
            // unchanged. Index is not copied.
            var attr = new EqualityAttribute
            {
                Name = Name, 
                Values = Values.ToList(), 
                EqualityType = EqualityType,
                IsGroup = IsGroup
            };
            foreach (var subCondition in SubConditions)
            {
                // Sub-conditions are cloned recursively, so nested groups are copied at every
                // depth.
                attr.SubConditions.Add(subCondition.Clone());
            }
            return attr;
        }
    }
}
