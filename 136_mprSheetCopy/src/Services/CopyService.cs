using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprSheetCopy.Enums;
using mprSheetCopy.Models;
using mprSheetCopy.Utils;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using CopyPasteOptions = Autodesk.Revit.DB.CopyPasteOptions;
using Element = Autodesk.Revit.DB.Element;
using Parameter = Autodesk.Revit.DB.Parameter;
using View = Autodesk.Revit.DB.View;

namespace mprSheetCopy.Services
{
    internal partial class CopyService
    {
#if COPYSERVICE_136 // not defined: these members stand in 148's CopyService too, which is built (see the project file)
        #region Fields

        private readonly MainWindow _mainWindow;
        private readonly Document _document;
        private Configuration _configuration;

        /// <summary>
        /// Новые номера. Нужно для обеспечения уникальности при создании новых листов
        /// </summary>
        private Dictionary<ElementId, List<string>> _createdNumbers;

        public readonly Dictionary<ElementId, List<string>> ExistSheetNumbers;
        private ResultService _resultService;
        private TitleBlock _selectedTitleBlock;
        private ICollection<string> _viewTemplates;

        private readonly Dictionary<string, ElementId> _sheetCollectionNamesIds;
        private string _standardNewCollectionName;

        public List<View> NewSheets;

        #endregion

        #region Constructors

        public CopyService(MainWindow mainWindow, Document doc)
        {
            _mainWindow = mainWindow;
            _document = doc;
            ExistSheetNumbers = new Dictionary<ElementId, List<string>>();
            _sheetCollectionNamesIds = new Dictionary<string, ElementId>();
            NewSheets = new List<View>();
        }

        #endregion

        public bool Abort { get; set; }
#endif

        /// <summary>
        /// Picks the sheet collection for a copy. With Distribute and PutInOne, collections that
        /// are missing are created on first use and cached by name.
        /// </summary>
        private ElementId GetNewSheetSheetCollection(BrowserSheet browserSheet, int copyCounter)
        {
            switch (_configuration.ChangeSheetCollection)
            {
                case ChangeSheetCollection.NoChange:
                    return browserSheet.SheetCollectionId;
                case ChangeSheetCollection.Distribute:
                {
                    var collectionName = GetNewSheetCollectionName(browserSheet, copyCounter);
                    return GetSheetCollectionIdByName(collectionName);
                }
                case ChangeSheetCollection.PutInOne:
                {
                    var name = _configuration.SelectedSheetCollectionName.Trim();
                    if (string.IsNullOrEmpty(name))
                    {
                        // A blank collection name makes all copies share one generated name,
                        // created once per service.
                        _standardNewCollectionName ??= CreateStandardNewCollectionName();
                        name = _standardNewCollectionName;
                    }

                    return GetSheetCollectionIdByName(name);
                }
                default:
                    throw new NotImplementedException();
            }
        }

        private ElementId GetSheetCollectionIdByName(string name)
        {
            if (!_sheetCollectionNamesIds.TryGetValue(name, out var id))
            {
                id = SheetCollection.Create(_doc, name).Id;
                _sheetCollectionNamesIds.Add(name, id);
            }

            return id;
        }
#if COPYSERVICE_136 // not defined: these members stand in 148's CopyService too, which is built (see the project file)

        /// <summary>
        /// Adds a counter starting at 1 until the name is free among the known collections, for
        /// example "&lt;h96 text&gt; 1", then "&lt;h96 text&gt; 2".
        /// </summary>
        private string CreateStandardNewCollectionName()
        {
            var name = Language.GetItem("h96");
            var digits = "0";
            string fullName;
            do
            {
                digits = IncrementComplexNumbering(digits);
                fullName = name + " " + digits;
            } while (_sheetCollectionNamesIds.ContainsKey(fullName));

            return fullName;
        }

        private string GetNewSheetCollectionName(BrowserSheet browserSheet, int copyCounter)
        {
            string name;

            var separator = _configuration.SheetCollectionSeparateNumbering
                ? GetNumberingSeparator(_configuration.SheetCollectionNumberingSeparator)
                : string.Empty;

            // The old name is found by reverse lookup in the name→id map, so the source collection
            // must be registered through AddSheetCollectionNameId beforehand.
            var oldName = _sheetCollectionNamesIds.FirstOrDefault(pair => pair.Value == browserSheet.SheetCollectionId).Key;

            string numbering, baseName;
            if (_configuration.SheetCollectionTryFindExistingNumbering)
            {
                SplitOldName(
                    ViewNameWithFindAndReplace(oldName, _configuration.SheetCollectionFindAndReplaceItems),
                    _configuration.SheetCollectionCreateSheetNameAddPosition,
                    separator,
                    out numbering,
                    out baseName);
            }
            else
            {
                numbering = "0";
                baseName = ViewNameWithFindAndReplace(oldName, _configuration.SheetCollectionFindAndReplaceItems);
            }

            // The numbering is moved on by the copy counter rather than by one, so each copy lands
            // in its own collection.
            numbering = IncrementComplexNumbering(numbering, copyCounter);

            name = _configuration.SheetCollectionCreateSheetNameAddPosition == NumberingPosition.Start
                ? $"{numbering}{separator}{_configuration.SheetCollectionPrefix}{baseName}{_configuration.SheetCollectionSuffix}"
                : $"{_configuration.SheetCollectionPrefix}{baseName}{_configuration.SheetCollectionSuffix}{separator}{numbering}";

            name = name.Replace("{", "(").Replace("}", ")");

            return name;
        }

        private void CopySchedules(BrowserSheet sourceBrowserSheet, ViewSheet sourceSheet, ViewSheet newSheet, int copyCounter)
        {
            // key - id of source schedule, value - new duplicated schedule
            var dictScheduleDuplicated = new Dictionary<ElementId, ViewSchedule>();
            foreach (var instance in new FilteredElementCollector(_document, sourceSheet.Id).OfClass(typeof(ScheduleSheetInstance))
                         .OfType<ScheduleSheetInstance>())
            {
                if (Abort)
                    break;

                // https://forums.autodesk.com/t5/revit-api-forum/sheet-duplicate-schedule/m-p/8125038#M41722
                // Если поставить Filter: Items owned by the view only, то IsTitleblockRevisionSchedule = false
                // Если который отображается в штампе, то IsTitleblockRevisionSchedule = true и этот элемент нужно пропустить
                // NOTE: 
                // 1. instance.OwnerViewId != sourceSheet.Id - когда дополнительный экземпляр ведомости (назначен другой первоначальный лист)
                // 2. sourceBrowserSheet.Active - при простановке флажка на листе экземпляры в нем помечаются как IsTitleblockRevisionSchedule = true
                if (instance.OwnerViewId != sourceSheet.Id || instance.IsTitleblockRevisionSchedule)
                    continue;

                if (!sourceBrowserSheet.CopyView(instance.Id))
                    continue;

                var schedule = (ViewSchedule)_document.GetElement(instance.ScheduleId);
                try
                {
                    _mainWindow.SetProgressText($"{Language.GetItem("h37")}: {sourceSheet.SheetNumber} - {sourceSheet.Name}. {Language.GetItem("h45")}: {schedule.Name}");

                    // The new instance is created at the origin and then moved so its bounding box
                    // center matches the source center. Positions are compared by center because
                    // the insertion point of an instance is not its center.
                    var boundingBox = instance.get_BoundingBox(sourceSheet);
                    if (boundingBox == null)
                        continue;

                    var instancePosition = (boundingBox.Max + boundingBox.Min) / 2;

                    // Each schedule is handled in its own subtransaction. When an exception is
                    // caught the transaction is disposed without commit, so that schedule's
                    // changes are rolled back while the loop goes on.
                    using (var t = new SubTransaction(_document))
                    {
                        t.Start();

                        if (_configuration.CreateScheduleCopy)
                        {
                            // A schedule placed several times on one sheet is duplicated only
                            // once. Later instances reuse that copy.
                            if (dictScheduleDuplicated.TryGetValue(instance.ScheduleId, out var dItem))
                            {
                                schedule = dItem;
                            }
                            else
                            {
                                // A duplicated schedule is first given a random GUID name so it
                                // does not take a name that the unique-name search would then
                                // treat as already used.
                                var copyScheduleId = schedule.Duplicate(ViewDuplicateOption.Duplicate);
                                if (copyScheduleId != ElementId.InvalidElementId)
                                {
                                    var copySchedule = (ViewSchedule)_document.GetElement(copyScheduleId);
                                    copySchedule.Name = Guid.NewGuid().ToString();
                                    var newName = CreateViewCopyNewName(
                                        schedule.Name,
                                        copySchedule.ViewType,
                                        _configuration.ScheduleNamePrefix,
                                        _configuration.ScheduleNameSuffix,
                                        _configuration.ScheduleNameFindAndReplaceItems);

                                    if (string.IsNullOrEmpty(newName))
                                        throw new InvalidOperationException(Language.GetItem("h12") + ": " + schedule.Name);

                                    copySchedule.Name = newName;
                                    schedule = copySchedule;

                                    // The increment passed here is copyCounter + 1, so the first
                                    // copy moves filter numbers on by one.
                                    IncrementInScheduleFilters(copySchedule.Definition, copyCounter + 1);

                                    FindAndReplaceInScheduleFilters(copySchedule.Definition);
                                    FindAndReplaceInScheduleHeaders(copySchedule.Definition);
                                    
                                    var pi = _configuration.ScheduleParameterFindAndReplaceParameterItems;
                                    // Find/replace and increment of parameters run only in the
                                    // full version, and only when find/replace items are
                                    // configured. Clearing runs in every case.
                                    if (Command.IsFullVersion && pi != null)
                                    {
                                        FindAndReplaceInParameters(copySchedule, pi, _resultService);
                                        IncrementParameterValues(copySchedule, _configuration.ScheduleParameterIncrementParameterItems, copyCounter + 1, _resultService);
                                    }

                                    ClearParameterValues(copySchedule, _configuration.ScheduleParameterClearParameterValueItems, _resultService);

                                    dictScheduleDuplicated.Add(instance.ScheduleId, schedule);
                                }
                            }
                        }

                        var newInstance = ScheduleSheetInstance.Create(_document, newSheet.Id, schedule.Id, XYZ.Zero);
                        if (newInstance != null)
                        {
                            // The segment is set before the bounding box is measured, because the
                            // size of a split schedule depends on which segment is shown.
                            newInstance.SegmentIndex = instance.SegmentIndex;

                            var newBoundingBox = newInstance.get_BoundingBox(newSheet);
                            var newInstancePosition = (newBoundingBox.Max + newBoundingBox.Min) / 2;
                            ElementTransformUtils.MoveElement(
                                _document,
                                newInstance.Id,
                                new XYZ(
                                    instancePosition.X - newInstancePosition.X,
                                    instancePosition.Y - newInstancePosition.Y,
                                    0));
                        }

                        t.Commit();
                    }
                }
                catch (InvalidOperationException exception)
                {
                    _resultService.Add(exception.Message, schedule.Id.ToString(), ResultItemType.Error);
                }
                catch (Exception exception)
                {
                    _resultService.Add($"{Language.GetItem("h75")}: " + exception.Message, schedule.Id.ToString(), ResultItemType.Error);
                }
            }
        }

        private void IncrementParameterValues(View view, IEnumerable<IncrementParameter> incrementParameterItems, int incrementValue, ResultService resultService)
        {
            foreach (var ip in incrementParameterItems.Where(p => p.Valid))
            {
                var parameter = FindParameter(view, ip.Parameter);
                if (parameter != null && parameter.AsString() is { } val)
                {
                    if (TryExtractNumbering(val, ip.Prefix, ip.Suffix, out var numbering))
                    {
                        var newValue = ip.Prefix + IncrementComplexNumbering(numbering, incrementValue) + ip.Suffix;
                        if (!parameter.IsReadOnly)
                        {
                            parameter.Set(newValue);
                        }
                        else
                        {
                            resultService.Add(
                                string.Format(Language.GetItem("h107"),
                                    parameter.Definition.Name),
                                view.Id.ToString(),
                                ResultItemType.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first rule that matches wins, and the string comes back unchanged when no rule
        /// matches.
        /// </summary>
        private string GetIncrementedString(string str, IEnumerable<StringIncrementData> stringIncrementDataItems, int incrementValue)
        {
            foreach (var stringIncrementData in stringIncrementDataItems)
            {
                if (TryExtractNumbering(str, stringIncrementData.Prefix, stringIncrementData.Suffix, out var numbering))
                    return stringIncrementData.Prefix + IncrementComplexNumbering(numbering, incrementValue) + stringIncrementData.Suffix;
            }

            return str;
        }

        /// <summary>
        /// For each string filter, only the first increment rule whose prefix and suffix match is
        /// applied, then the loop breaks, so a value is never incremented twice by overlapping
        /// rules.
        /// </summary>
        private void IncrementInScheduleFilters(ScheduleDefinition scheduleDefinition, int incrementValue)
        {
            var filters = scheduleDefinition.GetFilters();
            for (var i = 0; i < filters.Count; i++)
            {
                var f = filters[i];
                if (!f.IsStringValue) continue;

                var v = f.GetStringValue();

                foreach (var s in _configuration.ScheduleFilterIncrementDataItems)
                {
                    if (TryExtractNumbering(v, s.Prefix, s.Suffix, out var numbering))
                    {
                        v = s.Prefix + IncrementComplexNumbering(numbering, incrementValue) + s.Suffix;
                        f.SetValue(v);
                        // GetFilters returns copies, so a changed filter has to be written back by
                        // index with SetFilter to take effect.
                        scheduleDefinition.SetFilter(i, f);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds only when the string starts with prefix, ends with suffix and the text between
        /// parses as an int. Example: "Sec-05-A" with "Sec-" and "-A" gives "05". The length check
        /// keeps prefix and suffix from overlapping before the Remove calls.
        /// </summary>
        private bool TryExtractNumbering(string sourceString, string prefix, string suffix, out string numbering)
        {
            if (sourceString.Length >= prefix.Length + suffix.Length
                && sourceString.StartsWith(prefix)
                && sourceString.EndsWith(suffix))
            {
                numbering = sourceString.Remove(0, prefix.Length);
                // Remove with a start of numbering.Length would cut nothing, but the check keeps
                // an empty suffix from being handled as a removal at the end.
                if (suffix.Length > 0)
                    numbering = numbering.Remove(numbering.Length - suffix.Length);

                if (int.TryParse(numbering, out _))
                    return true;
            }

            numbering = string.Empty;
            return false;
        }

        /// <summary>
        /// Text notes outside groups are copied one by one so find/replace can be applied to them.
        /// Notes inside groups are copied as whole groups, without replacement.
        /// </summary>
        private void CopyTextNotes(ViewSheet sourceSheet, ViewSheet newSheet)
        {
            // Текст не в группах
            var textNotes = new FilteredElementCollector(_document, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfClass(typeof(TextNote))
                .Where(e => e.IsValidObject && e.Category != null && e.Id != ElementId.InvalidElementId)
                .Cast<TextNote>()
                .ToList();

            var groupIds = new List<ElementId>();
            // The list is walked backwards so that RemoveAt does not shift items that have not
            // been visited yet.
            for (var i = textNotes.Count - 1; i >= 0; i--)
            {
                if (Abort)
                    break;

                if (textNotes[i].GroupId == ElementId.InvalidElementId)
                    continue;
                groupIds.Add(textNotes[i].GroupId);
                textNotes.RemoveAt(i);
            }

            // Several notes can share one group, and each group must be copied only once.
            groupIds = groupIds.Distinct().ToList();

            if (textNotes.Any())
            {
                var cpo = new CopyPasteOptions();
                using (var t = new SubTransaction(_document))
                {
                    t.Start();
                    var copiedElementsIds = ElementTransformUtils
                        .CopyElements(sourceSheet, textNotes.Select(e => e.Id).ToList(), newSheet, null, cpo);

                    foreach (var id in copiedElementsIds)
                    {
                        var copiedNote = (TextNote)_document.GetElement(id);
                        foreach (var far in _configuration.TextNoteFindAndReplaceItems.Where(i => i.Valid))
                        {
                            var ranges = TextNoteUtils.GetTextRangesMatchSearch(copiedNote, far.ToFind);
                            if (ranges.Any())
                            {
                                TextNoteUtils.ReplaceTextRanges(copiedNote, far.ToReplace, ranges);
                            }
                        }
                    }

                    t.Commit();
                }
            }

            if (groupIds.Any())
            {
                var cpo = new CopyPasteOptions();
                using (var t = new SubTransaction(_document))
                {
                    t.Start();
                    ElementTransformUtils.CopyElements(sourceSheet, groupIds.Select(e => e).ToList(), newSheet, null, cpo);
                    t.Commit();
                }
            }
        }

        private void CopyRasterImages(ViewSheet sourceSheet, ViewSheet newSheet)
        {
            var images = new FilteredElementCollector(_document, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RasterImages)
                .ToList();
            if (images.Any())
            {
                var cpo = new CopyPasteOptions();
                using (var t = new SubTransaction(_document))
                {
                    t.Start();
                    ElementTransformUtils.CopyElements(sourceSheet, images.Select(e => e.Id).ToList(), newSheet, null, cpo);
                    t.Commit();
                }
            }
        }

        private void CopyGenericAnnotations(ViewSheet sourceSheet, ViewSheet newSheet)
        {
            var annotations = new FilteredElementCollector(_document, sourceSheet.Id)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_GenericAnnotation)
                .ToList();
            annotations.AddRange(
                new FilteredElementCollector(_document, sourceSheet.Id)
                    .WhereElementIsNotElementType()
                    .OfCategory(BuiltInCategory.OST_DetailComponents));
            if (annotations.Count > 0)
            {
                // Annotation symbols nested in a title block are removed from the list, since the
                // title block itself brings them onto the new sheet.
                for (var i = annotations.Count - 1; i >= 0; i--)
                {
                    if (annotations[i] is AnnotationSymbol symbol && symbol.SuperComponent is FamilyInstance fi && fi.Category!.Is(BuiltInCategory.OST_TitleBlocks))
                    {
                        annotations.RemoveAt(i);
                    }
                }
                
                if (annotations.Count > 0)
                {
                    var cpo = new CopyPasteOptions();
                    using (var t = new SubTransaction(_document))
                    {
                        t.Start();
                        ElementTransformUtils.CopyElements(sourceSheet, annotations.Select(e => e.Id).ToList(), newSheet, null, cpo);
                        t.Commit();
                    }
                }
            }
        }

        private ViewDuplicateOption GetViewDuplicateOption()
        {
            switch (_configuration.ViewCopyOptions)
            {
                case ViewCopyOptions.Duplicate: return ViewDuplicateOption.Duplicate;
                case ViewCopyOptions.WithDetailing: return ViewDuplicateOption.WithDetailing;
                case ViewCopyOptions.AsDependent: return ViewDuplicateOption.AsDependent;
                default:
                    return ViewDuplicateOption.Duplicate;
            }
        }

        private string GetDuplicateOptionName(ViewDuplicateOption duplicateOption)
        {
            switch (duplicateOption)
            {
                case ViewDuplicateOption.Duplicate:
                    return Language.GetItem("cb1");
                case ViewDuplicateOption.WithDetailing:
                    return Language.GetItem("cb2");
                case ViewDuplicateOption.AsDependent:
                    return Language.GetItem("cb3");
                default:
                    throw new ArgumentOutOfRangeException(nameof(duplicateOption), duplicateOption, null);
            }
        }

        /// <summary>
        /// The check always uses WithDetailing, whatever option was requested. The option is used
        /// only in the message.
        /// </summary>
        private void CheckViewCanDuplicate(View existView, ViewDuplicateOption duplicateOption)
        {
            if (!existView.CanViewBeDuplicated(ViewDuplicateOption.WithDetailing))
            {
                throw new InvalidOperationException(
                    $"{string.Format(Language.GetItem("h74"), existView.Name, Language.GetItem(GetDuplicateOptionName(duplicateOption)))}");
            }
        }

        /// <summary>
        /// Builds a sheet number that is not yet used by existing sheets or by copies made in this
        /// run, within the scope from IsUniqueSheetNumber. It returns false only when an exception
        /// was shown to the user.
        /// </summary>
        private bool TryCreateSheetCopyNewNumber(BrowserSheet browserSheet, ElementId newSheetSheetCollectionId, out string newNumber)
        {
            var oldNumber = SheetNumberWithFindAndReplace(browserSheet.SheetNumber);

            newNumber = _configuration.SheetNumberPrefix + oldNumber + _configuration.SheetNumberSuffix;
            try
            {
                // When numbering is turned off the plain prefix + number + suffix is used if free.
                // Otherwise the method falls through to numbering, so a duplicate still gets a
                // counter.
                if (_configuration.NotUseNumeric)
                {
                    if (IsUniqueSheetNumber(browserSheet, newSheetSheetCollectionId, newNumber))
                        return true;
                }

                var separator = _configuration.SeparateNumbering ? GetNumberingSeparator(_configuration.NumberingSeparator) : string.Empty;

                string numbering, baseName;

                if (_configuration.TryFindExistingNumbering)
                {
                    SplitOldName(oldNumber, _configuration.CreateSheetNameAddPosition, separator, out numbering, out baseName);
                }
                else
                {
                    numbering = "0";
                    baseName = oldNumber;
                }

                // Loops until a free number is found. Every pass increments, so the first
                // candidate is one above the found or starting numbering.
                while (true)
                {
                    numbering = IncrementComplexNumbering(numbering);

                    newNumber = _configuration.CreateSheetNameAddPosition == NumberingPosition.Start
                        ? $"{numbering}{separator}{_configuration.SheetNumberPrefix}{baseName}{_configuration.SheetNumberSuffix}"
                        : $"{_configuration.SheetNumberPrefix}{baseName}{_configuration.SheetNumberSuffix}{separator}{numbering}";


                    if (IsUniqueSheetNumber(browserSheet, newSheetSheetCollectionId, newNumber))
                        return true;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return false;
            }
        }

        /// <summary>
        /// Replacement runs before IncrementComplexNumbering, which throws when there are no
        /// digits.
        /// </summary>
        private string SheetNumberWithFindAndReplace(string sheetNumber)
        {
            // сначала выполняем замену, потому что следующая операция (IncrementComplexNumbering) имеет вывод исключения, если нет цифр (см. в методе)
            foreach (var item in _configuration.SheetNumberFindAndReplaceItems.Where(i => i.Valid))
                sheetNumber = sheetNumber.Replace(item.ToFind, item.ToReplace);
            return sheetNumber;
        }

        private string SheetNameWithFindAndReplace(string sheetName)
        {
            foreach (var item in _configuration.SheetNameFindAndReplaceItems.Where(i => i.Valid))
                sheetName = sheetName.Replace(item.ToFind, item.ToReplace);

            return sheetName;
        }

        /// <summary>
        /// Uniqueness is checked per scope: the target sheet collection when there is one,
        /// otherwise the sheet's assembly, otherwise the group stored under InvalidElementId. Both
        /// existing numbers and numbers created in this run are checked.
        /// </summary>
        private bool IsUniqueSheetNumber(BrowserSheet sheet, ElementId newSheetSheetCollectionId, string number)
        {
            if (newSheetSheetCollectionId != null && newSheetSheetCollectionId != ElementId.InvalidElementId)
            {
                // Ищем есть ли такой номер у уже существующих листов в коллекции
                if (ExistSheetNumbers.TryGetValue(newSheetSheetCollectionId, out var list) && list.Contains(number))
                    return false;

                // Ищем такой же номер среди ранее созданных
                if (_createdNumbers.TryGetValue(newSheetSheetCollectionId, out var cList) && cList.Contains(number))
                    return false;
            }
            else
            {
                // Если лист относится к сборке
                // Ищем есть ли такой номер среди листов сборки
                if (sheet.AssemblyId != null && sheet.AssemblyId != ElementId.InvalidElementId)
                {
                    // Indexed without TryGetValue, so ExistSheetNumbers must already hold entries
                    // for every assembly and for InvalidElementId, or a KeyNotFoundException is
                    // thrown.
                    if (ExistSheetNumbers[sheet.AssemblyId].Contains(number))
                        return false;

                    // Ищем такой же номер среди ранее созданных
                    if (_createdNumbers.TryGetValue(sheet.AssemblyId, out var cList) && cList.Contains(number))
                        return false;
                }
                else
                {
                    // Если вид находится не в коллекции
                    if (ExistSheetNumbers[ElementId.InvalidElementId].Contains(number))
                        return false;

                    // Ищем такой же номер среди ранее созданных
                    if (_createdNumbers.TryGetValue(ElementId.InvalidElementId, out var cList) && cList.Contains(number))
                        return false;
                }
            }

            return true;
        }

        private ElementId GetTitleBlockForNewSheet(BrowserSheet browserSheet)
        {
            if (_selectedTitleBlock.Current)
            {
                var tb = GetTitleBlockOfSheet(browserSheet.Id);
                return tb == null ? ElementId.InvalidElementId : tb.GetTypeId();
            }
            else
                return _selectedTitleBlock.FamilySymbol.Id;
        }

        private FamilyInstance GetTitleBlockOfSheet(ElementId sheetId)
        {
            return GetAllTitleBlockInstances().FirstOrDefault(q => q.OwnerViewId == sheetId);
        }

        private IEnumerable<FamilyInstance> GetAllTitleBlockInstances()
        {
            return new FilteredElementCollector(_document)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .Cast<FamilyInstance>()
                .ToList();
        }

        /// <summary>
        /// Copies writable parameter values from the source element to matching parameters on the
        /// destination, matched by name and storage type. Sheet and view identity parameters are
        /// always skipped. Any non-null skip array also skips type and family parameters.
        /// </summary>
        private void CopyParametersValues(Element sourceElement, Element destinationElement, BuiltInParameter[] skip)
        {
            var toSkip = new List<BuiltInParameter>
            {
                BuiltInParameter.SHEET_NUMBER, // Да, лучше это явно запретить :)
                BuiltInParameter.SHEET_NAME,
                BuiltInParameter.VIEWER_DETAIL_NUMBER,
                BuiltInParameter.VIEWER_SHEET_NUMBER,
                BuiltInParameter.VIEWER_SHEET_NAME,
                BuiltInParameter.VIEW_NAME
            };
            
            toSkip.Add((BuiltInParameter)(-1007421));
            
            if (skip != null)
            {
                toSkip.AddRange(skip);
                toSkip.Add(BuiltInParameter.ELEM_TYPE_PARAM);
                toSkip.Add(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
                toSkip.Add(BuiltInParameter.ELEM_FAMILY_PARAM);
            }
            
            var newParameters = new List<Parameter>();
            
            // New method to copy of all parameters - Check editable - value not null
            foreach (Parameter parameter in sourceElement.Parameters)
            {
                // Skip filled by Revit automatically
                if (parameter.IsReadOnly)
                {
                    var associatedGlobalParameter = parameter.GetAssociatedGlobalParameter();
                    if (associatedGlobalParameter == null
                        || associatedGlobalParameter == ElementId.InvalidElementId)
                    {
                        continue;
                    }
                }
                
                if (!parameter.HasValue)
                    continue;

                // Skip listed BuiltinParameters
                if (parameter.Definition is InternalDefinition def && toSkip.Contains(def.BuiltInParameter))
                    continue;

                newParameters.Add(parameter);
            }
            
            foreach (Parameter parameter in destinationElement.Parameters)
            {
                if (parameter.IsReadOnly)
                    continue;

                // Skip listed BuiltinParameters
                if (parameter.Definition is InternalDefinition def && toSkip.Contains(def.BuiltInParameter))
                    continue;
                
                var newParameter = newParameters
                    .FirstOrDefault(p => p.Definition.Name == parameter.Definition.Name && p.StorageType == parameter.StorageType);

                if (newParameter != null)
                {
                    try
                    {
                        var associatedGlobalParameter = newParameter.GetAssociatedGlobalParameter();
                        if (associatedGlobalParameter != null && associatedGlobalParameter != ElementId.InvalidElementId)
                        {
                            // A parameter linked to a global parameter gets the association rather
                            // than a fixed value, so it keeps following the global.
                            parameter.AssociateWithGlobalParameter(associatedGlobalParameter);
                        }
                        else
                        {
                            switch (newParameter.StorageType)
                            {
                                case StorageType.Double:
                                    parameter.Set(newParameter.AsDouble());
                                    break;
                                case StorageType.Integer:
                                    parameter.Set(newParameter.AsInteger());
                                    break;
                                case StorageType.String:
                                    parameter.Set(newParameter.AsString());
                                    break;
                                case StorageType.ElementId:
                                    parameter.Set(newParameter.AsElementId());
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
        }

        /// <summary>
        /// Builds a unique name for a copied view or schedule using the numbering settings for its
        /// view type, following the same steps as sheet numbers. Braces are turned into parentheses
        /// in the result.
        /// </summary>
        private string CreateViewCopyNewName(string oldName, ViewType viewType, string prefix, string suffix, IList<FindAndReplace> findAndReplaceItems)
        {
            if ((bool)GetViewNumberingSetting(NumberingSettingName.NotUseNumeric, viewType))
            {
                var name = prefix + ViewNameWithFindAndReplace(oldName, findAndReplaceItems) + suffix;

                // Uniqueness is checked before braces are replaced, so the name actually stored
                // can differ from the name that was checked.
                if (CheckForUniqViewName(name, viewType))
                {
                    name = name.Replace("{", "(").Replace("}", ")");
                    return name;
                }
            }

            var separator = (bool)GetViewNumberingSetting(NumberingSettingName.SeparateNumbering, viewType)
                ? GetNumberingSeparator((NumberingSeparator)GetViewNumberingSetting(NumberingSettingName.NumberingSeparator, viewType))
                : string.Empty;

            string numbering, baseName;

            if ((bool)GetViewNumberingSetting(NumberingSettingName.TryFindExistingNumbering, viewType))
            {
                SplitOldName(
                    ViewNameWithFindAndReplace(oldName, findAndReplaceItems),
                    (NumberingPosition)GetViewNumberingSetting(NumberingSettingName.CreateSheetNameAddPosition, viewType), separator,
                    out numbering, out baseName);
            }
            else
            {
                numbering = "0";
                baseName = ViewNameWithFindAndReplace(oldName, findAndReplaceItems);
            }
            
            while (true)
            {
                numbering = IncrementComplexNumbering(numbering);

                var name = (NumberingPosition)GetViewNumberingSetting(NumberingSettingName.CreateSheetNameAddPosition, viewType)== NumberingPosition.Start
                    ? $"{numbering}{separator}{prefix}{baseName}{suffix}"
                    : $"{prefix}{baseName}{suffix}{separator}{numbering}";

                // Names are compared only against views of the same ViewType.
                if (CheckForUniqViewName(name, viewType))
                {
                    name = name.Replace("{", "(").Replace("}", ")");
                    return name;
                }
            }
        }

        private object GetViewNumberingSetting(NumberingSettingName settingName, ViewType viewType)
        {
            switch (settingName)
            {
                case NumberingSettingName.NotUseNumeric:
                    return viewType switch
                    {
                        ViewType.Schedule => _configuration.ScheduleUseCommonNumberingSettings ? _configuration.NotUseNumeric : _configuration.ScheduleNotUseNumeric,
                        ViewType.Legend => _configuration.LegendUseCommonNumberingSettings ? _configuration.NotUseNumeric : _configuration.LegendNotUseNumeric,
                        _ => _configuration.ViewUseCommonNumberingSettings ? _configuration.NotUseNumeric : _configuration.ViewNotUseNumeric
                    };
                case NumberingSettingName.SeparateNumbering:
                    return viewType switch
                    {
                        ViewType.Schedule => _configuration.ScheduleUseCommonNumberingSettings ? _configuration.SeparateNumbering : _configuration.ScheduleSeparateNumbering,
                        ViewType.Legend => _configuration.LegendUseCommonNumberingSettings ? _configuration.SeparateNumbering : _configuration.LegendSeparateNumbering,
                        _ => _configuration.ViewUseCommonNumberingSettings ? _configuration.SeparateNumbering : _configuration.ViewSeparateNumbering
                    };
                case NumberingSettingName.NumberingSeparator:
                    return viewType switch
                    {
                        ViewType.Schedule => _configuration.ScheduleUseCommonNumberingSettings ? _configuration.NumberingSeparator : _configuration.ScheduleNumberingSeparator,
                        ViewType.Legend => _configuration.LegendUseCommonNumberingSettings ? _configuration.NumberingSeparator : _configuration.LegendNumberingSeparator,
                        _ => _configuration.ViewUseCommonNumberingSettings ? _configuration.NumberingSeparator : _configuration.ViewNumberingSeparator
                    };
                case NumberingSettingName.TryFindExistingNumbering:
                    return viewType switch
                    {
                        ViewType.Schedule => _configuration.ScheduleUseCommonNumberingSettings ? _configuration.TryFindExistingNumbering : _configuration.ScheduleTryFindExistingNumbering,
                        ViewType.Legend => _configuration.LegendUseCommonNumberingSettings ? _configuration.TryFindExistingNumbering : _configuration.LegendTryFindExistingNumbering,
                        _ => _configuration.ViewUseCommonNumberingSettings ? _configuration.TryFindExistingNumbering : _configuration.ViewTryFindExistingNumbering
                    };
                case NumberingSettingName.CreateSheetNameAddPosition:
                    return viewType switch
                    {
                        ViewType.Schedule => _configuration.ScheduleUseCommonNumberingSettings ? _configuration.CreateSheetNameAddPosition : _configuration.ScheduleCreateSheetNameAddPosition,
                        ViewType.Legend => _configuration.LegendUseCommonNumberingSettings ? _configuration.CreateSheetNameAddPosition : _configuration.LegendCreateSheetNameAddPosition,
                        _ => _configuration.ViewUseCommonNumberingSettings ? _configuration.CreateSheetNameAddPosition : _configuration.ViewCreateSheetNameAddPosition
                    };
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Separates an old name into numbering and base name. With a separator only its first
        /// character is searched: the first occurrence for numbering at the start, the last for
        /// numbering at the end. Example: "Plan-3" with "-" at the end gives numbering "3", base
        /// "Plan".
        /// </summary>
        private void SplitOldName(string oldName, NumberingPosition numberingPosition, string separator, out string numbering, out string baseName)
        {
            if (separator.Length > 0)
            {
                if (numberingPosition == NumberingPosition.Start)
                {
                    var sepIdx = oldName.IndexOf(separator.First());
                    if (sepIdx >= 0)
                    {
                        numbering = oldName.Substring(0, sepIdx);
                        baseName = oldName.Substring(sepIdx + 1);
                        return;
                    }
                }
                else
                {
                    var sepIdx = oldName.LastIndexOf(separator.First());
                    if (sepIdx >= 0)
                    {
                        numbering = oldName.Substring(sepIdx + 1);
                        baseName = oldName.Substring(0, sepIdx);
                        return;
                    }
                }

                // The separator is absent, so the whole name becomes the base and numbering stays
                // empty, which later makes IncrementComplexNumbering start from the increment.
                numbering = string.Empty;
            }
            else
            {
                // With no separator the numbering is the first or last digit run, and any text on
                // the outer side of it is kept with the numbering so it is not lost from the new
                // name. Example: "A12Plan" at the start gives numbering "A12", base "Plan".
                if (numberingPosition == NumberingPosition.Start)
                {
                    if (TryFindDigits(oldName, true, out var prefix, out numbering, out baseName))
                    {
                        numbering = prefix + numbering;
                    }

                    return;
                }

                if (TryFindDigits(oldName, false, out baseName, out numbering, out var suffix))
                {
                    numbering = numbering + suffix;
                }

                return;
            }

            baseName = oldName;
        }


        /// <summary>
        /// Инкремент комплексной нумерации<br/>
        /// Поддерживается нумерация форматов:<br/>
        /// 49B_1.1<br/>
        /// 49B.1.1<br/>
        /// 49B 1.1<br/>
        /// 49B.1_1<br/>
        /// В данных пределах инкремент поддерживается для последнего числа, например:<br/>
        /// 1.7.9 --> 1.7.10 --> 1.7.11<br/>
        /// 49B_20.14.6.01.329 --> 49B_20.14.6.01.330 --> 49B_20.14.6.01.331<br/>
        /// ВАЖНО!!! Не поддерживается лист без цифр<br/>
        /// </summary>
        /// <param name="complexNumbering"></param>
        /// <param name="incrementValue"></param>
        /// <returns></returns>
        private string IncrementComplexNumbering(string complexNumbering, int incrementValue = 1)
        {
            // An empty numbering (no digits were found when splitting an old name) starts counting
            // at the increment itself, so the first copy gets "1", or copyCounter when called with
            // one.
            if (complexNumbering == string.Empty)
                return incrementValue.ToString();
            
            // find last digits
            if (TryFindDigits(complexNumbering, false, out var prefix, out var numbering, out var suffix))
            {
                // Возвращаем значение с новым инкрементом
                return prefix + (int.Parse(numbering) + incrementValue).ToString($"D{numbering.Length}") + suffix;
            }

            // A non-empty string without digits is rejected, so callers must run find/replace and
            // splitting first and never pass such a value here.
            throw new ArgumentException($"There are no digits in {nameof(complexNumbering)}");
        }

        #region FindDigitsUtils
        
        private string GetFirstDigits(string s) => 
            string.Join(string.Empty, s.SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit));
        
        private string GetLastDigits(string s) => 
            string.Join(string.Empty, s.Reverse().SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).Reverse());

        private bool TryFindDigits(string s, bool start, out string prefix, out string digits, out string suffix)
        {
            digits = start
                ? GetFirstDigits(s)
                : GetLastDigits(s);
            if (digits.Equals(string.Empty))
            {
                prefix = start ? string.Empty : s;
                suffix = start ? s : string.Empty;
                return false;
            }
            // The digit run is located again by text search, so for the last run LastIndexOf is
            // used; otherwise an earlier identical run, as in "12A12", would be picked.
            var digitIndex = start
                ? s.IndexOf(digits)
                : s.LastIndexOf(digits);
            prefix = s.Substring(0, digitIndex);
            suffix = s.Substring(digitIndex + digits.Length);
            return true;
        }

        #endregion

        private string ViewNameWithFindAndReplace(string viewName, IEnumerable<FindAndReplace> findAndReplaceItems)
        {
            foreach (var findAndReplaceItem in findAndReplaceItems.Where(i => i.Valid))
            {
                viewName = viewName.Replace(findAndReplaceItem.ToFind, findAndReplaceItem.ToReplace);
            }

            return viewName;
        }

        private bool CheckForUniqViewName(string name, ViewType viewType)
        {
            var allOfViews = new FilteredElementCollector(_document)
                .OfClass(typeof(View))
                .OfType<View>()
                .Where(v => v.ViewType == viewType)
                .ToList();
            foreach (var view in allOfViews)
                if (view.Name.Equals(name))
                    return false;
            return true;
        }

        private void FindAndReplaceInScheduleFilters(ScheduleDefinition scheduleDefinition)
        {
            var filters = scheduleDefinition.GetFilters();
            for (var i = 0; i < filters.Count; i++)
            {
                var f = filters[i];
                if (f.IsStringValue)
                {
                    var val = f.GetStringValue();
                    foreach (var item in _configuration.ScheduleFiltersFindAndReplaceItems.Where(i => i.Valid))
                    {
                        val = val.Replace(item.ToFind, item.ToReplace);
                    }

                    f.SetValue(val);
                    scheduleDefinition.SetFilter(i, f);
                }
                else if (f.IsIntegerValue)
                {
                    // For integer filters the field's parameter is checked to see if it is Yes/No,
                    // because such a filter can only take 0 or 1.
                    var field = scheduleDefinition.GetField(f.FieldId);
                    var fieldParameter = ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(field.ParameterId);
                    var isYesNo = false;
                    if (fieldParameter is ParameterElement parameter
                        && parameter.GetDefinition() is { } def)
                    {
                        var type = def.GetDataType();
                        if (type == SpecTypeId.Boolean.YesNo)
                            isYesNo = true; // Flag is yes/no field
                    }

                    var val = f.GetIntegerValue();
                    foreach (var item in _configuration.ScheduleFiltersFindAndReplaceItems.Where(i => i.Valid))
                    {
                        // Only rules where both parts parse as integers apply. The first rule
                        // whose value matches wins.
                        if (int.TryParse(item.ToFind, out var findInt)
                            && int.TryParse(item.ToReplace, out var replaceInt))
                        {
                            if (val == findInt)
                            {
                                val = replaceInt;
                                break;
                            }
                        }
                    }

                    // A replacement outside 0 or 1 on a Yes/No filter is dropped and the filter is
                    // left unchanged.
                    if (isYesNo && (val != 0 && val != 1)) // We cannot replace a yes/no parameter with a number other than 0 or 1
                        continue;
                    
                    f.SetValue(val);
                    scheduleDefinition.SetFilter(i, f);
                }
                else if (f.IsDoubleValue)
                {
                    var val = f.GetDoubleValue();
                    var field = scheduleDefinition.GetField(f.FieldId);
                    var parameter = FindParameter(field);
                    
                    foreach (var findAndReplace in _configuration.ScheduleFiltersFindAndReplaceItems.Where(i => i.Valid))
                    {
                        if (ModPlusAPI.IO.String.TryToDouble(findAndReplace.ToFind, out var findDouble)
                            && ModPlusAPI.IO.String.TryToDouble(findAndReplace.ToReplace, out var replaceDouble))
                        {
                            // Rule values are typed in display units, so they are converted to
                            // internal units before being compared with the stored double.
                            if (parameter != null)
                            {
                                findDouble = UnitUtils.ConvertToInternalUnits(findDouble, parameter.GetUnitTypeId());
                                replaceDouble = UnitUtils.ConvertToInternalUnits(replaceDouble, parameter.GetUnitTypeId());
                            }
                            
                            // Doubles are matched within a 0.0001 tolerance on internal values,
                            // because exact equality fails after unit conversion.
                            if (Math.Abs(val - findDouble) < 0.0001)
                            {
                                val = replaceDouble;
                                break;
                            }
                        }
                    }

                    f.SetValue(val);
                    scheduleDefinition.SetFilter(i, f);
                }
            }
        }

        private void FindAndReplaceInScheduleHeaders(ScheduleDefinition scheduleDefinition)
        {
            // No header items means no fields are visited. Items that are not valid are filtered
            // out inside the loop.
            if (!_configuration.ScheduleHeadersFindAndReplaceItems.Any())
                return;

            for (var i = 0; i < scheduleDefinition.GetFieldCount(); i++)
            {
                var field = scheduleDefinition.GetField(i);
                foreach (var item in _configuration.ScheduleHeadersFindAndReplaceItems.Where(i => i.Valid))
                {
                    field.ColumnHeading = field.ColumnHeading.Replace(item.ToFind, item.ToReplace);
                }
            }
        }

        private Parameter FindParameter(ScheduleField field)
        {
            foreach (var cat in new FilteredElementCollector(field.Schedule.Document, field.Schedule.Id))
            {
                foreach (var p in cat.Parameters.OfType<Parameter>())
                {
                    if (p.Id == field.ParameterId)
                        return p;
                }
            }

            return null;
        }

        private void FindAndReplaceInParameters(View view, IEnumerable<FindAndReplaceParameter> findAndReplaceParameters, ResultService resultService)
        {
            foreach (var fp in findAndReplaceParameters.Where(p => p.Valid))
            {
                var parameter = FindParameter(view, fp.Parameter);
                if (parameter != null && parameter.AsString() is { } val)
                {
                    if (!parameter.IsReadOnly)
                    {
                        var r = parameter.Set(val.Replace(fp.ToFind, fp.ToReplace));
                    }
                    else
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h107"),
                                parameter.Definition.Name),
                            view.Id.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Lookup order is shared parameter GUID, then built-in parameter, then name. Lookup by
        /// name returns the first parameter with that name.
        /// </summary>
        private Parameter FindParameter(View view, ViewParameter viewParameter)
        {
            if (viewParameter.Guid != Guid.Empty)
                return view.get_Parameter(viewParameter.Guid);
            if (viewParameter.BuiltInParameter != BuiltInParameter.INVALID)
                return view.get_Parameter(viewParameter.BuiltInParameter);
            return view.LookupParameter(viewParameter.Name);
        }

        private void ApplyTemplate(View newView)
        {
            // The first entry of the template list means that no template is applied. Any other
            // entry must match an existing template name, or First throws.
            if (_configuration.SelectedViewTemplate != _viewTemplates.First())
            {
                var template = new FilteredElementCollector(_document)
                    .OfClass(typeof(View))
                    .Cast<View>()
                    .Where(v => v.IsTemplate && v.Name == _configuration.SelectedViewTemplate)
                    .First();
                newView.ApplyViewTemplateParameters(template);
                newView.ViewTemplateId = template.Id;
            }
        }

        private void ChangeDependentViewParameters(View view)
        {
            // Each option turned off clears the matching crop setting on the dependent view.
            // Options left on keep what the duplicate inherited.
            if (!_configuration.DependentCropView)
                view.CropBoxActive = false;
            if (!_configuration.DependentCropRegionVisible)
                view.CropBoxVisible = false;
            if (!_configuration.DependentAnnotationCrop)
                view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE)?.Set(0);
        }

        private string GetNumberingSeparator(NumberingSeparator numberingSeparator)
        {
            switch (numberingSeparator)
            {
                case NumberingSeparator.Space:
                    return " ";
                case NumberingSeparator.Dot:
                    return ".";
                case NumberingSeparator.Dash:
                    return "-";
                case NumberingSeparator.Sharp:
                    return "#";
                case NumberingSeparator.DollarSign:
                    return "$";
                case NumberingSeparator.Slash:
                    return "/";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private IEnumerable<Level> GetLevelsAbove(Level level)
        {
            return new FilteredElementCollector(_document)
                .OfClass(typeof(Level))
                .OfType<Level>()
                .Where(l => l.Elevation > level.Elevation)
                .OrderBy(l => l.Elevation);
        }

        /// <summary>
        /// Creates a plan of the same view type on another level. It takes the source's template
        /// when there is one, and otherwise copies the source's template-controlled settings and
        /// parameters.
        /// </summary>
        private View GetViewCopyForLevel(View view, Level level)
        {
            var newView = ViewPlan.Create(_document, view.GetTypeId(), level.Id);

            if (view.ViewTemplateId != ElementId.InvalidElementId)
            {
                newView.ViewTemplateId = view.ViewTemplateId;
            }
            else
            {
                newView.ApplyViewTemplateParameters(view);
            }

            ApplyViewSettings(view, newView);

            return newView;
        }
        
        private void ApplyViewSettings(View sourceView, View targetView)
        {
            if (sourceView == null || targetView == null)
                return;

            CopyParametersValues(sourceView, targetView, Array.Empty<BuiltInParameter>());

            // The crop box is set before it is activated, so the copy gets the source extents
            // rather than a default crop.
            if (sourceView.CropBoxActive)
            {
                targetView.CropBox = sourceView.CropBox;
                targetView.CropBoxActive = true;
            }
        }

        private void ClearParameterValues(View view, IEnumerable<ClearParameter> clearParameters, ResultService resultService)
        {
            foreach (var cp in clearParameters)
            {
                // Entries with no parameter, or with a parameter the view does not have, are
                // skipped without a message. Only read-only parameters are reported.
                var parameter = cp.Parameter != null ? FindParameter(view, cp.Parameter) : null;
                if (parameter != null)
                {
                    if (!parameter.IsReadOnly)
                    {
                        parameter.Set(string.Empty);
                    }
                    else
                    {
                        resultService.Add(
                            string.Format(Language.GetItem("h107"),
                                parameter.Definition.Name),
                            view.Id.ToString(),
                            ResultItemType.Error);
                    }
                }
            }
        }
#endif

        private void AddSheetCollectionNameId(Element sheetCollection)
        {
            // Add throws on a duplicate name, so every collection name can be registered only
            // once.
            _sheetCollectionNamesIds.Add(sheetCollection.Name, sheetCollection.Id);
        }
    }
}
