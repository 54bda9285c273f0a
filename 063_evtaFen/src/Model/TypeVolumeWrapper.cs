using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using evtaFen.Enum;

namespace evtaFen.Model
{
    /// <summary>
    /// Тип с составной конструкцией для записи объемов слоев: в параметр экземпляров - по площади экземпляра, в
    /// параметр типа - по площади всех его экземпляров
    /// </summary>
    public class TypeVolumeWrapper : BaseTypeWrapper
    {
        private const double CubicMetersInCubicFoot = 0.3048 * 0.3048 * 0.3048;

        private string _resultExample;

        public TypeVolumeWrapper(HostObjAttributes elementType, CompoundStructure compoundStructure, int instanceCount)
            : base(elementType, compoundStructure, instanceCount)
        {
        }

        /// <summary>Текст объемов слоев (последнего построения)</summary>
        public string ResultExample
        {
            get => _resultExample;
            private set
            {
                if (_resultExample == value)
                    return;
                _resultExample = value;
                OnPropertyChanged(nameof(ResultExample));
            }
        }

        /// <summary>
        /// Находит параметр шаблона по имени из настроек; значение шаблона читает из типа, если указано (иначе
        /// остается измененное в окне)
        /// </summary>
        public void ReadParameters(VolumeSettingsContext settings, bool readTemplateValue)
        {
            var template = string.IsNullOrEmpty(settings.TemplateParameter)
                ? null
                : ElementType.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == settings.TemplateParameter);
            TemplateParameterId = template?.Id ?? ElementId.InvalidElementId;
            CanEditTemplate = template is { IsReadOnly: false };
            if (readTemplateValue || template == null)
                TemplateParameterValue = template == null ? NoParameter : template.AsString() ?? string.Empty;
            HasRequiredParameters = template != null;
        }

        /// <summary>
        /// Строит текст объемов слоев: объем слоя - площадь на толщину (округленную по настройкам), в м³
        /// </summary>
        /// <param name="settings">Настройки</param>
        /// <param name="materials">Имена материалов</param>
        /// <param name="element">Экземпляр (по его площади) или тип и null (по площади всех экземпляров типа)</param>
        public void BuildData(VolumeSettingsContext settings, Dictionary<ElementId, string> materials, Element element = null)
        {
            var area = element is null or Autodesk.Revit.DB.ElementType
                ? new FilteredElementCollector(ElementType.Document).WhereElementIsNotElementType()
                    .Where(e => e.GetTypeId() == ElementType.Id).Sum(Area)
                : Area(element);
            string Volume(double widthMm) => (area * RoundWidth(widthMm, settings.RoundType) / 304.8 * CubicMetersInCubicFoot)
                .ToString("0.###", CultureInfo.CurrentCulture);
            string Width(double widthMm) => RoundWidth(widthMm, settings.RoundType).ToString("0.#", CultureInfo.CurrentCulture);

            ResultExample = LayerTemplate.Build(
                this,
                settings,
                materials,
                (layer, name) => LayerTemplate.Format(settings.Format, name, Volume(layer.Width), Width(layer.Width)),
                (layers, name) => LayerTemplate.Format(settings.Format, name, Volume(layers.Sum(l => l.Width)), Width(layers.Sum(l => l.Width))));
        }

        private static double Area(Element element) => element.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble() ?? 0;

        private static double RoundWidth(double widthMm, RoundType roundType)
        {
            var step = roundType switch
            {
                RoundType.Centimeter => 10.0,
                RoundType.HalfCentimeter => 5.0,
                _ => 1.0
            };
            return Math.Round(widthMm / step, MidpointRounding.AwayFromZero) * step;
        }
    }
}
