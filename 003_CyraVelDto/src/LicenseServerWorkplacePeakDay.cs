using System;

namespace CyraVel.Dto
{
    /// <summary>
    /// Суточный пик занятых и требуемых рабочих мест.
    /// </summary>
    public class LicenseServerWorkplacePeakDay
    {
        /// <summary>
        /// Product label - "AutoCAD" or "Revit".
        /// </summary>
        public string Product { get; set; } = string.Empty;

        /// <summary>
        /// Local date of the samples.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Peak sum of occupied counters (occupied + reserved).
        /// </summary>
        public int PeakOccupied { get; set; }

        /// <summary>
        /// Peak sum of requested counters (occupied + pending).
        /// </summary>
        public int PeakRequested { get; set; }
    }
}
