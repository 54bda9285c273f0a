/*
 * Builds, for a Revit schedule, the list of element UniqueIds paired with the schedule row each
 * element appears in, by tagging the elements and reading the rendered table back. Elements shown
 * by the schedule are wrapped, with structural connection handlers expanded to their sub-elements.
 * Inside a transaction that is then rolled back, SignalParameter appends a start/end marker
 * holding each element's UniqueId to one writable built-in parameter. The matching field is added
 * or unhidden, and equality filters on it are turned into prefix filters. Cell text is then
 * scanned with the marker regex: an itemized schedule gives one row per element in table order,
 * while a non-itemized one is temporarily itemized and its rows are grouped by their sort/group
 * column values to rebuild the original row numbers.
 */
using fenlaLor.Model.ExcelToSchedule;

namespace fenlaLor.Services.ExcelToSchedule
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using ElementWrapper = global::fenlaLor.Model.ExcelToSchedule.ElementWrapper;
    using StructuralConnectionSubElementWrapper = global::fenlaLor.Model.ExcelToSchedule.StructuralConnectionSubElementWrapper;

    /// <summary>
    /// Сервис, формирующий перечень id-элементов для заполнения спецификации (таблицы)
    /// </summary>
    public class CollectElementsInScheduleService
    {
        /// <summary>
        /// Метод возвращает перечень id-элементов для заполнения спецификации (таблицы) в ЭКСПРЕС-формате
        /// </summary>
        /// <param name="viewSchedule">Revit-спецификация</param>
        public IEnumerable<FillElement> CollectElementsInSchedule(ViewSchedule viewSchedule)
        {
            // The method is an iterator, so this step and everything below run only when the
            // caller starts enumerating. The transactions opened below need no other transaction
            // to be open at that moment.
            var uiDoc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument;
            var doc = uiDoc.Document;

            // Collects the instances the schedule view shows in collector order, not table order;
            // table order is recovered later from the cell text.
            var collector = new FilteredElementCollector(doc, viewSchedule.Id).WhereElementIsNotElementType();
            var elements = new List<BaseElementWrapper>();

            foreach (Element element in collector)
            {
                // A structural connection handler is replaced by one wrapper per sub-element, each
                // keeping a reference to its handler; the handler itself is not added.
                if (element is StructuralConnectionHandler structuralConnectionHandler)
                {
                    var subelements = structuralConnectionHandler.GetSubelements().Select(subelement =>
                        new StructuralConnectionSubElementWrapper(subelement, structuralConnectionHandler));
                    elements.AddRange(subelements);

                    continue;
                }

                elements.Add(new ElementWrapper(element));
            }

            if (viewSchedule.Definition.IsItemized)
            {
                var sortElements = new List<BaseElementWrapper>();
                // Every change made to find the rows happens inside this transaction and is
                // discarded by the rollback: parameter values, ungrouping, fields and filters. The
                // sorted list is taken out before rolling back.
                using (var transaction = new Transaction(doc))
                {
                    transaction.Start("Find in itemized table");
                    sortElements = GetSortedElementsFromItemizedSchedule(viewSchedule, elements);
                    transaction.RollBack();
                }

                // Row numbers start at 1 and follow the order in which elements first appear in
                // the table, e.g. three tagged rows give 1, 2, 3.
                int rowNumber = 0;
                foreach (var element in sortElements)
                {
                    rowNumber++;
                    yield return new FillElement(element.UniqueId, viewSchedule, rowNumber);
                }
            }
            else
            {
                var sortedElementsByRows = new List<RowData>();
                using (var transaction = new Transaction(doc))
                {
                    transaction.Start("Find in rows");
                    // Each RowData already carries its 1-based number from the grouping step; rows
                    // with no ids are dropped here.
                    sortedElementsByRows = GetSortedElementsFromNotItemizedSchedule(viewSchedule, elements)
                        .Where(e => e.Items.Count > 0)
                        .ToList();
                    transaction.RollBack();
                }

                if (sortedElementsByRows.Any())
                {
                    foreach (var elementsByRow in sortedElementsByRows)
                    {
                        foreach (var uniqueId in elementsByRow.Items)
                        {
                            // Each UniqueId came from a marker written for an element of this
                            // list, so the lookup maps it back. Unlike the itemized branch,
                            // several elements can share one row number here.
                            var element = elements.First(e => e.UniqueId == uniqueId);
                            yield return new FillElement(element.UniqueId, viewSchedule, elementsByRow.RowNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the schedulable instance field whose parameter id equals the signal parameter's
        /// built-in id. It reuses and unhides an existing field for it, or adds a new one, and
        /// returns that field's id; if no instance field matches, the result is null. Regeneration
        /// afterwards lets the table text reflect the change.
        /// </summary>
        private static ScheduleFieldId AddFieldToSchedule(ViewSchedule viewSchedule, SignalParameter signalParameter)
        {
            var schedulableFields = viewSchedule.Definition.GetSchedulableFields();
            var isFounded = false;
            ScheduleFieldId? fieldId = null;
            var parameterIdValue = signalParameter.GetParameterId();
            foreach (var schedulableField in schedulableFields)
            {
                if (schedulableField.FieldType != ScheduleFieldType.Instance)
                    continue;

                // Built-in parameter ids carry the enum value, which is what GetParameterId
                // returns, so a plain value comparison identifies the field.
                if (schedulableField.ParameterId.Value != parameterIdValue)
                    continue;

                var scheduleFieldIds = viewSchedule.Definition.GetFieldOrder();
                foreach (var scheduleFieldId in scheduleFieldIds)
                {
                    try
                    {
                        var field = viewSchedule.Definition.GetField(scheduleFieldId);
                        if (field.GetSchedulableField() == schedulableField)
                        {
                            isFounded = true;
                            field.IsHidden = false;
                            fieldId = field.FieldId;
                            break;
                        }
                    }
                    catch
                    {
                        // для параметра тип маркированного трубопровода может выкидывать ошибку
                    }
                }

                // A new field is added only when no existing field shows the parameter, so a field
                // that is already present, even a hidden one, is not duplicated.
                if (!isFounded)
                {
                    fieldId = viewSchedule.Definition.AddField(schedulableField).FieldId;
                }
            }

            viewSchedule.Document.Regenerate();
            return fieldId;
        }

        /// <summary>
        /// Reads an itemized schedule cell by cell, rows top to bottom and columns left to right,
        /// and returns the tagged elements in the order their markers first appear.
        /// </summary>
        private List<BaseElementWrapper> GetSortedElementsFromItemizedSchedule(
            ViewSchedule viewSchedule,
            List<BaseElementWrapper> elements)
        {
            var result = new List<BaseElementWrapper>();

            var signalParameter = new SignalParameter(elements, viewSchedule.Definition);
            var fieldId = AddFieldToSchedule(viewSchedule, signalParameter);

            // Once the marker is appended, an Equal filter on the signal field would no longer
            // match, so it is turned into a prefix filter and the schedule is regenerated before
            // the text is read.
            if (FixFilterField(viewSchedule.Definition, fieldId))
                viewSchedule.Document.Regenerate();

            // The lazy group captures the UniqueId between the two markers, e.g. a cell reading
            // "A1" + "MODPLUS_SEPARATOR_START" + id + "MODPLUS_SEPARATOR_END" yields the id in
            // group 1.
            var regex = new Regex(signalParameter.Pattern);
            var addedValues = new HashSet<string>();

            TableSectionData bodySection = viewSchedule.GetTableData().GetSectionData(SectionType.Body);
            for (int rowNumber = bodySection.FirstRowNumber; rowNumber <= bodySection.LastRowNumber; rowNumber++)
            {
                for (int columnNumber = bodySection.FirstColumnNumber; columnNumber <= bodySection.LastColumnNumber; columnNumber++)
                {
                    string cellValue = viewSchedule.GetCellText(SectionType.Body, rowNumber, columnNumber);
                    var match = regex.Match(cellValue);
                    if (match.Success)
                    {
                        // in itemized schedule there may be only one signal parameter
                        string idStr = match.Groups[1].Value;
                        // The set keeps an element listed once even if its marker shows in more
                        // than one cell.
                        if (addedValues.Add(idStr))
                        {
                            var foundedElement = elements.First(e => e.UniqueId == idStr);
                            result.Add(foundedElement);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Возвращает строки спецификации с идентификаторами элементов, сгруппированными по значениям столбцов группировки
        /// </summary>
        /// <param name="viewSchedule">Спецификация (таблица на листе)</param>
        /// <param name="elements">Элементы спецификации</param>
        private IEnumerable<RowData> GetSortedElementsFromNotItemizedSchedule(ViewSchedule viewSchedule, List<BaseElementWrapper> elements)
        {
            var result = new List<RowData>();
            var definition = viewSchedule.Definition;

            var signalParameter = new SignalParameter(elements, viewSchedule.Definition);

            // Itemizing gives every element its own row so that each marker can be read. Headers
            // are shown so the grouping columns can be recognised by their heading text below. All
            // of this is undone by the caller's rollback.
            definition.IsItemized = true;
            definition.ShowHeaders = true;

            // Hidden fields are made visible so their values, including those of grouping fields,
            // reach the cell text used to rebuild rows.
            for (int i = 0; i < definition.GetFieldCount(); i++)
            {
                definition.GetField(i).IsHidden = false;
            }

            var fieldId = AddFieldToSchedule(viewSchedule, signalParameter);
            if (FixFilterField(definition, fieldId))
                viewSchedule.Document.Regenerate();

            var regex = new Regex(signalParameter.Pattern);
            var addedValues = new HashSet<string>();

            #region Переименование столбцов-разделителей
            var headings = new List<HeadingAndName>();
            foreach (var sortGroupField in definition.GetSortGroupFields())
            {
                var field = definition.GetField(sortGroupField.FieldId);

                // Each sort/group field gets a unique GUID heading so that a cell holding exactly
                // that text can be told apart from data. The field name is kept as a second way to
                // recognise the same header.
                field.ColumnHeading = System.Guid.NewGuid().ToString();
                headings.Add(new HeadingAndName(field.ColumnHeading, field.GetName()));
            }
            #endregion

            TableSectionData bodySection = viewSchedule.GetTableData().GetSectionData(SectionType.Body);
            // Holds the columns recognised as sort/group columns; their values are concatenated
            // into the row key. The list grows as rows are read, so a header cell must be met
            // before the data rows it describes.
            var columnToSkip = new List<int>();
            for (int rowNumber = bodySection.FirstRowNumber; rowNumber <= bodySection.LastRowNumber; rowNumber++)
            {
                // Key of the original, non-itemized row: the concatenated grouping-column text of
                // this itemized row with the marker removed.
                var rowMatchValue = string.Empty;
                string elementUniqueId = null;
                for (int columnNumber = bodySection.FirstColumnNumber; columnNumber <= bodySection.LastColumnNumber; columnNumber++)
                {
                    string cellValue = viewSchedule.GetCellText(SectionType.Body, rowNumber, columnNumber);
                    if (headings.Any(s => s.IsMatch(cellValue)))
                    {
                        columnToSkip.Add(columnNumber);
                    }
                    else
                    {
                        var originalCellValue = cellValue;
                        var match = regex.Match(cellValue);
                        if (match.Success)
                        {
                            // The only signal parameter must be in cell value.
                            originalCellValue = cellValue.Replace(match.Value, string.Empty);
                            // A UniqueId already seen in an earlier row leaves elementUniqueId
                            // unset here, so each element is assigned to one row only.
                            if (addedValues.Add(match.Groups[1].Value))
                                elementUniqueId = match.Groups[1].Value;
                        }

                        if (columnToSkip.Contains(columnNumber))
                        {
                            // The stripped value is used so that the per-element marker does not
                            // make otherwise equal rows differ.
                            rowMatchValue += originalCellValue;
                        }
                    }
                }

                // Rows without a new marker add nothing to the result.
                if (!string.IsNullOrEmpty(elementUniqueId))
                {
                    // в строке должен быть только 1 сигнальный параметр
                    var rowData = result.FirstOrDefault(rd => rd.RowMatchValue == rowMatchValue);
                    // Itemized rows with the same key belong to one original row, and a new key
                    // gets the next number. E.g. keys "A1", "A1", "B2" give rows 1, 1, 2, with two
                    // ids in row 1.
                    if (rowData == null)
                    {
                        rowData = new RowData(result.Count + 1, rowMatchValue);
                        rowData.Items.Add(elementUniqueId);
                        result.Add(rowData);
                    }
                    else
                    {
                        rowData.Items.Add(elementUniqueId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rewrites string filters on the signal field so they still match after the marker is
        /// appended: Equal becomes BeginsWith and NotEqual becomes NotBeginsWith. E.g. Equal "A1"
        /// would reject "A1" + marker, but BeginsWith "A1" keeps it. Returns whether any filter
        /// changed, so the caller regenerates only then.
        /// </summary>
        private bool FixFilterField(ScheduleDefinition definition, ScheduleFieldId signalFieldId)
        {
            var isChanged = false;
            var filters = definition.GetFilters();
            for (int i = 0; i < filters.Count; i++)
            {
                var filter = filters[i];
                if (filter.FieldId == signalFieldId && filter.IsStringValue)
                {
                    if (filter.FilterType == ScheduleFilterType.Equal)
                    {
                        filter.FilterType = ScheduleFilterType.BeginsWith;
                        definition.SetFilter(i, filter);
                        isChanged = true;
                    }
                    else if (filter.FilterType == ScheduleFilterType.NotEqual)
                    {
                        filter.FilterType = ScheduleFilterType.NotBeginsWith;
                        definition.SetFilter(i, filter);
                        isChanged = true;
                    }
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Сигнальный параметр (патамерт с уникальным ключом-идентификатором)
        /// </summary>
        private class SignalParameter
        {
            /// <summary>
            /// Встроенный параметр, используемый в качестве сигнального
            /// </summary>
            private readonly BuiltInParameter _builtInParameter;

            /// <summary>
            /// Candidate parameters in order of preference; the first one usable by every element
            /// is chosen.
            /// </summary>
            private readonly List<BuiltInParameter> _allowableBuiltInParameter;

            /// <summary>
            /// Regex for the marker that Set writes around each UniqueId, with the id captured in
            /// group 1.
            /// </summary>
            public readonly string Pattern;

            public SignalParameter(List<BaseElementWrapper> elements, ScheduleDefinition definition)
            {
                Pattern = "MODPLUS_SEPARATOR_START(.*?)MODPLUS_SEPARATOR_END";
                
                _allowableBuiltInParameter = new List<BuiltInParameter>
                {
                    BuiltInParameter.ALL_MODEL_MARK,
                    BuiltInParameter.ID_PARAM,
                    BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS,
                    BuiltInParameter.ALL_MODEL_COST,
                    BuiltInParameter.ALL_MODEL_TYPE_COMMENTS
                };

                // Candidates that clash with the schedule's sorting/grouping or filters are
                // avoided first; only when none is free does the second call pick one while
                // ignoring the schedule. With no elements, both calls return null and the
                // constructor throws.
                var builtInParameter = GetBuiltInParameterForElements(elements, definition) ??
                                       GetBuiltInParameterForElements(elements);
                if (builtInParameter is { } parameter)
                    _builtInParameter = parameter;
                else
                    throw new Exception("Failed to retrieve signal parameter");

                // Writing happens in the constructor, so creating a SignalParameter modifies the
                // model and needs the caller's open transaction.
                Set(elements);
            }

            public long GetParameterId()
            {
                return (long)_builtInParameter;
            }

            private void Set(List<BaseElementWrapper> elements)
            {
                foreach (var element in elements)
                {
                    switch (element)
                    {
                        case ElementWrapper elementWrapper:
                            {
                                // An element inside a group has its whole group ungrouped before
                                // its parameter is written; the caller's rollback restores the
                                // group.
                                if (elementWrapper.GroupId != ElementId.InvalidElementId)
                                {
                                    if (elementWrapper.Document.GetElement(elementWrapper.GroupId) is Autodesk.Revit.DB.Group rGroup)
                                        rGroup.UngroupMembers();
                                }

                                var parameter = elementWrapper.Element.get_Parameter(_builtInParameter);
                                try
                                {
                                    // The marker is appended to the current text, so the visible
                                    // value stays as a prefix; the BeginsWith filter rewrite
                                    // relies on this.
                                    parameter.Set(parameter.AsString() + "MODPLUS_SEPARATOR_START" +
                                                  elementWrapper.UniqueId + "MODPLUS_SEPARATOR_END");
                                }
                                catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                                {
                                    // When Revit refuses to set the value, the refusal becomes a
                                    // user-facing error naming the parameter and the element id,
                                    // and the whole search ends.
                                    throw new ModPlusAPI.Exceptions.UserException(
                                        $"{string.Format(ModPlusAPI.Language.GetItem("mmOrderMarking", "h28"), parameter.Definition.Name)}{Environment.NewLine}" +
                                        $"Id:{element.Id}", true, false);
                                }

                                break;
                            }
                        case StructuralConnectionSubElementWrapper s:
                            // Sub-elements are accepted when the parameter is chosen but cannot be
                            // tagged, so any schedule containing a structural connection handler
                            // stops here.
                            throw new ModPlusAPI.Exceptions.UserException("StructuralConnection Sub Element not supported", true, false);
                    }
                }
            }

            /// <summary>
            /// Метод возвращает первый подходящий для всех элементов параметр из списка допустимых
            /// </summary>
            /// <param name="elements">Элементы для заполнениия</param>
            /// <param name="definition">Текущее определение таблицы</param>
            private BuiltInParameter? GetBuiltInParameterForElements(
                IReadOnlyCollection<BaseElementWrapper> elements,
                ScheduleDefinition? definition = null)
            {
                BuiltInParameter? result = null;

                // For each candidate, the element loop sets result after every element that passes
                // and resets it to null at the first element that fails. So result is non-null
                // only if all elements passed, e.g. if Mark is read-only on one element, Id is
                // tried next.
                foreach (var parameterItem in _allowableBuiltInParameter)
                {
                    foreach (var element in elements)
                    {
                        ElementId? paramId = null;
                        if (element is ElementWrapper elementWrapper)
                        {
                            var param = elementWrapper.Element.get_Parameter(parameterItem);

                            // параметр не должен быть ему доступен в режиме "только чтение"
                            if (param is { IsReadOnly: true })
                            {
                                // A read-only parameter on any element rules out this candidate
                                // for all elements.
                                result = null;
                                break;
                            }

                            // A null id means the element lacks the parameter, and the check below
                            // then rejects the candidate.
                            paramId = param?.Id;
                        }
                        else if (element is StructuralConnectionSubElementWrapper structuralConnectionSubElementWrapper)
                        {
                            // For a sub-element, the candidate counts as present when one of its
                            // parameter elements is defined by that built-in parameter.
                            foreach (var parameterElement in structuralConnectionSubElementWrapper.ParameterElements)
                            {
                                var definitionValue = parameterElement.GetDefinition();
                                if (definitionValue is { BuiltInParameter: var builtInParameter } &&
                                    builtInParameter == parameterItem)
                                {
                                    paramId = parameterElement.Id;
                                }
                            }
                        }

                        if (paramId == null || paramId == ElementId.InvalidElementId)
                        {
                            result = null;
                            break;
                        }

                        if (definition is not null)
                        {
                            // параметр не должен уже использоватся для группировки
                            var isUsedForSorting = IsParameterUsedForSorting(definition, paramId);
                            if (isUsedForSorting)
                            {
                                result = null;
                                break;
                            }
                            
                            // параметр не должен уже использоватся в фильтрах
                            var isUsedInIncorrectFilter = IsParameterUsedAsInvalidFilter(definition, paramId);
                            if (isUsedInIncorrectFilter)
                            {
                                result = null;
                                break;
                            }
                        }

                        result = parameterItem;
                    }

                    if (result != null)
                        break;
                }
                
                return result;
            }

            /// <summary>
            /// True when any sort/group field of the schedule shows the given parameter.
            /// </summary>
            private bool IsParameterUsedForSorting(ScheduleDefinition definition, ElementId parameterId)
            {
                var sortingGroupHeaderFields = definition.GetSortGroupFields();
                foreach (var sortGroupField in sortingGroupHeaderFields)
                {
                    if (definition.GetField(sortGroupField.FieldId).ParameterId == parameterId)
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Reports a filter on the given parameter as conflicting when it is string-valued and
            /// also either integer-valued with an ordering comparison, or a Contains/NotContains
            /// filter.
            /// </summary>
            private bool IsParameterUsedAsInvalidFilter(ScheduleDefinition definition, ElementId parameterId)
            {
                var filters = definition.GetFilters();

                foreach (var filter in filters)
                {
                    if (definition.GetField(filter.FieldId).ParameterId == parameterId && filter.IsStringValue)
                    {
                        if (filter.IsIntegerValue)
                        {
                            if (filter.FilterType is ScheduleFilterType.GreaterThan
                                or ScheduleFilterType.GreaterThanOrEqual
                                or ScheduleFilterType.LessThan
                                or ScheduleFilterType.LessThanOrEqual)
                            {
                                return true;
                            }
                        }
                        else if (filter.IsStringValue
                            && filter.FilterType is ScheduleFilterType.Contains
                                or ScheduleFilterType.NotContains)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Pairs a renamed column heading with its field name; IsMatch is true when a value exactly
        /// equals either one, as long as that one is non-empty.
        /// </summary>
        private class HeadingAndName
        {
            private readonly string _Heading;
            private readonly string _Name;

            public HeadingAndName(string heading, string name)
            {
                _Heading = heading;
                _Name = name;
            }

            public bool IsMatch(string value)
            {
                return !string.IsNullOrEmpty(_Heading) && _Heading == value ||
                    !string.IsNullOrEmpty(_Name) && _Name == value;
            }
        }
    }
}
