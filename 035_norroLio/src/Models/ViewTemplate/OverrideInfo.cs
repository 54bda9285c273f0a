/*
 * Turns one property of a view's graphic override settings into a display string and a flag saying
 * whether that property is actually overridden. The constructor picks the setting matching the
 * requested property and converts it through small helpers: numbers count only when positive,
 * colors only when valid, and pattern ids are resolved to element names in the stored document. A
 * null Value therefore usually means "not set". The switch has no case for IsVisible or IsEnabled,
 * so those entries get a null Value and a false flag unless the creator fills both in through the
 * init setters.
 */
namespace norroLio.Models.ViewTemplate
{
    using Autodesk.Revit.DB;
    using Enums;
    using Extensions;

    /// <summary>
    /// Информация о override элемента
    /// </summary>
    public class OverrideInfo
    {
        /// <summary>
        /// Used only by NameById, to resolve pattern ids into element names.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="OverrideInfo"/>
        /// </summary>
        /// <param name="nameProp">Свойство для сравнения</param>
        /// <param name="ogs">Настройки переопределения категории</param>
        /// <param name="doc">Документ</param>
        public OverrideInfo(OverrideProp nameProp, OverrideGraphicSettings ogs, Document doc)
        {
            _doc = doc;
            NameProp = nameProp;
            switch (NameProp)
            {
                case OverrideProp.SurfaceLineWeight:
                    {
                        // A weight of 0 or below becomes null, so only positive weights are
                        // reported as overrides.
                        Value = IntToStr(ogs.ProjectionLineWeight);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.SurfaceLineColor:
                    {
                        Value = ColorToStr(ogs.ProjectionLineColor);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.SurfaceLinePattern:
                    {
                        // Resolves the line pattern id to its element name; an invalid id or an
                        // element that cannot be found gives null and no override.
                        Value = NameById(ogs.ProjectionLinePatternId);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.IsSurfaceForegroundPatternVisible:
                    {
                        // Value always holds "True" or "False", but only a hidden pattern counts
                        // as an override, because visible is the normal state.
                        Value = ogs.IsSurfaceForegroundPatternVisible.ToString();
                        IsOverride = !ogs.IsSurfaceForegroundPatternVisible;
                        break;
                    }

                case OverrideProp.SurfaceForegroundPattern:
                    {
                        Value = NameById(ogs.SurfaceForegroundPatternId);
                        // The flag tests the id rather than Value, so a valid id whose element
                        // cannot be resolved still counts as overridden while Value stays null.
                        IsOverride = ogs.SurfaceForegroundPatternId != ElementId.InvalidElementId;
                        break;
                    }

                case OverrideProp.SurfaceForegroundColor:
                    {
                        Value = ColorToStr(ogs.SurfaceForegroundPatternColor);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.IsSurfaceBackgroundPatternVisible:
                    {
                        Value = ogs.IsSurfaceBackgroundPatternVisible.ToString();
                        IsOverride = !ogs.IsSurfaceBackgroundPatternVisible;
                        break;
                    }

                case OverrideProp.SurfaceBackgroundPattern:
                    {
                        Value = NameById(ogs.SurfaceBackgroundPatternId);
                        IsOverride = ogs.SurfaceBackgroundPatternId != ElementId.InvalidElementId;
                        break;
                    }

                case OverrideProp.SurfaceBackgroundColor:
                    {
                        Value = ColorToStr(ogs.SurfaceBackgroundPatternColor);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.Transparency:
                    {
                        // Transparency 0 maps to null, so zero transparency is not reported as an
                        // override; 40 gives "40".
                        Value = IntToStr(ogs.Transparency);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.CutLineWeight:
                    {
                        Value = IntToStr(ogs.CutLineWeight);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.CutLineColor:
                    {
                        Value = ColorToStr(ogs.CutLineColor);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.CutLinePattern:
                    {
                        Value = NameById(ogs.CutLinePatternId);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.IsCutForegroundPatternVisible:
                    {
                        Value = ogs.IsCutForegroundPatternVisible.ToString();
                        IsOverride = !ogs.IsCutForegroundPatternVisible;
                        break;
                    }

                case OverrideProp.CutForegroundPattern:
                    {
                        Value = NameById(ogs.CutForegroundPatternId);
                        // Unlike the surface foreground case, the flag depends on Value, so an id
                        // that cannot be resolved counts as not overridden.
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.CutForegroundColor:
                    {
                        Value = ColorToStr(ogs.CutForegroundPatternColor);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.IsCutBackgroundPatternVisible:
                    {
                        Value = ogs.IsCutBackgroundPatternVisible.ToString();
                        IsOverride = !ogs.IsCutBackgroundPatternVisible;
                        break;
                    }

                case OverrideProp.CutBackgroundPattern:
                    {
                        Value = NameById(ogs.CutBackgroundPatternId);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.CutBackgroundColor:
                    {
                        Value = ColorToStr(ogs.CutBackgroundPatternColor);
                        IsOverride = Value is not null;
                        break;
                    }

                case OverrideProp.Halftone:
                    {
                        // Halftone counts as an override only when it is switched on.
                        Value = ogs.Halftone.ToString();
                        IsOverride = ogs.Halftone;
                        break;
                    }

                case OverrideProp.DetailLevel:
                    {
                        Value = ogs.DetailLevel.ToString();
                        // Undefined means the view's own detail level is used; Value still holds
                        // the enum name, for example "Undefined", while the flag is false.
                        IsOverride = ogs.DetailLevel != ViewDetailLevel.Undefined;
                        break;
                    }
            }
        }

        /// <summary>
        /// Свойство
        /// </summary>
        public OverrideProp NameProp { get; }

        /// <summary>
        /// Значение свойства
        /// </summary>
        public string Value { get; init; }

        /// <summary>
        /// Является ли свойство переопределенным
        /// </summary>
        public bool IsOverride { get; init; }

        #region Converter

        /// <summary>
        /// Returns null for zero or negative input, which the callers treat as "not overridden";
        /// for example, 3 gives "3" and -1 gives null.
        /// </summary>
        private string IntToStr(int v) => v > 0 ? v.ToString() : null;

        private string ColorToStr(Color color)
        {
            // An invalid color means no color override, so null is returned instead of a string.
            if (!color.IsValid)
                return null;

            return color.ToRgbString();
        }

        #endregion

        #region GetName

        /// <summary>
        /// The null-conditional returns null when the id is not found in the document, and
        /// InvalidElementId short-circuits to null without any lookup.
        /// </summary>
        private string NameById(ElementId id) => id != ElementId.InvalidElementId ? _doc.GetElement(id)?.Name : null;

        #endregion
    }
}
