/*
 * Copies Revit sheets with one transaction per copy, all inside one transaction group, so each
 * copy either commits fully or not at all. DuplicateSheets stores the run's settings in fields and
 * clears the result collections. DuplicateSheet then reads those fields for numbering, naming,
 * parameters and content copying. The progress value counts copies, not sheets, and Abort is
 * checked before each copy.
 */
namespace mprSheetCopy.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using ModPlusAPI.Services;
    using Models;

    /// <summary>
    /// Копирование листов
    /// </summary>
    internal partial class CopyService
    {
        /// <summary>
        /// Создать копии листов: каждый лист копируется столько раз, сколько задано у него в браузере, с номером и
        /// именем по настройкам конфигурации, с видами, спецификациями, текстом, изображениями и аннотациями листа.
        /// Все копии - одна операция в истории отмены
        /// </summary>
        /// <param name="sheets">Отмеченные листы браузера</param>
        /// <param name="configuration">Конфигурация</param>
        /// <param name="selectedTitleBlock">Основная надпись новых листов</param>
        /// <param name="viewTemplates">Имена шаблонов видов (первый - "не применять")</param>
        public void DuplicateSheets(
            IList<BrowserSheet> sheets,
            Configuration configuration,
            TitleBlock selectedTitleBlock,
            ICollection<string> viewTemplates)
        {
            // These fields hold the per-run state read by DuplicateSheet and its helpers, so they
            // must be set before the loop. The created-number map and NewSheets start empty for
            // every run.
            _configuration = configuration;
            _selectedTitleBlock = selectedTitleBlock;
            _viewTemplates = viewTemplates;
            _resultService = new ResultService();
            _createdNumbers = new Dictionary<ElementId, List<string>>();
            NewSheets.Clear();

            // Counts copies across all sheets: two sheets with CopyCount 3 and 2 take the value
            // from 1 to 5.
            var progress = 0;
            using (var transactionGroup = new TransactionGroup(_doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                transactionGroup.Start();
                foreach (var browserSheet in sheets)
                {
                    // Once Abort is set, the inner loop of every remaining sheet ends at once, so
                    // no more copies are made.
                    for (var copyIndex = 0; copyIndex < browserSheet.CopyCount && !Abort; copyIndex++)
                    {
                        _mainWindow.SetProgressValue(++progress);
                        _mainWindow.SetProgressText(
                            Language.GetItem("h37") + ": " + browserSheet.SheetNumber + " - " + browserSheet.SheetName);
                        DuplicateSheet(browserSheet, copyIndex);
                    }
                }

                // Assimilate merges the committed copy transactions into one undo entry, and
                // copies made before an abort are kept.
                transactionGroup.Assimilate();
            }

            _resultService.Show(_mainWindow);
        }

        private void DuplicateSheet(BrowserSheet browserSheet, int copyIndex)
        {
            var sourceSheet = (ViewSheet)_doc.GetElement(browserSheet.Id);
            using (var transaction = new Transaction(_doc, Language.GetItem("h37")))
            {
                transaction.Start();

                // Copy numbers passed to the helpers are one-based, so the first copy is 1.
                var sheetCollectionId = GetNewSheetSheetCollection(browserSheet, copyIndex + 1);
                // Without a new number the method returns before Commit, so disposing the started
                // transaction rolls it back and nothing is created for this copy. The progress
                // value has already moved on.
                if (!TryCreateSheetCopyNewNumber(browserSheet, sheetCollectionId, out var newNumber))
                    return;

                var newSheet = ViewSheet.Create(_doc, GetTitleBlockForNewSheet(browserSheet));
                // A sheet collection is assigned only when a real id came back.
                if (sheetCollectionId != null && sheetCollectionId != ElementId.InvalidElementId)
                    newSheet.SheetCollectionId = sheetCollectionId;
                newSheet.SheetNumber = newNumber;
                // A name typed in the browser wins over the source sheet's name.
                var sourceName = string.IsNullOrEmpty(browserSheet.NewName) ? browserSheet.SheetName : browserSheet.NewName;
                newSheet.Name = GetIncrementedString(
                    _configuration.SheetNamePrefix + SheetNameWithFindAndReplace(sourceName) + _configuration.SheetNameSuffix,
                    _configuration.SheetNameIcrementDataItems,
                    copyIndex + 1);
                // Numbers made in this run are grouped by the new sheet's collection, or, without
                // one, by the source's assembly, or else under the invalid id.
                var numbersKey = newSheet.SheetCollectionId != ElementId.InvalidElementId
                    ? newSheet.SheetCollectionId
                    : browserSheet.AssemblyId ?? ElementId.InvalidElementId;
                if (!_createdNumbers.TryGetValue(numbersKey, out var createdNumbers))
                    _createdNumbers.Add(numbersKey, createdNumbers = new List<string>());
                createdNumbers.Add(newNumber);

                if (_configuration.CopySheetsParametersValues)
                    CopyParametersValues(sourceSheet, newSheet, null);
                if (_configuration.CopyTitleBlockParameterValues &&
                    GetTitleBlockOfSheet(sourceSheet.Id) is { } sourceTitleBlock &&
                    GetTitleBlockOfSheet(newSheet.Id) is { } newTitleBlock)
                    CopyParametersValues(sourceTitleBlock, newTitleBlock, new BuiltInParameter[0]);

                // Find-and-replace and increment of sheet parameters run only in the full version,
                // while clearing always runs.
                if (Command.IsFullVersion)
                {
                    FindAndReplaceInParameters(newSheet, _configuration.SheetParameterFindAndReplaceParameterItems, _resultService);
                    IncrementParameterValues(newSheet, _configuration.SheetParameterIncrementParameterItems, copyIndex + 1, _resultService);
                }

                ClearParameterValues(newSheet, _configuration.SheetParameterClearParameterValueItems, _resultService);

                CopyViews(browserSheet, sourceSheet, newSheet, copyIndex);
                if (_configuration.DuplicateSchedule)
                    CopySchedules(browserSheet, sourceSheet, newSheet, copyIndex);
                if (_configuration.DuplicateTextNotes)
                    CopyTextNotes(sourceSheet, newSheet);
                if (_configuration.DuplicateRasterImages)
                    CopyRasterImages(sourceSheet, newSheet);
                if (_configuration.DuplicateGenericAnnotations)
                    CopyGenericAnnotations(sourceSheet, newSheet);

                transaction.Commit();
                // Only committed sheets are added to NewSheets.
                NewSheets.Add(newSheet);
            }
        }
    }
}
