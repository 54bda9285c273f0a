/*
 * Wraps a type with a compound structure so that its layer composition can be written into a type
 * parameter. ReadParameters finds the template, variable-width, result and reverse result
 * parameters by the names in the settings, and BuildData builds the new result text. Status
 * compares the new text with the stored value, so ReadParameters should run before BuildData to
 * keep the stored result and the variable width current.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using evtaFen.Enum;

namespace evtaFen.Model
{
    /// <summary>
    /// Тип с составной конструкцией для записи состава слоев в параметр типа (и в обратном порядке - в другой
    /// параметр)
    /// </summary>
    public class TypeStructureWrapper : BaseTypeWrapper
    {
        private string _variableWidthParameterValue;
        private string _newResultParameterValue;

        public TypeStructureWrapper(HostObjAttributes elementType, CompoundStructure compoundStructure, int instanceCount)
            : base(elementType, compoundStructure, instanceCount)
        {
        }

        /// <summary>
        /// Ids stay InvalidElementId until ReadParameters finds the parameter, and go back to it
        /// when the named parameter is absent.
        /// </summary>
        public ElementId VariableWidthParameterId { get; private set; } = ElementId.InvalidElementId;

        public ElementId ResultParameterId { get; private set; } = ElementId.InvalidElementId;

        public ElementId ReverseResultParameterId { get; private set; } = ElementId.InvalidElementId;

        /// <summary>Толщина слоя переменной толщины (значение параметра типа)</summary>
        public string VariableWidthParameterValue
        {
            get => _variableWidthParameterValue;
            set
            {
                // Equal values return early, so no change notification is raised.
                if (_variableWidthParameterValue == value)
                    return;
                _variableWidthParameterValue = value;
                OnPropertyChanged(nameof(VariableWidthParameterValue));
            }
        }

        /// <summary>Значение параметра результата, записанное в типе</summary>
        public string ResultParameterValue { get; private set; }

        /// <summary>Новое значение параметра результата</summary>
        public string NewResultParameterValue
        {
            get => _newResultParameterValue;
            private set
            {
                if (_newResultParameterValue == value)
                    return;
                _newResultParameterValue = value;
                OnPropertyChanged(nameof(NewResultParameterValue));
                // Status depends on this value, so its change is announced too; null and empty
                // count as equal there, so a stored "" against a new null gives NoChanges.
                OnPropertyChanged(nameof(Status));
            }
        }

        /// <summary>Есть ли изменения и будут ли они записаны</summary>
        public TypeStatus Status => (ResultParameterValue ?? string.Empty) == (NewResultParameterValue ?? string.Empty)
            ? TypeStatus.NoChanges
            : Update ? TypeStatus.HasChangesAndWillBeUpdated : TypeStatus.HasChangesAndNotBeUpdated;

        /// <summary>
        /// Находит параметры типа по именам из настроек и читает записанный результат. Шаблон и толщину переменного
        /// слоя читает из типа, если указано (иначе остаются значения, измененные в окне); обновление включается
        /// для типов, которые можно обновить, если указано
        /// </summary>
        public void ReadParameters(SettingsContext settings, bool readTemplateValue, bool readVariableWidthValue, bool setUpdate)
        {
            // Parameters are listed once and searched by definition name. Find returns null for an
            // empty name and takes the first match when names repeat.
            var parameters = ElementType.Parameters.OfType<Parameter>().ToList();
            Parameter Find(string name) => string.IsNullOrEmpty(name) ? null : parameters.FirstOrDefault(p => p.Definition.Name == name);

            var template = Find(settings.TemplateParameter);
            TemplateParameterId = template?.Id ?? ElementId.InvalidElementId;
            // Editing is allowed only when the parameter exists and is not read-only.
            CanEditTemplate = template is { IsReadOnly: false };
            // When the type lacks the parameter, the value is always reset to NoParameter;
            // otherwise it is read only when asked, which keeps edits made in the window.
            if (readTemplateValue || template == null)
                TemplateParameterValue = template == null ? NoParameter : template.AsString() ?? string.Empty;

            var variableWidth = Find(settings.VariableWidthParameter);
            VariableWidthParameterId = variableWidth?.Id ?? ElementId.InvalidElementId;
            if (readVariableWidthValue || variableWidth == null)
                VariableWidthParameterValue = variableWidth?.AsString() ?? string.Empty;

            var result = Find(settings.ResultTypeParameter);
            ResultParameterId = result?.Id ?? ElementId.InvalidElementId;
            // The stored result is read on every call, whatever the flags, so Status compares
            // against what the type holds now.
            ResultParameterValue = result?.AsString() ?? string.Empty;
            ReverseResultParameterId = Find(settings.ReverseResultParameter)?.Id ?? ElementId.InvalidElementId;

            // The variable-width and reverse result parameters are optional; only the template and
            // result parameters are required.
            HasRequiredParameters = template != null && result != null;
            if (setUpdate)
                Update = false;
            // ResultParameterValue raises no notification of its own, so Status is announced here.
            OnPropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Строит новый состав слоев по шаблону и форматам настроек
        /// </summary>
        public void BuildData(SettingsContext settings, Dictionary<ElementId, string> materials)
        {
            // Each layer is formatted by its kind: a variable-width layer uses its format with the
            // width and the type's variable-width value, a zero-width layer uses the zero format,
            // and any other layer uses the standard format. Merged layers get the summed width and
            // each width joined with " + "; for 100 and 50.5 that is 150.5 and "100 + 50.5".
            NewResultParameterValue = LayerTemplate.Build(
                this,
                settings,
                materials,
                (layer, name) => layer.IsVariableWidth
                    ? LayerTemplate.Format(settings.FormatVariableWidthLayer, name, Width(layer.Width), VariableWidthParameterValue)
                    : layer.Width == 0
                        ? LayerTemplate.Format(settings.FormatZeroLayer, name, Width(layer.Width))
                        : LayerTemplate.Format(settings.FormatStandardLayer, name, Width(layer.Width)),
                (layers, name) => LayerTemplate.Format(
                    settings.FormatMergedLayer, name, Width(layers.Sum(l => l.Width)), string.Join(" + ", layers.Select(l => Width(l.Width)))));
        }

        /// <summary>
        /// Shows at most one decimal, rounded, with the current culture's separator: 12.34 gives
        /// "12.3" and 12.0 gives "12".
        /// </summary>
        private static string Width(double mm) => mm.ToString("0.#", CultureInfo.CurrentCulture);
    }
}
