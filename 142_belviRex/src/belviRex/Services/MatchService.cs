/*
 * Groups Revit elements by a combination key computed from their parameters, so that source and
 * target elements sharing a key value can be paired. Enumerate walks the de-duplicated elements
 * from GetElements and sorts each into source, target or both through the rule's filters. Evaluate
 * then computes each element's key with the expression built by CreateExpressions and passes
 * either the result or the exception message to callbacks. Collect turns those callbacks into
 * per-key counts and sample names for a preview. CollectGroup keeps only the elements whose key
 * equals one target's key and builds every source–target pair, while GetSideValue computes a
 * single element's key without enumerating.
 */
namespace belviRex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using belviRex.Enums;
    using belviRex.Formula;
    using belviRex.Models;
    using belviRex.Models.Wrappers;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI.IO;
    using Autodesk.Revit.DB;

    /// <summary>Enumerates elements and computes a combination key (matching by metadata)</summary>
    internal static class MatchService
    {
        /// <summary>
        /// Maximum number of element names kept per key and side for previews; GetSample appends an
        /// ellipsis when more elements share the key.
        /// </summary>
        private const int SampleSize = 3;

        /// <summary>Collects the distribution of elements over key values</summary>
        public static MatchPreviewData Collect(
            Strategy strategy,
            Rule rule,
            MatchKey matchKey,
            bool collectFromLinks)
        {
            var data = new MatchPreviewData();
            var groups = new Dictionary<string, MatchGroupInfo>();
            var sourceSamples = new Dictionary<string, List<string>>();
            var targetSamples = new Dictionary<string, List<string>>();
            var errorGroups = new Dictionary<string, MatchGroupInfo>();
            var errorSourceSamples = new Dictionary<string, List<string>>();
            var errorTargetSamples = new Dictionary<string, List<string>>();
            // The source and target callbacks count every evaluated element, but an empty or null
            // key only raises the without-value counter, so such elements never form a group.
            Enumerate(strategy, rule, matchKey, collectFromLinks, onSource: (wrapper, key, displayValue) =>
                {
                    data.SourceTotal++;
                    if (string.IsNullOrEmpty(key))
                        data.SourceWithoutValue++;
                    else
                        Add(groups, sourceSamples, key, displayValue, wrapper, isSource: true);
                },
                onTarget: (wrapper, key, displayValue) =>
                {
                    data.TargetTotal++;
                    if (string.IsNullOrEmpty(key))
                        data.TargetWithoutValue++;
                    else
                        Add(groups, targetSamples, key, displayValue, wrapper, isSource: false);
                },
                onError: (wrapper, isSource, message) =>
                {
                    // An element whose key computation threw still counts toward its side's total
                    // and is grouped under its exception message instead of a key, with an empty
                    // display value.
                    if (isSource)
                        data.SourceTotal++;
                    else
                        data.TargetTotal++;

                    Dictionary<string, MatchGroupInfo> bucket;
                    Dictionary<string, List<string>> samples;
                    if (isSource)
                    {
                        bucket = errorGroups;
                        samples = errorSourceSamples;
                    }
                    else
                    {
                        bucket = errorGroups;
                        samples = errorTargetSamples;
                    }

                    var group = Add(bucket, samples, message, string.Empty, wrapper, isSource);
                    // Error is assigned on every call; repeated messages land in the same group,
                    // since the message is also its key.
                    group.Error = message;
                });
            // Samples are joined only after enumeration, because the final counts decide whether
            // an ellipsis is appended.
            FillSamples(groups.Values, sourceSamples, targetSamples);
            FillSamples(errorGroups.Values, errorSourceSamples, errorTargetSamples);
            var ordinal = new OrdinalStringComparer();
            // Error groups are listed first, in ordinal order of their messages.
            data.Groups.AddRange(
                errorGroups.Values.OrderBy(g => g.Key, ordinal));
            // Key groups follow: ordering by the boolean puts groups whose IsMatched is false
            // before those where it is true, then ordinal key order applies within each.
            data.Groups.AddRange(
                groups.Values.OrderBy(g => g.IsMatched).ThenBy(g => g.Key, ordinal));
            return data;
        }

        /// <summary>Collects elements registered for the target element's key value</summary>
        public static GroupContext CollectGroup(Strategy strategy, Rule rule, ElementWrapper targetElement)
        {
            var matchKey = rule.MatchKey;
            // A missing element, an empty key or a partial key all give null, matching Enumerate,
            // which yields nothing for a partial key.
            if (targetElement == null || matchKey == null || matchKey.IsEmpty || matchKey.IsPartial)
                return null;

            (var expressionSource, var expressionTarget) = CreateExpressions(strategy, rule, matchKey);
            // The target's own key defines the group; only the target getter is supplied, so the
            // target expression reads just this element.
            var groupKey =
                expressionTarget.GetKey(null, targetElement.GetParameterValue);
            if (string.IsNullOrEmpty(groupKey))
                return null;

            var sources = new List<ElementWrapper>();
            var targets = new List<ElementWrapper>();
            // Enumeration takes the link setting from the current configuration rather than from a
            // caller flag, and keys are compared with ordinal string equality.
            Enumerate(
                strategy,
                rule,
                matchKey,
                IsCollectFromLinksByConfiguration(),
                onSource: (wrapper, key, _) =>
                {
                    if (key == groupKey)
                        sources.Add(wrapper);
                },
                onTarget: (wrapper, key, _) =>
                {
                    if (key == groupKey)
                        targets.Add(wrapper);
                });
            // A group lacking elements on either side cannot form a pair, so null is returned.
            if (sources.Count == 0 || targets.Count == 0)
                return null;

            var context = new GroupContext(
                groupKey,
                matchKey.Source,
                matchKey.Target);
            // Every target is paired with every source except itself: with 2 sources and 3
            // targets, where one element is on both sides, 2 × 3 − 1 = 5 pairs result.
            foreach (var target in targets)
            {
                foreach (var source in sources)
                {
                    if (source.SpecialId == target.SpecialId)
                        continue;

                    // Both expressions receive both getters, so sort values can draw on either
                    // element of the pair.
                    Func<string, bool, string> getSource = source.GetParameterValue;
                    Func<string, bool, string> getTarget = target.GetParameterValue;
                    context.Add(new GroupPair
                    {
                        SourceElement = source,
                        TargetElement = target,
                        SourceId = source.SpecialId,
                        TargetId = target.SpecialId,
                        SourceSortValue = expressionSource.GetSortValue(getSource, getTarget),
                        TargetSortValue = expressionTarget.GetSortValue(getSource, getTarget)
                    });
                }
            }

            return context;
        }

        /// <summary>
        /// Computes the current key and error for one element.
        /// isSource selects the source or the target expression
        /// </summary>
        public static (string Key, string Error) GetSideValue(
            Strategy strategy, Rule rule, ElementWrapperLight element, bool isSource)
        {
            var matchKey = rule.MatchKey;
            // Unlike CollectGroup, a partial key is still evaluated here; an absent element or key
            // gives two empty strings.
            if (element == null || matchKey == null || matchKey.IsEmpty)
                return (string.Empty, string.Empty);

            (var expressionSource, var expressionTarget) = CreateExpressions(strategy, rule, matchKey);
            string error;
            // This GetKey overload reports its error through the out parameter, which is returned
            // alongside the key; CreateExpressions above can still throw for an invalid
            // expression.
            string key = isSource
                ? expressionSource.GetKey(element.GetParameterValue, null, out error)
                : expressionTarget.GetKey(null, element.GetParameterValue, out error);
            return (key, error);
        }

        /// <summary>
        /// Whether linked models are included in the collection — from the current configuration
        /// </summary>
        public static bool IsCollectFromLinksByConfiguration()
        {
            var configuration = Interop.CurrentConfiguration;
            // Pick mode never includes links, whatever the flag says, and with no current
            // configuration the answer is false.
            return configuration != null
                   && configuration.SelectionMode != SelectionMode.Pick
                   && configuration.CollectFromLinkedFiles;
        }

        private static void Enumerate(
            Strategy strategy,
            Rule rule,
            MatchKey matchKey,
            bool collectFromLinks,
            Action<ElementWrapper, string, string> onSource,
            Action<ElementWrapper, string, string> onTarget,
            Action<ElementWrapper, bool, string> onError = null)
        {
            // Nothing is enumerated for an empty or partial key, so the callbacks are never
            // invoked.
            if (matchKey == null || matchKey.IsEmpty || matchKey.IsPartial)
                return;

            (var expressionSource, var expressionTarget) = CreateExpressions(strategy, rule, matchKey);
            var sourceFilter = rule.GetSourceElementFilter(strategy);
            var targetFilter = rule.GetTargetElementFilter(strategy);
            var sourcePreFilter = strategy.SourceElementPreFilter;
            var targetPreFilter = strategy.TargetElementPreFilter;
            foreach (var wrapper in GetElements(strategy, rule, collectFromLinks))
            {
                var element = wrapper.Element;
                // Elements without a category are skipped before any filter runs.
                if (element == null || element.Category == null)
                    continue;

                var isSource = IsMatch(element, sourcePreFilter, sourceFilter);
                var isTarget = IsMatch(element, targetPreFilter, targetFilter);
                if (!isSource && !isTarget)
                    continue;

                // An element passing both filters is evaluated on each side and reaches both
                // callbacks.
                if (isSource)
                    Evaluate(wrapper, true, expressionSource, onSource, onError);

                if (isTarget)
                    Evaluate(wrapper, false, expressionTarget, onTarget, onError);
            }
        }

        /// <summary>
        /// Yields elements lazily from up to three sources, de-duplicating by SpecialId, so an
        /// element found twice is produced once, from its first source.
        /// </summary>
        private static IEnumerable<ElementWrapper> GetElements(Strategy strategy, Rule rule, bool collectFromLinks)
        {
            var configuration = Interop.CurrentConfiguration;
            var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
            var searchInDocument = configuration.SelectionMode == SelectionMode.Document;
            var ids = new HashSet<string>();
            foreach (var element in SelectionService.GetElementsForProcessing(searchInDocument))
            {
                var wrapper = new ElementWrapper(element);
                if (ids.Add(wrapper.SpecialId))
                    yield return wrapper;
            }

            // Outside document scope with a 3D view active, all spatial elements are added as
            // well.
            if (!searchInDocument && uiDoc.ActiveGraphicalView is View3D)
            {
                foreach (var wrapper in SelectionService.GetAllSpatialElements())
                {
                    if (ids.Add(wrapper.SpecialId))
                        yield return wrapper;
                }
            }

            if (!collectFromLinks)
                yield break;

            // Link categories are derived from the strategy and this single rule.
            var categories = SelectionService
                .GetCategoriesForCollectFromLinks(strategy, new[] { rule })
                .Distinct()
                .ToList();
            List<ElementId> linkTypeIds = null;
            // Saved link types narrow the search only when the setting is on and the saved list is
            // non-empty; otherwise null is passed.
            if (configuration.SpecifyLinkedFiles)
            {
                var savedLinkTypeIds = SelectionService.LoadSavedLinkTypeIds(uiDoc.Document);
                if (savedLinkTypeIds.Count > 0)
                    linkTypeIds = savedLinkTypeIds;
            }

            foreach (var wrapper in SelectionService.GetElementsFromLinks(categories, linkTypeIds))
            {
                if (ids.Add(wrapper.SpecialId))
                    yield return wrapper;
            }
        }

        private static (GroupKeyExpression Source, GroupKeyExpression Target) CreateExpressions(
            Strategy strategy, Rule rule, MatchKey matchKey)
        {
            // Both expressions share the rule's formula options, the strategy's source-element
            // flag and the project data.
            var configuration = rule.Formula.CreateExpressionOptions();
            var hasSourceElement = StrategyBehavior.HasSourceElement(strategy.StrategyType);
            var projectData = SelectionService.GetRevitProjectData();
            var source = new GroupKeyExpression(
                matchKey.Source, configuration, hasSourceElement, projectData);
            var target = new GroupKeyExpression(
                matchKey.Target, configuration, hasSourceElement, projectData);
            // The source expression's message takes precedence when both are invalid, and any
            // message aborts the caller with an exception.
            var message = source.InvalidMessage ?? target.InvalidMessage;
            if (!string.IsNullOrEmpty(message))
                throw new Exception(message);

            return (source, target);
        }

        private static bool IsMatch(
            Element element, ElementApplyFilter preFilter, ElementApplyFilter filter)
        {
            // A null or empty pre-filter imposes nothing, and an empty main filter accepts every
            // element that passed the pre-filter.
            if (preFilter != null && !preFilter.IsEmpty() && !preFilter.IsMatch(element))
                return false;

            return filter.IsEmpty() || filter.IsMatch(element);
        }

        /// <summary>
        /// Record an element for a combination key by side.
        /// Returns the group-key info
        /// </summary>
        private static MatchGroupInfo Add(
            Dictionary<string, MatchGroupInfo> groups,
            Dictionary<string, List<string>> samples,
            string key,
            string displayValue,
            ElementWrapper wrapper,
            bool isSource)
        {
            // The display value comes from the first element that creates the group; later
            // elements only raise a counter.
            if (!groups.TryGetValue(key, out var group))
            {
                group = new MatchGroupInfo
                {
                    Key = key,
                    DisplayValue = displayValue
                };
                groups.Add(key, group);
            }

            if (isSource)
                group.SourceCount++;
            else
                group.TargetCount++;

            if (!samples.TryGetValue(key, out var list))
            {
                list = new List<string>();
                samples.Add(key, list);
            }

            // Only the first SampleSize names per key and side are kept, in enumeration order.
            if (list.Count < SampleSize)
                list.Add(wrapper.FullName);
            return group;
        }

        private static void FillSamples(
            IEnumerable<MatchGroupInfo> groups,
            Dictionary<string, List<string>> sourceSamples,
            Dictionary<string, List<string>> targetSamples)
        {
            foreach (var group in groups)
            {
                group.SourceSample = GetSample(sourceSamples, group.Key, group.SourceCount);
                group.TargetSample = GetSample(targetSamples, group.Key, group.TargetCount);
            }
        }

        private static string GetSample(Dictionary<string, List<string>> samples, string key, int count)
        {
            if (!samples.TryGetValue(key, out var list) || list.Count == 0)
                return string.Empty;

            var result = string.Join(", ", list);
            // For example, a key with 5 source elements keeps 3 names, giving "A, B, C…"; with
            // exactly 3 elements no ellipsis is added.
            return count > list.Count ? result + "…" : result;
        }

        internal static void Evaluate(
            ElementWrapper wrapper,
            bool isSource,
            GroupKeyExpression expression,
            Action<ElementWrapper, string, string> onValue,
            Action<ElementWrapper, bool, string> onError)
        {
            string key;
            string displayValue;
            // Only exceptions thrown while computing the key are caught; the side decides which
            // getter slot receives this element.
            try
            {
                key = isSource
                    ? expression.GetKey(wrapper.GetParameterValue, null, out displayValue)
                    : expression.GetKey(null, wrapper.GetParameterValue, out displayValue);
            }
            catch (Exception e)
            {
                // With no error callback, as in CollectGroup, a failing element is silently
                // dropped.
                onError?.Invoke(wrapper, isSource, e.Message);
                return;
            }

            // The value callback runs outside the try block, so its own exceptions propagate to
            // the caller.
            onValue(wrapper, key, displayValue);
        }
    }
}
