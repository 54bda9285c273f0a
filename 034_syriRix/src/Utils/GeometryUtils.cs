/*
 * Finds a reference level for a 3D point. It prefers the level at or directly below the point's
 * elevation and falls back to the nearest level above when none is below.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using static RenbeRia.ModPlus;

namespace syriRix.Utils
{
    internal static class GeometryUtils
    {
        /// <summary>
        /// Example: with levels at elevations 0, 3 and 6 and point Z = 4, the result is 3. With
        /// point Z = -1, there is no level below, so the fallback returns 0. If there are no
        /// levels, it returns null. On equal distances, the first level found is kept.
        /// </summary>
        public static Level FindNearestUnderLevel(XYZ point)
        {
            var allLevels = new FilteredElementCollector(UiApplication.ActiveUIDocument.Document)
                .OfClass(typeof(Level)).OfType<Level>().ToList();
            Level topLevel = null;
            var topLevelDiff = double.NaN;
            foreach (Level level in allLevels)
            {
                if (level.Elevation > point.Z)
                    continue;
                var diff = Math.Abs(level.Elevation - point.Z);
                if (double.IsNaN(topLevelDiff) || diff < topLevelDiff)
                {
                    topLevel = level;
                    topLevelDiff = diff;
                }
            }

            // `topLevelDiff` is still NaN here because the first pass found nothing, so the second
            // pass starts fresh and checks every level.
            if (topLevel == null)
            {
                // so, level was not found
                foreach (Level level in allLevels)
                {
                    var diff = Math.Abs(level.Elevation - point.Z);
                    if (double.IsNaN(topLevelDiff) || diff < topLevelDiff)
                    {
                        topLevel = level;
                        topLevelDiff = diff;
                    }
                }
            }

            return topLevel;
        }
    }
}
