/*
 * Resolves the target level, checks the current level and the no-op case, then derives the new
 * sill height from INSTANCE_SILL_HEIGHT_PARAM. Only after that does it write FAMILY_LEVEL_PARAM
 * and the sill height, in that order.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Openings: the family level and the sill height are changed together so the opening keeps its
    /// height.
    /// </summary>
    public class OpeningStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _heightOfBottomBoxBuiltParameterEnum = BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM;
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.FAMILY_LEVEL_PARAM;
        
        public OpeningStrategy(ResultService resultService) : base(resultService)
        {
        }

        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            // Geometric choices search from the bottom of the opening's bounding box, so the
            // closest level is found relative to its lowest point.
            Level newLevel = GetNewLevel(element, levelModel);
            if (newLevel == null)
            {
                ResultService.Add(string.Format(Language.GetItem("t2"), levelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }
                
            if (!TryGetCurrentLevel(element, out Level oldLevel))
            {
                ResultService.Add(Language.GetItem("t1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _levelParameter, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            // Example: sill 0.9 on a level at 0, moved to a level at -1. The new level is lower by
            // 1, so the sill becomes 1.9.
            var newOffset = GetNewOffset(element, _heightOfBottomBoxBuiltParameterEnum, newLevel, oldLevel);
            
            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _heightOfBottomBoxBuiltParameterEnum, newOffset);
            
            // Returned after the writes even when the sill height was rejected, which only shows
            // up as an Error in ResultService.
            return true;
        }
    }
}
