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
        /// Прочитать первый лист файла Excel
        /// </summary>
        /// <param name="fileName">Файл; если не задан, файл выбирает пользователь</param>
        /// <returns>Данные листа или null, если пользователь не выбрал файл</returns>
        public static ExcelSheetData GetData(string fileName = null)
        {
            fileName ??= SelectFile();
            return fileName == null ? null : GetAllData(fileName).FirstOrDefault();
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
        /// Прочитать первый лист файла Excel, показав ошибку чтения пользователю
        /// </summary>
        /// <param name="fileName">Файл; если не задан, файл выбирает пользователь</param>
        /// <returns>Данные листа или null, если файл не выбран или не прочитан</returns>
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
    }
}
