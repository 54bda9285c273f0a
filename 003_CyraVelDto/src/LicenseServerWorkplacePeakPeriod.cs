using System.Collections.Generic;

namespace CyraVel.Dto
{
    /// <summary>
    /// Выбор периода истории пиков.
    /// </summary>
    public class LicenseServerWorkplacePeakPeriod
    {
        /// <summary>
        /// Calendar year.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Months with data, 1-based, descending.
        /// </summary>
        public List<int> Months { get; set; } = new List<int>();
    }
}
