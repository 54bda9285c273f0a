/*
 * Backs a Revit workset panel: it lists the active document's user worksets as ProcessingWorkset
 * items and offers commands to select, hide, show, isolate, pin, unpin and delete them. As a
 * drag-and-drop target, it also moves the elements of dragged worksets onto a target workset.
 * Every model change runs through RevitEvent.Run inside a Transaction. The Worksets collection is
 * filled by ReadWorksets and refilled when ViewActivated reports a different document, tracked by
 * _docHash. During a drop, _appliedIds and _applyFailedIds are shared with the FailuresProcessing
 * handler, which is attached only for the length of that transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using ModPlus.GongSolutions.Wpf.DragDrop;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using mprWorksets.Model;
using mprWorksets.View;
using mprWorksets.ViewModel;
using ModPlusStyle.Controls;
using ModPlusStyle.Controls.Dialogs;
using Element = Autodesk.Revit.DB.Element;
using ModPlusAPI.Annotations;
using ModPlusAPI.IO;
using Transaction = Autodesk.Revit.DB.Transaction;
using static RenbeRia.ModPlus;
using RevitEvent = RenbeRia.RenbeRiaEvent;

namespace mprWorksets
{
/// <summary>
/// Implements IDropTarget so the list control routes drag events to DragOver and Drop.
/// </summary>
public class ProcessingContext : IDropTarget
{
    /// <summary>
    /// Read once at construction and never refreshed; it gates both DragOver and Drop, so without
    /// it no drop is ever accepted.
    /// </summary>
    private readonly bool _isFullVersion;
    /// <summary>
    /// Ids of elements a drop tried to reassign; the failure handler removes any id that Revit
    /// reports as failing.
    /// </summary>
    private List<ElementId> _appliedIds;
    /// <summary>
    /// Failure description text mapped to the ids that failed with it during the current drop.
    /// </summary>
    private Dictionary<string, List<ElementId>> _applyFailedIds;
    /// <summary>
    /// Hash of the document whose worksets are listed; compared on each view activation to detect a
    /// document switch.
    /// </summary>
    private int _docHash;

    public ProcessingContext()
    {
        _isFullVersion = Registration.IsFunctionBought(ModPlusConnector.Instance);

        Worksets = new ObservableCollection<ProcessingWorkset>();

        // Requires an active UI document at construction; Worksets stays empty until ReadWorksets
        // is called.
        _docHash = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode();
        // Fires on every view switch so visibility states, and on a document change the whole
        // list, are kept current.
        RenbeRia.ModPlus.UiApplication.ViewActivated += UiApplicationOnViewActivated;
    }

    public bool IsVisibleMessageAboutFullVersion => !_isFullVersion;

    public ObservableCollection<ProcessingWorkset> Worksets { get; }

    public bool IsRemoveButtonVisible => true;

    /// <summary>
    /// Each read builds a new RelayCommand. Only element ids on the active view are gathered; if
    /// none are found, the selection is left unchanged. No transaction is needed, so this runs
    /// directly.
    /// </summary>
    public ICommand SelectCommand => new RelayCommand<IList<object>>(objects =>
        SafeExecute.Execute(() =>
        {
            var ids = objects.OfType<ProcessingWorkset>()
                .SelectMany(w => w.GetElementIdsOnView()).ToList();

            if (ids.Any())
                RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(ids);
        }));

    public ICommand HideCommand => new RelayCommand<IList<object>>(objects =>
        SafeExecute.Execute(() =>
        {
            // Runs in the Revit event context with one transaction, so hiding several worksets is
            // a single undo step.
            RevitEvent.Run(() =>
            {
                var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                var view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                using (Transaction t = new Transaction(doc, Language.GetItem("h57")))
                {
                    t.Start();
                    foreach (var workset in objects.OfType<ProcessingWorkset>())
                    {
                        WorksetVisibility(view, workset, false);
                    }

                    t.Commit();
                }
            });
        }));

    /// <summary>
    /// Mirror of HideCommand, setting each selected workset to Visible instead of Hidden.
    /// </summary>
    public ICommand ShowCommand => new RelayCommand<IList<object>>(objects =>
        SafeExecute.Execute(() =>
        {
            RevitEvent.Run(() =>
            {
                var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                var view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                using (Transaction t = new Transaction(doc, Language.GetItem("h58")))
                {
                    t.Start();
                    foreach (var workset in objects.OfType<ProcessingWorkset>())
                    {
                        WorksetVisibility(view, workset, true);
                    }

                    t.Commit();
                }
            });
        }));

    /// <summary>
    /// Elements are gathered before entering the Revit event. The command proceeds when there are
    /// elements to isolate or an existing temporary hide/isolate mode to clear.
    /// </summary>
    public ICommand IsolateCommand => new RelayCommand<IList<object>>(objects =>
        SafeExecute.Execute(() =>
        {
            var view = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
            var elements = objects.OfType<ProcessingWorkset>()
                .SelectMany(w => w.GetAllElements()).ToList();

            if (elements.Any() || view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))
            {
                RevitEvent.Run(() =>
                {
                    using (Transaction t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, Language.GetItem("h59")))
                    {
                        t.Start();

                        // Clearing the previous temporary mode first makes the new isolation
                        // replace it instead of acting on an already reduced view.
                        if (view.IsInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate))
                            view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);

                        var elementsIds = new List<ElementId>();
                        var hiddenIds = new List<ElementId>();

                        foreach (var element in elements)
                        {
                            // Elements hidden in the view are unhidden first so that they appear
                            // among the isolated elements.
                            if (element.IsHidden(view))
                                hiddenIds.Add(element.Id);
                            elementsIds.Add(element.Id);
                        }

                        if (hiddenIds.Count > 0)
                            view.UnhideElements(hiddenIds);

                        view.IsolateElementsTemporary(elementsIds);

                        t.Commit();
                    }
                });
            }
        }));

    /// <summary>
    /// Only unpinned elements are collected; if every element is already pinned, no event or
    /// transaction is started.
    /// </summary>
    public ICommand PinCommand => new RelayCommand<IList<object>>(objects =>
        SafeExecute.Execute(() =>
        {
            var toPin = new List<Element>();

            foreach (var element in objects.OfType<ProcessingWorkset>()
                         .SelectMany(w => w.GetAllElements()))
            {
                if (element.Pinned)
                {
                }
                else
                    toPin.Add(element);
            }

            if (toPin.Any())
            {
                RevitEvent.Run(() =>
                {
                    using (Transaction t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, Language.GetItem("h58")))
                    {
                        t.Start();

                        foreach (var element in toPin)
                        {
                            // Setting Pinned can throw for elements that cannot be pinned;
                            // catching per element lets the rest be pinned and the transaction
                            // still commits.
                            try
                            {
                                element.Pinned = true;
                            }
                            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                            {
                            }
                        }

                        t.Commit();
                    }
                });
            }
        }));

    /// <summary>
    /// Mirror of PinCommand: only pinned elements are collected, and per-element exceptions are
    /// swallowed.
    /// </summary>
    public ICommand UnPinCommand => new RelayCommand<IList<object>>(objects =>
        SafeExecute.Execute(() =>
        {
            var toUnPin = new List<Element>();

            foreach (var element in objects.OfType<ProcessingWorkset>()
                         .SelectMany(w => w.GetAllElements()))
            {
                if (!element.Pinned)
                {
                }
                else
                    toUnPin.Add(element);
            }

            if (toUnPin.Any())
            {
                RevitEvent.Run(() =>
                {
                    using (Transaction t = new Transaction(RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document, Language.GetItem("h58")))
                    {
                        t.Start();

                        foreach (var element in toUnPin)
                        {
                            try
                            {
                                element.Pinned = false;
                            }
                            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
                            {
                            }
                        }

                        t.Commit();
                    }
                });
            }
        }));

    /// <summary>
    /// CanExecute is false unless the parameter is an IList&lt;object&gt; with no default workset
    /// among its items. RemoveWorksets itself starts inside the Revit event context.
    /// </summary>
    public ICommand RemoveCommand => new RelayCommand<IList<object>>(obj => RevitEvent.Run(() => 
        SafeExecute.Execute(() =>
        {
            RemoveWorksets(obj);
        })), obj => obj is IList<object> objects && objects.OfType<ProcessingWorkset>().ToList().All(x => !x.IsDefaultWorkset));

    /// <summary>
    /// Clears the collection and refills it with user worksets only, ordered by name through
    /// OrdinalStringComparer.
    /// </summary>
    public void ReadWorksets()
    {
        Worksets.Clear();

        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;

        var userWorksets = new FilteredWorksetCollector(doc)
            .OfKind(WorksetKind.UserWorkset)
            .ToWorksets();

        foreach (var userWorkset in userWorksets.OrderBy(workset => workset.Name, new OrdinalStringComparer()))
        {
            Worksets.Add(new ProcessingWorkset(userWorkset));
        }
    }

    public void DropHint(IDropHintInfo dropHintInfo)
    {
    }

    public void DragEnter(IDropInfo dropInfo)
    {
    }

    /// <summary>
    /// Sets effects only for a list-to-workset or a single-workset-to-workset drag; other cases
    /// leave dropInfo untouched. A one-item list whose item is the target is refused, while a
    /// larger list containing the target is accepted and Drop filters the target out.
    /// </summary>
    public void DragOver(IDropInfo dropInfo)
    {
        if (!_isFullVersion)
            return;

        var sourceItem = dropInfo.Data;
        var targetItem = dropInfo.TargetItem;

        if (sourceItem is List<ProcessingWorkset> sourceList && targetItem is ProcessingWorkset targetWorkset)
        {
            if (sourceList.Count == 1 && sourceList.First() == targetWorkset)
                return;

            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Move;
        }
        else if (sourceItem is ProcessingWorkset && targetItem is ProcessingWorkset)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            dropInfo.Effects = DragDropEffects.Move;
        }
    }

    public void DragLeave(IDropInfo dropInfo)
    {
    }

    /// <summary>
    /// The license check is repeated here because Drop does not depend on DragOver having run.
    /// </summary>
    public void Drop(IDropInfo dropInfo)
    {
        SafeExecute.Execute(() =>
        {
            if (!_isFullVersion)
                return;

            var sourceItem = dropInfo.Data;
            var targetItem = dropInfo.TargetItem;

            if (targetItem is not ProcessingWorkset targetWorkset)
                return;

            var sourceWorksets = new List<ProcessingWorkset>();
            if (sourceItem is List<ProcessingWorkset> sourceList)
            {
                // The target is removed from the source list; for example, dragging A, B and C
                // onto B moves only A and C.
                sourceWorksets.AddRange(sourceList.Where(workset => workset != targetWorkset));
            }
            else if (sourceItem is ProcessingWorkset sourceWorkset)
            {
                sourceWorksets.Add(sourceWorkset);
            }

            // Nothing to move, so no event, transaction or report is produced.
            if (!sourceWorksets.Any())
                return;

            RevitEvent.Run(() =>
            {
                // Attached before the transaction so that failures raised at commit can be matched
                // against _appliedIds.
                RenbeRia.ModPlus.UiApplication.Application.FailuresProcessing += ApplicationOnFailuresProcessing;
                try
                    {
                        var rs = new ResultService();
                        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;
                    
                        // Reset on each drop so that ids from an earlier drop are not matched.
                        _appliedIds = new List<ElementId>();
                        _applyFailedIds = new Dictionary<string, List<ElementId>>();
                        using (Transaction t = new Transaction(doc, Language.GetItem("h61")))
                        {
                            t.Start();
                            var failed = new Dictionary<string, List<ElementId>>();
                            var locked = new Dictionary<string, List<ElementId>>();
                            foreach (var element in sourceWorksets.SelectMany(w => w.GetAllElements()))
                            {
                                // Если элемент рабочего набора, является заблокированным для пользователя, то обходим
                                var status = WorksharingUtils.GetCheckoutStatus(doc, element.Id);
                                // Elements owned by another user are skipped and grouped by the
                                // EDITED_BY value, with an empty string when that parameter is
                                // missing.
                                if (status == CheckoutStatus.OwnedByOtherUser)
                                {
                                    var owner = element.get_Parameter(BuiltInParameter.EDITED_BY)?.AsString() ?? string.Empty;

                                    if (locked.TryGetValue(owner, out var list))
                                    {
                                        list.Add(element.Id);
                                    }
                                    else
                                    {
                                        locked.Add(owner, new List<ElementId>(1) { element.Id });
                                    }
                                    continue;
                                }

                                // An element without the workset parameter gets an error entry and
                                // is skipped.
                                var wp = element.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
                                if (wp is null)
                                {
                                    // Не найден параметр "Рабочий набор"
                                    rs.Add(Language.GetItem("msg32"), element.Id.ToString(), ResultItemType.Error);
                                    continue;
                                }

                                try
                                {
                                    // Assigns the target workset through its integer id.
                                    // Exceptions are grouped by message, so 50 elements failing
                                    // with one message yield one group.
                                    wp.Set(targetWorkset.Id.IntegerValue);
                                }
                                catch (Exception exception)
                                {
                                    if (failed.TryGetValue(exception.Message, out var list))
                                    {
                                        list.Add(element.Id);
                                    }
                                    else
                                    {
                                        failed.Add(exception.Message, new List<ElementId>(1) { element.Id });
                                    }
                                }
                                // Recorded whether or not Set threw, so ids that fail again at
                                // commit can still be matched by the failure handler.
                                _appliedIds.Add(element.Id);
                            }

                            // Each failed id becomes a warning formatted with its exception
                            // message, and each locked id a warning formatted with its owner name.
                            if (failed.Any())
                            {
                                foreach (var keyValuePair in failed)
                                {
                                    foreach (var elementId in keyValuePair.Value)
                                    {
                                        rs.Add(string.Format(Language.GetItem("msg34"), keyValuePair.Key), elementId.ToString(), ResultItemType.Warning);
                                    }
                                }
                            }
                            if (locked.Any())
                            {
                                foreach (var keyValuePair in locked)
                                {
                                    foreach (var elementId in keyValuePair.Value)
                                    {
                                        rs.Add(string.Format(Language.GetItem("msg35"), keyValuePair.Key), elementId.ToString(), ResultItemType.Warning);
                                    }
                                }
                            }

                            // Commit raises FailuresProcessing, while the handler is still
                            // attached.
                            t.Commit();
                        }

                        // Detached after commit so later transactions are not tracked; the catch
                        // block detaches too, so an exception does not leave it attached.
                        RenbeRia.ModPlus.UiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;

                        // Shows the collected results, then a message listing each source name in
                        // quotes on its own line with the target. ReadWorksets then rebuilds the
                        // list.
                        rs.Show(ProcessingCommand.Win, null, "; ");

                        ModPlusAPI.Windows.MessageBox.Show(string.Format(Language.GetItem("h55"), 
                            string.Join(Environment.NewLine, sourceWorksets.Select(w => $"\"{w.Name}\"")), 
                            $"\"{targetWorkset.Name}\""));

                        ReadWorksets();
                    }
                catch (Exception exception)
                {
                    RenbeRia.ModPlus.UiApplication.Application.FailuresProcessing -= ApplicationOnFailuresProcessing;
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            });
        });
    }

    /// <summary>
    /// Only records failures and does not change how Revit resolves them. For each failing id that
    /// belongs to this drop, the id is moved from _appliedIds to _applyFailedIds under the failure
    /// description; ids from other operations are ignored.
    /// </summary>
    private void ApplicationOnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
    {
        var failuresAccessor = e.GetFailuresAccessor();
        if (failuresAccessor == null)
        {
            return;
        }

        using (failuresAccessor)
        {
            foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
            {
                var failingIds = failure.GetFailingElementIds();

                foreach (var failingId in failingIds)
                {
                    if (!_appliedIds.Contains(failingId))
                        continue;

                    // Removing the id means that if id 5 appears in two failure messages, it is
                    // filed only under the first description.
                    _appliedIds.Remove(failingId);

                    var description = failure.GetDescriptionText();
                    if (_applyFailedIds.TryGetValue(description, out var list))
                    {
                        list.Add(failingId);
                    }
                    else
                    {
                        _applyFailedIds.Add(description, new List<ElementId>(1){failingId});
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rereads the list only when the document hash changes, so switching views within one document
    /// keeps the items and only refreshes each workset's visibility for the new view.
    /// </summary>
    private void UiApplicationOnViewActivated(object sender, ViewActivatedEventArgs e)
    {
        var docHash = e.Document.GetHashCode();
        if (_docHash != docHash)
        {
            _docHash = docHash;
            ReadWorksets();
        }

        foreach (ProcessingWorkset workset in Worksets)
        {
            workset.SetWorksetVisible();
        }
    }

    /// <summary>
    /// Callers must supply an open transaction. Besides setting view visibility, it updates the
    /// item's display string to the localized yes or no text.
    /// </summary>
    private void WorksetVisibility(Autodesk.Revit.DB.View view, ProcessingWorkset workset, bool isVisible)
    {
        Autodesk.Revit.DB.WorksetVisibility visibility = isVisible
            ? Autodesk.Revit.DB.WorksetVisibility.Visible
            : Autodesk.Revit.DB.WorksetVisibility.Hidden;

        view.SetWorksetVisibility(workset.Id, visibility);

        workset.IsVisibilityString = Language.GetCommonItem(isVisible ? "yes" : "no");
    }

    /// <summary>
    /// async void so it can await the dialog. When the selected worksets hold elements (Count sum
    /// above zero), the user chooses in a dialog whether to move them to another workset or delete
    /// them; empty worksets are deleted at once with default settings.
    /// </summary>
    private async void RemoveWorksets(IList<object> objects)
    {
        var deletedWorksets = objects.OfType<ProcessingWorkset>().ToList();
        var message = Language.GetItem("h75");
        var doc = RenbeRia.ModPlus.UiApplication.ActiveUIDocument.Document;

        if (deletedWorksets.Sum(w => w.Count) > 0)
        {
            var dialog = new CustomDialog { Title = message };
            // The choices exclude the worksets being deleted, so elements cannot be moved into a
            // workset that is itself removed.
            var resultList = Worksets.Except(deletedWorksets).ToList();
            var viewModel = new RemoveWorksetsViewModel(
                vm =>
                {
                    DialogManager.HideMetroDialogAsync(ProcessingCommand.Win, dialog);

                    // The confirm callback runs later from the dialog, outside the Revit event
                    // context, so it starts its own RevitEvent.Run.
                    RevitEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        using (var tr = new Transaction(doc, message))
                        {
                            tr.Start();

                            var worksetIds = deletedWorksets.Select(ws => ws.Id);

                            // Both options pass the chosen workset's id; only the
                            // DeleteWorksetOption differs.
                            var deleteWorksetSettings = vm.IsMoved
                                ? new DeleteWorksetSettings(DeleteWorksetOption.MoveElementsToWorkset, vm.SelectedWorkset.Id)
                                : new DeleteWorksetSettings(DeleteWorksetOption.DeleteAllElements, vm.SelectedWorkset.Id);

                            // Each workset is deleted in turn with the same settings inside one
                            // transaction.
                            foreach (var worksetId in worksetIds) WorksetTable.DeleteWorkset(doc, worksetId, deleteWorksetSettings);

                            tr.Commit();
                            // Rebuilds the list after commit so that removed worksets disappear
                            // and moved counts are updated.
                            ReadWorksets();
                        }
                    }));
                },
                () => DialogManager.HideMetroDialogAsync(ProcessingCommand.Win, dialog),
                resultList);

            dialog.Content = new RemoveWorksetsDialog { DataContext = viewModel };
            // Awaits showing the dialog; the actual deletion happens later in the confirm
            // callback.
            await DialogManager.ShowMetroDialogAsync(ProcessingCommand.Win, dialog);
        }
        else
        {
            // This branch runs synchronously within the Revit event started by RemoveCommand, so
            // the transaction can start here.
            using (var tr = new Transaction(doc, message))
            {
                tr.Start();

                var worksetIds = deletedWorksets.Select(ws => ws.Id);

                var deleteWorksetSettings = new DeleteWorksetSettings();
                foreach (var worksetId in worksetIds) WorksetTable.DeleteWorkset(doc, worksetId, deleteWorksetSettings);

                tr.Commit();
                ReadWorksets();
            }
        }


    }
}
}
