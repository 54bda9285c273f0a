/*
 * Numbering mode for elements in the active view. The user gathers elements one by one, by a line
 * that crosses them, or along a route from a start element. The result goes to the current
 * configuration, whose parameter lists are rebuilt from what every chosen element shares. Numerate
 * passes the configuration and elements to NumerateService and saves its next value when the
 * service reports success. Refresh, document changes and the attaching of a configuration keep
 * elements and parameters current. Elements selected before the command are given once to the
 * first configuration that has no elements.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprNumbering.Enums;
using mprNumbering.Models;
using mprNumbering.Services;
using RenbeRia.Utils;

namespace mprNumbering.Context
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Context for numbering elements in view
    /// </summary>
    public class InViewContext : ModeContext
    {
        /// <summary>
        /// Elements selected before the command ran; the list is emptied once a configuration takes
        /// them, so later configurations don't receive them.
        /// </summary>
        private readonly List<Element> _preSelectedElements;

        /// <summary>
        /// Initializes a new instance of the <see cref="InViewContext"/> class.
        /// </summary>
        /// <param name="host"><see cref="NumberingContext"/> host</param>
        /// <param name="preSelectedElements">Элементы, выбранные до запуска команды</param>
        public InViewContext(NumberingContext host, IEnumerable<Element> preSelectedElements)
            : base(host)
        {
            // Null input gives an empty list and null entries are dropped, so later code can use
            // Count and IsValidObject directly.
            _preSelectedElements = preSelectedElements?.Where(e => e != null).ToList() ?? new List<Element>();
        }

        /// <inheritdoc/>
        public override NumberingMode Mode => NumberingMode.InView;

        /// <inheritdoc/>
        public override bool CanNumerate
        {
            get
            {
                // The reason is cleared on every read; each failing check below sets its own
                // message.
                WhyCantNumerate = string.Empty;
                var configuration = Configuration;
                // Nothing can be numbered without a configuration or with an empty element list.
                if (configuration == null || configuration.Elements.Count == 0)
                {
                    WhyCantNumerate = Language.GetItem("r6");
                    return false;
                }

                // The shared base checks run only after the element check has passed.
                if (!BaseCanNumerate(configuration, true))
                    return false;

                // With additional sorting on, every sorting row must have a parameter chosen.
                if (configuration.AdditionalSorting && configuration.SortingItems.Any(p => p.Parameter == null))
                {
                    WhyCantNumerate = Language.GetItem("r21");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Выбрать элементы способом конфигурации
        /// </summary>
        public ICommand SelectElementsCommand => new RelayCommand(() => Host.RunRevitOperation(SelectElements));

        /// <inheritdoc/>
        public override ICommand NumerateCommand => new RelayCommand(() => Host.RunRevitOperation(Numerate));

        /// <inheritdoc/>
        public override ICommand ClearCommand => new RelayCommand(() => Host.RunRevitOperation(() =>
        {
            var configuration = Configuration;
            // Clearing needs a chosen parameter and the configuration's clear flag; otherwise
            // nothing happens.
            if (configuration?.Parameter == null || !configuration.IsEnabledClear)
                return;
            // All writes share one transaction named after the plugin, so the clearing undoes as
            // one step.
            using (var transaction = new Transaction(Host.UiApplication.ActiveUIDocument.Document, Language.GetPluginLocalName(ModPlusConnector.Instance)))
            {
                transaction.Start();
                // Deleted elements are skipped through IsValidObject; every other element gets an
                // empty string and 0.
                foreach (var element in configuration.Elements.Where(e => e.IsValidObject))
                    configuration.Parameter.SetValue(element, string.Empty, 0);
                transaction.Commit();
            }
        }));

        /// <summary>
        /// Пронумеровать выбранные элементы: выбранные по одному - в порядке их положения на виде, по линии и по
        /// трассе - в порядке выбора
        /// </summary>
        public void Numerate()
        {
            var configuration = Configuration;
            // CanNumerate is evaluated again here, which also refreshes WhyCantNumerate.
            if (configuration == null || !CanNumerate)
                return;
            var numerateService = new NumerateService(Host.UiApplication);
            // The last argument is true only for one-by-one selection.
            if (numerateService.NumerateInView(
                    new InViewNumerateData(configuration, Host.UserAlphabet),
                    configuration.Elements.ToList(),
                    configuration.SelectionType == ElementsSelectionType.Selection))
            {
                // The next value is saved only on success, so a failed run leaves the continuation
                // value unchanged.
                SaveContinuationValue(numerateService.NextValue);
            }
        }

        /// <summary>
        /// Выбор элементов в модели: по одному (рамкой), пересекаемых линией или трассы от начального элемента
        /// </summary>
        public void SelectElements()
        {
            var configuration = Configuration;
            var uiDocument = Host.UiApplication.ActiveUIDocument;
            // Nothing is done without a configuration or an active document.
            if (configuration == null || uiDocument == null)
                return;

            var selection = uiDocument.Selection;
            List<Element> elements;
            try
            {
                switch (configuration.SelectionType)
                {
                    case ElementsSelectionType.Curve:
                        var curveReference = selection.PickObject(ObjectType.Element, new CurveSelectionFilter(), Language.GetItem("p2"));
                        // Gives the elements crossed by the picked line in the active graphical
                        // view, sorted along the line.
                        elements = GetIntersectedElements(uiDocument.Document.GetElement(curveReference), uiDocument.ActiveGraphicalView, configuration);
                        break;
                    case ElementsSelectionType.Route:
                        var startReference = selection.PickObject(ObjectType.Element, new RouteStartSelectionFilter(), Language.GetItem("p3"));
                        // The route is built from the picked element, the point where it was
                        // picked, and the apply filter.
                        var routeService = new RouteService(
                            uiDocument.Document.GetElement(startReference), startReference.GlobalPoint, configuration.ElementApplyFilter);
                        // Of the longest path, only elements the service reports as numbered are
                        // kept, in path order.
                        elements = routeService.GetLongestPath().Where(routeService.IsNumbered).ToList();
                        break;
                    default:
                        // One-by-one selection: the filter uses the apply filter and the
                        // nested-family option and excludes no ids.
                        elements = selection.PickObjects(
                                ObjectType.Element,
                                new ModelElementsSelectionFilter(configuration.ElementApplyFilter, null, configuration.OnlyNestedFamilies),
                                Language.GetItem("p1"))
                            .Select(uiDocument.Document.GetElement)
                            .ToList();
                        break;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Cancelling any pick returns before the configuration is touched, so the previous
                // elements stay.
                return;
            }

            // The parameter lists depend on the elements, so they are rebuilt right after the
            // elements change, and then CanNumerate is refreshed.
            configuration.SetElements(elements);
            CollectParameters(configuration);
            RaiseCanNumerate();
        }

        /// <inheritdoc/>
        internal override void Refresh(View view)
        {
            var configuration = Configuration;
            if (configuration == null)
                return;
            // Elements are re-read for the view's document, then the parameters are rebuilt for
            // whatever remains.
            configuration.RefreshElements(view?.Document);
            CollectParameters(configuration);
            RaiseCanNumerate();
        }

        /// <inheritdoc/>
        internal override void OnConfigurationPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnConfigurationPropertyChanged(e);
            // A change to the apply filter or the nested-family option can change CanNumerate, so
            // the UI is told to read it again.
            if (e.PropertyName is nameof(NumberingConfiguration.ElementApplyFilter) or nameof(NumberingConfiguration.OnlyNestedFamilies))
                OnPropertyChanged(nameof(CanNumerate));
        }

        /// <inheritdoc/>
        internal override void OnDocumentChanged(DocumentChangedEventArgs e)
        {
            var configuration = Configuration;
            // Only deletions matter here; additions and edits leave the element list as it is.
            if (configuration == null || !e.GetDeletedElementIds().Any())
                return;
            configuration.RefreshElements(e.GetDocument());
            RaiseCanNumerate();
        }

        /// <inheritdoc />
        protected override void OnConfigurationAttached(NumberingConfiguration configuration)
        {
            // Элементы, выбранные до запуска, получает первая конфигурация без элементов
            if (configuration.Elements.Count == 0 && _preSelectedElements.Count > 0)
            {
                // Only valid elements pass; an empty apply filter lets all of them through,
                // otherwise each must match it.
                configuration.SetElements(_preSelectedElements.Where(e => e.IsValidObject &&
                    (configuration.ElementApplyFilter.IsEmpty() || configuration.ElementApplyFilter.IsMatch(e))));
                // Clearing makes the hand-over happen once, even if later configurations are also
                // empty.
                _preSelectedElements.Clear();
            }

            // Parameters are collected for every attached configuration, not only the one that
            // received the pre-selection.
            CollectParameters(configuration);
        }

        /// <summary>
        /// Параметры выбранных элементов: для нумерации - доступные для записи у всех элементов (экземпляра или
        /// типа) и параметры имени, для префикса, суффикса, группировки и сортировки - имеющиеся у всех элементов
        /// </summary>
        private static void CollectParameters(NumberingConfiguration configuration)
        {
            // The lists are cleared first, so with no valid elements the configuration ends with
            // empty lists.
            configuration.ClearParameters();
            var elements = configuration.Elements.Where(e => e != null && e.IsValidObject).ToList();
            if (elements.Count == 0)
                return;

            // One list per element, with instance parameters before that element's type
            // parameters.
            var parameterSets = elements.Select(e => GetParameters(e).ToList()).ToList();
            // A parameter is common when every other element has one with the same definition
            // name, and duplicates by name keep the first. Example: A has Mark and Comments and B
            // has only Mark, so the common set is Mark taken from A.
            var common = parameterSets[0]
                .Where(p => parameterSets.Skip(1).All(set => set.Any(o => o.Definition.Name == p.Definition.Name)))
                .GroupBy(p => p.Definition.Name)
                .Select(g => g.First())
                .ToList();

            // Numbering targets are the common parameters that pass ExtParameter.IsValid, plus the
            // name parameters added below.
            var parameters = common.Where(ExtParameter.IsValid).Select(p => new ExtParameter(p)).ToList();
            // Name parameters start from the first element's kinds; a kind that any other element
            // lacks is dropped.
            foreach (var nameParameter in ExtParameter.CreateNameParameters(elements[0]))
            {
                if (elements.All(e => ExtParameter.CreateNameParameters(e).Any(n => n.NameKind == nameParameter.NameKind)))
                    parameters.Add(nameParameter);
            }

            // Prefix, suffix and grouping draw on the same common set but use a different test.
            var prefixSuffixParameters = common.Where(ExtParameter.IsValidForPrefixAndSuffix).Select(p => new ExtParameter(p)).ToList();

            // Numbering parameters are added in name order.
            foreach (var parameter in parameters.OrderBy(p => p.Name))
                configuration.Parameters.Add(parameter);
            // The entry with a null parameter heads only the prefix-suffix list; the group list
            // has no such entry.
            configuration.PrefixSuffixParameters.Add(new ExtParameter(null));
            foreach (var parameter in prefixSuffixParameters.OrderBy(p => p.Name))
            {
                configuration.PrefixSuffixParameters.Add(parameter);
                configuration.GroupParameters.Add(parameter);
            }

            // Runs after all three lists are filled, so the selection sees their final contents.
            configuration.SelectParameters(configuration.Parameters, configuration.PrefixSuffixParameters, configuration.GroupParameters);
        }

        /// <summary>
        /// Параметры экземпляра элемента и параметры его типа
        /// </summary>
        private static IEnumerable<Parameter> GetParameters(Element element)
        {
            // A type parameter is dropped when the instance has one with the same name, so the
            // instance's parameter wins.
            var instanceParameters = element.Parameters.Cast<Parameter>().ToList();
            // An element with no type gets null here and contributes only instance parameters.
            var type = element.Document.GetElement(element.GetTypeId());
            var typeParameters = type?.Parameters.Cast<Parameter>()
                .Where(p => instanceParameters.All(i => i.Definition.Name != p.Definition.Name)) ?? Enumerable.Empty<Parameter>();
            // Parameters without a definition are left out, since later matching reads
            // Definition.Name.
            return instanceParameters.Concat(typeParameters).Where(p => p.Definition != null);
        }

        /// <summary>
        /// Элементы активного вида, которые пересекает линия (своей линией расположения или, если ее нет, рамкой на
        /// виде), в порядке вдоль линии. Для сплайна - по настройке пересечения со сплайном и его управляющей ломаной
        /// </summary>
        private static List<Element> GetIntersectedElements(Element curveElement, View view, NumberingConfiguration configuration)
        {
            var doc = curveElement.Document;
            // The picked line is moved to the XY plane so it can be compared with element curves
            // flattened the same way.
            var curve = Flatten(((CurveElement)curveElement).GeometryCurve);
            // Parts come from the spline mode, and each part gives the parameter used to order
            // crossings.
            var parts = CurvePathPart.Create(curve, configuration.SplineIntersectionMode, doc.Application.ShortCurveTolerance);
            var items = new List<IntersectionDataItem>();
            // The picked curve element itself is excluded, so the line never numbers itself.
            var filter = new ModelElementsSelectionFilter(configuration.ElementApplyFilter, new[] { curveElement.Id }, configuration.OnlyNestedFamilies);
            // Only elements in this view are considered, and element types are excluded.
            foreach (var element in new FilteredElementCollector(doc, view.Id).WhereElementIsNotElementType())
            {
                if (!filter.AllowElement(element))
                    continue;
                var parameters = new List<(XYZ Point, double Parameter)>();
                foreach (var elementCurve in GetCrossingCurves(element, view))
                {
                    foreach (var part in parts)
                    {
                        // Every crossing of every part with every element curve is recorded with
                        // its parameter.
                        if (part.Curve.IsIntersectCurve(elementCurve, out var points))
                            parameters.AddRange(points.Select(p => (p.Point, part.GetParameter(p))));
                    }
                }

                if (parameters.Count > 0)
                {
                    // An element crossed several times is ranked by its earliest crossing;
                    // crossings at 0.7 and 0.2 place it at 0.2.
                    var first = parameters.OrderBy(p => p.Parameter).First();
                    items.Add(new IntersectionDataItem(element, first.Point, first.Parameter));
                }
            }

            // Sorting by that first crossing makes the order follow the line from its start.
            return items.OrderBy(i => i.Parameter).Select(i => i.IntersectedElement).ToList();
        }

        private static IEnumerable<Curve> GetCrossingCurves(Element element, View view)
        {
            // A location curve, flattened, stands for the element, and its box is then not used.
            if (element.Location is LocationCurve locationCurve)
            {
                yield return Flatten(locationCurve.Curve);
                yield break;
            }

            // Without a location curve, the element's box in this view is used as a rectangle at Z
            // = 0.
            var box = element.get_BoundingBox(view);
            if (box == null)
                yield break;
            var corners = new[]
            {
                new XYZ(box.Min.X, box.Min.Y, 0), new XYZ(box.Max.X, box.Min.Y, 0),
                new XYZ(box.Max.X, box.Max.Y, 0), new XYZ(box.Min.X, box.Max.Y, 0)
            };
            for (var i = 0; i < 4; i++)
            {
                // Edges no longer than the short curve tolerance are skipped, since
                // Line.CreateBound rejects such lines; a box with zero width in X keeps only its
                // two Y edges.
                if (corners[i].DistanceTo(corners[(i + 1) % 4]) > element.Document.Application.ShortCurveTolerance)
                    yield return Line.CreateBound(corners[i], corners[(i + 1) % 4]);
            }
        }

        /// <summary>
        /// Отрезок, перенесенный в плоскость XY (другие кривые - как есть)
        /// </summary>
        private static Curve Flatten(Curve curve)
        {
            // Only bound lines are flattened; arcs, splines and unbound lines keep their Z as they
            // are.
            if (curve is Line line && line.IsBound)
            {
                var start = line.GetEndPoint(0);
                var end = line.GetEndPoint(1);
                return Line.CreateBound(new XYZ(start.X, start.Y, 0), new XYZ(end.X, end.Y, 0));
            }

            return curve;
        }
    }
}
