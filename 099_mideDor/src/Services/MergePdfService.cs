/*
 * Combines the first page of each given PDF into one new PDF, which is saved in the folder of the
 * first file. Merge builds the output name and reads every source fully into memory through a
 * retrying reader. It then passes the byte arrays to MergeInMemory, which copies page 1 of each
 * with iTextSharp's PdfCopy and adds one GoTo bookmark per file, and writes the result through a
 * retrying writer. Reads and the write share ExecuteWithRetry, which repeats I/O and access
 * failures with a doubling delay up to a cap. All sources are read before anything is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;
using ModPlusAPI.IO;
using mideDor.Commands;
using mideDor.Model;
using mideDor.Services.Impl.Common;

namespace mideDor.Services
{
    internal class MergePdfService
    {
        /// <summary>
        /// With 20 attempts there are at most 19 sleeps: 200, 400 and 800 ms, then 1000 ms sixteen
        /// times, for a total wait of 17400 ms before the last attempt's failure is rethrown.
        /// </summary>
        private const int MaxAttempts = 20;
        private const int InitialDelayMs = 200;
        private const int MaxDelayMs = 1000;

        /// <summary>
        /// Each PdfFile supplies the source path (File), the bookmark text and, for the first file,
        /// the output folder and default name parts. A null list throws; an empty list only logs a
        /// warning and returns.
        /// </summary>
        public void Merge(List<PdfFile> pdfFiles, string mergedFileName)
        {
            if (!pdfFiles.Any())
            {
                PrintCommand.Logger?.Warn("[MergePdfService] Нет файлов для объединения");
                return;
            }

            try
            {
                var outputFileName = BuildOutputFileName(pdfFiles, mergedFileName);
                // The merged file goes into the Path of the first entry, whatever folders the
                // other files are in.
                var outputFile = Path.Combine(pdfFiles.First().Path, outputFileName);

                PrintCommand.Logger?.Info($"[MergePdfService] Объединение {pdfFiles.Count} файлов в \"{outputFile}\"");

                var sources = new List<byte[]>(pdfFiles.Count);

                foreach (var pdfFile in pdfFiles)
                {
                    // If a read still fails after its retries, the exception leaves Merge
                    // unchanged; only PathTooLongException is converted below.
                    sources.Add(ReadAllBytesWithRetry(pdfFile.File));
                }

                // sources[i] must belong to pdfFiles[i]; the loop above keeps that order.
                var mergedBytes = MergeInMemory(pdfFiles, sources);
                // The write uses FileMode.Create, so an existing file with the same name is
                // replaced.
                WriteAllBytesWithRetry(outputFile, mergedBytes);

                PrintCommand.Logger?.Info($"[MergePdfService] Объединенный файл создан: \"{outputFile}\" ({mergedBytes.Length} байт)");
            }
            catch (PathTooLongException exception)
            {
                PrintCommand.Logger?.Error("[MergePdfService] Слишком длинный путь к объединенному файлу", exception);
                // The path error is rethrown as a ModPlus UserException carrying the original
                // message; other exception types pass through as they are.
                throw new ModPlusAPI.Exceptions.UserException(exception.Message, true, false);
            }
        }

        /// <summary>
        /// Builds the whole PDF in a MemoryStream and returns its bytes, so nothing touches the
        /// disk here.
        /// </summary>
        private static byte[] MergeInMemory(List<PdfFile> pdfFiles, List<byte[]> sources)
        {
            using (var output = new MemoryStream())
            {
                var doc = new Document();
                // CloseStream = false keeps doc.Close from closing output, so the using block
                // stays its only owner and output.ToArray() runs on an open stream.
                var writer = new PdfCopy(doc, output) { CloseStream = false };
                doc.Open();
                try
                {
                    var outlines = new List<System.util.INullValueDictionary<string, object>>();

                    for (var i = 0; i < pdfFiles.Count; i++)
                    {
                        var pdfFile = pdfFiles[i];

                        try
                        {
                            using (var reader = new PdfReader(sources[i]))
                            {
                                reader.ConsolidateNamedDestinations();
                                // A source with no pages is reported as an IOException, which the
                                // filter below lets through without wrapping.
                                if (reader.NumberOfPages < 1)
                                {
                                    throw new IOException($"Файл не содержит страниц: \"{pdfFile.File}\"");
                                }

                                // Only page 1 of each source is copied, so the merged document has
                                // exactly one page per input file, in list order.
                                var importedPage = writer.GetImportedPage(reader, 1);
                                writer.AddPage(importedPage);
                            }
                        }
                        catch (Exception exception) when (!(exception is IOException))
                        {
                            // Exceptions that are not IOException, such as iText parse errors, are
                            // wrapped in an IOException that names the file and keeps the original
                            // as inner exception.
                            throw new IOException($"Не удалось прочитать PDF файл \"{pdfFile.File}\": {exception.Message}", exception);
                        }

                        // The bookmark points to page i + 1 because each source added exactly one
                        // page; the third file, for example, gets "3 XYZ 0 0 0".
                        outlines.Add(new System.util.NullValueDictionary<string, object>
                        {
                            { "Action", "GoTo" },
                            { "Title", pdfFile.BookmarkTitle },
                            { "Page", (i + 1) + " XYZ 0 0 0" }
                        });
                    }

                    // Outlines are assigned only after all pages exist, so every page number in
                    // them is already valid.
                    writer.Outlines = outlines;
                }
                catch
                {
                    // On any failure the document is closed with its own errors swallowed, so the
                    // bare throw rethrows the original exception with its stack.
                    try
                    {
                        doc.Close();
                    }
                    catch
                    {
                    }

                    throw;
                }

                // Close finishes writing the PDF structure into output; ToArray must come after it
                // to get a complete file.
                doc.Close();
                return output.ToArray();
            }
        }

        /// <summary>
        /// The share flags let other processes keep the file open for writing or deletion while it
        /// is read.
        /// </summary>
        private static byte[] ReadAllBytesWithRetry(string file)
        {
            return ExecuteWithRetry(file, "чтение", () =>
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    var length = (int)stream.Length;
                    var buffer = new byte[length];
                    var offset = 0;
                    // Read can return fewer bytes than asked, so the loop repeats until the buffer
                    // is full; a 0 before that means the file shrank and throws.
                    while (offset < length)
                    {
                        var read = stream.Read(buffer, offset, length - offset);
                        if (read == 0)
                            throw new IOException($"Неожиданный конец файла \"{file}\"");

                        offset += read;
                    }

                    // An empty file throws an IOException, which IsTransient counts as transient,
                    // so it is retried like a file still being written.
                    if (length == 0)
                        throw new IOException($"Файл пустой: \"{file}\"");

                    return buffer;
                }
            });
        }

        private static void WriteAllBytesWithRetry(string file, byte[] bytes)
        {
            // The lambda returns a dummy true only because ExecuteWithRetry needs a result type;
            // FileShare.None blocks other access during the write.
            ExecuteWithRetry<bool>(file, "запись", () =>
            {
                using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    stream.Write(bytes, 0, bytes.Length);
                    return true;
                }
            });
        }

        /// <summary>
        /// Calls func until it succeeds, an exception is not transient, or MaxAttempts is reached,
        /// and then returns the result or rethrows.
        /// </summary>
        private static T ExecuteWithRetry<T>(string file, string operationName, Func<T> func)
        {
            var delay = InitialDelayMs;
            var attempt = 1;

            while (true)
            {
                try
                {
                    var result = func();

                    // Success is logged only when at least one retry was needed.
                    if (attempt > 1)
                    {
                        PrintCommand.Logger?.Info($"[MergePdfService] {operationName} файла \"{file}\" выполнено с попытки {attempt}");
                    }

                    return result;
                }
                catch (Exception exception) when (IsTransient(exception) && attempt < MaxAttempts)
                {
                    // A transient failure below the attempt limit is logged with its HResult,
                    // followed by a sleep and another try.
                    PrintCommand.Logger?.Warn(
                        $"[MergePdfService] {operationName} файла \"{file}\", попытка {attempt} из {MaxAttempts} " +
                        $"не удалась ({exception.GetType().Name}, HResult=0x{exception.HResult:X8}): {exception.Message}. " +
                        $"Повтор через {delay} мс");

                    Thread.Sleep(delay);
                    // The delay doubles after each failure and is capped at MaxDelayMs: 200, 400,
                    // 800, then 1000 ms.
                    delay = Math.Min(delay * 2, MaxDelayMs);
                    attempt++;
                }
                catch (Exception exception)
                {
                    // Non-transient errors and the failure on attempt 20 are logged and rethrown.
                    PrintCommand.Logger?.Error($"[MergePdfService] {operationName} файла \"{file}\" не удалось (попытка {attempt})", exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// The case order matters: FileNotFoundException, DirectoryNotFoundException and
        /// PathTooLongException derive from IOException and must be matched first, or they would be
        /// retried.
        /// </summary>
        private static bool IsTransient(Exception exception)
        {
            switch (exception)
            {
                case FileNotFoundException _:
                case DirectoryNotFoundException _:
                case PathTooLongException _:
                    return false;
                case UnauthorizedAccessException _:
                case IOException _:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A given name is cleaned of invalid characters and gets ".pdf" appended. Otherwise the
        /// name is "!" plus the first file's DocumentTitle (or "!Merged"), followed by "-" and each
        /// of its PathGroups; title "A" with groups "X" and "Y" gives "!A-X-Y.pdf".
        /// </summary>
        private string BuildOutputFileName(List<PdfFile> pdfFiles, string mergedFileName)
        {
            if (!string.IsNullOrEmpty(mergedFileName))
            {
                return FileCreator.GetWithoutInvalidCharacters(mergedFileName) + ".pdf";
            }

            var first = pdfFiles.First();
            var name = string.IsNullOrEmpty(first.DocumentTitle) ? "!Merged" : "!" + first.DocumentTitle;

            foreach (var pathGroup in first.PathGroups)
            {
                name += "-" + pathGroup;
            }

            name += ".pdf";
            return FileCreator.GetWithoutInvalidCharacters(name);
        }
    }
}
