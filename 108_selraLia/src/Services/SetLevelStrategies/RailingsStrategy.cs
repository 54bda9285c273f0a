/*
 * Checks and writes STAIRS_RAILING_LANLADOR_PARAM and STAIRS_RAILING_HEIGHT_OFFSET in the same
 * sequence as the other strategies. The class is internal, so it is visible only inside its
 * assembly.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Railings: lanlador and height offset, recalculated so the railing keeps its absolute
    /// height.
    /// </summary>
    internal class RailingsStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _offsetParameter = BuiltInParameter.STAIRS_RAILING_HEIGHT_OFFSET;
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.STAIRS_RAILING_LANLADOR_PARAM;
        
        public RailingsStrategy(ResultService resultService) : base(resultService)
        {
        }

        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            // Geometric LevelType choices use the bottom of the railing's bounding box. A NoBind
            // choice or a missing box ends here with an error.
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

            // The no-op check reads the lanlador parameter, while oldLevel above came from
            // element.LevelId.
            if (IsSameLevelInParam(element, _levelParameter, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            // Computed before the lanlador changes, because it depends on the old level and the
            // current offset.
            var newOffset = GetNewOffset(element, _offsetParameter, newLevel, oldLevel);
            
            // Throws if the lanlador parameter is missing or rejects the id, and in that case the
            // offset below is not written.
            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _offsetParameter, newOffset);
            
            return true;
        }
    }
}
