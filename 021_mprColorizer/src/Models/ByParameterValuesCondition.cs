/*
 * Stores a list of parameter-value entries, each with a value string, shown and original face and
 * edge colours, fill and line patterns and transparency, and uses it to answer what colour,
 * pattern or transparency an element gets. Each lookup reads one value string from the element and
 * returns the settings of the first entry with that exact string. Entries can be built from
 * elements found in the model, the current view or linked files; values already present keep their
 * old settings. Shown colours are always the originals dimmed by a shared brightness multiplier.
 * Item change handlers keep them in step, and the _isUpdatingBrightness flag switches that handler
 * off during bulk writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using mprColorizer.Enums;
using mprColorizer.Extensions;
using mprColorizer.Services;
using mprColorizer.Utils;
using Color = System.Windows.Media.Color;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using MessageBoxIcon = ModPlusAPI.Windows.MessageBoxIcon;

namespace mprColorizer.Models
{
    /// <summary>
    /// Условие раскраски по значениям параметра
    /// </summary>
    public sealed class ByParameterValuesCondition : BaseCondition, ICloneable<ByParameterValuesCondition>
    {
        /// <summary>
        /// Признак того, что выполняется обновление яркости
        /// </summary>
        private bool _isUpdatingBrightness;

        /// <summary>
        /// Replaced only through the ParameterColors setter, which moves the change handlers from
        /// the old list and its items to the new ones.
        /// </summary>
        private ObservableCollection<ParameterColor> _parameterColors;
        private bool _showParameterColors;
        private bool _isOpenPopupWithScopes;

        /// <summary>
        /// Множитель яркости для значений условия раскраски
        /// </summary>
        private double _brightnessMultiplier = 0.5;
        
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ByParameterValuesCondition"/>.
        /// </summary>
        public ByParameterValuesCondition()
        {
            // The filter permits at most one equality parameter, because GetParameterValue reads
            // only the first one as the key for matching elements.
            ElementApplyFilter = new ElementApplyFilter
            {
                DisableParametersEditIfNoCategories = true,
                DisableGroupEqualityParameters = true,
                EqualityParametersMaximumCount = 1
            };
            // Going through the setter, not the field, attaches the collection and item handlers
            // from the start.
            ParameterColors = new ObservableCollection<ParameterColor>();
        }

        /// <summary> Родительская конфигурация </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Configuration ParentConfiguration { get; set; }

        /// <summary> 
        /// Фильтр применения
        /// </summary>
        public override ElementApplyFilter ElementApplyFilter { get; set; }

        #region Colors By parameter value

        /// <summary>
        /// Значения параметра и соответствующие им цвета
        /// </summary>
        public ObservableCollection<ParameterColor> ParameterColors
        {
            get => _parameterColors;
            // Private, so only the constructor and Clone replace the list; the UI edits it in
            // place, and ParameterColorsOnCollectionChanged then keeps item subscriptions current.
            private set
            {
                if (_parameterColors != null)
                {
                    _parameterColors.CollectionChanged -= ParameterColorsOnCollectionChanged;
                    foreach (var parameterColor in _parameterColors)
                    {
                        parameterColor.PropertyChanged -= ParameterColorOnPropertyChanged;
                    }
                }

                _parameterColors = value;
                if (_parameterColors != null)
                {
                    _parameterColors.CollectionChanged += ParameterColorsOnCollectionChanged;
                    foreach (var parameterColor in _parameterColors)
                    {
                        parameterColor.PropertyChanged += ParameterColorOnPropertyChanged;
                    }
                }
            }
        }
        
        /// <summary> Свойство для привязки строк параметра в привязках "по значениям параметра" </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool ShowParameterColors
        {
            get => _showParameterColors;
            set
            {
                if (_showParameterColors == value)
                    return;
                _showParameterColors = value;
                OnPropertyChanged(nameof(ShowParameterColors));
                // IsVisibleParameterColors depends on this flag, so it is announced as well.
                OnPropertyChanged(nameof(IsVisibleParameterColors));
            }
        }

        /// <summary>
        /// Видимость строк "по значениям параметра"
        /// </summary>
        public bool IsVisibleParameterColors => ParameterColors.Any() && ShowParameterColors;

        /// <summary>
        /// Признак возможности случайной установки цветов
        /// </summary>
        public bool CanSetRandomColors => ParameterColors.Any();

        /// <summary> Множитель яркости для значений условия раскраски </summary>
        public double BrightnessMultiplier
        {
            get => _brightnessMultiplier;
            set
            {
                // Changes smaller than 0.01 are ignored; for example, going from 0.5 to 0.505
                // raises no notification and keeps the old value.
                if (Math.Abs(_brightnessMultiplier - value) < 0.01)
                    return;
                _brightnessMultiplier = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Команда смены яркости </summary>
        public ICommand BrightnessMultiplierChangedCommand => new RelayCommand(() =>
        {
            // Colours are recomputed from the stored originals rather than from the current shown
            // colours, so moving the slider several times does not dim the colours again and
            // again. The flag stops the item handler from taking these dimmed values as new
            // originals.
            _isUpdatingBrightness = true;
            foreach (var pv in ParameterColors)
            {
                pv.Color = pv.OriginalColor.ChangeBrightness(_brightnessMultiplier);
                pv.ColorEdges = pv.OriginalColorEdges.ChangeBrightness(_brightnessMultiplier);
            }

            _isUpdatingBrightness = false;
        });

        /// <summary>Команда сброса яркости 0.5 и сброса цветов на ожидаемые</summary>
        public ICommand ResetBrightnessCommand => new RelayCommand(() =>
        {
            // Shown colours become the originals with no dimming, even though the multiplier
            // returns to 0.5.
            BrightnessMultiplier = 0.5;
            _isUpdatingBrightness = true;
            foreach (var pv in ParameterColors)
            {
                pv.Color = pv.OriginalColor;
                pv.ColorEdges = pv.OriginalColorEdges;
            }

            _isUpdatingBrightness = false;
        });

        /// <summary> Команда для установки случайных цветов для всех условий </summary>
        public ICommand SetRandomColorsCommand => new RelayCommand(() => SafeExecute.Execute(() =>
        {
            // Random colours avoid every colour already used in the parent configuration. This
            // needs ParentConfiguration, which Configuration fills in when a condition is added to
            // it or cloned.
            SetRandomColors(ParentConfiguration.GetUsedColors().ToList());
        }));

        /// <summary> Команда удаления значения параметра </summary>
        public ICommand RemoveParameterColorCommand => new RelayCommand<ParameterColor>(pc => ParameterColors.Remove(pc));

        /// <summary> Команда для выбора элементов со значением как у объекта </summary>
        public ICommand SelectElementsParameterColorCommand => new RelayCommand<ParameterColor>(parameterColor =>
        {
            // Looks only in the model and uses the same filter as the lookups, so it selects
            // exactly the elements whose value string equals the entry's Value.
            var elements = new GetElementService().GetElementsByFilterInModel(ElementApplyFilter);
            var ids = new List<ElementId>();
            foreach (var element in elements)
            {
                if (IsValueEqualsParameterColor(element, parameterColor))
                    ids.Add(element.Id);
            }

            if (ids.Any())
            {
                // The matching elements are selected first and then shown, so the user sees the
                // selection.
                ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
                ModPlus.UiApplication.ActiveUIDocument.ShowElements(ids);
            }
            else 
                MessageBox.Show(Language.GetItem("t28"), MessageBoxIcon.Info);
        });

        /// <summary> Скрыть цвета для значений параметра </summary>
        public ICommand HideParameterColorsCommand => new RelayCommand(() => ShowParameterColors = false);

        /// <summary> Показать цвета для значений параметра </summary>
        public ICommand ShowParameterColorsCommand => new RelayCommand(() => ShowParameterColors = true);

        /// <summary> Команда для добавления нового значения параметра </summary>
        public ICommand AddParameterColorCommand => new RelayCommand(() =>
        {
            var parameterColor = new ParameterColor
            {
                HasOriginalColor = true
            };
            // The new entry is dimmed by the current multiplier straight away. Adding it to the
            // collection then subscribes it to the item handler.
            parameterColor.Color = parameterColor.OriginalColor.ChangeBrightness(_brightnessMultiplier);
            parameterColor.ColorEdges = parameterColor.OriginalColorEdges.ChangeBrightness(_brightnessMultiplier);
            ParameterColors.Add(parameterColor);
        });

        /// <summary> Найти первый элемент в модели и прочитать его параметр </summary>
        public ICommand FindElementInModelAndReadParameterCommand => new RelayCommand(() =>
        {
            // The scope popup is closed before the search starts, and the same happens in the two
            // commands below.
            IsOpenPopupWithScopes = false;
            FindElementAndReadParameter(FindElementMode.InModel);
        });

        /// <summary> Найти первый элемент на текущем виде и прочитать его параметр </summary>
        public ICommand FindElementInViewAndReadParameterCommand => new RelayCommand(() =>
        {
            IsOpenPopupWithScopes = false;
            FindElementAndReadParameter(FindElementMode.InCurrentView);
        });

        /// <summary> Найти первый элемент в модели и связанных файлах и прочитать его параметр </summary>
        public ICommand FindElementInModelAndLinksAndReadParameterCommand => new RelayCommand(() =>
        {
            IsOpenPopupWithScopes = false;
            FindElementAndReadParameter(FindElementMode.InModelAndLinkFiles);
        });
        
        /// <summary> Смена видимости окна со скоупами выбора элементов </summary>
        public ICommand SwitchPopup => new RelayCommand(() => IsOpenPopupWithScopes = !IsOpenPopupWithScopes);

        /// <summary> Признак того, что окно со скоупами выбора элементов открыто </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsOpenPopupWithScopes
        {
            get => _isOpenPopupWithScopes;
            set
            {
                if (_isOpenPopupWithScopes == value)
                    return;
                _isOpenPopupWithScopes = value;
                OnPropertyChanged();
            }
        }
       
        #endregion
        
        #region Private

        #region Colors By parameter

        /// <summary>
        /// Only Add and Remove events change item subscriptions. Every change to the list updates
        /// the two properties that depend on whether it is empty.
        /// </summary>
        private void ParameterColorsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ParameterColor parameterColor in e.NewItems)
                {
                    parameterColor.PropertyChanged += ParameterColorOnPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ParameterColor parameterColor in e.OldItems)
                {
                    parameterColor.PropertyChanged -= ParameterColorOnPropertyChanged;
                }
            }

            OnPropertyChanged(nameof(IsVisibleParameterColors));
            OnPropertyChanged(nameof(CanSetRandomColors));
        }

        private void ParameterColorOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The flag is set during bulk updates and while this handler writes its own dimmed
            // result, which would otherwise re-enter here.
            if (_isUpdatingBrightness)
                return;
            if (sender is ParameterColor pv
                && (e.PropertyName == nameof(ParameterColor.Color) || e.PropertyName == nameof(ParameterColor.ColorEdges)))
            {
                // A colour set by the user or by SetRandomColors is taken as the new original, and
                // the shown colour becomes that value dimmed. For example, with a multiplier of
                // 0.5, setting Color to a random colour stores it in OriginalColor and shows
                // ChangeBrightness(color, 0.5).
                _isUpdatingBrightness = true;
                if (e.PropertyName == nameof(ParameterColor.Color))
                {
                    pv.OriginalColor = pv.Color;
                    pv.Color = pv.OriginalColor.ChangeBrightness(_brightnessMultiplier);
                }
                else
                {
                    pv.OriginalColorEdges = pv.ColorEdges;
                    pv.ColorEdges = pv.OriginalColorEdges.ChangeBrightness(_brightnessMultiplier);
                }
                _isUpdatingBrightness = false;
            }
        }

        #endregion
       
        #endregion

        #region Public

        #region Insterface

        /// <summary>
        /// Create deep copy of object
        /// </summary>
        /// <returns></returns>
        public ByParameterValuesCondition Clone()
        {
            // Builds the copy through its initializer. ParentConfiguration and ShowParameterColors
            // are not copied; Configuration.Clone sets the parent afterwards.
            _isUpdatingBrightness = true;
            var condition = new ByParameterValuesCondition
            {
                ElementApplyFilter = ElementApplyFilter.Clone(),
                ParameterColors = new ObservableCollection<ParameterColor>(
                    ParameterColors.Select(c => c.Clone())),
                ColorizeZone = ColorizeZone,
                BrightnessMultiplier = BrightnessMultiplier
            };
            _isUpdatingBrightness = false;
            return condition;
        }

        #endregion Insterface

        /// <summary>
        /// Устанавливает цвета цвета значений как "Случайные не найденные"
        /// </summary>
        /// <param name="insteadColors">Случайный цвет должен замени эти цвета</param>
        public void SetRandomColors(List<Color> insteadColors)
        {
            // The list is extended in place: each colour that is picked is added, so later picks
            // in the same run avoid it too, both for face and edge colours.
            if (insteadColors == null) insteadColors = new List<Color>();
            foreach (var pc in ParameterColors)
            {
                // When the item handler is notified of this write, the random colour becomes the
                // original and the stored Color becomes its dimmed form. That dimmed value is the
                // one appended to the exclusion list on the next line.
                pc.Color = ColorUtils.GetRandomColor(insteadColors);
                insteadColors.Add(pc.Color);

                pc.ColorEdges = ColorUtils.GetRandomColor(insteadColors);
                insteadColors.Add(pc.ColorEdges);
            }
        }
        
        /// <summary> Получить цвет для элемента </summary>
        /// <returns>Color</returns>
        public Color? GetColor(Element element)
        {
            // Lookups compare strings with ordinal, case-sensitive equality, and the first
            // matching entry wins. An element with no parameter gives an empty string, which
            // matches only an entry whose Value is empty.
            var value = GetParameterValue(element);
            foreach (var pc in ParameterColors)
            {
                if (pc.Value == value)
                    return pc.Color;
            }
            
            // A null result means the element matches no entry and gets no colour from this
            // condition.
            return default;
        }
        
        /// <summary> Получить цвет для элемента (контуров) </summary>
        /// <returns>Color</returns>
        public Color? GetColorEdges(Element element)
        {
            var value = GetParameterValue(element);
            foreach (var pc in ParameterColors)
            {
                if (pc.Value == value)
                    return pc.ColorEdges;
            }
            
            return default;
        }

        /// <summary> Получить штриховку для элемента </summary>
        /// <returns>FillPatternElement</returns>
        public FillPatternElement GetFillPattern(Element element)
        {
            var value = GetParameterValue(element);
            foreach (var pc in ParameterColors)
            {
                if (pc.Value == value)
                {
                    // An empty fill pattern setting returns null instead of a pattern element.
                    return pc.FillPattern.IsEmpty ? default : pc.FillPattern.FillPatternElement;
                }
            }
            
            return default;
        }

        /// <summary> 
        /// Получить элемент линии для элемента
        /// </summary>
        /// <returns>LinePatternElement</returns>
        public LinePatternElement GetLinePattern(Element element)
        {
            var value = GetParameterValue(element);
            foreach (var pc in ParameterColors)
            {
                if (pc.Value == value)
                {
                    return pc.LinePattern.LinePatternElement;
                }
            }
            
            return default;
        }
        
        /// <summary> 
        /// Получить прозрачность для элемента 
        /// </summary>
        /// <returns>integer 0-100</returns>
        public int GetTransparency(Element element)
        {
            var value = GetParameterValue(element);
            foreach (var pc in ParameterColors)
            {
                if (pc.Value == value)
                {
                    return pc.Transparency;
                }
            }
            
            // Elements that match no entry get transparency 0.
            return 0;
        }

        #endregion

        #region Methods

        private bool IsValueEqualsParameterColor(Element element, ParameterColor parameterColor)
        {
            var ev = GetParameterValue(element);
            return parameterColor.Value == ev;
        }

        private void FindElementAndReadParameter(FindElementMode findElementMode) => SafeExecute.Execute(() =>
        {
            // Searching needs at least one category, or the filter would cover no elements.
            if (ElementApplyFilter.Categories.Count == 0)
            {
                MessageBox.Show(Language.GetItem("e6"), MessageBoxIcon.Alert);
                return;
            }

            // Exactly one equality parameter is required, because it is the only source of the
            // value strings.
            if (ElementApplyFilter.EqualityParameters.Count is > 1 or 0)
            {
                MessageBox.Show(Language.GetItem("e5"), MessageBoxIcon.Alert);
                return;
            }

            // remember current colors to keep them for the same values
            var parameterColors = new List<ParameterColor>(ParameterColors);
            // The previous entries are saved in a separate list before the collection is cleared,
            // so they can still be matched by value further down.
            ParameterColors.Clear();
            
            // The HashSet removes duplicate values: three elements with values "A", "B", "A"
            // produce two entries.
            var newValues = new HashSet<string>();
            var elements = findElementMode switch
            {
                FindElementMode.InModel => new GetElementService().GetElementsByFilterInModel(ElementApplyFilter),
                FindElementMode.InCurrentView => new GetElementService().GetElementsByFilterInCurrentView(ElementApplyFilter),
                FindElementMode.InModelAndLinkFiles => new GetElementService().GetElementsByFilterInModelAndLinkFiles(ElementApplyFilter),
                _ => throw new ArgumentException("Not found mode")
            };

            foreach (var element in elements)
            {
                newValues.Add(GetParameterValue(element));
            }

            // Entries are added in the order given by OrdinalStringComparer, and each one starts
            // with a default original colour that SetRandomColors then replaces.
            foreach (var newValue in newValues.OrderBy(v => v, new OrdinalStringComparer()))
            {
                ParameterColors.Add(new ParameterColor { Value = newValue, HasOriginalColor = true });
            }

            // Every new entry first gets a random colour; values that existed before are then
            // overwritten below, so only values new to the list keep the random colour.
            SetRandomColors(ParentConfiguration.GetUsedColors().ToList());

            // update color if new value exist as old values
            foreach (var parameterColor in ParameterColors)
            {
                // Old entries are matched by exact Value string. The first match supplies the
                // colours, patterns and transparency.
                var exist = parameterColors.FirstOrDefault(c => c.Value == parameterColor.Value);
                if (exist != null)
                {
                    // Shown and original colours are copied as they are, with the property
                    // handler bypassed, so kept colours are not dimmed again.
                    _isUpdatingBrightness = true;
                    parameterColor.Color = exist.Color;
                    parameterColor.ColorEdges = exist.ColorEdges;
                    parameterColor.OriginalColor = exist.OriginalColor;
                    parameterColor.OriginalColorEdges = exist.OriginalColorEdges;
                    _isUpdatingBrightness = false;
                    parameterColor.FillPattern = exist.FillPattern;
                    parameterColor.LinePattern = exist.LinePattern;
                    parameterColor.Transparency = exist.Transparency;
                }
            }
        });

        private string GetParameterValue(Element element)
        {
            // Get element values by instance or type parameter if filter parameters exist
            var parameterName = ElementApplyFilter.EqualityParameters.FirstOrDefault()?.Name ?? string.Empty;
            // Four special names read element ids (the element, its type, its group, its assembly)
            // instead of a parameter. Null ids become an empty string.
            if (parameterName == "ID")
                return element.Id.ToString();
            if (parameterName == "TypeID")
                return element.GetTypeId()?.ToString() ?? string.Empty;
            if (parameterName == "Group")
                return element.GroupId?.ToString() ?? string.Empty;
            if (parameterName == "Assembly")
                return element.AssemblyInstanceId?.ToString() ?? string.Empty;

            // Any other name is looked up on the instance and then on the type. An empty name,
            // when no equality parameter is set, goes through this lookup too.
            var aParameter = element.GetParameterFromInstanceOrType(parameterName);
            if (aParameter is null)
                return string.Empty;
            // String parameters return their raw text, with null turned into empty. Other storage
            // types return the formatted display string from AsValueString.
            return aParameter.StorageType == StorageType.String ? aParameter.AsString() ?? string.Empty : aParameter.AsValueString();
        }

        #endregion
    }
}
