/*
 * Holds one strategy group's display name, description and items, plus the expanded and visible
 * flags that the selection context sets during search. Both setters raise a change only when the
 * value differs, so repeated assignments on each search pass do not notify the view.
 */
namespace belviRex.View
{
    using System.Collections.Generic;
    using System.Linq;
    using Enums;
    using ModPlusAPI.Mvvm;
    using Services;

    internal class StrategySelectionGroup : ObservableObject
    {
        private bool _isExpanded;
        /// <summary>
        /// Starts visible so every group shows before any search runs.
        /// </summary>
        private bool _isVisibleInUserInterface = true;

        public StrategySelectionGroup(StrategyGroup group, IEnumerable<StrategySelectionItem> strategies)
        {
            Group = group;
            Name = StrategyBehavior.GetGroupName(group);
            Description = StrategyBehavior.GetGroupDescription(group);
            // The items are materialised once, so later enumeration doesn't rerun the caller's
            // query.
            Strategies = strategies.ToList();
        }

        public StrategyGroup Group { get; }

        public string Name { get; }

        public string Description { get; }

        public List<StrategySelectionItem> Strategies { get; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;

                _isExpanded = value;
                OnPropertyChanged();
            }
        }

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
    }
}
