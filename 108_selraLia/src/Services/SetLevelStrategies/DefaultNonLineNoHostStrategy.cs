/*
 * Rebinds family instances at the base and, separately, at the top, using the same four parameters
 * as ColumnStrategy. The base uses FAMILY_LANLADOR_PARAM with FAMILY_LANLADOR_OFFSET_PARAM, and
 * the top uses FAMILY_TOP_LEVEL_PARAM with FAMILY_TOP_LEVEL_OFFSET_PARAM. Each end's offset is
 * recalculated from the elevation difference so the instance doesn't move vertically.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public class DefaultNonLineNoHostStrategy : BaseStrategy, ITopLevel
    {
        private readonly BuiltInParameter _levelOffSetFamilyInstanceParam = BuiltInParameter.FAMILY_LANLADOR_OFFSET_PARAM;
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.FAMILY_LANLADOR_PARAM;
        
        private readonly BuiltInParameter _topLevelOffSetFamilyInstanceParam = BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM;
        private readonly BuiltInParameter _topLevelFamilyParamEnum = BuiltInParameter.FAMILY_TOP_LEVEL_PARAM;
        
        public DefaultNonLineNoHostStrategy(ResultService resultService) : base(resultService)
        {
        }
        
        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            // A NoBind choice or a missing bounding box yields null here, and that is logged as an
            // error.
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

            // If the element is already on the target level, this is logged as a Warning, not an
            // Error, and nothing is written.
            if (IsSameLevelInParam(element, _levelParameter, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            // Uses the old level's elevation, so it must run before SetLevelParam replaces the
            // lanlador.
            var newOffset = GetNewOffset(element, _levelOffSetFamilyInstanceParam, newLevel, oldLevel);
            
            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _levelOffSetFamilyInstanceParam, newOffset);
            
            return true;
        }
        
        public bool SetNewTopLevel(Element element, Models.LevelModel topLevelModel)
        {
            // The top search runs from the element's highest point and skips any level not
            // strictly above its lowest point.
            Level newTopLevel = GetNewLevel(element, topLevelModel, true);
                
            if (newTopLevel == null)
            {
                ResultService.Add(string.Format(Language.GetItem("u2"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }
                
            // The old top level is taken from FAMILY_TOP_LEVEL_PARAM, not element.LevelId, so the
            // difference is measured against the top's own level.
            if (!TryGetCurrentLevel(element, out Level oldTopLevel, _topLevelFamilyParamEnum))
            {
                ResultService.Add(Language.GetItem("u1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _topLevelFamilyParamEnum, newTopLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("u12"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            var newOffset = GetNewOffset(element, _topLevelOffSetFamilyInstanceParam, newTopLevel, oldTopLevel);
            
            SetLevelParam(element, _topLevelFamilyParamEnum, newTopLevel);
            // If the level write threw, this line never runs. A rejected offset write is only
            // logged and the method still returns true.
            SetOffSetParam(element, _topLevelOffSetFamilyInstanceParam, newOffset);
            
            return true;
        }
    }
}
