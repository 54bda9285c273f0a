/*
 * Remembers the state of a browser tree and reapplies it to a rebuilt tree. The constructor walks
 * the groups recursively. It copies each group's name and expanded flag, and each view's element
 * id, check mark, copy count and new name, into private info records. RestoreState later walks
 * those records against new groups, matching groups by name and views by element id, and only
 * among siblings at the same level. Anything without a match on either side is left untouched, so
 * a view that moved to another group keeps its current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ralriTro.Models;

namespace ralriTro.Services
{
    public class BrowserCache
    {
        private List<BrowserGroupInfo> _hLevelGroupInfos;

        public BrowserCache(IEnumerable<BrowserGroup> browserGroups)
        {
            SaveState(browserGroups);
        }

        private void SaveState(IEnumerable<BrowserGroup> browserGroups)
        {
            _hLevelGroupInfos = new List<BrowserGroupInfo>();

            foreach (var item in browserGroups)
            {
                // The cast holds because BuildBrowserItemInfo turns a BrowserGroup into a
                // BrowserGroupInfo.
                _hLevelGroupInfos.Add((BrowserGroupInfo)BuildBrowserItemInfo(item));
            }
        }

        private BrowserItemInfo BuildBrowserItemInfo(IBrowserItem browserItem)
        {
            if (browserItem is BrowserGroup group)
            {
                var browserGroupInfo = new BrowserGroupInfo
                {
                    Name = group.Name,
                    IsExpanded = group.IsExpanded
                };
                foreach (var child in group.SubItems)
                {
                    browserGroupInfo.Children.Add(BuildBrowserItemInfo(child));
                }

                return browserGroupInfo;
            }

            if (browserItem is BrowserView view)
            {
                var browserViewInfo = new BrowserViewInfo
                {
                    Id = view.View.Id, IsChecked = view.IsChecked, CopyCount = view.CopyCount, NewName = view.NewName
                };
                return browserViewInfo;
            }

            throw new ArgumentException("Wrong IBrowserItem type");
        }

        public void RestoreState(IEnumerable<BrowserGroup> browserGroups)
        {
            MatchAndRestore(browserGroups, _hLevelGroupInfos);
        }

        private void MatchAndRestore(IEnumerable<IBrowserItem> browserItems, IEnumerable<BrowserItemInfo> browserItemInfos)
        {
            foreach (var browserItemInfo in browserItemInfos)
            {
                if (browserItemInfo is BrowserGroupInfo browserGroupInfo)
                {
                    // FirstOrDefault takes the first sibling with the name. If two groups are both
                    // called 'A', both saved records restore onto the first one and the second
                    // keeps its current state.
                    var groupItem = browserItems.OfType<BrowserGroup>()
                        .FirstOrDefault(bg => bg.Name == browserGroupInfo.Name);
                    if (groupItem == null)
                        continue;
                    groupItem.IsExpanded = browserGroupInfo.IsExpanded;
                    MatchAndRestore(groupItem.SubItems, browserGroupInfo.Children);
                }
                else if (browserItemInfo is BrowserViewInfo browserViewInfo)
                {
                    var view = browserItems.OfType<BrowserView>()
                        .FirstOrDefault(bv => bv.View.Id == browserViewInfo.Id);
                    if (view == null)
                        continue;
                    view.IsChecked = browserViewInfo.IsChecked;
                    view.CopyCount = browserViewInfo.CopyCount;
                    view.NewName = browserViewInfo.NewName;
                }
                else
                {
                    throw new ArgumentException("Wrong BrowserItemInfo type");
                }
            }
        }

        private abstract class BrowserItemInfo
        {
            public bool IsExpanded;
            public List<BrowserItemInfo> Children = new List<BrowserItemInfo>();
        }

        private class BrowserGroupInfo : BrowserItemInfo
        {
            public string Name;
        }

        private class BrowserViewInfo : BrowserItemInfo
        {
            /// <summary>
            /// Views are matched by this Revit element id, so a record can only be restored onto a
            /// view with the same id.
            /// </summary>
            public ElementId Id;
            public bool IsChecked;
            public int CopyCount;
            public string NewName;
        }
    }
}
