/*
 * Helper methods for the tool window's context. They send the found elements to the result window,
 * show or temporarily isolate the checked ones, filter the category tree by a search string, and
 * react to configuration, settings-panel and view-activation changes. Revit work runs inside
 * RenbeRiaEvent.Run, wrapped in SafeExecute.Execute. Search hides nodes that do not match and
 * expands the parents of matches, while an empty search un-hides everything and collapses the
 * tree. The handlers at the end keep _document and _view in step with the active document and call
 * Load to rebuild the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusStyle.Controls;
using mprTagless.Interfaces;
using mprTagless.Models;
using RenbeRia;

namespace mprTagless
{
    public partial class MainContext
    {
        /// <summary>
        /// Adds one result row per found element, using every entry of _taglessElements whatever
        /// its check box says. It then shows all rows together in the result window owned by
        /// _window, joined with "; ".
        /// </summary>
        private void GenerateResult() =>
            SafeExecute.Execute(() => RenbeRiaEvent.Run(() =>
            {
                foreach (TaglessElementWrapper wrapper in _taglessElements)
                {
                    _resultService.Add(
                        Language.GetPluginLocalName(ModPlusConnector.Instance), wrapper.Id.ToString(),
                        ResultItemType.Object);
                }

                _resultService.Show(_window, null, "; ");
            }));

        private void IsolateElementsOnCurrentView()
        {
            SafeExecute.Execute(() => RenbeRiaEvent.Run(() =>
            {
                using (Transaction t = new Transaction(_document, Language.GetCommonItem("isolate")))
                {
                    // IsChecked is nullable, and GetValueOrDefault treats null as unchecked, so
                    // only explicitly checked elements are isolated.
                    List<ElementId> idsToIsolate = _taglessElements
                        .Where(x => x.IsChecked.GetValueOrDefault())
                        .Select(x => x.Id)
                        .ToList();

                    // With nothing checked the method returns before Start, so the using block
                    // disposes a transaction that never began and the view is untouched.
                    if (idsToIsolate.Count == 0)
                        return;

                    t.Start();

                    // Applies to _view, which is the view set at construction or at the last view
                    // activation.
                    _view.IsolateElementsTemporary(idsToIsolate);

                    t.Commit();
                }
            }));
        }

        private void Search()
        {
            // Whitespace-only input counts as empty and resets the tree instead of searching.
            if (!string.IsNullOrWhiteSpace(SearchString))
            {
                // ToList runs the whole recursive walk, hiding and collapsing every node that does
                // not match, before any match is shown and its parent chain expanded.
                List<ITreeViewItem> matchedItems = GetMatchSearchTreeViewItems(Categories, SearchString).ToList();

                foreach (ITreeViewItem item in matchedItems)
                {
                    item.ShowMe();
                    if (item is IExpandable expandableItem)
                    {
                        // Expands the matched node and every ancestor reached through ParentItem,
                        // so the match is reachable in the tree.
                        SetIsExpandedUp(expandableItem, true);
                    }
                }
            }
            else
            {
                SetAllVisible();
                CollapseAll();
            }
        }

        private static IEnumerable<ITreeViewItem> GetMatchSearchTreeViewItems(
            IEnumerable<ITreeViewItem> tvItems, string searchString)
        {
            foreach (ITreeViewItem item in tvItems)
            {
                // This is a case-insensitive substring test, so searching "wall" matches a node
                // named "Basic Wall".
                if (item.Name.IndexOf(searchString, System.StringComparison.OrdinalIgnoreCase) > -1)
                {
                    yield return item;
                }
                else
                {
                    // Non-matching nodes are hidden and, if expandable, collapsed, but their
                    // children are still searched below.
                    item.HideMe();
                    if (item is IExpandable expItem)
                        expItem.IsExpanded = false;
                }

                if (item is IExpandable expIt)
                {
                    // The node's filtered DisplayItems and its full AllItems are searched
                    // together, so an item present in both lists is visited once per list.
                    List<ITreeViewItem> items = expIt.DisplayItems.ToList();
                    items.AddRange(expIt.AllItems);
                    foreach (ITreeViewItem tvItem in GetMatchSearchTreeViewItems(items, searchString))
                    {
                        yield return tvItem;
                    }
                }
            }
        }

        private static void SetIsExpandedUp(IExpandable expandableItem, bool isExpanded)
        {
            expandableItem.IsExpanded = isExpanded;
            // Climbs the ParentItem links until one is null, giving every ancestor the same
            // expanded state.
            for (IExpandable expItem = expandableItem.ParentItem; expItem != null; expItem = expItem.ParentItem)
            {
                expItem.IsExpanded = isExpanded;
            }
        }

        private static void SetIsExpandedDown(IEnumerable<ITreeViewItem> treeViewItems, bool isExpanded)
        {
            foreach (ITreeViewItem item in treeViewItems)
            {
                if (!(item is IExpandable expItem))
                    continue;
                expItem.IsExpanded = isExpanded;
                // Recurses only through DisplayItems, so items outside the displayed list keep
                // their expansion state.
                SetIsExpandedDown(expItem.DisplayItems, isExpanded);
            }
        }

        private void SetAllVisible()
        {
            foreach (CategoryWrapper wrapper in Categories)
            {
                wrapper.UnHideAllItems();
            }
        }

        private void CollapseAll() => SetIsExpandedDown(Categories, false);

        private void ShowElementsOnCurrentView()
        {
            SafeExecute.Execute(() =>
            {
                RenbeRiaEvent.Run(() =>
                {
                    List<ElementId> idsToShow = _taglessElements
                        .Where(x => x.IsChecked.GetValueOrDefault())
                        .Select(x => x.Id)
                        .ToList();

                    ModPlus.UiApplication.ActiveUIDocument.ShowElements(idsToShow);
                    ModPlus.UiApplication.ActiveUIDocument.Selection.SetElementIds(idsToShow);
                });
            });
        }

        private void BaseContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reloads when a configuration becomes available or when the settings panel closes, so
            // changed settings take effect on the list.
            if (e.PropertyName == nameof(Configuration) && Configuration != null ||
                e.PropertyName == nameof(IsSettingsOpen) && !IsSettingsOpen)
            {
                SafeExecute.Execute(Load);
            }

            // Clearing the configuration empties the tree. HasTaglessElements is computed, so it
            // has to be re-announced for bindings to update.
            if (e.PropertyName == nameof(Configuration) && Configuration == null)
            {
                Categories.Clear();
                OnPropertyChanged(nameof(HasTaglessElements));
            }
        }

        // Если пользователь переключился на другое представление
        private void UiApplicationOnViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
        {
            SafeExecute.Execute(() =>
            {
                if (ModPlus.UiApplication.ActiveUIDocument.Document.IsFamilyDocument)
                {
                    // Removing the DataContext detaches every binding of the window while a family
                    // document is active.
                    _window.DataContext = null;
                }
                else if (ModPlus.UiApplication.ActiveUIDocument != null)
                {
                    if (_window.DataContext == null)
                        _window.DataContext = this;

                    // When another document became active, _document is switched to it. The active
                    // graphical view is then taken and the lists are reloaded.
                    if (_document.GetHashCode() != ModPlus.UiApplication.ActiveUIDocument.Document.GetHashCode())
                        _document = ModPlus.UiApplication.ActiveUIDocument.Document;
                    _view = ModPlus.UiApplication.ActiveUIDocument.ActiveGraphicalView;
                    Load();
                }
            });
        }
    }
}
