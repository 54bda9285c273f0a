/*
 * Holds one bindable, XML-serializable rule that pairs a source and a target element filter with a
 * formula, a match key and a target group key. Setters for the filters and keys move event
 * subscriptions from the old object to the new one, so changes inside nested objects surface as
 * property changes on the rule. The rule round-trips through a "~$~"-joined string and rebuilds
 * from it, applying fields selectively by strategy type. The Get*ElementFilter and Get*Categories
 * methods merge the rule's own filters with a Strategy's filters and pre-filters to produce the
 * effective query.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using RenbeRia.Models;
using RenbeRia.Utils;
using belviRex.Enums;
using belviRex.Services;
using belviRex.View.Controls;

namespace belviRex.Models
{
    [Serializable]
    public class Rule : ObservableObject, ModPlusAPI.Abstractions.ICloneable<Rule>
    {
        /// <summary>
        /// These fields are only assigned through their property setters, which detach handlers
        /// from the previous object before attaching them to the new one.
        /// </summary>
        private ElementApplyFilter _sourceElementFilter;
        private ElementApplyFilter _targetElementFilter;
        private int _id;
        private string _name;
        private bool _isOpenNamePopup;
        private bool _isVisibleFormulaPreview;
        private string _brushName;
        private MatchKey _matchKey;
        private GroupKey _targetGroupKey;
        /// <summary>
        /// New rules start checked, while Clone explicitly produces an unchecked copy.
        /// </summary>
        private bool _isChecked = true;

        public Rule()
        {
            // Assigning through the setters rather than the fields attaches the collection and key
            // handlers from the start; HasGrouping and RequiresGrouping dereference MatchKey,
            // TargetGroupKey and Formula without null checks, so these must be non-null.
            SourceElementFilter = new ElementApplyFilter();
            TargetElementFilter = new ElementApplyFilter();
            Formula = new Formula.Formula();
            MatchKey = new MatchKey();
            TargetGroupKey = new GroupKey();
        }

        public int Id
        {
            get => _id;
            set
            {
                if (value == _id)
                    return;
                _id = value;
                OnPropertyChanged();
                // DisplayName falls back to Id, so an Id change can change the displayed text.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayName));
                // Name drives both DisplayName and HasName, so both are re-raised.
                OnPropertyChanged(nameof(HasName));
            }
        }

        [XmlIgnore]
        public bool HasName => !string.IsNullOrEmpty(Name);

        /// <summary>
        /// With Name null or empty and Id 7, this yields "7"; with Name "Walls" it yields "Walls".
        /// </summary>
        [XmlIgnore]
        public string DisplayName => string.IsNullOrEmpty(Name) ? Id.ToString() : Name;

        [XmlIgnore]
        public bool IsOpenNamePopup
        {
            get => _isOpenNamePopup;
            set
            {
                if (value == _isOpenNamePopup)
                    return;
                _isOpenNamePopup = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new RelayCommand is created on every read; it only toggles the popup flag.
        /// </summary>
        public System.Windows.Input.ICommand SwitchIsOpenNamePopupCommand => new RelayCommand(() => IsOpenNamePopup = !IsOpenNamePopup);

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                OnPropertyChanged();
            }
        }

        public string BrushName
        {
            get => _brushName;
            set
            {
                if (value == _brushName) return;
                _brushName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Background));
            }
        }

        [XmlIgnore]
        public SolidColorBrush Background
        {
            get
            {
                // "Standard" is treated the same as no brush and gives a transparent background.
                if (string.IsNullOrEmpty(BrushName) || BrushName == "Standard") return Brushes.Transparent;
                try
                {
                    // The resource is looked up on MainWindow if it exists, otherwise on the
                    // current PaletteControl; with neither available, or a resource that is not a
                    // SolidColorBrush, the result is Transparent.
                    return (Command.MainWindow ?? (FrameworkElement)PaletteControl.Current)?.TryFindResource(BrushName) as SolidColorBrush ?? Brushes.Transparent;
                }
                catch
                {
                    // Any exception during resource lookup also falls back to Transparent rather
                    // than breaking the binding.
                    return Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Lets callers make bindings re-read Background when the available resources change but
        /// BrushName itself does not.
        /// </summary>
        internal void RefreshBackground() => OnPropertyChanged(nameof(Background));

        public ElementApplyFilter SourceElementFilter
        {
            get => _sourceElementFilter;
            set
            {
                // The setter has no equality check, so reassigning the same instance unsubscribes
                // and resubscribes once, leaving exactly one handler.
                if (_sourceElementFilter != null) _sourceElementFilter.Categories.CollectionChanged -= SourceCategoriesOnCollectionChanged;
                _sourceElementFilter = value;
                if (_sourceElementFilter != null) _sourceElementFilter.Categories.CollectionChanged += SourceCategoriesOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        public ElementApplyFilter TargetElementFilter
        {
            get => _targetElementFilter;
            set
            {
                if (_targetElementFilter != null) _targetElementFilter.Categories.CollectionChanged -= TargetCategoriesOnCollectionChanged;
                _targetElementFilter = value;
                if (_targetElementFilter != null) _targetElementFilter.Categories.CollectionChanged += TargetCategoriesOnCollectionChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property: replacing or editing Formula raises no notification, so
        /// RequiresGrouping is not re-announced.
        /// </summary>
        public Formula.Formula Formula { get; set; }

        public MatchKey MatchKey
        {
            get => _matchKey;
            set
            {
                if (_matchKey != null) _matchKey.PropertyChanged -= GroupKeyOnPropertyChanged;
                _matchKey = value;
                if (_matchKey != null) _matchKey.PropertyChanged += GroupKeyOnPropertyChanged;
                OnPropertyChanged();
                // HasGrouping depends on MatchKey, so a new key object must re-announce it.
                OnPropertyChanged(nameof(HasGrouping));
            }
        }

        /// <summary>Legacy XML deserialization sink for the old <c>&lt;SourceGroupKey&gt;</c> element.</summary>
        [System.Xml.Serialization.XmlElement("SourceGroupKey")]
        public GroupKey LegacySourceGroupKey { get; set; }

        public GroupKey TargetGroupKey
        {
            get => _targetGroupKey;
            set
            {
                // MatchKey and TargetGroupKey share GroupKeyOnPropertyChanged, so a change in
                // either re-raises grouping state.
                if (_targetGroupKey != null)   
                    _targetGroupKey.PropertyChanged -= GroupKeyOnPropertyChanged;
                _targetGroupKey = value;
                if (_targetGroupKey != null)    
                    _targetGroupKey.PropertyChanged += GroupKeyOnPropertyChanged;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasGrouping));
            }
        }
        
        [XmlIgnore]
        public bool HasGrouping => !MatchKey.IsEmpty || !TargetGroupKey.IsEmpty;
        
        [XmlIgnore]
        public bool RequiresGrouping => HasGrouping || Formula.HasGroupFunctions;

        [XmlIgnore]
        public bool IsVisibleFormulaPreview
        {
            get => _isVisibleFormulaPreview;
            set
            {
                if (_isVisibleFormulaPreview == value) return;
                _isVisibleFormulaPreview = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand SwitchIsVisibleFormulaPreviewCommand => new RelayCommand(() => IsVisibleFormulaPreview = !IsVisibleFormulaPreview);

        /// <summary>
        /// Hides the window, lets the user pick one element in Revit, then narrows the source
        /// filter to exactly that element: its category plus a single "ID" Equals parameter holding
        /// the element id. The third delegate passed to SafeExecute.Execute reopens the window
        /// modeless.
        /// </summary>
        public System.Windows.Input.ICommand PickSourceElementCommand => new RelayCommand<MainWindow>(win => SafeExecute.Execute(() =>
        {
            win.Hide();
            try
            {
                var reference = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.PickObject(ObjectType.Element);
                var element = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(reference);
                // Existing categories and equality parameters are cleared first, so the picked
                // element replaces any earlier source selection instead of being added to it.
                SourceElementFilter.Categories.Clear();
                SourceElementFilter.Categories.Add(new RevitBuiltInCategory(element.Category.Id.ToBuiltInCategory()));
                SourceElementFilter.EqualityParameters.Clear();
                var eqVal = new EqualityParameterValue { Name = "ID", EqualityType = RenbeRia.Enums.ParameterEqualityType.Equals };
                eqVal.Values.Add(element.Id.ToString());
                SourceElementFilter.EqualityParameters.Add(eqVal);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // ignore
            }
        }, () =>
        {
            // ignore
        }, () => RenbeRia.ModPlus.ShowModeless(win)));

        /// <summary>
        /// Both key properties are raised regardless of which key sent the event, so bindings to
        /// either refresh.
        /// </summary>
        private void GroupKeyOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasGrouping));
            OnPropertyChanged(nameof(MatchKey));
            OnPropertyChanged(nameof(TargetGroupKey));
        }

        private void SourceCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Category add/remove inside the filter is reported as a change of the whole filter
            // property.
            OnPropertyChanged(nameof(SourceElementFilter));
        }

        private void TargetCategoriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TargetElementFilter));
        }

        /// <summary>
        /// Nested objects are copied through their own Clone; BrushName and LegacySourceGroupKey
        /// are not carried over, and IsChecked is reset to false.
        /// </summary>
        public Rule Clone() => new Rule
        {
            Id = Id,
            Name = Name,
            Formula = Formula.Clone(),
            TargetElementFilter = TargetElementFilter.Clone(),
            SourceElementFilter = SourceElementFilter.Clone(),
            MatchKey = MatchKey.Clone(),
            TargetGroupKey = TargetGroupKey.Clone(),
            IsChecked = false
        };

        internal string GetStringRepresent()
        {
            // The order of the eight joined fields defines the indexes 0 to 7 that
            // SetFromStringRepresent reads back.
            const string constSeparator = "~$~";
            return string.Join(constSeparator, 
                SourceElementFilter.CategoriesString,
                SourceElementFilter.EqualityParametersString,
                TargetElementFilter.CategoriesString,
                TargetElementFilter.EqualityParametersString,
                Formula.GetStringRepresent(),
                Name,
                TargetGroupKey.GetStringRepresent(),
                MatchKey.GetStringRepresent());
        }

        internal void SetFromStringRepresent(string str, StrategyType strategyType)
        {
            // StringSplitOptions.None keeps empty fields, so an empty Name or filter still
            // occupies its slot and later indexes stay aligned.
            var values = str.Split(new [] { "~$~" }, StringSplitOptions.None);
            // Starts null and is passed by ref so the filter setters can report parameters they
            // could not resolve.
            List<string> missingParams = default;
            // Source fields are applied only for strategy types that have a source element;
            // otherwise indexes 0 and 1 are ignored.
            if (StrategyBehavior.HasSourceElement(strategyType))
            {
                // Categories are filled only when the filter has none yet, while parameters are
                // applied whenever the stored text is non-empty.
                if (!string.IsNullOrEmpty(values[0]) && !SourceElementFilter.Categories.Any())
                    SourceElementFilter.SetCategoriesFromStringRepresentation(values[0],ref missingParams);
                if (!string.IsNullOrEmpty(values[1]))
                    SourceElementFilter.SetParametersFromStringRepresentation(values[1],ref missingParams);
            }
            if (!string.IsNullOrEmpty(values[2]) && !TargetElementFilter.Categories.Any())
                TargetElementFilter.SetCategoriesFromStringRepresentation(values[2],ref missingParams);
            if (!string.IsNullOrEmpty(values[3]))
                TargetElementFilter.SetParametersFromStringRepresentation(values[3],ref missingParams);
            // Formula, Name and TargetGroupKey are always overwritten, Name even with an empty
            // string.
            Formula.SetFromStringRepresent(values[4]);
            Name = values[5];
            TargetGroupKey.SetFromStringRepresent(values[6]);
            // The match key at index 7 is applied only for strategies that support key joins.
            if (StrategyBehavior.SupportsKeyJoin(strategyType))
                MatchKey.SetFromStringRepresent(values[7]);
        }

        internal ElementApplyFilter GetSourceElementFilter(Strategy strategy)
        {
            // Working on a clone keeps the strategy's categories and parameters out of the rule's
            // own filter.
            var r = SourceElementFilter.Clone();
            // Add categories
            if (!SourceElementFilter.Categories.Any())
            {
                foreach (var eaCategory in strategy.SourceElementFilter.Categories)
                {
                    r.Categories.Add(eaCategory);
                }
            }

            // Add equality parameters
            if (!SourceElementFilter.EqualityParameters.Any())
            {
                foreach (var eaEqualityParameter in strategy.SourceElementFilter.EqualityParameters)
                {
                    r.EqualityParameters.Add(eaEqualityParameter);
                }

                // The match type is taken from the strategy only when its parameters are used, so
                // it stays consistent with the parameter list.
                r.EqualityParametersMatchType = strategy.SourceElementFilter.EqualityParametersMatchType;
            }
            return r;
        }

        internal ElementApplyFilter GetTargetElementFilter(Strategy strategy)
        {
            // Same fallback logic as GetSourceElementFilter, applied to the target side.
            var r = TargetElementFilter.Clone();
            // Add categories
            if (!TargetElementFilter.Categories.Any())
            {
                foreach (var eaCategory in strategy.TargetElementFilter.Categories)
                {
                    r.Categories.Add(eaCategory);
                }
            }

            // Add equality parameters
            if (!TargetElementFilter.EqualityParameters.Any())
            {
                foreach (var eaEqualityParameter in strategy.TargetElementFilter.EqualityParameters)
                {
                    r.EqualityParameters.Add(eaEqualityParameter);
                }

                r.EqualityParametersMatchType = strategy.TargetElementFilter.EqualityParametersMatchType;
            }
            return r;
        }

        /// <summary>
        /// Effective source categories after the strategy fallback, narrowed by the strategy's
        /// source pre-filter.
        /// </summary>
        internal List<RevitBuiltInCategory> GetSourceCategories(Strategy strategy) =>
            CombineCategories(strategy.SourceElementPreFilter, GetSourceElementFilter(strategy));

        internal List<RevitBuiltInCategory> GetTargetCategories(Strategy strategy) =>
            CombineCategories(strategy.TargetElementPreFilter, GetTargetElementFilter(strategy));

        // Pre-filter categories bound the result so Rule filters can never widen the query beyond what
        // the strategy declared.
        private static List<RevitBuiltInCategory> CombineCategories(ElementApplyFilter preFilter, ElementApplyFilter filter)
        {
            // Example: pre-filter {Walls, Doors} and filter {Doors, Windows} give {Doors}; an
            // empty filter gives {Walls, Doors}; a null or empty pre-filter returns the filter
            // unchanged.
            var result = filter.Categories.ToList();
            if (preFilter == null || preFilter.Categories.Count == 0)
                return result;
            if (result.Count == 0)
                return preFilter.Categories.ToList();

            // Membership is compared on SourceBuiltInCategory through a HashSet, not on the
            // RevitBuiltInCategory objects themselves.
            var preFilterCategories = new HashSet<Autodesk.Revit.DB.BuiltInCategory>(
                preFilter.Categories.Select(c => c.SourceBuiltInCategory));
            // Keeps the filter's order; with no overlap the result is an empty list.
            return result.Where(c => preFilterCategories.Contains(c.SourceBuiltInCategory)).ToList();
        }
    }
}
