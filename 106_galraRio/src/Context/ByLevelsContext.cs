/*
 * Context for splitting at levels: it adds no picking of its own and keeps the list it is given,
 * the same list instance MainContext builds.
 */
using System.Collections.Generic;
using galraRio.Enums;
using galraRio.Wrappers;

namespace galraRio.Context
{
    /// <summary>
    /// Разрезание по отмеченным уровням
    /// </summary>
    public class ByLevelsContext : PartContextBase
    {
        public ByLevelsContext(List<LevelWrapper> levels)
        {
            Levels = levels;
        }

        /// <inheritdoc />
        public override SplitMethod SplitMethod => SplitMethod.ByLevels;

        /// <summary>Уровни документа</summary>
        public List<LevelWrapper> Levels { get; }
    }
}
