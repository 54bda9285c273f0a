/*
 * Numbers Revit elements in three stages: order the elements, turn the order into number
 * positions, and write the values. In a view, the order comes from the selection or from sorting
 * on the active view's axes. In a schedule, the order comes from the row order, which is found by
 * writing temporary markers and reading the table back inside a transaction that is rolled back.
 * GetPositions applies direction, groups and extra sorting. GetValues builds one value per
 * position, and Write stores the values with prefix and suffix in a single transaction, then keeps
 * the value after the last one used in NextValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI;
using mprNumbering.Enums;
using mprNumbering.Models;

namespace mprNumbering.Services
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Нумерация элементов: порядок элементов (по положению на виде или по строкам спецификации), группы,
    /// значения номеров с префиксом и суффиксом и их запись в параметр
    /// </summary>
    public class NumerateService
    {
        /// <summary>
        /// Допуск, в котором элементы стоят в одной строке или столбце при обходе по положению (1 мм)
        /// </summary>
        private const double LineTolerance = 1 / 304.8;

        private readonly UIApplication _uiApplication;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumerateService"/> class.
        /// </summary>
        /// <param name="uiApplication">Приложение Revit</param>
        public NumerateService(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
        }

        /// <summary>
        /// Значение, следующее за последним записанным номером (для продолжения нумерации)
        /// </summary>
        public string NextValue { get; private set; }

        /// <summary>
        /// Поле сортировки спецификации образует группы (у него есть заголовок, итог или пустая строка)
        /// </summary>
        /// <param name="sortGroupField">Поле сортировки/группировки</param>
        public static bool IsScheduleGroupField(ScheduleSortGroupField sortGroupField) =>
            sortGroupField.ShowHeader || sortGroupField.ShowFooter || sortGroupField.ShowBlankLine;

        /// <summary>
        /// Нумерация элементов в виде
        /// </summary>
        /// <param name="data">Данные нумерации</param>
        /// <param name="elements">Элементы в порядке выбора</param>
        /// <param name="sortByLocation">Упорядочить элементы по положению на активном виде (иначе - порядок выбора)</param>
        public bool NumerateInView(InViewNumerateData data, IEnumerable<Element> elements, bool sortByLocation)
        {
            // Invalid or null elements are dropped before wrapping, and repeated wrappers are
            // removed, so each element is numbered once.
            var wrappers = elements.Where(e => e != null && e.IsValidObject).Select(e => new ElementWrapper(e)).Distinct().ToList();
            if (wrappers.Count == 0)
                return false;
            if (sortByLocation)
            {
                // The sort points must be set before SortByLocation reads them.
                foreach (var wrapper in wrappers)
                    wrapper.InitSortPoint();
                // Without an active graphical view, SortByLocation falls back to the model X and Y
                // axes.
                wrappers = SortByLocation(wrappers, data.LocationOrder, _uiApplication.ActiveUIDocument?.ActiveGraphicalView);
            }

            var items = wrappers.Select(w => new NumberingItem(
                    w, data.GroupByParameterValues ? w.GetParameterStringValue(data.ParameterForGrouping) : string.Empty))
                .ToList();
            // The transaction is opened on the first element's document, so all elements are
            // expected to come from that document.
            return Write(wrappers[0].Document, data, items);
        }

        /// <summary>
        /// Нумерация элементов активной спецификации в порядке ее строк
        /// </summary>
        /// <param name="data">Данные нумерации</param>
        public bool NumerateInSchedule(InScheduleNumerateData data)
        {
            var uiDocument = _uiApplication.ActiveUIDocument;
            if (!(uiDocument?.ActiveView is ViewSchedule schedule))
                return false;

            var rows = GetScheduleRows(schedule, data.Parameter);
            if (data.ProcessSelectedRows)
            {
                var selected = uiDocument.Selection.GetElementIds();
                // Filtering keeps the row order found in the schedule; only rows whose element is
                // selected remain.
                rows = rows.Where(r => selected.Contains(r.Wrapper.Id)).ToList();
            }

            var items = rows.Select(r => new NumberingItem(
                    r.Wrapper,
                    data.GroupByScheduleGroups ? r.GroupKey
                    : data.GroupByParameterValues ? r.Wrapper.GetParameterStringValue(data.ParameterForGrouping)
                    : string.Empty))
                .ToList();
            return Write(schedule.Document, data, items);
        }

        /// <summary>
        /// Очистить значения параметра у всех элементов активной спецификации
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public void ClearInSchedule(ExtParameter parameter) => Clear(parameter, false);

        /// <summary>
        /// Очистить значения параметра у выбранных элементов активной спецификации
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public void ClearSelectedInSchedule(ExtParameter parameter) => Clear(parameter, true);

        /// <summary>
        /// Номера элементов в порядке нумерации: направление, группы, дополнительная сортировка и правило нумерации
        /// внутри групп
        /// </summary>
        /// <param name="data">Данные нумерации</param>
        /// <param name="items">Элементы в исходном порядке</param>
        internal static List<(NumberingItem Item, int Position)> GetPositions(BaseNumerateData data, IReadOnlyList<NumberingItem> items)
        {
            // Items are reversed before grouping, so in descending order both the groups, which
            // GroupBy keeps in order of first appearance, and the items in each group run
            // backwards.
            var ordered = items.ToList();
            if (data.OrderDirection == OrderDirection.Descending)
                ordered.Reverse();

            var isGrouped = data.GroupByParameterValues || data.GroupByScheduleGroups;
            var groups = (isGrouped
                    ? ordered.GroupBy(i => i.GroupKey).Select(g => g.ToList())
                    : new[] { ordered })
                .Select(g => SortByParameters(g, data.SortingParameters))
                .ToList();

            var result = new List<(NumberingItem, int)>();
            if (!isGrouped)
            {
                // Without grouping there is one group, and positions are simply 0 to n-1.
                result.AddRange(groups[0].Select((item, i) => (item, i)));
                return result;
            }

            switch (data.InGroupBehaviour)
            {
                case InGroupBehaviour.Reset:
                case InGroupBehaviour.Repeat:
                    // With Reset or Repeat, positions restart in every group: groups of 3 and 2
                    // items get 0,1,2,0,1.
                    foreach (var group in groups)
                        result.AddRange(group.Select((item, i) => (item, i)));
                    break;
                case InGroupBehaviour.OneNumberPerGroup:
                    // Every item of group i gets position i: groups of 3 and 2 items get
                    // 0,0,0,1,1.
                    for (var i = 0; i < groups.Count; i++)
                        result.AddRange(groups[i].Select(item => (item, i)));
                    break;
                default:
                    if (data.InGroupBehaviour == InGroupBehaviour.ThroughWithSortingAscending)
                        groups = groups.OrderBy(g => ToSortValue(g[0].GroupKey), SortValueComparer.Instance).ToList();
                    else if (data.InGroupBehaviour == InGroupBehaviour.ThroughWithSortingDescending)
                        groups = groups.OrderByDescending(g => ToSortValue(g[0].GroupKey), SortValueComparer.Instance).ToList();
                    // Through numbering counts across all groups: groups of 3 and 2 items get 0 to
                    // 4.
                    result.AddRange(groups.SelectMany(g => g).Select((item, i) => (item, i)));
                    break;
            }

            return result;
        }

        /// <summary>
        /// Номер (без префикса и суффикса) по позиции и его числовое значение (для числовой нумерации)
        /// </summary>
        internal static List<(string Text, double Number)> GetValues(BaseNumerateData data, int count)
        {
            var values = new List<(string, double)>(count);
            if (data.IsStringSequence)
            {
                // Position i takes entry i * StringSequenceStep, so with step 2, positions 0, 1
                // and 2 take entries 0, 2 and 4; the number is NaN because these values have no
                // numeric form.
                var sequence = data.GetStringValues(count);
                for (var i = 0; i < count; i++)
                    values.Add((sequence[i * data.StringSequenceStep], double.NaN));
                return values;
            }

            for (var i = 0; i < count; i++)
            {
                // Example: start 1 and step 0.5 give 2.5 at position 3; with a one-decimal format
                // and separator ",", the text becomes "2,5".
                var number = data.StartValueDouble + (i * data.Step);
                var text = string.Format(CultureInfo.InvariantCulture, data.Format, number);
                values.Add((data.DecimalSeparator == "." ? text : text.Replace(".", data.DecimalSeparator), number));
            }

            return values;
        }

        /// <summary>
        /// Полное значение номера элемента: с префиксом и суффиксом (строкой или значениями параметров элемента) для
        /// нечислового параметра
        /// </summary>
        internal static string GetFullValue(BaseNumerateData data, Element element, string value)
        {
            // Numeric parameters get the bare value, without prefix or suffix.
            if (data.Parameter.IsNumeric)
                return value;
            if (data.PrefixSuffixSource == PrefixSuffixSource.String)
                return (data.Prefix ?? string.Empty) + value + (data.Suffix ?? string.Empty);

            var prefix = data.PrefixParameter?.GetStringValue(element);
            var suffix = data.SuffixParameter?.GetStringValue(element);
            // A delimiter is added only next to a non-empty parameter value: prefix "A", delimiter
            // "-" and value "5" with an empty suffix give "A-5".
            return (string.IsNullOrEmpty(prefix) ? string.Empty : prefix + data.PrefixParameterDelimiter) +
                   value +
                   (string.IsNullOrEmpty(suffix) ? string.Empty : data.SuffixParameterDelimiter + suffix);
        }

        private bool Write(Document doc, BaseNumerateData data, IReadOnlyList<NumberingItem> items)
        {
            // Without items or a target parameter nothing is written, and NextValue keeps its
            // previous value.
            if (items.Count == 0 || data.Parameter == null)
                return false;

            var positions = GetPositions(data, items);
            // Positions are 0-based, so the highest position plus 1 values cover every item, and
            // one more value is built for NextValue: positions 0 to 4 give count 6, and NextValue
            // is values[5].
            var count = positions.Max(p => p.Position) + 2;
            var values = GetValues(data, count);
            using (var transaction = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                transaction.Start();
                foreach (var (item, position) in positions)
                {
                    var (text, number) = values[position];
                    // Both the text and the number are passed, so one call serves text and numeric
                    // parameters.
                    data.Parameter.SetValue(item.Element, GetFullValue(data, item.Element, text), number);
                }

                transaction.Commit();
            }

            NextValue = values[count - 1].Text;
            return true;
        }

        private void Clear(ExtParameter parameter, bool onlySelected)
        {
            var uiDocument = _uiApplication.ActiveUIDocument;
            if (parameter == null || !(uiDocument?.ActiveView is ViewSchedule schedule))
                return;

            var doc = schedule.Document;
            var selected = uiDocument.Selection.GetElementIds();
            // Owners are collected through GetOwner and made distinct, so an owner shared by
            // several elements is written once.
            var owners = new FilteredElementCollector(doc, schedule.Id)
                .WhereElementIsNotElementType()
                .Where(e => e.IsValidObject && !(e is RevitLinkInstance) && (!onlySelected || selected.Contains(e.Id)))
                .Select(parameter.GetOwner)
                .Distinct()
                .ToList();
            using (var transaction = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                transaction.Start();
                foreach (var owner in owners)
                    parameter.SetValue(owner, string.Empty, 0);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Элементы спецификации в порядке ее строк. Строка элемента находится по временному значению, уникальному
        /// для каждого элемента (или его типа для параметра типа), записанному в параметр нумерации в отменяемой
        /// транзакции; ключ группы - значения столбцов, по которым спецификация группирует строки
        /// </summary>
        private static List<(ElementWrapper Wrapper, string GroupKey)> GetScheduleRows(ViewSchedule schedule, ExtParameter parameter)
        {
            var doc = schedule.Document;
            var definition = schedule.Definition;
            // Hidden fields don't appear as table columns, so column indexes are counted among
            // visible fields only.
            var fields = definition.GetFieldOrder().Select(definition.GetField).Where(f => !f.IsHidden).ToList();
            // The numbering column is matched by parameter id or by field name.
            var column = fields.FindIndex(f => parameter.IsMatchParameterId(f.ParameterId) || f.GetName() == parameter.Name);
            // Only visible grouping fields are used; their cell texts build the group key.
            var groupColumns = definition.GetSortGroupFields()
                .Where(IsScheduleGroupField)
                .Select(g => fields.FindIndex(f => f.FieldId == g.FieldId))
                .Where(i => i >= 0)
                .ToList();
            var elements = new FilteredElementCollector(doc, schedule.Id)
                .WhereElementIsNotElementType()
                .Where(e => e.IsValidObject && !(e is RevitLinkInstance))
                .ToList();
            // If the numbering parameter has no visible column, rows can't be located, so elements
            // keep collector order with no group key.
            if (column < 0)
                return elements.Select(e => (new ElementWrapper(e), string.Empty)).ToList();

            var rows = new List<(ElementWrapper, string)>();
            using (var transaction = new Transaction(doc, "Find rows"))
            {
                transaction.Start();
                var ownerByMarker = new Dictionary<string, Element>();
                var owners = elements.Select(parameter.GetOwner).Distinct().ToList();
                for (var i = 0; i < owners.Count; i++)
                {
                    // Each distinct owner gets a unique marker "#1", "#2" and so on, with the
                    // matching number for numeric parameters.
                    parameter.SetValue(owners[i], "#" + (i + 1), i + 1);
                    // The key is the value read back from the parameter, so it matches the form
                    // the parameter reports.
                    ownerByMarker[parameter.GetStringValue(owners[i])] = owners[i];
                }

                var body = schedule.GetTableData().GetSectionData(SectionType.Body);
                var rowOwners = new List<(Element Owner, string GroupKey)>();
                for (var row = body.FirstRowNumber; row <= body.LastRowNumber; row++)
                {
                    // Only rows whose cell holds a known marker are kept; header, footer and blank
                    // rows are skipped.
                    if (ownerByMarker.TryGetValue(schedule.GetCellText(SectionType.Body, row, column), out var owner))
                    {
                        // Group column texts are joined with line breaks, so rows that differ in
                        // any grouping column get different keys.
                        rowOwners.Add((owner, string.Join("\n", groupColumns.Select(c => schedule.GetCellText(SectionType.Body, row, c)))));
                    }
                }

                // The rollback removes the markers and restores the original parameter values.
                transaction.RollBack();

                // Elements are fetched again by id after the rollback, and ids that no longer
                // resolve are dropped.
                elements = elements.Select(e => doc.GetElement(e.Id)).Where(e => e != null).ToList();
                foreach (var (owner, groupKey) in rowOwners)
                {
                    // Every element sharing the row's owner is placed at that row, so all
                    // instances behind a type row follow it.
                    foreach (var element in elements.Where(e => parameter.GetOwner(e).Id == owner.Id))
                        rows.Add((new ElementWrapper(element), groupKey));
                }
            }

            // Repeated pairs, as when several rows show the same owner's marker, are reduced to
            // their first occurrence.
            return rows.Distinct().ToList();
        }

        private static List<NumberingItem> SortByParameters(List<NumberingItem> items, IReadOnlyList<SortingParameter> sortingParameters)
        {
            // Without sorting parameters the group keeps its current order.
            if (sortingParameters == null || sortingParameters.Count == 0)
                return items;

            IOrderedEnumerable<NumberingItem> sorted = null;
            foreach (var sortingParameter in sortingParameters)
            {
                Func<NumberingItem, object> key = i => i.Wrapper.GetParameterSortValue(sortingParameter.Parameter);
                var descending = sortingParameter.OrderDirection == OrderDirection.Descending;
                // The first parameter sets the main order and the rest break ties; LINQ ordering
                // is stable, so items that are still tied keep their earlier order.
                sorted = sorted == null
                    ? descending ? items.OrderByDescending(key, SortValueComparer.Instance) : items.OrderBy(key, SortValueComparer.Instance)
                    : descending ? sorted.ThenByDescending(key, SortValueComparer.Instance) : sorted.ThenBy(key, SortValueComparer.Instance);
            }

            return sorted.ToList();
        }

        private static object ToSortValue(string value) =>
            double.TryParse(value?.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var number) ? number : value;

        /// <summary>
        /// Обход по положению на виде: строки (или столбцы) из элементов, стоящих на одной линии в пределах допуска, по
        /// порядку, и элементы в каждой из них
        /// </summary>
        private static List<ElementWrapper> SortByLocation(List<ElementWrapper> wrappers, LocationOrder order, View view)
        {
            var right = view?.RightDirection ?? XYZ.BasisX;
            var up = view?.UpDirection ?? XYZ.BasisY;
            // This comparison expects the four row-wise orders to come first in LocationOrder.
            var isRows = order <= LocationOrder.RightToLeftBottomToTop;
            // The signs are flipped for right-to-left and top-to-bottom orders, so ascending
            // sorting follows the requested direction.
            var uSign = order is LocationOrder.RightToLeftTopToBottom or LocationOrder.RightToLeftBottomToTop
                or LocationOrder.TopToBottomRightToLeft or LocationOrder.BottomToTopRightToLeft ? -1 : 1;
            var vSign = order is LocationOrder.LeftToRightTopToBottom or LocationOrder.RightToLeftTopToBottom
                or LocationOrder.TopToBottomLeftToRight or LocationOrder.TopToBottomRightToLeft ? -1 : 1;

            // Sort points are projected on the view's right and up axes. Line is the coordinate
            // across the lines, and InLine is the coordinate along them.
            var keyed = wrappers
                .Select(w => (Wrapper: w, U: uSign * w.SortPoint.DotProduct(right), V: vSign * w.SortPoint.DotProduct(up)))
                .Select(k => (k.Wrapper, Line: isRows ? k.V : k.U, InLine: isRows ? k.U : k.V))
                .OrderBy(k => k.Line)
                .ToList();

            var result = new List<ElementWrapper>();
            var index = 0;
            while (index < keyed.Count)
            {
                var lineStart = keyed[index].Line;
                // A line takes consecutive items within the tolerance of its first item, not of
                // its neighbour: at 0, 0.002 and 0.004 ft with a tolerance of about 0.0033 ft, the
                // first two form a line and 0.004 starts a new one.
                var line = keyed.Skip(index).TakeWhile(k => k.Line - lineStart <= LineTolerance).ToList();
                result.AddRange(line.OrderBy(k => k.InLine).Select(k => k.Wrapper));
                index += line.Count;
            }

            return result;
        }

        /// <summary>
        /// Нумеруемый элемент и ключ его группы
        /// </summary>
        internal sealed class NumberingItem
        {
            public NumberingItem(ElementWrapper wrapper, string groupKey)
            {
                Wrapper = wrapper;
                // A null key becomes empty, so items without a group value fall into one group.
                GroupKey = groupKey ?? string.Empty;
            }

            public ElementWrapper Wrapper { get; }

            public Element Element => Wrapper.Element;

            public string GroupKey { get; }
        }
    }
}
