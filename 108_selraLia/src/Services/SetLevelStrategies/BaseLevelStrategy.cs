/*
 * Moves curve-driven MEP elements to a new level through their start-level parameter. It resolves
 * the target level and reports an error when none is found. It skips elements already on that
 * level, and otherwise writes the parameter and returns true.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using selraLia.Enums;
using selraLia.Models;

namespace selraLia.Services.SetLevelStrategies
{
    /// <summary>
    /// Обработка линейных элементов на уровне базовых свойств (не уровней а базовых свойств)
    /// </summary>
    public class BaseLevelStrategy : BaseStrategy
    {
        private readonly BuiltInParameter _baseLevelParameter;

        public BaseLevelStrategy(ResultService resultService) : base(resultService)
        {
            // The start level parameter is the one edited here, not the schedule level parameter.
            _baseLevelParameter = BuiltInParameter.RBS_START_LEVEL_PARAM;
        }

        public override bool SetNewLevel(Element element, LevelModel levelModel)
        {
            var level = GetNewLevel(element, levelModel, false);

            if (level == null)
            {
                ResultService.Add(string.Format(Language.GetItem("t2"), levelModel.Name), element.Id.ToString(), ResultItemType.Error);
                return false;
            }

            // A skipped element returns false and is logged as Skip, so SetLevelService leaves it
            // out of the modified list.
            if (IsSameLevelInParam(element, _baseLevelParameter, level))
            {
                ResultService.Add(string.Format(Language.GetItem("t12"), levelModel.Name), element.Id.ToString(), ResultItemType.Skip);
                return false;
            } 

            SetLevelParam(element, _baseLevelParameter, level);

            return true;
        }
    }
}
