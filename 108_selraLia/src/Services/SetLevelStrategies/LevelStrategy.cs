/*
 * Rebinds elements through FAMILY_LEVEL_PARAM and compensates through INSTANCE_SILL_HEIGHT_PARAM,
 * the same pair OpeningStrategy uses. The sill height is recalculated from the elevation
 * difference.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public class LevelStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _offsetParameter = BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM;
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.FAMILY_LEVEL_PARAM;
        
        public LevelStrategy(ResultService resultService) : base(resultService)
        {
        }

        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            // NoBind always yields null here, so this strategy can't unbind an element and logs an
            // error instead.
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

            // Only FAMILY_LEVEL_PARAM is compared, and a matching id stops the move with a
            // warning.
            if (IsSameLevelInParam(element, _levelParameter, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            // Derived from the still-current sill height and the old level, so it comes before
            // both writes.
            var newOffset = GetNewOffset(element, _offsetParameter, newLevel, oldLevel);
            
            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _offsetParameter, newOffset);
            
            return true;
        }
    }
}
