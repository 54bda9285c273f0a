/*
 * Recursive walks over the browser tree. They expand or collapse branches downward or upward,
 * filter by search while hiding items that do not match, collect checked items, check items by
 * element id, and convert checks to saved sets and back. Most walks descend through DisplayItems,
 * but search also visits AllItems. A checked BrowserItem, or a fully checked group in the set
 * helpers, is taken as a whole without visiting its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Models;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.Helpers
{
    /// <summary>
    /// Helpers for <see cref="BrowserItem"/>
    /// </summary>
    public static class TreeOperationsHelper
    {
        /// <summary>
        /// Set nested element IsExpanded
        /// </summary>
        public static void SetIsExpandedDown(IEnumerable<IBrowserItem> browserItems, bool isExpanded)
        {
            // Sets the flag on each item before recursing, so the whole subtree ends up with the
            // same value.
            foreach (var browserItem in browserItems)
            {
                browserItem.IsExpanded = isExpanded;
                SetIsExpandedDown(browserItem.DisplayItems, isExpanded);
            }
        }

        /// <summary>
        /// Set parent element IsExpanded
        /// </summary>
        public static void SetIsExpandedUp(IBrowserItem browserItem, bool isExpanded)
        {
            // Sets the item itself and then every ancestor until ParentBrowserItem is null.
            browserItem.IsExpanded = isExpanded;
            var parent = browserItem.ParentBrowserItem;
            while (parent != null)
            {
                parent.IsExpanded = isExpanded;
                parent = parent.ParentBrowserItem;
            }
        }

        /// <summary>
        /// Получение списка всех элементов, удовлетворяющих поисковому запросу
        /// </summary>
        /// <param name="browserItems">Элементы браузера</param>
        /// <param name="isMatch">Метод, который проверяет соответствие</param>
        public static IEnumerable<IBrowserItem> GetMatchSearchBrowserItems(
            IEnumerable<IBrowserItem> browserItems,
            Func<IBrowserItem, bool> isMatch)
        {
            // The method is a lazy iterator, so hiding and collapsing happen only as the caller
            // enumerates the results. A match does not stop descent, so a matching parent and its
            // matching descendants are all yielded.
            foreach (var item in browserItems)
            {
                if (isMatch.Invoke(item))
                    yield return item;
                else
                {
                    // A non-matching item is hidden and collapsed, but its children are still
                    // searched below.
                    item.HideMe();
                    item.IsExpanded = false;
                }

                // The children searched are DisplayItems plus any AllItems not already among them,
                // so items currently hidden can match again.
                var items = item.DisplayItems.ToList();
                items.AddRange(item.AllItems.Except(items).ToList());
                foreach (var browserItem in GetMatchSearchBrowserItems(items, isMatch))
                {
                    yield return browserItem;
                }
            }
        }

        /// <summary>
        /// Получение выбранных переметров
        /// </summary>
        /// <param name="item">Элемент для проверки вложенных элементов</param>
        public static IEnumerable<BrowserItem> GetCheckedItems(IBrowserItem item)
        {
            // A checked BrowserItem is returned without visiting its children. Anything else,
            // including a checked group, is searched through its DisplayItems.
            if (item is BrowserItem browserItem && browserItem.Checked == true)
            {
                yield return browserItem;
            }
            else
            {
                foreach (var subItem in item.DisplayItems)
                {
                    foreach (var checkedItem in GetCheckedItems(subItem))
                    {
                        yield return checkedItem;
                    }
                }
            }
        }

        /// <summary>
        /// Установка флага <see cref="IBrowserItem.Checked"/> для элементов по их Id
        /// </summary>
        public static void CheckItemsByIds(IEnumerable<IBrowserItem> items, ICollection<ElementId> selectedIds)
        {
            foreach (var item in items)
            {
                // Only BrowserItems are checked by id. Non-BrowserItem nodes with children are
                // searched recursively, while a BrowserItem's own children are not visited.
                if (item is BrowserItem browserItem)
                {
                    if (selectedIds.Contains(browserItem.Id))
                    {
                        browserItem.Checked = true;
                    }
                }
                else if (item.DisplayItems.Any())
                {
                    CheckItemsByIds(item.DisplayItems, selectedIds);
                }
            }
        }

        /// <summary>
        /// Получить выбранные наборы
        /// </summary>
        public static IEnumerable<SetItem> GetSetItems(IEnumerable<IBrowserItem> groups)
        {
            foreach (var itemsGroup in groups)
            {
                // A fully checked top group is stored as one group entry by name, instead of one
                // entry per item.
                if (itemsGroup.Checked == true)
                    yield return new SetItem { IsGroup = true, Name = itemsGroup.Name };
                else
                {
                    foreach (var displayItem in itemsGroup.DisplayItems)
                    {
                        foreach (var setItem in GetSetItemsRecursive(displayItem))
                        {
                            yield return setItem;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A checked BrowserItem becomes an item entry keyed by name, family and category. A
        /// BrowserGroup becomes a group entry when fully checked, is searched when partly checked
        /// (Checked is null), and yields nothing when unchecked. Other node types yield nothing.
        /// </summary>
        private static IEnumerable<SetItem> GetSetItemsRecursive(IBrowserItem item)
        {
            if (item is BrowserItem browserItem && browserItem.Checked == true)
                yield return new SetItem
                {
                    IsGroup = false,
                    Name = browserItem.Name,
                    FamilyName = browserItem.FamilyName,
                    CategoryName = browserItem.CategoryName
                };
            else
            {
                if (item is BrowserGroup browserGroup)
                {
                    if (browserGroup.Checked == true)
                        yield return new SetItem { IsGroup = true, Name = browserGroup.Name };
                    else if (browserGroup.Checked == null)
                    {
                        foreach (var subItem in browserGroup.DisplayItems)
                        {
                            foreach (var setItem in GetSetItemsRecursive(subItem))
                            {
                                yield return setItem;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Применение набора
        /// </summary>
        /// <param name="item">Элемент для проверки вложенных элементов</param>
        /// <param name="set">Набор</param>
        public static void ApplySet(IBrowserItem item, Set set)
        {
            if (item is BrowserItem browserItem)
            {
                // An item is checked only when a non-group entry matches its name, category name
                // and family name.
                if (set.Items.FirstOrDefault(i =>
                        !i.IsGroup && i.Name == browserItem.Name && i.CategoryName == browserItem.CategoryName &&
                        i.FamilyName == browserItem.FamilyName) != null)
                    browserItem.Checked = true;
            }
            else if (item is BrowserGroup || item is GeneralItemsGroup)
            {
                // Groups match by name alone. When a group matches, it is checked as a whole and
                // its children are not visited. Node types other than BrowserItem, BrowserGroup
                // and GeneralItemsGroup are ignored.
                if (set.Items.FirstOrDefault(i => i.IsGroup && i.Name == item.Name) != null)
                    item.Checked = true;
                else
                {
                    foreach (var displayItem in item.DisplayItems)
                    {
                        ApplySet(displayItem, set);
                    }
                }
            }
        }
    }
}
