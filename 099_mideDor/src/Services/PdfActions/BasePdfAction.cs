/*
 * Runs a per-page PDF edit on a sheet's exported file in place. Execute checks that the file
 * exists and reads it into memory. PdfOperation opens those bytes with a PdfReader and a
 * PdfStamper and calls the subclass's CustomAction once for each page. Execute then deletes the
 * file and writes the new bytes under the same path. The stamper writes into a memory stream, so
 * the file on disk is left as it was until the whole document has been rebuilt.
 */
using System;
using System.IO;
using iTextSharp.text.pdf;
using ModPlusAPI;
using mideDor.Commands;

namespace mideDor.Services.PdfActions
{
    /// <summary>
    /// Базовый pdf-action
    /// </summary>
    public abstract class BasePdfAction
    {
        /// <summary>
        /// Действие над документом
        /// </summary>
        /// <param name="reader">Ридер</param>
        /// <param name="stamper">Стампер</param>
        /// <param name="pageNumber">Страница</param>
        /// <param name="sheet">Элемент листа</param>
        protected abstract void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheet);

        /// <summary>
        /// Выполнение действия
        /// </summary>
        /// <param name="sheet">Элемент листа</param>
        public void Execute(Model.SheetRowItem sheet)
        {
            var currentType = GetType();
            var name = currentType.Name;
            var path = sheet.TargetFileName;

            using (PrintCommand.Logger?.Scope($"PDF действие \"{name}\" для листа \"{sheet.Title}\""))
            {
                PrintCommand.Logger?.Info($"Файл: \"{path}\"");
                // A missing file is the one failure that reaches the caller and stops the export,
                // because it is thrown before the try block; any later error is only logged.
                if (!File.Exists(path))
                {
                    PrintCommand.Logger?.Error($"Файл не найден: \"{path}\". Экспорт будет прерван");
                    throw new ArgumentException(Language.GetItem("err8") + ": \"" + path + "\"");
                }

                try
                {
                    var originalFileSize = new FileInfo(path).Length;
                    var bytes = ReadFile(path);
                    var newBytes = PdfOperation(bytes, sheet);

                    // The old file is removed before the new bytes are written. ByteArrayToFile
                    // logs its own errors and does not rethrow, so if writing fails, the next line
                    // finds no file and logs -1 as the new size.
                    File.Delete(path);
                    ByteArrayToFile(path, newBytes);

                    var newFileSize = File.Exists(path) ? new FileInfo(path).Length : -1;
                    PrintCommand.Logger?.Info($"Действие \"{name}\" выполнено. Размер файла до: {originalFileSize} байт, после: {newFileSize} байт");
                }
                catch (Exception ex)
                {
                    PrintCommand.Logger?.Error(
                        $"Ошибка выполнения pdf действия \"{name}\" для файла \"{path}\". Файл останется без изменений, " +
                        "экспорт продолжится",
                        ex);
                }
            }
        }

        private byte[] PdfOperation(byte[] bytes, Model.SheetRowItem sheet)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var reader = new PdfReader(bytes))
                {
                    // Stamper output collects in memoryStream. Close must run before ToArray,
                    // because the stamper writes the finished document only when it is closed.
                    var stamper = new PdfStamper(reader, memoryStream);
                    
                    PrintCommand.Logger?.Debug($"Количество страниц в файле: {reader.NumberOfPages}");
                    // PDF pages are numbered from 1, so the loop runs from 1 to NumberOfPages
                    // inclusive. For a document with no pages, CustomAction is never called.
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        CustomAction(reader, stamper, i, sheet);
                    }

                    stamper.Close();
                    return memoryStream.ToArray();
                }
            }
        }

        private byte[] ReadFile(string path)
        {
            // FileShare.ReadWrite lets the file be read even if another handle still has it open
            // for writing.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new BinaryReader(fs))
                {
                    return reader.ReadBytes((int)fs.Length);
                }
            }
        }

        private void ByteArrayToFile(string fileName, byte[] byteArray)
        {
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(byteArray, 0, byteArray.Length);
                }
            }
            catch (Exception ex)
            {
                PrintCommand.Logger?.Error(
                    $"Ошибка перезаписи файла \"{fileName}\" после выполнения pdf действия. Результат действия потерян, файл может быть поврежден или удален",
                    ex);
            }
        }
    }
}
