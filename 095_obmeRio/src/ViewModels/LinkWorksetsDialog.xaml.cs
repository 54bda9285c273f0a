/*
 * View model that chooses which worksets of one link are open. It wraps the given worksets in an
 * observable collection and records which ids were open at construction. Its commands open all,
 * close all or invert the worksets. HasChanges compares the open set now against that record, and
 * GetOpenWorksetIds returns the ids open now.
 */
using obmeRio.Models;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace obmeRio.ViewModels;

public class LinkWorksetsDialogContext : ObservableObject
{
    private readonly HashSet<WorksetId> _originalOpenIds;

    public LinkWorksetsDialogContext(LinkItem link, IReadOnlyList<LinkWorksetItem> worksets)
    {
        Link = link;
        Worksets = new ObservableCollection<LinkWorksetItem>(worksets);
        // Taken once. Closing and then reopening the same workset leaves the sets equal, so
        // HasChanges goes back to false.
        _originalOpenIds = new HashSet<WorksetId>(worksets.Where(workset => workset.IsOpen).Select(workset => workset.Id));
        OpenAllCommand = new RelayCommand(() => SetAll(true));
        CloseAllCommand = new RelayCommand(() => SetAll(false));
        InvertCommand = new RelayCommand(Invert);
    }

    public LinkItem Link { get; }

    public ObservableCollection<LinkWorksetItem> Worksets { get; }

    public bool IsStateKnown => Worksets.Any(workset => workset.IsStateKnown);

    public ICommand OpenAllCommand { get; }

    public ICommand CloseAllCommand { get; }

    public ICommand InvertCommand { get; }

    public bool HasChanges =>
        !_originalOpenIds.SetEquals(Worksets.Where(workset => workset.IsOpen).Select(workset => workset.Id));

    public IReadOnlyCollection<WorksetId> GetOpenWorksetIds()
    {
        return Worksets.Where(workset => workset.IsOpen).Select(workset => workset.Id).ToList();
    }

    private void SetAll(bool isOpen)
    {
        foreach (var workset in Worksets)
            workset.IsOpen = isOpen;
    }

    private void Invert()
    {
        foreach (var workset in Worksets)
            workset.IsOpen = !workset.IsOpen;
    }
}
