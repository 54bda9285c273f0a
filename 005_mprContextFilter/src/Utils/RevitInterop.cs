/*
 * Keeps the UIApplication passed to Init and, on each access, derives the active UI document,
 * document, graphical view and UI view from it. Each accessor catches exceptions and returns null.
 * Document and ActiveGraphicalView also return null for objects whose IsValidObject is false, so
 * callers test for null instead of catching. Until Init runs, all these accessors return null.
 * GetDisplayValue turns a parameter into the text shown to the user and reports through kind
 * whether the parameter was unset, set but empty, or had a value.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RenbeRia;
using mprContextFilter.Enums;
using ModPlusAPI;

namespace mprContextFilter.Utils
{
    /// <summary>
    /// Доступ к элементам Revit API
    /// </summary>
    public static class RevitInterop
    {
        /// <summary>
        /// Экземпляр <see cref="UIApplication"/>
        /// </summary>
        public static UIApplication UiApplication { get; private set; }

        /// <summary>
        /// Экземпляр <see cref="UIDocument"/>
        /// </summary>
        public static UIDocument UiDocument
        {
            get
            {
                try
                {
                    // Null until Init has run, which makes every derived accessor null as well.
                    return UiApplication?.ActiveUIDocument;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Открытый модуль. Может быть NULL, если не открыт ни один документ или при ошибке
        /// </summary>
        public static Document Document
        {
            get
            {
                try
                {
                    Document document = UiDocument?.Document;
                    // A document object whose IsValidObject is false is returned as null instead
                    // of being handed to callers.
                    return document?.IsValidObject == true ? document : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Возвращает текущий вид активного документа
        /// </summary>
        public static Autodesk.Revit.DB.View ActiveGraphicalView
        {
            get
            {
                try
                {
                    Autodesk.Revit.DB.View view = UiDocument?.ActiveGraphicalView;
                    return view?.IsValidObject == true ? view : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Доступен ли документ
        /// </summary>
        public static bool IsDocumentAvailable => Document is not null;

        /// <summary>
        /// Доступно ли графическое представление
        /// </summary>
        public static bool IsGraphicalViewAvailable => Document is not null && ActiveGraphicalView is not null;

        /// <summary>
        /// Очередь событий Revit
        /// </summary>
        public static RevitEvent RevitEvent { get; private set; }

        /// <summary>
        /// Возвращает активный UI вид активного документа
        /// </summary>
        public static UIView ActiveUiView
        {
            get
            {
                try
                {
                    // If Document or UiDocument is null, the exception is caught and null is
                    // returned.
                    var activeView = Document.ActiveView;
                    var views = UiDocument.GetOpenUIViews();
                    foreach (var v in views)
                    {
                        // Finds the open UI view whose id matches the document's active view. If
                        // none matches, null is returned below.
                        if (v.ViewId.Equals(activeView.Id))
                            return v;
                    }
                }
                catch
                {
                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Инициализация методов
        /// </summary>
        /// <param name="uiApplication">Экземпляр <see cref="UIApplication"/></param>
        public static void Init(UIApplication uiApplication)
        {
            UiApplication = uiApplication;
            // Each Init call creates a new event queue that replaces the previous one.
            RevitEvent = new RevitEvent();
        }

        /// <summary>
        /// Получить отображаемое значение параметра
        /// </summary>
        /// <param name="parameter">Параметр</param>
        /// <param name="kind">Значение</param>
        /// <returns>Отображаемое значение параметра</returns>
        public static string GetDisplayValue(this Parameter parameter, out ParameterValueKind kind)
        {
            // With no stored value, kind is NotSet and a localized text is returned.
            if (!parameter.HasValue)
            {
                kind = ParameterValueKind.NotSet;
                return Language.GetItem("h32");
            }

            kind = ParameterValueKind.Value;
            // Revit's formatted string, with units, is preferred. The storage-type switch runs
            // only when that string is empty.
            var value = parameter.AsValueString();
            if (!string.IsNullOrEmpty(value))
                return value;
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    // Converted from internal units to the parameter's unit and printed with
                    // invariant culture. For example, a length of 1 internal foot shown in
                    // millimetres prints as "304.8" with a dot, whatever the system locale.
                    value = UnitUtils.ConvertFromInternalUnits(parameter.AsDouble(), parameter.GetUnitTypeId())
                        .ToString(CultureInfo.InvariantCulture);
                    break;
                case StorageType.Integer:
                    value = parameter.AsInteger().ToString();
                    break;
                case StorageType.String:
                    value = parameter.AsString() ?? string.Empty;
                    break;
                case StorageType.ElementId:
                    // Uses the referenced element's name. An id that finds no element gives an
                    // empty string.
                    value = Document.GetElement(parameter.AsElementId())?.Name ?? string.Empty;
                    break;
            }

            if (!string.IsNullOrEmpty(value))
                return value;

            // A parameter that has a value but renders empty, such as an empty string, gets kind
            // NoValue and a different localized text than NotSet.
            kind = ParameterValueKind.NoValue;
            return Language.GetItem("h17");
        }
    }
}
