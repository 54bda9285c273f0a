namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using ClosedXML.Excel;
    using Microsoft.Win32;
    using Models.Excel;

    /// <summary>
    /// Запись данных в файл Excel и чтение данных из файла Excel, выбранного пользователем
    /// </summary>
    public static class ExcelService
    {
        /// <summary>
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

                    foreach (var column in worksheet.ColumnsUsed())
                    {
                        var index = column.ColumnNumber() - 1;
                        if (sheetData.Any(r => index < r.Count && r[index]?.AdjustWidthToContents == true))
                            column.AdjustToContents();
                    }
                }

                workbook.SaveAs(fileName);
            }

            if (openFolder && OperatingSystem.IsWindows())
                Process.Start("explorer.exe", $"/select,\"{fileName}\"");
        }

        /// <summary>
        /// Данные первого листа файла Excel, который выберет пользователь (null, если не выбран)
        /// </summary>
        public static ExcelSheetData GetData() => GetAllData()?.FirstOrDefault();

        /// <summary>
        /// Данные первого листа файла Excel, который выберет пользователь: null, если файл не выбран или не
        /// прочитан (тогда пользователь видит сообщение об ошибке)
        /// </summary>
        public static ExcelSheetData GetDataSafe()
        {
            try
            {
                return GetData();
            }
            catch (Exception exception)
            {
                Windows.MessageBox.Show(exception.Message, Windows.MessageBoxIcon.Error);
                return null;
            }
        }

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
    }
}
