/*
 * Keeps a group of intersections that share reinforcement data, and exposes a combined type label
 * and a selection flag for binding to a view. Add gives each added intersection the group's
 * current ReinforcementData and sets the group as its parent. Add and RemoveAt both raise a change
 * notice for IntersectionType so that bound views read it again. Reading IntersectionType also
 * recomputes CanBeSelected and may clear Selected, so the selection state follows the member types
 * each time the label is read.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models.ReinforcementAdvancedData;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace Reinforcement.Common.Models.Intersections
{
    /// <summary>
    /// Base abstract class for intersections groups
    /// </summary>
    public abstract class BaseIntersectionsGroup : ObservableObject, IIntersectionsGroup
    {
        /// <summary>
        /// Groups start selected. The IntersectionType getter switches this off when every member
        /// has an undefined type.
        /// </summary>
        private bool _selected = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseIntersectionsGroup"/> class.
        /// </summary>
        protected BaseIntersectionsGroup()
        {
            Intersections = new ObservableCollection<BaseIntersection>();
        }

        /// <summary>
        /// Collection of intersections
        /// </summary>
        public ObservableCollection<BaseIntersection> Intersections { get; }

        /// <inheritdoc />
        public BaseIntersectionReinforcementData ReinforcementData { get; protected set; }

        /// <inheritdoc />
        public string IntersectionType
        {
            get
            {
                // An empty group yields an empty label and leaves CanBeSelected and Selected as
                // they were.
                if (Intersections.Count == 0)
                    return string.Empty;

                var intersectionNames = Intersections
                    .Select(wallsIntersection => wallsIntersection.IntersectionTypeDisplayName).ToList();
                // The group is disabled and deselected only when every member is Undefined. A
                // single defined member keeps it selectable.
                if (Intersections.All(i => i.IntersectionType == Enums.IntersectionType.Undefined))
                {
                    CanBeSelected = false;
                    Selected = false;
                }
                else
                    CanBeSelected = true;

                OnPropertyChanged(nameof(CanBeSelected));

                var distinctList = intersectionNames.Distinct().ToList();

                // When all members share one display name, that name is shown as is. Two or more
                // different names show the localized text stored under key ri5 instead.
                return distinctList.Count == 1 ? distinctList.First() : Language.GetItem("RevitDlls", "ri5");
            }
        }

        /// <inheritdoc />
        public bool Selected
        {
            get => _selected;
            set
            {
                if (value == _selected)
                    return;
                _selected = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool CanBeSelected { get; private set; }

        /// <summary>
        /// Add intersection to group
        /// </summary>
        /// <param name="intersection">Intersection</param>
        public void Add(BaseIntersection intersection)
        {
            // The intersection receives the reference the group holds at the moment of adding, and
            // the group becomes its parent.
            intersection.ReinforcementData = ReinforcementData;
            intersection.ParentGroup = this;
            Intersections.Add(intersection);
            OnPropertyChanged(nameof(IntersectionType));
        }

        /// <summary>
        /// Remove intersection from group by index
        /// </summary>
        /// <param name="index">Intersection index</param>
        public void RemoveAt(int index)
        {
            var intersection = Intersections[index];
            // The parent link is cleared before removal. An index out of range throws from the
            // indexer before anything is changed.
            intersection.ParentGroup = null;
            Intersections.RemoveAt(index);
            OnPropertyChanged(nameof(IntersectionType));
        }
    }
}
