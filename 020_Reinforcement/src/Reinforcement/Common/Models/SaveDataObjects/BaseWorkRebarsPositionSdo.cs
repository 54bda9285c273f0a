/*
 * Save data object for work rebar positions: a display size, rebar counts for two lines, and the
 * spacings along each line.
 */
using System.Collections.Generic;

namespace Reinforcement.Common.Models.SaveDataObjects
{
    public class BaseWorkRebarsPositionSdo
    {
        public string DisplaySize { get; set; }

        public int FirstLineRebarsCount { get; set; }

        public int SecondLineRebarsCount { get; set; }

        /// <summary>
        /// Both spacing lists start out empty rather than null, so a new object can be iterated
        /// safely.
        /// </summary>
        public List<SpaceBetweenRodsSdo> FirstLineSpaces { get; set; } =
            new List<SpaceBetweenRodsSdo>();

        public List<SpaceBetweenRodsSdo> SecondLineSpaces { get; set; } =
            new List<SpaceBetweenRodsSdo>();
    }
}
