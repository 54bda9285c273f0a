/*
 * Keeps the non-template 3D views of one document as a selectable list, plus an optional empty
 * entry with no view, and tracks which entry is current. The constructor fills the list and picks
 * the current entry from the view it is given. UpdateView3DWrappers rebuilds the list in place and
 * finds the current entry again by view id. HandleDocumentChanges uses the changed element ids to
 * decide whether a rebuild is needed, and moves the selection off a deleted view.
 */
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using obnoTro.Model;

namespace obnoTro.Service;

public class View3DHolder : ObservableObject
{
    private readonly Document _doc;
    private View3DWrapper? _currentView3DWrapper;

    public View3DHolder(Autodesk.Revit.DB.View view)
    {
        _doc = view.Document;
        // A view that is not 3D gets an empty entry at index 0, which the next statement selects;
        // a 3D view selects its own wrapper by id, or null if none matches.
        UpdateView3DWrappers(view is not View3D);
        _currentView3DWrapper = view is not View3D
            ? View3DWrappers[0]
            : View3DWrappers.FirstOrDefault(w => w.View3DId == view.Id);
    }

    public View3DWrapper? CurrentView3DWrapper
    {
        get => _currentView3DWrapper;
        set
        {
            if (_currentView3DWrapper == value)
                return;

            // Leaving an empty entry removes index 0, and choosing an entry with no view inserts a
            // fresh empty entry at index 0, so the empty entry is listed while it is selected.
            var wasEmpty = _currentView3DWrapper.View3D == null;
            _currentView3DWrapper = value;

            if (wasEmpty)
                View3DWrappers.RemoveAt(0);

            if (value != null && value.View3D == null)
                View3DWrappers.Insert(0, new View3DWrapper(null));

            OnPropertyChanged();
        }
    }

    public ObservableCollection<View3DWrapper>? View3DWrappers { get; set; }

    public void UpdateView3DWrappers(bool addEmptySlot)
    {
        var view3Ds = new FilteredElementCollector(_doc)
            .OfClass(typeof(View3D))
            .OfType<View3D>()
            .Where(v => !v.IsTemplate)
            .ToList();

        var wrappers = view3Ds.Select(v => new View3DWrapper(v)).ToList();
        if (addEmptySlot)
            wrappers.Insert(0, new View3DWrapper(null));

        // Read before the list is replaced, so the same view can be selected again afterwards.
        var currentViewId = CurrentView3DWrapper?.View3DId;

        if (View3DWrappers == null)
        {
            View3DWrappers = new ObservableCollection<View3DWrapper>(wrappers);
        }
        else
        {
            // Refilling the existing collection keeps the same instance for anything bound to
            // View3DWrappers.
            View3DWrappers.Clear();
            foreach (var wrapper in wrappers)
            {
                View3DWrappers.Add(wrapper);
            }
        }

        View3DWrapper? matchedWrapper = null;
        if (currentViewId != null && currentViewId != ElementId.InvalidElementId)
        {
            matchedWrapper = View3DWrappers.FirstOrDefault(w => w.View3D != null && w.View3DId == currentViewId);
        }

        // Fallback order: the view with the remembered id, then the empty entry, then the first
        // entry, then null for an empty list.
        matchedWrapper ??= View3DWrappers.FirstOrDefault(w => w.View3D == null) ?? View3DWrappers.FirstOrDefault();
        // Set through the field, so the setter's insert and remove of the empty entry do not run
        // during a rebuild.
        _currentView3DWrapper = matchedWrapper;

        OnPropertyChanged(nameof(View3DWrappers));
        OnPropertyChanged(nameof(CurrentView3DWrapper));
    }

    public void HandleDocumentChanges(
        IReadOnlyCollection<ElementId>? added,
        IReadOnlyCollection<ElementId>? modified,
        IReadOnlyCollection<ElementId>? deleted)
    {
        // Null collections count as no changes.
        added ??= Array.Empty<ElementId>();
        modified ??= Array.Empty<ElementId>();
        deleted ??= Array.Empty<ElementId>();

        var needRebuild = false;

        if (added.Count > 0)
        {
            var addedViews = new FilteredElementCollector(_doc, added.ToList())
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .Any(v => !v.IsTemplate);

            if (addedViews)
                needRebuild = true;
        }

        // Each later check runs only while no earlier one has asked for a rebuild.
        if (!needRebuild && modified.Count > 0)
        {
            var modifiedViews = new FilteredElementCollector(_doc, modified.ToList())
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .Where(v => !v.IsTemplate)
                .ToList();

            if (modifiedViews.Count > 0)
            {
                if (View3DWrappers == null)
                {
                    needRebuild = true;
                }
                else
                {
                    var namesById = View3DWrappers
                        .Where(w => w.View3D != null)
                        .ToDictionary(w => w.View3DId, w => w.Name);

                    foreach (var view in modifiedViews)
                    {
                        // A modified view that is not listed forces a rebuild, and so does one
                        // whose name changed under an ordinal comparison, for example a rename
                        // from "3D" to "3D copy".
                        if (!namesById.TryGetValue(view.Id, out var currentName) ||
                            !string.Equals(currentName, view.Name, StringComparison.Ordinal))
                        {
                            needRebuild = true;
                            break;
                        }
                    }
                }
            }
        }

        if (!needRebuild && deleted.Count > 0)
        {
            // Only deleted ids that belong to a listed view matter.
            if (View3DWrappers != null &&
                View3DWrappers.Any(w => w.View3D != null && deleted.Contains(w.View3DId)))
            {
                needRebuild = true;
            }
        }

        if (needRebuild)
        {
            // Measured before the rebuild, which keeps the current id when still listed; a deleted
            // current view then gets an empty slot to move to, and a current empty slot is kept.
            var wasCurrentDeleted = CurrentView3DWrapper?.View3DId is { } currentId && deleted.Contains(currentId);
            UpdateView3DWrappers(wasCurrentDeleted || CurrentView3DWrapper is { View3D: null });
        }

        // If the current entry still points at a deleted view, the setter moves it to the empty
        // entry; if there is none, a rebuild adds one and the first entry is selected.
        if (CurrentView3DWrapper?.View3DId is { } currentViewId && deleted.Contains(currentViewId))
        {
            var emptySlot = View3DWrappers?.FirstOrDefault(w => w.View3D == null);
            if (emptySlot != null)
            {
                CurrentView3DWrapper = emptySlot;
            }
            else
            {
                UpdateView3DWrappers(true);
                CurrentView3DWrapper = View3DWrappers?.FirstOrDefault();
            }
        }
    }
}
