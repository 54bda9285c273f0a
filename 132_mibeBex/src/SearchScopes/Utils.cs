namespace mibeBex.SearchScopes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;

    /// <summary>
    /// Методы расширения
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Обновить формат текста текстовой заметки (вставить или удалить текст в диапазоне)
        /// </summary>
        /// <param name="textNote">Текстовая заметка</param>
        /// <param name="newValue">Новое значение диапазона</param>
        /// <param name="textRange">Диапазон в текстовой заметке</param>
        public static void ReplaceTextRange(TextNote textNote, string newValue, TextRange textRange)
        {
            // The formatted text is read, edited and written back, so formatting outside the range
            // is kept.
            var ft = textNote.GetFormattedText();
            ft.SetPlainText(textRange, newValue);
            textNote.SetFormattedText(ft);
        }
        
        /// <summary>
        /// Создает словарь вида ScheduleId → строка вида [1224 - Лист 1, 1225 - Лист 2]
        /// Используется для быстрого добавления к найденной ведомости информации о том,
        /// на каком листе(ах) она размещена (скорость обработки тысяч ведомостей)
        /// </summary>
        public static Dictionary<ElementId, string> BuildScheduleSheetMap(Document doc)
        {
            var map = new Dictionary<ElementId, string>();
            // The schedules are grouped by ScheduleId, so one pass over the sheet instances covers
            // every schedule.
            var scheduleSheetInstances = new FilteredElementCollector(doc)
                .OfClass(typeof(ScheduleSheetInstance))
                .Cast<ScheduleSheetInstance>()
                .GroupBy(si => si.ScheduleId);

            foreach (var group in scheduleSheetInstances)
            {
                // Owners that are not sheets are dropped, and Distinct leaves one entry when a
                // schedule is placed on one sheet more than once.
                var sheetNames = group
                    .Select(si => doc.GetElement(si.OwnerViewId) as ViewSheet)
                    .Where(vs => vs != null)
                    .Select(vs => $"{vs.SheetNumber} - {vs.Name}")
                    .Distinct()
                    .ToList();

                // A schedule with no sheet gets no entry, so the lookup falls back to the
                // not-on-sheet text.
                if (sheetNames.Count > 0)
                {
                    // The leading space and brackets let callers append the text straight after a
                    // name, as in " [A1 - Plan, A2 - Detail]".
                    map[group.Key] = " [" + string.Join(", ", sheetNames) + "]";
                }
            }

            return map;
        }
        
        /// <summary>
        /// Формирует строку с информацией о том, на каком листе(ах) размещена ведомость
        /// </summary>
        /// <param name="schedule">Ведомость</param>
        /// <param name="map">Словарь BuildScheduleSheetMap</param>
        /// <returns>Строка с понятной информацией о том, на каких листах размещается ведомость</returns>
        public static string GetScheduleSheetDisplay(ViewSchedule schedule, Dictionary<ElementId, string> map)
        {
            // A schedule missing from the map is shown as not placed on any sheet.
            return map.TryGetValue(schedule.Id, out var display) ? 
                display : 
                " [" + Language.GetItem("scheduleNotOnSheet") + "]";
        }

        /// <summary>
        /// Формирует строку (возможность получить исключения)
        /// </summary>
        public static string GetCellTextSafe(Func<string> getText)
        {
            try
            {
                return getText();
            }
            catch (Exception ex)
            {
                // Any exception becomes text such as "<InvalidOperationException: message>" in
                // place of the cell value, so one unreadable cell does not stop the search.
                return $"<{ex.GetType().Name}: {ex.Message}>";
            }
        }
    }
}
