/*
 * Moves ceilings to another level through LEVEL_PARAM and shifts CEILING_HEIGHTABOVELEVEL_PARAM by
 * the elevation difference, so the ceiling stays at the same absolute height.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public class CeilingsStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _levelOffSetCeilingParameterEnum = BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM;
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.LEVEL_PARAM;
        
        public CeilingsStrategy(ResultService resultService) : base(resultService)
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
                
            // The current level is read from element.LevelId, not from LEVEL_PARAM, and it is
            // needed to compute the compensating offset.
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

            // Read and computed before SetLevelParam changes anything. The level is then written
            // first and the offset second.
            var newOffset = GetNewOffset(element, _levelOffSetCeilingParameterEnum, newLevel, oldLevel);
            
            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _levelOffSetCeilingParameterEnum, newOffset);
            
            // Returns true even if the offset write was rejected, because SetOffSetParam only logs
            // that. A failed level write throws out of this method instead.
            return true;
        }
    }
}
