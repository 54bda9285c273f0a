using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Stairs and ramps: the base level and the top level, each with its offset.
    /// </summary>
    public class StairsStrategy : BaseStrategy, ITopLevel
    {
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.STAIRS_BASE_LEVEL_PARAM;
        private readonly BuiltInParameter _offsetParameter = BuiltInParameter.STAIRS_BASE_OFFSET;
        private readonly BuiltInParameter _topLevelParameter = BuiltInParameter.STAIRS_TOP_LEVEL_PARAM;
        private readonly BuiltInParameter _topOffsetParameter = BuiltInParameter.STAIRS_TOP_OFFSET;

        public StairsStrategy(ResultService resultService) : base(resultService)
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

            if (!TryGetCurrentLevel(element, out Level oldLevel, _levelParameter))
            {
                ResultService.Add(Language.GetItem("t1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _levelParameter, newLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            var newOffset = GetNewOffset(element, _offsetParameter, newLevel, oldLevel);

            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _offsetParameter, newOffset);

            return true;
        }

        public bool SetNewTopLevel(Element element, Models.LevelModel topLevelModel)
        {
            Level newTopLevel = GetNewLevel(element, topLevelModel, true);
            if (newTopLevel == null)
            {
                ResultService.Add(string.Format(Language.GetItem("u2"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (!TryGetCurrentLevel(element, out Level oldTopLevel, _topLevelParameter))
            {
                ResultService.Add(Language.GetItem("u1"), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            if (IsSameLevelInParam(element, _topLevelParameter, newTopLevel))
            {
                ResultService.Add(string.Format(Language.GetItem("u12"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            var newOffset = GetNewOffset(element, _topOffsetParameter, newTopLevel, oldTopLevel);

            SetLevelParam(element, _topLevelParameter, newTopLevel);
            SetOffSetParam(element, _topOffsetParameter, newOffset);

            return true;
        }
    }
}
