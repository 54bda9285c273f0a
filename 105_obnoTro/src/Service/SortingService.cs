/*
 * Keeps an ordered list of sort slots, each choosing one sort rule from a shared pool (or the none
 * item) and a direction. Picking a rule in the last slot appends an empty slot, and clearing the
 * second-to-last slot removes the trailing one. After each change, UpdateAllSlotsAvailability
 * hides rules already chosen in other slots, and SortingChanged is raised. A drag-and-drop target
 * reorders slots but never places one after the first empty slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using obnoTro.Model;
using obnoTro.ViewModel;
using obnoTro.Service.Projection;
using ModPlus.GongSolutions.Wpf.DragDrop;
using ModPlusAPI.Collections;
using ModPlusAPI.Mvvm;
using System.Windows;
using System.Collections;

namespace obnoTro.Service;

public class SortingService : ObservableObject
{
    public ObservableCollection<SortSlotViewModel> Slots { get; } = [];
    /// <summary>
    /// Every registry sort rule wrapped as a selectable item, with the none item at index 0.
    /// </summary>
    private readonly List<SelectableItem> _allSelectableItems;
    private readonly SelectableItem _selectableItemNone = SelectableItem.None;
    private readonly ClashQueryService _queryService = new ClashQueryService();
    
    public event EventHandler? SortingChanged;
    
    public IDropTarget? DropHandler { get; }
    
    public SortingService()
    {
        var list = ClashRulesRegistry.SortRules.Select(r => new SelectableItem(r)).ToList();
        list.Insert(0, _selectableItemNone);
        _allSelectableItems = list;
        
        // Availability must be computed after the first slot is added, or its list stays empty.
        AddNewSlot();
        UpdateAllSlotsAvailability();
        
        DropHandler = new SortSlotsDropHandler(this);
    }

    private void AddNewSlot()
    {
        var newSlot = new SortSlotViewModel
        {
            SelectedItem = _selectableItemNone
        };
        
        newSlot.SortingKeyChanged += OnSortingKeyChanged;
        newSlot.OrderChanged += OnOrderChanged;
        Slots.Add(newSlot);
    }
    
    private void RemoveLastSlot()
    {
        if (Slots.Count > 1)
        {
            var slotToRemove = Slots[^1];
            slotToRemove.SortingKeyChanged -= OnSortingKeyChanged;
            slotToRemove.OrderChanged -= OnOrderChanged;
            Slots.Remove(slotToRemove);
        }
    }
    
    /// <summary>
    /// Keeps one empty slot at the end. With [A, none], choosing B in slot 1 (Count-1) adds a third
    /// slot. Setting slot 0 back to none in [A, none] (Count-2) removes the trailing slot.
    /// Availability is rebuilt after either case because it depends on slot positions.
    /// </summary>
    private void OnSortingKeyChanged(object? sender, EventArgs e)
    {
        var changedSlot = (SortSlotViewModel)sender!;

        var index = Slots.IndexOf(changedSlot);
        
        if (index == Slots.Count - 1 && changedSlot.SelectedItem != _selectableItemNone)
        {
            AddNewSlot();
        }
        else if (index == Slots.Count - 2 && changedSlot.SelectedItem == _selectableItemNone)
        {
            RemoveLastSlot();
        }
        
        UpdateAllSlotsAvailability();
        SortingChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnOrderChanged(object? sender, EventArgs e)
    {
        SortingChanged?.Invoke(this, EventArgs.Empty);
    }
    
    /// <summary>
    /// Пересчитывает доступные элементы для каждого слота в соответствии с заданными правилами.
    /// </summary>
    public void UpdateAllSlotsAvailability()
    {
        // Rules chosen in any slot, with the none item left out.
        var selectedItemsSet = Slots
            .Where(s => s.SelectedItem != null && s.SelectedItem != _selectableItemNone)
            .Select(s => s.SelectedItem!)
            .ToList();
        
        for (var i = 0; i < Slots.Count; i++)
        {
            var slot = Slots[i];
            
            // Drops rules taken by other slots; the Where keeps the slot's own selection, which is
            // also in the set.
            var itemsToRemove = slot.AvailableItems.Intersect(selectedItemsSet).Where(item => item != slot.SelectedItem).ToList();
            foreach (var item in itemsToRemove)
            {
                slot.AvailableItems.Remove(item);
            }
            
            // Free items missing from the list are restored in order of rule Id. The none item is
            // also free, and its key of ten U+FFFF characters sorts it after every Id.
            var itemsToAdd = _allSelectableItems.Except(selectedItemsSet).Except(slot.AvailableItems).ToList();
            foreach (var item in itemsToAdd)
            {
                slot.AvailableItems.InsertSorted(item, itemToSort => itemToSort is { IsNone: false } ? itemToSort.SortRule!.Id : new string('\uFFFF', 10));
            }

            // Only the last two slots may offer none. Earlier slots lose it, so an empty slot
            // cannot appear in the middle of the chain.
            if (i >= Slots.Count - 2)
            {
                if (!slot.AvailableItems.Contains(_selectableItemNone))
                {
                    slot.AvailableItems.InsertSorted(_selectableItemNone, _ => new string('\uFFFF', 10));
                }
            }
            else
            {
                slot.AvailableItems.Remove(_selectableItemNone);
            }
        }
    }
    
    public void NotifySortingChanged()
    {
        SortingChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Chosen rules with their directions, in slot order; empty slots are skipped.
    /// </summary>
    public IReadOnlyList<(SortRule Rule, bool IsAscending)> GetSortRules()
    {
        return Slots.Where(s => s.SelectedItem != null && s.SelectedItem != _selectableItemNone)
            .Select(slot => (slot.SelectedItem!.SortRule!, slot.IsAscending)).ToList();
    }
}

public class SortSlotsDropHandler(SortingService sortingService) : IDropTarget
{
    public void DragEnter(IDropInfo dropInfo) { }
    
    public void DragLeave(IDropInfo dropInfo) { }
    
    public void DragOver(IDropInfo dropInfo)
    {
        if (dropInfo.Data is not SortSlotViewModel draggedSlot ||
            dropInfo.TargetCollection is not IList targetList)
            return;

        // A slot whose choice is none cannot be moved.
        if (draggedSlot.SelectedItem?.IsNone == true)
        {
            dropInfo.Effects = DragDropEffects.None;
            return;
        }
        
        int noneSlotIndex = -1;
        for (int i = 0; i < targetList.Count; i++)
        {
            if (targetList[i] is SortSlotViewModel { SelectedItem.IsNone: true })
            {
                noneSlotIndex = i;
                break;
            }
        }
        
        // Inserting past the first empty slot is refused, so chosen rules stay in front of it.
        if (noneSlotIndex >= 0 && dropInfo.InsertIndex > noneSlotIndex)
        {
            dropInfo.Effects = DragDropEffects.None; 
            return;
        }
        
        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
        dropInfo.Effects = DragDropEffects.Move;
    }
        
    public void Drop(IDropInfo dropInfo)
    {
        if (dropInfo.Data is not SortSlotViewModel draggedSlot ||
            dropInfo.DragInfo.SourceCollection is not IList sourceList)
            return;
        
        int sourceIndex = dropInfo.DragInfo.SourceIndex;
        int targetIndex = dropInfo.InsertIndex;
        
        if (sourceIndex < 0 || sourceIndex == targetIndex)
            return;
        
        int noneSlotIndex = -1;
        for (int i = 0; i < sourceList.Count; i++)
        {
            if (sourceList[i] is SortSlotViewModel { SelectedItem.IsNone: true })
            {
                noneSlotIndex = i;
                break;
            }
        }
        
        // The same limit applied at drop time: the target is clamped to the first empty slot's
        // position.
        if (noneSlotIndex >= 0 && targetIndex > noneSlotIndex)
        {
            targetIndex = noneSlotIndex;
        }
        
        sourceList.RemoveAt(sourceIndex);
        
        // Removal shifts later items left by one, so a later target drops by one. Moving index 0
        // to InsertIndex 2 in [A, B, none] gives [B, none] after removal, then target 1, then [B,
        // A, none].
        if (sourceIndex < targetIndex)
        {
            targetIndex--;
        }
        
        sourceList.Insert(targetIndex, draggedSlot);
        
        // Availability is rebuilt because which slots may offer none depends on their positions.
        sortingService.NotifySortingChanged();
        sortingService.UpdateAllSlotsAvailability();
    }
    
    public void DropHint(IDropHintInfo dropHintInfo) { }
}
