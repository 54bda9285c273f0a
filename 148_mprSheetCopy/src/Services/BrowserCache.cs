/*
 * Takes a snapshot of a browser tree of groups, sheets and sheet views when it is built, and
 * writes that state back onto the tree passed later to RestoreState. Groups are matched by name,
 * and sheets and views by Id, each only among siblings at the same level. A snapshot item with no
 * match is skipped together with its children. Tree items that are not in the snapshot keep their
 * current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mprSheetCopy.Models;

namespace mprSheetCopy.Services
{
    public class BrowserCache
    {
        /// <summary>
        /// Snapshot of the top-level groups, each holding its subtree in Children.
        /// </summary>
        private List<BrowserGroupInfo> _hLevelGroupInfos;

        public BrowserCache(IEnumerable<BrowserGroup> browserGroups)
        {
            SaveState(browserGroups);
        }

        private void SaveState(IEnumerable<BrowserGroup> browserGroups)
        {
            _hLevelGroupInfos = new List<BrowserGroupInfo>();
            // The cast to BrowserGroupInfo holds because a BrowserGroup always builds one.
            foreach (var bg in browserGroups)
                _hLevelGroupInfos.Add(BuildBrowserItemInfo(bg) as BrowserGroupInfo);
        }

        /// <summary>
        /// Copies one item recursively. A group keeps its name and expanded flag and recurses into
        /// SubItems. A sheet keeps its Id, checked and expanded flags, copy count and new name, and
        /// recurses into Views. A view keeps its Id and checked flag and ends the recursion. Any
        /// other item type throws.
        /// </summary>
        private BrowserItemInfo BuildBrowserItemInfo(IBrowserItem browserItem)
        {
            if (browserItem is BrowserGroup group)
            {
                var browserGroupInfo = new BrowserGroupInfo
                {
                    Name = group.Name,
                    IsExpanded = group.IsExpanded
                };
                foreach (var subItem in group.SubItems)
                {
                    browserGroupInfo.Children.Add(BuildBrowserItemInfo(subItem));
                }
                
                return browserGroupInfo;
            }

            if (browserItem is BrowserSheet sheet)
            {
                var browserSheetInfo = new BrowserSheetInfo
                {
                    Id = sheet.Id,
                    IsChecked = sheet.IsChecked,
                    IsExpanded = sheet.IsExpanded,
                    CopyCount = sheet.CopyCount,
                    NewName = sheet.NewName
                };
                foreach (var sheetView in sheet.Views)
                {
                    browserSheetInfo.Children.Add(BuildBrowserItemInfo(sheetView));
                }

                return browserSheetInfo;
            }

            if (browserItem is BrowserSheetView view)
            {
                var browserSheetViewInfo = new BrowserSheetViewInfo
                {
                    Id = view.Id,
                    IsChecked = view.IsChecked
                };

                return browserSheetViewInfo;
            }
            
            throw new ArgumentException("Wrong IBrowserItem type");
        }

        public void RestoreState(IEnumerable<BrowserGroup> browserGroups)
        {
            MatchAndRestore(browserGroups, _hLevelGroupInfos);
        }

        /// <summary>
        /// Walks the snapshot, not the live tree, and for each info takes the first live sibling of
        /// the matching type and key. For example, if sheet Id 5 was checked with 3 copies and the
        /// new group still holds sheet 5, that sheet is checked again with 3 copies. With two
        /// groups of the same name, both infos restore onto the first.
        /// </summary>
        private void MatchAndRestore(IEnumerable<IBrowserItem> browserItems, IEnumerable<BrowserItemInfo> browserItemInfos)
        {
            foreach (var browserItemInfo in browserItemInfos)
            {
                if (browserItemInfo is BrowserGroupInfo bgInfo)
                {
                    // Names are compared with ==, which is an ordinal, case-sensitive match.
                    var browserGroup = browserItems.OfType<BrowserGroup>().FirstOrDefault(bg => bg.Name == bgInfo.Name);
                    if (browserGroup == null) 
                        continue;
                    browserGroup.IsExpanded = bgInfo.IsExpanded;
                    MatchAndRestore(browserGroup.SubItems, bgInfo.Children);
                }
                else if (browserItemInfo is BrowserSheetInfo sInfo)
                {
                    var sheet = browserItems.OfType<BrowserSheet>().FirstOrDefault(bs => bs.Id == sInfo.Id);
                    if (sheet == null) 
                        continue;
                    sheet.IsChecked = sInfo.IsChecked;
                    sheet.IsExpanded = sInfo.IsExpanded;
                    sheet.CopyCount = sInfo.CopyCount;
                    sheet.NewName = sInfo.NewName;
                    MatchAndRestore(sheet.Views, browserItemInfo.Children);
                }
                else if (browserItemInfo is BrowserSheetViewInfo sviInfo)
                {
                    var view = browserItems.OfType<BrowserSheetView>().FirstOrDefault(bsv => bsv.Id == sviInfo.Id);
                    if (view == null) 
                        continue;
                    view.IsChecked = sviInfo.IsChecked;
                }
                else
                {
                    throw new ArgumentException("Wrong BrowserItemInfo type");
                }
            }
        }

        /// <summary>
        /// The bool, int and string fields hold values, so later edits to those properties in the
        /// live tree do not alter the snapshot.
        /// </summary>
        private abstract class BrowserItemInfo
        {
            public bool IsExpanded;
            /// <summary>
            /// Initialized here so the builder can add children without a null check.
            /// </summary>
            public List<BrowserItemInfo> Children = new List<BrowserItemInfo>();
        }

        private class BrowserGroupInfo : BrowserItemInfo
        {
            public string Name;
        }

        private class BrowserSheetInfo : BrowserItemInfo
        {
            public Autodesk.Revit.DB.ElementId Id;
            public bool IsChecked;
            public int CopyCount;
            public string NewName;
        }

        private class BrowserSheetViewInfo : BrowserItemInfo
        {
            public Autodesk.Revit.DB.ElementId Id;
            public bool IsChecked;
        }
    }
}
