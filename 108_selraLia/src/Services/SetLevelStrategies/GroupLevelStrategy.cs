/*
 * Moves groups to another level through GROUP_LEVEL and rewrites GROUP_OFFSET_FROM_LEVEL by the
 * elevation difference, keeping the group at the same absolute height.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public class GroupLevelStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _offsetFromLevelParam = BuiltInParameter.GROUP_OFFSET_FROM_LEVEL;
        private readonly BuiltInParameter _groupBaseLevelParamEnum = BuiltInParameter.GROUP_LEVEL;
        
        public GroupLevelStrategy(ResultService resultService) : base(resultService)
        {
        }

        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            Level newLevel = GetNewLevel(element, levelModel);
            if (newLevel == null)
            {
                ResultService.Add(string.Format(Language.GetItem("t2"), levelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }
                
            // The old level comes from element.LevelId. If it isn't a Level, or reading it fails,
            // the group is reported and skipped.
            if (!TryGetCurrentLevel(element, out Level oldLevel))
            {
                ResultService.Add(Language.GetItem("t1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _groupBaseLevelParamEnum, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            // Example: old level at 0, new level at 4, offset 5. The new level is higher by 4, so
            // the offset becomes 1.
            var newOffset = GetNewOffset(element, _offsetFromLevelParam, newLevel, oldLevel);
            
            SetLevelParam(element, _groupBaseLevelParamEnum, newLevel);
            // A read-only GROUP_OFFSET_FROM_LEVEL keeps its old value, with no log entry.
            SetOffSetParam(element, _offsetFromLevelParam, newOffset);
            
            return true;
        }
    }
}
