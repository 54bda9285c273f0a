using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Reinforcement.Common.Models.WorkRebarsPosition;

namespace elmeVio.Models
{
    /// <summary>
    /// Группа рабочей арматуры по сторонам
    /// </summary>
    public class WorkRebarBySideGroup
    {
        /// <summary>
        /// Создание группы рабочей арматуры по направлению сторон
        /// </summary>
        /// <param name="sideVector">Вектор направления (унитарный)</param>
        /// <param name="isBiggestSide">Это большая сторона или нет</param>
        /// <param name="workRebars">Данные о рабочей арматуре</param>
        public WorkRebarBySideGroup(XYZ sideVector, bool isBiggestSide, IEnumerable<WorkRebarData> workRebars)
        {
            // The vector is stored as given. Callers pass a unit vector.
            SideVector = sideVector;
            IsBiggestSide = isBiggestSide;
            // The sequence is copied into a new list, so later changes to the source do not reach
            // the group.
            WorkRebars = workRebars.ToList();
        }

        /// <summary>
        /// Вектор направления (унитарный)
        /// </summary>
        public XYZ SideVector { get; }

        /// <summary>
        /// Это большая сторона или нет
        /// </summary>
        public bool IsBiggestSide { get; }

        /// <summary>
        /// Данные о рабочей арматуре
        /// </summary>
        public List<WorkRebarData> WorkRebars { get; }
    }
}
