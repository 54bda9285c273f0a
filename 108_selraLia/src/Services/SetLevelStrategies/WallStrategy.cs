using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Walls: the base constraint and the top constraint, each with its offset; the top can be unbound, keeping the height.
    /// </summary>
    public class WallStrategy : BaseStrategy, ITopLevel, INoTopBind
    {
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.WALL_BASE_CONSTRAINT;
        private readonly BuiltInParameter _offsetParameter = BuiltInParameter.WALL_BASE_OFFSET;
        private readonly BuiltInParameter _topLevelParameter = BuiltInParameter.WALL_HEIGHT_TYPE;
        private readonly BuiltInParameter _topOffsetParameter = BuiltInParameter.WALL_TOP_OFFSET;

        public WallStrategy(ResultService resultService) : base(resultService)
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
            if (topLevelModel.LevelType == Enums.LevelType.NoBind)
                return UnbindTop(element, topLevelModel);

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

        /// <summary>
        /// The top is unbound with the height the wall has now; a wall whose top is not bound already is left as it is.
        /// </summary>
        private bool UnbindTop(Element element, Models.LevelModel topLevelModel)
        {
            if (!TryGetCurrentLevel(element, out Level oldTopLevel, _topLevelParameter) ||
                !TryGetCurrentLevel(element, out Level baseLevel, _levelParameter))
            {
                ResultService.Add(string.Format(Language.GetItem("u12"), topLevelModel.Name), element.Id.ToString(), ResultItemType.Warning);
                return false;
            }

            var height = oldTopLevel.Elevation + element.get_Parameter(_topOffsetParameter).AsDouble()
                         - baseLevel.Elevation - element.get_Parameter(_offsetParameter).AsDouble();
            element.get_Parameter(_topLevelParameter).Set(ElementId.InvalidElementId);
            SetOffSetParam(element, BuiltInParameter.WALL_USER_HEIGHT_PARAM, height);

            return true;
        }
    }
}
