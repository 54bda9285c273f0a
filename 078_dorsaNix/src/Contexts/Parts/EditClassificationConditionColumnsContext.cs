/*
 * Backs an editor for the list of condition-table columns. It copies the incoming columns into an
 * observable list and offers a popup of columns that can be added. Opening the popup rebuilds that
 * offer list from the factory. Picking an entry adds the column, closes the popup and clears the
 * selection. Accept hands the whole context back to the caller; cancel just invokes the given
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using dorsaNix.Enums;
using dorsaNix.Models.ConditionTableColumns;
using dorsaNix.Services;
using RenbeRia.Models;

namespace dorsaNix.Contexts.Parts;

internal class EditClassificationConditionColumnsContext : ObservableObject
{
    private bool _popupIsOpen;
    private IConditionTableColumn _selectedNewConditionTableColumn;

    public EditClassificationConditionColumnsContext(
        Action<EditClassificationConditionColumnsContext> acceptAction,
        Action cancelAction,
        IEnumerable<IConditionTableColumn> conditionTableColumns)
    {
        // Accept passes this instance so the caller can read the edited ConditionTableColumns.
        AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this));
        CancelCommand = new RelayCommand(cancelAction.Invoke);

        ConditionTableColumns = new ObservableCollection<IConditionTableColumn>(conditionTableColumns);
        AllowableConditionTableColumns = new ObservableCollection<IConditionTableColumn>();
        AreaRoomParameters = ElementSelectorService.GetRoomParameters(ConditionalRoomParameters.ReadArea).ToList();
        RoomParameters = ElementSelectorService.GetRoomParameters(ConditionalRoomParameters.ReadAny).ToList();
    }

    public bool PopupIsOpen
    {
        get => _popupIsOpen;
        set
        {
            if (_popupIsOpen == value)
                return;
            _popupIsOpen = value;
            // The offer list is rebuilt only on opening, so it reflects columns added or removed
            // since the last open.
            if (value)
                FillAllowableConditionTableColumns();
            OnPropertyChanged();
        }
    }

    public ICommand AcceptCommand { get; }

    public ICommand CancelCommand { get; }

    public IConditionTableColumn SelectedNewConditionTableColumn
    {
        get => _selectedNewConditionTableColumn;
        set
        {
            if (_selectedNewConditionTableColumn == value)
                return;
            _selectedNewConditionTableColumn = value;
            OnPropertyChanged();
            // When AddNewColumn later sets this to null, the setter runs again, but AddNewColumn
            // returns early on null.
            AddNewColumn(value);
        }
    }

    public ObservableCollection<IConditionTableColumn> ConditionTableColumns { get; }

    public ObservableCollection<IConditionTableColumn> AllowableConditionTableColumns { get; }

    public List<CategoryParameterNamesItem> AreaRoomParameters { get; }

    public List<CategoryParameterNamesItem> RoomParameters { get; }

    /// <summary>
    /// A new command object is created each time this property is read.
    /// </summary>
    public ICommand SwitchPopUpIsOpenCommand => new RelayCommand(() => PopupIsOpen = !PopupIsOpen);

    public ICommand RemoveColumnCommand => new RelayCommand<IConditionTableColumn>(
        column => SafeExecute.Execute(() => ConditionTableColumns.Remove(column)));

    private void FillAllowableConditionTableColumns()
    {
        AllowableConditionTableColumns.Clear();
        foreach (var tableColumn in ConditionTableColumnsFactory.GetAll()
                     .OrderBy(t => t.DisplayFullName, new OrdinalStringComparer()))
        {
            // Columns that cannot be removed are never offered.
            if(!tableColumn.CanBeRemoved)
                continue;

            // A multi-instance column is always offered. Any other column is offered only while no
            // column of the same runtime type is in the list.
            if(tableColumn.CanBeMultiply || ConditionTableColumns.All(c => c.GetType() != tableColumn.GetType()))
                AllowableConditionTableColumns.Add(tableColumn);
        }
    }

    private void AddNewColumn(IConditionTableColumn column) => SafeExecute.Execute(() =>
    {
        if (column is null)
            return;
        if (column.CanBeMultiply)
        {
            // Example: for a type named Foo, with Foo and Foo1 already present, the loop tries
            // Foo1 and then settles on Foo2.
            var name = column.GetType().Name;
            var columnName = name;
            var columnNumber = 1;
            while (ConditionTableColumns.Any(c => c.ColumnName == columnName))
            {
                columnName = $"{name}{columnNumber}";
                columnNumber++;
            }

            // A multi-instance pick adds a new factory-made column rather than the template that
            // was picked.
            ConditionTableColumns.Add(ConditionTableColumnsFactory.Get(columnName, column.Caption));
        }
        else
        {
            // A single-instance pick adds the template object itself, named after its type.
            column.ColumnName = column.GetType().Name;
            ConditionTableColumns.Add(column);
        }

        // Clearing the selection lets the same entry be picked again the next time the popup
        // opens.
        PopupIsOpen = false;
        SelectedNewConditionTableColumn = null;
    });
}
