namespace ModPlusAPI.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using ClosedXML.Excel;
    using Models.Excel;
    using Windows;

    /// <summary>
    /// Сохранение данных в файл Excel (xlsx) и чтение их из файла
    /// </summary>
    public static class ExcelService
    {
        /// <summary>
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
                }

                workbook.SaveAs(fileName);
            }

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
    }
}
