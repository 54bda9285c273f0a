/*
 * Configures elevation and section views that have already been created:
 * SetSettingsForViewElevation first turns the elevation marker about a vertical axis so it faces
 * the element's view direction, and both public entry points then run the same crop, depth,
 * template, annotation and naming steps. SetGeneralSettings applies the crop shape from BbResult,
 * sets the far clip depth from the user's millimetre settings, assigns a template and, when a name
 * template exists, calls SetName. SetName fills {parameter} placeholders from the source element
 * and adds a numeric suffix until the name is unused. Every step changes the document, so callers
 * must already be inside an open transaction.
 */
namespace lanvaZo.Services
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using Models;

    public class EditElementService
    {
        /// <summary>
        /// Used only to check whether the Y component of the view direction equals -1.
        /// </summary>
        private const double Tolerance = 0.000001;
        private readonly Document _doc;

        public EditElementService(UIDocument uiDocument)
        {
            _doc = uiDocument.Document;
        }

        /// <summary>
        /// AngleTo gives an angle between 0 and π, so the sign of X picks the side. For direction
        /// (1,0,0) the angle is 90°; X &gt; 0 turns it into 360° − 90° = 270°. For (−1,0,0) it
        /// stays 90°. For (0,1,0) it is 0°, so the marker is not turned at all. For (0,−1,0) the
        /// second branch applies.
        /// </summary>
        public View SetSettingsForViewElevation(View view,
            ElevationMarker elevationMarker,
            BbResult bbResult,
            UserSettings userSettings)
        {
            // найдем угол между осью Y и направлением взгляда
            var angleRad = XYZ.BasisY.AngleTo(bbResult.ViewDirection);

            // вращение чертежного вида
            if (Math.Round(bbResult.ViewDirection.X, 6) > 0)
            {
                // если > 0, значит рассчитанный угол - под углом от 180° до 360°. добавим недостающие градусы
                angleRad = 360.DegreeToRadian() - angleRad;
            }
            else if (Math.Abs(bbResult.ViewDirection.Y - -1) < Tolerance)
            {
                // почему-то если view был направлен строго по Y, то отметку направления взгляда разворачивает перпендикулярно
                // ускорим процесс
                ElementTransformUtils.RotateElement(
                    _doc,
                    elevationMarker.Id,
                    Line.CreateUnbound(bbResult.BB.Transform.Origin, XYZ.BasisZ),
                    90.DegreeToRadian());
                // Together with the 90° turn just made, the marker ends up turned a full 180° for
                // a view direction of (0,−1,0).
                angleRad = 90.DegreeToRadian();
            }

            // The axis is vertical and passes through the origin of the element's bounding-box
            // transform, so the marker turns in plan about that point.
            ElementTransformUtils.RotateElement(
                _doc,
                elevationMarker.Id,
                Line.CreateUnbound(bbResult.BB.Transform.Origin, XYZ.BasisZ),
                angleRad);

            // Основные настройки вида
            SetGeneralSettings(view, userSettings, bbResult);
            // Returns the same view instance that was passed in, now modified.
            return view;
        }

        public View SetSettingsForViewSection(View view, UserSettings userSettings, BbResult bbResult)
        {
            SetGeneralSettings(view, userSettings, bbResult);
            return view;
        }

        /// <summary>
        /// Основные настройки вида оси, фасада и разреза
        /// </summary>
        /// <param name="view">Вид</param>
        /// <param name="userSettings">Сохранненные настройки пользователя</param>
        /// <param name="bbResult">Габариты элемента</param>
        private void SetGeneralSettings(View view, UserSettings userSettings, BbResult bbResult)
        {
            // Обрезка вида
            view.GetCropRegionShapeManager().SetCropShape(bbResult.CropShape);

            // Глубина секущей плоскости
            var viewRange = view.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR);

            // The far clip depth is the sum of the two millimetre settings converted to feet. For
            // example, 1000 mm + 200 mm = 1200 mm ≈ 3.937 ft.
            if (!viewRange.IsReadOnly)
                viewRange.Set(userSettings.ProjectionLength.MmToFt() + userSettings.InsideOffSet.MmToFt());

            // выключение видимости границ обрезания
            view.CropBoxVisible = false;

            // Назначение шаблона вида
            if (userSettings.TemplateModel.Id != ElementId.InvalidElementId)
                view.ViewTemplateId = userSettings.TemplateModel.Id;

            // Аннотации
            view.AreAnnotationCategoriesHidden = true;

            // Смена имени вида
            var nameTemplate =
                userSettings?.IsWall == true ? userSettings.ByWallViewsName :
                userSettings?.IsColumn == true ? userSettings.ByColumnViewsName : userSettings?.ByRoomViewsName;
            // Only checks that a template exists for the chosen element kind. SetName picks the
            // same template again with the same wall, column and room order.
            if (!string.IsNullOrEmpty(nameTemplate))
                SetName(view, userSettings, bbResult);

            // Regenerating after all settings are applied and before the custom crop shape is
            // removed lets the view update with them first.
            view.Document.Regenerate();

            view.GetCropRegionShapeManager().RemoveCropRegionShape();
        }

        /// <summary>
        /// Смена имени вида
        /// </summary>
        /// <param name="view">Вид</param>
        /// <param name="userSettings">Сохранненные настройки пользователя</param>
        /// <param name="bbResult">Габардиты элемента</param>
        private void SetName(View view, UserSettings userSettings, BbResult bbResult)
        {
            // Collects the names of every view in the document, including templates, so a new name
            // cannot clash with any of them.
            var viewNames = new FilteredElementCollector(_doc)
                .WhereElementIsNotElementType()
                .OfClass(typeof(View))
                .Select(i => i.Name).ToHashSet();

            var name = userSettings?.IsWall == true ? userSettings.ByWallViewsName
                    : userSettings?.IsColumn == true ? userSettings.ByColumnViewsName
                    : userSettings?.ByRoomViewsName;

            // Each {text} placeholder is replaced by the value of the source element's parameter
            // with that name. For example, "Wall {Mark}" where Mark is "W1" becomes "Wall W1".
            name = Regex.Replace(
                name, @"{(.*?)}", match =>
                {
                    var p = bbResult.SourceElement.RevitElement.LookupParameter(match.Groups[1].Value);
                    if (p is not null)
                    {
                        // String parameters are read raw, with null treated as empty. Other
                        // storage types use their formatted value string.
                        var val = p.StorageType == StorageType.String ? p.AsString() ?? string.Empty : p.AsValueString();
                        // An empty value is replaced by the localized item "v25". A parameter that
                        // is not found is replaced by "v24".
                        return string.IsNullOrEmpty(val) ? Language.GetItem("v25") : val;
                    }

                    return Language.GetItem("v24");
                });

            var i = 1;
            var viewName = name;

            // If "Wall W1" is already taken, the loop tries "Wall W1 1", then "Wall W1 2", and so
            // on, always adding the suffix to the base name rather than to the previous try.
            while (viewNames.Contains(viewName))
            {
                viewName = $"{name} {i}";
                i++;
            }

            view.Name = viewName;
        }
    }
}
