namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ClosedXML.Excel;
    using Enums;
    using IO;
    using Microsoft.Win32;
    using Models.Excel;
    using Windows;

    /// <summary>
    /// Чтение листа из файла Excel и запись листов в файл Excel
    /// </summary>
    public static class ExcelService
    {
        /// <summary>
        /// Прочитать лист файла Excel: единственный лист книги или лист, который выберет пользователь
        /// </summary>
        /// <param name="fileName">Файл; если не задан, файл выбирает пользователь</param>
        /// <returns>Данные листа или null, если пользователь не выбрал файл или лист</returns>
        public static ExcelSheetData GetData(string fileName = null) => GetData(fileName, null);

        /// <summary>
        /// Прочитать лист файла Excel
        /// </summary>
        /// <param name="fileName">Файл; если не задан, файл выбирает пользователь</param>
        /// <param name="sheetName">Лист; если не задан и листов в книге несколько, лист выбирает пользователь</param>
        /// <returns>Данные листа или null, если пользователь не выбрал файл или лист</returns>
        public static ExcelSheetData GetData(string fileName, string sheetName)
        {
            fileName ??= SelectFile();
            if (fileName == null)
                return null;

            var sheets = GetAllData(fileName);
            if (sheetName == null && sheets.Count < 2)
                return sheets.FirstOrDefault();

            // A cancelled choice leaves no name, and no sheet matches it.
            sheetName ??= SelectSheet(sheets.Select(sheet => sheet.SheetName));
            return sheets.FirstOrDefault(sheet => sheet.SheetName == sheetName);
        }

        /// <summary>
        /// Данные всех листов файла Excel, который выберет пользователь (null, если не выбран)
        /// </summary>
        public static List<ExcelSheetData> GetAllData()
        {
            var fileName = SelectFile();
            return fileName == null ? null : GetAllData(fileName);
        }

        /// <summary>
        /// Данные всех листов файла Excel
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public static List<ExcelSheetData> GetAllData(string fileName)
        {
            // The file is opened for reading only, so a workbook that Excel keeps open can still be read.
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var workbook = new XLWorkbook(stream);
            return workbook.Worksheets.Select(worksheet =>
            {
                var data = new ExcelSheetData(worksheet.Name);
                var lastColumn = worksheet.LastColumnUsed()?.ColumnNumber() ?? 0;
                var lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 0;
                for (var row = 1; row <= lastRow; row++)
                {
                    data.Add(Enumerable.Range(1, lastColumn)
                        .Select(column => new ExcelCellData(worksheet.Cell(row, column).GetFormattedString()))
                        .ToList());
                }

                return data;
            }).ToList();
        }

        /// <summary>
        /// Прочитать лист файла Excel (<see cref="GetData(string)"/>), показав ошибку чтения пользователю
        /// </summary>
        /// <param name="fileName">Файл; если не задан, файл выбирает пользователь</param>
        /// <returns>Данные листа или null, если файл или лист не выбран или файл не прочитан</returns>
        public static ExcelSheetData GetDataSafe(string fileName = null)
        {
            try
            {
                return GetData(fileName);
            }
            catch (Exception exception)
            {
                exception.ShowInExceptionBox();
                return null;
            }
        }

        /// <summary>
        /// Записать лист в файл Excel
        /// </summary>
        /// <param name="fileName">Файл</param>
        /// <param name="data">Данные листа</param>
        /// <param name="openFolder">Открыть папку с файлом в проводнике</param>
        public static void SaveData(string fileName, ExcelSheetData data, bool openFolder) =>
            SaveData(fileName, new[] { data }, openFolder);

        /// <summary>
        /// Записать листы в файл Excel
        /// </summary>
        /// <param name="fileName">Файл</param>
        /// <param name="data">Данные листов</param>
        /// <param name="openFolder">Открыть папку с файлом в проводнике</param>
        public static void SaveData(string fileName, IEnumerable<ExcelSheetData> data, bool openFolder)
        {
            using (var workbook = new XLWorkbook())
            {
                foreach (var sheetData in data)
                {
                    var worksheet = workbook.Worksheets.Add(sheetData.SheetName);
                    var columnsToAdjust = new HashSet<int>();
                    for (var row = 0; row < sheetData.Count; row++)
                    {
                        for (var column = 0; column < sheetData[row].Count; column++)
                        {
                            var cellData = sheetData[row][column];
                            var cell = worksheet.Cell(row + 1, column + 1);
                            cell.Value = cellData.Value;
                            if (cellData.StyleHorizontalAlignment != CellHorizontalAlignment.General)
                                cell.Style.Alignment.Horizontal = (XLAlignmentHorizontalValues)Enum.Parse(
                                    typeof(XLAlignmentHorizontalValues), cellData.StyleHorizontalAlignment.ToString());
                            if (cellData.SetFontBold)
                                cell.Style.Font.Bold = true;
                            if (cellData.AdjustWidthToContents)
                                columnsToAdjust.Add(column + 1);
                        }
                    }

                    foreach (var column in columnsToAdjust)
                        worksheet.Column(column).AdjustToContents();
                }

                workbook.SaveAs(fileName);
            }

            if (openFolder)
                FileSystemHelper.OpenExplorerAndSelectFile(fileName);
        }

        private static string SelectFile()
        {
            var dialog = new OpenFileDialog { Multiselect = false, Filter = "Excel|*.xlsx;*.xlsm" };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The window is reached only here, so that reading a workbook of one sheet needs no WPF type.
        /// </summary>
        private static string SelectSheet(IEnumerable<string> sheetNames)
        {
            var window = new WorkSheetSelectionWindow(sheetNames);
            return window.ShowDialog() == true ? window.SelectedSheet : null;
        }
    }
}
