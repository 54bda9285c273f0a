using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Roofs: the base level and the offset from it.
    /// </summary>
    public class RoofStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.ROOF_BASE_LEVEL_PARAM;
        private readonly BuiltInParameter _offsetParameter = BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM;

        public RoofStrategy(ResultService resultService) : base(resultService)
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
    }
}
