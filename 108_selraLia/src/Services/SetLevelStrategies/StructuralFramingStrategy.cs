using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Balks: the reference level, with the offsets of both ends shifted by the difference of the levels.
    /// </summary>
    public class StructuralFramingStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _levelParameter = BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM;
        private readonly BuiltInParameter _startOffsetParameter = BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION;
        private readonly BuiltInParameter _endOffsetParameter = BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION;

        public StructuralFramingStrategy(ResultService resultService) : base(resultService)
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

            var newOffset0 = GetNewOffset(element, _startOffsetParameter, newLevel, oldLevel);
            var newOffset1 = GetNewOffset(element, _endOffsetParameter, newLevel, oldLevel);

            SetLevelParam(element, _levelParameter, newLevel);
            SetOffSetParam(element, _startOffsetParameter, newOffset0);
            SetOffSetParam(element, _endOffsetParameter, newOffset1);

            return true;
        }
    }
}
