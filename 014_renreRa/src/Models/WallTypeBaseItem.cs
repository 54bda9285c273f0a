/*
 * Holds the settings for one group of base walls to be finished: which wall types are selected, a
 * wall filter fixed to four element categories, and a stack of finishing layers, each split into
 * height parts. UpdateLayers recomputes every part's numbering, bottom offset, top flag and actual
 * height whenever the bottom offset, top mode, total height or the layer structure changes. It
 * chains each part's offset from the previous part's height. WallLayerItems flattens the layers
 * into a serializable list, and its setter rebuilds the layers and the height settings from such a
 * list. IsSelected changes on items of BaseWallTypeNames flow through Item_PropertyChanged into
 * SelectedBaseTypeNameItems, the joined link text and the validity flag. Drag and drop moves a
 * part within a layer, into another layer, or out into a new layer of its own.
 */
extern alias DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using RenbeRia;
using RenbeRia.Enums;
using RenbeRia.Models;
using RenbeRia.Utils;
using DragDrop::ModPlus.GongSolutions.Wpf.DragDrop;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using renreRa.Enums;
using renreRa.Services;

namespace renreRa.Models
{
    /// <summary>
    /// The base elements for finishing. The walls will be processed by this element
    /// </summary>
    public class WallTypeBaseItem : ObservableObject, IDropTarget
    {
        /// <summary>
        /// Seeded into TotalHeight when the top mode switches to fixed height while the current
        /// total height is zero or negative.
        /// </summary>
        private const double DefaultTotalHeight = 2500;
        /// <summary>
        /// Height given to a part being split when halving is not used, that is in room-top mode or
        /// when the part's actual height is below 2.
        /// </summary>
        private const double DefaultPartHeight = 1000;
        /// <summary>
        /// IsEnabledAddPart compares the number of parts across all layers against this limit.
        /// </summary>
        private const int MaxPartsCount = 6;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _linkBaseTypeNameItem;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ElementApplyFilter _basisFilterWalls;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ObservableCollection<TypeNameItem> _allWallTypeNames;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<TypeNameItem> _filteredBaseWallTypeItems;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _bottomOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isBottomOffsetEnabled = true;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FinishingTopMode _topMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _topOffset;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double _totalHeight;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isValidBaseWallType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isPopupSelectBaseTypeNameItemOpen;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _searchTextFiltersBaseTypeNameItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="WallTypeBaseItem"/> class.
        /// </summary>
        public WallTypeBaseItem()
        {
            // Assigned through the setter so the new filter gets the fixed category list, the And
            // combination and the change subscription.
            BasisFilterWalls = new ElementApplyFilter();
        }

        /// <summary>
        /// Gets an collection to store multiple base type elements
        /// </summary>
        public ObservableCollection<TypeNameItem> SelectedBaseTypeNameItems { get; } = new ();

        /// <summary>
        /// Gets the finishing layers
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<FinishingLayerItem> Layers { get; } = new ();

        /// <summary>
        /// Мром работает с отдельным элементом.
        /// Этот элемент используется для сохранения его свойств,
        /// так как элементы выбора построены на выборе из коллекции
        /// с привязкой к свойству IsSelected
        /// </summary>
        public TypeNameItem BaseTypeNameItem { get; set; }

        /// <summary>
        /// Gets or sets the base type element
        /// </summary>
        [XmlIgnore]
        public string LinkBaseTypeNameItem
        {
            get => _linkBaseTypeNameItem;
            set
            {
                if (value == _linkBaseTypeNameItem)
                    return;
                // UpdateSelectedItemsAndLinks writes this as the selected display names joined
                // with "; ", or a localized placeholder when nothing is selected.
                _linkBaseTypeNameItem = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A filter for filtering for walls
        /// </summary>
        public ElementApplyFilter BasisFilterWalls
        {
            get => _basisFilterWalls;
            set
            {
                // The equality check stops a repeated assignment of the same filter from
                // subscribing twice and from rebuilding its categories.
                if (Equals(value, _basisFilterWalls)) return;
                if (_basisFilterWalls != null)
                {
                    // The old filter is unhooked so its later changes no longer raise
                    // IsValidFilterBaseWallType on this item.
                    _basisFilterWalls.PropertyChanged -= WallTypeBaseItem_PropertyChanged;
                }

                // A null assignment becomes a fresh filter, so the property is never null after
                // the setter runs. Whatever categories the assigned filter carried, including one
                // from Clone or deserialization, are replaced by walls, parts, columns and
                // structural columns.
                _basisFilterWalls = value ?? new ElementApplyFilter();
                _basisFilterWalls.Categories.Clear();
                _basisFilterWalls.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Walls));
                _basisFilterWalls.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Parts));
                _basisFilterWalls.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Columns));
                _basisFilterWalls.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_StructuralColumns));
                _basisFilterWalls.AndOr = AndOr.And;
                // Any property change on the filter is forwarded through
                // WallTypeBaseItem_PropertyChanged as a change of IsValidFilterBaseWallType.
                _basisFilterWalls.PropertyChanged += WallTypeBaseItem_PropertyChanged;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a item name collection to store base wall type elements
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<TypeNameItem> BaseWallTypeNames
        {
            get => _allWallTypeNames;
            set
            {
                if (Equals(value, _allWallTypeNames)) return;
                // Handlers are removed from the previous list and its items so a replaced list
                // stops driving the selection state of this item.
                if (_allWallTypeNames != null)
                {
                    foreach (TypeNameItem item in _allWallTypeNames)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }

                    _allWallTypeNames.CollectionChanged -= BaseWallTypeNamesOnCollectionChanged;
                }

                _allWallTypeNames = value;
                if (_allWallTypeNames != null)
                {
                    // Each item's IsSelected change reaches Item_PropertyChanged.
                    // CollectionChanged keeps these subscriptions in step as items are added or
                    // removed. Assigning a list does not sync selection by itself;
                    // InitializeSelection does that.
                    foreach (TypeNameItem item in _allWallTypeNames)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }

                    _allWallTypeNames.CollectionChanged += BaseWallTypeNamesOnCollectionChanged;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilt as a new list by ExecuteFilterBaseTypeNameItems on each filter run, so the
        /// reference check in the setter nearly always lets the change notification through.
        /// </summary>
        [XmlIgnore]
        public List<TypeNameItem> FilteredBaseWallTypeItems
        {
            get => _filteredBaseWallTypeItems;
            set
            {
                if (Equals(value, _filteredBaseWallTypeItems)) return;
                _filteredBaseWallTypeItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Elements of the wall layer
        /// </summary>
        public WallLayerItem[] WallLayerItems
        {
            // Flattens the parts of every layer in layer order. Only room-top parts carry
            // TopOffset and a visible top offset; all others get 0. WallHeight is the computed
            // ActualHeight, so a room-top part is written with height 0. Example: two layers of
            // two parts each give four items numbered 1, 1, 2, 2.
            get => Layers
                .SelectMany(layer => layer.Parts.Select(part => new WallLayerItem
                {
                    FinishingTypeNameItem = part.FinishingTypeNameItem,
                    TopOffset = part.IsToRoomTop ? TopOffset : 0,
                    TopOffsetVisible = part.IsToRoomTop,
                    BottomOffset = part.BottomOffset,
                    NumberLayer = layer.Number,
                    WallHeight = part.ActualHeight,
                    IsBorderRoom = layer.IsBorderRoom
                }))
                .ToArray();
            // Assigning also resets BottomOffset, TopMode, TopOffset and TotalHeight from the
            // incoming items, not just the layers.
            set => SetLayers(value);
        }

        /// <summary>
        /// Все элементы отделки
        /// </summary>
        [XmlIgnore]
        public IEnumerable<FinishingPartItem> AllParts => Layers.SelectMany(l => l.Parts);

        /// <summary>
        /// Спин контрол чистого пола помещения - смещение основным стенам.
        /// </summary>
        [XmlIgnore]
        public double BottomOffset
        {
            get => _bottomOffset;
            set
            {
                if (value.Equals(_bottomOffset))
                    return;
                _bottomOffset = value;
                // The base offset is the running start of every layer and enters the top part's
                // height, so the layers are recomputed before the change is announced.
                UpdateLayers();
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Signs of lack of Offset from room. Offset from the wall is performed by parameters.
        /// </summary>
        [XmlIgnore]
        public bool IsBottomOffsetEnabled
        {
            get => _isBottomOffsetEnabled;
            set
            {
                if (value == _isBottomOffsetEnabled)
                    return;
                // Only the tooltip depends on this flag: BottomOffsetToolTip is null while it is
                // enabled and localized text while it is disabled.
                _isBottomOffsetEnabled = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BottomOffsetToolTip));
            }
        }

        /// <summary>
        /// Gets the tooltip
        /// </summary>
        [XmlIgnore]
        public string BottomOffsetToolTip => IsBottomOffsetEnabled
            ? null
            : Language.GetItem("t101");

        /// <summary>
        /// Режим определения верха основы
        /// </summary>
        [XmlIgnore]
        public FinishingTopMode TopMode
        {
            get => _topMode;
            set
            {
                if (value == _topMode)
                    return;
                _topMode = value;
                // Prevents fixed-height mode from starting with a zero or negative total height.
                // The TotalHeight setter already recomputes layers, and the recompute below
                // repeats it for the new mode.
                if (value == FinishingTopMode.FixedHeight && TotalHeight <= 0)
                    TotalHeight = DefaultTotalHeight;
                UpdateLayers();
                OnPropertyChanged();
                // IsFixedHeight has no setter of its own, so its change is raised here together
                // with TopMode.
                OnPropertyChanged(nameof(IsFixedHeight));
            }
        }

        /// <summary>
        /// Состояние режима TopMode фиксированной высоты
        /// </summary>
        [XmlIgnore]
        public bool IsFixedHeight
        {
            get => TopMode == FinishingTopMode.FixedHeight;
        }

        /// <summary>
        /// Сдвиг до потолка
        /// </summary>
        [XmlIgnore]
        public double TopOffset
        {
            get => _topOffset;
            set
            {
                if (value.Equals(_topOffset))
                    return;
                // The layers are not recomputed here, because TopOffset is read only when
                // WallLayerItems is produced for room-top parts.
                _topOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Общая высота основания элементов (до потолка или до подвесного потолка)
        /// </summary>
        [XmlIgnore]
        public double TotalHeight
        {
            get => _totalHeight;
            set
            {
                if (value.Equals(_totalHeight))
                    return;
                _totalHeight = value;
                // In fixed-height mode the top part of each layer fills up to BottomOffset +
                // TotalHeight, so all top parts change with this value.
                UpdateLayers();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Флаг, указывающий на допустимость базового типа стен
        /// </summary>
        [XmlIgnore]
        public bool IsValidBaseWallType
        {
            get => _isValidBaseWallType;
            set
            {
                if (value == _isValidBaseWallType)
                    return;
                // Written by UpdateBaseTypeValidity from the current selection.
                _isValidBaseWallType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Флаг, указывающий на наличие элементов удовлетворяющим условиям фильтра
        /// </summary>
        [XmlIgnore]
        public bool IsValidFilterBaseWallType => BasisFilterWalls.EqualityParameters.Count > 0;

        /// <summary>
        /// Флаг, указывающий, можно ли удалить еще одну часть
        /// </summary>
        [XmlIgnore]
        public bool IsRemovePartButtonVisible => AllParts.Skip(1).Any();

        /// <summary>
        /// Gets a flag indicating whether another part can be added
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledAddPart => AllParts.Count() < MaxPartsCount;

        /// <summary>
        /// Gets or sets a value indicating whether the pop-up selection list of the base wall type is open
        /// </summary>
        [XmlIgnore]
        public bool IsPopupSelectBaseTypeNameItemOpen
        {
            get => _isPopupSelectBaseTypeNameItemOpen;
            set
            {
                _isPopupSelectBaseTypeNameItemOpen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the search string in the pop-up list of the base wall types
        /// </summary>
        [XmlIgnore]
        public string SearchTextFiltersBaseTypeNameItems
        {
            get => _searchTextFiltersBaseTypeNameItems;
            set
            {
                if (value == _searchTextFiltersBaseTypeNameItems)
                    return;
                _searchTextFiltersBaseTypeNameItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Команда добавления нового слоя с типоразмерами отделки последнего алоя
        /// </summary>
        public ICommand AddLayerCommand => new RelayCommand(() =>
            SafeExecute.Execute(() =>
            {
                // The new layer copies the finishing wall type list of the very last part, in
                // layer order, or starts empty when no part exists.
                AddLayer(AllParts.LastOrDefault()?.FinishingWallTypeNames);
            }));

        /// <summary>
        /// Команда добавления новой части основы
        /// </summary>
        public ICommand AddPartCommand => new RelayCommand<FinishingLayerItem>(
            layer => SafeExecute.Execute(() =>
            {
                // Установка высоты активной части
                var prevPart = layer.Parts.Last();
                // The current top part is given an explicit height: half its actual height,
                // rounded down, in fixed-height mode, otherwise 1000. The part appended after it
                // becomes the top and fills the remainder. Example: fixed height, BottomOffset 0,
                // TotalHeight 2500 and one part makes the old part 1250 and the new top part 2500
                // - 1250 = 1250.
                prevPart.Height = GetSplitHeight(prevPart);

                // Добавление новой части
                layer.Parts.Add(new FinishingPartItem
                {
                    FinishingWallTypeNames = new ObservableCollection<TypeNameItem>(prevPart.FinishingWallTypeNames ?? new ObservableCollection<TypeNameItem>())
                });

                // Recomputes top flags, offsets and heights, and refreshes the add and remove
                // availability.
                UpdateLayers();
            }));

        /// <summary>
        /// Команда удаления части основы
        /// </summary>
        public ICommand DeletePartCommand => new RelayCommand<FinishingPartItem>(
            part => SafeExecute.Execute(() =>
            {
                // GetLayer uses First, which throws when no layer holds the part.
                var layer = GetLayer(part);
                layer.Parts.Remove(part);
                // A layer left without parts is dropped, and UpdateLayers then renumbers the
                // remaining layers.
                if (layer.Parts.Count == 0)
                    Layers.Remove(layer);
                UpdateLayers();
            }));

        /// <summary>
        /// Gets the command to update the border of the room for the selected layer and previous
        /// </summary>
        public ICommand UpdateIsBorderRoomCommand
        {
            get => new RelayCommand<FinishingLayerItem>(layer => SafeExecute.Execute(() =>
            {
                // Keeps the border layers as one run from the start. Marking a layer as border
                // marks every earlier layer. Clearing it clears every later layer. Example: with
                // three layers, clearing layer 2 also clears layer 3. An unknown layer gives index
                // -1, so clearing then affects every layer.
                int index = Layers.IndexOf(layer);
                for (int i = 0; i < Layers.Count; i++)
                {
                    if (layer.IsBorderRoom && i < index)
                        Layers[i].IsBorderRoom = true;
                    else if (!layer.IsBorderRoom && i > index)
                        Layers[i].IsBorderRoom = false;
                }
            }));
        }

        /// <summary>
        /// Gets the command to update the layers
        /// </summary>
        public ICommand UpdateLayersCommand => new RelayCommand(() => SafeExecute.Execute(UpdateLayers));

        /// <summary>
        /// Команда выбора элемента базового типа
        /// </summary>
        public ICommand SelectBaseTypeNameItemCommand => new RelayCommand(() => SafeExecute.Execute(SelectBaseTypeNameItem));

        /// <summary>
        /// Команда фильтрации базового типа
        /// </summary>
        public ICommand FilteredBaseTypeNameItemsCommand => new RelayCommand(() => SafeExecute.Execute(ExecuteFilterBaseTypeNameItems));

        /// <summary>
        /// Команда снятия выбора со всех элементов базового типа
        /// </summary>
        public ICommand UnCheckedBaseTypeNameItemsCommand => new RelayCommand(() =>
        SafeExecute.Execute(() =>
        {
            // The selected items are copied first because each IsSelected change runs
            // Item_PropertyChanged, which can remove a not-found item from BaseWallTypeNames
            // during the loop.
            BaseWallTypeNames
                .Where(b => b.IsSelected)
                .ToList()
                .ForEach(b => b.IsSelected = false);
        }));

        /// <summary>
        /// Команда отображения выбранных элементов базового типа
        /// </summary>
        public ICommand ShowCheckedBaseTypeNameItemsCommand => new RelayCommand(() =>
        SafeExecute.Execute(() =>
        {
            // Отображение выбранных
            SearchTextFiltersBaseTypeNameItems = SearchTextFiltersBaseTypeNameItems == "*"
                ? string.Empty
                : "*";
        }));

        /// <summary>
        /// Метод инициализирует состояние выбранных элементов коллекции базового типа
        /// </summary>
        public void InitializeSelection()
        {
            if (BaseWallTypeNames == null || SelectedBaseTypeNameItems == null)
                return;

            // Selections are matched by DisplayName, so saved copies select the same-named
            // instances in BaseWallTypeNames. Duplicate names collapse into one entry of the set.
            var selectedNames = new HashSet<string>(SelectedBaseTypeNameItems.Select(x => x.DisplayName));
            foreach (var item in BaseWallTypeNames)
            {
                // The handler is detached while IsSelected is set. This avoids a rebuild for every
                // item and stops not-found items being removed from the collection being
                // enumerated.
                item.PropertyChanged -= Item_PropertyChanged;
                item.IsSelected = selectedNames.Contains(item.DisplayName);
                item.PropertyChanged += Item_PropertyChanged;
            }

            // Replaces the stored copies with the matching instances from BaseWallTypeNames, then
            // refreshes the link text and validity.
            UpdateSelectedItemsAndLinks();
        }

        /// <summary>
        /// Метод обновляет состояние и ссылки выбранных элементов основного типа
        /// </summary>
        public void UpdateBaseTypeValidity()
        {
            var hasValidItems = SelectedBaseTypeNameItems.Any();

            var hasNotFoundItems = SelectedBaseTypeNameItems.Any(item => item.IsNotFound);

            // Valid only with at least one selected type and none of them flagged as not found, so
            // an empty selection is invalid.
            IsValidBaseWallType = hasValidItems && !hasNotFoundItems;
        }

        /// <summary>
        /// Метод добавляет новый слой с указанными элементами
        /// </summary>
        /// <param name="finishingWallTypeNames">Added items</param>
        public void AddLayer(IEnumerable<TypeNameItem> finishingWallTypeNames)
        {
            // The new layer inherits the last layer's border flag, or true when it is the first
            // layer, so border layers stay a leading run.
            var layer = new FinishingLayerItem
            {
                IsBorderRoom = Layers.LastOrDefault()?.IsBorderRoom ?? true,
                Parts =
                {
                    new FinishingPartItem
                    {
                        // A null argument gives an empty list. The list is copied, so layers never
                        // share one collection instance, though the items in it are shared.
                        FinishingWallTypeNames = new ObservableCollection<TypeNameItem>(finishingWallTypeNames ?? [])
                    }
                }
            };

            Layers.Add(layer);
            // Numbers the new layer and makes its single part the top part.
            UpdateLayers();
        }

        /// <summary>
        /// Метод клонирует текуший экземпляр
        /// </summary>
        public WallTypeBaseItem Clone()
        {
            // The initializers run through the setters. The filter clone gets its categories
            // reset, and BottomOffset, TopMode and TotalHeight each recompute the still-empty
            // layers. TopMode precedes TotalHeight, so a seeded 2500 is then overwritten by the
            // copied height.
            var result = new WallTypeBaseItem
            {
                BaseTypeNameItem = BaseTypeNameItem?.Clone(),
                LinkBaseTypeNameItem = LinkBaseTypeNameItem,
                BasisFilterWalls = BasisFilterWalls?.Clone(),
                BaseWallTypeNames = BaseWallTypeNames == null
                    ? null
                    : new ObservableCollection<TypeNameItem>(BaseWallTypeNames.Select(item => item.Clone())),
                BottomOffset = BottomOffset,
                IsBottomOffsetEnabled = IsBottomOffsetEnabled,
                TopMode = TopMode,
                TopOffset = TopOffset,
                TotalHeight = TotalHeight,
                IsValidBaseWallType = IsValidBaseWallType,
                IsPopupSelectBaseTypeNameItemOpen = IsPopupSelectBaseTypeNameItemOpen,
                SearchTextFiltersBaseTypeNameItems = SearchTextFiltersBaseTypeNameItems
            };

            foreach (var layer in Layers)
            {
                // Layers is get-only, so cloned layers are added after construction.
                result.Layers.Add(layer.Clone());
            }

            // Cloned selections are stored first. When a name list exists, InitializeSelection
            // swaps them for same-named instances from the result's own list.
            foreach (TypeNameItem item in SelectedBaseTypeNameItems.Select(item => item.Clone()))
            {
                result.SelectedBaseTypeNameItems.Add(item);
            }

            if (result.BaseWallTypeNames != null)
            {
                // The filtered list is reset to the full cloned list rather than copying the
                // current search result.
                result.FilteredBaseWallTypeItems = result.BaseWallTypeNames.ToList();
                result.InitializeSelection();
            }
            else if (FilteredBaseWallTypeItems != null)
            {
                // Without a name list, InitializeSelection cannot run, so the filtered list is
                // cloned and only validity is recomputed.
                result.FilteredBaseWallTypeItems = FilteredBaseWallTypeItems.Select(item => item.Clone()).ToList();
                result.UpdateBaseTypeValidity();
            }

            // Recomputes numbers and heights of the cloned layers under the copied settings.
            result.UpdateLayers();
            return result;
        }

        public void DropHint(IDropHintInfo dropHintInfo)
        {
            // No drop hint
        }

        public void DragEnter(IDropInfo dropInfo)
        {
            // No body logic
        }

        public void DragOver(IDropInfo dropInfo)
        {
            // A drag is accepted only for a part of this item that is over either the layer list,
            // meaning a new layer, or one layer's parts list. Otherwise no adorner or effect is
            // set.
            if (dropInfo.Data is FinishingPartItem part && AllParts.Contains(part)
                && (ReferenceEquals(dropInfo.TargetCollection, Layers) || GetDropTargetLayer(dropInfo) != null))
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        public void DragLeave(IDropInfo dropInfo)
        {
            // No body logic
        }

        public void Drop(IDropInfo dropInfo)
        {
            SafeExecute.Execute(() =>
            {
                // The DragOver checks are repeated at drop time. A drop on the layer list creates
                // a new layer at InsertIndex, and a drop on a layer's parts list moves the part to
                // that position.
                if (dropInfo.Data is FinishingPartItem part && AllParts.Contains(part))
                {
                    if (ReferenceEquals(dropInfo.TargetCollection, Layers))
                        MovePartToNewLayer(part, dropInfo.InsertIndex);
                    else
                    {
                        var targetLayer = GetDropTargetLayer(dropInfo);
                        if (targetLayer != null)
                            MovePart(part, targetLayer, dropInfo.InsertIndex);
                    }
                }
            });
        }

        private void UpdateLayers()
        {
            // Layers are numbered from 1, and each layer restarts its running offset at
            // BottomOffset. Each part takes the running offset, only the last part is top, and the
            // offset then advances by the part's actual height.
            for (int i = 0; i < Layers.Count; i++)
            {
                var layer = Layers[i];
                layer.Number = i + 1;
                var bottomOffset = BottomOffset;
                for (int j = 0; j < layer.Parts.Count; j++)
                {
                    var part = layer.Parts[j];
                    part.BottomOffset = bottomOffset;
                    part.IsTop = j == layer.Parts.Count - 1;
                    part.IsToRoomTop = part.IsTop && TopMode == FinishingTopMode.RoomTop;
                    // Lower parts keep their stored Height. A room-top top part gets 0, and a
                    // fixed-height top part fills up to BottomOffset + TotalHeight. Example:
                    // BottomOffset 100, TotalHeight 2500 and lower heights 1000 and 500 give
                    // offsets 100, 1100 and 1600, and a top height of 100 + 2500 - 1600 = 1000.
                    part.ActualHeight = !part.IsTop
                        ? part.Height
                        : part.IsToRoomTop
                            ? 0
                            : BottomOffset + TotalHeight - bottomOffset;
                    part.CheckIsValidFinishingWallType();
                    bottomOffset += part.ActualHeight;
                }
            }

            // Part counts may have changed, so both button states are re-announced.
            OnPropertyChanged(nameof(IsRemovePartButtonVisible));
            OnPropertyChanged(nameof(IsEnabledAddPart));
        }

        private void SetLayers(IEnumerable<WallLayerItem> wallLayerItems)
        {
            Layers.Clear();
            // Items are grouped into layers by NumberLayer, with layers sorted by number and parts
            // within a layer by BottomOffset. Null input gives no layers.
            var layers = (wallLayerItems ?? [])
                .GroupBy(w => w.NumberLayer)
                .OrderBy(g => g.Key)
                .Select(g => g.OrderBy(w => w.BottomOffset).ToList())
                .ToList();
            if (layers.Count > 0)
            {
                var firstLayer = layers[0];
                // The base offset is the lowest part's offset in the first layer.
                var bottomOffset = firstLayer[0].BottomOffset;
                // Room-top mode is chosen if any layer's top part has a visible top offset, and
                // TopOffset is taken from the first such part.
                var firstCommonTopOffset = layers.Select(g => g.Last()).FirstOrDefault(w => w.TopOffsetVisible);
                BottomOffset = bottomOffset;
                TopMode = firstCommonTopOffset != null ? FinishingTopMode.RoomTop : FinishingTopMode.FixedHeight;
                TopOffset = firstCommonTopOffset?.TopOffset ?? 0;
                // In fixed-height mode the total runs from the base offset to the end of the first
                // layer's top part. Example: parts at 0 with height 1000 and at 1000 with height
                // 1500 give 1000 + 1500 - 0 = 2500.
                TotalHeight = firstCommonTopOffset != null
                    ? 0
                    : firstLayer.Last().BottomOffset + firstLayer.Last().WallHeight - bottomOffset;
                foreach (var wallLayerItemGroup in layers)
                {
                    var layer = new FinishingLayerItem
                    {
                        IsBorderRoom = wallLayerItemGroup[0].IsBorderRoom
                    };
                    for (int i = 0; i < wallLayerItemGroup.Count; i++)
                    {
                        layer.Parts.Add(new FinishingPartItem
                        {
                            FinishingTypeNameItem = wallLayerItemGroup[i].FinishingTypeNameItem,
                            Height = i < wallLayerItemGroup.Count - 1
                                ? wallLayerItemGroup[i + 1].BottomOffset - wallLayerItemGroup[i].BottomOffset
                                : wallLayerItemGroup[i].WallHeight
                        });
                    }

                    Layers.Add(layer);
                }
            }

            UpdateLayers();
        }

        private FinishingLayerItem GetLayer(FinishingPartItem part)
        {
            return Layers.First(l => l.Parts.Contains(part));
        }

        private FinishingLayerItem GetDropTargetLayer(IDropInfo dropInfo)
        {
            // The layer is found by reference to its Parts collection, the list the drop landed
            // on. The result is null for any other target.
            return Layers.FirstOrDefault(l => ReferenceEquals(l.Parts, dropInfo.TargetCollection));
        }

        private void MovePart(FinishingPartItem part, FinishingLayerItem targetLayer, int index)
        {
            var layer = GetLayer(part);

            // в пределах того же слоя перемещать на ту же позицию не нужно
            if (ReferenceEquals(layer, targetLayer))
            {
                // InsertIndex still counts the dragged part, so a downward move within its own
                // layer is shifted by one. Example: with parts [A, B, C], dropping A at index 2
                // becomes 1 and yields [B, A, C]. A result equal to the current index means
                // nothing moves.
                var currentPartIndex = layer.Parts.IndexOf(part);
                if (index > currentPartIndex)
                    index--;
                if (index == currentPartIndex)
                    return;
            }

            // перемещаемая часть была последней в своем слое
            var isTopPart = part.IsTop;

            // последняя часть целевого слоя
            var currentLastPart = targetLayer.Parts.Last();

            // удаление из текущего слоя
            layer.Parts.Remove(part);
            // Only a move to another layer can empty the source layer, which is then removed.
            if (layer.Parts.Count == 0)
                Layers.Remove(layer);

            // вставка в целевой слой
            targetLayer.Parts.Insert(index, part);

            // The part that needs an explicit height is chosen. It is the moved part if it was a
            // top part and is no longer last in the target. Otherwise it is the target's former
            // top part if that is no longer last. If neither holds, no height is set.
            var adjustPart = isTopPart && !ReferenceEquals(part, targetLayer.Parts.Last())
                ? part
                : !ReferenceEquals(currentLastPart, targetLayer.Parts.Last())
                    ? currentLastPart
                    : null;
            if (adjustPart != null)
            {
                // пересчет высоты Adjust часть или предыдущая Adjust часть, если перемещаемая часть была Adjust
                // для Room top не измена
                adjustPart.Height = ReferenceEquals(layer, targetLayer)
                                    && TopMode == FinishingTopMode.FixedHeight
                                    && adjustPart.ActualHeight > 0
                    ? adjustPart.ActualHeight
                    : GetSplitHeight(adjustPart);
            }

            UpdateLayers();
        }

        private void MovePartToNewLayer(FinishingPartItem part, int index)
        {
            var layer = GetLayer(part);
            var layerIndex = Layers.IndexOf(layer);
            // Dragging the only part of a layer directly above or below its own layer would
            // recreate the same arrangement, so nothing happens.
            if (layer.Parts.Count == 1 && (index == layerIndex || index == layerIndex + 1))
                return;
            layer.Parts.Remove(part);
            if (layer.Parts.Count == 0)
            {
                // The emptied source layer is removed, and insert positions after it shift down by
                // one.
                Layers.Remove(layer);
                if (index > layerIndex)
                    index--;
            }

            // Новый слой
            var isBorderRoom = layer.IsBorderRoom;
            // The border flag is chosen to keep border layers a leading run. A non-border layer
            // before the slot forces non-border, a border layer after it forces border, and
            // otherwise the source layer's flag is kept.
            if (index > 0 && !Layers[index - 1].IsBorderRoom)
                isBorderRoom = false;
            else if (index < Layers.Count && Layers[index].IsBorderRoom)
                isBorderRoom = true;
            var targetLayer = new FinishingLayerItem { IsBorderRoom = isBorderRoom };
            targetLayer.Parts.Add(part);
            Layers.Insert(index, targetLayer);
            UpdateLayers();
        }

        private double GetSplitHeight(FinishingPartItem topPart)
        {
            // для режима фиксированной высоты Delta = TopPart.Height / 2, округленное в меньшую сторону
            return TopMode == FinishingTopMode.FixedHeight && topPart.ActualHeight >= 2
                ? Math.Floor(topPart.ActualHeight / 2)
                : DefaultPartHeight;
        }
        private void SelectBaseTypeNameItem()
        {
            // The search is cleared and the list re-filtered on every toggle, so the popup always
            // shows the full list.
            IsPopupSelectBaseTypeNameItemOpen = !IsPopupSelectBaseTypeNameItemOpen;

            // Очистка строки фильтра
            SearchTextFiltersBaseTypeNameItems = string.Empty;
            ExecuteFilterBaseTypeNameItems();
        }

        private void UpdateSelectedItemsAndLinks()
        {
            // The selection is rebuilt from scratch and follows the order of BaseWallTypeNames,
            // not the order of selection.
            SelectedBaseTypeNameItems.Clear();

            var selectedItems = BaseWallTypeNames.Where(x => x.IsSelected).ToList();

            foreach (TypeNameItem item in selectedItems)
            {
                SelectedBaseTypeNameItems.Add(item);
            }

            var linkNames = selectedItems.Select(x => x.DisplayName).ToList();
            // For example, two selected types A and B give the text "A; B".
            LinkBaseTypeNameItem = linkNames.Any()
                ? string.Join("; ", linkNames)
                : Language.GetItem("t62");

            UpdateBaseTypeValidity();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TypeNameItem.IsSelected))
            {
                if (sender is TypeNameItem item)
                {
                    // Deselecting an item flagged as not found removes it from both lists, after
                    // unhooking it so the removal fires nothing more here.
                    if (!item.IsSelected && item.IsNotFound)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                        BaseWallTypeNames?.Remove(item);
                        SelectedBaseTypeNameItems?.Remove(item);
                    }
                }

                // Runs for every IsSelected change, so the link text and validity always match the
                // current checkboxes.
                UpdateSelectedItemsAndLinks();
            }
        }

        private void BaseWallTypeNamesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed items are unhooked and added items hooked, so only items still in the list
            // drive selection.
            if (e.OldItems != null)
            {
                foreach (TypeNameItem item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (TypeNameItem item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }
        }

        private void WallTypeBaseItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any filter change might alter its equality parameter count, so
            // IsValidFilterBaseWallType is re-announced.
            OnPropertyChanged(nameof(IsValidFilterBaseWallType));
        }

        private void ExecuteFilterBaseTypeNameItems()
        {
            // Empty or whitespace text lists all types, and "*" lists only selected types. Any
            // other text keeps names containing it, compared in lower case so the match ignores
            // case.
            if (string.IsNullOrWhiteSpace(SearchTextFiltersBaseTypeNameItems))
            {
                FilteredBaseWallTypeItems = BaseWallTypeNames.ToList();
            }
            else if (SearchTextFiltersBaseTypeNameItems == "*")
            {
                FilteredBaseWallTypeItems = BaseWallTypeNames
                    .Where(t => t.IsSelected)
                    .ToList();
            }
            else
            {
                FilteredBaseWallTypeItems = BaseWallTypeNames
                    .Where(t =>
                        t.DisplayName.ToLower().Contains(SearchTextFiltersBaseTypeNameItems.ToLower()))
                    .ToList();
            }
        }
    }
}
