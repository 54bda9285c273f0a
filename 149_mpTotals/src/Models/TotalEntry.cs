/*
 * Holds the three editable lists of a project's totals: sheets, specifications and referenced
 * documents. Each list has a selected item and WPF commands that add, remove and reorder rows
 * around that selection. All three regions follow one pattern: new rows go right after the
 * selection, removals ask for confirmation, and moves are disabled at the list ends. Merging and
 * sorting order rows by number with OrdinalStringComparer, and IsEmpty and Clear act on all three
 * lists together. The selections are XML-ignored, so only list contents take part in XML
 * serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Serialization;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace mpTotals.Models
{
    /// <summary>
    /// Данные для проекта
    /// </summary>
    public class TotalEntry : ObservableObject
    {
        /// <summary>
        /// Current rows of the three grids. They set where new rows are inserted and which row is
        /// removed or moved, and each setter notifies only on a real change.
        /// </summary>
        private Sheet _selectedSheet;
        private Specification _selectedSpecification;
        private RefDoc _selectedRefDoc;

        /// <summary>
        /// Initializes a new instance of the <see cref="TotalEntry"/> class.
        /// </summary>
        public TotalEntry()
        {
            // All three lists start empty, so the commands and IsEmpty can use them without null
            // checks.
            Sheets = new ObservableCollection<Sheet>();
            Specifications = new ObservableCollection<Specification>();
            RefDocs = new ObservableCollection<RefDoc>();
        }

        #region Листы

        /// <summary>
        /// Листы
        /// </summary>
        public ObservableCollection<Sheet> Sheets { get; set; }

        /// <summary>
        /// Выделенный лист
        /// </summary>
        [XmlIgnore]
        public Sheet SelectedSheet
        {
            get => _selectedSheet;

            set
            {
                // Equal assignments return early, so no notification is raised.
                if (_selectedSheet == value)
                    return;
                _selectedSheet = value;
                OnPropertyChanged("SelectedSheet");
            }
        }

        /// <summary>
        /// Добавить лист
        /// </summary>
        public ICommand AddNewSheetCommand
        {
            get
            {
                // A new command object is built on each get. The DataGrid passed as the parameter
                // is used only to scroll to the new row.
                return new RelayCommand<DataGrid>(
                    dataGrid =>
                    {
                        try
                        {
                            int newIndex;
                            // With no selection the new sheet is appended, so on an empty list it
                            // lands at index 0.
                            if (SelectedSheet == null)
                            {
                                Sheets.Add(new Sheet());
                                newIndex = Sheets.Count - 1;
                            }
                            else
                            {
                                // Example: with 4 sheets and the selection at index 1, the new
                                // sheet goes in at 2 and the old rows 2 and 3 shift to 3 and 4;
                                // with the selection at index 3, the last row, it is appended
                                // instead. A selection not in the list gives -1, which puts the
                                // new row at the front of a non-empty list.
                                var i = Sheets.IndexOf(SelectedSheet);
                                if ((Sheets.Count - 1) != i)
                                {
                                    Sheets.Insert(i + 1, new Sheet());
                                    newIndex = i + 1;
                                }
                                else
                                {
                                    Sheets.Add(new Sheet());
                                    newIndex = Sheets.Count - 1;
                                }
                            }

                            // The grid's Items are indexed with the collection index, so both must
                            // share one order. A null grid or a bad index throws, and the
                            // exception lands in the exception box.
                            dataGrid.ScrollIntoView(dataGrid.Items[newIndex]);
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    });
            }
        }

        /// <summary>
        /// Удалить выбранный лист
        /// </summary>
        public ICommand RemoveSelectedSheetCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // The row is removed only if the user answers yes to the localized
                            // prompt. The CanExecute below keeps this from running with no
                            // selection.
                            if (MessageBox.ShowYesNo(Language.GetItem("h39"), MessageBoxIcon.Question))
                            {
                                Sheets.Remove(SelectedSheet);
                            }
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    },
                    _ => SelectedSheet != null);
            }
        }

        /// <summary>
        /// Переместить выбранный лист
        /// </summary>
        public ICommand MoveSelectedSheetUpCommand
        {
            get
            {
                // Example: a selection at index 2 moves to 1. CanExecute disables the command at
                // index 0, where the target would be -1.
                return new RelayCommand(
                    () => Sheets.Move(Sheets.IndexOf(SelectedSheet), Sheets.IndexOf(SelectedSheet) - 1),
                    _ => SelectedSheet != null && Sheets.IndexOf(SelectedSheet) != 0);
            }
        }

        /// <summary>
        /// Переместить выбранный лист
        /// </summary>
        public ICommand MoveSelectedSheetDownCommand
        {
            get
            {
                // Down mirrors up: index 1 moves to 2, and the command is disabled on the last
                // row, so Move never gets an index past the end.
                return new RelayCommand(
                    () => Sheets.Move(Sheets.IndexOf(SelectedSheet), Sheets.IndexOf(SelectedSheet) + 1),
                    _ => SelectedSheet != null && Sheets.Last() != SelectedSheet);
            }
        }

        #endregion

        #region Specifications

        /// <summary>
        /// Спецификации
        /// </summary>
        public ObservableCollection<Specification> Specifications { get; set; }

        /// <summary>
        /// Выбранная спецификация
        /// </summary>
        [XmlIgnore]
        public Specification SelectedSpecification
        {
            get => _selectedSpecification;

            set
            {
                if (_selectedSpecification == value)
                    return;
                _selectedSpecification = value;
                OnPropertyChanged("SelectedSpecification");
            }
        }
        
        /// <summary>
        /// Добавить спецификацию
        /// </summary>
        public ICommand AddNewSpecificationCommand
        {
            get
            {
                // Uses the same insertion rule as sheets: after the selected specification, or at
                // the end when nothing or the last row is selected.
                return new RelayCommand<DataGrid>(
                    dataGrid =>
                    {
                        try
                        {
                            int newIndex;
                            if (SelectedSpecification == null)
                            {
                                Specifications.Add(new Specification());
                                newIndex = Specifications.Count - 1;
                            }
                            else
                            {
                                var i = Specifications.IndexOf(SelectedSpecification);
                                // Example: with 2 specifications and the first selected, i is 0,
                                // which is not the last index, so the new row goes to index 1.
                                if ((Specifications.Count - 1) != i)
                                {
                                    Specifications.Insert(i + 1, new Specification());
                                    newIndex = i + 1;
                                }
                                else
                                {
                                    Specifications.Add(new Specification());
                                    newIndex = Specifications.Count - 1;
                                }
                            }

                            dataGrid.ScrollIntoView(dataGrid.Items[newIndex]);
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    });
            }
        }

        /// <summary>
        /// Удалить выбранную спецификацию
        /// </summary>
        public ICommand RemoveSelectedSpecificationCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Removal waits for a yes answer to the same prompt used for sheets.
                            if (MessageBox.ShowYesNo(Language.GetItem("h39"), MessageBoxIcon.Question))
                            {
                                Specifications.Remove(SelectedSpecification);
                            }
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    },
                    _ => SelectedSpecification != null);
            }
        }

        /// <summary>
        /// Переместить выбранную спецификацию
        /// </summary>
        public ICommand MoveSelectedSpecificationUpCommand
        {
            get
            {
                // Both moves look up the selected item's index on each call, so they follow its
                // position after earlier moves.
                return new RelayCommand(
                    () => Specifications.Move(
                        Specifications.IndexOf(SelectedSpecification),
                        Specifications.IndexOf(SelectedSpecification) - 1),
                    _ => SelectedSpecification != null && Specifications.IndexOf(SelectedSpecification) != 0);
            }
        }

        /// <summary>
        /// Переместить выбранную спецификацию
        /// </summary>
        public ICommand MoveSelectedSpecificationDownCommand
        {
            get
            {
                return new RelayCommand(
                    () => Specifications.Move(
                        Specifications.IndexOf(SelectedSpecification),
                        Specifications.IndexOf(SelectedSpecification) + 1),
                    _ => SelectedSpecification != null && Specifications.Last() != SelectedSpecification);
            }
        }

        #endregion

        #region RefDocs

        /// <summary>
        /// Ссылочные документы
        /// </summary>
        public ObservableCollection<RefDoc> RefDocs { get; set; }

        /// <summary>
        /// Выбранный ссылочный документ
        /// </summary>
        [XmlIgnore]
        public RefDoc SelectedRefDoc
        {
            get => _selectedRefDoc;

            set
            {
                if (_selectedRefDoc == value)
                    return;
                _selectedRefDoc = value;
                OnPropertyChanged("SelectedRefDoc");
            }
        }
        
        /// <summary>
        /// Добавить ссылочный документ
        /// </summary>
        public ICommand AddNewRefDocCommand
        {
            get
            {
                // Referenced documents follow the same add pattern: a new empty RefDoc goes after
                // the selection and is scrolled into view.
                return new RelayCommand<DataGrid>(
                    dataGrid =>
                    {
                        try
                        {
                            int newIndex;
                            // Example: with RefDocs empty and nothing selected, newIndex is 0.
                            if (SelectedRefDoc == null)
                            {
                                RefDocs.Add(new RefDoc());
                                newIndex = RefDocs.Count - 1;
                            }
                            else
                            {
                                var i = RefDocs.IndexOf(SelectedRefDoc);
                                if ((RefDocs.Count - 1) != i)
                                {
                                    RefDocs.Insert(i + 1, new RefDoc());
                                    newIndex = i + 1;
                                }
                                else
                                {
                                    RefDocs.Add(new RefDoc());
                                    newIndex = RefDocs.Count - 1;
                                }
                            }

                            dataGrid.ScrollIntoView(dataGrid.Items[newIndex]);
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    });
            }
        }

        /// <summary>
        /// Удалить выбранный ссылочный документ
        /// </summary>
        public ICommand RemoveSelectedRefDocCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            // Confirmation comes first, and a no answer leaves RefDocs unchanged.
                            if (MessageBox.ShowYesNo(Language.GetItem("h39"), MessageBoxIcon.Question))
                            {
                                RefDocs.Remove(SelectedRefDoc);
                            }
                        }
                        catch (Exception exception)
                        {
                            ExceptionBox.ShowInExceptionBox(exception);
                        }
                    },
                    _ => SelectedRefDoc != null);
            }
        }

        /// <summary>
        /// Переместить выбранный ссылочный документ
        /// </summary>
        public ICommand MoveSelectedRefDocUpCommand
        {
            get
            {
                // At index 0 the up move is disabled, so the target index is never negative.
                return new RelayCommand(
                    () => RefDocs.Move(
                        RefDocs.IndexOf(SelectedRefDoc),
                        RefDocs.IndexOf(SelectedRefDoc) - 1),
                    _ => SelectedRefDoc != null && RefDocs.IndexOf(SelectedRefDoc) != 0);
            }
        }

        /// <summary>
        /// Переместить выбранный ссылочный документ
        /// </summary>
        public ICommand MoveSelectedRefDocDownCommand
        {
            get
            {
                return new RelayCommand(
                    () => RefDocs.Move(
                        RefDocs.IndexOf(SelectedRefDoc),
                        RefDocs.IndexOf(SelectedRefDoc) + 1),
                    _ => SelectedRefDoc != null && RefDocs.Last() != SelectedRefDoc);
            }
        }
        #endregion

        /// <summary>
        /// Указывает, что все коллекции не содержат элементов
        /// </summary>
        public bool IsEmpty => Sheets.Count == 0 && Specifications.Count == 0 && RefDocs.Count == 0;

        /// <summary>
        /// Очистить все коллекции
        /// </summary>
        public void Clear()
        {
            // Clears in place and keeps the same collection instances that the bound grids
            // observe.
            Sheets.Clear();
            Specifications.Clear();
            RefDocs.Clear();
        }

        /// <summary>
        /// Добавить коллекцию в конец текущей и отсортировать текущую
        /// </summary>
        /// <param name="sheets">Вставляемая коллекция</param>
        public void AddRange(System.Collections.Generic.List<Sheet> sheets)
        {
            // The passed list itself is extended with the current sheets, so callers see it
            // changed. The bound collection is then refilled from it.
            sheets.AddRange(Sheets);
            // Clearing and re-adding keeps the bound ObservableCollection instance, while Sort
            // replaces it.
            Sheets.Clear();
            // OrderBy is stable: when the comparer treats two numbers as equal, incoming sheets
            // stay ahead of existing ones, because they come first in the merged list. Example:
            // incoming B and existing A, both numbered 5, end up as B then A.
            foreach (var sheet in sheets.OrderBy(s => s.SheetNumber, new OrdinalStringComparer()))
            {
                Sheets.Add(sheet);
            }
        }

        /// <summary>
        /// Добавить коллекцию в конец текущей и отсортировать текущую
        /// </summary>
        /// <param name="specifications">Вставляемая коллекция</param>
        public void AddRange(System.Collections.Generic.List<Specification> specifications)
        {
            // Specifications merge the same way, keyed by SheetNumber, and the passed list also
            // receives the current items.
            specifications.AddRange(Specifications);
            Specifications.Clear();
            foreach (var sp in specifications.OrderBy(s => s.SheetNumber, new OrdinalStringComparer()))
            {
                Specifications.Add(sp);
            }
        }

        /// <summary>
        /// Добавить коллекцию в конец текущей и отсортировать текущую
        /// </summary>
        /// <param name="refDocs">Вставляемая коллекция</param>
        public void AddRange(System.Collections.Generic.List<RefDoc> refDocs)
        {
            // Referenced documents merge the same way but are ordered by DocNumber, and the passed
            // list again receives the current items.
            refDocs.AddRange(RefDocs);
            RefDocs.Clear();
            foreach (var rd in refDocs.OrderBy(s => s.DocNumber, new OrdinalStringComparer()))
            {
                RefDocs.Add(rd);
            }
        }

        /// <summary>
        /// Сортировка
        /// </summary>
        public void Sort()
        {
            // One comparer instance orders all three lists: sheets and specifications by
            // SheetNumber, referenced documents by DocNumber.
            var comparer = new OrdinalStringComparer();
            // Each list property is given a new sorted collection instance instead of being
            // reordered in place.
            Sheets = new ObservableCollection<Sheet>(Sheets.OrderBy(s => s.SheetNumber, comparer));
            Specifications = new ObservableCollection<Specification>(Specifications.OrderBy(s => s.SheetNumber, comparer));
            RefDocs = new ObservableCollection<RefDoc>(RefDocs.OrderBy(d => d.DocNumber, comparer));
        }
    }
}
