/*
 * Reads data from Excel workbooks with ClosedXML. Callers open a workbook with GetWorkbook and
 * pick a sheet with GetWorksheet; when either is missing, GetProblem supplies a localized
 * explanation. The sheet is then read in one of three ways: by cell address, by the first row that
 * meets a set of column conditions, or as a range of values along one row or column. The
 * expression library splits each condition's text, and the condition is tested per cell with the
 * cell value in place of the column reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Expression.Core.Enums;
using Expression.Core.Expression;
using ModPlusAPI;

namespace belviRex.Services
{
    /// <summary>
    /// Сервис работы с файлами Excel
    /// </summary>
    internal static class ExcelDataService
    {
        /// <summary>
        /// Получить список имен листов из файла Excel
        /// </summary>
        /// <param name="file">Путь к файлу</param>
        /// <returns></returns>
        public static IEnumerable<string> GetSheetNames(string file)
        {
            // Enumerated lazily: the workbook opens on first iteration and is disposed when
            // enumeration ends; a file that cannot be opened yields no names.
            using (var workbook = GetWorkbook(file))
            {
                if (workbook == null) yield break;
                foreach (var worksheet in workbook.Worksheets) yield return worksheet.Name;
            }
        }

        public static IXLWorkbook GetWorkbook(string file)
        {
            // A missing file, or an I/O or access failure while opening, returns null; other
            // exceptions propagate.
            if (!FileAvailabilityService.Exists(file)) return null;

            try
            {
                return OpenExcelPackage(file);
            }
            catch (System.IO.IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        public static IXLWorksheet GetWorksheet(IXLWorkbook workbook, string sheetName)
        {
            // Sheet names are compared exactly, case included, and the first match is returned.
            return workbook == null || string.IsNullOrEmpty(sheetName) ? null : workbook.Worksheets.FirstOrDefault(s => s.Name == sheetName);
        }

        public static string GetProblem(Models.DataSource.DataSourceFile file, string sheetName, IXLWorkbook workbook, IXLWorksheet worksheet)
        {
            // Checks run in order, so the first missing piece is reported: no file path, an
            // unopened workbook, an empty sheet name, then a sheet name not found.
            if (worksheet != null) return null;
            if (file == null || string.IsNullOrEmpty(file.FullFileName)) return Language.GetItem("err112");
            if (workbook == null) return string.Format(Language.GetItem("err113"), file.ResolvedFullFileName);
            if (string.IsNullOrEmpty(sheetName)) return Language.GetItem("err114");
            return string.Format(Language.GetItem("err115"), sheetName);
        }

        /// <summary>
        /// Получить значение в ячейке
        /// </summary>
        /// <param name="sheet">Лист</param>
        /// <param name="address">Ссылка ячейки</param>
        /// <returns></returns>
        public static string GetCellValue(IXLWorksheet sheet, string address)
        {
            // A null sheet throws err62, as in the other readers.
            if (sheet == null)
                throw new Exception(Language.GetItem("err62"));

            // получаем ячейку
            var cell = sheet.Cell(address);

            return cell.Value.ToString();
        }

        /// <summary>
        /// Получить значение ячейки по условиям
        /// </summary>
        /// <param name="sheet">Лист</param>
        /// <param name="conditionStrings">Перечень условий в формате А=1_b>c</param>
        /// <param name="column">Колонка со значением</param>
        /// <param name="conditionMatch">Совпадение по условиям</param>
        /// <param name="expressionOptions">
        /// Работает только для выражения, иначе указывать - null
        /// </param>
        /// <returns>
        /// Если была найдена строка, отвечающая условиям, то значение колонки с индексом ..., описанной в 
        /// columnIndex
        /// </returns>
        public static string GetCellValue(IXLWorksheet sheet, List<string> conditionStrings, string column, ConditionMatch conditionMatch, ExpressionOptions expressionOptions)
        {
            if (sheet == null)
                throw new Exception(Language.GetItem("err62"));

            // Every condition's left part must be a column letter or number, checked before any
            // row is read.
            var conditions = conditionStrings.Select(c => new SplitCondition(c)).ToList();
            foreach (var condition in conditions)
            {
                if (!Regex.IsMatch(condition.Left, @"^(?:[a-zA-Z]+|\d+)$"))
                    throw new Exception(string.Format(expressionOptions.LanguageProvider.GetItem("err74"), condition.OriginalCondition));
            }

            // Rows are read in order and the first matching row wins; later matches are ignored.
            foreach (var row in sheet.RowsUsed())
            {
                var checkedCount = 0;
                var anyChecked = false;
                var columnValue = string.Empty;
                // In one pass over the row's cells the target column value is captured and each
                // condition is tested on the cell in its column.
                foreach (var cell in row.Cells())
                {
                    if (cell.Address.ColumnLetter.Equals(column, StringComparison.OrdinalIgnoreCase) ||
                        cell.Address.ColumnNumber.ToString() == column)
                    {
                        columnValue = cell.Value.ToString();
                    }
                    foreach (var condition in conditions)
                    {
                        if (!condition.MatchColumn(cell.Address)) continue;
                        // The cell value takes the left part's place before the operator and right
                        // part, so with operator > and right part 5 a cell holding 7 gives the
                        // text 7>5.
                        var conditionValue = Expression.Core.Expression.Utils.ConditionIsMet(condition.GetModifiedCondition(cell.Value.ToString()), expressionOptions);
                        if (!conditionValue) continue;
                        if (conditionMatch == ConditionMatch.Any)
                            anyChecked = true;
                        checkedCount++;
                    }
                }

                // All mode needs every condition met in this row, while Any returns on one met
                // condition; with no conditions 0 equals 0, so the first used row matches, and
                // columnValue stays empty if the row has no cell in the target column.
                if (checkedCount == conditionStrings.Count | anyChecked)
                    return columnValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// Получить список значений строки или колонки
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="lineKind"></param>
        /// <param name="line"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static List<string> GetLineValues(IXLWorksheet sheet, ExcelLineKind lineKind, string line, int from, int to)
        {
            if (sheet == null)
                throw new Exception(Language.GetItem("err62"));

            // Row text goes through int.Parse, so a non-numeric row throws; a column may be given
            // as a letter or a number.
            var cells = lineKind == ExcelLineKind.Column
                ? GetColumn(sheet, line).CellsUsed()
                : sheet.Row(int.Parse(line, CultureInfo.InvariantCulture)).CellsUsed();

            var result = new List<string>();
            foreach (var cell in cells)
            {
                // Bounds apply along the line: row numbers for a column, column numbers for a row.
                var index = lineKind == ExcelLineKind.Column ? cell.Address.RowNumber : cell.Address.ColumnNumber;

                // Bounds are inclusive and zero or less turns one off; with from 2 and to 5,
                // positions 2 to 5 are kept.
                if (from > 0 && index < from)
                    continue;
                if (to > 0 && index > to)
                    continue;

                result.Add(cell.Value.ToString());
            }

            return result;
        }

        private static IXLColumn GetColumn(IXLWorksheet sheet, string column)
        {
            // Numeric text selects by column number, so "3" means column C; other text is taken as
            // column letters.
            return int.TryParse(column, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index)
                ? sheet.Column(index)
                : sheet.Column(column);
        }

        private static XLWorkbook OpenExcelPackage(string file)
        {
            // ClosedXML opens the XLSX container in ReadWrite mode and locks the input part.
            // Read-only stream opening avoids the exception for documents that are open in Excel.
            using (var stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return new XLWorkbook(stream);
            }
        }

        /// <summary>
        /// One parsed condition: its left part picks the column, and the operator and right part
        /// are reused to build a test for each cell value.
        /// </summary>
        private class SplitCondition
        {
            private readonly string _right;
            private readonly string _operator;

            public SplitCondition(string condition)
            {
                OriginalCondition = condition;
                (Left, _right, _operator) = Expression.Core.Expression.Utils.SplitCondition(condition);
            }

            public readonly string OriginalCondition;
            public readonly string Left;

            public bool MatchColumn(IXLAddress address)
            {
                // Matches by column letter ignoring case or by column number text, so "c" and "3"
                // both match column C.
                return Left.Equals(address.ColumnLetter, StringComparison.OrdinalIgnoreCase) || Left == address.ColumnNumber.ToString();
            }

            public string GetModifiedCondition(string cellValue)
            {
                return $"{cellValue}{_operator}{_right}";
            }
        }
    }
}
