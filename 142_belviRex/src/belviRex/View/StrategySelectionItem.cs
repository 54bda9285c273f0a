/*
 * Describes one selectable strategy type with its name and descriptions from StrategyBehavior. It
 * also holds a visibility flag that the search sets and the matching rule the selection context
 * uses.
 */
namespace belviRex.View
{
    using System;
    using Enums;
    using ModPlusAPI.Mvvm;
    using Services;

    internal class StrategySelectionItem : ObservableObject
    {
        private bool _isVisibleInUserInterface = true;

        public StrategySelectionItem(StrategyType strategyType)
        {
            StrategyType = strategyType;
            Name = StrategyBehavior.GetSystemName(strategyType);
            Description = StrategyBehavior.GetShortDescription(strategyType);
            LongDescription = StrategyBehavior.GetLongDescription(strategyType);
        }

        public StrategyType StrategyType { get; }

        public string Name { get; }

        public string Description { get; }

        public string LongDescription { get; }

        public bool IsVisibleInUserInterface
        {
            get => _isVisibleInUserInterface;
            set
            {
                if (_isVisibleInUserInterface == value)
                    return;

                _isVisibleInUserInterface = value;
                OnPropertyChanged();
            }
        }

        public bool IsMatch(string searchString)
        {
            // Text that parses as an integer after trailing dots are removed matches by enum value
            // only: "12." and "12" both match just the type whose value is 12, never by name.
            if (int.TryParse(searchString.TrimEnd('.'), out var typeNumber))
                return (int)StrategyType == typeNumber;

            // Otherwise it is a culture-aware, case-insensitive substring match on Name or the
            // short Description; LongDescription is not searched.
            return Contains(Name, searchString) || Contains(Description, searchString);
        }

        private static bool Contains(string source, string value)
        {
            // A null or empty source counts as no match.
            return !string.IsNullOrEmpty(source) && source.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) > -1;
        }
    }
}
