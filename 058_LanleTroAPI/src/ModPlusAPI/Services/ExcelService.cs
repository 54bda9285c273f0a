namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using ClosedXML.Excel;
<<<<<<< HEAD
    using Models.Excel;
    using Windows;

    /// <summary>
    /// Сохранение данных в файл Excel (xlsx) и чтение их из файла
=======
    using Microsoft.Win32;
    using Models.Excel;

    /// <summary>
    /// Запись данных в файл Excel и чтение данных из файла Excel, выбранного пользователем
>>>>>>> main
    /// </summary>
    public static class ExcelService
    {
        /// <summary>
<<<<<<< HEAD
        /// Сохранить лист в файл (файл перезаписывается)
        /// </summary>
        /// <param name="fileName">Путь к файлу</param>
        /// <param name="sheetData">Данные листа</param>
        /// <param name="openFolder">Открыть папку с файлом после сохранения</param>
        public static void SaveData(string fileName, ExcelSheetData sheetData, bool openFolder)
        {
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add(GetSheetName(sheetData.Name));
                var rowNumber = 1;
                foreach (var row in sheetData)
                {
                    for (var i = 0; i < row.Count; i++)
                    {
                        worksheet.Cell(rowNumber, i + 1).Value = row[i].Value ?? string.Empty;
                    }

                    rowNumber++;
                }

                foreach (var column in worksheet.ColumnsUsed())
                {
                    var columnIndex = column.ColumnNumber() - 1;
                    if (sheetData.Any(r => columnIndex < r.Count && r[columnIndex].AdjustWidthToContents))
                        column.AdjustToContents();
=======
        /// Сохраняет данные листа в файл Excel
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="sheetData">Данные листа</param>
        /// <param name="openFolder">Открыть папку с файлом после сохранения</param>
        public static void SaveData(string fileName, ExcelSheetData sheetData, bool openFolder) =>
            SaveData(fileName, new List<ExcelSheetData> { sheetData }, openFolder);

        /// <summary>
        /// Сохраняет данные листов в файл Excel, каждый на свой лист
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="sheetsData">Данные листов</param>
        /// <param name="openFolder">Открыть папку с файлом после сохранения</param>
        public static void SaveData(string fileName, List<ExcelSheetData> sheetsData, bool openFolder)
        {
            using (var workbook = new XLWorkbook())
            {
                foreach (var sheetData in sheetsData)
                {
                    var worksheet = workbook.Worksheets.Add(sheetData.SheetName);
                    var rowNumber = 1;
                    foreach (var row in sheetData)
                    {
                        for (var i = 0; i < row.Count; i++)
                            worksheet.Cell(rowNumber, i + 1).Value = row[i]?.Value ?? string.Empty;
                        rowNumber++;
                    }
>>>>>>> main
                }

                workbook.SaveAs(fileName);
            }

<<<<<<< HEAD
            if (openFolder)
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{fileName}\"") { UseShellExecute = true });
        }

        /// <summary>
        /// Выбрать файл Excel и прочитать его первый лист. Если выбор отменен или файл не прочитан (сообщение
        /// пользователю), возвращается null
        /// </summary>
        public static ExcelSheetData GetDataSafe()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "xlsx files (*.xlsx)|*.xlsx",
                CheckFileExists = true,
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() != true)
                return null;

            try
            {
                return GetData(openFileDialog.FileName);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Прочитать первый лист файла: строки до последней заполненной, ячейки каждой строки до последней
        /// заполненной ячейки листа, значения - как текст
        /// </summary>
        /// <param name="fileName">Путь к файлу</param>
        internal static ExcelSheetData GetData(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var workbook = new XLWorkbook(stream))
            {
                var worksheet = workbook.Worksheets.First();
                var sheetData = new ExcelSheetData(worksheet.Name);
                var range = worksheet.RangeUsed();
                if (range == null)
                    return sheetData;
                var lastColumn = range.LastColumn().ColumnNumber();
                for (var rowNumber = 1; rowNumber <= range.LastRow().RowNumber(); rowNumber++)
                {
                    var cells = new List<string>(lastColumn);
                    for (var columnNumber = 1; columnNumber <= lastColumn; columnNumber++)
                    {
                        cells.Add(worksheet.Cell(rowNumber, columnNumber).GetFormattedString());
                    }

                    sheetData.Add(cells);
                }

                return sheetData;
            }
        }

        /// <summary>
        /// Excel allows 31 characters and no []:*?/\ in a sheet name.
        /// </summary>
        private static string GetSheetName(string name)
        {
            var sheetName = new string((name ?? "Sheet1").Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray());
            if (string.IsNullOrWhiteSpace(sheetName))
                sheetName = "Sheet1";
            return sheetName.Length > 31 ? sheetName.Substring(0, 31) : sheetName;
        }
=======
            if (openFolder && OperatingSystem.IsWindows())
                Process.Start("explorer.exe", $"/select,\"{fileName}\"");
        }

        /// <summary>
        /// Данные первого листа файла Excel, который выберет пользователь (null, если не выбран)
        /// </summary>
        public static ExcelSheetData GetData() => GetAllData()?.FirstOrDefault();

        /// <summary>
        /// Данные всех листов файла Excel, который выберет пользователь (null, если не выбран)
        /// </summary>
        public static List<ExcelSheetData> GetAllData()
        {
            var dialog = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", CheckFileExists = true };
            return dialog.ShowDialog() == true ? GetAllData(dialog.FileName) : null;
        }

        /// <summary>
        /// Данные всех листов файла Excel
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public static List<ExcelSheetData> GetAllData(string fileName)
        {
            // the file may be open in Excel: it is read shared
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var workbook = new XLWorkbook(stream))
            {
                return workbook.Worksheets.Select(worksheet =>
                {
                    var sheetData = new ExcelSheetData(worksheet.Name);
                    var lastColumn = worksheet.LastColumnUsed()?.ColumnNumber() ?? 0;
                    var lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 0;
                    for (var r = 1; r <= lastRow; r++)
                    {
                        sheetData.Add(Enumerable.Range(1, lastColumn)
                            .Select(c => new ExcelCellData(worksheet.Cell(r, c).GetFormattedString()))
                            .ToList());
                    }

                    return sheetData;
                }).ToList();
            }
        }
>>>>>>> main
    }
}
