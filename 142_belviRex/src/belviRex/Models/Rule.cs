/*
 * A bindable model of one rule: source and target element filters, a formula, a match key and a
 * target group key. Setters hook events on the nested filters' category collections and on both
 * keys. Those events re-raise notifications for this rule, so bindings on derived values such as
 * HasGrouping refresh when inner objects change. The rule also packs its data into a string of
 * eight "~$~"-separated fields and reads it back by position. When it is given a Strategy, each
 * empty part of its filters falls back to the strategy's part, and the result is then intersected
 * with the strategy's pre-filter categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Autodesk.Revit.Exceptions;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using belviRex.Formula;
using belviRex.Enums;
using belviRex.Services;
using RenbeRia;
using belviRex.View.Controls;

namespace belviRex.Models
{
    /// <summary>
    /// Правило
    /// </summary>
    [Serializable]
    public class Rule : ObservableObject, ICloneable<Rule>
    {
        /// <summary>
        /// Backing fields for the filter properties; the setters move the collection-changed
        /// subscriptions whenever these are replaced.
        /// </summary>
        private ElementApplyFilter _sourceElementFilter;
        private ElementApplyFilter _targetElementFilter;
        private int _id;
        private string _name;
        private bool _isOpenNamePopup;
        private bool _isVisibleFormulaPreview;
        private string _brushName;
        /// <summary>
        /// Shares one change handler with _targetGroupKey, so a change in either key raises the
        /// same set of notifications.
        /// </summary>
        private MatchKey _matchKey;
        private GroupKey _targetGroupKey;
        /// <summary>
        /// Starts as true for a new rule, but Clone always produces an unchecked copy.
        /// </summary>
        private bool _isChecked = true;

        /// <summary>
        /// Assigns through the properties rather than the fields so the setters attach their event
        /// handlers. It also leaves every nested object non-null, which HasGrouping,
        /// GetStringRepresent and the filter merge methods rely on, since they dereference these
        /// without checks.
        /// </summary>
        public Rule()
        {
            SourceElementFilter = new ElementApplyFilter();
            TargetElementFilter = new ElementApplyFilter();
            Formula = new belviRex.Formula.Formula();
            MatchKey = new MatchKey();
            TargetGroupKey = new GroupKey();
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                // The equality guard stops notifications from firing when a binding writes back an
                // unchanged value.
                if (value == _id)
                    return;
                _id = value;
                OnPropertyChanged(nameof(Id));
                // DisplayName falls back to Id when Name is empty, so a new Id must refresh it
                // too.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Имя правила (для отображения в численников)
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(DisplayName));
                // Name feeds both DisplayName and HasName, so all three are raised.
                OnPropertyChanged(nameof(HasName));
            }
        }

        /// <summary>
        /// Имеет ли правило имя
        /// </summary>
        [XmlIgnore]
        public bool HasName => !string.IsNullOrEmpty(Name);

        /// <summary>
        /// Отображаемое имя
        /// </summary>
        [XmlIgnore]
        public string DisplayName => string.IsNullOrEmpty(Name) ? Id.ToString() : Name;

        /// <summary>
        /// Открыт ли список имен
        /// </summary>
        [XmlIgnore]
        public bool IsOpenNamePopup
        {
            get => _isOpenNamePopup;
            set
            {
                if (value == _isOpenNamePopup)
                    return;
                _isOpenNamePopup = value;
                OnPropertyChanged(nameof(IsOpenNamePopup));
            }
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand; it simply flips the popup flag.
        /// </summary>
        public ICommand SwitchIsOpenNamePopupCommand => new RelayCommand(() => IsOpenNamePopup = !IsOpenNamePopup);

        /// <summary>
        /// Отмечено или нет
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if(_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Имя краски для раскраски строки
        /// </summary>
        public string BrushName
        {
            // A resource key, not a color; Background resolves it to a brush when read.
            get => _brushName;
            set
            {
                if (value == _brushName)
                    return;
                _brushName = value;
                OnPropertyChanged(nameof(BrushName));
                OnPropertyChanged(nameof(Background));
            }
        }

        /// <summary>
        /// Фоновый цвет строки
        /// </summary>
        [XmlIgnore]
        public SolidColorBrush Background
        {
            get
            {
                // An empty name or "Standard" means no highlight, and no resource lookup is made.
                if (string.IsNullOrEmpty(BrushName) || BrushName == "Standard")
                    return Brushes.Transparent;
                try
                {
                    // Prefers the main window as the lookup root and uses the palette control when
                    // there is no window. If the key is missing, or the resource is not a
                    // SolidColorBrush, the result is transparent.
                    var elementToUse = (FrameworkElement)Command.MainWindow ?? PaletteControl.Current;
                    return elementToUse?.TryFindResource(BrushName) is SolidColorBrush foundBrush ? foundBrush : Brushes.Transparent;
                }
                catch
                {
                    // Any failure during the lookup also falls back to transparent, so the row
                    // still renders.
                    return Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// Lets callers re-evaluate the background when the brush behind the same BrushName
        /// changes, for example after the resources are swapped.
        /// </summary>
        internal void RefreshBackground()
        {
            OnPropertyChanged(nameof(Background));
        }

        /// <summary>
        /// Фильтр исходных элементов
        /// </summary>
        public ElementApplyFilter SourceElementFilter
        {
            get => _sourceElementFilter;
            set
            {
                // Unsubscribes from the old filter first so that its later category edits no
                // longer raise notifications on this rule. Null is accepted on both the old and
                // the new side.
                if(_sourceElementFilter is not null)
                    _sourceElementFilter.Categories.CollectionChanged -= SourceCategoriesOnCollectionChanged;
                _sourceElementFilter = value;
                if(_sourceElementFilter is not null)
                    _sourceElementFilter.Categories.CollectionChanged += SourceCategoriesOnCollectionChanged;
                // This setter has no equality guard, so assigning the same instance unsubscribes
                // and resubscribes once and still raises the notification.
                OnPropertyChanged(nameof(SourceElementFilter));
            }
        }

        /// <summary>
        /// Фильтр целевых элементов
        /// </summary>
        public ElementApplyFilter TargetElementFilter
        {
            get => _targetElementFilter;
            set
            {
                if(_targetElementFilter is not null)
                    _targetElementFilter.Categories.CollectionChanged -= TargetCategoriesOnCollectionChanged;
                _targetElementFilter = value;
                if(_targetElementFilter is not null)
                    _targetElementFilter.Categories.CollectionChanged += TargetCategoriesOnCollectionChanged;
                // Category edits on the target filter reach bindings as a TargetElementFilter
                // change through TargetCategoriesOnCollectionChanged.
                OnPropertyChanged(nameof(TargetElementFilter));
            }
        }

        /// <summary>
        /// Формула правила
        /// </summary>
        public Formula.Formula Formula { get; set; }

        /// <summary>
        /// Группировка наборов исходных элементов
        /// </summary>
        public MatchKey MatchKey
        {
            get => _matchKey;
            set
            {
                if(_matchKey is not null)
                    _matchKey.PropertyChanged -= GroupKeyOnPropertyChanged;
                _matchKey = value;
                if(_matchKey is not null)
                    _matchKey.PropertyChanged += GroupKeyOnPropertyChanged;
                OnPropertyChanged(nameof(MatchKey));
                // HasGrouping reads MatchKey.IsEmpty, so replacing the key must refresh it.
                OnPropertyChanged(nameof(HasGrouping));
            }
        }

        /// <summary>
        /// Read from and written to the XML element named "SourceGroupKey". It is not copied by
        /// Clone and is not part of the string representation.
        /// </summary>
        [XmlElement("SourceGroupKey")]
        public GroupKey LegacySourceGroupKey { get; set; }
        
        /// <summary>
        /// Группировка вариантов целевых параметров
        /// </summary>
        public GroupKey TargetGroupKey
        {
            get => _targetGroupKey;
            set
            {
                if(_targetGroupKey is not null)
                    _targetGroupKey.PropertyChanged -= GroupKeyOnPropertyChanged;
                _targetGroupKey = value;
                if(_targetGroupKey is not null)
                    _targetGroupKey.PropertyChanged += GroupKeyOnPropertyChanged;
                OnPropertyChanged(nameof(TargetGroupKey));
                OnPropertyChanged(nameof(HasGrouping));
            }
        }

        /// <summary>
        /// Применена ли группировка
        /// </summary>
        [XmlIgnore]
        public bool HasGrouping => !MatchKey.IsEmpty || !TargetGroupKey.IsEmpty;

        /// <summary>
        /// Требуется ли группировка
        /// Группировка требуется, если указана группировка наборов исходных элементов, группировка результирующих элементов или функция
        /// </summary>
        [XmlIgnore]
        public bool RequiresGrouping => HasGrouping || Formula.HasGroupFunctions; // Когда в формуле используется функция агрегации - значит требуется группировка

        /// <summary>
        /// Открыта ли визуализация формул
        /// </summary>
        [XmlIgnore]
        public bool IsVisibleFormulaPreview
        {
            get => _isVisibleFormulaPreview;
            set
            {
                if (_isVisibleFormulaPreview == value)
                    return;
                _isVisibleFormulaPreview = value;
                OnPropertyChanged(nameof(IsVisibleFormulaPreview));
            }
        }

        /// <summary>
        /// Like the name popup command, this builds a fresh command on each read and toggles the
        /// preview flag.
        /// </summary>
        public ICommand SwitchIsVisibleFormulaPreviewCommand => new RelayCommand(() => IsVisibleFormulaPreview = !IsVisibleFormulaPreview);

        /// <summary>
        /// Выбор элемента добавление фильтра по виду и параметраам
        /// </summary>
        public ICommand PickSourceElementCommand => new RelayCommand<MainWindow>(win =>
        {
            // The window is hidden so the user can click in the Revit view. The last delegate
            // passed here reopens it as modeless.
            SafeExecute.Execute(
                () =>
                {
                    win.Hide();
                    try
                    {
                        // PickObject blocks until the user selects an element. Pressing Esc throws
                        // OperationCanceledException, which is caught below, so the filter is only
                        // touched after a successful pick.
                        var pickedRef = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element);
                        var el = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.GetElement(pickedRef);
                        // Replaces the categories with just the picked element's category, and the
                        // parameters with a single "ID" equals condition that holds the element's
                        // id.
                        SourceElementFilter.Categories.Clear();
                        SourceElementFilter.Categories.Add(new RevitBuiltInCategory(el.Category.Id.ToBuiltInCategory()));
                        SourceElementFilter.EqualityParameters.Clear();
                        var eqParameter = new EqualityParameterValue { Name = "ID", EqualityType = ParameterEqualityType.Equals };
                        eqParameter.Values.Add(el.Id.ToString());
                        SourceElementFilter.EqualityParameters.Add(eqParameter);
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                    {
                        // ignore
                    }
                },
                () => { },
                () => RenbeRia.ModPlus.ShowModeless(win));
        });

        /// <summary>
        /// The sender is not checked, so any property change on either key raises HasGrouping and
        /// both key properties together.
        /// </summary>
        private void GroupKeyOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasGrouping));
            OnPropertyChanged(nameof(MatchKey));
            OnPropertyChanged(nameof(TargetGroupKey));
        }

        private void SourceCategoriesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => OnPropertyChanged(nameof(SourceElementFilter));
        private void TargetCategoriesOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => OnPropertyChanged(nameof(TargetElementFilter));

        /// <summary>
        /// Deep-copies the nested parts through their own Clone, and the setters subscribe to the
        /// copies. BrushName and LegacySourceGroupKey are not carried over, and IsChecked is forced
        /// to false.
        /// </summary>
        public Rule Clone()
        {
            return new Rule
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
        }

        internal string GetStringRepresent()
        {
            // The position of each field is its index in SetFromStringRepresent, so the order here
            // and the indexes there must change together. A null Name is joined as an empty field.
            return string.Join("~$~", new[]
            {
                SourceElementFilter.CategoriesString, // 0
                SourceElementFilter.EqualityParametersString, // 1
                TargetElementFilter.CategoriesString, // 2
                TargetElementFilter.EqualityParametersString, // 3
                Formula.GetStringRepresent(), // 4
                Name, // 5
                TargetGroupKey.GetStringRepresent(), // 6
                MatchKey.GetStringRepresent() // 7
            });
        }

        internal void SetFromStringRepresent(string str, StrategyType strategyType)
        {
            // StringSplitOptions.None keeps empty fields so the indexes stay aligned; for example
            // "a~$~~$~b" gives ["a", "", "b"]. Index 6 is always read, so at least seven fields
            // must be present, and eight when key join is supported.
            var arr = str.Split(new[] { "~$~" }, StringSplitOptions.None);
            // One list is passed by ref through all four filter calls, so they can add to the same
            // collection.
            System.Collections.Generic.List<string> dotNetParameterNamesToUpdate = null;
            // Fields 0 and 1 are applied only for strategy types that have source elements;
            // otherwise they are ignored.
            if (StrategyBehavior.HasSourceElement(strategyType))
            {
                // Categories are only filled into an empty filter, so categories that are already
                // set win. Parameters are applied whenever their field is non-empty.
                if (!string.IsNullOrEmpty(arr[0]) && !SourceElementFilter.Categories.Any())
                    SourceElementFilter.SetCategoriesFromStringRepresentation(arr[0], ref dotNetParameterNamesToUpdate);
                if (!string.IsNullOrEmpty(arr[1]))
                    SourceElementFilter.SetParametersFromStringRepresentation(arr[1], ref dotNetParameterNamesToUpdate);
            }

            if (!string.IsNullOrEmpty(arr[2]) && !TargetElementFilter.Categories.Any())
                TargetElementFilter.SetCategoriesFromStringRepresentation(arr[2], ref dotNetParameterNamesToUpdate);
            if (!string.IsNullOrEmpty(arr[3]))
                TargetElementFilter.SetParametersFromStringRepresentation(arr[3], ref dotNetParameterNamesToUpdate);
            // Formula, Name and the target group key are always overwritten, even when their
            // fields are empty strings.
            Formula.SetFromStringRepresent(arr[4]);
            Name = arr[5];
            TargetGroupKey.SetFromStringRepresent(arr[6]);
            // Field 7 is read only for strategies that support key join, so shorter strings work
            // for other strategy types.
            if (StrategyBehavior.SupportsKeyJoin(strategyType))
                MatchKey.SetFromStringRepresent(arr[7]);
        }

        /// <summary>
        /// Возвращает фильтр: полное объединение фильтра правила с фильтром стратегии
        /// </summary>
        internal ElementApplyFilter GetSourceElementFilter(Strategy strategy)
        {
            // Works on a clone so that the strategy's items never end up in the rule's own filter.
            // Each part falls back on its own. For example, a rule with categories {Walls} and no
            // parameters, combined with a strategy that has {Doors} and parameter P, yields
            // {Walls} plus P.
            var res = SourceElementFilter.Clone();

            if (!SourceElementFilter.Categories.Any())
            {
                foreach (var rcat in strategy.SourceElementFilter.Categories)
                {
                    res.Categories.Add(rcat);
                }
            }

            if (!SourceElementFilter.EqualityParameters.Any())
            {
                foreach (var ep in strategy.SourceElementFilter.EqualityParameters)
                {
                    res.EqualityParameters.Add(ep);
                }

                // The match type follows the parameters: it is taken from the strategy only when
                // the parameters came from it. Otherwise the rule's own match type stays.
                res.EqualityParametersMatchType = strategy.SourceElementFilter.EqualityParametersMatchType;
            }

            return res;
        }

        /// <summary>
        /// Возвращает фильтр целевых элементов: полное объединение фильтра правила с фильтром стратегии
        /// </summary>
        internal ElementApplyFilter GetTargetElementFilter(Strategy strategy)
        {
            // Same fallback as GetSourceElementFilter, applied to the target filters of the rule
            // and the strategy.
            var res = TargetElementFilter.Clone();
            if (!TargetElementFilter.Categories.Any())
            {
                foreach (var rcat in strategy.TargetElementFilter.Categories)
                {
                    res.Categories.Add(rcat);
                }
            }

            if (!TargetElementFilter.EqualityParameters.Any())
            {
                foreach (var ep in strategy.TargetElementFilter.EqualityParameters)
                {
                    res.EqualityParameters.Add(ep);
                }

                res.EqualityParametersMatchType = strategy.TargetElementFilter.EqualityParametersMatchType;
            }

            return res;
        }

        /// <summary>
        /// Возвращает список категорий исходных элементов: полное объединение категорий фильтра правила с категориями фильтра стратегии
        /// </summary>
        internal List<RevitBuiltInCategory> GetSourceCategories(Strategy strategy) =>
            CombineCategories(strategy.SourceElementPreFilter, GetSourceElementFilter(strategy));

        /// <summary>
        /// Возвращает список категорий целевых элементов: полное объединение категорий фильтра правила с категориями фильтра стратегии
        /// </summary>
        internal List<RevitBuiltInCategory> GetTargetCategories(Strategy strategy) =>
            CombineCategories(strategy.TargetElementPreFilter, GetTargetElementFilter(strategy));

        /// <summary>
        /// If either side is empty, the other side's list is returned. Otherwise the result is the
        /// intersection, compared by SourceBuiltInCategory and keeping the filter's objects. For
        /// example, a pre-filter of {Walls, Doors} and a filter of {Walls, Floors} give {Walls},
        /// and disjoint sets give an empty list.
        /// </summary>
        private static List<RevitBuiltInCategory> CombineCategories(ElementApplyFilter preFilter, ElementApplyFilter filter)
        {
            var ruleCategories = filter.Categories.ToList();
            if (preFilter is null || preFilter.Categories.Count == 0)
                return ruleCategories;
            if (ruleCategories.Count == 0)
                return preFilter.Categories.ToList();

            // A HashSet gives constant-time membership checks for the Where below.
            var preFilterCategories = new System.Collections.Generic.HashSet<Autodesk.Revit.DB.BuiltInCategory>(
                preFilter.Categories.Select(c => c.SourceBuiltInCategory));
            return ruleCategories.Where(c => preFilterCategories.Contains(c.SourceBuiltInCategory)).ToList();
        }

    }
}
