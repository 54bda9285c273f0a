/*
 * Holds a user's saved settings for comparing curtain walls: the chosen comparison criteria, the
 * parameters to fill and a wall filter, on top of the name and description it inherits. Clone
 * builds a separate instance whose collections can be edited without touching the original.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RenbeRia.Utils;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Models;
using mprEqualCurtainWalls.Enum;

namespace mprEqualCurtainWalls.Model
{
    /// <summary>
    /// Конфигурация пользователя
    /// </summary>
    public class Configuration : BaseConfiguration, ICloneable<Configuration>
    {
        /// <summary>
        /// Критерии для сравнения
        /// </summary>
        public ObservableCollection<Criterion> Criteria { get; set; }
        
        /// <summary>
        /// Общие параметры для обработки
        /// </summary>
        public ObservableCollection<ParameterPreparing> ParameterPreparings { get; set; }
        
        /// <summary>
        /// Фильтр для обрабатываемых стен
        /// </summary>
        public ElementApplyFilter WallFilter { get; set; }

        /// <inheritdoc />
        public Configuration Clone()
        {
            // Each ParameterPreparing is rebuilt with only its ParameterDefinition reference, so
            // the copy keeps which parameter to fill but starts with no selected Revit parameter,
            // default custom values and IsToGetValueFromElement false.
            return new Configuration
            {
                Name = Name,
                Description = Description,
                Criteria = new ObservableCollection<Criterion>(Criteria),
                ParameterPreparings = new ObservableCollection<ParameterPreparing>(ParameterPreparings
                    .Select(pp => new ParameterPreparing { ParameterDefinition = pp.ParameterDefinition }).ToList()),
                WallFilter = WallFilter.Clone()
            };
        }
    }
}
