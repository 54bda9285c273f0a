using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using mpSlope.Jigs;
using mpSlope.Settings;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace mpSlope.Utils
{
    /// <summary>
    /// Получение из пространства объектов в зависимости от фильтров и с учетом настроек программы
    /// </summary>
    public static class SelectionUtils
    {
        /// <summary>
        /// Допустимые типы объектов, которые можно выбрать
        /// </summary>
        private static readonly List<Type> AllowedTypes =
        [
            typeof(Polyline),
            typeof(Polyline2d),
            typeof(Polyline3d),
            typeof(Spline),
            typeof(Line),
        ];

        private static NonConfigurationSettings _promptSettings = CurrentSettings.NonConfigurationSettings;

        /// <summary>
        /// Получение кривой по выборке из пространства
        /// </summary>
        /// <param name="prompt">Приглашение для пользователя при выборе</param>
        /// <param name="curve">Коллекция кривых</param>
        /// <returns>Истина при успехе</returns>
        public static bool GetCurveFromUser(string prompt, out Curve? curve)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;
            
            while (true)
            {
                // The keyword shows the mode it will switch to. Its text is rebuilt on every
                // prompt so it reflects the current toggle.
                var selectPartModeKeywordFull = _promptSettings.IsCurveSelectPartMode
                    ? ModPlusAPI.Language.GetItem("msg7")
                    : ModPlusAPI.Language.GetItem("msg8");
                var selectPartModeKeyword = SelectionUtils.ExtractUpperCasePartFromKeyword(selectPartModeKeywordFull);
                
                var settingsKeywordFull = ModPlusAPI.Language.GetItem("msg9");
                var settingsKeyword = SelectionUtils.ExtractUpperCasePartFromKeyword(settingsKeywordFull);
                
                PromptEntityOptions peo = new PromptEntityOptions("\n" + prompt);
                peo.SetRejectMessage("\n" + ModPlusAPI.Language.GetItem("wrong1"));
                foreach (var allowedType in AllowedTypes)
                {
                    // Passing false rejects derived classes, so only these exact types can be
                    // picked.
                    peo.AddAllowedClass(allowedType, false);
                }
                // Режим выбора части кривой, чтобы выбрать по части отображения кривой весь контур, этот контур будет без отображения
                peo.Keywords.Add(selectPartModeKeyword, selectPartModeKeyword, selectPartModeKeywordFull);
                // Здесь настройки режима выбора объектов, то есть пользователь ткнул не в тот объект или выбрал не то, что нужно
                peo.Keywords.Add(settingsKeyword, settingsKeyword, settingsKeywordFull);
                PromptEntityResult per = ed.GetEntity(peo);
                if (per.Status == PromptStatus.Keyword)
                {
                    if (per.StringResult == selectPartModeKeyword)
                    {
                        // The mode flag lives in the shared settings object, so the choice carries
                        // over to later prompts and later commands.
                        _promptSettings.IsCurveSelectPartMode = !_promptSettings.IsCurveSelectPartMode;
                        continue;
                    }

                    // Any keyword other than the mode toggle opens settings, then the prompt
                    // repeats.
                    Command.ShowSettingsWindow();
                    continue;
                }

                if (per.Status != PromptStatus.OK)
                {
                    curve = null;
                    return false;
                }

                var polyline = (Curve)per.ObjectId.GetObject(OpenMode.ForRead);
                if (_promptSettings.IsCurveSelectPartMode)
                {
                    // In this mode the whole curve is returned as a copy, so later changes do not
                    // affect the drawing entity.
                    curve = (Curve)polyline.Clone();
                    return true;
                }

                // Otherwise the user picks two points on the curve, and only the part between them
                // is returned.
                return GetSubCurve(polyline, out curve);
            }
        }

        /// <summary>
        /// Получение части кривой интерактивно
        /// </summary>
        /// <param name="origCurve"></param>
        /// <param name="subCurve"></param>
        /// <returns></returns>
        private static bool GetSubCurve(Curve origCurve, out Curve? subCurve)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;
            SubCurveSelectJig jig = new SubCurveSelectJig(origCurve);
            var result = ed.Drag(jig);
            if (result.Status != PromptStatus.OK)
            {
                subCurve = null;
                return false;
            }

            // The same jig is dragged twice. The first drag fixes FirstPoint, and the second is
            // used for SecondPoint after the mode switch. Cancelling either drag returns false.
            jig.SetModeToSecondPoint();
            result = ed.Drag(jig);
            if (result.Status != PromptStatus.OK)
            {
                subCurve = null;
                return false;
            }

            return GeometryUtils.TrySplitCurveByPoints(origCurve, jig.FirstPoint!.Value, jig.SecondPoint!.Value, out subCurve);
        }

        /// <summary>
        /// Получение линии, рисующейся в пространстве в виде превью, от пользователя, наводя мышкой
        /// </summary>
        /// <param name="drawnPreviewForEditLines">Коллекция уже нарисованных линий, для сравнения по id</param>
        /// <param name="message"></param>
        /// <param name="allowSameOrAdjacent">Разрешать выбирать ту же линию или соседнюю</param>
        /// <param name="previewEntity"></param>
        /// <param name="firstPickedIndex"></param>
        /// <returns></returns>
        public static bool GetPreviewLineFromUser(
            List<ObjectId> drawnPreviewForEditLines,
            string message,
            bool allowSameOrAdjacent,
            out ObjectId previewEntity,
            int firstPickedIndex = -1)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;
            var dotModeKeywordFull = ModPlusAPI.Language.GetItem("msg10");
            var middleModeKeywordFull = ModPlusAPI.Language.GetItem("msg11");

            while (true)
            {
                // Режимы выбора линий
                var keyword = _promptSettings.IsDotPreviewEditMode ? middleModeKeywordFull : dotModeKeywordFull;
                var keywordPart = SelectionUtils.ExtractUpperCasePartFromKeyword(keyword);
                
                PromptEntityOptions peo = new PromptEntityOptions(message);
                peo.SetMessageAndKeywords("\n" + message + $" [{keyword}]", keywordPart);
                PromptEntityResult per = ed.GetEntity(peo);
                switch (per.Status)
                {
                    case PromptStatus.Keyword:
                        _promptSettings.IsDotPreviewEditMode = !_promptSettings.IsDotPreviewEditMode;
                        continue;
                    case PromptStatus.OK:
                    {
                        // Выбранная линия
                        var selectedId = per.ObjectId;
                
                        // Entities that are not among the drawn preview lines come back as
                        // ObjectId.Null and trigger a re-prompt.
                        previewEntity = drawnPreviewForEditLines.FirstOrDefault(drawnId => drawnId == selectedId);
                        if (previewEntity == ObjectId.Null)
                        {
                            // Если выбранная линия - не линия предпросмотра (отображаемая линия), на чертеже, повторить запрос на выбор
                            message = ModPlusAPI.Language.GetItem("wrong1");
                            continue;
                        }

                        // Нельзя выбирать ту же линию, что и при первом выборе (при редактировании полной линии паттерна)
                        var selectedIndex = drawnPreviewForEditLines.IndexOf(previewEntity);
                        // When a first pick exists and adjacency is forbidden, the second pick
                        // must be at least two positions away. Example: after index 5, picks of 4,
                        // 5 or 6 are refused.
                        if (!allowSameOrAdjacent &&
                            firstPickedIndex >= 0 &&
                            Math.Abs(firstPickedIndex - selectedIndex) < 2)
                        {
                            message = ModPlusAPI.Language.GetItem("wrong1");
                            continue;
                        }

                        // Нельзя выбирать первую и последнюю линию в случае, если редактирование происходит по центральной линии
                        if (_promptSettings.IsDotPreviewEditMode &&
                            (selectedIndex == 0 || selectedIndex == drawnPreviewForEditLines.Count - 1))
                        {
                            message = ModPlusAPI.Language.GetItem("wrong1");
                            continue;
                        }

                        return true;
                    }
                    default:
                        previewEntity = ObjectId.Null;
                        return false;
                }
            }
        }

        /// <summary>
        /// Получение от пользователя линии предпросмотра, находящейся между заданными позициями
        /// </summary>
        /// <param name="drawnPreviewForEditLines"></param>
        /// <param name="startIndex">Позиция первой линии, которую выбрал пользователь</param>
        /// <param name="endIndex">Позиция конечной линии, которую выбрал пользователь</param>
        /// <param name="previewEntity"></param>
        /// <returns></returns>
        public static bool GetDrawnPreviewLineInRangeFromUser(
            List<ObjectId> drawnPreviewForEditLines,
            int startIndex,
            int endIndex,
            out ObjectId previewEntity)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;
            var message = ModPlusAPI.Language.GetItem("msg12");

            while (true)
            {
                PromptEntityResult per = ed.GetEntity($"\n{message}");
                if (per.Status != PromptStatus.OK)
                {
                    previewEntity = ObjectId.Null;
                    return false;
                }
                var selectedId = per.ObjectId;
                
                previewEntity = drawnPreviewForEditLines.FirstOrDefault(drawnId => drawnId == selectedId);

                // An id not in the list gives IndexOf -1, which also fails the range test. Only
                // indexes strictly between startIndex and endIndex are accepted.
                var index = drawnPreviewForEditLines.IndexOf(previewEntity);
                // Example: with start 2 and end 6, only 3, 4 and 5 are accepted.
                if (index <= startIndex || !(index < endIndex))
                {
                    // Если выбранная линия - не в диапазоне, повторить выбор
                    message = ModPlusAPI.Language.GetItem("wrong1");
                    continue;
                }

                return true;
            }
        }

        /// <summary>
        /// Извлечение из строки символов только тех, которые написаны в верхнем регистре
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static string ExtractUpperCasePartFromKeyword(string keyword)
        {
            var characters = keyword.ToCharArray();
            var result = new StringBuilder();
            for (var charIndex = 0; charIndex < characters.Length; charIndex++)
            {
                if (char.IsUpper(characters[charIndex]))
                {
                    result.Append(characters[charIndex]);
                }
            }

            // When there are no upper-case letters, the whole keyword is returned, so the prompt
            // never gets an empty keyword.
            return result.Length == 0 ? keyword : result.ToString();
        }
    }
}
