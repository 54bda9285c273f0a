/*
 * Represents one drawing sheet in the selection tree, with the views and schedule instances placed
 * on it, a check mark, an optional new name and a copy count. Its IsChecked and IsVisible changes
 * are picked up by the parent BrowserGroup, which recomputes its own state. Typing a new name
 * checks the sheet once, and CopyView answers, for a view id, whether that placed view is still
 * checked.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;

#pragma warning disable 1591

namespace mprSheetCopy.Models
{
    /// <summary>
    /// Лист по которому строится дерево выбора
    /// </summary>
    public class BrowserSheet : ObservableObject, IBrowserItem
    {
        private bool _isVisible = true;

        private string _newName = string.Empty;

        private bool _checked;

        /// <summary>
        /// Set the first time NewName takes a value other than SheetName; after that, renaming no
        /// longer re-checks the sheet.
        /// </summary>
        private bool _isCheckedChangedByName;

        private bool _isExpanded;

        /// <summary>
        /// Starts at one; the setter does no range check and always raises PropertyChanged.
        /// </summary>
        private int _copyCount = 1;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="BrowserSheet"/>
        /// </summary>
        /// <param name="sheet">Лист чертежа</param>
        /// <param name="parentGroup">Группа</param>
        /// <param name="scheduleSheetInstances">Коллекция тегов спецификаций, размещенных на данном листе</param>
        public BrowserSheet(ViewSheet sheet, BrowserGroup parentGroup, List<ScheduleSheetInstance> scheduleSheetInstances)
        {
            SheetName = sheet.Name;
            SheetNumber = sheet.SheetNumber;
            // Keeps the number as read from the sheet, since SheetNumber is settable and may be
            // changed later.
            InitSheetNumber = sheet.SheetNumber;
            // Built once here, so later changes to SheetNumber are not reflected. Example: number
            // A101 and name Plan give "A101 - Plan".
            FullName = SheetNumber + " - " + SheetName;
            Id = sheet.Id;
            ParentGroup = parentGroup;
            // Id must be assigned above this line: GetPlacedViews is lazy and runs during ToList,
            // where it compares each schedule instance's owner with Id.
            Views = GetPlacedViews(sheet, scheduleSheetInstances).OrderBy(s => s.Name).ToList();
            SheetCollectionId = sheet.SheetCollectionId;
        }

        /// <summary>
        /// Sheet collection id
        /// </summary>
        public ElementId SheetCollectionId { get; set; }

        /// <summary>
        /// Assembly id
        /// </summary>
        public ElementId AssemblyId { get; set; }

        /// <inheritdoc />
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Родительская группа
        /// </summary>
        public BrowserGroup ParentGroup { get; }

        /// <summary>
        /// Размещенные на листе экземпляры видов
        /// </summary>
        public List<BrowserSheetView> Views { get; }

        /// <summary>
        /// Короткое имя листа (без учета номера листа)
        /// </summary>
        public string SheetName { get; }

        /// <summary>
        /// Номер листа
        /// </summary>
        public string SheetNumber { get; set; }

        /// <summary>
        /// Новое имя листа
        /// </summary>
        public string NewName
        {
            get => _newName;
            set
            {
                if (Equals(value, _newName))
                    return;
                _newName = value;
                IsEnableClearButtonForNewName = !string.IsNullOrEmpty(value);
                OnPropertyChanged(nameof(NewName));
                // Clearing the name or restoring SheetName does not check the sheet. Example:
                // typing Plan-2 checks it; if the user then unchecks it and types Plan-3, it stays
                // unchecked because the flag is already set.
                if (_isCheckedChangedByName || value == SheetName)
                    return;
                _isCheckedChangedByName = true;
                IsChecked = true;
            }
        }

        /// <summary>
        /// Полное имя
        /// </summary>
        public string FullName { get; }

        public string InitSheetNumber { get; set; }

        /// <summary>
        /// Id
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// IsChecked
        /// </summary>
        public bool IsChecked
        {
            get => _checked;
            set
            {
                if (value == _checked)
                    return;
                _checked = value;
                // The parent group listens for this notification to recompute its tri-state check.
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Expandable
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged();
            }
        }

        public int CopyCount
        {
            get => _copyCount;
            set
            {
                _copyCount = value;
                OnPropertyChanged();
            }
        }

        private bool _isEnableClearButtonForNewName;

        /// <summary>
        /// Включен ли тогл-кнопка "сброса нового имени"
        /// </summary>
        public bool IsEnableClearButtonForNewName
        {
            get => _isEnableClearButtonForNewName;
            set
            {
                if (_isEnableClearButtonForNewName == value)
                    return;
                _isEnableClearButtonForNewName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Команда для поля нового имени при получении фокуса
        /// </summary>
        public ICommand NewNameGotFocusCommand
        {
            get
            {
                // A new command object is created on each read. Filling an empty field with
                // SheetName does not check the sheet, because NewName ignores a value equal to
                // SheetName.
                return new RelayCommand(() =>
                {
                    if (!string.IsNullOrEmpty(NewName))
                        return;
                    NewName = SheetName;
                });
            }
        }

        /// <summary>
        /// Развернуть родительские группы
        /// </summary>
        public void ExpandParents()
        {
            var parent = ParentGroup;
            // Walks up to the root, whose ParentGroup is null, so every enclosing group is shown
            // expanded.
            while (parent != null)
            {
                parent.IsExpanded = true;
                parent = parent.ParentGroup;
            }
        }

        /// <summary>
        /// Копирование вида
        /// </summary>
        /// <param name="viewId">Id вида</param>
        /// <returns>Копировать ли вид</returns>
        public bool CopyView(ElementId viewId)
        {
            var view = Views.FirstOrDefault(v => v.Id == viewId);

            // Returns false only when the view is found and unchecked; an id not among Views
            // yields null, and null != false, so it is copied.
            return view?.IsChecked != false;
        }

        private IEnumerable<BrowserSheetView> GetPlacedViews(ViewSheet sheet, List<ScheduleSheetInstance> scheduleSheetInstances)
        {
            foreach (var viewId in sheet.GetAllPlacedViews())
            {
                // Ids that do not resolve to a View are skipped.
                if (sheet.Document.GetElement(viewId) is View view)
                    yield return new BrowserSheetView(view);
            }

            // Schedule instances come from the passed list and are kept only when their owner view
            // is this sheet.
            foreach (var scheduleSheetInstance in scheduleSheetInstances)
            {
                if (scheduleSheetInstance.OwnerViewId == Id)
                    yield return new BrowserSheetView(scheduleSheetInstance);
            }
        }
    }
}
