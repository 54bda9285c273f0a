/*
 * Copies Revit parameter values between elements according to a rule set, and runs the whole
 * operation inside one transaction group. Copy stores the rule set and picks a traversal: each
 * element to itself, one sample source to many targets, host to children, family instance to
 * nested families, or group to members. Each traversal sets the shared _fromElement and _toElement
 * fields and calls ProcessCopyRules, which runs each rule in its own transaction. A rule copies
 * one parameter with storage-type conversion, joins several source values into text, or builds an
 * arithmetic expression that NCalc evaluates. Outcomes go to the result service, keyed by element
 * ids. A failures-processing handler, attached only while the group runs, reads the shared fields
 * to replace the last entry when a commit reports a failure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using mprCopyParameterValues.Abstractions;
using mprCopyParameterValues.Enums;
using mprCopyParameterValues.ViewModels;
using mprCopyParameterValues.ViewModels.CopyRules;
using mprCopyParameterValues.ViewModels.Patterns;
using mprCopyParameterValues.ViewModels.ProcessVariants;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using NCalc;
using ModPlusAPI.Enums;

namespace mprCopyParameterValues.Services
{
    /// <summary>
    /// Service for copy param values
    /// </summary>
    public class CopyParametersValuesService
    {
        /// <summary>
        /// Supplies the active document. Methods re-read ActiveUIDocument.Document on each call
        /// rather than caching a document.
        /// </summary>
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Used only to look up the plugin's localized name for the transaction group.
        /// </summary>
        private readonly ModPlusConnector _connector;
        /// <summary>
        /// Collects success, warning and error entries during a run. InvokeInTransactionGroup shows
        /// them once after the group finishes, and the failures handler can remove and replace the
        /// latest entry.
        /// </summary>
        private readonly ModPlusAPI.Services.ResultService _resultService;
        /// <summary>
        /// Resolves child elements, nested families and group members for the hierarchical
        /// traversals.
        /// </summary>
        private readonly ElementsSelectionService _elementsSelectionService;

        /// <summary>
        /// Set by Copy before any traversal runs. All other methods read the elements, rules and
        /// the OverwriteExistingValues and TryConvertBetweenStorageTypes flags from here.
        /// </summary>
        private CopyRuleSet _copyRuleSet;

        /// <summary>
        /// The current source and target pair. The traversals reassign these before each
        /// ProcessCopyRules call, and the copy methods and the failures handler read them; the
        /// handler has no other way to learn which pair was being written.
        /// </summary>
        private Element _fromElement;
        private Element _toElement;

        /// <summary>
        /// Patterns of the rule in progress, set by ProcessCopyRules before the rule runs so the
        /// failures handler can name them. The composite and arithmetic cases set only the target
        /// pattern.
        /// </summary>
        private ParameterNamePattern _fromParameterNamePattern;
        private ParameterNamePattern _toParameterNamePattern;
        /// <summary>
        /// Tells the failures handler which message layout to use for the rule whose transaction is
        /// committing.
        /// </summary>
        private WhatCopy _whatCopy;

        /// <summary> Service for copy param values </summary>
        public CopyParametersValuesService(
            UIApplication uiApplication,
            ModPlusConnector connector,
            ModPlusAPI.Services.ResultService resultService,
            ElementsSelectionService elementsSelectionService)
        {
            _uiApplication = uiApplication;
            _connector = connector;
            _resultService = resultService;
            _elementsSelectionService = elementsSelectionService;
        }

        /// <summary> Copy values </summary>
        public void Copy(IProcessVariant processVariant)
        {
            // Must be stored before the switch, because the traversal delegates take no arguments
            // and read the rule set from this field.
            _copyRuleSet = processVariant.RuleSet;
            // Dispatch is by runtime type. A variant that matches no case does nothing: no
            // transaction group is opened and no result list is shown.
            switch (processVariant)
            {
                case SelfCopyProcessVariant _:
                    InvokeInTransactionGroup(SelfCopy);
                    break;
                case SourceToTargetsCopyProcessVariant _:
                    InvokeInTransactionGroup(SourceToTargetCopy);
                    break;
                case HostToChildrenCopyProcessVariant _:
                    InvokeInTransactionGroup(HostToChildrenCopy);
                    break;
                case ParentToNestedFamilyCopyProcessVariant _:
                    InvokeInTransactionGroup(ParentToNestedFamilyCopy);
                    break;
                case GroupToChildrenCopyProcessVariant _:
                    InvokeInTransactionGroup(GroupToChildrenCopy);
                    break;
            }
        }

        /// <summary> Invoke action in transaction group </summary>
        private void InvokeInTransactionGroup(Action action)
        {
            var doc = _uiApplication.ActiveUIDocument.Document;
            // Falls back to a fixed name when the localized name is null or empty, so the group
            // always has a non-empty name.
            var groupName = Language.GetPluginLocalName(_connector);
            if (string.IsNullOrEmpty(groupName))
                groupName = "Copy parameters values";
            // The handler is attached only for this run and detached in finally. An exception from
            // the action therefore does not leave it subscribed to every later commit in the
            // application.
            _uiApplication.Application.FailuresProcessing += ApplicationOnFailuresProcessing;
            try
            {
                using (var transactionGroup = new TransactionGroup(doc, groupName))
                {
                    // The rules' transactions started inside the action commit within this group,
                    // and Assimilate merges them into one undo entry for the whole run.
                    transactionGroup.Start();

                    action.Invoke();

                    transactionGroup.Assimilate();
                }
            }
            finally
            {
                _uiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
            }

            // Reached only when the action returns normally; an exception that escapes the group
            // skips the result display.
            _resultService.ShowByType(ModPlus.GetRevitWindowHandle(), null, "; ");
        }

        /// <summary> Self copy </summary>
        private void SelfCopy()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;

            // Source and target are the same element, so rules copy between parameters of one
            // element. A failure is logged against that element and the loop moves on to the next
            // one.
            foreach (var element in _copyRuleSet.ProcessedElements)
            {
                _fromElement = element;
                _toElement = element;

                try
                {
                    ProcessCopyRules(doc);
                }
                catch (Exception exception)
                {
                    _resultService.Add(
                        exception.Message,
                        element.Id.IntegerValue.ToString(),
                        ResultItemType.Critical);
                }
            }
        }

        /// <summary> Source to target </summary>
        private void SourceToTargetCopy()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;

            // The sample source is read once, and every processed element receives values from it.
            // If the sample is also in ProcessedElements, it is written from itself.
            _fromElement = _copyRuleSet.SampleSourceElement.Element;

            foreach (var element in _copyRuleSet.ProcessedElements)
            {
                _toElement = element;

                try
                {
                    ProcessCopyRules(doc);
                }
                catch (Exception exception)
                {
                    // Logged against the target element, because the source is the same for every
                    // iteration.
                    _resultService.Add(
                        exception.Message,
                        element.Id.IntegerValue.ToString(),
                        ResultItemType.Critical);
                }
            }
        }

        /// <summary> Host to children </summary>
        private void HostToChildrenCopy()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;

            foreach (var element in _copyRuleSet.ProcessedElements)
            {
                // Only host objects are treated as having children here. Any other element gets an
                // error entry and is skipped without changing _fromElement.
                if (!(element is HostObject))
                {
                    _resultService.Add(
                        Language.GetItem("msg1"),
                        element.Id.IntegerValue.ToString(),
                        ResultItemType.Error);
                    continue;
                }

                _fromElement = element;
                // Set to true once ProcessCopyRules returns for at least one child. It stays false
                // when there are no children or every call threw, and then one critical entry is
                // added for the host.
                var anyApply = false;

                // Children come from the selection service, which is given the rule set's
                // additional elements. Each child becomes the target in turn while the host stays
                // the source.
                foreach (var childElement in _elementsSelectionService.GetChildElements(element, _copyRuleSet.AdditionalElements))
                {
                    _toElement = childElement;
                    try
                    {
                        ProcessCopyRules(doc);
                        anyApply = true;
                    }
                    catch (Exception exception)
                    {
                        // Logged against the host id, not the child, so failures of several
                        // children of one host appear under the same id.
                        _resultService.Add(
                            exception.Message,
                            element.Id.IntegerValue.ToString(),
                            ResultItemType.Critical);
                    }
                }

                if (!anyApply)
                {
                    _resultService.Add(
                        Language.GetItem("msg2"),
                        _fromElement.Id.IntegerValue.ToString(),
                        ResultItemType.Critical);
                }
            }
        }

        /// <summary> Parent to nested family </summary>
        private void ParentToNestedFamilyCopy()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;

            // OfType drops elements that are not family instances, and those elements get no entry
            // at all.
            foreach (var element in _copyRuleSet.ProcessedElements.OfType<FamilyInstance>())
            {
                _fromElement = element;
                var anyApply = false;
                foreach (var childElement in _elementsSelectionService.GetNestedFamilies(element))
                {
                    // An empty filter accepts every nested family. Otherwise a non-matching child
                    // is skipped and does not count toward anyApply.
                    if (!_copyRuleSet.AdditionalElementsApplyFilter.IsEmpty()
                        && !_copyRuleSet.AdditionalElementsApplyFilter.IsMatch(childElement))
                        continue;

                    _toElement = childElement;
                    try
                    {
                        ProcessCopyRules(doc);
                        anyApply = true;
                    }
                    catch (Exception exception)
                    {
                        _resultService.Add(
                            exception.Message,
                            element.Id.IntegerValue.ToString(),
                            ResultItemType.Critical);
                    }
                }

                // Also raised when every nested family was rejected by the filter.
                if (!anyApply)
                {
                    _resultService.Add(
                        Language.GetItem("msg23"),
                        _fromElement.Id.IntegerValue.ToString(),
                        ResultItemType.Critical);
                }
            }
        }

        /// <summary> Group to children </summary>
        private void GroupToChildrenCopy()
        {
            var doc = _uiApplication.ActiveUIDocument.Document;

            // Same pattern as the nested-family traversal, applied to groups and their members.
            // Elements that are not groups are dropped without an entry.
            foreach (var element in _copyRuleSet.ProcessedElements.OfType<Group>())
            {
                _fromElement = element;
                var anyApply = false;
                foreach (var childElement in _elementsSelectionService.GetChildren(element))
                {
                    // An empty filter accepts every member; a non-empty filter must match for the
                    // member to become a target.
                    if (!_copyRuleSet.AdditionalElementsApplyFilter.IsEmpty()
                        && !_copyRuleSet.AdditionalElementsApplyFilter.IsMatch(childElement))
                        continue;

                    _toElement = childElement;
                    try
                    {
                        ProcessCopyRules(doc);
                        anyApply = true;
                    }
                    catch (Exception exception)
                    {
                        _resultService.Add(
                            exception.Message,
                            element.Id.IntegerValue.ToString(),
                            ResultItemType.Critical);
                    }
                }

                // Raised when the group yields no members or the filter rejected them all.
                if (!anyApply)
                {
                    _resultService.Add(
                        Language.GetItem("msg26"),
                        _fromElement.Id.IntegerValue.ToString(),
                        ResultItemType.Critical);
                }
            }
        }

        /// <summary>
        /// Обработка правил копирования
        /// </summary>
        /// <param name="doc">Активный документ</param>
        private void ProcessCopyRules(Document doc)
        {
            // An exception from any rule aborts the remaining rules for this pair and is logged
            // against the target. Rules whose transactions already committed stay applied.
            try
            {
                foreach (var copyRule in _copyRuleSet.CopyRules)
                {
                    // Each rule gets its own transaction, so a failure reported at one rule's
                    // commit is tied to that rule's shared fields. Earlier rules for the same pair
                    // are already committed.
                    using (var t = new Transaction(doc, "Copy parameter value"))
                    {
                        t.Start();
                        // A rule of any other type leaves the transaction empty; the transaction
                        // is still started and committed.
                        switch (copyRule)
                        {
                            // The shared fields are set before the copy call and stay set through
                            // Commit, which is when the failures handler reads them.
                            case ParameterCopyRule parameterCopyRule:
                                _whatCopy = WhatCopy.Parameter;
                                _fromParameterNamePattern = parameterCopyRule.SourceParameterNamePattern;
                                _toParameterNamePattern = parameterCopyRule.TargetParameterNamePattern;
                                CopyParameterValue(parameterCopyRule);
                                break;
                            case CompositeParameterCopyRule compositeParameterCopyRule:
                                _whatCopy = WhatCopy.CompositeParameter;
                                _toParameterNamePattern = compositeParameterCopyRule.TargetParameterNamePattern;
                                CopyParametersCompositeValue(compositeParameterCopyRule);
                                break;
                            case ArithmeticParameterCopyRule arithmeticParameterCopyRule:
                                _whatCopy = WhatCopy.ArithmeticParameter;
                                _toParameterNamePattern = arithmeticParameterCopyRule.TargetParameterNamePattern;
                                CopyParametersArithmeticValue(arithmeticParameterCopyRule);
                                break;
                        }

                        // Commit triggers failure processing, so ApplicationOnFailuresProcessing
                        // may replace the entry the copy method just added.
                        t.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    exception.Message,
                    _toElement.Id.IntegerValue.ToString(),
                    ResultItemType.Critical);
            }
        }

        /// <summary>
        /// Runs for every commit in the application while subscribed, and inspects only the first
        /// failure message. A duplicate-value failure is treated as harmless: warnings are deleted
        /// and the commit continues with the result list untouched. For any other failure, the most
        /// recent result entry is removed and replaced with a critical entry built from the shared
        /// fields and the failure's description.
        /// </summary>
        private void ApplicationOnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            var fma = e.GetFailuresAccessor();
            var failures = fma.GetFailureMessages();

            // Nothing to report, so the processing result is left unchanged.
            if (!failures.Any())
            {
                return;
            }

            var fm = failures.First();

            if (fm.GetFailureDefinitionId() == BuiltInFailures.GeneralFailures.DuplicateValue)
            {
                fma.DeleteAllWarnings();
                e.SetProcessingResult(FailureProcessingResult.Continue);
            }
            else
            {
                // The copy method logged its outcome before Commit. That entry is dropped so the
                // pair is not reported both as added and as failed.
                _resultService.DeleteLastAdded();
                var failDescription = fm.GetDescriptionText();
                // Only the single-parameter case has a source pattern worth naming; the composite
                // and arithmetic messages name just the target pattern.
                if (_whatCopy == WhatCopy.Parameter)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg4"),
                            _fromParameterNamePattern.Pattern,
                            _toParameterNamePattern.Pattern,
                            failDescription),
                        $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}",
                        ResultItemType.Critical);
                }
                else if (_whatCopy == WhatCopy.CompositeParameter)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg3"),
                            _toParameterNamePattern.Pattern,
                            failDescription),
                        $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}",
                        ResultItemType.Critical);
                }
                else if (_whatCopy == WhatCopy.ArithmeticParameter)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg20"),
                            _toParameterNamePattern.Pattern,
                            failDescription),
                        $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}",
                        ResultItemType.Critical);
                }

                // Deleting the warnings and continuing lets the commit proceed without the failure
                // being presented to the user.
                fma.DeleteAllWarnings();
                e.SetProcessingResult(FailureProcessingResult.Continue);
            }
        }

        /// <summary>
        /// Копирование параметра
        /// </summary>
        /// <param name="copyRule">Правило копирования</param>
        private void CopyParameterValue(ParameterCopyRule copyRule)
        {
            // Checks the target first, then the source. Each failed check adds one entry and
            // returns without writing. Because of this order, a target that already holds a value
            // and may not be overwritten is reported as a warning even when the source pattern
            // would not resolve.
            try
            {
                var fromElementIdString = _fromElement.Id.IntegerValue.ToString();
                var toElementIdString = _toElement.Id.IntegerValue.ToString();

                // An ID pattern refers to the element's own id or type id, which can be read but
                // not written, so it is refused as a target.
                if (_toParameterNamePattern.IsId())
                {
                    _resultService.Add(
                        Language.GetItem("msg27"),
                        toElementIdString,
                        ResultItemType.Critical);

                    return;
                }

                // Searches instance parameters first, then the element type's parameters.
                if (!TryGetParameterFromElement(_toElement, _toParameterNamePattern, out var toParameter))
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg8"),
                            _toParameterNamePattern.Pattern),
                        toElementIdString,
                        ResultItemType.Critical);
                    return;
                }

                // With OverwriteExistingValues off, a target that already holds a value is left
                // alone and reported as a warning rather than an error.
                if (toParameter.HasValue && !_copyRuleSet.OverwriteExistingValues)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg10"),
                            toParameter.Definition.Name),
                        toElementIdString,
                        ResultItemType.Warning);
                    return;
                }

                if (toParameter.StorageType == StorageType.None)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg11"),
                            toParameter.Definition.Name),
                        toElementIdString,
                        ResultItemType.Critical);
                    return;
                }

                // A source pattern that IsId accepts is not a real parameter. GetId turns it into
                // an integer, and the int overload does the write.
                if (_fromParameterNamePattern.IsId())
                {
                    CopyParameterValue(GetId(_fromElement, _fromParameterNamePattern.Pattern), toParameter, copyRule);
                }
                else
                {
                    if (!TryGetParameterFromElement(_fromElement, _fromParameterNamePattern, out var fromParameter))
                    {
                        _resultService.Add(
                            string.Format(
                                Language.GetItem("msg5"),
                                _fromParameterNamePattern.Pattern),
                            fromElementIdString,
                            ResultItemType.Critical);
                        return;
                    }

                    // An empty source is reported as an error; it does not clear the target.
                    if (!fromParameter.HasValue)
                    {
                        _resultService.Add(
                            string.Format(
                                Language.GetItem("msg6"),
                                fromParameter.Definition.Name),
                            fromElementIdString,
                            ResultItemType.Error);
                        return;
                    }

                    if (fromParameter.StorageType == StorageType.None)
                    {
                        _resultService.Add(
                            string.Format(
                                Language.GetItem("msg7"),
                                fromParameter.Definition.Name),
                            fromElementIdString,
                            ResultItemType.Critical);
                        return;
                    }

                    CopyParameterValue(fromParameter, toParameter, copyRule);
                }
            }
            catch (Exception exception)
            {
                // Catches anything thrown while resolving the pair and reports both patterns with
                // the exception text.
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg4"),
                        _fromParameterNamePattern.Pattern,
                        _toParameterNamePattern.Pattern,
                        exception.Message),
                    $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}",
                    ResultItemType.Critical);
            }
        }

        private void CopyParametersCompositeValue(CompositeParameterCopyRule compositeParameterCopyRule)
        {
            // Resolves the target and every source, then hands them to the overload that joins the
            // values into one string.
            try
            {
                var fromElementIdString = _fromElement.Id.IntegerValue.ToString();
                var toElementIdString = _toElement.Id.IntegerValue.ToString();

                if (_toParameterNamePattern.IsId())
                {
                    _resultService.Add(
                        Language.GetItem("msg27"),
                        toElementIdString,
                        ResultItemType.Critical);

                    return;
                }

                if (!TryGetParameterFromElement(_toElement, _toParameterNamePattern, out var toParameter))
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg8"),
                            _toParameterNamePattern.Pattern),
                        toElementIdString,
                        ResultItemType.Critical);
                    return;
                }

                if (toParameter.HasValue && !_copyRuleSet.OverwriteExistingValues)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg10"),
                            toParameter.Definition.Name),
                        toElementIdString,
                        ResultItemType.Warning);
                    return;
                }

                // Only a string target is accepted here, because the joined result is text.
                if (toParameter.StorageType != StorageType.String)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg18"),
                            toParameter.Definition.Name),
                        toElementIdString,
                        ResultItemType.Critical);
                    return;
                }

                // The order of this list follows SourceParameterNamePatterns, and that order is
                // the order of the parts in the joined text.
                var sourceParameters = new List<ParameterPrefixSuffix>();

                foreach (var splitPattern in compositeParameterCopyRule.SourceParameterNamePatterns)
                {
                    // An ID entry stores the integer instead of a parameter, and
                    // ParameterPrefixSuffix later prints that number as its value.
                    if (splitPattern.ParameterNamePattern.IsId())
                    {
                        sourceParameters.Add(
                            new ParameterPrefixSuffix(
                                GetId(_fromElement, splitPattern.ParameterNamePattern.Pattern),
                                splitPattern.ValueBefore,
                                splitPattern.ValueAfter));
                        continue;
                    }

                    if (!TryGetParameterFromElement(
                        _fromElement,
                        splitPattern.ParameterNamePattern,
                        out var fromParameterWithSplitter))
                    {
                        // One missing source aborts the whole rule, so nothing is written even if
                        // the other sources were found.
                        _resultService.Add(
                            string.Format(
                                Language.GetItem("msg5"),
                                splitPattern.ParameterNamePattern.Pattern),
                            fromElementIdString,
                            ResultItemType.Critical);
                        return;
                    }

                    sourceParameters.Add(
                        new ParameterPrefixSuffix(
                            fromParameterWithSplitter,
                            splitPattern.ValueBefore,
                            splitPattern.ValueAfter));
                }

                CopyParametersCompositeValue(sourceParameters, toParameter, compositeParameterCopyRule);
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg3"),
                        _toParameterNamePattern.Pattern,
                        exception.Message),
                    $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}",
                    ResultItemType.Critical);
            }
        }

        private void CopyParametersArithmeticValue(ArithmeticParameterCopyRule arithmeticParameterCopyRule)
        {
            try
            {
                var fromElementIdString = _fromElement.Id.IntegerValue.ToString();
                var toElementIdString = _toElement.Id.IntegerValue.ToString();

                // The same target checks as the single-parameter copy, except that the allowed
                // storage types differ below.
                if (_toParameterNamePattern.IsId())
                {
                    _resultService.Add(
                        Language.GetItem("msg27"),
                        toElementIdString,
                        ResultItemType.Critical);

                    return;
                }

                if (!TryGetParameterFromElement(_toElement, _toParameterNamePattern, out var toParameter))
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg8"),
                            _toParameterNamePattern.Pattern),
                        toElementIdString,
                        ResultItemType.Critical);
                    return;
                }

                if (toParameter.HasValue && !_copyRuleSet.OverwriteExistingValues)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg10"),
                            toParameter.Definition.Name),
                        toElementIdString,
                        ResultItemType.Warning);
                    return;
                }

                // Numeric and text targets are allowed. An ElementId target is refused because it
                // cannot hold a computed number, and a None target holds nothing.
                if (toParameter.StorageType
                    is StorageType.None
                    or StorageType.ElementId)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg11"),
                            toParameter.Definition.Name),
                        toElementIdString,
                        ResultItemType.Critical);
                    return;
                }

                var sourceParameters = new List<ParameterPrefixSuffix>();

                // Each entry's ValueBefore and ValueAfter carry the operators and brackets around
                // that operand, so the order of the list defines the formula.
                foreach (var arithmeticParameterNamePattern in arithmeticParameterCopyRule.SourceParameterNamePatterns)
                {
                    if (arithmeticParameterNamePattern.ParameterNamePattern.IsId())
                    {
                        sourceParameters.Add(
                            new ParameterPrefixSuffix(
                                GetId(_fromElement, arithmeticParameterNamePattern.ParameterNamePattern.Pattern),
                                arithmeticParameterNamePattern.ValueBefore,
                                arithmeticParameterNamePattern.ValueAfter));
                        continue;
                    }

                    if (!TryGetParameterFromElement(
                        _fromElement,
                        arithmeticParameterNamePattern.ParameterNamePattern,
                        out var fromParameterWithSplitter))
                    {
                        // A missing operand stops the rule before any formula is built, so a
                        // partial expression is never evaluated.
                        _resultService.Add(
                            string.Format(
                                Language.GetItem("msg5"),
                                arithmeticParameterNamePattern.ParameterNamePattern.Pattern),
                            fromElementIdString,
                            ResultItemType.Critical);
                        return;
                    }

                    sourceParameters.Add(
                        new ParameterPrefixSuffix(
                            fromParameterWithSplitter,
                            arithmeticParameterNamePattern.ValueBefore,
                            arithmeticParameterNamePattern.ValueAfter));
                }

                CopyParametersArithmeticValue(sourceParameters, toParameter, arithmeticParameterCopyRule);
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg20"),
                        _toParameterNamePattern.Pattern,
                        exception.Message),
                    $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}",
                    ResultItemType.Critical);
            }
        }

        /// <summary>
        /// Копирование параметра
        /// </summary>
        /// <param name="fromParameter">Копируемый параметр</param>
        /// <param name="toParameter">Целевой параметр</param>
        /// <param name="copyRule">Правило копирования</param>
        private void CopyParameterValue(Parameter fromParameter, Parameter toParameter, ParameterCopyRule copyRule)
        {
            // All message texts are prepared up front because many branches of the storage-type
            // matrix below reuse them.
            var doc = _uiApplication.ActiveUIDocument.Document;
            var canNotConvertText = string.Format(
                Language.GetItem("msg12"),
                fromParameter.Definition.Name,
                toParameter.Definition.Name);

            var incorrectNumberText = string.Format(
                Language.GetItem("msg13"),
                fromParameter.Definition.Name,
                toParameter.Definition.Name);

            var notSupportedOperationText = string.Format(
                Language.GetItem("msg14"),
                fromParameter.Definition.Name,
                toParameter.Definition.Name);

            var operationSuccess = string.Format(
                Language.GetItem("msg15"),
                fromParameter.Definition.Name,
                toParameter.Definition.Name);

            var failMessage = string.Format(
                Language.GetItem("msg29"),
                toParameter.Definition.Name);

            var elementIdString = $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}";
            try
            {
                // The outer switch is on source storage, the inner checks on target storage.
                // Same-type copies always run. Most cross-type copies need
                // TryConvertBetweenStorageTypes and otherwise give the canNotConvert error; String
                // or Double into ElementId, and ElementId into Double, are always refused. A
                // successful Set adds an Added entry and a false return adds failMessage.
                switch (fromParameter.StorageType)
                {
                    case StorageType.String:
                        if (toParameter.StorageType == StorageType.String)
                        {
                            var value = fromParameter.AsString();
                            // Rounding applies only when the text parses as a number; otherwise
                            // the text is copied unchanged. For example, "12.34" with
                            // RoundType.Dozens becomes 12.3, formatted in the current culture, and
                            // is then wrapped in the rule's prefix and suffix.
                            if (copyRule.RoundResult
                                && NumericExtensions.TryGetNumericValue(value, out var sourceParameterValue))
                                value = GetRounded(sourceParameterValue, copyRule.RoundType)
                                    .ToString(CultureInfo.CurrentCulture);

                            var set = toParameter.Set($"{copyRule.ResultPrefix}{value}{copyRule.ResultSuffix}");

                            if (set)
                                _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                            else
                                _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                        }
                        else if (toParameter.StorageType == StorageType.Double)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // AsString is parsed first. GetNumericString on the same parameter
                                // is a second attempt when the raw text does not parse.
                                if (ModPlusAPI.IO.String.TryToDouble(
                                    fromParameter.AsString(),
                                    out var sourceParameterValue)
                                    || ModPlusAPI.IO.String.TryToDouble(
                                        fromParameter.GetNumericString(),
                                        out sourceParameterValue))
                                {
                                    if (copyRule.RoundResult)
                                        sourceParameterValue = GetRounded(sourceParameterValue, copyRule.RoundType);

                                    // The parsed number is read in the target's units and
                                    // converted to internal units. So the text "1500" written into
                                    // a millimetre parameter stores the internal equivalent of
                                    // 1500 mm, not 1500 internal units.
                                    var internalValue = UnitUtils.ConvertToInternalUnits(
                                        sourceParameterValue,
                                        toParameter.GetUnitTypeId());

                                    var set = toParameter.Set(internalValue);

                                    if (set)
                                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                    else
                                        _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                                }
                                else
                                {
                                    _resultService.Add(incorrectNumberText, elementIdString, ResultItemType.Critical);
                                }
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.Integer)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // Only whole numbers parse, so text such as "2.5" or an empty
                                // string is reported as an incorrect number. No rounding, prefix
                                // or suffix applies on this path.
                                if (int.TryParse(fromParameter.AsString(), out var sourceParameterValue))
                                {
                                    var set = toParameter.Set(sourceParameterValue);

                                    if (set)
                                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                    else
                                        _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                                }
                                else
                                {
                                    _resultService.Add(incorrectNumberText, elementIdString, ResultItemType.Critical);
                                }
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.ElementId)
                        {
                            // Text is not mapped to an element id, so this copy is refused
                            // whatever the conversion flag says.
                            _resultService.Add(notSupportedOperationText, elementIdString, ResultItemType.Error);
                        }

                        break;
                    case StorageType.Double:
                        if (toParameter.StorageType == StorageType.Double)
                        {
                            // The value travels as a numeric string and is written with
                            // SetValueString, which parses text in the target's display units,
                            // instead of copying the internal double.
                            var value = fromParameter.GetNumericString();
                            if (copyRule.RoundResult
                                && NumericExtensions.TryGetNumericValue(value, out var sourceParameterValue))
                                value = GetRounded(sourceParameterValue, copyRule.RoundType)
                                    .ToString(CultureInfo.CurrentCulture);

                            var set = toParameter.SetValueString(value);
                            // Retries with commas turned into dots when the first form is
                            // rejected, so "1,5" becomes "1.5".
                            if (!set)
                                set = toParameter.SetValueString(value.Replace(',', '.'));

                            if (set)
                                _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                            else
                                _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                        }
                        else if (toParameter.StorageType == StorageType.String)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // AsValueString gives the formatted display text, which may
                                // include unit symbols. Rounding then applies only if that text
                                // parses as a number.
                                var value = fromParameter.AsValueString();
                                if (copyRule.RoundResult
                                    && NumericExtensions.TryGetNumericValue(value, out var sourceParameterValue))
                                    value = GetRounded(sourceParameterValue, copyRule.RoundType)
                                        .ToString(CultureInfo.CurrentCulture);

                                var set = toParameter.Set($"{copyRule.ResultPrefix}{value}{copyRule.ResultSuffix}");

                                if (set)
                                    _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                else
                                    _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.Integer)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // The cast truncates the internal double toward zero and ignores
                                // display units. For example, 2.9 becomes 2, and a length shown as
                                // 1000 mm, stored internally as about 3.28 feet, becomes 3.
                                var set = toParameter.Set((int)fromParameter.AsDouble());

                                if (set)
                                    _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                else
                                    _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.ElementId)
                        {
                            _resultService.Add(notSupportedOperationText, elementIdString, ResultItemType.Error);
                        }

                        break;
                    case StorageType.Integer:
                        if (toParameter.StorageType == StorageType.Integer)
                        {
                            var set = toParameter.Set(fromParameter.AsInteger());

                            if (set)
                                _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                            else
                                _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                        }
                        else if (toParameter.StorageType == StorageType.String)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // The workset parameter stores a workset id as an integer, so the
                                // workset's name is written instead of the number, without prefix
                                // or suffix. When the table has no such workset, nothing is
                                // written and no entry is added.
                                if (fromParameter.Definition is InternalDefinition internalDefinition
                                    && internalDefinition.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM)
                                {
                                    var worksetId = new WorksetId(fromParameter.AsInteger());
                                    var table = doc.GetWorksetTable();
                                    var workset = table.GetWorkset(worksetId);
                                    if (workset is not null)
                                    {
                                        toParameter.Set(workset.Name);
                                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                    }
                                }
                                else
                                {
                                    var set = toParameter.Set(
                                        $"{copyRule.ResultPrefix}{fromParameter.AsValueString()}{copyRule.ResultSuffix}");

                                    if (set)
                                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                    else
                                        _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                                }
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.Double)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // The integer is stored directly as the internal value, with no
                                // unit conversion.
                                var set = toParameter.Set((double)fromParameter.AsInteger());

                                if (set)
                                    _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                else
                                    _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.ElementId)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // The integer is treated as an element id and written only when
                                // that element exists in this document.
                                if (doc.GetElement(new ElementId(fromParameter.AsInteger())) != null)
                                {
                                    var set = toParameter.Set(new ElementId(fromParameter.AsInteger()));

                                    if (set)
                                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                    else
                                        _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                                }
                                else
                                {
                                    _resultService.Add(incorrectNumberText, elementIdString, ResultItemType.Critical);
                                }
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }

                        break;
                    case StorageType.ElementId:
                        if (toParameter.StorageType == StorageType.ElementId)
                        {
                            var set = toParameter.Set(fromParameter.AsElementId());

                            if (set)
                                _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                            else
                                _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                        }
                        else if (toParameter.StorageType == StorageType.String)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // The referenced element's Name is written. A reference that
                                // resolves to no element is reported as an incorrect number.
                                var element = doc.GetElement(fromParameter.AsElementId());
                                if (element != null)
                                {
                                    var set = toParameter.Set(element.Name);

                                    if (set)
                                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                    else
                                        _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                                }
                                else
                                {
                                    _resultService.Add(incorrectNumberText, elementIdString, ResultItemType.Critical);
                                }
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else if (toParameter.StorageType == StorageType.Integer)
                        {
                            if (_copyRuleSet.TryConvertBetweenStorageTypes)
                            {
                                // The target receives the raw id number, not the referenced
                                // element's name.
                                var set = toParameter.Set(fromParameter.AsElementId().IntegerValue);

                                if (set)
                                    _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                                else
                                    _resultService.Add(failMessage, elementIdString, ResultItemType.Critical);
                            }
                            else
                            {
                                _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                            }
                        }
                        else
                        {
                            // Reached for a Double target; a None target is rejected before this
                            // method is called.
                            _resultService.Add(notSupportedOperationText, elementIdString, ResultItemType.Error);
                        }

                        break;
                }
            }
            catch (Exception exception)
            {
                // Any exception from Set or from unit conversion becomes one critical entry that
                // names both parameters.
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg16"),
                        fromParameter.Definition.Name,
                        toParameter.Definition.Name,
                        exception.Message),
                    elementIdString,
                    ResultItemType.Critical);
            }
        }

        /// <summary>
        /// Копирование параметра
        /// </summary>
        /// <param name="fromId">Id-элемента</param>
        /// <param name="toParameter">Целевой параметр</param>
        /// <param name="copyRule">Правило копирования</param>
        private void CopyParameterValue(int fromId, Parameter toParameter, ParameterCopyRule copyRule)
        {
            // fromId comes from GetId, so it is either the element's own id or its type id. An
            // integer target receives it even when conversion is off; the other target types need
            // TryConvertBetweenStorageTypes. Only a text target gets the prefix and suffix, and a
            // double target gets the raw number as an internal value.
            var doc = _uiApplication.ActiveUIDocument.Document;
            var canNotConvertText = string.Format(
                Language.GetItem("msg12"),
                "ID",
                toParameter.Definition.Name);
            var incorrectNumberText = string.Format(
                Language.GetItem("msg13"),
                "ID",
                toParameter.Definition.Name);
            var operationSuccess = string.Format(
                Language.GetItem("msg15"),
                "ID",
                toParameter.Definition.Name);
            var elementIdString = $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}";
            try
            {
                if (toParameter.StorageType == StorageType.Integer)
                {
                    toParameter.Set(fromId);
                    _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                }
                else if (toParameter.StorageType == StorageType.String)
                {
                    if (_copyRuleSet.TryConvertBetweenStorageTypes)
                    {
                        toParameter.Set($"{copyRule.ResultPrefix}{fromId}{copyRule.ResultSuffix}");
                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                    }
                    else
                    {
                        _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                    }
                }
                else if (toParameter.StorageType == StorageType.Double)
                {
                    if (_copyRuleSet.TryConvertBetweenStorageTypes)
                    {
                        toParameter.Set((double)fromId);
                        _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                    }
                    else
                    {
                        _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                    }
                }
                else if (toParameter.StorageType == StorageType.ElementId)
                {
                    if (_copyRuleSet.TryConvertBetweenStorageTypes)
                    {
                        // Only the id of an element that exists in the document is written into a
                        // reference parameter.
                        if (doc.GetElement(new ElementId(fromId)) != null)
                        {
                            toParameter.Set(new ElementId(fromId));
                            _resultService.Add(operationSuccess, elementIdString, ResultItemType.Added);
                        }
                        else
                        {
                            _resultService.Add(incorrectNumberText, elementIdString, ResultItemType.Critical);
                        }
                    }
                    else
                    {
                        _resultService.Add(canNotConvertText, elementIdString, ResultItemType.Error);
                    }
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg16"),
                        "ID",
                        toParameter.Definition.Name,
                        exception.Message),
                    elementIdString,
                    ResultItemType.Critical);
            }
        }

        /// <summary>
        /// Копирование параметра
        /// </summary>
        /// <param name="sourceParameters">Параметры, значения которых будут объединены</param>
        /// <param name="toParameter">Целевой параметр</param>
        /// <param name="copyRule">Правило копирования</param>
        private void CopyParametersCompositeValue(
            IEnumerable<ParameterPrefixSuffix> sourceParameters,
            Parameter toParameter,
            CompositeParameterCopyRule copyRule)
        {
            var elementIdString = $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}";
            try
            {
                // Each part contributes its prefix, value and suffix, or nothing at all when its
                // value is empty. For example, a part "12" with "L=" and " " followed by an empty
                // part with "H=" gives "L=12 ".
                var aggregatedValueString = sourceParameters.Aggregate(
                    string.Empty,
                    (current, parameterWithSplitter) => current + parameterWithSplitter.GetValue(
                        _uiApplication.ActiveUIDocument.Document));
                toParameter.Set(aggregatedValueString);

                // Rounding replaces the joined text only when the whole joined string parses as a
                // number.
                if (copyRule.RoundResult
                    && NumericExtensions.TryGetNumericValue(aggregatedValueString, out var sourceParameterValue))
                    aggregatedValueString = GetRounded(sourceParameterValue, copyRule.RoundType)
                        .ToString(CultureInfo.CurrentCulture);

                var set = false;
                // Numeric targets receive the text through SetValueString, retried with dots in
                // place of commas. A text target gets the rule's prefix and suffix around it.
                switch (toParameter.StorageType)
                {
                    case StorageType.Double:
                    case StorageType.Integer:
                        set = toParameter.SetValueString(aggregatedValueString);
                        if (!set)
                            set = toParameter.SetValueString(aggregatedValueString.Replace(',', '.'));

                        break;
                    case StorageType.String:
                        set = toParameter.Set($"{copyRule.ResultPrefix}{aggregatedValueString}{copyRule.ResultSuffix}");
                        break;
                }

                if (set)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg17"),
                            toParameter.Definition.Name),
                        elementIdString,
                        ResultItemType.Added);
                }
                else
                {
                    // Any other storage type leaves set false, and the failure is reported
                    // together with the joined text.
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg28"),
                            aggregatedValueString,
                            toParameter.Definition.Name),
                        elementIdString,
                        ResultItemType.Critical);
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg19"),
                        toParameter.Definition.Name,
                        exception.Message),
                    elementIdString,
                    ResultItemType.Critical);
            }
        }

        /// <summary>
        /// Копирование параметра
        /// </summary>
        /// <param name="sourceParameters">Параметры, значения которых будут объединены</param>
        /// <param name="toParameter">Целевой параметр</param>
        /// <param name="copyRule">Правило копирования</param>
        private void CopyParametersArithmeticValue(
            IEnumerable<ParameterPrefixSuffix> sourceParameters,
            Parameter toParameter,
            ArithmeticParameterCopyRule copyRule)
        {
            var elementIdString = $"{_fromElement.Id.IntegerValue} {Language.GetItem("to")} {_toElement.Id.IntegerValue}";
            // Built outside the try so the catch can show the formula that failed. For example,
            // operands 3 and 4, with prefix "(" and suffix "+" on the first and suffix ")*2" on
            // the second, give "(3+4)*2".
            var aggregatedValueString = sourceParameters.Aggregate(
                string.Empty,
                (current, parameterWithSplitter) => current + parameterWithSplitter.GetForFormula());
            try
            {
                var expression = new Expression(aggregatedValueString);

                var result = Convert.ToDouble(expression.Evaluate());

                if (copyRule.RoundResult)
                    result = GetRounded(result, copyRule.RoundType);

                var set = false;
                switch (toParameter.StorageType)
                {
                    case StorageType.Double:
                        // Current-culture text is tried first, then invariant text, so either
                        // decimal separator reaches SetValueString. The number is read in the
                        // target's display units.
                        set = toParameter.SetValueString(result.ToString(CultureInfo.CurrentCulture));
                        if (!set)
                            set = toParameter.SetValueString(result.ToString(CultureInfo.InvariantCulture));

                        break;
                    case StorageType.String:
                        set = toParameter.Set($"{copyRule.ResultPrefix}{result.ToString(CultureInfo.CurrentCulture)}{copyRule.ResultSuffix}");
                        break;
                    case StorageType.Integer:
                        // The cast truncates, so 14.9 becomes 14. Rounding, if enabled, has
                        // already been applied.
                        set = toParameter.Set((int)result);
                        break;
                }

                if (set)
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg22"),
                            toParameter.Definition.Name),
                        elementIdString,
                        ResultItemType.Added);
                }
                else
                {
                    _resultService.Add(
                        string.Format(
                            Language.GetItem("msg28"),
                            result,
                            toParameter.Definition.Name),
                        elementIdString,
                        ResultItemType.Critical);
                }
            }
            catch (Exception exception)
            {
                _resultService.Add(
                    string.Format(
                        Language.GetItem("msg21"),
                        aggregatedValueString,
                        toParameter.Definition.Name,
                        exception.Message),
                    elementIdString,
                    ResultItemType.Critical);
            }
        }

        /// <summary>
        /// Equal needs the whole name to match, ignoring case. Contain needs the pattern anywhere
        /// in the name after both are upper-cased, so "wid" matches "Width" and "Wall Width". Any
        /// other match type matches nothing.
        /// </summary>
        private static bool IsMatchParameterToPattern(
            Parameter parameter,
            ParameterNamePattern parameterNamePattern)
        {
            if (parameterNamePattern.NameMatchType == NameMatchType.Equal
                && parameter.Definition.Name.Equals(
                    parameterNamePattern.Pattern,
                    StringComparison.InvariantCultureIgnoreCase))
                return true;

            if (parameterNamePattern.NameMatchType == NameMatchType.Contain
                && parameter.Definition.Name.ToUpper().Contains(parameterNamePattern.Pattern.ToUpper()))
                return true;

            return false;
        }

        private bool TryGetParameterFromElement(
            Element element,
            ParameterNamePattern parameterNamePattern,
            out Parameter parameter)
        {
            parameter = null;
            // The first matching instance parameter wins. With a Contain pattern several may
            // match, and the collection's iteration order decides which one is used.
            foreach (Parameter elementParameter in element.Parameters)
            {
                if (!IsMatchParameterToPattern(elementParameter, parameterNamePattern))
                    continue;

                parameter = elementParameter;
                break;
            }

            // Type parameters are searched only when no instance parameter matched, so an instance
            // parameter shadows a type parameter of the same name. Elements without a type skip
            // this step.
            if (parameter is null)
            {
                var typeId = element.GetTypeId();
                if (typeId != ElementId.InvalidElementId)
                {
                    foreach (Parameter typeParameter in _uiApplication.ActiveUIDocument.Document.GetElement(typeId)
                        .Parameters)
                    {
                        if (!IsMatchParameterToPattern(typeParameter, parameterNamePattern))
                            continue;

                        parameter = typeParameter;
                        break;
                    }
                }
            }

            return parameter is not null;
        }

        /// <summary>
        /// Snaps the value to the nearest multiple of the step. For example, 2.7 with Dozens5 (step
        /// 0.5) gives 2.7 / 0.5 = 5.4, which rounds to 5, and 5 × 0.5 = 2.5. Math.Round defaults to
        /// round-half-to-even, so 2.5 with Integer gives 2 and 3.5 gives 4. The quotient is
        /// computed from single-precision copies of the value and the step.
        /// </summary>
        private double GetRounded(double value, RoundType roundType)
        {
            var step = GetRoundStep(roundType);
            var dValue = Math.Round((float)value / (float)step);
            var iValue = (int)dValue;
            return iValue * step;
        }

        private double GetRoundStep(RoundType roundType)
        {
            // Maps each round type to a decimal step. An unknown RoundType throws, and the copy
            // methods' catch blocks turn that into a critical entry.
            return roundType switch
            {
                RoundType.Integer => 1,
                RoundType.Dozens => 0.1,
                RoundType.Dozens5 => 0.5,
                RoundType.Hundreds => 0.01,
                RoundType.Hundreds5 => 0.05,
                RoundType.Thousands => 0.001,
                RoundType.Thousands5 => 0.005,
                _ => throw new ArgumentOutOfRangeException(nameof(roundType), roundType, null)
            };
        }

        /// <summary>
        /// Only "TypeID", in any letter case, selects the type id. Any other pattern that IsId
        /// accepted yields the element's own id.
        /// </summary>
        private int GetId(Element element, string identifier)
        {
            return identifier.Equals("TypeID", StringComparison.InvariantCultureIgnoreCase)
                ? element.GetTypeId().IntegerValue
                : element.Id.IntegerValue;
        }

        /// <summary>
        /// Recorded for each rule so the failures handler picks the matching message format.
        /// </summary>
        private enum WhatCopy
        {
            Parameter,
            CompositeParameter,
            ArithmeticParameter
        }

        /// <summary>
        /// One operand of a composite or arithmetic rule. It is either a parameter or, when built
        /// from an id, a fixed integer, together with the text placed before and after it.
        /// </summary>
        private class ParameterPrefixSuffix
        {
            private readonly Parameter _parameter;
            private readonly int _id;
            private readonly string _prefix;
            private readonly string _suffix;

            public ParameterPrefixSuffix(Parameter parameter, string prefix, string suffix)
            {
                _parameter = parameter;
                _prefix = prefix;
                _suffix = suffix;
            }

            /// <summary>
            /// Leaving _parameter null makes both value methods return the id instead of reading a
            /// parameter.
            /// </summary>
            public ParameterPrefixSuffix(int id, string prefix, string suffix)
            {
                _parameter = null;
                _id = id;
                _prefix = prefix;
                _suffix = suffix;
            }

            /// <summary>
            /// An empty value drops its prefix and suffix as well, so missing parts leave no stray
            /// separators in the joined text.
            /// </summary>
            public string GetValue(Document doc)
            {
                var value = GetParameterValueString(doc);

                return string.IsNullOrEmpty(value) ? string.Empty : _prefix + value + _suffix;
            }

            /// <summary>
            /// Prefix and suffix are always kept, because in a formula they carry operators and
            /// brackets that must remain even when the operand text is empty.
            /// </summary>
            public string GetForFormula()
            {
                return _prefix + GetNumericParameterValueString() + _suffix;
            }

            private string GetParameterValueString(Document doc)
            {
                // Workset parameters give the workset's name. Other integers, doubles and element
                // ids use the formatted display text, and a null string becomes empty.
                return _parameter is null
                    ? _id.ToString()
                    : _parameter.StorageType switch
                    {
                        StorageType.None => string.Empty,
                        StorageType.Integer => _parameter.Definition is InternalDefinition internalDefinition
                                               && internalDefinition.BuiltInParameter == BuiltInParameter.ELEM_PARTITION_PARAM
                            ? doc.GetWorksetTable().GetWorkset(new WorksetId(_parameter.AsInteger())).Name
                            : _parameter.AsValueString(),
                        StorageType.Double or StorageType.ElementId => _parameter.AsValueString(),
                        StorageType.String => _parameter.AsString() ?? string.Empty,
                        _ => throw new ArgumentOutOfRangeException()
                    };
            }
            
            private string GetNumericParameterValueString()
            {
                // Produces text NCalc can parse. Doubles and strings go through GetNumericString
                // with commas replaced by dots, so "1,5" becomes "1.5". Element ids and None give
                // an empty operand.
                return _parameter is null
                    ? _id.ToString()
                    : _parameter.StorageType switch
                    {
                        StorageType.None or StorageType.ElementId => string.Empty,
                        StorageType.Integer => _parameter.AsValueString(),
                        StorageType.Double or StorageType.String => _parameter.GetNumericString().Replace(",", "."),
                        _ => throw new ArgumentOutOfRangeException()
                    };
            }
        }
    }
}
