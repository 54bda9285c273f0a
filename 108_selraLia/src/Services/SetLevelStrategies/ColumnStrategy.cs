/*
 * Handles both ends of a column. SetNewLevel rebinds the base through FAMILY_LANLADOR_PARAM and
 * its offset, and SetNewTopLevel rebinds the top through FAMILY_TOP_LEVEL_PARAM and its offset,
 * each keeping the absolute height through GetNewOffset. Both run the same check sequence and log
 * to ResultService under separate message keys, and neither call depends on the other.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    public class ColumnStrategy : BaseStrategy, ITopLevel
    {
        private readonly BuiltInParameter _levelOffSetColumnParam = BuiltInParameter.FAMILY_LANLADOR_OFFSET_PARAM;
        private readonly BuiltInParameter _levelColumnParamEnum = BuiltInParameter.FAMILY_LANLADOR_PARAM;

        private readonly BuiltInParameter _topLevelOffSetColumnParam = BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM;
        private readonly BuiltInParameter _topLevelColumnParamEnum = BuiltInParameter.FAMILY_TOP_LEVEL_PARAM;
        
        public ColumnStrategy(ResultService resultService) : base(resultService)
        {
        }

        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            // Geometric base searches start from the bottom of the element's bounding box.
            Level newLevel = GetNewLevel(element, levelModel);
            if (newLevel == null)
            {
                ResultService.Add(string.Format(Language.GetItem("t2"), levelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }
                
            // The base's current level comes from element.LevelId rather than from the lanlador
            // parameter.
            if (!TryGetCurrentLevel(element, out Level oldLevel))
            {
                ResultService.Add(Language.GetItem("t1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _levelColumnParamEnum, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            // Computed before SetLevelParam, since it uses the old lanlador's elevation and
            // offset.
            var newOffset = GetNewOffset(element, _levelOffSetColumnParam, newLevel, oldLevel);
            
            SetLevelParam(element, _levelColumnParamEnum, newLevel);
            SetOffSetParam(element, _levelOffSetColumnParam, newOffset);
            
            return true;
        }
        
        public bool SetNewTopLevel(Element element, Models.LevelModel topLevelModel)
        {
            // Passing true makes geometric searches start at the bounding box top and accept only
            // levels above its bottom, so the top can't land at or under the base.
            Level newTopLevel = GetNewLevel(element, topLevelModel, true);
                
            if (newTopLevel == null)
            {
                ResultService.Add(string.Format(Language.GetItem("u2"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }
                
            // Here the current top level is read from FAMILY_TOP_LEVEL_PARAM. If that parameter
            // holds no Level, the method logs and stops.
            if (!TryGetCurrentLevel(element, out Level oldTopLevel, _topLevelColumnParamEnum))
            {
                ResultService.Add(Language.GetItem("u1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _topLevelColumnParamEnum, newTopLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("u12"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }
            
            // Example: old top level at 6, new at 9, top offset 1. The new level is higher by 3,
            // so the offset becomes -2 and the top stays at 7.
            var newOffset = GetNewOffset(element, _topLevelOffSetColumnParam, newTopLevel, oldTopLevel);
            
            SetLevelParam(element, _topLevelColumnParamEnum, newTopLevel);
            SetOffSetParam(element, _topLevelOffSetColumnParam, newOffset);
            
            return true;
        }
    }
}
