namespace jalviTec.Models
{
    using System.Linq;
    using Reinforcement.Common.Models.Intersections;

    /// <summary>
    /// IntersectionsGroup
    /// </summary>
    public class IntersectionsGroup : BaseIntersectionsGroup
    {
        /// <summary>
        /// Инициализация нового экземпляра <see cref="IntersectionsGroup"/>
        /// </summary>
        /// <param name="defaultReinforcementData">Данные об усилении по умолчанию</param>
        public IntersectionsGroup(ReinforcementAdvancedData.WallsIntersectionReinforcementData defaultReinforcementData)
        {
            // Every summary string depends on Intersections, so all are re-raised on any change.
            Intersections.CollectionChanged += (_, _) =>
            {
                OnPropertyChanged("Levels");
                OnPropertyChanged("Widths");
                OnPropertyChanged("Heights");
                OnPropertyChanged("ParametersForGrouping");
                OnPropertyChanged("IntersectionType");
            };

            ReinforcementData = new ReinforcementAdvancedData.WallsIntersectionReinforcementData();
            ReinforcementData.SetFrom(defaultReinforcementData);
        }

        /// <summary>
        /// Строка уровней всех элементов
        /// </summary>
        public string Levels =>
            string.Join(", ", Intersections.OfType<WallsIntersection>().SelectMany(i => i.Levels).Distinct());

        /// <summary>
        /// Строка ширин всех элементов
        /// </summary>
        public string Widths =>
            string.Join(", ", Intersections.OfType<WallsIntersection>().SelectMany(i => i.Widths).Distinct());

        /// <summary>
        /// Строка высот всех элементов
        /// </summary>
        public string Heights =>
            string.Join(", ", Intersections.OfType<WallsIntersection>().SelectMany(i => i.Heights).Distinct());

        /// <summary>
        /// Строка значений всех параметров группировки всех элементов
        /// </summary>
        public string ParametersForGrouping => string.Join(
            ", ",
            Intersections.OfType<WallsIntersection>().SelectMany(
                i => i.Elements.OfType<AdvancedWall>().Select(w => w.ParameterForIntersectionsGrouping))
                .Distinct());
    }
}
