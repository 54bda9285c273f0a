/*
 * Backs a Revit window that colorizes elements by user-defined conditions and keeps its state in
 * step with the active Revit document. Pattern lists and the colorize service are rebuilt from the
 * document when the window loads and when a view in another non-family document is activated.
 * Commands add, clone, delete and edit conditions of the selected configuration. Most edits, swaps
 * and view switches end in ValidateCurrentConfiguration, which sets IsEnabledExecute and
 * WarningMessage. Execute picks the target views, runs the chosen work mode inside one Revit
 * transaction and then shows the collected results.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using mprColorizer.Enums;
using mprColorizer.Models;
using mprColorizer.Services;
using mprColorizer.Utils;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Contexts;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace mprColorizer.ViewModels
{
    public partial class MainContext : ConfigurationsContext<mprColorizer.Models.Configuration>
    {
        /// <summary>
        /// Recreated by FillDocumentData and on every view activation within the same document, so
        /// its Views list only lives until the next switch; Execute clears and refills that list
        /// before each run.
        /// </summary>
        private ColorizeService _colorizeService;
        /// <summary>
        /// The same instance is handed to every ColorizeService created here; Execute clears it
        /// before a run and shows it after the commit.
        /// </summary>
        private readonly ResultService _resultService;
        /// <summary>
        /// When false, both add-condition commands refuse to add a condition once five exist.
        /// </summary>
        private readonly bool _isFullVersion;
        private readonly UIApplication _uiApplication;
        /// <summary>
        /// Hash of the last non-family document seen on view activation; a different hash triggers
        /// a reload of the pattern lists and of pattern data in all configurations.
        /// </summary>
        private int _docHash;
        private readonly mprColorizer.Services.PatternUtils _patternUtils;
        /// <summary>
        /// Replaced with a new collection by FillDocumentData rather than edited in place, so
        /// bindings are notified through the property setter.
        /// </summary>
        private ObservableCollection<mprColorizer.Models.FillPatternElementWrapper> _patternElements;
        private ObservableCollection<mprColorizer.Models.LinePatternElementWrapper> _linePatternElements;
        private bool _isOpenPopupWithConditions;
        /// <summary>
        /// Cleared at the start of every validation and set only when a new template cannot be
        /// created from the active view.
        /// </summary>
        private string _warningMessage;
        private bool _isFamilyDocument;
        /// <summary>
        /// Written only by ValidateCurrentConfiguration.
        /// </summary>
        private bool _isEnabledExecute;

        public ObservableCollection<mprColorizer.Models.FillPatternElementWrapper> PatternElements
        {
            get => _patternElements;
            set
            {
                if (Equals(value, _patternElements)) return;
                _patternElements = value;
                OnPropertyChanged(nameof(PatternElements));
            }
        }

        public ObservableCollection<mprColorizer.Models.LinePatternElementWrapper> LinePatternElements
        {
            get => _linePatternElements;
            set
            {
                if (Equals(value, _linePatternElements)) return;
                _linePatternElements = value;
                OnPropertyChanged(nameof(LinePatternElements));
            }
        }

        public bool IsOpenPopupWithConditions
        {
            get => _isOpenPopupWithConditions;
            set
            {
                if (_isOpenPopupWithConditions == value) return;
                _isOpenPopupWithConditions = value;
                OnPropertyChanged(nameof(IsOpenPopupWithConditions));
            }
        }

        public string WarningMessage
        {
            get => _warningMessage;
            set
            {
                if (_warningMessage == value) return;
                _warningMessage = value;
                OnPropertyChanged(nameof(WarningMessage));
            }
        }

        public bool IsEnabledExecute
        {
            get => _isEnabledExecute;
            set
            {
                if (_isEnabledExecute == value) return;
                _isEnabledExecute = value;
                OnPropertyChanged(nameof(IsEnabledExecute));
            }
        }

        public bool IsFamilyDocument
        {
            get => _isFamilyDocument;
            set
            {
                if (value == _isFamilyDocument) return;
                _isFamilyDocument = value;
                OnPropertyChanged(nameof(IsFamilyDocument));
            }
        }

        /// <summary>
        /// Each read of a command property here builds a new command instance.
        /// </summary>
        public ICommand SwitchPopup => new RelayCommand(() =>
        {
            IsOpenPopupWithConditions = !IsOpenPopupWithConditions;
        });

        /// <summary>
        /// The limit counts conditions of every kind, so with five conditions of any mix the
        /// message is shown. Both random colors are drawn against the same used-colors list, which
        /// is computed once and not updated between the two calls.
        /// </summary>
        public ICommand AddStandardCondition => new ModPlusAPI.Mvvm.RelayCommand<ModPlusWindow>(window => SafeExecute.Execute(() =>
        {
            IsOpenPopupWithConditions = false;
            if (!_isFullVersion && Configuration.Conditions.Count >= 5)
            {
                DialogManager.ShowMessageAsync(window, Language.GetItem("t6"), string.Empty);
            }
            else
            {
                var condition = new StandardCondition();

                // New random color
                var usedColors = Configuration.GetUsedColors().ToList();
                condition.Color = ColorUtils.GetRandomColor(usedColors);
                condition.ColorEdges = ColorUtils.GetRandomColor(usedColors);
                Configuration.Conditions.Add(condition);
            }
        }));

        /// <summary>
        /// Unlike a standard condition, this kind gets no random color here.
        /// </summary>
        public ICommand AddByParameterValuesCondition => new ModPlusAPI.Mvvm.RelayCommand<ModPlusWindow>(window => SafeExecute.Execute(() =>
        {
            IsOpenPopupWithConditions = false;
            if (!_isFullVersion && Configuration.Conditions.Count >= 5)
            {
                DialogManager.ShowMessageAsync(window, Language.GetItem("t6"), string.Empty);
            }
            else
            {
                var condition = new ByParameterValuesCondition();
                Configuration.Conditions.Add(condition);
            }
        }));

        /// <summary>
        /// Cycles the zone through the values 0, 1 and 2: for example 2 becomes 3, which exceeds 2
        /// and wraps back to 0.
        /// </summary>
        public ICommand SwitchColorizeZone => new ModPlusAPI.Mvvm.RelayCommand<BaseCondition>(condition => SafeExecute.Execute(() =>
            {
                var v = (int)condition.ColorizeZone + 1;
                if (v > 2)
                    v = 0;
                condition.ColorizeZone = (RenbeRia.Enums.ColorizeZone)v;
            }));

        /// <summary>
        /// A cloned standard condition gets a new random fill color but keeps the cloned edge
        /// color; a by-parameter clone is added as is; any other condition type adds nothing.
        /// </summary>
        public ICommand CloneCondition => new ModPlusAPI.Mvvm.RelayCommand<BaseCondition>(condition => SafeExecute.Execute(() =>
        {
            switch (condition)
            {
                case StandardCondition standardCondition:
                    {
                        var newCondition = standardCondition.Clone();
                        // New random color
                        var usedColors = Configuration.GetUsedColors().ToList();
                        newCondition.Color = ColorUtils.GetRandomColor(usedColors);
                        Configuration.Conditions.Add(newCondition);
                        break;
                    }

                case ByParameterValuesCondition filterCondition:
                    Configuration.Conditions.Add(filterCondition.Clone());
                    break;
            }
        }));

        /// <summary>
        /// Removal raises CollectionChanged on the conditions, which reruns validation whenever
        /// ConditionsOnCollectionChanged is attached.
        /// </summary>
        public ICommand DeleteCondition => new ModPlusAPI.Mvvm.RelayCommand<BaseCondition>(condition => SafeExecute.Execute(() =>
        {
            Configuration.Conditions.Remove(condition);
        }));

        /// <summary>
        /// Uses whichever colorize service is current, which may have been recreated by a view
        /// switch.
        /// </summary>
        public ICommand SelectElementsCondition => new ModPlusAPI.Mvvm.RelayCommand<BaseCondition>(condition => SafeExecute.Execute(() =>
        {
            _colorizeService.SelectElements(condition);
        }));

        /// <summary>
        /// The call to Execute is wrapped in RenbeRiaEvent.Run, the same wrapper used for the
        /// ViewActivated subscription, whereas SelectElementsCommand calls its method directly.
        /// </summary>
        public ICommand ExecuteCommand => new ModPlusAPI.Mvvm.RelayCommand<ModPlusWindow>(win => RenbeRia.RenbeRiaEvent.Run(() => Execute(win)));

        public ICommand SelectElementsCommand => new ModPlusAPI.Mvvm.RelayCommand<ModPlusWindow>(SelectElements);

        /// <summary>Команда назаначения одного выбранного шаблона заливки для всех значений параметра</summary>
        public ICommand AssignFillPatternToAllParameterColorsCommand => new RelayCommand<ParameterColor>(
            pc => SafeExecute.Execute(
                () =>
                {
                    if (pc == null)
                        return;
                    if (Configuration == null)
                        return;

                    // The owning condition is found by searching every by-parameter condition for
                    // a list that contains pc; the first match wins, and if none contains it
                    // nothing changes.
                    var condition = Configuration.Conditions
                        .OfType<ByParameterValuesCondition>()
                        .FirstOrDefault(c => c.ParameterColors.Contains(pc));
                    if (condition == null)
                        return;
                    // The pattern is read once, then copied into every entry of that list, pc
                    // included.
                    var selectedFillPattern = pc.FillPattern;
                    foreach (var parameterColor in condition.ParameterColors)
                    {
                        parameterColor.FillPattern = selectedFillPattern;
                    }
                }));

        /// <summary>Команда назаначения одного выбранного шаблона линий для всех значений параметра</summary>
        public ICommand AssignLinePatternToAllParameterColorsCommand => new RelayCommand<ParameterColor>(
            pc => SafeExecute.Execute(
                () =>
                {
                    if (pc == null)
                        return;
                    if (Configuration == null)
                        return;

                    // Same lookup as for fill patterns: first condition whose list holds pc,
                    // otherwise no change.
                    var condition = Configuration.Conditions
                        .OfType<ByParameterValuesCondition>()
                        .FirstOrDefault(c => c.ParameterColors.Contains(pc));
                    if (condition == null)
                        return;
                    var selectedLinePattern = pc.LinePattern;
                    foreach (var parameterColor in condition.ParameterColors)
                    {
                        parameterColor.LinePattern = selectedLinePattern;
                    }
                }));

        /// <summary>
        /// Pattern lists are filled from the active document before the view-activation handler is
        /// attached.
        /// </summary>
        public override void OnLoaded()
        {
            FillDocumentData(_uiApplication.ActiveUIDocument.Document);

            RenbeRia.RenbeRiaEvent.Run(() =>
                SafeExecute.Execute(() => _uiApplication.ViewActivated += UiApplicationOnViewActivated));
        }

        /// <summary>
        /// Detaches the handler that OnLoaded attached.
        /// </summary>
        public override void OnClosed() =>
            RenbeRia.RenbeRiaEvent.Run(() =>
                SafeExecute.Execute(() => _uiApplication.ViewActivated -= UiApplicationOnViewActivated));

        /// <summary>
        /// Fills pattern data of this single configuration from the active document.
        /// </summary>
        public override void PrepareConfiguration(mprColorizer.Models.Configuration configuration) =>
            _patternUtils.FillIntoConfigurations(
                _uiApplication.ActiveUIDocument.Document, 
                new[] { configuration });

        public override void OnConfigurationsLoaded() => ValidateCurrentConfiguration();

        public override void OnConfigurationsSaving()
        {

        }

        /// <summary>
        /// On a Configuration swap the handler is detached and then attached, so it is never
        /// attached twice to the same collection; validation still runs when Configuration becomes
        /// null, which disables execution.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Configuration))
            {
                // subscribe changed event for new configuration
                if (Configuration != null)
                {
                    Configuration.Conditions.CollectionChanged -= ConditionsOnCollectionChanged;
                    Configuration.Conditions.CollectionChanged += ConditionsOnCollectionChanged;
                }

                ValidateCurrentConfiguration();
            }
        }

        /// <summary>
        /// Receives the configuration about to be replaced; detaching it stops later edits to that
        /// configuration from triggering validation.
        /// </summary>
        private void OnOnConfigurationChanging(object sender, mprColorizer.Models.Configuration e)
        {
            // Unsubscribe event for configuration changed
            if (e != null)
            {
                e.Conditions.CollectionChanged -= ConditionsOnCollectionChanged;
            }
        }

        private void OnOnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateCurrentConfiguration();
        }

        private void ConditionsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ValidateCurrentConfiguration();
        }

        /// <summary>
        /// Notifies bindings under the name HasConfigurations, which has no field in this file.
        /// </summary>
        private void ConfigurationsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
            OnPropertyChanged("HasConfigurations");

        private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                var doc = e.Document;
                // For a family document only the flag changes; pattern lists, the service and
                // validation stay as they were.
                if (doc.IsFamilyDocument)
                {
                    IsFamilyDocument = true;
                }
                else
                {
                    IsFamilyDocument = false;
                    // The document hash only detects a switch to another document; on the same
                    // document the pattern lists are kept, the colorize service is recreated,
                    // dropping its previous view list, and validation reruns for the new view.
                    var hash = doc.GetHashCode();
                    if (_docHash != hash)
                    {
                        _docHash = hash;
                        FillDocumentData(doc);
                        // Pattern data is refilled into every configuration, not only the selected
                        // one.
                        _patternUtils.FillIntoConfigurations(doc, Configurations);
                    }
                    else
                    {
                        _colorizeService = new ColorizeService(_resultService);
                    }

                    ValidateCurrentConfiguration();
                }
            });
        }

        /// <summary>Fill common data from current document</summary>
        /// <param name="doc">Activate document into ui application</param>
        private void FillDocumentData(Document doc)
        {
            // A new service per document starts with an empty Views list.
            _colorizeService = new ColorizeService(_resultService);
                        
            var patternElements = new ObservableCollection<mprColorizer.Models.FillPatternElementWrapper>();
            foreach (var elementsWrapper in _patternUtils.GetFillPatternElementWrappers(doc))             
                patternElements.Add(elementsWrapper);
            
            PatternElements = patternElements;

            var linesPatternElements = new ObservableCollection<mprColorizer.Models.LinePatternElementWrapper>();
            foreach (var elementsWrapper in _patternUtils.GetLinePatternElementWrappers(doc))             
                linesPatternElements.Add(elementsWrapper);
            
            LinePatternElements = linesPatternElements;
        }

        /// <summary>
        /// Checks run in order: no configuration, then no conditions, then, only in
        /// template-creation mode with a new template, whether the active view can produce one. For
        /// example, SetForElements with one condition ends with execution enabled and no warning.
        /// </summary>
        private void ValidateCurrentConfiguration()
        {
            WarningMessage = string.Empty;
            if (Configuration == null)
            {
                IsEnabledExecute = false;
                return;
            }

            if (!Configuration.Conditions.Any())
            {
                IsEnabledExecute = false;
                return;
            }

            // The active view comes from RenbeRia.ModPlus.UiApplication, not from the
            // _uiApplication field.
            var activeView = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
            if (Configuration.WorkMode == mprColorizer.Enums.WorkMode.CreateTemplateWithFilters)
                if (Configuration.TemplateMode == mprColorizer.Enums.TemplateMode.CreateNew)
                    if (!activeView.IsViewValidForTemplateCreation())
                    {
                        WarningMessage = Language.GetItem("t19");
                        IsEnabledExecute = false;
                        return;
                    }

            IsEnabledExecute = true;
        }

        /// <summary>
        /// In template-creation mode every condition needs at least one category and one equality
        /// parameter; if a single condition lacks either, a message is shown and nothing is
        /// selected.
        /// </summary>
        private void SelectElements(ModPlusWindow win)
        {
            if (!Configuration.Conditions.Any())
            {
                DialogManager.ShowMessageAsync(win, Language.GetItem("t2"), string.Empty);
            }
            else if (Configuration.WorkMode == mprColorizer.Enums.WorkMode.CreateTemplateWithFilters)
            {
                if (Configuration.Conditions
                    .Any(c => !c.ElementApplyFilter.Categories.Any() ||
                              !c.ElementApplyFilter.EqualityParameters.Any()))
                {
                    DialogManager.ShowMessageAsync(win, Language.GetItem("t7"),
                        Language.GetItem("t3"));
                }
                else
                {
                    _colorizeService.SelectElements(Configuration);
                }
            }
            else
            {
                _colorizeService.SelectElements(Configuration);
            }
        }

        private void Execute(ModPlusWindow win)
        {
            // The same guards as SelectElements, but each failing branch returns before any state
            // is touched.
            if (!Configuration.Conditions.Any())
            {
                DialogManager.ShowMessageAsync(win, Language.GetItem("t2"), string.Empty);
                return;
            }

            if (Configuration.WorkMode == mprColorizer.Enums.WorkMode.CreateTemplateWithFilters)
            {
                if (Configuration.Conditions.Any(c =>
                    !c.ElementApplyFilter.Categories.Any() ||
                    !c.ElementApplyFilter.EqualityParameters.Any()))
                {
                    DialogManager.ShowMessageAsync(win, Language.GetItem("t7"),
                        Language.GetItem("t3"));
                    return;
                }
            }

            // Results and target views are cleared before views are picked, so nothing from a
            // previous run carries over; if view selection then yields nothing, the method returns
            // with both left empty and the document untouched.
            _resultService.Clear();
            // clear views collection
            _colorizeService.Views.Clear();
            if (Configuration.SelectionMode == mprColorizer.Enums.SelectionMode.SelectedViews)
            {
                // SelectViews yields an empty sequence when the selection service returns null.
                var selectedViews = SelectViews().ToList();
                if (!selectedViews.Any())
                    return;
                _colorizeService.Views.AddRange(selectedViews);
            }
            else
            {
                _colorizeService.Views.Add(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView);
            }

            // The transaction is named with the plugin's localized name.
            var transaction = new Autodesk.Revit.DB.Transaction(
                RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document,
                Language.GetPluginLocalName(ModPlusConnector.Instance));
            transaction.Start();
            // The body commits after the chosen mode finishes; the second delegate passed rolls
            // the transaction back and the third disposes it.
            SafeExecute.Execute(() =>
            {
                switch (Configuration.WorkMode)
                {
                    case mprColorizer.Enums.WorkMode.SetForElements:
                        _colorizeService.ColorizeElements(Configuration);
                        break;
                    case mprColorizer.Enums.WorkMode.ReturnElementOverView:
                        _colorizeService.StandardColorSchema(Configuration);
                        break;
                    case mprColorizer.Enums.WorkMode.CreateTemplateWithFilters:
                        _colorizeService.CreateTemplate(Configuration, _resultService);
                        break;
                    default:
                        // An unknown work mode throws before Commit is reached.
                        throw new ArgumentOutOfRangeException();
                }

                transaction.Commit();

                // Results are shown only after Commit, with the Revit window handle and "; "
                // passed in.
                _resultService.Show(RenbeRia.ModPlus.GetRevitWindowHandle(), null, "; ");
            }, () => transaction.RollBack(), () =>
            {
                transaction.Dispose();
            });
        }

        private IEnumerable<View> SelectViews()
        {
            var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
            var selectedViews = RenbeRia.Services.ViewsSelectionService.SelectViews();
            if (selectedViews == null)
                return Array.Empty<View>();
            // Ids are turned into elements, and anything that is not a View, including a null
            // lookup, is dropped by OfType.
            return selectedViews.Select(doc.GetElement).OfType<View>();
        }
    }
}
