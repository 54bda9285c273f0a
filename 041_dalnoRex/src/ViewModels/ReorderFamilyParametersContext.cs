/*
 * Holds family parameters in a grouped, observable list that the user reorders by drag and drop.
 * The constructor wraps each incoming parameter, numbers it and exposes a view grouped by the
 * Group property. Drop removes the dragged items and reinserts them at the target. It also copies
 * the target's group onto them, renumbers every item and recomputes whether Accept is enabled.
 * GetOrderParameters returns the items in their current order.
 */
extern alias DragDrop;
namespace dalnoRex.ViewModels;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Models.ParameterModels;
using DragDrop::ModPlus.GongSolutions.Wpf.DragDrop;
using Models.ParameterModels.Editor;
using ModPlusAPI;
using ModPlusAPI.Mvvm;

public class ReorderFamilyParametersContext : ObservableObject, IDropTarget
{
    private readonly ObservableCollection<OrderParameter> _parameters;

    public ReorderFamilyParametersContext(
        Action<ReorderFamilyParametersContext> acceptAction,
        Action cancelAction,
        IEnumerable<FamilyParameterWrapper> familyParameterWrappers)
    {
        AcceptCommand = new RelayCommand(() => acceptAction(this));
        CancelCommand = new RelayCommand(cancelAction);

        _parameters = new ObservableCollection<OrderParameter>();
        foreach (var orderParameter in familyParameterWrappers.Select(p => new OrderParameter(p)))
        {
            _parameters.Add(orderParameter);
        }

        // InitPosition and NewPosition both start at the item's index. Drop later rewrites only
        // NewPosition, so the starting index is kept for comparison.
        for (var i = 0; i < _parameters.Count; i++)
        {
            _parameters[i].InitPosition = i;
            _parameters[i].NewPosition = i;
        }

        // Rows are grouped by Group. Drop calls Refresh so that group changes made by a move show
        // up in the view.
        ParametersView = new ListCollectionView(_parameters);
        ParametersView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
    }

    public ListCollectionView ParametersView { get; }

    public ICommand AcceptCommand { get; }

    public ICommand CancelCommand { get; }

    public bool IsEnabledAccept { get; private set; }

    public List<OrderParameter> GetOrderParameters()
    {
        return _parameters.ToList();
    }

    public void DropHint(IDropHintInfo dropHintInfo)
    {
    }

    public void DragEnter(IDropInfo dropInfo)
    {
    }

    public void DragOver(IDropInfo dropInfo)
    {
        // Every drag-over is accepted as a move with an insert marker. All rejection happens
        // later, in Drop.
        dropInfo.Effects = DragDropEffects.Move;
        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
    }

    public void DragLeave(IDropInfo dropInfo)
    {
    }

    public void Drop(IDropInfo dropInfo)
    {
        SafeExecute.Execute(() =>
        {
            if (dropInfo.TargetItem is not OrderParameter targetParameter)
                return;

            var sourceItems = ExtractSourceItems(dropInfo.Data);
            if (sourceItems.Count == 0)
                return;

            // A built-in parameter may not leave its group. If any dragged item is built-in and
            // the target sits in another group, the whole drop is ignored.
            if (sourceItems.Any(p => p.FamilyParameterWrapper.IsBuiltIn && p.Group != targetParameter.Group))
                return;

            // Sorting by current index keeps the dragged items in their original relative order
            // when they are reinserted.
            sourceItems = sourceItems.OrderBy(p => _parameters.IndexOf(p)).ToList();
            if (sourceItems.Contains(targetParameter))
                return;

            var targetIndex = _parameters.IndexOf(targetParameter);
            if (dropInfo.InsertPosition == RelativeInsertPosition.AfterTargetItem)
                targetIndex += 1;

            // The index is corrected for items removed ahead of it. Example: in A,B,C,D,E, drag B
            // and C to after E. targetIndex = 4+1 = 5, and two sources lie before 5, so it becomes
            // 3. That is the end of A,D,E, giving A,D,E,B,C.
            var removedBeforeCount = sourceItems.Count(p => _parameters.IndexOf(p) < targetIndex);
            targetIndex -= removedBeforeCount;

            foreach (var sourceItem in sourceItems)
            {
                _parameters.Remove(sourceItem);
            }

            // Clamping keeps Insert within the bounds of the shortened list.
            if (targetIndex < 0)
                targetIndex = 0;
            if (targetIndex > _parameters.Count)
                targetIndex = _parameters.Count;

            // Each item lands right after the previous one and takes the target's Group and
            // GroupType, so a move across groups changes the parameter's group.
            foreach (var sourceItem in sourceItems)
            {
                _parameters.Insert(targetIndex, sourceItem);
                sourceItem.Group = targetParameter.Group;
                sourceItem.GroupType = targetParameter.GroupType;
                targetIndex += 1;
            }

            for (var i = 0; i < _parameters.Count; i++)
                _parameters[i].NewPosition = i;

            // IsEnabledAccept has a plain private setter, so its change notification is raised
            // here explicitly.
            IsEnabledAccept = _parameters.Any(p => p.Moved);
            OnPropertyChanged(nameof(IsEnabledAccept));
            ParametersView.Refresh();
        });
    }

    /// <summary>
    /// Accepts a single item, a typed sequence, or any sequence, keeping only OrderParameter items
    /// from the last kind. Anything else yields an empty list, which Drop treats as nothing to
    /// move.
    /// </summary>
    private static List<OrderParameter> ExtractSourceItems(object data)
    {
        return data switch
        {
            OrderParameter single => new List<OrderParameter> { single },
            IEnumerable<OrderParameter> parameters => parameters.ToList(),
            IEnumerable genericItems => genericItems.OfType<OrderParameter>().ToList(),
            _ => new List<OrderParameter>()
        };
    }
}
