/*
 * Runs the checked rules of one strategy over collections of Revit instances, types and materials.
 * It pairs source and target elements according to the strategy type and hands each pair to a
 * formula service that computes and writes parameter values. The constructor opens the Excel data
 * source, picks the per-element processor and subscribes to Revit failure processing, and Dispose
 * undoes both. For each rule, PrepareRule resets filters, group keys and handlers; then traversal,
 * group evaluation, write-back to sources and reporting of unpaired targets all run inside
 * InvokeInTransaction. Successful sets stay pending across rules until FlushSuccessResults turns
 * them into success events, unless the failure handler has already marked their element as failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using ClosedXML.Excel;
using ModPlusAPI;
using ModPlusAPI.IO;
using belviRex.Enums;
using belviRex.Formula;
using belviRex.Models;
using belviRex.Models.Collections;
using belviRex.Models.Report;
using belviRex.Models.Wrappers;
using Expression.Core.Expression;
using RenbeRia;
using RenbeRia.Models;
using RenbeRia.Utils;
using DBDocument = Autodesk.Revit.DB.Document;
using ModPlusElementApplyFilter = RenbeRia.Utils.ElementApplyFilter;
using ModPlusStrategy = belviRex.Models.Strategy;

namespace belviRex.Services
{
    internal class StrategyProcessingService : IDisposable
    {
        /// <summary>
        /// Passed to WriteBackAggregator.Aggregate when write-back values are combined in
        /// WriteToSource.
        /// </summary>
        private readonly ILanguageProvider _languageProvider = new LanguageProvider();
        private readonly ModPlusStrategy _strategy;
        /// <summary>
        /// Holds one RuleReport per rule; Process fetches the current one with GetRuleReport before
        /// working on each rule.
        /// </summary>
        private readonly StrategyReport _strategyReport;
        private readonly RevitProjectData _revitProjectData;
        /// <summary>
        /// True when the run only checks state. It is handed to SetParameterService and
        /// FormulaProcessingService and, when true, keeps InvokeInTransaction from opening a
        /// per-rule transaction.
        /// </summary>
        private readonly bool _checkState;
        private readonly IXLWorkbook _xlWorkbook;
        private readonly IXLWorksheet _xlWorksheet;
        private readonly SetParameterService _setParameterService;
        /// <summary>
        /// Problem text from ExcelDataService for the data source file and sheet. When non-null, a
        /// rule that uses data source functions and produces nothing gets this text as its
        /// not-processed reason.
        /// </summary>
        private readonly string _dataSourceProblem;
        /// <summary>
        /// Per-element processor chosen once from the strategy type by ResolveProcessor and called
        /// for every wrapper during traversal.
        /// </summary>
        private readonly Action<ElementWrapper> _processElement;
        private readonly ModPlusElementApplyFilter _sourceElementPreFilter;
        private readonly ModPlusElementApplyFilter _targetElementPreFilter;
        /// <summary>
        /// Pre-filter emptiness is cached once for the strategy: a null or empty pre-filter lets
        /// every element pass PassSourcePreFilter and PassTargetPreFilter.
        /// </summary>
        private readonly bool _isEmptySourcePreFilter;
        private readonly bool _isEmptyTargetPreFilter;
        /// <summary>
        /// Key-join strategies match targets to source-set elements by the rule's match key. Such
        /// rules are skipped when the key is empty or partial, and the single picked source
        /// shortcut is disabled for them.
        /// </summary>
        private readonly bool _isKeyJoinStrategy;
        /// <summary>
        /// Enables per-rule tracking of paired targets, so that targets left without any source can
        /// be reported afterwards.
        /// </summary>
        private readonly bool _reportTargetsWithoutSource;
        /// <summary>
        /// Per-rule filters and their emptiness, rebuilt by PrepareRule; an empty filter is treated
        /// as matching every element.
        /// </summary>
        private ModPlusElementApplyFilter? _sourceElementFilter;
        private ModPlusElementApplyFilter? _targetElementFilter;
        private bool _isEmptySourceFilter;
        private bool _isEmptyTargetFilter;
        /// <summary>
        /// Report of the rule being processed. WriteResults writes immediate events to it, and each
        /// pending result keeps a reference to it.
        /// </summary>
        private RuleReport _currentRuleReport = null!;
        private FormulaProcessingService _formulaProcessingService = null!;
        /// <summary>
        /// Receives every source and target pair: CollectPair when the rule groups, otherwise
        /// ProcessPair, optionally wrapped so the target is first recorded as paired.
        /// </summary>
        private Action<ElementWrapper?, ElementWrapper> _pairHandler = null!;
        /// <summary>
        /// Same choice as the pair handler, made for connection and subelement pairs.
        /// </summary>
        private Action<ConnectionWrapper, SubelementWrapper> _subelementPairHandler = null!;
        private bool _isGroupingRule;
        /// <summary>
        /// Groups keyed by resolved group key; created only for grouping rules and emptied by
        /// WriteGroups.
        /// </summary>
        private Dictionary<string, GroupContext>? _groups;
        /// <summary>
        /// In key-join strategies these hold the two sides of the match key. Otherwise the source
        /// key is empty and the target key is the rule's target group key.
        /// </summary>
        private GroupKeyExpression _sourceGroupKeyExpression = null!;
        private GroupKeyExpression _targetGroupKeyExpression = null!;
        /// <summary>
        /// Source-set elements indexed by their source key. It is null when the source key
        /// expression is empty, and then every source-set element matches every target.
        /// </summary>
        private Dictionary<string, List<ElementWrapper>>? _sourceSetElementsByKey;
        /// <summary>
        /// Numbers grouped subelement pairs within one rule so each gets a distinct target id;
        /// reset to zero in PrepareRule.
        /// </summary>
        private int _subelementPairCounter;
        /// <summary>
        /// Target categories used to pick subelements; set only for the ConnectionSubElements
        /// strategy, null otherwise.
        /// </summary>
        private List<BuiltInCategory>? _targetCategories;
        /// <summary>
        /// Candidate sources for OneToMany and ManyToMany rules and their SpecialIds; filled by
        /// CollectSourceSetElements and reset by PrepareRule.
        /// </summary>
        private List<ElementWrapper> _sourceSetElements = null!;
        private HashSet<string> _sourceSetIds = null!;
        /// <summary>
        /// SpecialIds of targets that received at least one pair in the current rule; null when
        /// unpaired targets are not reported.
        /// </summary>
        private HashSet<string>? _pairedTargetIds;

        public StrategyProcessingService(
            ModPlusStrategy strategy,
            StrategyReport strategyReport,
            RevitProjectData revitProjectData,
            bool checkState)
        {
            _strategy = strategy;
            _strategyReport = strategyReport;
            _revitProjectData = revitProjectData;
            _checkState = checkState;

            // Workbook and sheet are opened once for the whole strategy and shared by every rule;
            // the workbook is released in Dispose.
            _xlWorkbook = ExcelDataService.GetWorkbook(strategy.DataSourceFile?.ResolvedFullFileName);
            _xlWorksheet = ExcelDataService.GetWorksheet(_xlWorkbook, strategy.SelectedDataSourceSheet);
            _dataSourceProblem = ExcelDataService.GetProblem(
                strategy.DataSourceFile, strategy.SelectedDataSourceSheet, _xlWorkbook, _xlWorksheet);

            _setParameterService = new SetParameterService(checkState);

            _sourceElementPreFilter = strategy.SourceElementPreFilter;
            _targetElementPreFilter = strategy.TargetElementPreFilter;
            _isEmptySourcePreFilter = _sourceElementPreFilter == null || _sourceElementPreFilter.IsEmpty();
            _isEmptyTargetPreFilter = _targetElementPreFilter == null || _targetElementPreFilter.IsEmpty();

            // Throws ArgumentOutOfRangeException for a strategy type without a processor, so
            // construction fails before any rule runs.
            _processElement = ResolveProcessor(strategy.StrategyType);
            _isKeyJoinStrategy = StrategyBehavior.SupportsKeyJoin(strategy.StrategyType);
            _reportTargetsWithoutSource = StrategyBehavior.IsReportTargetsWithoutSource(strategy.StrategyType);

            // From here until Dispose, ApplicationOnFailuresProcessing sees Revit's failure
            // processing and can turn pending successes into failures.
            ModPlus.UiApplication.Application.FailuresProcessing += ApplicationOnFailuresProcessing;
        }

        public void Process(
            InstanceCollection instances,
            TypeCollection types,
            MaterialCollection materials,
            IProcessingProgress progressWindow)
        {
            // The counter starts at 1 and also advances for skipped rules, so the secondary
            // progress value equals the rule's position among the checked rules.
            int counter = 1;

            // Only checked rules run; their count goes to the log and to the progress maximum.
            var rules = _strategy.Rules.Where(i => i.IsChecked).ToList();
            ProcessLog.Info(string.Format(Language.GetItem("msg107"), _strategy.GetDisplayName(), _strategy.Id, rules.Count));

            progressWindow.SetSecondaryProgressMaximum(rules.Count);

            foreach (var rule in rules)
            {
                // Cancellation is checked before each rule. OperationCanceledException is excluded
                // from the catch below, so it ends the whole run.
                progressWindow.ThrowIfCancellationRequested();

                _currentRuleReport = _strategyReport.GetRuleReport(rule);

                // A rule may produce results without adding rule events: results are collected by the service
                // and flushed to their target rule report later, after already created subelement reports.
                // Counting report events only would wrongly report such a rule as not processed.
                int resultsBeforeProcessingRule = _pendingResults.Count;

                // A rule with an empty expanded formula is recorded as not processed and skipped
                // without touching the document.
                if (string.IsNullOrEmpty(rule.Formula.ExpandedValue))
                {
                    _currentRuleReport.NoProcessedReasonMessage = Language.GetItem("msg12");
                    counter++;
                    continue;
                }

                // Key-join strategies need both sides of the match key; an empty key and a partial
                // key get different error texts, each with the rule id.
                if (_isKeyJoinStrategy && (rule.MatchKey.IsEmpty || rule.MatchKey.IsPartial))
                {
                    _currentRuleReport.NoProcessedReasonMessage = string.Format(
                        Language.GetItem(rule.MatchKey.IsEmpty ? "err116" : "err92"), rule.Id);
                    counter++;
                    continue;
                }

                // Must run before traversal: it rebuilds the filters, the formula service, the
                // group key expressions and the pair handlers for this rule.
                PrepareRule(rule);

                progressWindow.SetSecondaryText(string.Format("{0}: {1}", Language.GetItem("msg13"), rule.Id));
                progressWindow.SetSecondaryProgressValue(counter);

                try
                {
                    InvokeInTransaction(() =>
                    {
                        // Source-set strategies gather all candidate sources before any target is
                        // visited, since each target is paired against that set.
                        if (_strategy.StrategyType == StrategyType.OneToMany ||
                            _strategy.StrategyType == StrategyType.ManyToMany)
                            CollectSourceSetElements(instances);

                        TraverseCollections(instances, types, materials, progressWindow);

                        // Grouping rules only collected pairs during traversal; formulas run now,
                        // once every group is complete.
                        if (_isGroupingRule)
                            WriteGroups();

                        // Write-back values gathered while pairs were processed are written to
                        // source elements only after all pairs of the rule are done.
                        FlushToSource(instances);
                        ReportTargetsWithoutSource(instances);
                    });

                    // No events and no new pending results means nothing happened for this rule;
                    // GetNoProcessedReasonMessage picks the reason.
                    if (_currentRuleReport.ExpressionReports.Count == 0 &&
                        _pendingResults.Count == resultsBeforeProcessingRule)
                    {
                        _currentRuleReport.NoProcessedReasonMessage = GetNoProcessedReasonMessage(rule);
                    }
                }
                catch (Exception exception) when (!(exception is OperationCanceledException))
                {
                    // Any other exception marks only this rule as not processed and is logged; the
                    // loop goes on with the next rule.
                    _currentRuleReport.NoProcessedReasonMessage = ProcessResultMessages.NotProcessed(exception.Message);
                    ProcessLog.Error(
                        string.Format(Language.GetItem("msg108"), rule.Id, _strategy.GetDisplayName()),
                        exception);
                }

                // Reached after success, after a caught exception and after the no-result check
                // alike, so the rule timer is always stopped for rules that got this far.
                _currentRuleReport.StopTimer();
                counter++;
            }
        }

        public void FlushSuccessResults()
        {
            // The success text is built once and reused for every pending result.
            string successMessage = Utils.GetWithFirstLetterUpper(Language.GetItem("msg15"));

            // Pending results already resolved by the failure handler have a failure event and are
            // skipped; the rest become success events in the order they were added, tagged with
            // their group key.
            foreach (var pending in _pendingResults)
            {
                if (pending.IsResolved)
                    continue;

                pending.RuleReport.AddEvent(pending.Result, WithGroupKey(successMessage, pending.Result), EventType.Success);
            }

            // Both pending collections are emptied so a later call does not report the same
            // results twice.
            _pendingResults.Clear();
            _pendingResultsByElement.Clear();
        }

        public void Dispose()
        {
            // Detaches the failure handler attached in the constructor and releases the workbook
            // opened there.
            ModPlus.UiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
            _xlWorkbook?.Dispose();
        }

        private string GetNoProcessedReasonMessage(Rule rule)
        {
            // The data source problem is blamed only when the formula actually uses data source
            // functions; otherwise a generic not-processed message is returned.
            if (_dataSourceProblem != null && rule.Formula.HasDataSourceFunctions)
                return ProcessResultMessages.NotProcessed(_dataSourceProblem);

            return Utils.GetWithFirstLetterUpper(Language.GetItem("msg7"));
        }

        /// <summary>
        /// Maps each strategy type to the action run per element. ConnectionSubElements and OnLevel
        /// map to no-op actions because TraverseCollections handles them separately, and OneToMany
        /// and ManyToMany share the source-set processor.
        /// </summary>
        private Action<ElementWrapper> ResolveProcessor(StrategyType strategyType) =>
            strategyType switch
            {
                StrategyType.Self => Process_Self,
                StrategyType.OnlyFamilies => Process_Families,
                StrategyType.Types => Process_Types,
                StrategyType.InHost => Process_InHost,
                StrategyType.InGroup => Process_InGroup,
                StrategyType.InAssembly => Process_InAssembly,
                StrategyType.InRoom => Process_InRoom,
                StrategyType.InSpace => Process_InSpace,
                StrategyType.InMass => Process_InMass,
                StrategyType.InSolid => Process_InSolid,
                StrategyType.SolidTouch => Process_SolidTouch,
                StrategyType.RoomBoundaries => Process_RoomBoundaries,
                StrategyType.RoomOpenings => Process_RoomOpenings,
                StrategyType.RoomFinishing => Process_RoomFinishing,
                StrategyType.ConnectionSubElements => _ => { } /* handled per connection */,
                StrategyType.OnLevel => _ => { } /* handled in TraverseCollections */,
                StrategyType.NestedFamilies => Process_NestedFamilies,
                StrategyType.MepInsulation => Process_MepInsulation,
                StrategyType.RebarInSystem => Process_RebarInSystem,
                StrategyType.Materials => Process_Materials,
                StrategyType.InMEPSystem => Process_InMEPSystem,
                StrategyType.CurtainWallComponents => Process_CurtainWallComponents,
                StrategyType.OneToMany => Process_BySourceSet,
                StrategyType.ManyToMany => Process_BySourceSet,
                StrategyType.Parts => Process_Parts,
                StrategyType.ViewSpecific => Process_ViewSpecific,
                StrategyType.StairComponents => Process_StairComponents,
                StrategyType.RebarCouplers => Process_RebarCouplers,
                StrategyType.LevelViews => Process_LevelViews,
                _ => throw new ArgumentOutOfRangeException(nameof(strategyType), strategyType, Language.GetItem("err31"))
            };

        private void PrepareRule(Rule rule)
        {
            _sourceElementFilter = rule.GetSourceElementFilter(_strategy);
            _targetElementFilter = rule.GetTargetElementFilter(_strategy);

            _isEmptySourceFilter = _sourceElementFilter.IsEmpty();
            _isEmptyTargetFilter = _targetElementFilter.IsEmpty();

            // ConnectionSubElements strategy follow Target Elements for selection and parameters of sub-elements
            _targetCategories = _strategy.StrategyType == StrategyType.ConnectionSubElements
                ? rule.GetTargetCategories(_strategy).Select(c => c.SourceBuiltInCategory).ToList()
                : null;

            // Whether the strategy pairs targets with a source element; passed to the formula
            // service and to both group key expressions.
            bool hasSourceElement = StrategyBehavior.HasSourceElement(_strategy.StrategyType);
            // A new formula service is created for each rule, bound to this rule's formula, so no
            // group or pair context from the previous rule carries over.
            _formulaProcessingService = new FormulaProcessingService(
                _xlWorksheet,
                _dataSourceProblem,
                rule.Formula,
                _setParameterService,
                _revitProjectData,
                hasSourceElement,
                false,
                _checkState,
                false,
                !_checkState);

            var expressionOptions = rule.Formula.CreateExpressionOptions();
            // The match key is used only by key-join strategies with a non-empty key; otherwise
            // the source key is empty, which later keeps the source set unindexed.
            bool usesMatchKey = _isKeyJoinStrategy && !rule.MatchKey.IsEmpty;

            var sourceGroupKey = usesMatchKey ? rule.MatchKey.Source : new GroupKey();
            var targetGroupKey = usesMatchKey ? rule.MatchKey.Target : rule.TargetGroupKey;
            _sourceGroupKeyExpression = new GroupKeyExpression(sourceGroupKey, expressionOptions, hasSourceElement, _revitProjectData);
            _targetGroupKeyExpression = new GroupKeyExpression(targetGroupKey, expressionOptions, hasSourceElement, _revitProjectData);
            _isGroupingRule = rule.RequiresGrouping;
            _groups = _isGroupingRule ? new Dictionary<string, GroupContext>() : null;
            _subelementPairCounter = 0;

            // By-set modes are report driven: a target without a related source is itself a result
            _pairedTargetIds = _reportTargetsWithoutSource && !(_isEmptyTargetFilter && _isEmptyTargetPreFilter)
                ? new HashSet<string>()
                : null;
            // Grouping rules defer formula evaluation by collecting pairs; other rules process
            // each pair at once.
            var pairHandler = _isGroupingRule
                ? (Action<ElementWrapper?, ElementWrapper>)CollectPair
                : ProcessPair;
            // When paired targets are tracked, the handler records the target's SpecialId before
            // delegating, so ReportTargetsWithoutSource can leave it out.
            _pairHandler = _pairedTargetIds == null
                ? pairHandler
                : (sourceElement, targetElement) =>
                {
                    _pairedTargetIds.Add(targetElement.SpecialId);
                    pairHandler(sourceElement, targetElement);
                };
            _subelementPairHandler = _isGroupingRule ? CollectSubelementPair : ProcessSubelementPair;

            // Source-set state is cleared so a rule never sees the previous rule's sources;
            // CollectSourceSetElements refills it when the strategy needs it.
            _sourceSetElements = null!;
            _sourceSetIds = null!;
            _sourceSetElementsByKey = null;
        }

        /// <summary>
        /// A null element fails a non-empty pre-filter, while an empty pre-filter passes
        /// everything, null included.
        /// </summary>
        private bool PassSourcePreFilter(Element? element) =>
            _isEmptySourcePreFilter || element != null && _sourceElementPreFilter!.IsMatch(element);

        private bool PassTargetPreFilter(Element? element) =>
            _isEmptyTargetPreFilter || element != null && _targetElementPreFilter!.IsMatch(element);

        private void TraverseCollections(
            InstanceCollection instances,
            TypeCollection types,
            MaterialCollection materials,
            IProcessingProgress progress)
        {
            // The strategy's scope decides which of the three collections is walked; a null
            // collection ends traversal for this rule with no results.
            switch (StrategyBehavior.GetProcessScope(_strategy.StrategyType))
            {
                case StrategyProcessScope.Instances:
                    if (instances == null)
                        return;

                    // OnLevel needs all elements grouped by level before pairing, so it bypasses
                    // the per-element processor.
                    if (_strategy.StrategyType == StrategyType.OnLevel)
                    {
                        Process_OnLevel(instances);
                    }
                    else
                    {
                        foreach (var wrapper in instances.ToElementWrapperList())
                        {
                            progress.ThrowIfCancellationRequested();
                            _processElement(wrapper);
                        }

                        // Connection subelements are visited in a second pass over the same
                        // collection, after the per-element processor, which is a no-op for this
                        // strategy.
                        if (_strategy.StrategyType == StrategyType.ConnectionSubElements)
                        {
                            foreach (var connection in instances.OfType<ConnectionWrapper>())
                            {
                                progress.ThrowIfCancellationRequested();
                                Process_ConnectionSubElements(connection);
                            }
                        }
                    }

                    break;
                case StrategyProcessScope.Types:
                    if (types == null)
                        return;

                    foreach (var wrapper in types.ToElementWrapperList())
                    {
                        progress.ThrowIfCancellationRequested();
                        _processElement(wrapper);
                    }

                    break;
                case StrategyProcessScope.Materials:
                    if (materials == null)
                        return;

                    // Only MaterialWrapper items of the material collection are processed.
                    foreach (var wrapper in materials.OfType<MaterialWrapper>())
                    {
                        progress.ThrowIfCancellationRequested();
                        _processElement(wrapper);
                    }

                    break;
            }
        }

        private void FlushToSource(InstanceCollection? instances)
        {
            // Write-back applies only to instance-scope strategies with an instance collection.
            if (StrategyBehavior.GetProcessScope(_strategy.StrategyType) != StrategyProcessScope.Instances ||
                instances == null)
                return;

            // Source set elements may be wrappers created outside the collection — flush their write-back values too
            if (_sourceSetElements != null)
            {
                // Source-set wrappers are flushed before the collection. WriteToSource clears each
                // wrapper's items, so a wrapper reached twice writes nothing the second time.
                foreach (var wrapper in _sourceSetElements)
                    WriteToSource(wrapper);
            }

            foreach (var wrapper in instances)
                WriteToSource(wrapper);
        }

        private void ReportTargetsWithoutSource(InstanceCollection? instances)
        {
            // Runs only when paired targets were tracked for this rule.
            if (_pairedTargetIds == null || instances == null)
                return;

            // Each remaining target that passes the rule's target pre-filter and filter yields a
            // SkipNoRelatedSource result, and all of them are written together at the end.
            var processResults = new List<ExpressionProcessResult>();

            foreach (var wrapper in instances.ToElementWrapperList())
            {
                if (wrapper.Element == null)
                    continue;

                // Paired elements and elements the rule does not apply to are not reported
                if (_pairedTargetIds.Contains(wrapper.SpecialId) ||
                    !PassTargetPreFilter(wrapper.Element) ||
                    !_isEmptyTargetFilter && !_targetElementFilter!.IsMatch(wrapper.Element))
                {
                    continue;
                }

                processResults.Add(new ExpressionProcessResult
                {
                    Type = ProcessResultType.SkipNoRelatedSource,
                    ElementId = wrapper.Id
                });
            }

            WriteResults(processResults);
        }

        private void CollectSourceSetElements(InstanceCollection? instances)
        {
            // A picked source short-circuits the scan: the set is that single element, or empty
            // when it could not be resolved.
            bool hasPickedElement = TryGetPickedSourceElement(out var pickedSourceElement);

            _sourceSetElements = hasPickedElement
                ? pickedSourceElement == null
                    ? new List<ElementWrapper>()
                    : new List<ElementWrapper>(1) { pickedSourceElement }
                : (instances?.ToElementWrapperList() ?? new List<ElementWrapper>())
                  .Where(w =>
                      w.Element is { Category: not null } element &&
                      PassSourcePreFilter(element) &&
                      _sourceElementFilter.IsMatch(element))
                  .ToList();

            // An empty source set aborts the rule with an exception caught in Process; the message
            // depends on whether a single element was picked or the whole document was searched.
            if (_sourceSetElements.Count == 0)
                throw new Exception(hasPickedElement || Interop.CurrentConfiguration.SelectionMode == SelectionMode.Document
                    ? Language.GetItem("err65")
                    : Language.GetItem("err71"));

            _sourceSetIds = new HashSet<string>(_sourceSetElements.Select(e => e.SpecialId));

            // Without a source key every source matches every target, so no index is built.
            if (_sourceGroupKeyExpression.IsEmpty)
                return;

            _sourceSetElementsByKey =
                new Dictionary<string, List<ElementWrapper>>();

            foreach (var sourceElement in _sourceSetElements)
            {
                string key;

                try
                {
                    // Source keys are computed from the source element alone; the target reader is
                    // null.
                    key = _sourceGroupKeyExpression.GetKey(sourceElement.GetParameterValue, null);
                }
                catch (Exception exception)
                {
                    // A key that fails to evaluate is reported against that source element, which
                    // is then left out of the index.
                    WriteKeyException(exception, sourceElement.Id);
                    continue;
                }

                // Sources with an empty key are not indexed and so can never match a target.
                if (string.IsNullOrEmpty(key))
                    continue;

                if (!_sourceSetElementsByKey.TryGetValue(key, out var elementsByKey))
                {
                    elementsByKey = new List<ElementWrapper>();
                    _sourceSetElementsByKey.Add(key, elementsByKey);
                }

                elementsByKey.Add(sourceElement);
            }
        }

        private bool TryGetPickedSourceElement(out ElementWrapper? pickedSourceElement)
        {
            pickedSourceElement = null;

            // The shortcut applies only to non-key-join rules whose source filter has exactly one
            // equality condition, on the parameter named ID.
            if (_isKeyJoinStrategy ||
                _sourceElementFilter.EqualityParameters.Count != 1 ||
                _sourceElementFilter.EqualityParameters[0].Name != "ID")
            {
                return false;
            }

            // Returning true with no element marks a picked id that is not a number, for example
            // "12a"; the caller then builds an empty source set and the rule fails.
            if (!long.TryParse(_sourceElementFilter.EqualityParameters[0].Values.FirstOrDefault(), out long intValue))
                return true;

            // The id is looked up in the active document and narrowed to int for the ElementId
            // constructor. The element is used only if it has a category, lies in the active
            // design option and passes the source pre-filter and filter.
            var document = ModPlus.UiApplication.ActiveUIDocument.Document;
            var element = document.GetElement(new ElementId((int)intValue));
            if (element is { Category: not null } &&
                SelectionService.IsInActiveDesignOption(element) &&
                PassSourcePreFilter(element) &&
                _sourceElementFilter.IsMatch(element))
            {
                pickedSourceElement = new ElementWrapper(element);
            }

            return true;
        }


        /// <summary>
        /// Successful Set results of all rules, in order of arrival, waiting for
        /// FlushSuccessResults.
        /// </summary>
        private readonly List<PendingResult> _pendingResults = new List<PendingResult>();

        /// <summary>
        /// The same pending results indexed by element id, so the failure handler can find those
        /// belonging to failing elements.
        /// </summary>
        private readonly Dictionary<ElementId, List<PendingResult>> _pendingResultsByElement =
            new Dictionary<ElementId, List<PendingResult>>();

        /// <summary>
        /// Removes all pending successes for elements that Revit has failed
        /// after the modification — their final result is the error
        /// </summary>
        private void ApplicationOnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            // Only errors count: warnings are skipped in the loop and deleted from the accessor at
            // the end.
            var failureMessages = e.GetFailuresAccessor().GetFailureMessages();
            if (!failureMessages.Any())
                return;

            foreach (var failureMessage in failureMessages)
            {
                if (failureMessage.GetSeverity() == FailureSeverity.Warning)
                    continue;

                string reason = ProcessResultMessages.NotProcessed(failureMessage.GetDescriptionText());

                foreach (var elementId in failureMessage.GetFailingElementIds())
                {
                    // Elements without pending results are ignored. For the rest, each pending
                    // result gets a failure event with Revit's description and is marked resolved,
                    // so FlushSuccessResults skips it.
                    if (!_pendingResultsByElement.TryGetValue(elementId, out var byElement))
                        continue;

                    foreach (var pending in byElement)
                    {
                        pending.RuleReport.AddEvent(pending.Result, reason, EventType.Failed);
                        pending.IsResolved = true;
                    }

                    // Removing the entry keeps a later failure for the same element from adding a
                    // second failure event.
                    _pendingResultsByElement.Remove(elementId);
                }
            }

            e.GetFailuresAccessor().DeleteAllWarnings();
            // Processing continues once the warnings are removed.
            e.SetProcessingResult(FailureProcessingResult.Continue);
        }

        /// <summary>
        /// Self, Types, Families and Materials pair the element with no source; only Families
        /// processes elements when both target filters are empty.
        /// </summary>
        private void Process_Self(ElementWrapper wrapper) => ProcessSelfCommon(wrapper, false);

        private void Process_Types(ElementWrapper wrapper)
        {
            if (wrapper.Is<ElementType>())
                ProcessSelfCommon(wrapper, false);
        }

        private void Process_Families(ElementWrapper wrapper)
        {
            if (wrapper.Is<FamilyInstance>())
                ProcessSelfCommon(wrapper, true);
        }

        /// <summary>
        /// The relation strategies below pass the element as source and a related collection as
        /// targets to ProcessChildrenCommon.
        /// </summary>
        private void Process_InHost(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.HostChildren);

        private void Process_InGroup(ElementWrapper wrapper)
        {
            if (!(wrapper.Element is Group))
                return;

            ProcessChildrenCommon(wrapper, wrapper.GetMembers());
        }

        private void Process_InAssembly(ElementWrapper wrapper)
        {
            if (wrapper.Element is not AssemblyInstance)
                return;

            ProcessChildrenCommon(wrapper, wrapper.GetMembers());
        }

        private void Process_InRoom(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.RoomChildren);

        private void Process_InSpace(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.SpaceChildren);

        private void Process_InMass(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.MassChildren);

        private void Process_InSolid(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.SolidChildren);

        /// <summary>
        /// Touching solids are parents: the element is the target and every touching element is a
        /// possible source. With the configuration option set, several matching sources are
        /// narrowed to the one with the largest contact area.
        /// </summary>
        private void Process_SolidTouch(ElementWrapper wrapper) => ProcessParentsCommon(
            wrapper,
            wrapper.Parents.TouchWith,
            Interop.CurrentConfiguration.SolidTouchLargestContactOnly ? SelectLargestContact : null);

        private void Process_RoomBoundaries(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.RoomBoundaries);

        private void Process_RoomOpenings(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.RoomOpenings);

        private void Process_RoomFinishing(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.RoomFinishing);

        /// <summary>
        /// The connection acts as the source; it must have subelements and pass the source
        /// pre-filter and filter before any subelement is considered.
        /// </summary>
        private void Process_ConnectionSubElements(ConnectionWrapper connection)
        {
            if (connection.Element == null)
                return;

            if (!connection.SubElements.Any())
                return;

            if (!PassSourcePreFilter(connection.Element))
                return;

            if (!_isEmptySourceFilter && !_sourceElementFilter.IsMatch(connection.Element))
                return;

            foreach (var subelement in connection.SubElements.Where(s => s.SubElement != null))
            {
                // Subelements without a category id or outside the rule's target categories are
                // skipped.
                if (subelement.CategoryId == null || !subelement.IsAnyOf(_targetCategories))
                    continue;

                _subelementPairHandler(connection, subelement);
            }
        }

        private void Process_NestedFamilies(ElementWrapper wrapper)
        {
            var element = wrapper.Element;
            // Nested families are taken from family instances and railings only.
            if (!(element is FamilyInstance || element is Railing))
                return;

            ProcessChildrenCommon(wrapper, wrapper.Children.NestedFamilies);
        }

        private void Process_MepInsulation(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.GetInsulation());

        private void Process_RebarInSystem(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.GetRebarsInSystem());

        private void Process_Materials(ElementWrapper material) => ProcessSelfCommon(material, false);

        /// <summary>
        /// Elements of an MEP system are extended with their insulation. Once any element has
        /// insulation, a set is built from all elements and each insulation is added; for example 3
        /// pipes with 2 insulations give 5 targets. With no insulation the original collection is
        /// used.
        /// </summary>
        private void Process_InMEPSystem(ElementWrapper wrapper)
        {
            var elements = wrapper.Children.ElementsInMepSystem;
            if (elements.Count == 0)
                return;

            HashSet<ElementWrapper>? withInsulation = null;

            foreach (var element in elements)
            {
                var insulation = element.GetInsulation();
                if (insulation.Count == 0)
                    continue;

                withInsulation ??= new HashSet<ElementWrapper>(elements);
                withInsulation.UnionWith(insulation);
            }

            ProcessChildrenCommon(wrapper, withInsulation ?? elements);
        }

        private void Process_CurtainWallComponents(ElementWrapper wrapper)
        {
            // Mullions and panels are merged into one target set; UnionWith adds the panels to the
            // mullion set returned here.
            var components = wrapper.GetMullions();
            components.UnionWith(wrapper.GetPanels());
            ProcessChildrenCommon(wrapper, components);
        }

        private void Process_BySourceSet(ElementWrapper wrapper)
        {
            if (wrapper.Element == null)
                return;

            // Outside key joins, a target that is itself a source candidate is not processed as a
            // target.
            if (!_isKeyJoinStrategy && _sourceSetIds.Contains(wrapper.SpecialId))
                return;

            if (!PassTargetPreFilter(wrapper.Element))
                return;

            if (!_isEmptyTargetFilter && !_targetElementFilter.IsMatch(wrapper.Element))
                return;

            IReadOnlyList<ElementWrapper> sourceElements;

            try
            {
                // A target key that fails to evaluate is reported on the target, and the target is
                // skipped.
                sourceElements = GetMatchedSourceElements(wrapper);
            }
            catch (Exception exception)
            {
                WriteKeyException(exception, wrapper.Id);
                return;
            }

            // With an index, a target whose key finds no sources is reported as
            // SkipNoMatchedSource. Without an index the list cannot be empty, because
            // CollectSourceSetElements throws on an empty set.
            if (sourceElements.Count == 0 && _sourceSetElementsByKey != null)
            {
                WriteResults(new[]
                {
                    new ExpressionProcessResult
                    {
                        Type = ProcessResultType.SkipNoMatchedSource,
                        ElementId = wrapper.Id
                    }
                });
                return;
            }

            // Each matched source gives one pair, except a source that is the target itself.
            foreach (var sourceElement in sourceElements)
            {
                if (sourceElement.SpecialId == wrapper.SpecialId)
                    continue;

                _pairHandler(sourceElement, wrapper);
            }
        }

        private void Process_Parts(ElementWrapper wrapper)
        {
            if (!PassTargetPreFilter(wrapper.Element))
                return;

            if (!_isEmptyTargetFilter && !_targetElementFilter.IsMatch(wrapper.Element))
                return;

            // A part takes its first source element as its only source; a part with none aborts
            // the rule through the exception caught in Process.
            var sourceElement = wrapper.Parents.SourceElements.FirstOrDefault();
            if (sourceElement == null)
                throw new Exception("Filed determinate source element of Part");

            // The part's source must also pass the source pre-filter and filter, or the part is
            // skipped without a result.
            if (!PassSourcePreFilter(sourceElement.Element))
                return;

            if (!_isEmptySourceFilter && !_sourceElementFilter.IsMatch(sourceElement.Element))
                return;

            _pairHandler(sourceElement, wrapper);
        }

        private void Process_ViewSpecific(ElementWrapper wrapper) => ProcessChildrenCommon(wrapper, wrapper.Children.ViewSpecificElements);

        private void Process_StairComponents(ElementWrapper wrapper)
        {
            if (!(wrapper.Element is Stairs))
                return;

            ProcessChildrenCommon(wrapper, wrapper.GetStairComponents());
        }

        private void Process_RebarCouplers(ElementWrapper wrapper)
        {
            if (!(wrapper.Element is Autodesk.Revit.DB.Structure.RebarCoupler))
                return;

            ProcessChildrenCommon(wrapper, wrapper.GetCoupledRebars());
        }

        private void Process_LevelViews(ElementWrapper wrapper)
        {
            if (!(wrapper.Element is Level))
                return;

            ProcessChildrenCommon(wrapper, wrapper.GetLevelViews());
        }

        private void Process_OnLevel(InstanceCollection instances)
        {
            var levels = instances.Levels;
            if (levels.Count == 0)
                return;

            // Levels are indexed by document and element id, so an element matches a level only
            // within its own document.
            var levelsBySpecialId = new Dictionary<(DBDocument Document, ElementId Id), ElementWrapper>();
            foreach (var level in levels)
                levelsBySpecialId[(level.Document, level.Id)] = level;

            var levelsElements = new Dictionary<ElementWrapper, List<ElementWrapper>>();
            // Elements without a level, with a level absent from the collection, or that are the
            // level itself are skipped.
            foreach (var wrapper in instances.ToElementWrapperList())
            {
                if (wrapper.Element == null)
                    continue;

                var elementLevelId = wrapper.GetLevelId();
                if (elementLevelId == ElementId.InvalidElementId)
                    continue;

                if (!levelsBySpecialId.TryGetValue((wrapper.Document, elementLevelId), out var level))
                    continue;

                if (level.Equals(wrapper))
                    continue;

                if (!levelsElements.TryGetValue(level, out var onLevel))
                {
                    onLevel = new List<ElementWrapper>();
                    levelsElements.Add(level, onLevel);
                }

                onLevel.Add(wrapper);
            }

            // Levels are processed in collection order, each as the source of the elements placed
            // on it.
            foreach (var level in levels)
            {
                if (levelsElements.TryGetValue(level, out var onLevel))
                    ProcessChildrenCommon(level, onLevel);
            }
        }

        /// <summary>
        /// skipEmptyFilter is true only for Families; the other self strategies do nothing when
        /// both target filters are empty.
        /// </summary>
        private void ProcessSelfCommon(ElementWrapper wrapper, bool skipEmptyFilter)
        {
            if (wrapper.Element == null)
                return;

            if (!skipEmptyFilter && _isEmptyTargetFilter && _isEmptyTargetPreFilter)
                return;

            if (!PassTargetPreFilter(wrapper.Element))
                return;

            if (!_isEmptyTargetFilter && !_targetElementFilter.IsMatch(wrapper.Element))
                return;

            _pairHandler(null, wrapper);
        }

        /// <summary>
        /// Children are targets. The parent must pass the source pre-filter and filter once, and
        /// each child must pass the target pre-filter and filter.
        /// </summary>
        private void ProcessChildrenCommon(ElementWrapper wrapper, ICollection<ElementWrapper> children)
        {
            if (wrapper.Element == null)
                return;

            if (children.Count == 0)
                return;

            if (!PassSourcePreFilter(wrapper.Element))
                return;

            if (!_isEmptySourceFilter && !_sourceElementFilter.IsMatch(wrapper.Element))
                return;

            foreach (var child in children.Where(c => c.Element != null))
            {
                if (!PassTargetPreFilter(child.Element))
                    continue;

                if (!_isEmptyTargetFilter && !_targetElementFilter.IsMatch(child.Element))
                    continue;

                _pairHandler(wrapper, child);
            }
        }

        /// <summary>
        /// Mirror of ProcessChildrenCommon: the element is the target and the parents are candidate
        /// sources.
        /// </summary>
        private void ProcessParentsCommon(
            ElementWrapper wrapper,
            ICollection<ElementWrapper> parents,
            Func<ElementWrapper, List<ElementWrapper>, ElementWrapper> selectParent = null)
        {
            if (wrapper.Element == null)
                return;

            if (parents.Count == 0)
                return;

            if (!PassTargetPreFilter(wrapper.Element))
                return;

            if (!_isEmptyTargetFilter && !_targetElementFilter.IsMatch(wrapper.Element))
                return;

            // Without a selector multiple matched sources yield one pair per source (default behaviour)
            var matchedParents = selectParent == null ? null : new List<ElementWrapper>();

            foreach (var parent in parents.Where(p => p.Element != null))
            {
                if (!PassSourcePreFilter(parent.Element))
                    continue;

                if (!_isEmptySourceFilter && !_sourceElementFilter.IsMatch(parent.Element))
                    continue;

                if (matchedParents != null)
                    matchedParents.Add(parent);
                else
                    _pairHandler(parent, wrapper);
            }

            // One matched parent is paired directly; the selector is called only for two or more.
            if (matchedParents is { Count: > 0 })
                _pairHandler(matchedParents.Count == 1 ? matchedParents[0] : selectParent(wrapper, matchedParents), wrapper);
        }

        /// <summary>
        /// Picks the candidate with the largest contact area, using the solid touch tolerance.
        /// Areas within 1e-06 count as equal and the smaller SpecialId by ordinal comparison wins.
        /// For example, 2.0 on id "B" and 2.0000005 on id "A" tie, so "A" is chosen, while 2.1
        /// would beat both.
        /// </summary>
        private static ElementWrapper SelectLargestContact(ElementWrapper target, List<ElementWrapper> candidates)
        {
            double tolerance = InstanceRelationsService.GetSolidTouchTolerance();
            ElementWrapper best = null;
            double bestArea = 0;

            foreach (var candidate in candidates)
            {
                double area = target.GetContactArea(candidate, tolerance);

                bool takeCandidate = best == null
                                     || area > bestArea + 1e-06
                                     || Math.Abs(area - bestArea) <= 1e-06 &&
                                     string.CompareOrdinal(candidate.SpecialId, best.SpecialId) < 0; // deterministic tie: smallest Id

                if (!takeCandidate)
                    continue;

                best = candidate;
                bestArea = area;
            }

            return best;
        }

        /// <summary>
        /// A missing source gives a null source reader and a null SourceId, so keys and sort values
        /// are computed from the target alone.
        /// </summary>
        private void CollectPair(ElementWrapper sourceElement, ElementWrapper targetElement)
        {
            // Keys are evaluated now: the expression does not know about grouping,
            // so both values are resolved here and the group receives computed strings only
            Func<string, bool, string> sourceReader =
                sourceElement != null ? sourceElement.GetParameterValue : null;
            Func<string, bool, string> targetReader = targetElement.GetParameterValue;

            AddPairToGroup(
                () => new GroupPair
                {
                    SourceElement = sourceElement,
                    TargetElement = targetElement,
                    SourceId = sourceElement?.SpecialId,
                    TargetId = targetElement.SpecialId,
                    SourceSortValue = _sourceGroupKeyExpression.GetSortValue(sourceReader, targetReader),
                    TargetSortValue = _targetGroupKeyExpression.GetSortValue(sourceReader, targetReader)
                },
                sourceReader,
                targetReader,
                targetElement.Id);
        }

        /// <summary>
        /// Subelement pairs get a target id made of the connection id, a tilde and a counter. For
        /// example, if two pairs were grouped earlier in this rule, the next one ends in "~2". The
        /// counter advances only when a pair is actually created.
        /// </summary>
        private void CollectSubelementPair(ConnectionWrapper connection, SubelementWrapper subelement)
        {
            Func<string, bool, string> sourceReader = connection.GetParameterValue;
            Func<string, bool, string> targetReader = subelement.GetParameterValue;

            AddPairToGroup(
                () => new GroupPair
                {
                    Connection = connection,
                    Subelement = subelement,
                    SourceId = connection.SpecialId,
                    TargetId = string.Format("{0}~{1}", connection.SpecialId, _subelementPairCounter++),
                    SourceSortValue = _sourceGroupKeyExpression.GetSortValue(sourceReader, targetReader),
                    TargetSortValue = _targetGroupKeyExpression.GetSortValue(sourceReader, targetReader)
                },
                sourceReader,
                targetReader,
                connection.Id);
        }

        /// <summary>
        /// The pair is built only after the key resolves to non-null, so sort values and the
        /// subelement counter are not evaluated for pairs that are skipped.
        /// </summary>
        private void AddPairToGroup(
            Func<GroupPair> createPair,
            Func<string, bool, string> sourceReader,
            Func<string, bool, string> targetReader,
            ElementId reportElementId)
        {
            string groupKey;
            string displayValue;
            GroupPair pair = null;

            try
            {
                groupKey = ResolveGroupKey(sourceReader, targetReader, out displayValue);

                if (groupKey != null)
                    pair = createPair();
            }
            catch (Exception exception)
            {
                // Any exception from key resolution or pair creation is reported against the given
                // element, and the pair is dropped.
                WriteKeyException(exception, reportElementId);
                return;
            }

            // A null key means the defined key evaluated empty; the pair is reported as
            // SkipEmptyGroupKey instead of being grouped.
            if (groupKey == null)
            {
                WriteResults(new[]
                {
                    new ExpressionProcessResult
                    {
                        Type = ProcessResultType.SkipEmptyGroupKey,
                        ElementId = reportElementId
                    }
                });
                return;
            }

            // The first pair with a key creates the group and fixes its display value; later pairs
            // with the same key join it.
            if (!_groups.TryGetValue(groupKey, out var group))
            {
                group = new GroupContext(groupKey, _sourceGroupKeyExpression.GroupKey, _targetGroupKeyExpression.GroupKey)
                {
                    DisplayValue = displayValue
                };
                _groups.Add(groupKey, group);
            }

            group.Add(pair);
        }

        /// <returns>The group identity, or null when the contextual key evaluates to empty</returns>
        private string ResolveGroupKey(
            Func<string, bool, string> sourceReader,
            Func<string, bool, string> targetReader,
            out string displayValue)
        {
            // The target key wins when defined
            if (!_targetGroupKeyExpression.IsEmpty)
            {
                // The source key is consulted only when no target key is defined; in both cases an
                // empty result becomes null.
                string key = _targetGroupKeyExpression.GetKey(sourceReader, targetReader, out displayValue);
                return string.IsNullOrEmpty(key) ? null : key;
            }

            if (!_sourceGroupKeyExpression.IsEmpty)
            {
                string key = _sourceGroupKeyExpression.GetKey(sourceReader, targetReader, out displayValue);
                return string.IsNullOrEmpty(key) ? null : key;
            }

            // Group key is not defined — all pairs collapse into one context without a displayed value
            displayValue = string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Key evaluation errors are written as Exception results, so they show up at once as rule
        /// events.
        /// </summary>
        private void WriteKeyException(Exception exception, ElementId elementId)
        {
            WriteResults(new[]
            {
                new ExpressionProcessResult
                {
                    Type = ProcessResultType.Exception,
                    ExceptionMessage = exception.Message,
                    ElementId = elementId
                }
            });
        }

        private void WriteGroups()
        {
            // Each pair is processed with its complete group context
            foreach (var group in _groups.Values)
            {
                // The formula service sees the current group and pair while each pair is
                // processed. Both are cleared afterwards, so later results carry no group key.
                _formulaProcessingService.CurrentGroup = group;

                foreach (var pair in group.Pairs)
                {
                    _formulaProcessingService.CurrentPair = pair;

                    if (pair.IsSubelementPair)
                        ProcessSubelementPair(pair.Connection, pair.Subelement);
                    else
                        ProcessPair(pair.SourceElement, pair.TargetElement);
                }
            }

            _formulaProcessingService.CurrentGroup = null;
            _formulaProcessingService.CurrentPair = null;
            _groups.Clear();
        }

        /// <summary>
        /// Without an index all source-set elements are returned. Otherwise the target key is
        /// evaluated from the target alone and looked up; an empty or unknown key returns an empty
        /// list.
        /// </summary>
        private IReadOnlyList<ElementWrapper> GetMatchedSourceElements(ElementWrapper targetElement)
        {
            if (_sourceSetElementsByKey == null)
                return _sourceSetElements;

            string targetKey = _targetGroupKeyExpression.IsEmpty
                ? string.Empty
                : _targetGroupKeyExpression.GetKey(null, targetElement.GetParameterValue);

            return !string.IsNullOrEmpty(targetKey) && _sourceSetElementsByKey.TryGetValue(targetKey, out var matched)
                ? matched
                : new List<ElementWrapper>();
        }

        /// <summary>
        /// Results of both pair kinds go through WriteResults, which defers successful sets and
        /// reports everything else at once.
        /// </summary>
        private void ProcessPair(ElementWrapper sourceElement, ElementWrapper targetElement) =>
            WriteResults(_formulaProcessingService.Process(sourceElement, targetElement));

        private void ProcessSubelementPair(ConnectionWrapper connection, SubelementWrapper subelement) =>
            WriteResults(_formulaProcessingService.Process(connection, subelement));

        private void WriteToSource(ElementWrapperLight wrapper)
        {
            if (wrapper.Element == null)
                return;

            // Parameters are refreshed first when the element's type changed, so the lookups below
            // see current parameters.
            wrapper.RefreshParametersIfTypeChanged();

            foreach (var toSourceDataBase in wrapper.WriteBackDataItems)
            {
                // Each write-back item yields exactly one result: EditedByOtherUser when another
                // user edits the element, TargetParameterNotFound when the named parameter is
                // missing, otherwise the outcome of the set or an Exception.
                Action<Func<string>, WriteBackData> setToParameterFunc = (getValueAction, toSourceDataBase) =>
                {
                    var result = new ExpressionProcessResult
                    {
                        ElementId = wrapper.Id,
                        ExpressionPosition = toSourceDataBase.Expression.PositionInFormula,
                        ExpressionValue = toSourceDataBase.Expression.ToString(),
                        ConditionOperator = toSourceDataBase.Expression.ConditionOperator
                    };

                    if (!string.IsNullOrEmpty(wrapper.EditedBy))
                    {
                        result.ParameterToSetName = wrapper.EditedBy;
                        result.Type = ProcessResultType.EditedByOtherUser;
                    }
                    else
                    {
                        var parameter = wrapper.GetParameter(toSourceDataBase.Parameter);
                        if (parameter != null)
                        {
                            result.ParameterToSetName = parameter.Name;
                            result.CurrentParameterValue = parameter.Value;

                            try
                            {
                                // The aggregated value is computed inside the try, so an
                                // aggregation error is reported as an Exception result.
                                result.ValueToSet = getValueAction();
                                // ForWrite chooses between an element parameter and a subelement
                                // parameter; only the element-parameter overload receives the
                                // wrapper.
                                switch (parameter.ForWrite())
                                {
                                    case ParameterWrapper parameterWrapper:
                                        result.Type = _setParameterService.Set(parameterWrapper, result.ValueToSet, toSourceDataBase.Expression, wrapper);
                                        break;
                                    case SubelementParameterWrapper subelementParameter:
                                        result.Type = _setParameterService.Set(subelementParameter, result.ValueToSet, toSourceDataBase.Expression);
                                        break;
                                }
                            }
                            catch (Exception exception)
                            {
                                result.Type = ProcessResultType.Exception;
                                result.ExceptionMessage = exception.Message;
                            }
                        }
                        else
                        {
                            result.ParameterToSetName = toSourceDataBase.Parameter;
                            result.ValueToSet = string.Empty;
                            result.Type = ProcessResultType.TargetParameterNotFound;
                        }
                    }

                    WriteResults(new[] { result });
                };

                // Aggregation combines the collected values using the item's function, separator,
                // distinct and sort settings, and compares strings ordinally.
                setToParameterFunc(() => WriteBackAggregator.Aggregate(
                    toSourceDataBase.Function,
                    toSourceDataBase.Values,
                    toSourceDataBase.Separator,
                    toSourceDataBase.Distinct,
                    toSourceDataBase.Sort,
                    new OrdinalStringComparer(),
                    _languageProvider), toSourceDataBase);
            }

            // Clearing the items keeps the same values from being written again by a later flush.
            wrapper.WriteBackDataItems.Clear();
        }

        private void WriteResults(IEnumerable<ExpressionProcessResult> results)
        {
            foreach (var processResult in results)
            {
                // Every result is tagged with the current group's display value, which WriteGroups
                // sets and then clears.
                processResult.GroupKey = _formulaProcessingService?.CurrentGroup?.DisplayValue;

                switch (processResult.Type)
                {
                    // Successful sets wait as pending results, since a later Revit failure may
                    // still turn them into failures.
                    case ProcessResultType.Set:
                        AddPendingResult(processResult);
                        break;

                    // SetToSource and SkipRepeatedSourceAssignment produce no event.
                    case ProcessResultType.SetToSource:
                        break;

                    case ProcessResultType.SkipRepeatedSourceAssignment:
                        break;

                    // Everything else is reported immediately, with the message and event type
                    // chosen by ProcessResultMessages.
                    default:
                        var (message, eventType) = ProcessResultMessages.Get(processResult);
                        _currentRuleReport.AddEvent(processResult, WithGroupKey(message, processResult), eventType);
                        break;
                }
            }
        }

        /// <summary>
        /// Appends the localized group label and key in brackets; for example, message "Done" with
        /// key "L1" becomes "Done [&lt;label&gt;: L1]". An empty or null key leaves the message
        /// unchanged.
        /// </summary>
        private static string WithGroupKey(string message, ExpressionProcessResult result) =>
            string.IsNullOrEmpty(result.GroupKey) ? message : message + " [" + Language.GetCommonItem("group") + ": " + result.GroupKey + "]";

        /// <summary>
        /// A pending result is stored in arrival order and also under its element id; several
        /// results for the same element share one list.
        /// </summary>
        private void AddPendingResult(ExpressionProcessResult result)
        {
            var pending = new PendingResult(result, _currentRuleReport);
            _pendingResults.Add(pending);

            if (!_pendingResultsByElement.TryGetValue(result.ElementId, out var byElement))
            {
                byElement = new List<PendingResult>();
                _pendingResultsByElement.Add(result.ElementId, byElement);
            }

            byElement.Add(pending);
        }

        private void InvokeInTransaction(Action action)
        {
            // A per-rule transaction is opened only when state is being changed and the
            // configuration commits after each rule. Failures raised on Commit reach
            // ApplicationOnFailuresProcessing while this rule's pending results are still
            // unresolved.
            if (!_checkState && Interop.CurrentConfiguration.CommitAfter == CommitAfter.ProcessRule)
            {
                using (var t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document, "Process Rule"))
                {
                    t.Start();
                    // If the action throws, Commit is skipped and the transaction is disposed
                    // uncommitted; the exception propagates to Process.
                    action();
                    t.Commit();
                }
            }
            else
            {
                // Otherwise the action runs without its own transaction
                action();
            }
        }

        /// <summary>
        /// Pairs a successful result with the report it belongs to; IsResolved is set once the
        /// failure handler has recorded a failure for it.
        /// </summary>
        private sealed class PendingResult
        {
            public PendingResult(ExpressionProcessResult result, RuleReport ruleReport)
            {
                Result = result;
                RuleReport = ruleReport;
            }

            public ExpressionProcessResult Result { get; }
            public RuleReport RuleReport { get; }
            public bool IsResolved { get; set; }
        }
    }
}
