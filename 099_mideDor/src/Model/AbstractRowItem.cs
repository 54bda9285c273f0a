using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mideDor.Enum;
using Autodesk.Revit.DB;

namespace mideDor.Model
{
    /// <summary> Tree row abstract element </summary>
    public abstract class AbstractRowItem : ObservableObject, IComparable<AbstractRowItem>
    {
        private bool? _toPrint = false;
        private bool _noErrorProblem = true;
        /// <summary> Возможно изменение состояния печати (обычно - три состояния) </summary>
        public abstract bool IsThreeStateToPrint { get; }

        /// <summary> Элемент является набором листов (сводным) </summary>
        public abstract bool IsSheetCollection { get; }

        /// <summary> Элемент является сборкой </summary>
        public abstract bool IsAssembly { get; }

        /// <summary> Возможно отображение имени подложки </summary>
        public abstract bool CanShowMaskName { get; }
        
        /// <summary> Родительский элемент с типом <see cref="GroupRowItem"/></summary>
        public GroupRowItem ParentGroup { get; protected set; }

        /// <summary> Наименование элемента для отображения </summary>
        public string DisplayTitle { get; set; }

        /// <summary> Наименование элемента </summary>
        public string Title { get; set; }

        /// <summary> Возможность вывода на печать </summary>
        public bool? ToPrint
        {
            get => _toPrint;
            set
            {
                // While NoErrorProblem is false, every assignment is ignored, including the ones
                // cascaded from a parent. An error row keeps its state when its group is toggled.
                if (_noErrorProblem)
                {
                    // Если значение null - сменить на true, false или true->false, false->true
                    var val = value;
                    if (_toPrint != val)
                    {
                        // A null from a three-state checkbox flips the current value: true becomes
                        // false and false becomes true. If the current value is already null, a
                        // null value equals it and nothing happens.
                        if (_toPrint == true && !val.HasValue)
                            val = false;
                        if (_toPrint == false && !val.HasValue)
                            val = true;
                        _toPrint = val;
                        OnPropertyChanged();
                        // Only a concrete true or false cascades to the children. The parent is
                        // then recomputed from its children, not assigned through this setter.
                        if (!Equals(val, null))
                            Nodes?.ForEach(x => x.ToPrint = val);
                        ParentGroup?.ChangeToPrintByChildren();
                    }
                }
            }
        }

        private FontWeight _nameFontWeight = FontWeights.Normal;

        /// <summary> Полужирное наименование </summary>
        public FontWeight NameFontWeight
        {
            get => _nameFontWeight;
            set
            {
                if (value.Equals(_nameFontWeight)) return;
                _nameFontWeight = value;
                OnPropertyChanged();
            }
        }

        private bool _isSelected = false;
        /// <summary> Выделение строки </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Определяет отображать ли строку в шрифте, помеченному как ошибка </summary>
        public bool NoErrorProblem
        {
            get => _noErrorProblem;
            set
            {
                _noErrorProblem = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Дочерние элементы </summary>
        public List<AbstractRowItem> Nodes = new List<AbstractRowItem>();

        private ColorType _colorType = ColorType.BySettings;

        /// <summary> Цвет строки </summary>
        public ColorType ColorType
        {
            get => _colorType;
            set
            {
                if (value == _colorType)
                    return;
                _colorType = value;
                OnPropertyChanged();
                // Stops descending at any child that already has this value, so that child's own
                // nodes are not visited.
                Nodes?.ForEach(x => x.ColorType = value);
            }
        }

        /// <summary> Команда для выделения элементов </summary>
        public ICommand ToPrintChangeCommand =>
            new RelayCommand<IEnumerable<object>>(objects =>
            {
                // Copies this row's ToPrint to every selected node whose Tag is a sheet. ToPrint
                // must hold a value, because .Value on null throws. A new command is built on
                // every get.
                SafeExecute.Execute(() =>
                {
                    foreach (var o in objects.OfType<ModPlusStyle.Controls.TreeList.TreeNode>())
                    {
                        if (o.Tag is SheetRowItem item)
                        {
                            item.ToPrint = ToPrint.Value;
                        }
                    }
                });
            });

        /// <summary> Команда для изменения цвета представления </summary>
        public ICommand ColorTypeChangeCommand =>
            new RelayCommand<IEnumerable<object>>(objects =>
            {
                // Copies this row's ColorType to every selected node whose Tag is a sheet. Other
                // row types are left as they are.
                SafeExecute.Execute(() =>
                {
                    foreach (var o in objects.OfType<ModPlusStyle.Controls.TreeList.TreeNode>())
                    {
                        if (o.Tag is SheetRowItem item)
                        {
                            item.ColorType = ColorType;
                        }
                    }
                });
            });

        /// <summary> Сравнение указанного обьекта с текущим </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public int CompareTo(AbstractRowItem obj)
        {
            // Two sheets compare by number. If both numbers parse as integers the comparison is
            // numeric ("2" before "10"). Otherwise it is ordinal ("10a" before "2"). Every other
            // pair compares by Title, ordinal.
            if (obj is SheetRowItem && this is SheetRowItem sheetRow)
            {
                if (int.TryParse(sheetRow.Number, out var currentSheetNumber) &&
                    int.TryParse(((SheetRowItem)obj).Number, out var otherSheetNumber))
                {
                    return currentSheetNumber == otherSheetNumber ? 0 : currentSheetNumber > otherSheetNumber ? 1 : -1;
                }
                
                if (sheetRow is SheetRowItem)
                {
                    return string.CompareOrdinal(sheetRow.Number, ((SheetRowItem)obj).Number);
                }
            }

            return string.CompareOrdinal(Title, obj.Title);
        }

        /// <summary> Возвращает все листы входящие в сборку </summary>
        /// <returns> The all sheets. </returns>
        public IEnumerable<SheetRowItem> GetAllSheets()
        {
            // Depth-first. Only sheets are yielded; groups are walked into but not returned, and
            // other row types are skipped.
            foreach (var item in Nodes)
            {
                switch (item)
                {
                    case SheetRowItem rowItem:
                        {
                            yield return rowItem;
                            break;
                        }
                    case GroupRowItem treeRowItem:
                        {
                            foreach (var sheet in treeRowItem.GetAllSheets())
                            {
                                yield return sheet;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary> Получить все элементы строк - аборки и листы </summary>
        /// <returns> The all items. </returns>
        public IEnumerable<AbstractRowItem> GetAllItems()
        {
            // Yields each direct child, then the sheets beneath it. Groups nested below the first
            // level are walked but not yielded.
            foreach (var item in Nodes)
            {
                yield return item;

                foreach (var sheetRowItem in item.GetAllSheets())
                {
                    yield return sheetRowItem;
                }
            }
        }

        /// <summary> Выделение листов для печати по полученной коллекции Id видов </summary>
        /// <param name="ids"> Коллекция Id видов </param>
        public void ToPrintByViewIds(IList<ElementId> ids)
        {
            // Every sheet in the subtree is set to true or false by membership in ids. Groups
            // follow through the children-to-parent recomputation.
            if (this is SheetRowItem rowItem)
            {
                rowItem.ToPrint = ids.Contains(rowItem.Id);
            }
            
            foreach (var item in Nodes)
            {
                item.ToPrintByViewIds(ids);
            }
        }

        /// <summary> Возвращает все названия родительских документов </summary>
        /// <returns> Возвращает все названия родительских документов </returns>
        public IEnumerable<string> GetParentNames()
        {
            var parent = ParentGroup;
            while (parent != null)
            {
                // Yields from the nearest parent upward, skipping groups whose Level is -1.
                if (parent.Level != -1)
                    yield return parent.Title;
                parent = parent.ParentGroup;
            }
        }

        /// <summary>
        /// Writes the field, not ToPrint, so nothing cascades back down. All children true gives
        /// true, all false gives false, and a mix or any null gives null. With no children, All is
        /// true, so the result is true.
        /// </summary>
        private void ChangeToPrintByChildren()
        {
            if (Nodes.All(n => n.ToPrint.HasValue && n.ToPrint.Value))
                _toPrint = true;
            else if (Nodes.All(n => n.ToPrint.HasValue && n.ToPrint.Value == false))
                _toPrint = false;
            else
                _toPrint = null;
            OnPropertyChanged(nameof(ToPrint));
            ParentGroup?.ChangeToPrintByChildren();
        }
    }
}
