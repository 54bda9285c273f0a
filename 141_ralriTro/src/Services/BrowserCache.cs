/*
 * Snapshots a tree of browser groups and views, then reapplies that state to a rebuilt tree. The
 * constructor walks the groups recursively through BuildBrowserItemInfo into private info records.
 * Each group keeps its name and expanded flag; each view keeps its element id, check state, copy
 * count and new name. RestoreState walks the snapshot and the new tree together, matching groups
 * by name and views by id. Items with no match are skipped. An unknown item type throws
 * ArgumentException in both directions.
 */
namespace ralriTro.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Browser organizer cache
    /// </summary>
    public class BrowserCache
    {
        /// <summary>
        /// One snapshot per top-level group, in the order the groups were enumerated when the cache
        /// was built.
        /// </summary>
        private List<BrowserGroupInfo> _hLevelGroupInfos;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowserCache"/> class.
        /// </summary>
        /// <param name="browserGroups">Browser groups</param>
        public BrowserCache(IEnumerable<BrowserGroup> browserGroups)
        {
            SaveState(browserGroups);
        }

        private void SaveState(IEnumerable<BrowserGroup> browserGroups)
        {
            _hLevelGroupInfos = [];

            foreach (var browserGroup in browserGroups)
            {
                // The cast cannot fail, because a BrowserGroup input always produces a
                // BrowserGroupInfo.
                _hLevelGroupInfos.Add((BrowserGroupInfo)BuildBrowserItemInfo(browserGroup));
            }
        }

        private BrowserItemInfo BuildBrowserItemInfo(IBrowserItem browserItem)
        {
            if (browserItem is BrowserGroup browserGroup)
            {
                var groupInfo = new BrowserGroupInfo
                {
                    Name = browserGroup.Name,
                    IsExpanded = browserGroup.IsExpanded
                };
                // Recursion depth follows the nesting depth of the groups.
                foreach (var browserItemChild in browserGroup.SubItems)
                {
                    groupInfo.Children.Add(BuildBrowserItemInfo(browserItemChild));
                }

                return groupInfo;
            }

            if (browserItem is BrowserView browserView)
            {
                // Only the view's element id is stored, not the View object; on restore, views are
                // found again by this id.
                var viewInfo = new BrowserViewInfo
                {
                    Id = browserView.View.Id,
                    IsChecked = browserView.IsChecked,
                    CopyCount = browserView.CopyCount,
                    NewName = browserView.NewName
                };
                return viewInfo;
            }

            // A new IBrowserItem type needs a branch here and in MatchAndRestore.
            throw new ArgumentException("Wrong IBrowserItem type");
        }

        /// <summary>
        /// Restore browser items state
        /// </summary>
        /// <param name="browserGroups">Browser groups</param>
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
                    // FirstOrDefault takes the first group with that name. If two sibling groups
                    // are both named "A", both snapshots restore onto the first "A", and the
                    // second snapshot's state overwrites the first.
                    var browserGroup = browserItems.OfType<BrowserGroup>()
                        .FirstOrDefault(bg => bg.Name == browserGroupInfo.Name);
                    if (browserGroup is null)
                        continue;
                    browserGroup.IsExpanded = browserGroupInfo.IsExpanded;
                    // Children are searched only inside the matched group, so a view that moved to
                    // another group keeps its current state.
                    MatchAndRestore(browserGroup.SubItems, browserGroupInfo.Children);
                }
                else if (browserItemInfo is BrowserViewInfo browserViewInfo)
                {
                    var browserView = browserItems.OfType<BrowserView>()
                        .FirstOrDefault(bv => bv.View.Id == browserViewInfo.Id);
                    // Views deleted since the snapshot are skipped without error.
                    if (browserView is null)
                        continue;
                    browserView.IsChecked = browserViewInfo.IsChecked;
                    browserView.CopyCount = browserViewInfo.CopyCount;
                    browserView.NewName = browserViewInfo.NewName;
                }
                else
                {
                    throw new ArgumentException("Wrong BrowserItemInfo type");
                }
            }
        }

        /// <summary>
        /// The base fields IsExpanded and Children are filled only for groups; view infos leave
        /// them at their defaults.
        /// </summary>
        private abstract class BrowserItemInfo
        {
            public bool IsExpanded;

            public List<BrowserItemInfo> Children = [];
        }

        private class BrowserGroupInfo : BrowserItemInfo
        {
            public string Name;
        }

        private class BrowserViewInfo : BrowserItemInfo
        {
            public ElementId Id;

            public bool IsChecked;

            public int CopyCount;

            public string NewName;
        }
    }
}
