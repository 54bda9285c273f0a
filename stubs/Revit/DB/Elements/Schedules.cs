// Stand-in of the Revit API for running the add-ins here: schedules, their definitions, fields and filters, and
// their tables. The body of a schedule lists the elements of its category that pass its filters, one row each,
// under a row of column headings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ViewSchedule : View
    {
        public ViewSchedule() : base(ViewType.Schedule)
        {
            Definition = new ScheduleDefinition(this);
        }

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Schedules;

        public ScheduleDefinition Definition { get; private set; }

        internal TableData Table;

        public ElementId TitleTextTypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId HeaderTextTypeId { get; set; } = ElementId.InvalidElementId;

        public ElementId BodyTextTypeId { get; set; } = ElementId.InvalidElementId;

        public bool HasStripedRows { get; set; }

        public bool UseStripedRowsOnSheets { get; set; }

        internal Dictionary<StripedRowPattern, Color> StripedColors = new Dictionary<StripedRowPattern, Color>();

        public Color GetStripedRowsColor(StripedRowPattern pattern) =>
            StripedColors.TryGetValue(pattern, out var c) ? c : new Color(255, 255, 255);

        public bool IsInternalKeynoteSchedule { get; set; }

        public bool IsTitleblockRevisionSchedule { get; set; }

        public string KeyScheduleParameterName { get; set; } = string.Empty;

        public bool IsValidSectionType(SectionType sectionType) => sectionType == SectionType.Header || sectionType == SectionType.Body;

        public TableData GetTableData() => Table ??= new TableData(this);

        /// <summary>The elements the schedule lists: of its category, not types, passing its filters, in the order of
        /// its sorting fields (by the text of their values).</summary>
        internal List<Element> Rows()
        {
            var category = Definition.CategoryId;
            IEnumerable<Element> rows = Document.AllElements()
                .Where(e => !(e is ElementType) && (category == ElementId.InvalidElementId || e.Category?.Id == category))
                .Where(e => Definition.Filters.All(f => f.Passes(e)))
                .ToList();
            // Rows are sorted by the text shown in the current culture, so numbers order as text
            // ("10" before "9"); Revit sorts numeric fields by value.
            foreach (var sortField in Enumerable.Reverse(Definition.SortGroupFields))
            {
                var field = Definition.GetField(sortField.FieldId);
                if (field == null)
                    continue;
                string Text(Element e)
                {
                    var p = field.ParameterOf(e);
                    return p == null ? string.Empty : p.StorageType == StorageType.String ? p.AsString() ?? string.Empty : p.AsValueString() ?? string.Empty;
                }

                rows = sortField.SortOrder == ScheduleSortOrder.Descending
                    ? rows.OrderByDescending(Text, StringComparer.CurrentCulture).ToList()
                    : rows.OrderBy(Text, StringComparer.CurrentCulture).ToList();
            }

            return rows.ToList();
        }

        internal override bool Shows(Element e) =>
            !(e is ElementType) && (Definition.CategoryId == ElementId.InvalidElementId || e.Category?.Id == Definition.CategoryId) &&
            Definition.Filters.All(f => f.Passes(e));

        public string GetCellText(SectionType sectionType, int row, int column) =>
            GetTableData().GetSectionData(sectionType).GetCellText(row, column);

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) =>
            CreateSchedule(document, categoryId, ElementId.InvalidElementId);

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId, ElementId areaSchemeId)
        {
            var name = (Category.GetCategory(document, categoryId)?.Name ?? "Multi-Category") + " Schedule";
            var n = 1;
            var unique = name;
            while (document.AllElements().OfType<ViewSchedule>().Any(v => v.Name == unique))
                unique = $"{name} {n++}";
            var schedule = new ViewSchedule { Name = unique };
            schedule.Definition.CategoryId = categoryId;
            return document.AddElement(schedule);
        }

        internal override void OnAdded()
        {
            Definition = Definition.Rebind(this);
            Table = null;
        }
    }

    public class ScheduleDefinition : IOwnedState
    {
        internal List<ScheduleField> Fields = new List<ScheduleField>();
        internal List<ScheduleFilter> Filters = new List<ScheduleFilter>();
        internal List<ScheduleSortGroupField> SortGroupFields = new List<ScheduleSortGroupField>();
        private int _nextFieldId;

        internal ScheduleDefinition(ViewSchedule schedule) => Schedule = schedule;

        internal ViewSchedule Schedule { get; private set; }

        /// <summary>The same definition for a copy of the schedule (its fields and filters copied).</summary>
        internal ScheduleDefinition Rebind(ViewSchedule schedule)
        {
            if (ReferenceEquals(Schedule, schedule))
                return this;
            var copy = new ScheduleDefinition(schedule)
            {
                CategoryId = CategoryId,
                IsKeySchedule = IsKeySchedule,
                ShowHeaders = ShowHeaders,
                ShowTitle = ShowTitle,
                ShowGridLines = ShowGridLines,
                GrandTotalTitle = GrandTotalTitle,
                _nextFieldId = _nextFieldId,
            };
            copy.Fields = Fields.Select(f => f.CopyFor(copy)).ToList();
            copy.Filters = Filters.Select(f => new ScheduleFilter(f)).ToList();
            copy.SortGroupFields = SortGroupFields.ToList();
            return copy;
        }

        public ElementId CategoryId { get; set; } = ElementId.InvalidElementId;

        public bool IsKeySchedule { get; set; }

        public bool ShowHeaders { get; set; } = true;

        public bool ShowTitle { get; set; } = true;

        public bool ShowGridLines { get; set; } = true;

        /// <summary>
        /// Only stored here: the stub's table adds no grand total row, whereas Revit shows one when
        /// this is set.
        /// </summary>
        public bool ShowGrandTotal { get; set; }

        public bool ShowGrandTotalTitle { get; set; } = true;

        public string GrandTotalTitle { get; set; } = "Grand total";

        /// <summary>
        /// Only stored here: rows stay one per element whatever the value, whereas Revit merges
        /// rows whose sorting fields match when a schedule is not itemized.
        /// </summary>
        public bool IsItemized { get; set; } = true;

        public int GetFieldCount() => Fields.Count;

        public IList<ScheduleFieldId> GetFieldOrder() => Fields.Select(f => f.FieldId).ToList();

        public ScheduleField GetField(int index) => Fields[index];

        public ScheduleField GetField(ScheduleFieldId fieldId) => Fields.FirstOrDefault(f => f.FieldId == fieldId);

        /// <summary>
        /// Only instance fields come back, built from the parameters of elements the schedule
        /// already lists, so an empty schedule offers none. Revit offers the category's schedulable
        /// fields, type parameters among them, whether or not any element exists.
        /// </summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            var result = new List<SchedulableField>();
            var doc = Schedule.Document;
            if (doc == null)
                return result;
            foreach (var p in Schedule.Rows().SelectMany(e => e.AllParameters()).GroupBy(p => p.Id.Value).Select(g => g.First()))
                result.Add(new SchedulableField(ScheduleFieldType.Instance, p.Id) { Name = p.Definition.Name });
            return result;
        }

        public ScheduleField AddField(SchedulableField schedulableField) =>
            AddField(schedulableField.FieldType, schedulableField.ParameterId);

        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            var doc = Schedule.Document;
            var name = parameterId.Value < 0
                ? LabelUtils.GetLabelFor((BuiltInParameter)(int)parameterId.Value)
                : doc?.GetElement(parameterId)?.Name ?? parameterId.ToString();
            var field = new ScheduleField(this, new ScheduleFieldId(_nextFieldId++), fieldType, parameterId) { ColumnHeading = name };
            Fields.Add(field);
            return field;
        }

        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId, int index)
        {
            var field = AddField(fieldType, parameterId);
            Fields.Remove(field);
            Fields.Insert(index, field);
            return field;
        }

        public void RemoveField(ScheduleFieldId fieldId)
        {
            Fields.RemoveAll(f => f.FieldId == fieldId);
            Filters.RemoveAll(f => f.FieldId == fieldId);
        }

        public IList<ScheduleFilter> GetFilters() => Filters.Select(f => new ScheduleFilter(f)).ToList();

        public ScheduleFilter GetFilter(int index) => new ScheduleFilter(Filters[index]);

        public void SetFilter(int index, ScheduleFilter filter) => Filters[index] = Bound(new ScheduleFilter(filter));

        public void AddFilter(ScheduleFilter filter) => Filters.Add(Bound(new ScheduleFilter(filter)));

        public void RemoveFilter(int index) => Filters.RemoveAt(index);

        public void ClearFilters() => Filters.Clear();

        private ScheduleFilter Bound(ScheduleFilter filter)
        {
            filter.Definition = this;
            return filter;
        }

        public IList<ScheduleSortGroupField> GetSortGroupFields() => SortGroupFields.ToList();

        public int GetSortGroupFieldCount() => SortGroupFields.Count;

        public void AddSortGroupField(ScheduleSortGroupField sortGroupField) => SortGroupFields.Add(sortGroupField);

        public void ClearSortGroupFields() => SortGroupFields.Clear();
    }

    public class SchedulableField
    {
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            FieldType = fieldType;
            ParameterId = parameterId;
        }

        public ScheduleFieldType FieldType { get; }

        public ElementId ParameterId { get; }

        internal string Name { get; set; }

        public string GetName(Document document) => Name;

        public override bool Equals(object obj) => obj is SchedulableField f && f.FieldType == FieldType && f.ParameterId == ParameterId;

        public override int GetHashCode() => HashCode.Combine(FieldType, ParameterId.Value);

        public static bool operator ==(SchedulableField a, SchedulableField b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(SchedulableField a, SchedulableField b) => !(a == b);
    }

    public class ScheduleFieldId : IEquatable<ScheduleFieldId>
    {
        public ScheduleFieldId(int id) => IntegerValue = id;

        public int IntegerValue { get; }

        public bool Equals(ScheduleFieldId other) => other is not null && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ScheduleFieldId);

        public override int GetHashCode() => IntegerValue;

        public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
    }

    public class ScheduleField : IOwnedState
    {
        internal ScheduleField(ScheduleDefinition definition, ScheduleFieldId fieldId, ScheduleFieldType fieldType, ElementId parameterId)
        {
            Definition = definition;
            FieldId = fieldId;
            FieldType = fieldType;
            ParameterId = parameterId;
        }

        internal ScheduleDefinition Definition { get; }

        internal ScheduleField CopyFor(ScheduleDefinition definition) =>
            new ScheduleField(definition, FieldId, FieldType, ParameterId)
            {
                ColumnHeading = ColumnHeading,
                GridColumnWidth = GridColumnWidth,
                IsHidden = IsHidden,
            };

        public ScheduleFieldId FieldId { get; }

        public ScheduleFieldType FieldType { get; }

public ElementId ParameterId { get; }

        public ViewSchedule Schedule => Definition.Schedule;

        public string ColumnHeading { get; set; } = string.Empty;

        public double GridColumnWidth { get; set; } = 1.0 / 12;

        public bool IsHidden { get; set; }

        public string GetName() => ColumnHeading;

        public SchedulableField GetSchedulableField() => new SchedulableField(FieldType, ParameterId) { Name = ColumnHeading };

        /// <summary>The value of the field for an element: its (or its type's) parameter as displayed.</summary>
        internal Parameter ParameterOf(Element element)
        {
            var p = element.ParameterById(ParameterId);
            if (p == null || FieldType == ScheduleFieldType.ElementType)
                p = element.Document?.GetElement(element.GetTypeId())?.ParameterById(ParameterId) ?? p;
            return p;
        }
    }

    /// <summary>
    /// The stub's table draws no group header, footer or blank rows for the flags below; only the
    /// field and the order steer sorting. Revit draws these rows.
    /// </summary>
    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField()
        {
        }

        public ScheduleSortGroupField(ScheduleFieldId fieldId) => FieldId = fieldId;

        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder)
            : this(fieldId) => SortOrder = sortOrder;

        public ScheduleFieldId FieldId { get; set; }

        public ScheduleSortOrder SortOrder { get; set; }

        /// <summary>The schedule shows a header row above each group of the field's values.</summary>
        public bool ShowHeader { get; set; }

        /// <summary>The schedule shows a footer row below each group.</summary>
        public bool ShowFooter { get; set; }

        /// <summary>The schedule shows a blank line after each group.</summary>
        public bool ShowBlankLine { get; set; }
    }

    public enum ScheduleSortOrder
    {
        Ascending,
        Descending,
    }

    public class ScheduleFilter
    {
        private object _value;

        public ScheduleFilter()
        {
        }

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType)
        {
            FieldId = fieldId;
            FilterType = filterType;
        }

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) => _value = value;

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) => _value = value;

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType) => _value = value;

        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType) => _value = value;

        internal ScheduleFilter(ScheduleFilter source)
        {
            FieldId = source.FieldId;
            FilterType = source.FilterType;
            _value = source._value;
            Definition = source.Definition;
        }

        internal ScheduleDefinition Definition { get; set; }

        public ScheduleFieldId FieldId { get; set; }

        public ScheduleFilterType FilterType { get; set; }

        public bool IsStringValue => _value is string;

        public bool IsDoubleValue => _value is double;

        public bool IsIntegerValue => _value is int;

        public bool IsElementIdValue => _value is ElementId;

        public string GetStringValue() => _value as string;

        public double GetDoubleValue() => _value is double d ? d : 0;

        public int GetIntegerValue() => _value is int i ? i : 0;

        public ElementId GetElementIdValue() => _value as ElementId ?? ElementId.InvalidElementId;

        public void SetValue(string value) => _value = value;

        public void SetValue(double value) => _value = value;

        public void SetValue(int value) => _value = value;

        public void SetValue(ElementId value) => _value = value;

        /// <summary>Whether the element's value of the field meets the filter.</summary>
        internal bool Passes(Element element)
        {
            var field = Definition?.GetField(FieldId);
            if (field == null)
                return true;
            var p = field.ParameterOf(element);
            int comparison;
            string text;
            switch (_value)
            {
                case string s:
                    text = p == null ? string.Empty : p.StorageType == StorageType.String ? p.AsString() ?? string.Empty : p.AsValueString() ?? string.Empty;
                    comparison = string.Compare(text, s, StringComparison.CurrentCultureIgnoreCase);
                    return StringTest(text, s, comparison);
                case double d:
                    if (p == null)
                        return FilterType == ScheduleFilterType.NotEqual;
                    comparison = Math.Abs(p.AsDouble() - d) < 1e-9 ? 0 : p.AsDouble().CompareTo(d);
                    return NumberTest(comparison);
                case int i:
                    if (p == null)
                        return FilterType == ScheduleFilterType.NotEqual;
                    return NumberTest(p.AsInteger().CompareTo(i));
                case ElementId id:
                    if (p == null)
                        return FilterType == ScheduleFilterType.NotEqual;
                    return NumberTest(p.AsElementId().CompareTo(id));
                // A filter without a value passes every element here, and NumberTest passes any
                // filter type it does not list. Revit's value-less types, such as HasValue and
                // HasNoValue, test whether the parameter has a value.
                default:
                    return true;
            }
        }

        private bool StringTest(string text, string value, int comparison) => FilterType switch
        {
            ScheduleFilterType.Contains => text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) >= 0,
            ScheduleFilterType.NotContains => text.IndexOf(value, StringComparison.CurrentCultureIgnoreCase) < 0,
            ScheduleFilterType.BeginsWith => text.StartsWith(value, StringComparison.CurrentCultureIgnoreCase),
            ScheduleFilterType.NotBeginsWith => !text.StartsWith(value, StringComparison.CurrentCultureIgnoreCase),
            _ => NumberTest(comparison),
        };

        private bool NumberTest(int comparison) => FilterType switch
        {
            ScheduleFilterType.Equal => comparison == 0,
            ScheduleFilterType.NotEqual => comparison != 0,
            ScheduleFilterType.GreaterThan => comparison > 0,
            ScheduleFilterType.GreaterThanOrEqual => comparison >= 0,
            ScheduleFilterType.LessThan => comparison < 0,
            ScheduleFilterType.LessThanOrEqual => comparison <= 0,
            _ => true,
        };
    }

    public class TableData
    {
        private readonly TableSectionData _header;
        private readonly TableSectionData _body;

        internal TableData(ViewSchedule schedule)
        {
            _header = new TableSectionData(schedule, SectionType.Header);
            _body = new TableSectionData(schedule, SectionType.Body);
        }

        public TableSectionData GetSectionData(SectionType sectionType) => sectionType == SectionType.Header ? _header : _body;

        public TableSectionData GetSectionData(int section) => section == 0 ? _header : _body;
    }

    /// <summary>A section of a schedule's table: the header holds the title; the body the headings and the rows.
    /// Cells can be written over and styled.</summary>
    public class TableSectionData
    {
        private readonly ViewSchedule _schedule;
        private readonly SectionType _type;
        private readonly Dictionary<(int, int), string> _texts = new Dictionary<(int, int), string>();
        private readonly Dictionary<(int, int), TableCellStyle> _styles = new Dictionary<(int, int), TableCellStyle>();
        private readonly Dictionary<int, double> _columnWidths = new Dictionary<int, double>();
        private readonly Dictionary<int, double> _rowHeights = new Dictionary<int, double>();
        private readonly List<TableMergedCell> _merged = new List<TableMergedCell>();
        private int _extraRows;
        private int _extraColumns;

        internal TableSectionData(ViewSchedule schedule, SectionType type)
        {
            _schedule = schedule;
            _type = type;
        }

        private int HeadingRows => _type == SectionType.Body && _schedule.Definition.ShowHeaders ? 1 : 0;

        public int NumberOfRows =>
            (_type == SectionType.Header ? (_schedule.Definition.ShowTitle ? 1 : 0) : HeadingRows + _schedule.Rows().Count) + _extraRows;

        public int NumberOfColumns => Math.Max(1, _schedule.Definition.Fields.Count(f => !f.IsHidden)) + _extraColumns;

        public int FirstRowNumber => 0;

        public int LastRowNumber => NumberOfRows - 1;

        public int FirstColumnNumber => 0;

        public int LastColumnNumber => NumberOfColumns - 1;

        public string GetCellText(int row, int column)
        {
            if (_texts.TryGetValue((row, column), out var text))
                return text;
            if (_type == SectionType.Header)
                return row == 0 && column == 0 ? _schedule.Name : string.Empty;
            var fields = _schedule.Definition.Fields.Where(f => !f.IsHidden).ToList();
            if (column >= fields.Count)
                return string.Empty;
            if (row < HeadingRows)
                return fields[column].ColumnHeading;
            var rows = _schedule.Rows();
            var index = row - HeadingRows;
            if (index < 0 || index >= rows.Count)
                return string.Empty;
            var p = fields[column].ParameterOf(rows[index]);
            return p == null ? string.Empty : p.StorageType == StorageType.String ? p.AsString() ?? string.Empty : p.AsValueString() ?? string.Empty;
        }

        public void SetCellText(int row, int column, string text) => _texts[(row, column)] = text ?? string.Empty;

        public void ClearCell(int row, int column) => _texts[(row, column)] = string.Empty;

        public CellType GetCellType(int row, int column) => row < HeadingRows ? CellType.ParameterText : CellType.Parameter;

        /// <summary>
        /// The index is ignored: the count of rows grows by one at the end and no cells move. Revit
        /// inserts the row at the index and shifts the rows below it.
        /// </summary>
        public void InsertRow(int index) => _extraRows++;

        public void InsertColumn(int index) => _extraColumns++;

        public bool CanRemoveRow(int index) => _extraRows > 0 && index >= NumberOfRows - _extraRows;

        public bool CanRemoveColumn(int index) => _extraColumns > 0 && index >= NumberOfColumns - _extraColumns;

        /// <summary>
        /// The index is ignored here: one added row is dropped from the end, and the count never
        /// goes below zero.
        /// </summary>
        public void RemoveRow(int index) => _extraRows = Math.Max(0, _extraRows - 1);

        public void RemoveColumn(int index) => _extraColumns = Math.Max(0, _extraColumns - 1);

        /// <summary>
        /// Widths set here are kept apart from the fields' GridColumnWidth, so setting one leaves
        /// the other unchanged; in Revit the body's column width and its field's width are the same
        /// value.
        /// </summary>
        public void SetColumnWidth(int column, double width) => _columnWidths[column] = width;

        /// <summary>The width set for the column, else an inch of paper.</summary>
        public double GetColumnWidth(int column) => _columnWidths.TryGetValue(column, out var width) ? width : 1.0 / 12;

        public void SetRowHeight(int row, double height) => _rowHeights[row] = height;

        public void MergeCells(TableMergedCell mergedCell) => _merged.Add(mergedCell);

        public TableMergedCell GetMergedCell(int row, int column) =>
            _merged.FirstOrDefault(m => row >= m.Top && row <= m.Bottom && column >= m.Left && column <= m.Right) ??
            new TableMergedCell(row, column, row, column);

        public bool AllowOverrideCellStyle(int row, int column) => true;

        public TableCellStyle GetTableCellStyle(int row, int column) =>
            _styles.TryGetValue((row, column), out var s) ? new TableCellStyle(s) : new TableCellStyle();

        public void SetCellStyle(int row, int column, TableCellStyle style) => _styles[(row, column)] = new TableCellStyle(style);

        public void SetCellStyle(TableCellStyle style)
        {
            for (var r = 0; r < NumberOfRows; r++)
            for (var c = 0; c < NumberOfColumns; c++)
                SetCellStyle(r, c, style);
        }
    }

    public class TableMergedCell
    {
        public TableMergedCell()
        {
        }

        public TableMergedCell(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; set; }

        public int Left { get; set; }

        public int Bottom { get; set; }

        public int Right { get; set; }
    }

    public class TableCellStyle
    {
        private TableCellStyleOverrideOptions _overrideOptions = new TableCellStyleOverrideOptions();

        public TableCellStyle()
        {
        }

        internal TableCellStyle(TableCellStyle other)
        {
            foreach (var p in typeof(TableCellStyle).GetProperties().Where(p => p.CanWrite))
                p.SetValue(this, p.GetValue(other));
            _overrideOptions = new TableCellStyleOverrideOptions(other._overrideOptions);
        }

        public ElementId BorderLeftLineStyle { get; set; } = ElementId.InvalidElementId;

        public ElementId BorderTopLineStyle { get; set; } = ElementId.InvalidElementId;

        public ElementId BorderRightLineStyle { get; set; } = ElementId.InvalidElementId;

        public ElementId BorderBottomLineStyle { get; set; } = ElementId.InvalidElementId;

        public Color BackgroundColor { get; set; } = new Color(255, 255, 255);

        public Color TextColor { get; set; } = new Color(0, 0, 0);

        public string FontName { get; set; } = "Arial";

        public double TextSize { get; set; } = 8;

        public bool IsFontBold { get; set; }

        public bool IsFontItalic { get; set; }

        public bool IsFontUnderline { get; set; }

        public HorizontalAlignmentStyle FontHorizontalAlignment { get; set; } = HorizontalAlignmentStyle.Left;

        public VerticalAlignmentStyle FontVerticalAlignment { get; set; } = VerticalAlignmentStyle.Middle;

        public TableCellStyleOverrideOptions GetCellStyleOverrideOptions() => new TableCellStyleOverrideOptions(_overrideOptions);

        public void SetCellStyleOverrideOptions(TableCellStyleOverrideOptions options) => _overrideOptions = new TableCellStyleOverrideOptions(options);
    }

    public class TableCellStyleOverrideOptions
    {
        public TableCellStyleOverrideOptions()
        {
        }

        internal TableCellStyleOverrideOptions(TableCellStyleOverrideOptions other)
        {
            foreach (var p in typeof(TableCellStyleOverrideOptions).GetProperties().Where(p => p.CanWrite))
                p.SetValue(this, p.GetValue(other));
        }

        public bool BorderLeftLineStyle { get; set; }

        public bool BorderTopLineStyle { get; set; }

        public bool BorderRightLineStyle { get; set; }

        public bool BorderBottomLineStyle { get; set; }

        public bool BackgroundColor { get; set; }

        public bool FontColor { get; set; }

        public bool Font { get; set; }

        public bool FontSize { get; set; }

        public bool Bold { get; set; }

        public bool Italics { get; set; }

        public bool Underline { get; set; }

        public bool HorizontalAlignment { get; set; }

        public bool VerticalAlignment { get; set; }
    }
}
