using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Rooms: a room stays on the level it was placed on (its level can't be changed); its upper limit moves with its offset.
    /// </summary>
    public class RoomStrategy : BaseStrategy, ITopLevel
    {
        private readonly BuiltInParameter _topLevelParameter = BuiltInParameter.ROOM_UPPER_LEVEL;
        private readonly BuiltInParameter _topOffsetParameter = BuiltInParameter.ROOM_UPPER_OFFSET;

        public RoomStrategy(ResultService resultService) : base(resultService)
        {
        }

        public override bool SetNewLevel(Element element, Models.LevelModel levelModel)
        {
            ResultService.Add(string.Format(Language.GetItem("t2"), levelModel.Name), element.Id.ToString(), ResultItemType.Skip);
            return false;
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
