/*
 * Rebinds a family instance through FAMILY_LEVEL_PARAM and compensates through
 * INSTANCE_ELEVATION_PARAM. Only the base is handled here, and there is no top-level counterpart.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public class DefaultNonLineStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _levelOffSetFamilyInstanceParam = BuiltInParameter.INSTANCE_ELEVATION_PARAM;
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.FAMILY_LEVEL_PARAM;
        
        public DefaultNonLineStrategy(ResultService resultService) : base(resultService)
        {
        }
        
        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            // The level is resolved per element, so a geometric LevelType can send different
            // elements to different levels.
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

            // Example: moving from a level at 3 to one at 0 with elevation 1 gives deltaZ 3. The
            // new level is lower, so the elevation becomes 4.
            var newOffset = GetNewOffset(element, _levelOffSetFamilyInstanceParam, newLevel, oldLevel);
            
            SetLevelParam(element, _levelParameter, newLevel);
            // A read-only elevation parameter is left as it is, with no log entry.
            SetOffSetParam(element, _levelOffSetFamilyInstanceParam, newOffset);
            
            return true;
        }
    }
}
