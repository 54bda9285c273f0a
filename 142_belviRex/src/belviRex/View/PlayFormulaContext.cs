/*
 * A view model for a dialog that tries a rule's formula on one chosen pair of elements and shows
 * the step-by-step output as text. The constructor derives fixed visibility flags and headers from
 * the strategy type. The pick and select commands store wrappers in the source and target fields.
 * Each store raises change notifications that also recompute the match-key comparison. PlayCommand
 * opens a transaction, builds a FormulaProcessingService over the configured Excel sheet, runs it
 * on the stored elements, formats the results into Result and then rolls back, so the document is
 * left unchanged. While it runs, the shared CommitAfter setting is switched to ProcessRule and
 * restored in a finally block.
 */
namespace belviRex.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ClosedXML.Excel;
    using Enums;
    using Models;
    using Models.Wrappers;
    using RenbeRia;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusStyle.Controls;
    using ModPlusStyle.Controls.Dialogs;
    using Services;
    using Selection = Autodesk.Revit.UI.Selection.Selection;

    /// <summary>
    /// Holds the selection state for one strategy and rule pair. The bound UI reads its getter-only
    /// flags once, while the name, match and Result properties are refreshed through explicit
    /// OnPropertyChanged calls.
    /// </summary>
    internal class PlayFormulaContext : ObservableObject
    {
        private readonly Strategy strategy;
        private readonly Rule rule;
        /// <summary>
        /// Either an ElementWrapper or a ConnectionWrapper, depending on which pick path filled it;
        /// null until something is picked.
        /// </summary>
        private ElementWrapperLight _sourceElement;
        private ElementWrapperLight _targetElement;
        /// <summary>
        /// Used only by the ConnectionSubElements strategy, where the target is derived from the
        /// picked connection rather than picked directly.
        /// </summary>
        private SubelementWrapper _targetSubelement;
        private string _result;
        public PlayFormulaContext(Strategy strategy, Rule rule)
        {
            this.strategy = strategy;
            this.rule = rule;
            // Placeholder text made of two localized lines, shown until the first play replaces
            // it.
            _result = Language.GetItem("t114") + Environment.NewLine + Language.GetItem("t115");
            HasSourceElement = StrategyBehavior.HasSourceElement(this.strategy.StrategyType);
            SourceElementHeader = StrategyBehavior.GetSourceHeader(this.strategy.StrategyType);
            TargetElementHeader = StrategyBehavior.GetTargetHeader(this.strategy.StrategyType);
            // Match info is shown only when the strategy supports key joins and the rule has a
            // non-empty match key. Being getter-only, it is fixed for the lifetime of this object.
            IsVisibleMatchInfo = StrategyBehavior.SupportsKeyJoin(this.strategy.StrategyType) && !this.rule.MatchKey.IsEmpty;
            SourceMatchValue = string.Empty;
            TargetMatchValue = string.Empty;
            MatchStateText = string.Empty;

            IsVisiblePickSourceElement = StrategyBehavior.IsVisiblePickSourceElement(this.strategy.StrategyType);
            IsVisiblePickSourceElementFromLink = StrategyBehavior.IsVisiblePickSourceElementFromLink(this.strategy.StrategyType);
            IsVisibleSelectSystem = StrategyBehavior.IsVisibleSelectSystem(this.strategy.StrategyType);
            IsVisiblePickTargetElement = StrategyBehavior.IsVisiblePickTargetElement(this.strategy.StrategyType);
            IsVisiblePickTargetElementFromLink = StrategyBehavior.IsVisiblePickTargetElementFromLink(this.strategy.StrategyType);
            IsVisibleSelectMaterial = StrategyBehavior.IsVisibleSelectMaterial(this.strategy.StrategyType);
            IsVisibleSelectType = StrategyBehavior.IsVisibleSelectType(this.strategy.StrategyType);
        }

        public bool HasSourceElement { get; }
        public string SourceElementHeader { get; }
        public string TargetElementHeader { get; }

        public string SourceElementName
        {
            get
            {
                if (_sourceElement != null)
                    return _sourceElement.FullName;
                return string.Empty;
            }
        }

        /// <summary>
        /// Priority is a picked target element, then a connection subelement prefixed with a
        /// localized label, and otherwise an empty string.
        /// </summary>
        public string TargetElementName
        {
            get
            {
                if (_targetElement != null)
                    return _targetElement.FullName;
                if (_targetSubelement != null)
                    return $"{Language.GetItem("t120")} {_targetSubelement.CategoryName}";
                return string.Empty;
            }
        }

        public bool IsVisibleMatchInfo { get; }

        public string SourceMatchValue { get; private set; }

        public string TargetMatchValue { get; private set; }

        public string MatchStateText { get; private set; }

        public bool IsMatchFailed { get; private set; }

        /// <summary>
        /// A source is required only when the strategy has one. A target element is required except
        /// for ConnectionSubElements, whose target is the auto-chosen subelement and is not checked
        /// here.
        /// </summary>
        public bool IsEnabledPrint
        {
            get
            {
                if (HasSourceElement && _sourceElement == null)
                    return false;
                if (strategy.StrategyType != StrategyType.ConnectionSubElements
                    && _targetElement == null)
                    return false;
                return true;
            }
        }

        public string Result
        {
            get => _result;
            set
            {
                // Skips notification when the text is unchanged, so assigning the same string
                // twice raises nothing.
                if (_result == value)
                    return;
                _result = value;
                OnPropertyChanged();
            }
        }

        public bool IsVisiblePickSourceElement { get; }

        public bool IsVisiblePickSourceElementFromLink { get; }

        public bool IsVisibleSelectSystem { get; }

        public bool IsVisiblePickTargetElement { get; }

        public bool IsVisiblePickTargetElementFromLink { get; }

        public bool IsVisibleSelectMaterial { get; }

        public bool IsVisibleSelectType { get; }

        /// <summary>
        /// Each read of this property builds a new RelayCommand. The parameter is the dialog
        /// window, which is hidden during the Revit pick.
        /// </summary>
        public ICommand PickSourceElementCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SelectElementWithWindowsHide(win, () =>
            {
                // For connection strategies the user picks only the structural connection, and the
                // target subelement is chosen from it automatically.
                if (strategy.StrategyType == StrategyType.ConnectionSubElements)
                {
                    _sourceElement = PickStructuralConnection(rule.GetSourceElementFilter(strategy), strategy.SourceElementPreFilter);
                    // A cancelled pick yields null, and the cast keeps it null, which the null
                    // checks below rely on.
                    var connectionWrapper = (ConnectionWrapper)_sourceElement;
                    // Collects the rule's target categories. The first subelement, in the
                    // connection's own order, that is in any of them becomes the target.
                    var categories = rule.GetTargetCategories(strategy)
                        .Select(c => c.SourceBuiltInCategory).ToList();
                    SubelementWrapper item = null;
                    if (categories.Count > 0 && connectionWrapper != null)
                    {
                        foreach (var subelementWrapper in connectionWrapper.SubElements)
                        {
                            if (subelementWrapper.IsAnyOf(categories))
                            {
                                item = subelementWrapper;
                                break;
                            }
                        }
                    }

                    // Falls back to the connection's first subelement. Example: categories [B, A]
                    // and subelements [C, A, B] give A; empty categories or no match give C; no
                    // connection gives null.
                    _targetSubelement = item ?? connectionWrapper?.SubElements.FirstOrDefault();
                    // The target name depends on the subelement, so it must be re-notified here
                    // even though only the source was picked.
                    NotifyTargetElementChanged();
                }
                else
                {
                    _sourceElement = PickElement(rule.GetSourceElementFilter(strategy), strategy.SourceElementPreFilter, false);
                }

                NotifySourceElementChanged();
            });
        });

        public ICommand PickSourceElementFromLinkCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SelectElementWithWindowsHide(win, () =>
            {
                _sourceElement = PickElement(rule.GetSourceElementFilter(strategy), strategy.SourceElementPreFilter, true);
                NotifySourceElementChanged();
            });
        });

        public ICommand PickTargetElementCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SelectElementWithWindowsHide(win, () =>
            {
                _targetElement = PickElement(rule.GetTargetElementFilter(strategy), strategy.TargetElementPreFilter, false);
                NotifyTargetElementChanged();
                // For nested families the source is derived as the picked instance's parent. The
                // selection filter for this strategy admits only family instances with a non-null
                // SuperComponent, which the cast and WrapRelated call depend on.
                if (strategy.StrategyType == StrategyType.NestedFamilies && _targetElement != null)
                {
                    _sourceElement = _targetElement.WrapRelated(((FamilyInstance)_targetElement.Element).SuperComponent);
                    NotifySourceElementChanged();
                }
            });
        });

        public ICommand PickTargetElementFromLinkCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SelectElementWithWindowsHide(win, () =>
            {
                _targetElement = PickElement(rule.GetTargetElementFilter(strategy), strategy.TargetElementPreFilter, true);
                NotifyTargetElementChanged();
            });
        });

        /// <summary>
        /// Materials are chosen from a list dialog instead of a Revit pick. This path bypasses
        /// SelectElementWithWindowsHide, so IsEnabledPrint is raised inside the choose callback.
        /// </summary>
        public ICommand SelectMaterialCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var dialog = new CustomDialog
                {
                    Title = Language.GetItem("t118"),
                    DialogSettings = { FullHeight = true }
                };
                // The first callback handles a choice and the second only closes the dialog. The
                // list is sorted by CategoryAndName with an ordinal comparer.
                var context = new Controls.SelectElementFromListContext(
                    c =>
                    {
                        _targetElement = c.SelectedElement;
                        NotifyTargetElementChanged();
                        OnPropertyChanged("IsEnabledPrint");
                        DialogManager.HideMetroDialogAsync(win, dialog);
                    },
                    () => DialogManager.HideMetroDialogAsync(win, dialog),
                    SelectionService.GetMaterials(rule.GetTargetElementFilter(strategy), strategy.TargetElementPreFilter)
                        .OrderBy(e => e.CategoryAndName, new OrdinalStringComparer()).ToList());
                dialog.Content = new Controls.SelectElementFromListControl { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(win, dialog);
            });
        });

        /// <summary>
        /// Same list-dialog flow as material selection, but the candidates are element types and
        /// the choice fills the target side.
        /// </summary>
        public ICommand SelectTypeCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var dialog = new CustomDialog
                {
                    Title = Language.GetItem("t119"),
                    DialogSettings = { FullHeight = true }
                };
                var context = new Controls.SelectElementFromListContext(
                    c =>
                    {
                        _targetElement = c.SelectedElement;
                        NotifyTargetElementChanged();
                        OnPropertyChanged("IsEnabledPrint");
                        DialogManager.HideMetroDialogAsync(win, dialog);
                    },
                    () => DialogManager.HideMetroDialogAsync(win, dialog),
                    SelectionService.GetTypes(null, rule.GetTargetElementFilter(strategy), strategy.TargetElementPreFilter)
                        .OrderBy(e => e.CategoryAndName, new OrdinalStringComparer()).ToList());
                dialog.Content = new Controls.SelectElementFromListControl { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(win, dialog);
            });
        });

        /// <summary>
        /// Systems fill the source side, not the target side. Candidates come from GetSystems,
        /// limited to the rule's source categories and filters.
        /// </summary>
        public ICommand SelectMepSystemCommand => new RelayCommand<ModPlusWindow>(win =>
        {
            SafeExecute.ExecuteAsync(async () =>
            {
                var dialog = new CustomDialog
                {
                    Title = Language.GetItem("t117"),
                    DialogSettings = { FullHeight = true }
                };
                var context = new Controls.SelectElementFromListContext(
                    c =>
                    {
                        _sourceElement = c.SelectedElement;
                        NotifySourceElementChanged();
                        OnPropertyChanged("IsEnabledPrint");
                        DialogManager.HideMetroDialogAsync(win, dialog);
                    },
                    () => DialogManager.HideMetroDialogAsync(win, dialog),
                    GetSystems(rule.GetSourceCategories(strategy).Select(c => c.SourceBuiltInCategory).ToList(), rule.GetSourceElementFilter(strategy), strategy.SourceElementPreFilter)
                        .OrderBy(e => e.CategoryAndName, new OrdinalStringComparer()).ToList());
                dialog.Content = new Controls.SelectElementFromListControl { DataContext = context };
                await DialogManager.ShowMetroDialogAsync(win, dialog);
            });
        });

        /// <summary>
        /// The whole run is wrapped in RenbeRiaEvent.Run and SafeExecute.Execute. Nothing the
        /// formula writes survives, because the transaction is always rolled back at the end of the
        /// normal path.
        /// </summary>
        public ICommand PlayCommand => new RelayCommand(() =>
        {
            RenbeRiaEvent.Run(() =>
            {
                SafeExecute.Execute(() =>
                {
                    // Saves the shared CommitAfter value so the finally block can restore it even
                    // if processing throws.
                    var canReload = Interop.CurrentConfiguration.CommitAfter;
                    Interop.CurrentConfiguration.CommitAfter = CommitAfter.ProcessRule;
                    try
                    {
                        // A transaction is started so processing can write to the document. If an
                        // exception escapes before RollBack, disposing a started, uncommitted
                        // Revit transaction rolls it back.
                        using (var t = new Transaction(ModPlus.UiApplication.ActiveUIDocument.Document, "Print formula"))
                        {
                            t.Start();
                            // Clears the text first, so a run that produces no results shows an
                            // empty box rather than stale output.
                            Result = string.Empty;
                            // A missing data source file passes a null path. The resulting problem
                            // value travels with the worksheet into the processing service.
                            var workbook = ExcelDataService.GetWorkbook(strategy.DataSourceFile?.ResolvedFullFileName);
                            var worksheet = ExcelDataService.GetWorksheet(workbook, strategy.SelectedDataSourceSheet);
                            var excelProblem = ExcelDataService.GetProblem(strategy.DataSourceFile, strategy.SelectedDataSourceSheet, workbook, worksheet);
                            var processService = new FormulaProcessingService(
                                worksheet,
                                excelProblem,
                                rule.Formula,
                                new SetParameterService(false),
                                SelectionService.GetRevitProjectData(),
                                _sourceElement != null,
                                true, false, true, false);
                            var resultList = new List<ExpressionProcessResult>();
                            // Ordinary element targets take the first branch. A connection source
                            // with its subelement takes the second. If neither applies, resultList
                            // stays empty.
                            if (_targetElement is ElementWrapper targetElement)
                            {
                                // When key matching is active, the service is given the matched
                                // group and the pair for this target, found by comparing TargetId
                                // with SpecialId; the pair is null if none matches.
                                if (IsVisibleMatchInfo)
                                {
                                    var group = MatchService.CollectGroup(strategy, rule, targetElement);
                                    if (group != null)
                                    {
                                        processService.CurrentGroup = group;
                                        processService.CurrentPair = group.Pairs.FirstOrDefault(p => p.TargetId == targetElement.SpecialId);
                                    }
                                }

                                // The source may be null here when the strategy has no source
                                // side.
                                resultList = processService.Process(_sourceElement as ElementWrapper, targetElement);
                            }
                            else
                            {
                                if (_sourceElement is ConnectionWrapper sourceElement)
                                {
                                    resultList = processService.Process(sourceElement, _targetSubelement);
                                }
                            }

                            // Joins each result's lines with newlines and puts a blank-line-padded
                            // separator only between results. Example: [a, b] and [c] give a, b,
                            // blank, separator, blank, c.
                            var d = string.Empty;
                            for (var i = 0; i < resultList.Count; i++)
                            {
                                if (i != 0)
                                {
                                    d += Environment.NewLine;
                                    d += Environment.NewLine;
                                    d += "============================";
                                    d += Environment.NewLine;
                                    d += Environment.NewLine;
                                }

                                d += string.Join(Environment.NewLine, resultList[i].PlayResults);
                            }

                            Result = d;
                            // Called only after Result is set, so the text survives while every
                            // document change is undone.
                            t.RollBack();
                        }
                    }
                    finally
                    {
                        // Runs whether or not processing threw, returning CommitAfter to its saved
                        // value.
                        Interop.CurrentConfiguration.CommitAfter = canReload;
                    }
                });
            });
        });

        /// <summary>
        /// Both notifiers re-run the match comparison, because either side changing can change the
        /// outcome.
        /// </summary>
        private void NotifySourceElementChanged()
        {
            OnPropertyChanged("SourceElementName");
            RefreshMatchInfo();
        }

        private void NotifyTargetElementChanged()
        {
            OnPropertyChanged("TargetElementName");
            RefreshMatchInfo();
        }

        /// <summary>
        /// Item2 of each side's value is shown to the user and Item1 is compared. With either side
        /// missing, the state is blank and not failed. Otherwise it fails when the source key is
        /// empty or differs. Example: source "12" and target "12" give t209; "12" and "13" give
        /// t210.
        /// </summary>
        private void RefreshMatchInfo()
        {
            if (!IsVisibleMatchInfo)
                return;
            try
            {
                var source = MatchService.GetSideValue(strategy, rule, _sourceElement, true);
                var target = MatchService.GetSideValue(strategy, rule, _targetElement, false);
                SourceMatchValue = source.Item2;
                TargetMatchValue = target.Item2;
                if (_sourceElement == null || _targetElement == null)
                {
                    MatchStateText = string.Empty;
                    IsMatchFailed = false;
                }
                else
                {
                    IsMatchFailed = string.IsNullOrEmpty(source.Item1)
                                    || source.Item1 != target.Item1;
                    MatchStateText = Language.GetItem(IsMatchFailed ? "t210" : "t209");
                }
            }
            catch (Exception ex)
            {
                SourceMatchValue = string.Empty;
                TargetMatchValue = string.Empty;
                IsMatchFailed = true;
                MatchStateText = ex.Message;
            }

            // These four properties have private setters without notification, so they must be
            // raised by hand after every change.
            OnPropertyChanged("SourceMatchValue");
            OnPropertyChanged("TargetMatchValue");
            OnPropertyChanged("MatchStateText");
            OnPropertyChanged("IsMatchFailed");
        }

        /// <summary>
        /// Hides the main window and the dialog so the user can pick in the Revit view. The third
        /// delegate given to SafeExecute.Execute raises IsEnabledPrint and shows both windows
        /// again.
        /// </summary>
        private void SelectElementWithWindowsHide(ModPlusWindow win, Action action)
        {
            SafeExecute.Execute(() =>
            {
                Command.MainWindow.Hide();
                win.Hide();

                action.Invoke();
            }, () =>
            {
            }, () =>
            {
                OnPropertyChanged("IsEnabledPrint");
                ModPlus.ShowModeless(Command.MainWindow);
                win.Show();
            });
        }

        #region picks

        /// <summary>
        /// Returns null when the user cancels with Escape; other exceptions propagate to the
        /// caller. Only a pick from a link is wrapped together with its link instance.
        /// </summary>
        private ElementWrapper PickElement(ElementApplyFilter filter, ElementApplyFilter preFilter, bool fromLink)
        {
            try
            {
                var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                RevitLinkInstance linkInstance = null;
                Element element;
                if (fromLink)
                {
                    // For a linked pick, the reference's ElementId is the link instance in the
                    // host and its LinkedElementId is the element inside the link document.
                    var linkRef = uiDoc.Selection.PickObject(
                        ObjectType.LinkedElement,
                        new LinkedSelectionFilter(
                            filter,
                            preFilter,
                            uiDoc.Document,
                            strategy.StrategyType == StrategyType.OnlyFamilies));
                    linkInstance = (RevitLinkInstance)uiDoc.Document.GetElement(linkRef.ElementId);
                    element = linkInstance.GetLinkDocument().GetElement(linkRef.LinkedElementId);
                }
                else
                {
                    // The family-only flag is set for both OnlyFamilies and NestedFamilies, and
                    // the nested flag only for NestedFamilies.
                    var elementReference = uiDoc.Selection.PickObject(
                        ObjectType.Element,
                        new SelectionFilter(
                            filter,
                            preFilter,
                            strategy.StrategyType is StrategyType.OnlyFamilies or StrategyType.NestedFamilies,
                            strategy.StrategyType == StrategyType.NestedFamilies));
                    element = uiDoc.Document.GetElement(elementReference);
                }

                return linkInstance != null
                    ? new ElementWrapper(element, linkInstance)
                    : new ElementWrapper(element);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }

            return null;
        }

        /// <summary>
        /// The selection filter here adds no family restrictions, and the direct cast assumes the
        /// source filter lets through only structural connection handlers. A cancelled pick returns
        /// null.
        /// </summary>
        private ConnectionWrapper PickStructuralConnection(ElementApplyFilter filter, ElementApplyFilter preFilter)
        {
            try
            {
                var uiDoc = ModPlus.UiApplication.ActiveUIDocument;
                var elementReference = uiDoc.Selection.PickObject(
                    ObjectType.Element,
                    new SelectionFilter(
                        filter,
                        preFilter,
                        false,
                        false));
                var structuralConnectionHandler = (StructuralConnectionHandler)uiDoc.Document.GetElement(elementReference);
                return new ConnectionWrapper(structuralConnectionHandler);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }

            return null;
        }

        /// <summary>
        /// The rule's categories are used when any exist; otherwise the filter's
        /// SourceCategoriesOverride is used. The result is lazy and is materialized by the caller's
        /// ToList.
        /// </summary>
        private IEnumerable<ElementWrapperLight> GetSystems(List<BuiltInCategory> categories, ElementApplyFilter filter, ElementApplyFilter preFilter)
        {
            var apply = categories.Count > 0 ? categories : filter.SourceCategoriesOverride;
            return SelectionService.GetElementsOfCategories(apply)
                .Where(e => IsMatch(preFilter, e) && IsMatch(filter, e))
                .Select(e => new ElementWrapper(e));
        }

        /// <summary>
        /// A null or empty filter counts as a match, so an absent filter never removes an element.
        /// </summary>
        private static bool IsMatch(ElementApplyFilter filter, Element element)
        {
            return filter is null || filter.IsEmpty() || filter.IsMatch(element);
        }

        #endregion

        /// <summary>
        /// Checks run in order: link instances are rejected, family rules apply, then the
        /// pre-filter, then the filter. Example: with nestedFamilies set, a top-level family
        /// instance is rejected because its SuperComponent is null.
        /// </summary>
        private class SelectionFilter : ISelectionFilter
        {
            private readonly ElementApplyFilter filter;
            private readonly ElementApplyFilter preFilter;
            private readonly bool onlyFamilies;
            private readonly bool nestedFamilies;

            public SelectionFilter(
                ElementApplyFilter filter,
                ElementApplyFilter preFilter,
                bool onlyFamilies,
                bool nestedFamilies)
            {
                this.filter = filter;
                this.preFilter = preFilter;
                this.onlyFamilies = onlyFamilies;
                this.nestedFamilies = nestedFamilies;
            }

            public bool AllowElement(Element elem)
            {
                if (elem is RevitLinkInstance)
                    return false;

                if (elem is FamilyInstance familyInstance)
                {
                    if (nestedFamilies && familyInstance.SuperComponent == null)
                        return false;
                }
                else
                {
                    if (onlyFamilies)
                        return false;
                }

                if (preFilter is not null && !preFilter.IsEmpty() && !preFilter.IsMatch(elem))
                    return false;

                // With a non-empty filter, the filter alone decides; with none, any element that
                // passed the earlier checks is allowed.
                if (filter is not null && !filter.IsEmpty())
                    return filter.IsMatch(elem);

                return true;
            }

            /// <summary>
            /// Every reference is accepted, so all filtering in host picks happens in AllowElement.
            /// </summary>
            public bool AllowReference(Reference reference, XYZ position)
            {
                return true;
            }
        }

        /// <summary>
        /// In a linked pick the host sees only the link instance, so AllowElement admits everything
        /// and the real checks run in AllowReference against the element inside the link.
        /// </summary>
        private class LinkedSelectionFilter : ISelectionFilter
        {
            private readonly ElementApplyFilter filter;
            private readonly ElementApplyFilter preFilter;
            private readonly Document doc;
            private readonly bool onlyFamilies;

            public LinkedSelectionFilter(
                ElementApplyFilter filter,
                ElementApplyFilter preFilter,
                Document doc,
                bool onlyFamilies)
            {
                this.filter = filter;
                this.preFilter = preFilter;
                this.doc = doc;
                this.onlyFamilies = onlyFamilies;
            }

            public bool AllowElement(Element elem)
            {
                return true;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                var hasFilter = filter is not null && !filter.IsEmpty();
                var hasPreFilter = preFilter is not null && !preFilter.IsEmpty();
                // The family-only and filter checks run only when at least one filter is
                // non-empty. With neither, every linked reference is allowed.
                if (hasFilter || hasPreFilter)
                {
                    // Resolves the linked element through the host's link instance. If it cannot
                    // be resolved, control reaches the final return true and the reference is
                    // allowed.
                    var hostLink = doc.GetElement(reference.ElementId) as RevitLinkInstance;
                    var linkDocumentElement = hostLink?.GetLinkDocument().GetElement(reference.LinkedElementId);
                    if (linkDocumentElement is not null)
                    {
                        if (onlyFamilies && linkDocumentElement is not FamilyInstance)
                            return false;
                        if (hasPreFilter && !preFilter.IsMatch(linkDocumentElement))
                            return false;
                        return !hasFilter || filter.IsMatch(linkDocumentElement);
                    }
                }

                return true;
            }
        }
    }
}
