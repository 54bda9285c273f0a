/*
 * Moves a Revit element onto another level while keeping its absolute height. Each subclass's
 * SetNewLevel follows the same order: resolve the target with GetNewLevel, read the current level
 * with TryGetCurrentLevel, and stop early through IsSameLevelInParam. It then computes the
 * compensating offset with GetNewOffset before anything changes, and writes the level with
 * SetLevelParam and the offset with SetOffSetParam. Level searches share the document captured at
 * construction and the optional VisibleLevelIds filter, and problems are logged to the shared
 * ResultService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public abstract class BaseStrategy
    {
        /// <summary>
        /// Decimal places that elevations are rounded to before they are compared, so values that
        /// differ only past the sixth decimal count as equal. Sorting still uses the unrounded
        /// elevations.
        /// </summary>
        private const int RoundValue = 6;

        /// <summary>
        /// The shown implementations log and return false when no target or current level is found,
        /// or when the target is already assigned. Otherwise they return true after the level and
        /// offset writes.
        /// </summary>
        public abstract bool SetNewLevel(Element element, Models.LevelModel levelModel);

        protected BaseStrategy(ResultService resultService)
        {
            ResultService = resultService;
            Doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
        }

        protected ResultService ResultService { get; }

        protected Document Doc { get; }

        /// <summary>
        /// When null, every Level in the document is a candidate in closest-level searches. When
        /// set, only levels whose ids it contains are candidates, so an empty set makes every
        /// search return null.
        /// </summary>
        public HashSet<ElementId> VisibleLevelIds { get; set; }

        /// <summary>
        /// Model returns the explicitly chosen level, and NoBind returns null, which callers report
        /// as an error. Every other LevelType falls through to a geometric search, and isTopLevel
        /// switches that search to the element's top.
        /// </summary>
        protected Level GetNewLevel(Element element, Models.LevelModel levelModel, bool isTopLevel = false)
        {
            switch (levelModel.LevelType)
            {
                case Enums.LevelType.Model:
                    return (Level)Doc.GetElement(levelModel.LevelId);
                case Enums.LevelType.NoBind:
                    return null;
                case Enums.LevelType.ClosestBelow:
                    return GetClosestLevel(element, isTopLevel, LevelSearchDirection.Below);
                case Enums.LevelType.ClosestAbove:
                    return GetClosestLevel(element, isTopLevel, LevelSearchDirection.Above);
                default:
                    return GetClosestLevel(element, isTopLevel, LevelSearchDirection.Any);
            }
        }
        
        /// <summary>
        /// With levelParam left at INVALID the level comes from element.LevelId, otherwise from the
        /// ElementId stored in that parameter. Any exception during the lookup is swallowed and
        /// reported as false with oldLevel null.
        /// </summary>
        protected bool TryGetCurrentLevel(Element element, out Level oldLevel, BuiltInParameter levelParam = BuiltInParameter.INVALID)
        {
            try
            {
                if (levelParam != BuiltInParameter.INVALID)
                    oldLevel = Doc.GetElement(element.get_Parameter(levelParam).AsElementId()) as Level;
                else
                    oldLevel = Doc.GetElement(element.LevelId) as Level;

                if (oldLevel == null)
                    return false;
            }
            catch
            {
                oldLevel = null;
                return false;
            }

            return true;
        }

        protected void SetOffSetParam(Element element, BuiltInParameter parameter, double newOffset)
        {
            Parameter param = element.get_Parameter(parameter);
            // A read-only offset is skipped silently. A rejected Set is logged as an Error instead
            // of throwing, so the caller's return value is unaffected.
            if (param.IsReadOnly)
                return;

            if (!param.Set(newOffset))
            {
                ResultService.Add(string.Format(Language.GetItem("t7"), param.Element.Name, newOffset), element.Id.ToString(), ResultItemType.Error);
            }
        }

        /// <summary>
        /// Shifts the offset by the elevation difference so the absolute height stays put. Example:
        /// old level at 10, new level at 13, offset 2. The new level is higher, deltaZ is 3 and the
        /// result is -1, and 13 + (-1) equals the former 10 + 2.
        /// </summary>
        protected double GetNewOffset(Element element, BuiltInParameter parameter, Level newLevel, Level oldLevel)
        {
            double currentOffset = element.get_Parameter(parameter).AsDouble();
            
            double deltaZ = Math.Abs(oldLevel.Elevation - newLevel.Elevation);
            
            return newLevel.Elevation > oldLevel.Elevation
                ? currentOffset - deltaZ
                : currentOffset + deltaZ;
        }

        /// <summary>
        /// Unlike SetOffSetParam, a missing parameter or a rejected Set throws, and the exception
        /// leaves the strategy's SetNewLevel. A read-only parameter returns with no change and no
        /// log entry.
        /// </summary>
        protected void SetLevelParam(Element element, BuiltInParameter builtInParameter, Level newLevel)
        {
            Parameter param = element.get_Parameter(builtInParameter);
            if (param == null)
            {
                throw new Exception(string.Format(Language.GetItem("t8"), builtInParameter));
            }
            
            if (param.IsReadOnly)
                return;

            if (!param.Set(newLevel.Id))
            {
                throw new Exception(string.Format(Language.GetItem("t2"), param.Element.Name, newLevel.Name));
            }
        }

        protected bool IsSameLevelInParam(Element element, BuiltInParameter builtInParameter, Level newLevel)
        {
            Parameter param = element.get_Parameter(builtInParameter);
            if (param == null)
                return false;
            if (param.StorageType != StorageType.ElementId)
                return false;
            if (newLevel == null)
                return false;
            return param.AsElementId() == newLevel.Id;
        }
        
        /// <summary>
        /// Example with levels at 0, 3 and 6: referenceZ 4 has no exact match, below is 3 and above
        /// is 6, so Any picks 3 because 4-3 &lt;= 6-4, and ties go to the lower level. Below and
        /// Above prefer the strictly lower or higher level over an exact match, so referenceZ 3
        /// with Below returns the level at 0.
        /// </summary>
        protected Level GetClosestLevel(double referenceZ, double? minElevation, LevelSearchDirection direction)
        {
            referenceZ = Math.Round(referenceZ, RoundValue);

            var allLevels = new FilteredElementCollector(Doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(Level))
                .OfType<Level>()
                .ToList();

            if (this.VisibleLevelIds != null)
            {
                allLevels = allLevels.Where(l => this.VisibleLevelIds.Contains(l.Id)).ToList();
            }

            if (minElevation.HasValue)
            {
                var bottomZ = Math.Round(minElevation.Value, RoundValue);
                allLevels = allLevels.Where(l => Math.Round(l.ProjectElevation, RoundValue) > bottomZ).ToList();
            }

            Level exact = allLevels.FirstOrDefault(l => Math.Round(l.ProjectElevation, RoundValue) == referenceZ);

            Level below = allLevels
                .Where(l => Math.Round(l.ProjectElevation, RoundValue) < referenceZ)
                .OrderByDescending(l => l.ProjectElevation)
                .FirstOrDefault();

            Level above = allLevels
                .Where(l => Math.Round(l.ProjectElevation, RoundValue) > referenceZ)
                .OrderBy(l => l.ProjectElevation)
                .FirstOrDefault();

            switch (direction)
            {
                case LevelSearchDirection.Below:
                    return below ?? exact ?? above;
                case LevelSearchDirection.Above:
                    return above ?? exact ?? below;
                default:
                    return exact ?? GetNearest(below, above, referenceZ);
            }
        }

        private Level GetClosestLevel(Element element, bool isTopLevel, LevelSearchDirection direction)
        {
            BoundingBoxXYZ bb = element.get_BoundingBox(null);
            if (bb == null) return null;

            double referenceZ = isTopLevel ? bb.Max.Z : bb.Min.Z;
            // For a top level the search starts from the bounding box top and skips levels at or
            // below the box bottom. For a base level it starts from the bottom with nothing
            // skipped, and a null box has already returned null.
            double? minElevation = isTopLevel ? (double?)bb.Min.Z : null;

            return GetClosestLevel(referenceZ, minElevation, direction);
        }
        
        private static Level GetNearest(Level below, Level above, double referenceZ)
        {
            if (below == null) return above;
            if (above == null) return below;

            return referenceZ - below.ProjectElevation <= above.ProjectElevation - referenceZ
                ? below
                : above;
        }
        
        protected enum LevelSearchDirection
        {
            Any,
            Below,
            Above
        }
    }
}
