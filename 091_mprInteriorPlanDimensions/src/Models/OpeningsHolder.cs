namespace mprInteriorPlanDimensions.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Wrappers;

    /// <summary>
    /// Обертка над сгруппированными дверями и окнами
    /// </summary>
    public class OpeningsHolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpeningsHolder"/> class.
        /// </summary>
        /// <param name="walls">Стены</param>
        /// <param name="doors">Двери</param>
        /// <param name="windows">Окна</param>
        public OpeningsHolder(
            IReadOnlyCollection<LinearWallWrapper> walls,
            IEnumerable<FamilyInstance> doors,
            IEnumerable<FamilyInstance> windows)
        {
            DoorsInInnerWalls = new List<FamilyInstance>();
            DoorsInOuterWalls = new List<FamilyInstance>();
            WindowsInInnerWalls = new List<FamilyInstance>();
            WindowsInOuterWalls = new List<FamilyInstance>();
            // The walls are split once into two disjoint sets by IsOuterWall, so each opening is
            // looked up only among walls of one kind.
            var outerWalls = walls.Where(w => w.IsOuterWall).ToList();
            var innerWalls = walls.Where(w => !w.IsOuterWall).ToList();
            foreach (var familyInstance in doors)
            {
                // An instance with no host goes into neither list. So does an instance whose host
                // wall is not among the given walls.
                if (IsIdInListOfWalls(familyInstance.Host?.Id, outerWalls))
                {
                    DoorsInOuterWalls.Add(familyInstance);
                }

                // The two checks are independent. Because the sets are disjoint, an instance goes
                // into at most one of the lists.
                if (IsIdInListOfWalls(familyInstance.Host?.Id, innerWalls))
                {
                    DoorsInInnerWalls.Add(familyInstance);
                }
            }

            foreach (var familyInstance in windows)
            {
                if (IsIdInListOfWalls(familyInstance.Host?.Id, outerWalls))
                {
                    WindowsInOuterWalls.Add(familyInstance);
                }

                if (IsIdInListOfWalls(familyInstance.Host?.Id, innerWalls))
                {
                    WindowsInInnerWalls.Add(familyInstance);
                }
            }
        }

        /// <summary>
        /// Gets двери, расположенные в наружных стенах
        /// </summary>
        public List<FamilyInstance> DoorsInOuterWalls { get; }

        /// <summary>
        /// Gets двери, расположенные в внутренних стенах
        /// </summary>
        public List<FamilyInstance> DoorsInInnerWalls { get; }

        /// <summary>
        /// Gets окна, расположенные в наружных стенах
        /// </summary>
        public List<FamilyInstance> WindowsInOuterWalls { get; }

        /// <summary>
        /// Gets окна, расположенные в внутренних стенах
        /// </summary>
        public List<FamilyInstance> WindowsInInnerWalls { get; }

        private static bool IsIdInListOfWalls(ElementId id, IEnumerable<LinearWallWrapper> walls)
        {
            // A null id means there is no host, so it cannot match any wall.
            if (id == null) return false;
            return walls.Any(advancedWall => advancedWall.Wall.Id == id);
        }
    }
}
