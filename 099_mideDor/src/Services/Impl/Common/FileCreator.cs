namespace mideDor.Services.Impl.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Forms;
    using Enum;
    using Export;
    using Messages;
    using Model;
    using ModPlusAPI;
    using UI.Windows;

    /// <summary>
    /// Инструменты для формирования конечного пути файла листа
    /// </summary>
    public class FileCreator
    {
        /// <summary>
        /// Characters that Path.GetInvalidFileNameChars reports, escaped so that they are literal
        /// inside a character class. This set includes the path separators, so a whole path passed
        /// here loses its slashes.
        /// </summary>
        private static readonly Regex InvalidFileNameCharacters =
            new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");

        /// <summary>
        /// A path segment must be a legal folder name and a legal path, so the two invalid sets are
        /// merged into one character class.
        /// </summary>
        private static readonly Regex InvalidPathNameCharacters =
            new Regex("[" + Regex.Escape(new string(Path.GetInvalidPathChars()) +
                new string(Path.GetInvalidFileNameChars())) + "]");

        /// <summary>
        /// Collapses any run of dots into a single dot, so "a...pdf" becomes "a.pdf". The export
        /// extension is appended before this runs, so a name that ends in a dot does not produce
        /// "..pdf".
        /// </summary>
        private static readonly Regex CheckDot = new Regex("([.])+");
        private readonly Errors _errors;
        private readonly FilenameConstructor _filenameConstructor;

        /// <summary>
        /// Инструменты для формирования конечного пути файла листа
        /// </summary>
        /// <param name="errors">Обьект с ошибками</param>
        /// <param name="filenameConstructor">Класс для формирвоания имени файла по маске</param>
        public FileCreator(Errors errors, FilenameConstructor filenameConstructor)
        {
            _errors = errors;
            _filenameConstructor = filenameConstructor;
        }

        /// <summary>
        /// Признак отмены операции
        /// </summary>
        public bool IsAborted => Result == ExistFileResult.Abort;

        /// <summary>
        /// Результат
        /// </summary>
        public ExistFileResult Result { get; set; }

        /// <summary>
        /// Проверка существования файлов листов и запрос действия у пользователя
        /// </summary>
        /// <param name="window">Родительское окно</param>
        /// <param name="printTask">Задание печати</param>
        /// <param name="printJob">Дополнительные параметры</param>
        public void Init(Window window, PrintTask printTask, AbstractPrintJob printJob)
        {
            // Only sheets whose computed target file already exists are collected, so the dialog
            // appears only when there is a conflict.
            var exceptList = printTask.Sheets
                .Select(x => GetFilename(x, printJob))
                .Where(File.Exists)
                .ToList();

            if (exceptList.Any())
            {
                // The dialog is a WPF window. It is shown through the owner window's dispatcher so
                // that it runs on the UI thread even when Init is called from a worker thread.
                window.Dispatcher.Invoke(() =>
                {
                    RetryMessageBox msg = new RetryMessageBox(exceptList)
                    {
                        Topmost = true,
                        Owner = window
                    };
                    // If the dialog is closed without a confirmed choice, the value 1 is cast to
                    // ExistFileResult and stored as the result.
                    Result = (ExistFileResult) (msg.ShowDialog() == true ? (int)msg.ReturnValue : 1);
                });
            }
            else
            {
                Result = ExistFileResult.Ok;
            }
        }

        /// <summary>
        /// Tries "name.ext", then "name (1).ext", "name (2).ext" and so on, checking each against a
        /// snapshot of the folder listing. If every attempt up to maxAttempts is taken, the last
        /// candidate is returned even though that file exists.
        /// </summary>
        private static string CreateFileWithUniqueName(string fileName, int maxAttempts = 1024)
        {
            // The folder is cut at the last backslash, so fileName must contain one. Without it,
            // LastIndexOf returns -1 and Substring throws.
            string folder = fileName.Substring(0, fileName.LastIndexOf("\\", StringComparison.Ordinal));
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);

            string res = string.Empty;
            var files = new HashSet<string>(Directory.GetFiles(folder), StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < maxAttempts; i++)
            {
                // Attempt 0 keeps the full original path. Path.Combine returns the second argument
                // unchanged when it is rooted, so res is still the original path.
                string tt = i == 0 ? fileName : $"{name} ({i}){ext}";
                res = Path.Combine(folder, tt);
                if (!files.Contains(res))
                    break;
            }

            return res;
        }

        /// <summary>
        /// Проверка существует ли файл с таким именем, если да - проверяет свойства файла (использован ли этот файл другим приложением или нет).
        /// По результатам проверки удаляет файл или формирует другое имя
        /// </summary>
        /// <param name="sheet">Конфигурация печати для одного листа</param>
        /// <param name="printJob">Дополнительные параметры печати</param>
        /// <param name="filename">Обьект файла</param>
        /// <returns>[bool]</returns>
        public bool TryGetTargetFilename(SheetRowItem sheet, AbstractPrintJob printJob, out string filename)
        {
            // The steps run in order: build the name, make sure its folder exists, then resolve a
            // clash according to Result. A false return means the user chose to abort, either
            // earlier or when a delete failed.
            filename = GetFilename(sheet, printJob);
            EnsureDirectoryExists(filename);
            CheckUsingFileBefore(ref filename);
            return !IsAborted;
        }

        /// <summary>
        /// Получить имя временного файла
        /// </summary>
        /// <param name="targetFilename">Конечное имя (для получения расширения)</param>
        /// <param name="tempPath">Временная директория</param>
        /// <returns>[string]</returns>
        public string GetTempFilename(string targetFilename, out string tempPath)
        {
            tempPath = Path.GetTempPath();
            // A random base name is paired with the target's extension, so any code that depends
            // on the extension still sees the right file type.
            return Path.Combine(tempPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName())
                                          + Path.GetExtension(targetFilename));
        }

        /// <summary>
        /// Получить путь к экспортируемому файлу
        /// </summary>
        /// <param name="sheet">Конфигурация печати для одного листа</param>
        /// <param name="printJob">Дополнительные параметры печати</param>
        /// <returns>[string]</returns>
        public string GetTargetPath(SheetRowItem sheet, AbstractPrintJob printJob)
        {
            SettingsConfiguration settings = printJob.Task.GeneralSettings.CurrentConfiguration;
            var documentTitle = printJob.Task.PrintDocument.Title;
            var exportDir = string.Empty;
            // The document's own folder is used only when this option is set. If that folder is
            // empty, for example for an unsaved document, the configured settings path is used
            // instead.
            if (printJob.Task.GeneralSettings.CurrentConfiguration.ExportToDocumentLocationDirectory)
            {
                exportDir = printJob.Task.PrintDocument.ParentFolder;
            }

            if (string.IsNullOrEmpty(exportDir))
                exportDir = settings.Path;

            // Subfolders are nested in the order the user set in FolderOrderItems. Each level is
            // created immediately. A level whose sanitized name is empty is skipped rather than
            // creating an empty segment.
            foreach (FolderOrderItem folder in settings.FolderOrderItems)
            {
                if (folder == FolderOrderItem.DocumentName)
                {
                    if (settings.CreateSubDirectoryByDocumentName && !string.IsNullOrEmpty(documentTitle))
                    {
                        exportDir = CombineAndCreate(exportDir, GetPathNameWithoutInvalidCharacters(documentTitle));
                    }
                }
                else if (folder == FolderOrderItem.Date)
                {
                    if (settings.CreateSubDirectoryByDateTime)
                    {
                        exportDir = CombineAndCreate(exportDir, GetPathNameWithoutInvalidCharacters(
                            ConvertUtils.ToString(
                                printJob.Task.ExportDateTime, settings.SubDirectoryByDateTimeType)));
                    }
                }
                else if (folder == FolderOrderItem.ExportFormat)
                {
                    if (settings.CreateSubDirectoriesByExportFormat)
                    {
                        // The extension is expected to start with a dot, which Substring(1) drops.
                        // For example, ".pdf" gives the folder "PDF".
                        exportDir = CombineAndCreate(
                            exportDir, GetPathNameWithoutInvalidCharacters(printJob.Extension.Substring(1).ToUpper()));
                    }
                }
                else if (folder == FolderOrderItem.GroupName)
                {
                    // Получаем названия всех групп
                    if (sheet != null && settings.CreateSubDirectoriesBySheetGroups)
                    {
                        // Group names run from the outermost group to the innermost, giving one
                        // nested folder per level.
                        foreach (string sheetGroupNamesForPathName in GetSheetGroupNamesForPathNames(sheet))
                        {
                            exportDir = CombineAndCreate(exportDir, sheetGroupNamesForPathName);
                        }
                    }
                }
            }

            return exportDir;
        }

        /// <summary>
        /// Получение имен групп для пути
        /// </summary>
        /// <param name="sheet">Конфигурация печати для одного листа</param>
        /// <returns>[string]</returns>
        public IEnumerable<string> GetSheetGroupNamesForPathNames(SheetRowItem sheet)
        {
            // The parent names are reversed so that the top-level group comes first in the path.
            foreach (string sheetParentName in sheet.GetParentNames().Reverse())
            {
                var groupName = GetPathNameWithoutInvalidCharacters(sheetParentName);
                if (string.IsNullOrEmpty(groupName))
                    // Элемент без наименования
                    groupName = Language.GetItem("h122");
                yield return groupName;
            }
        }

        /// <summary>
        /// Get file or folder name (or full path name without last slash) without invalid characters
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetWithoutInvalidCharacters(string fileName) =>
            InvalidFileNameCharacters.Replace(fileName, string.Empty);

        /// <summary>
        /// Get path name (or full path name without last slash) without invalid characters
        /// </summary>
        /// <param name="pathName">Full path name</param>
        /// <returns></returns>
        public static string GetPathNameWithoutInvalidCharacters(string pathName)
        {
            if (string.IsNullOrEmpty(pathName))
                return string.Empty;

            // Steps run in this order: strip invalid characters, strip invisible control marks,
            // collapse runs of dots, then trim spaces and trailing dots. Windows does not allow
            // folder names that end in a dot or a space.
            var newPathName = InvalidPathNameCharacters.Replace(pathName, string.Empty);
            newPathName = RemoveUnicodeCharachters(newPathName);
            newPathName = CheckDot.Replace(newPathName, ".");

            // The final TrimEnd removes spaces that become exposed after a trailing dot is
            // stripped. For example, "Name ." becomes "Name".
            return newPathName.Trim().TrimEnd('.').TrimEnd();
        }

        /// <summary>
        /// Проверка наличия директории для сохранения листа и ее создание, если не существует
        /// </summary>
        /// <param name="filename">Полный путь к файлу</param>
        public void EnsureDirectoryExists(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return;
            // Path.GetDirectoryName returns null or empty for a root or a bare file name, and in
            // that case no folder is created.
            var dir = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }

        private static string CombineAndCreate(string path, string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                return path;
            var result = Path.Combine(path, folderName);
            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// Получение имени файла по маске (или если в имени есть неподходящие символы, то их удаление)
        /// </summary>
        /// <param name="sheet">Конфигурация печати для одного листа</param>
        /// <param name="settings">Текущая конфигурация настроек плагина</param>
        /// <param name="organizationConfiguration">Параметры организации</param>
        /// <param name="checkedSheets">Все определенные параметры для импорта (нужно для проверки свойства "Не писать индекс,
        /// если выбирается только один компонованный лист")</param>
        /// <returns></returns>
        public string GetMaskFilename(
            SheetRowItem sheet,
            SettingsConfiguration settings,
            OrganizationConfiguration organizationConfiguration,
            List<SheetRowItem> checkedSheets)
        {
            var filename = _filenameConstructor.NameByConstructor(sheet, settings, organizationConfiguration) ?? string.Empty;
            if (string.IsNullOrEmpty(filename))
            {
                // This public variant always falls back to the sheet title. GetFilename does so
                // only when UseTitleIfNoNameMask is set.
                filename = sheet.Title;
            }
            // The placement index is added when Index > 0. The exception is when the "no index for
            // a single compose sheet" option is on and only one checked row of that sheet is
            // marked to print. For example, with the sheet "A1", index 2 and two rows marked, the
            // name becomes "A1_2".
            if (sheet.Index > 0 && (!settings.NotAddIndexIfPrintOneComposeSheet ||
                   checkedSheets.Where(s => s.Id == sheet.Id).Count(s => s.ToPrint != null && s.ToPrint.Value) > 1))
                // Если размещение листов определяется не конфигурацией, то добавляет индекс расположения на листе
                filename = $"{filename}_{sheet.Index}";

            var valueNotInvalid = GetWithoutInvalidCharacters(filename);

            // Truncation happens only when the length exceeds CharCount + 1, so a name exactly one
            // character over the limit keeps its full length.
            if (settings.IsCharRestrict && valueNotInvalid.Length > settings.CharCount + 1)
                valueNotInvalid = valueNotInvalid.Substring(0, settings.CharCount);

            // Here control marks are always removed. GetFilename removes them only when
            // RemoveUnicodeCharactersFromFileName is set.
            valueNotInvalid = RemoveUnicodeCharachters(valueNotInvalid);

            valueNotInvalid = valueNotInvalid.TrimEnd();

            return valueNotInvalid;
        }

        private string GetFilename(SheetRowItem sheet, AbstractPrintJob printJob)
        {
            SettingsConfiguration settings = printJob.Task.GeneralSettings.CurrentConfiguration;
            var folder = GetTargetPath(sheet, printJob);

            // Получаем имя файла из шаблона
            var filename =
                _filenameConstructor.NameByConstructor(sheet, settings, printJob.Task.OrganizationConfiguration) ??
                string.Empty;

            // Если имя файла пустое (не задана маска имени файла)
            // и разрешено использовать имя листа (UseTitleIfNoNameMask=true), то используем вместо него имя листа
            if (string.IsNullOrEmpty(filename) && printJob.UseTitleIfNoNameMask)
            {
                // Вместо имени файла используется имя листа
                filename = sheet.Title;
            }

            // This is the same index rule as in GetMaskFilename, but the count is taken over every
            // sheet in the print task.
            if (sheet.Index > 0 &&
                (!printJob.Task.GeneralSettings.CurrentConfiguration.NotAddIndexIfPrintOneComposeSheet ||
                printJob.Task.Sheets.Where(s => s.Id == sheet.Id).Count(s => s.ToPrint != null && s.ToPrint.Value) > 1))
                // Если размещение листов определяется не конфигурацией, то добавляет индекс расположения на листе
                filename = $"{filename}_{sheet.Index}";

            var valueNotInvalid = GetWithoutInvalidCharacters(filename);

            if (settings.IsCharRestrict && valueNotInvalid.Length > settings.CharCount + 1)
                valueNotInvalid = valueNotInvalid.Substring(0, settings.CharCount);

            if (settings.RemoveUnicodeCharactersFromFileName)
                valueNotInvalid = RemoveUnicodeCharachters(valueNotInvalid);

            valueNotInvalid = valueNotInvalid.TrimEnd();

            // The extension is appended before dots are collapsed, so "Sheet." with ".pdf" gives
            // "Sheet.pdf".
            return Path.Combine(folder, CheckDot.Replace(valueNotInvalid + printJob.Extension, "."));
        }

        private void CheckUsingFileBefore(ref string filename)
        {
            if (!File.Exists(filename))
                return;

            // Result must already have been set by Init. A value outside the handled cases throws.
            switch (Result)
            {
                case ExistFileResult.Abort:
                    break;
                case ExistFileResult.Add:
                    filename = CreateFileWithUniqueName(filename);
                    break;
                case ExistFileResult.Ok:
                case ExistFileResult.Rewrite:
                    // Both Ok and Rewrite overwrite the existing file by deleting it first. If the
                    // delete fails and the user cancels, the whole export is aborted.
                    if (! TryDeleteFile(filename))
                        Result = ExistFileResult.Abort;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool TryDeleteFile(string filename)
        {
            // The loop repeats the delete for as long as the user chooses Retry, and exits only on
            // success or Cancel.
            while (true)
            {
                Func<string, string> errorFunc;
                try
                {
                    File.Delete(filename);
                    return true;
                }
                catch (ArgumentNullException)
                {
                    errorFunc = _errors.PathIsNull;
                }
                catch (ArgumentException)
                {
                    errorFunc = _errors.PathIsIncorrect;
                }
                catch (DirectoryNotFoundException)
                {
                    errorFunc = _errors.DirectoryNotFound;
                }
                catch (PathTooLongException)
                {
                    errorFunc = _errors.PathTooLong;
                }
                catch (IOException)
                {
                    errorFunc = _errors.FileIsUsing;
                }
                catch (UnauthorizedAccessException)
                {
                    errorFunc = _errors.UnauthorizedAccess;
                }
                catch (NotSupportedException)
                {
                    errorFunc = _errors.NotSupported;
                }

                if (IsRetry(errorFunc(filename), Language.GetItem("h45")))
                    continue;
                return false;
            }
        }

        /// <summary>
        /// Повторить операцию или нет
        /// </summary>
        /// <param name="errorMessage">Текст сообщения об ошибке</param>
        /// <param name="question">Заголовок сообщния</param>
        /// <returns></returns>
        public bool IsRetry(string errorMessage, string question)
        {
            var result = System.Windows.Forms.MessageBox.Show(errorMessage, question,
                MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation);
            // Any result other than Cancel counts as a retry.
            switch (result)
            {
                case DialogResult.Retry:
                    return true;
                case DialogResult.Cancel:
                    return false;
                default:
                    return true;
            }
        }

        private static string RemoveUnicodeCharachters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // These are invisible bidirectional, joiner and shaping marks, plus two control
            // characters. All of them can slip into titles but must not appear in path text.
            var controlCharacters = new List<string>
            {
                "\u200E", // Left-to-Right Mark
                "\u200F", // Right-to-Left Mark
                "\u200D", // Zero width joiner
                "\u200C", // Zero width non-joiner

                "\u202A", // Left-to-Right Embedding
                "\u202B", // Right-to-Left Embedding
                "\u202D", // Left-to-Right Override
                "\u202E", // Right-to-Left Override
                "\u202C", // Pop Directional Formatting

                "\u206E", // National digit shapes
                "\u206F", // Nominal digit shapes
                "\u206B", // Activate symmetric swapping
                "\u206A", // Inhibit symmetric swapping
                "\u206D", // Activate Arabic form shaping
                "\u206C", // Inhibit Arabic form shaping

                "\u001E", // Information separator two
                "\u001F" // Information separator one
            };

            foreach (string controlCharacter in controlCharacters)
            {
                text = text.Replace(controlCharacter, string.Empty);
            }

            return text;
        }
    }
}
